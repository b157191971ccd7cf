// Stand-in for Accord.Video.FFMPEG and Accord.Math (Accord.NET's FFmpeg writer), which no
// registry here serves and whose writer is a Windows-only mixed-mode assembly. The writer hands
// its frames to Debian's ffmpeg program on its standard input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Accord.Math
{
    public struct Rational
    {
        public Rational(int numerator, int denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public int Numerator { get; private set; }
        public int Denominator { get; private set; }

        /// <summary>The nearest fraction with a power of ten, up to a million, below the line.</summary>
        public static Rational FromDouble(double value)
        {
            int denominator = 1;
            while (System.Math.Abs(value * denominator - System.Math.Round(value * denominator)) > 1e-4 && denominator < 1000000)
            {
                denominator *= 10;
            }
            int numerator = (int)System.Math.Round(value * denominator);
            int a = System.Math.Abs(numerator), b = denominator;
            while (b != 0) { int t = a % b; a = b; b = t; }
            return a == 0 ? new Rational(0, 1) : new Rational(numerator / a, denominator / a);
        }

        public override string ToString()
        {
            return Numerator + "/" + Denominator;
        }
    }
}

namespace Accord.Video.FFMPEG
{
    public enum VideoCodec
    {
        WMV1 = 1,
        WMV2 = 2,
        H264 = 11,
    }

    public class VideoFileWriter
    {
        static readonly Dictionary<VideoCodec, string> Encoders = new Dictionary<VideoCodec, string>
        {
            { VideoCodec.WMV1, "wmv1" }, { VideoCodec.WMV2, "wmv2" }, { VideoCodec.H264, "libx264" },
        };

        FFmpegProcess _process;

        public void Open(string fileName, int width, int height, Accord.Math.Rational frameRate, VideoCodec codec, int bitRate)
        {
            _process = new FFmpegProcess(fileName, width, height, frameRate.ToString(), PixelFormat.Format24bppRgb, Encoders[codec], bitRate);
        }

        public void WriteVideoFrame(Bitmap frame)
        {
            _process.Write(frame);
        }

        public void Close()
        {
            if (_process != null) _process.Close();
            _process = null;
        }
    }

    /// <summary>
    /// One ffmpeg run that reads raw frames of one size and pixel format from its standard input
    /// and encodes them into a file; Close waits for it and throws when ffmpeg failed.
    /// </summary>
    internal class FFmpegProcess
    {
        readonly Process _process;
        readonly StringBuilder _errors = new StringBuilder();
        readonly int _width, _height;
        readonly PixelFormat _format;

        public FFmpegProcess(string fileName, int width, int height, string frameRate, PixelFormat format, string encoder, int bitRate)
        {
            _width = width;
            _height = height;
            _format = format;
            string input = format == PixelFormat.Format24bppRgb ? "bgr24" : "bgra";
            string rate = bitRate > 0 ? " -b:v " + bitRate : "";
            _process = new Process
            {
                StartInfo = new ProcessStartInfo("ffmpeg",
                    $"-y -loglevel error -f rawvideo -pix_fmt {input} -s {width}x{height} -r {frameRate} -i - -c:v {encoder}{rate} \"{fileName.Replace('\\', '/')}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardError = true,
                },
            };
            _process.ErrorDataReceived += (s, e) => { lock (_errors) _errors.AppendLine(e.Data); };
            _process.Start();
            _process.BeginErrorReadLine();
        }

        public void Write(Bitmap frame)
        {
            if (frame.Width != _width || frame.Height != _height || frame.PixelFormat != _format)
            {
                throw new ArgumentException("The frame's size or pixel format differs from the file's.");
            }
            var data = frame.LockBits(new Rectangle(0, 0, _width, _height), ImageLockMode.ReadOnly, _format);
            try
            {
                var line = new byte[_width * (Image.GetPixelFormatSize(_format) / 8)];
                for (int y = 0; y < _height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, line, 0, line.Length);
                    _process.StandardInput.BaseStream.Write(line, 0, line.Length);
                }
            }
            finally
            {
                frame.UnlockBits(data);
            }
        }

        public void Close()
        {
            _process.StandardInput.Close();
            _process.WaitForExit();
            if (_process.ExitCode != 0)
            {
                lock (_errors) throw new IOException("ffmpeg failed: " + _errors);
            }
        }
    }
}
