// The start: does the host program's part. A main window, a stand-in camera, the plugin loaded
// from its assembly file through the host stand-in's loader, the device opened and set live.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main()
    {
        var form = new Form { Text = "Camera", Width = 900, Height = 200 };
        var context = new PluginInterface.HostContext(form, AppDomain.CurrentDomain.BaseDirectory);
        var camera = new ImageSource.VideoCaptureDevice(ImageSource.DeviceClass.Progressive, "Y16 (640x480)", "RGB32 (640x480)");
        PluginInterface.PluginManager.Load(Assembly.LoadFrom(Path.Combine(context.ProgramPath, "PluginAviCapture.dll")), context);
        context.OpenDevice(camera);
        camera.StartLive();
        form.FormClosing += (s, e) =>
        {
            camera.StopLive();
            PluginInterface.PluginManager.CloseAll();
        };
        Application.Run(form);
    }
}
