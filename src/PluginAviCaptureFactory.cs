/*
 * Exports a factory that creates PluginAviCapture instances named "Avi Capture".
 */
using PluginInterface;
using System.Text.RegularExpressions;

namespace PluginAviCapture
{
    [PluginExport(10)]
    public class PluginAviCaptureFactory : PluginFactory<PluginAviCapture>
    {
        public PluginAviCaptureFactory() : base("Avi Capture")
        { 
        
        }
    }
}
