// Stand-in for FilterLibNet, the camera library's image buffers, which cannot be had here.
using System;
using System.Runtime.InteropServices;

namespace FilterLibNet
{
    public enum AccesType { ReadOnly, ReadWrite }

    /// <summary>An RGB32 image, 4 bytes per pixel, lines without padding.</summary>
    public class ImageBuffer
    {
        readonly byte[] _data;

        public ImageBuffer(int width, int height, byte[] data)
        {
            Width = width;
            Height = height;
            _data = data;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public BufferData GetBufferData(AccesType access)
        {
            return new BufferData(_data, Width * 4, Height);
        }
    }

    /// <summary>Keeps the buffer pinned at Ptr until disposed.</summary>
    public sealed class BufferData : IDisposable
    {
        GCHandle _handle;

        internal BufferData(byte[] data, int stride, int height)
        {
            _handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            Ptr = _handle.AddrOfPinnedObject();
            Stride = stride;
            Height = height;
        }

        public IntPtr Ptr { get; private set; }
        public int Stride { get; private set; }
        public int Height { get; private set; }

        public void Dispose()
        {
            if (_handle.IsAllocated) _handle.Free();
        }
    }
}
