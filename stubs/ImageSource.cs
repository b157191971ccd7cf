// Stand-in for ImageSource, the camera library's device API, which cannot be had here.
// A made-up camera: its frames change from frame to frame and come both as an RGB32 buffer and
// as a 16-bit ImageDescriptor; live mode sends them at the frame rate from its own thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;

namespace ImageSource
{
    public enum DeviceClass { TFG3, TFG4, Progressive }

    public enum BayerFormat { None, RGGB, GBRG, GRBG, BGGR }

    public enum PropertyID { VideoFormat, Framerate }

    public class ICImageSource
    {
        public DeviceClass DeviceClass { get; set; }
    }

    public class DeviceProperty
    {
        public PropertyID ID { get; set; }
        public string Name { get; set; }
    }

    public class VideoFormatSize
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class PropertyUpdateEventArgs : CancelEventArgs
    {
        public PropertyID PropertyID { get; set; }
    }

    public class ImageReadyEventArgs : EventArgs
    {
        public FilterLibNet.ImageBuffer Buffer { get; set; }
        public TIS.Image.ImageDescriptor ImageDescriptor { get; set; }
    }

    public class VideoCaptureDevice
    {
        Thread _liveThread;
        volatile bool _live;
        int _frameNumber;

        /// <summary>
        /// Formats are named like "Y16 (640x480)"; the first one is current.
        /// </summary>
        public VideoCaptureDevice(DeviceClass deviceClass, params string[] videoFormats)
        {
            Source = new ICImageSource { DeviceClass = deviceClass };
            VideoFormats = videoFormats;
            VideoFormat = videoFormats[0];
            Framerate = "15";
            DeviceValid = true;
        }

        public event EventHandler<PropertyUpdateEventArgs> PropertyBeforeChange;
        public event EventHandler LiveStarted;
        public event EventHandler DeviceLost;
        public event EventHandler<ImageReadyEventArgs> ImageReady;

        public bool DeviceValid { get; private set; }
        public object Source { get; private set; }
        public string[] VideoFormats { get; private set; }
        public string VideoFormat { get; private set; }
        public string Framerate { get; private set; }
        public BayerFormat BayerFormat { get; set; }

        public List<DeviceProperty> Properties { get; } = new List<DeviceProperty>
        {
            new DeviceProperty { ID = PropertyID.VideoFormat, Name = "Video Format" },
            new DeviceProperty { ID = PropertyID.Framerate, Name = "Frame Rate" },
        };

        public VideoFormatSize VideoFormatCurrrent
        {
            get
            {
                var m = Regex.Match(VideoFormat, @"(\d+)x(\d+)");
                return new VideoFormatSize { Width = int.Parse(m.Groups[1].Value), Height = int.Parse(m.Groups[2].Value) };
            }
        }

        /// <summary>Returns false when a PropertyBeforeChange handler cancelled the change.</summary>
        public bool SetVideoFormat(string format)
        {
            if (!AllowChange(PropertyID.VideoFormat)) return false;
            VideoFormat = format;
            return true;
        }

        public bool SetFramerate(string framerate)
        {
            if (!AllowChange(PropertyID.Framerate)) return false;
            Framerate = framerate;
            return true;
        }

        bool AllowChange(PropertyID id)
        {
            var e = new PropertyUpdateEventArgs { PropertyID = id };
            PropertyBeforeChange?.Invoke(this, e);
            return !e.Cancel;
        }

        public void StartLive()
        {
            if (_live) return;
            _live = true;
            _liveThread = new Thread(() =>
            {
                while (_live)
                {
                    SendFrame();
                    Thread.Sleep((int)(1000 / float.Parse(Framerate, System.Globalization.CultureInfo.InvariantCulture)));
                }
            }) { IsBackground = true, Name = "Live" };
            _liveThread.Start();
            LiveStarted?.Invoke(this, EventArgs.Empty);
        }

        public void StopLive()
        {
            _live = false;
            if (_liveThread != null && _liveThread != Thread.CurrentThread) _liveThread.Join();
            _liveThread = null;
        }

        /// <summary>The device goes away: live mode ends and DeviceLost is raised.</summary>
        public void Lose()
        {
            StopLive();
            DeviceValid = false;
            DeviceLost?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Makes the next frame and raises ImageReady on the calling thread; returns its 16-bit
        /// pixels.
        /// </summary>
        public ushort[] SendFrame()
        {
            var size = VideoFormatCurrrent;
            int n = Interlocked.Increment(ref _frameNumber);
            var pixels = new ushort[size.Width * size.Height];
            var rgb = new byte[pixels.Length * 4];
            for (int y = 0; y < size.Height; y++)
            {
                for (int x = 0; x < size.Width; x++)
                {
                    int i = y * size.Width + x;
                    pixels[i] = (ushort)((x * 997 + y * 131 + n * 4099) & 0xFFFF);
                    rgb[i * 4] = rgb[i * 4 + 1] = rgb[i * 4 + 2] = (byte)(pixels[i] >> 8);
                    rgb[i * 4 + 3] = 255;
                }
            }
            ImageReady?.Invoke(this, new ImageReadyEventArgs
            {
                Buffer = new FilterLibNet.ImageBuffer(size.Width, size.Height, rgb),
                ImageDescriptor = new TIS.Image.ImageDescriptor(size.Width, size.Height, pixels),
            });
            return pixels;
        }
    }
}
