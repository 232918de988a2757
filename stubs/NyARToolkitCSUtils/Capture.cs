// Plain stand-in for the camera behind NyARToolkitCSUtils.Capture (a device): the camera list
// holds one camera when the environment variable CAMERA_FRAMES names picture files (separated
// by ':'), else none. That camera plays the pictures in turn at the prepared rate, scaled to the
// prepared size, as 32-bit XRGB rows from the top, calling OnBuffer from its own thread.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace NyARToolkitCSUtils.Capture
{
    public interface CaptureListener
    {
        void OnBuffer(CaptureDevice i_sender, double i_sample_time, IntPtr i_buffer, int i_buffer_len);
    }

    public class CaptureDeviceList
    {
        private readonly CaptureDevice[] _devices;

        public CaptureDeviceList()
        {
            string files = Environment.GetEnvironmentVariable("CAMERA_FRAMES");
            this._devices = string.IsNullOrEmpty(files) ? new CaptureDevice[0] : new CaptureDevice[] { new CaptureDevice(files.Split(Path.PathSeparator)) };
        }

        public int count
        {
            get { return this._devices.Length; }
        }

        public CaptureDevice this[int i_index]
        {
            get { return this._devices[i_index]; }
        }
    }

    public class CaptureDevice
    {
        public int video_width;
        public int video_height;
        public readonly int video_bit_count = 32;
        public readonly bool video_vertical_flip = false;
        private readonly string[] _files;
        private byte[][] _frames;
        private int _interval_ms;
        private CaptureListener _listener;
        private Thread _thread;
        private volatile bool _running;

        internal CaptureDevice(string[] i_files)
        {
            this._files = i_files;
        }

        public void SetCaptureListener(CaptureListener i_listener)
        {
            this._listener = i_listener;
        }

        public void PrepareCapture(int i_width, int i_height, float i_frame_rate)
        {
            this.video_width = i_width;
            this.video_height = i_height;
            this._interval_ms = (int)(1000 / i_frame_rate);
            this._frames = new byte[this._files.Length][];
            for (int i = 0; i < this._files.Length; i++)
            {
                using (Bitmap src = new Bitmap(this._files[i]))
                using (Bitmap frame = new Bitmap(i_width, i_height, PixelFormat.Format32bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(frame))
                    {
                        g.DrawImage(src, 0, 0, i_width, i_height);
                    }
                    BitmapData data = frame.LockBits(new Rectangle(0, 0, i_width, i_height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
                    this._frames[i] = new byte[i_width * 4 * i_height];
                    for (int y = 0; y < i_height; y++)
                    {
                        Marshal.Copy(data.Scan0 + y * data.Stride, this._frames[i], y * i_width * 4, i_width * 4);
                    }
                    frame.UnlockBits(data);
                }
            }
        }

        public void StartCapture()
        {
            this._running = true;
            this._thread = new Thread(this.Run);
            this._thread.IsBackground = true;
            this._thread.Start();
        }

        public void StopCapture()
        {
            this._running = false;
            this._thread.Join();
        }

        private void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            for (int i = 0; this._running; i = (i + 1) % this._frames.Length)
            {
                GCHandle pin = GCHandle.Alloc(this._frames[i], GCHandleType.Pinned);
                try
                {
                    this._listener.OnBuffer(this, clock.Elapsed.TotalSeconds, pin.AddrOfPinnedObject(), this._frames[i].Length);
                }
                finally
                {
                    pin.Free();
                }
                Thread.Sleep(this._interval_ms);
            }
        }
    }
}
