/*
 * Writes raw frames into a chunked file. The file starts with a header that describes the device's
 * format, and each frame follows as a type byte, a frame index, a payload length and the frame
 * data packed from 16 to 12 bits. The file is created on the first frame, and every fifth frame
 * flushes it. Once more than 2 GiB of payload has been written, the writer closes that file and
 * continues in base(n).avi. A lock serialises frame writes against Close, and the volatile flag
 * makes frames that arrive after Close do nothing.
 */
using System;
using System.Linq;
using System.Text;
using TIS.Image;
using TIS.Image.Video;

namespace PluginAviCapture
{
    class QickAndDirtyRawVideoWriter : IAviWriter
    {
        private  System.IO.FileStream _stream;

        private int _bytesPerFrame;
        private string _path;
        byte[] _buffer;
        int _cnt ;

        int _frameCount;



        int _flushCnt = 0;
        volatile bool _running = true;

        long _fileSize;


        ImageSource.VideoCaptureDevice _device;
        int _width;
        int _height;
        float _fps;
        string _baseFileName;
        int _fileIndex;

        /// <summary>
        /// Only records settings here; no file is opened until the first frame arrives.
        /// </summary>
        public QickAndDirtyRawVideoWriter(string path, ImageSource.VideoCaptureDevice device,int width, int height, float fps)
        {
            _device = device;
            _width = width;
            _height = height;
            _fps = fps;

            _baseFileName = System.IO.Path.GetFileNameWithoutExtension(path);
            _dir = System.IO.Path.GetDirectoryName(path);

            Begin(path);
        }

        /// <summary>
        /// Called for the first file and for each rollover file. It resets the chunk index so every
        /// file numbers frames from 0, and it rebuilds the header from the device's current format.
        /// </summary>
        private void Begin(string path)
        {
    
            this._path = path;

            this._flushCnt = (int)_fps;
            this._bytesPerFrame = _width * _height * 2;
            _frameCount = 0;

            _header = this.CreateHeader(_device);
         }

        private void End()
        {
            if (_stream != null)
            {
                _stream.Close();
                _stream.Dispose();
                _stream = null;
            }
        }

        /// <summary>
        /// Width and height come from the device, not from the constructor's arguments. A format
        /// name containing "Y16" gives 2 bytes per pixel, and any other gives 1.
        /// </summary>
        Header CreateHeader(ImageSource.VideoCaptureDevice device)
        {
            Header h = new Header();
            // The fixed GUID identifies the chunk layout this writer produces.
            h.Guid = Guid.Parse("{809d6b26-65d2-4048-ad50-dc67c08cce30}"); // QickAndDirtyRawVideoWriter

            h.Width = device.VideoFormatCurrrent.Width;
            h.Height = device.VideoFormatCurrrent.Height;

            if (device.VideoFormat.Contains("Y16"))
            {
                h.BytesPerPixel = 2;
            }
            else
            {
                h.BytesPerPixel = 1;
            }
            h.ByerFormat = (int)device.BayerFormat;

            // A comma decimal is turned into a dot before parsing with the invariant culture, so
            // "29,97" becomes 29.97.
            h.Framerate = System.Single.Parse(device.Framerate.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            return h;
        }

        volatile object _lockObj = new object();

        string _dir = string.Empty;
        Header _header;

        public void AddFrame(TIS.Image.ImageDescriptor desc)
        {
            if ( _running)
            {
                lock (_lockObj)
                {
                    try
                    {
                        if (_stream == null)
                        {
                            // An existing file at the target path is replaced.
                            if (System.IO.File.Exists(this._path))
                            {
                                System.IO.File.Delete(this._path);
                            }
                            _stream = System.IO.File.Create(this._path);
                            var header = TIS.Image.Util.GetBytes<Header>(_header);
                            _stream.Write(header, 0, header.Length);
                        }

                        TIS.Helper.InStackProfiler.StartSection("Compress - 16bit to 12 bit");
                        // _buffer is passed by reference, and the chunk length written below is
                        // taken from the buffer after packing.
                        TIS.Image.Util.Compress16BitTo12Bit(desc, ref _buffer);
                        TIS.Helper.InStackProfiler.EndSection();

                        TIS.Helper.InStackProfiler.StartSection("SaveToFile");

                        // Each chunk takes 9 prefix bytes, 1 for the type and 4 each for the index
                        // and length, written in the machine's byte order by BitConverter.
                        ChunkType currentType = ChunkType.Frame;
                        _stream.WriteByte((byte)currentType);
                        _stream.Write(System.BitConverter.GetBytes(_frameCount), 0, 4);
                        _stream.Write(BitConverter.GetBytes(_buffer.Length), 0, 4);
                        _stream.Write(_buffer, 0, _buffer.Length);
                        // Only payload bytes are counted, not the header or the chunk prefixes.
                        _fileSize += _buffer.Length;

                        _cnt++;

                        TIS.Helper.InStackProfiler.EndSection();
                       

                        _frameCount++;

                        // Flushing and the size check happen only every fifth frame, so a file can
                        // grow up to four frames past the limit.
                        if (_cnt >= 5)
                        {
                            _cnt = 0;
                            _stream.Flush();

                            if (_fileSize > 2147483648) // 2GB
                            {
                                _fileSize = 0;
                                End();

                                // For a base name "rec", the first file keeps its original name
                                // and later ones become rec(0).avi, rec(1).avi and so on in the
                                // same directory. The new file is created by the next frame
                                // because End left _stream null.
                                Begin(System.IO.Path.Combine(_dir, string.Format("{0}({1}).avi", _baseFileName, _fileIndex++)));
                            }

                        }
                    }
                    catch (System.IO.IOException e)
                    {
                        Util.Log.WriteException(e);
                    }
                    catch (Exception e)
                    {
                        Util.Log.WriteException(e);
                    }
                }
            }
        }

        void IAviWriter.AddFrame(System.Drawing.Bitmap bmp)
        {
        }

        /// <summary>
        /// The flag is cleared before the lock is taken, so a frame already inside the lock
        /// finishes before the stream closes, and a second Close does nothing.
        /// </summary>
        public void Close()
        {
            if (_running)
            {
                _running = false;
                lock (_lockObj)
                {
                    End();
                }
            }
        }

        /// <summary>
        /// Frame, with value 1, is the only chunk type written.
        /// </summary>
        enum ChunkType
        { 
            Frame =1
        }
      

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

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
