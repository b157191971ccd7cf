/*
 * Declares the contracts for AVI capture: a factory lists codecs, creates one by name, and opens a
 * writer for a file with a given width, height, frame rate and codec. Frames are then added as
 * image descriptors or bitmaps.
 */
using System;
using System.Collections.Generic;
namespace PluginAviCapture
{
    public interface IAviCodec : IDisposable
    {
        string Name { get; }
        bool HasDialog { get; }
        void Load(string filename);
        void Save(string filename);
        bool ShowDialog(IntPtr handle);
    }
    public interface IAviWriter : IDisposable
    {
        void AddFrame(TIS.Image.ImageDescriptor desc);
        void AddFrame(System.Drawing.Bitmap bmp);
        void Close();
    }
    public interface IAviWriterFactory
    {
        List<IAviCodec> Codecs { get; }
        IAviWriter CreateWriter(string filename, int w, int h, float fps, IAviCodec codec);
        IAviCodec CreateCodec(string name);
    }
}
