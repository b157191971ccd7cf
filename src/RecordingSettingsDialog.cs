using System.Windows.Forms;

namespace PluginAviCapture
{
    /// <summary>
    /// Modal dialog that edits a copy of the recording settings; OK copies them back.
    /// </summary>
    public class RecordingSettingsDialog : Form
    {
        private PropertyGrid _grid;
        private RecordingSettings _settings;
        private RecordingSettings _copy = new RecordingSettings();

        public RecordingSettingsDialog(PluginAviCapture plugin, RecordingSettings settings)
        {
            _settings = settings;
            _copy.Override(settings);
            Owner = plugin.Context.MainForm;
            Text = "Recording settings";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(400, 450);

            _grid = new PropertyGrid { SelectedObject = _copy, Left = 10, Top = 10, Width = 380, Height = 390 };
            var cmdOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 230, Top = 415 };
            var cmdCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 315, Top = 415 };
            AcceptButton = cmdOk;
            CancelButton = cmdCancel;
            Controls.AddRange(new Control[] { _grid, cmdOk, cmdCancel });
            FormClosed += (s, e) =>
            {
                if (DialogResult == DialogResult.OK)
                {
                    _settings.Override(_copy);
                }
            };
        }
    }
}
