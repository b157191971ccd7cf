/*
 * Exposes the Accord FFmpeg encoders WMV1, WMV2 and H264 as selectable codecs and builds writers
 * that encode bitmaps with them. The factory makes one codec object per encoder in its static
 * list, and each object carries its encoder and a quality value in a settings object. That
 * settings object can be edited in a quality dialog and saved to or loaded from XML. The writer
 * derives a bitrate from frame size, frame rate and quality, opens the output file, and copies
 * each incoming bitmap into a reused 24-bit RGB buffer before encoding it.
 */
using Accord.Video.FFMPEG;
using System;
using System.Collections.Generic;
using System.Linq;
using TIS.Image;

namespace PluginAviCapture
{
    public class AccordFFMPGFactory : IAviWriterFactory
    {
        public AccordFFMPGFactory()
        {
            Codecs = new List<IAviCodec>();
            foreach (var c in _suportedCodecs)
            {
                // Names take the form "ffmpeg | " plus the enum name, for example "ffmpeg | H264",
                // and lookups by name must match that text exactly.
                AccordFFMPGAviCodec codec = new AccordFFMPGAviCodec("ffmpeg | "+ c.ToString());
                codec.Settings.InternalCodec = c;
                Codecs.Add(codec);
            }

        }


        /// <summary>
        /// Returns null when no codec carries exactly this name.
        /// </summary>
        public IAviCodec CreateCodec(string name)
        {
            return Codecs.FirstOrDefault(c => c.Name == name);
        }


        public List<IAviCodec> Codecs { get; private set; }




        /// <summary>
        /// The codec must be an AccordFFMPGAviCodec, because the cast throws InvalidCastException
        /// for any other IAviCodec.
        /// </summary>
        public IAviWriter CreateWriter(string filename, int w, int h, float fps, IAviCodec codec)
        {
            return new AccordFFMPGVideoWriter(filename, (AccordFFMPGAviCodec)codec, w, h, fps);
        }

        static VideoCodec[] _suportedCodecs = { VideoCodec.WMV1, VideoCodec.WMV2, VideoCodec.H264 };
      
    }

    public class AccordFFMPGAviCodec : IAviCodec
    {
        /// <summary>
        /// Quality starts at 0, which the writer's formula turns into its lowest bitrate factor of
        /// 0.1.
        /// </summary>
        public AccordFFMPGSettings Settings { get; set; } = new AccordFFMPGSettings();

        public class AccordFFMPGSettings
        { 
            public VideoCodec InternalCodec { get; set; }

            public int Quality { get; set; }
        }

        string name;
        public AccordFFMPGAviCodec(string name)
        {
            this.name = name;
        }

        public bool HasDialog { get { return true; } }

        public string Name { get { return name; } }

        public void Dispose()
        {
        }

        public void Load(string filename)
        {
            Settings = Util.Serialization.DeserializeFromXML(typeof(AccordFFMPGSettings), filename) as AccordFFMPGSettings;
        }

        public void Save(string filename)
        {
            Util.Serialization.SerializeToXML(Settings.GetType(), Settings, filename);
        }

        public bool ShowDialog(IntPtr handle)
        {
            // The dialog opens with the current quality, and every QualityChanged event writes
            // straight into Settings, so a value changed and then cancelled stays in the settings;
            // the return value only reports whether OK closed the dialog.
            using (QualityDlg dlg = new QualityDlg(this.Settings.Quality))
            {
                dlg.QualityChanged += (object s, EventArgs e) => 
                {
                    this.Settings.Quality = dlg.Value;
                };
                dlg.ShowDialog();
                return dlg.DialogResult == System.Windows.Forms.DialogResult.OK;
            }
        }

        public override string ToString()
        {
            return name;
        }
    }


    class AccordFFMPGVideoWriter : IAviWriter
    {
        Accord.Video.FFMPEG.VideoFileWriter _writer;

        public AccordFFMPGVideoWriter(string path, AccordFFMPGAviCodec codec, int width, int height, float fps)
        {
            // One bitrate formula serves every codec the factory offers.
            Func<int, int, float, float, int> bitrateFunc = (w, h, framerate, quality) =>
            {
                // <see cref="https://stackoverflow.com/questions/23508170/calculate-desired-bitrate-of-an-mp4-video"
                float factor = Math.Max(0.1f, Math.Min(1.0f, 0.1f + quality / 110.0f));
                // The factor is clamped to 0.1..1.0, for example 640x480 at 30 fps with quality 50
                // gives 307200/3 = 102400 by integer division, a factor of 0.1 + 50/110 ≈ 0.5545,
                // and about 1,703,563 bits per second; quality 99 or more reaches the full factor
                // of 1.0.
                return (int)((w * h / 3) * factor * framerate);
            };

            int bitrate = bitrateFunc.Invoke(width, height, fps, codec.Settings.Quality);
            Console.WriteLine($"Bitrate: {bitrate}");
            _writer = new VideoFileWriter();
            // The float frame rate is converted to the rational form the writer needs, and the
            // encoder comes from the codec's settings.
            _writer.Open(path, width, height, Accord.Math.Rational.FromDouble(fps), codec.Settings.InternalCodec, bitrate);
        }

        public void AddFrame(ImageDescriptor desc)
        {
        }

        /// <summary>
        /// Each frame is drawn into a 24-bit RGB bitmap before encoding, and that bitmap is reused
        /// across frames and only replaced when the incoming width or height changes.
        /// </summary>
        public void AddFrame(System.Drawing.Bitmap bmp)
        {
            if (tmpBmp != null)
            {
                if (tmpBmp.Width != bmp.Width || tmpBmp.Height != bmp.Height)
                {
                    tmpBmp.Dispose();
                    tmpBmp = null;
                }
            }

            if (tmpBmp == null)
            {
                tmpBmp = new System.Drawing.Bitmap(bmp.Width, bmp.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            }
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(tmpBmp))
            {
                g.DrawImage(bmp, 0, 0);
            }

            _writer.WriteVideoFrame(tmpBmp);
        }


        /// <summary>
        /// Releases the conversion bitmap before closing the encoder, and a later AddFrame then
        /// allocates a new one.
        /// </summary>
        public void Close()
        {
            if (tmpBmp != null)
            {
                tmpBmp.Dispose();
                tmpBmp = null;
            }
            _writer.Close();
        }

        System.Drawing.Bitmap tmpBmp;


        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Dispose(true) runs Close at most once, because disposedValue stops repeated calls.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Close();
                }
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion
    }
}
