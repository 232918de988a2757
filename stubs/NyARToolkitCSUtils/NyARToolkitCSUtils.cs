// Small working replacement for NyARToolkitCSUtils (.NyAR, .Direct3d), which no registry serves,
// written from SimpleLiteD3d's calls: the raster over the camera's frame buffer, the copy of a
// frame into a Direct3D surface, and the marker pose and camera projection as Direct3D matrices.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using jp.nyatla.nyartoolkit.cs.core;

namespace NyARToolkitCSUtils.NyAR
{
    /// <summary>
    /// 32-bit BGRX pixels read through the pointer that setBuffer gives, a row every pitch bytes.
    /// </summary>
    public class DsBGRX32Raster
    {
        internal readonly int Width;
        internal readonly int Height;
        private readonly int _pitch;
        private IntPtr _buffer;
        private bool _flip_vertical;

        public DsBGRX32Raster(int i_width, int i_height, int i_pitch)
        {
            this.Width = i_width;
            this.Height = i_height;
            this._pitch = i_pitch;
        }

        public void setBuffer(IntPtr i_buffer, bool i_flip_vertical)
        {
            this._buffer = i_buffer;
            this._flip_vertical = i_flip_vertical;
        }

        /// <summary>
        /// 32 bits a pixel, the only layout that the detector reads.
        /// </summary>
        public int getBufferType()
        {
            return 32;
        }

        /// <summary>
        /// Row y counted from the top of the picture.
        /// </summary>
        internal IntPtr Row(int y)
        {
            return this._buffer + (this._flip_vertical ? this.Height - 1 - y : y) * this._pitch;
        }
    }
}

namespace NyARToolkitCSUtils.Direct3d
{
    using NyARToolkitCSUtils.NyAR;

    /// <summary>
    /// The camera looks along -Z with +Y up (right-handed), so the pose turns the camera's
    /// (x right, y down, z forward) into (x, -y, -z); the projection maps that space onto the
    /// frame's pixels through the camera matrix, near 10 mm and far 10000 mm.
    /// </summary>
    public class NyARD3dUtil
    {
        private const float NEAR = 10f;
        private const float FAR = 10000f;

        public void toD3dMatrix(NyARTransMatResult i_ny_result, ref Matrix o_result)
        {
            NyARTransMatResult r = i_ny_result;
            o_result = Matrix.FromArray(new float[] {
                (float)r.m00, (float)-r.m10, (float)-r.m20, 0,
                (float)r.m01, (float)-r.m11, (float)-r.m21, 0,
                (float)r.m02, (float)-r.m12, (float)-r.m22, 0,
                (float)r.m03, (float)-r.m13, (float)-r.m23, 1 });
        }

        public void toCameraFrustumRH(NyARParam i_arparam, ref Matrix o_d3d_projection)
        {
            double[] k = i_arparam.Mat;
            float w = i_arparam.getScreenSize().w;
            float h = i_arparam.getScreenSize().h;
            o_d3d_projection = Matrix.FromArray(new float[] {
                (float)(2 * k[0] / w), 0, 0, 0,
                (float)(-2 * k[1] / w), (float)(2 * k[5] / h), 0, 0,
                (float)(1 - 2 * k[2] / w), (float)(2 * k[6] / h - 1), FAR / (NEAR - FAR), -1,
                0, 0, NEAR * FAR / (NEAR - FAR), 0 });
        }
    }

    public class NyARSurface_XRGB32 : IDisposable
    {
        public readonly Surface d3d_surface;

        public NyARSurface_XRGB32(Device i_device, int i_width, int i_height)
        {
            this.d3d_surface = new Surface(i_width, i_height);
        }

        public void CopyFromXRGB32(DsBGRX32Raster i_raster)
        {
            Bitmap bmp = this.d3d_surface.Bitmap;
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            int[] row = new int[bmp.Width];
            for (int y = 0; y < bmp.Height; y++)
            {
                Marshal.Copy(i_raster.Row(y), row, 0, row.Length);
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
            }
            bmp.UnlockBits(data);
        }

        public void Dispose()
        {
            this.d3d_surface.Dispose();
        }
    }
}
