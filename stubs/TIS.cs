// Stand-in for the maker's image helper libraries TIS.Image, TIS.Image.Video and TIS.Helper,
// which cannot be had here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TIS.Image
{
    /// <summary>A 16-bit gray image.</summary>
    public class ImageDescriptor
    {
        public ImageDescriptor(int width, int height, ushort[] pixels)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public ushort[] Pixels { get; private set; }
    }

    public static class Util
    {
        /// <summary>The struct's bytes as it is laid out in memory.</summary>
        public static byte[] GetBytes<T>(T value) where T : struct
        {
            var bytes = new byte[Marshal.SizeOf(typeof(T))];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return bytes;
        }

        /// <summary>
        /// Keeps the upper 12 bits of each pixel and packs two pixels into three bytes: the first
        /// pixel's upper 8 bits, its lower 4 bits above the second's upper 4, the second's lower 8.
        /// The buffer is made anew when its size does not fit.
        /// </summary>
        public static void Compress16BitTo12Bit(ImageDescriptor desc, ref byte[] buffer)
        {
            var pixels = desc.Pixels;
            int size = (pixels.Length + 1) / 2 * 3;
            if (buffer == null || buffer.Length != size)
            {
                buffer = new byte[size];
            }
            for (int i = 0, o = 0; i < pixels.Length; i += 2, o += 3)
            {
                int a = pixels[i] >> 4;
                int b = i + 1 < pixels.Length ? pixels[i + 1] >> 4 : 0;
                buffer[o] = (byte)(a >> 4);
                buffer[o + 1] = (byte)(((a & 0xF) << 4) | (b >> 8));
                buffer[o + 2] = (byte)b;
            }
        }
    }

    public static class ColorConversion
    {
        public static unsafe void CopyByLines(void* dst, int dstStride, void* src, int srcStride, int lines, int bytesPerLine)
        {
            for (int y = 0; y < lines; y++)
            {
                Buffer.MemoryCopy((byte*)src + (long)y * srcStride, (byte*)dst + (long)y * dstStride, bytesPerLine, bytesPerLine);
            }
        }
    }
}

namespace TIS.Image.Video
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Header
    {
        public Guid Guid;
        public int Width;
        public int Height;
        public int BytesPerPixel;
        public int ByerFormat;
        public float Framerate;
    }
}

namespace TIS.Helper
{
    /// <summary>
    /// Times nested sections per thread; each EndSection closes the latest StartSection and adds
    /// its time to Totals under the section's name.
    /// </summary>
    public static class InStackProfiler
    {
        [ThreadStatic]
        static Stack<KeyValuePair<string, Stopwatch>> _sections;

        public static ConcurrentDictionary<string, TimeSpan> Totals { get; } = new ConcurrentDictionary<string, TimeSpan>();

        public static void StartSection(string name)
        {
            if (_sections == null) _sections = new Stack<KeyValuePair<string, Stopwatch>>();
            _sections.Push(new KeyValuePair<string, Stopwatch>(name, Stopwatch.StartNew()));
        }

        public static void EndSection()
        {
            var section = _sections.Pop();
            Totals.AddOrUpdate(section.Key, section.Value.Elapsed, (k, t) => t + section.Value.Elapsed);
        }
    }
}
