/*
 * Supplies one fixed-name codec that has no dialog and nothing to load or save. Its only state is
 * a capture device, which the factory hands to the raw writer. Device must be set before
 * CreateWriter, because the writer's constructor reads the device's current format to build its
 * file header.
 */
using Accord.Video.FFMPEG;
using ImageSource;
using System;
using System.Collections.Generic;
using System.Linq;


namespace PluginAviCapture
{
    /// <summary>
    /// Offers the "Uncompressed" codec; its writer records from the codec's device.
    /// </summary>
    public class QickAndDirtyRawFactory : IAviWriterFactory
    {
        public QickAndDirtyRawFactory()
        {
            Codecs = new List<IAviCodec> { new QickAndDirtyRawCodec() };
        }

        public List<IAviCodec> Codecs { get; private set; }

        public IAviCodec CreateCodec(string name)
        {
            return Codecs.FirstOrDefault(c => c.Name == name);
        }

        public IAviWriter CreateWriter(string filename, int w, int h, float fps, IAviCodec codec)
        {
            // A codec of another type fails the cast, and a null Device fails as soon as the
            // writer builds its header.
            return new QickAndDirtyRawVideoWriter(filename, ((QickAndDirtyRawCodec)codec).Device, w, h, fps);
        }
    }

    public class QickAndDirtyRawCodec: IAviCodec
    {

        public bool HasDialog { get { return false; } }

        public string Name { get { return @"Uncompressed"; } }

        /// <summary>
        /// Set by the caller, and read once per output file when that file's header is built.
        /// </summary>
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
