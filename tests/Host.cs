using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PluginInterface;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PluginAviCapture.Tests
{
    /// <summary>
    /// The host's part for one test: a main form that is never shown, a context with its own
    /// program folder, a camera, and the plugin loaded from its assembly by the host's loader.
    /// </summary>
    sealed class Host : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly HostContext Context;
        public readonly ImageSource.VideoCaptureDevice Camera;
        public readonly PluginAviCapture Plugin;

        public Host(bool open = true, ImageSource.DeviceClass deviceClass = ImageSource.DeviceClass.Progressive)
        {
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            File.Delete(Video);
            var programPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(programPath);
            Context = new HostContext(Form, programPath);
            Camera = new ImageSource.VideoCaptureDevice(deviceClass, "Y16 (64x48)", "RGB32 (64x48)");
            Plugin = (PluginAviCapture)PluginManager.Load(typeof(PluginAviCaptureFactory).Assembly, Context)[0];
            if (open)
            {
                Context.OpenDevice(Camera);
            }
        }

        /// <summary>Where the plugin records by default.</summary>
        public static string Video
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "video0.avi"); }
        }

        public ToolStrip Tab
        {
            get { return Context.Tabs["Avi capture"]; }
        }

        public ToolStripItem Item(string name)
        {
            return Tab.Items[name];
        }

        public void Click(string name)
        {
            ((ToolStripButton)Item(name)).PerformClick();
        }

        public void SelectCodec(string name)
        {
            ((ToolStripComboBox)Item("Codec")).SelectedItem = name;
        }

        /// <summary>Sends frames one at a time, giving the writer time for each.</summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Camera.SendFrame();
                Thread.Sleep(50);
            }
        }

        /// <summary>The number of video frames that ffprobe decodes from the file.</summary>
        public static int CountFrames(string file)
        {
            var info = new ProcessStartInfo("ffprobe", $"-v error -count_frames -select_streams v:0 -show_entries stream=nb_read_frames -of csv=p=0 \"{file}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return int.Parse(output);
            }
        }

        public void Dispose()
        {
            PluginManager.CloseAll();
            Form.Dispose();
            Directory.Delete(Context.ProgramPath, true);
        }
    }
}
