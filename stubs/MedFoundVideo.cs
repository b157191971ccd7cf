// Stand-in for MedFoundVideo, the maker's wrapper of Windows Media Foundation, which does not
// exist here. Its codecs are named for ffmpeg encoders, have no dialog and no settings, and the
// frames go to ffmpeg through the same hand-off as the Accord stand-in.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Accord.Video.FFMPEG;

namespace MedFoundVideo
{
    public class AviCodec : IDisposable
    {
        public static List<string> AvailableCodecs { get; } = new List<string> { "mjpeg", "mpeg4" };

        public AviCodec(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public bool HasDialog { get { return false; } }
        public void Load(string filename) { }
        public void Save(string filename) { }
        public bool ShowDialog(IntPtr handle) { return false; }
        public void Dispose() { }
    }

    public class AviFile : IDisposable
    {
        FFmpegProcess _process;

        public AviFile(string fileName, AviCodec codec, int width, int height, float fps)
        {
            _process = new FFmpegProcess(fileName, width, height, Accord.Math.Rational.FromDouble(fps).ToString(), PixelFormat.Format32bppArgb, codec.Name, 0);
        }

        public void AddFrame(Bitmap frame)
        {
            _process.Write(frame);
        }

        public void Close()
        {
            if (_process != null) _process.Close();
            _process = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
