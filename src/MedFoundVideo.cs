/*
 * Adapts MedFoundVideo's codec and file types to the plugin's codec and writer interfaces. The
 * factory wraps each codec name the library reports, keeping one object per name, and the wrappers
 * forward every interface call to the base class through explicit interface implementations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TIS.Image;

namespace PluginAviCapture
{
    public class MedFoundFactory : IAviWriterFactory
    {
        public  MedFoundFactory()
        {
            Codecs = new List<IAviCodec>();

            var l = MedFoundVideo.AviCodec.AvailableCodecs.Select(c => new MedFoundAviCodec(c)).ToList();
            // Duplicate names are removed because AviWriterService keys its map by codec name and
            // would throw on a repeat.
            var distinct = l.DistinctBy(i => i.Name).ToList();
            Codecs.AddRange(distinct);
        }

        public List<IAviCodec> Codecs { get; private set; }

        public IAviCodec CreateCodec(string name)
        {
            return Codecs.FirstOrDefault(c => c.Name == name);
        }

        public IAviWriter CreateWriter(string filename, int w, int h, float fps, IAviCodec codec)
        {
            return new MedFoundAviWriter(filename, codec, w, h, fps);
        }
    }

    public class MedFoundAviCodec : MedFoundVideo.AviCodec, IAviCodec
    {
        public MedFoundAviCodec(string name) : base(name)
        {

        }
        bool IAviCodec.HasDialog { get => base.HasDialog; }

        string IAviCodec.Name { get => base.Name; }

        void IAviCodec.Load(string filename)
        {
            base.Load(filename);
        }

        void IAviCodec.Save(string filename)
        {
            base.Save(filename);
        }

        bool IAviCodec.ShowDialog(IntPtr handle)
        {
            return base.ShowDialog(handle);
        }
    }

    public class MedFoundAviWriter : MedFoundVideo.AviFile, IAviWriter
    {
        /// <summary>
        /// The codec must be a MedFoundVideo.AviCodec, otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        public MedFoundAviWriter(string fileName,  object codec, int width, int height, float fps) : base(fileName, (MedFoundVideo.AviCodec)codec, width, height, fps)
        {

        }
        void IAviWriter.AddFrame(System.Drawing.Bitmap bmp)
        {
            base.AddFrame(bmp);
        }

        void IAviWriter.Close()
        {
            base.Close();
        }

        public void AddFrame(TIS.Image.ImageDescriptor desc)
        {
          
        }
    }
}
