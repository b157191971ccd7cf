/*
 * Moves frame encoding off the caller's thread. Producers fill bitmaps and queue them, and one
 * background thread applies plugin overlays and passes each bitmap to the writer. Written bitmaps
 * go onto a stack and are reused by later AddFrame calls, so allocation only happens when the
 * stack is empty. Stop needs the thread that Start created.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;


namespace PluginAviCapture
{
    class AviThread
    {
        private ManualResetEventSlim _waitHandle = new ManualResetEventSlim();
        private volatile bool _running = false;
        private ConcurrentQueue<Bitmap> _images = new ConcurrentQueue<Bitmap>();
        private IAviWriter _aviFile;
        private Thread _thread;

        /// <summary>
        /// A recycled bitmap keeps its earlier size, so width and height only apply to new
        /// allocations. When no bitmap can be reused and more than 10 are queued, the frame is
        /// dropped.
        /// </summary>
        public void AddFrame(int width, int height, Action<Bitmap> f)
        {
            Bitmap bmp = null;
            if (!_imageStack.TryPop(out bmp))
            {
                if (_images.Count > 10)
                {
                    return;
                }
                bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            }

            if (f != null)
            {
                f(bmp);
            }

            _images.Enqueue(bmp);
            // Wakes the writer thread, which drains everything queued.
            _waitHandle.Set();
        }

        public void Start(IAviWriter  aviFile)
        {
            _aviFile = aviFile;
            _waitHandle.Reset();

            _running = true;

            _thread = new Thread(this.ThreadFunc);
            _thread.Name = "AviThread";
            _thread.Start();
        }


        /// <summary>
        /// Holds bitmaps that have already been written, for reuse. Stop disposes them only after
        /// the thread has joined, so nothing is pushed while they are being freed.
        /// </summary>
        private ConcurrentStack<Bitmap> _imageStack = new ConcurrentStack<Bitmap>();
        public void Stop()
        {
            _running = false;
            // Signalling the handle wakes a thread that is blocked in Wait, so that Join can
            // return.
            _waitHandle.Set();
            _thread.Join();

            Bitmap bmp = null;
            while (_imageStack.TryPop(out bmp))
            {
                bmp.Dispose();
            }
        }

   
        public void ThreadFunc()
        {
            try
            {
                bool running = true;
                while (running)
                {
                    _waitHandle.Wait();
                    // A Set that lands between Wait and Reset is not lost, because the drain loop
                    // below still dequeues the frame that was enqueued before that Set.
                    _waitHandle.Reset();
                    // Read before draining: every frame queued before Stop cleared the flag is
                    // written by the drain below, so Stop leaves none behind.
                    running = _running;

                    while (TrySaveFrame())
                    {
                    }
                }

            }
            catch (Exception e)
            {
                // A writer failure ends the thread, and later frames stay queued until the finally
                // block frees them.
                Util.Log.WriteException(e);
            }
            finally
            {
                Bitmap bmp = null;
                // Bitmaps left in the queue when the writer failed are disposed on exit.
                while (_images.TryDequeue(out bmp))
                {
                    bmp.Dispose();
                }
            }
        }

      

        /// <summary>
        /// Returns false only when the queue is empty. Overlay errors are logged and the frame is
        /// still written, but an exception from the writer propagates to ThreadFunc.
        /// </summary>
        private bool TrySaveFrame()
        {
            TIS.Helper.InStackProfiler.StartSection($"{nameof(AviThread)}::{nameof(TrySaveFrame)}");
            Bitmap bmp = null;
            var ret = false;
            if (_images.TryDequeue(out bmp))
            {
                try
                {
                    foreach (var p in PluginInterface.PluginManager.EnabledPlugins)
                    {
                        if (p.HasOverlay)
                        {
                            p.RenderOverlay(bmp);
                        }
                    }
                }
                catch (Exception e)
                {
                    Util.Log.WriteException(e);
                }

                _aviFile.AddFrame(bmp);
               
                // Push back image to stack. We will then use this instead of allocating a new image
                _imageStack.Push(bmp);
                ret = true;
            }
            TIS.Helper.InStackProfiler.EndSection();
            return ret;
        }
    }
}
