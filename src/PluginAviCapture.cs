/*
 * Records the live camera image to an AVI file from menu buttons on the host's ribbon tab. Each
 * frame arrives through Device_ImageReady and is written only while _isRunning is set and
 * _isPaused is clear. The raw codec writes the frame directly; every other codec hands a fill
 * callback to an AviThread. StartAvi creates the writer and the thread before it sets _isRunning,
 * and StopAvi clears _isRunning before it tears them down. Device events keep the handlers on the
 * current device only, and they enable the tab only while that device is valid. They also refresh
 * the codec list, because whether the raw option is offered depends on the device's formats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PluginAviCapture
{
    public class PluginAviCapture : PluginInterface.Plugin
    {
        #region MENUITEMS
        private PluginInterface.IMenuButton _cmdStart;
        private PluginInterface.IMenuButton _cmdPause;
        private PluginInterface.IMenuButton _cmdStop;
        private PluginInterface.IMenuButton _cmdCodecProperties;
        private PluginInterface.IMenuListButton _lstCodecs;
        private PluginInterface.IMenuButton _cmdFilename;
        private PluginInterface.IMenuLabel _lblFilename;
        private PluginInterface.IMenuLabel _lblCodecName;
        private PluginInterface.IMenuButton _cmdRecordingSettings;
        #endregion

        /// <summary>
        /// Volatile so each read in Device_ImageReady sees the latest value written by StartAvi,
        /// StopAvi or PauseAvi.
        /// </summary>
        private volatile bool _isRunning = false;
        private volatile bool _isPaused = false;
        /// <summary>
        /// Created by StartAvi, disposed and set to null by StopAvi and CleanUp; the raw codec path
        /// writes to it directly.
        /// </summary>
        private IAviWriter _aviFile = null;
        /// <summary>
        /// Replaced on every codec selection through SetCodec; its settings are stored in a .dat
        /// file named after the codec.
        /// </summary>
        private IAviCodec _currentCodec = null;
        /// <summary>
        /// Receives the file in Start and is stopped by StopAvi; only codecs other than the raw one
        /// queue frames through it.
        /// </summary>
        private AviThread _thread = null;
        public class Settings
        {
            public string Filename { get; set; }
            public string Codec { get; set; }
        }
        /// <summary>
        /// Static captions for the tab and groups; InitializeComponent swaps in localized text
        /// before any item is added, and RibbonUiEnabled finds the tab by MENU.Tab.
        /// </summary>
        private struct MENU
        {
            public static string Tab = "Avi Capture";
            public static string Group = "Control";
            public static string Codec = "Codec";
            public static string Dialog = "Dialog";
            public static string Info = "Info";
        }
        /// <summary>
        /// Default target, the user's Personal folder plus video0.avi; replaced only when the file
        /// dialog is confirmed.
        /// </summary>
        private string _filename = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\video0.avi";

        public PluginAviCapture(PluginInterface.IPluginContext ctx)
            : base(ctx)
        {
            InitializeComponent();
        }

        private void _cmdRecordingSettings_Click(object sender, EventArgs e)
        {
            // Each click opens the dialog on fresh default settings, and the dialog's result is
            // not read here.
            var dlg = new RecordingSettingsDialog(this, new RecordingSettings());
            dlg.ShowDialog();
        }

        /// <summary>
        /// Called after the Plugin DLL is loaded and instantiated
        /// </summary>
        public override void OnLoad()
        {
            // The tab starts disabled and is enabled by Context_DeviceChanged once a valid device
            // is present.
            Context.DeviceChange += Context_DeviceChange;            
            Context.DeviceChanged += Context_DeviceChanged;
            RibbonUiEnabled = false;
            UpdateInfo();
        }

        unsafe void Device_ImageReady(object sender, ImageSource.ImageReadyEventArgs e)
        {
            TIS.Helper.InStackProfiler.StartSection("AviPlugin::Device_ImageReady");
            // Frames are dropped while stopped or paused, and also when no codec has been created.
            if (_isRunning && !_isPaused)
            {
                try
                {
                    TIS.Helper.InStackProfiler.StartSection("AviPlugin - AddFrame");
                    if (_currentCodec != null)
                    {
                        // The raw codec writes the frame descriptor on the thread raising
                        // ImageReady, without a bitmap copy.
                        if (_currentCodec is QickAndDirtyRawCodec)
                        {
                            TIS.Helper.InStackProfiler.StartSection("AviPlugin - SaveUncompressedFrame");
                            try
                            {
                                // Read once: Stop on the UI thread may null the field meanwhile.
                                _aviFile?.AddFrame(e.ImageDescriptor);
                            }
                            finally
                            {
                                TIS.Helper.InStackProfiler.EndSection();
                            }
                        }
                        else
                        {
                            // The callback receives a bitmap of the frame's size from the thread
                            // and copies the frame buffer into it line by line, width times 4
                            // bytes per line, so it expects 32-bit pixels.
                            _thread.AddFrame(e.Buffer.Width, e.Buffer.Height, (bmp) =>
                            {
                                try
                                {
                                    TIS.Helper.InStackProfiler.StartSection("AviPlugin - DownloadImageData");
                                    using (var d = e.Buffer.GetBufferData(FilterLibNet.AccesType.ReadOnly))
                                    {
                                        var lockData = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, bmp.PixelFormat);
                                        TIS.Image.ColorConversion.CopyByLines((void*)lockData.Scan0, lockData.Stride, (void*)d.Ptr, d.Stride, d.Height, lockData.Width * 4 /*always rgb32*/);
                                        bmp.UnlockBits(lockData);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed copy is logged and not rethrown, so one bad frame
                                    // does not stop the capture.
                                    Util.Log.WriteException(ex);
                                }
                                finally
                                {
                                    TIS.Helper.InStackProfiler.EndSection();
                                }
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Util.Log.WriteException(ex);
                }
                finally
                {
                    TIS.Helper.InStackProfiler.EndSection();
                }
            }
            // Closes the section opened on entry; the nested Start/End pairs stay balanced on
            // every path, because each inner End is in a finally block.
            TIS.Helper.InStackProfiler.EndSection();
        }

        public override bool HasOverlay
        {
            get { return false; }
        }

        public override void RenderOverlay(System.Drawing.Bitmap image)
        {
        }

        /// <summary>
        /// Called after the IC Measure main form is closed
        /// </summary>
        public override void OnClose()
        {
            try
            {
                // StopAvi halts the thread and disposes the file before CleanUp disposes the
                // codec; when not recording, StopAvi returns at once and CleanUp still releases a
                // leftover file and the codec.
                StopAvi();
                CleanUp();
            }
            catch (Exception ex)
            {
                Util.Log.WriteException(ex);
            }
        }

        /// <summary>
        /// Called to set the current language.
        /// </summary>
        public override void SetLanguage(string lang)
        {
            Util.LocalizationManager.Resource = Localization.ResourceManager;
            // The labels are rebuilt afterwards because UpdateInfo prefixes them with localized
            // text.
            Util.LocalizationManager.UpdateFields(GetType().Name, this);
            UpdateInfo();
        }

        void Context_DeviceChange(object sender, EventArgs e)
        {
            // Raised before the device is replaced, so a running capture is stopped while the old
            // device is still current.
            if (_isRunning)
            {
                System.Windows.Forms.MessageBox.Show(Context.MainForm, Localization.Strings_CaptureIsRunning, "IC Measure");
                StopAvi();
            }
            // The handlers leave the device being replaced, so it can no longer record into, stop
            // or disable the tab of the next device.
            if (Context.Device != null)
            {
                Context.Device.PropertyBeforeChange -= Device_PropertyBeforeChange;
                Context.Device.LiveStarted -= Device_LiveStarted;
                Context.Device.DeviceLost -= Device_DeviceLost;
                Context.Device.ImageReady -= Device_ImageReady;
            }
        }

        void Context_DeviceChanged(object sender, EventArgs e)
        {
            if (Context.Device != null && Context.Device.DeviceValid)
            {
                // Each handler is removed before it is added, and the codec list is rebuilt
                // because the raw option depends on this device's video formats.
                RibbonUiEnabled = true;
                // Remove before adding so opening the same device again does not attach the
                // handlers twice.
                Context.Device.PropertyBeforeChange -= Device_PropertyBeforeChange;
                Context.Device.PropertyBeforeChange += Device_PropertyBeforeChange;
                Context.Device.LiveStarted -= Device_LiveStarted;
                Context.Device.LiveStarted += Device_LiveStarted;
                Context.Device.DeviceLost -= Device_DeviceLost;
                Context.Device.DeviceLost += Device_DeviceLost;
                Context.Device.ImageReady -= Device_ImageReady;
                Context.Device.ImageReady += Device_ImageReady;
                UpdateCodecList();
            }
            else
            {
                RibbonUiEnabled = false;
            }
        }

        void Device_LiveStarted(object sender, EventArgs e)
        {
            RibbonUiEnabled = true;
        }

        void Device_DeviceLost(object sender, EventArgs e)
        {
            StopAvi();
            // Recording is stopped before the tab is disabled; Device_LiveStarted enables it
            // again.
            RibbonUiEnabled = false;
        }

        /// <summary>
        /// Rebuilds the list while keeping the previous selection if it still exists; any exception
        /// is swallowed.
        /// </summary>
        private void UpdateCodecList()
        {
            try
            {
                var last = _lstCodecs.SelectedItem;
                List<string> codeclist = AviWriterService.AvailableCodecs.ToList();

                bool isInterlaced = false;
                if (Context.Device.Source is ImageSource.ICImageSource)
                {
                    var source = Context.Device.Source as ImageSource.ICImageSource;
                    // TFG3 and TFG4 device classes count as interlaced.
                    isInterlaced = (source.DeviceClass == ImageSource.DeviceClass.TFG3 ||
                                   source.DeviceClass == ImageSource.DeviceClass.TFG4);
                }
                // Do not enable raw output in interlaced devices
                // prør at aktivere raw i begge interlaced og progressive såfremt der er kendt video format.
                if (isInterlaced
                    || !Context.Device.VideoFormats.Any(fmt => fmt.Contains("Y16"))
                    && !Context.Device.VideoFormats.Any(fmt => fmt.Contains("Y800"))
                    )
                     codeclist.RemoveAt(codeclist.Count - 1); // fjern raw optionen.

                // The last entry is removed when the device is interlaced, or when it offers no
                // Y16 and no Y800 format (&& binds before ||). A progressive device with a Y800
                // format keeps all entries, and an interlaced one loses the last entry whatever
                // its formats are.
                _lstCodecs.Items.Clear();
                _lstCodecs.Items.AddRange(codeclist.ToArray());

                if (last != null && _lstCodecs.Items.Contains(last))
                {
                    _lstCodecs.SelectedItem = last;
                }
                else if (_lstCodecs.Items.Count > 0)
                {
                    // The old codec is gone from the list: the first one becomes current, as at
                    // load.
                    _lstCodecs.SelectedIndex = 0;
                }

                // Removing before adding keeps exactly one subscription however often the list is
                // rebuilt.
                _lstCodecs.SelectedIndexChanged -= _lstCodecs_SelectedIndexChanged;
                _lstCodecs.SelectedIndexChanged += _lstCodecs_SelectedIndexChanged;
            }
            catch
            {
            }
        }

        private void _cmdStop_Click(object sender, EventArgs e)
        {
            StopAvi();
        }

        private void _cmdPause_Click(object sender, EventArgs e)
        {
            PauseAvi();
        }

        private void _cmdStart_Click(object sender, EventArgs e)
        {
            StartAvi();
        }

        private void _lstCodecs_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetCodec(_lstCodecs.SelectedItem.ToString());
        }

        /// <summary>
        /// If CreateCodec throws, _currentCodec keeps the previous codec; if a later step throws,
        /// the new codec is kept. Either way the error is swallowed and the current codec is
        /// returned.
        /// </summary>
        public IAviCodec SetCodec(string name)
        {
            try
            {
                _currentCodec = AviWriterService.CreateCodec(name);
                _cmdCodecProperties.Enabled = _currentCodec.HasDialog;
                if (_currentCodec is QickAndDirtyRawCodec)
                {
                    (_currentCodec as QickAndDirtyRawCodec).Device = Context.Device;
                }
                LoadCodec();
                UpdateInfo();
            }
            catch
            {
            }
            return _currentCodec;
        }

        /// <summary>
        /// Everything that would change the output is locked while recording. Running gives Start,
        /// Filename and the codec list disabled, with Stop and Pause enabled; Properties also needs
        /// a codec with a dialog.
        /// </summary>
        private void UpdateGui()
        {
            _cmdStart.Enabled = !_isRunning;
            _cmdStop.Enabled = _isRunning;
            _cmdPause.Enabled = _isRunning;
            _cmdCodecProperties.Enabled = (!_isRunning
                && _currentCodec != null && _currentCodec.HasDialog);
            _cmdFilename.Enabled = !_isRunning;
            _lstCodecs.Enabled = !_isRunning;
        }

        private void _cmdCodecProperties_Click(object sender, EventArgs e)
        {
            if (_currentCodec != null)
            {
                ShowCodecDialog(_currentCodec);
            }
        }

        /// <summary>
        /// The media foundation codec's dialog runs modally on the calling thread. Other codecs
        /// show it on a new thread started through the main form, so SaveCodec then runs on that
        /// thread.
        /// </summary>
        public void ShowCodecDialog(IAviCodec codec)
        {
            if (codec != null)
            {
                IntPtr hwnd = Context.MainForm.Handle;
                if(codec is MedFoundAviCodec)
                {
                    if (codec.ShowDialog(hwnd))
                           SaveCodec();
                }
                else
                {
                    // not a MedFoundAviCodec, it can used asynchronously.
                    Context.MainForm.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                    {
                        var thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                        {
                            if (codec.ShowDialog(hwnd))
                            {
                                SaveCodec();
                            }
                        }));
                        thread.Start();
                    }));
                }
            }
        }

        private void _cmdFilename_Click(object sender, EventArgs e)
        {
            // _filename changes only when the dialog returns OK.
            OnSelectFilename(ref _filename);
            UpdateInfo();
        }

        /// <summary>
        /// Handles only video format and frame rate changes during a capture; other properties pass
        /// through.
        /// </summary>
        void Device_PropertyBeforeChange(object sender, ImageSource.PropertyUpdateEventArgs e)
        {
            if (_isRunning)
            {
                switch (e.PropertyID)
                {
                    case ImageSource.PropertyID.VideoFormat:
                    case ImageSource.PropertyID.Framerate:
                        var property = Context.Device.Properties.FirstOrDefault(p => p.ID == e.PropertyID);
                        if (System.Windows.Forms.MessageBox.Show(Context.MainForm,
                                String.Format(Localization.Strings_CaptureIsRunning2, property.Name),
                                "IC Measure",
                                System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                        {
                            // Yes stops the capture and lets the change proceed; No cancels it.
                            // The cast needs the event args to derive from CancelEventArgs.
                            StopAvi();
                        }
                        else
                        {
                            ((System.ComponentModel.CancelEventArgs)e).Cancel = true;
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Stores the settings as ProgramPath\&lt;codec name&gt;.dat, with '/' and '|' turned into
        /// '_'; "A/B|C" becomes A_B_C.dat. LoadCodec reads the same path.
        /// </summary>
        public void SaveCodec()
        {
            try
            {
                if (_currentCodec != null)
                {
                    string name = _currentCodec.Name.Replace('/', '_').Replace('|', '_');
                    string filename = Path.Combine(Context.ProgramPath, name + ".dat");
                    _currentCodec.Save(filename);
                }
            }
            catch
            {
                ShowError(Localization.Strings_FailedToStoreCodec);
            }
        }

        /// <summary>
        /// A codec without a saved file keeps its own defaults; a failed load shows an error and
        /// leaves the codec selected.
        /// </summary>
        public void LoadCodec()
        {
            try
            {
                if (_currentCodec != null)
                {
                    string name = _currentCodec.Name.Replace('/', '_').Replace('|', '_');
                    string filename = Path.Combine(Context.ProgramPath, name + ".dat");
                    if (File.Exists(filename))
                    {
                        _currentCodec.Load(filename);
                    }
                }
            }
            catch
            {
                ShowError(Localization.Strings_FailedToLoadCodec);
            }
        }

        private void ShowError(string str)
        {
            System.Windows.Forms.MessageBox.Show(Context.MainForm, str, "IC Measure");
        }

        /// <summary>
        /// With a selection the codec label reads "Codec:" followed by the item's name on the next
        /// line, and otherwise a fixed English fallback.
        /// </summary>
        private void UpdateInfo()
        {
            _lblFilename.Text = Localization.Strings_Filename + "\n" + _filename;
            if (_lstCodecs.SelectedIndex >= 0)
            {
                _lblCodecName.Text = Localization.Strings_Codec + ":\n" + _lstCodecs.SelectedItem.ToString();
            }
            else
            {
                _lblCodecName.Text = Localization.Strings_Codec + ":\nNo codec selected";
            }
        }

        /// <summary>
        /// Write-only: enables or disables the whole tab.
        /// </summary>
        bool RibbonUiEnabled
        {
            set
            {
                Context.SetMenuEnabled(MENU.Tab, value);
            }
        }

        /// <summary>
        /// Does nothing while recording. If the target exists, answering No to the overwrite
        /// question cancels the start.
        /// </summary>
        private void StartAvi()
        {
            if (_isRunning) return;
            if (File.Exists(_filename))
            {
                var query = String.Format(Localization.Strings_FileExist, _filename);
                if (System.Windows.Forms.MessageBox.Show(Context.MainForm, query, "IC Measure", System.Windows.Forms.MessageBoxButtons.YesNo)
                    == System.Windows.Forms.DialogResult.No)
                {
                    return;
                }
            }
            try
            {
                var width = Context.Device.VideoFormatCurrrent.Width;
                var height = Context.Device.VideoFormatCurrrent.Height;
                // Parsed with the invariant culture after turning a comma into a dot, so "29,97"
                // and "29.97" both give 29.97.
                float framerate = float.Parse(Context.Device.Framerate.Replace(",","."), 
                    System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                // A writer left over from an earlier session is disposed before the new one is
                // created.
                if (_aviFile != null)
                {
                    _aviFile.Dispose();
                    _aviFile = null;
                }
                if (_currentCodec is QickAndDirtyRawCodec)
                {
                    ((QickAndDirtyRawCodec)_currentCodec).Device = Context.Device;
                }

                _aviFile = AviWriterService.CreateAvi(_filename, _currentCodec, width, height, framerate);
                _thread = new AviThread();
                _thread.Start(_aviFile);
                // Set only after the thread has started, so Device_ImageReady never queues frames
                // to a thread that does not exist yet. On any failure the error is shown and
                // _isRunning stays false.
                _isRunning = true;

                UpdateGui();
            }
            catch
            {
                ShowError(Localization.Strings_FailedToStart);
            }
        }

        private void StopAvi()
        {
            if (!_isRunning) return;
            // Cleared first, so Device_ImageReady stops adding frames before the thread stops and
            // the file is disposed.
            _isRunning = false;
            if (_thread != null) { _thread.Stop(); }

            if (_aviFile != null)
            {
                _aviFile.Dispose();
                _aviFile = null;
            }
            UpdateGui();
        }

        private void PauseAvi()
        {
            if (!_isRunning) return;
            // Only toggles the flag; Device_ImageReady drops frames while it is set and writing
            // resumes on the next toggle.
            _isPaused = !_isPaused;
            UpdateGui();
        }

        /// <summary>
        /// Shows a file selection dialog for the AVI file that is going to be captured.
        /// </summary>
        /// <param name="filename">Receives the selected filename if the dialog is confirmed.</param>
        /// <returns>The result of the file selection dialog.</returns>
        public System.Windows.Forms.DialogResult OnSelectFilename(ref string filename)
        {
            // Appends .avi when it is missing and opens in the user's Personal folder.
            using (var dlg = new System.Windows.Forms.SaveFileDialog())
            {
                dlg.DefaultExt = "avi";
                dlg.Filter = "AVI (*.avi)|*.avi";
                dlg.AddExtension = true;
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dlg.RestoreDirectory = true;
                dlg.Title = Localization.Strings_SelectFile;
                var result = dlg.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    filename = dlg.FileName;
                }
                return result;
            }
        }

        // must not throw
        private void CleanUp()
        {
            // Each field is set to null after disposal, so calling this again does nothing.
            if (_aviFile != null)
            {
                _aviFile.Dispose();
                _aviFile = null;
            }
            if (_currentCodec != null)
            {
                _currentCodec.Dispose();
                _currentCodec = null;
            }
        }

        /// <summary>
        /// Localizes the MENU captions, then adds the buttons, labels and codec list under them.
        /// Stop and Pause start disabled. The handler is attached before the first codec is
        /// selected, so the selection can reach SetCodec, and an empty codec list is disabled. An
        /// exception is logged, and menu items after it are left unset.
        /// </summary>
        private void InitializeComponent()
        {
            MENU.Tab = Localization.Strings_Tab;
            MENU.Group = Localization.Strings_Group;
            MENU.Codec = Localization.Strings_Codec;
            MENU.Dialog = Localization.Strings_Dialog;
            MENU.Info = Localization.Strings_Info;

            try
            {
                _cmdStart = Context.AddMenuButton(MENU.Tab, MENU.Group, "Start");
                _cmdStart.Image = new System.Drawing.Bitmap(GetType(), "images.start.png");
                _cmdStart.Click += _cmdStart_Click;

                _cmdPause = Context.AddMenuButton(MENU.Tab, MENU.Group, "Pause");
                _cmdPause.Image = new System.Drawing.Bitmap(GetType(), "images.pause.png");
                _cmdPause.Click += _cmdPause_Click;
                _cmdPause.AutoCheckOnClick = true;

                _cmdStop = Context.AddMenuButton(MENU.Tab, MENU.Group, "Stop");
                _cmdStop.Image = new System.Drawing.Bitmap(GetType(), "images.stop.png");
                _cmdStop.Click += _cmdStop_Click;

                _cmdStop.Enabled = false;
                _cmdPause.Enabled = false;
                _cmdStart.Enabled = true;
                
                _cmdCodecProperties = Context.AddMenuButton(MENU.Tab, MENU.Codec, "Properties");
                _cmdCodecProperties.Image = new System.Drawing.Bitmap(GetType(), "images.Settings.png");
                _cmdCodecProperties.Click += _cmdCodecProperties_Click;
                
                _cmdFilename = Context.AddMenuButton(MENU.Tab, MENU.Codec, "Filename");
                _cmdFilename.Image = new System.Drawing.Bitmap(GetType(), "images.filename.png");
                _cmdFilename.Click += _cmdFilename_Click;

                _cmdRecordingSettings = Context.AddMenuButton(MENU.Tab, MENU.Dialog, "Recording settings");
                _cmdRecordingSettings.Image = new System.Drawing.Bitmap(GetType(), "images.Settings.png");
                _cmdRecordingSettings.Click += _cmdRecordingSettings_Click;
                
                // new info controls
                _lblFilename = Context.AddMenuLabel(MENU.Tab, MENU.Info, "lblFilename");
                _lblCodecName = Context.AddMenuLabel(MENU.Tab, MENU.Info, "lblCodecName");

                _lstCodecs = Context.AddMenuButtonList(MENU.Tab, MENU.Codec, "Codec");
                _lstCodecs.Image = new System.Drawing.Bitmap(GetType(), "images.codec.png");

                // add vertical container for labels
                var container = Context.AddMenuContainer(MENU.Tab, MENU.Info, "infoContainer");
                if (container != null)
                {
                    container.VerticalLayout = true;
                    container.CenterAlignmentEnabled = true;
                    container.AddItem(_lblFilename);
                    container.AddItem(_lblCodecName);
                }

                _lstCodecs.Items.AddRange(AviWriterService.AvailableCodecs.ToArray());
                _lstCodecs.SelectedIndexChanged += _lstCodecs_SelectedIndexChanged;
                if (_lstCodecs.Items.Count > 0)
                {
                    _lstCodecs.SelectedIndex = 0;
                }
                else
                {
                    _lstCodecs.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Util.Log.WriteException(ex);
            }
        }
    }
}
