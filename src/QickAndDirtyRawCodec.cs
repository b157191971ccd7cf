using Accord.Video.FFMPEG;
using ImageSource;
using System;


namespace PluginAviCapture
{
    public class QickAndDirtyRawCodec: IAviCodec
    {

        /// <summary>
        /// Raw output has no settings, so no dialog and Load or Save do nothing.
        /// </summary>
        public bool HasDialog { get { return false; } }

        public string Name { get { return @"Uncompressed"; } }

        public VideoCaptureDevice Device { get; set; }

        public void Dispose()
        {
        }

        public void Load(string filename)
        {
        }

        public void Save(string filename)
        {
      
        }

        public bool ShowDialog(IntPtr handle)
        {
            return false;
        }
    }
}
