// Plain stand-in for Managed DirectX 1.1 (Microsoft.DirectX, Microsoft.DirectX.Direct3D), a
// Windows-only renderer that no registry serves. Only the members that SimpleLiteD3d and the
// NyARToolkitCSUtils replacement call. Matrix does the real math (row vectors, as Direct3D);
// the back buffer and surfaces hold real pixels, StretchRectangle copies them and Present paints
// the back buffer into the device's window. States, buffers and materials hold what they are
// given; draw calls are accepted and nothing is rasterised.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Microsoft.DirectX
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public static Matrix Translation(float x, float y, float z)
        {
            return FromArray(new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1 });
        }

        public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = Normalize(new Vector3(cameraTarget.X - cameraPosition.X, cameraTarget.Y - cameraPosition.Y, cameraTarget.Z - cameraPosition.Z));
            Vector3 x = Normalize(Cross(cameraUpVector, z));
            Vector3 y = Cross(z, x);
            return FromArray(new float[] { x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                                           -Dot(x, cameraPosition), -Dot(y, cameraPosition), -Dot(z, cameraPosition), 1 });
        }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            float[] l = left.ToArray();
            float[] r = right.ToArray();
            float[] p = new float[16];
            for (int i = 0; i < 16; i++)
            {
                for (int k = 0; k < 4; k++)
                {
                    p[i] += l[i / 4 * 4 + k] * r[k * 4 + i % 4];
                }
            }
            return FromArray(p);
        }

        private float[] ToArray()
        {
            return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }

        /// <summary>
        /// 16 values, row by row.
        /// </summary>
        internal static Matrix FromArray(float[] v)
        {
            Matrix m;
            m.M11 = v[0]; m.M12 = v[1]; m.M13 = v[2]; m.M14 = v[3];
            m.M21 = v[4]; m.M22 = v[5]; m.M23 = v[6]; m.M24 = v[7];
            m.M31 = v[8]; m.M32 = v[9]; m.M33 = v[10]; m.M34 = v[11];
            m.M41 = v[12]; m.M42 = v[13]; m.M43 = v[14]; m.M44 = v[15];
            return m;
        }

        private static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        private static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        private static Vector3 Normalize(Vector3 a)
        {
            float n = (float)Math.Sqrt(Dot(a, a));
            return new Vector3(a.X / n, a.Y / n, a.Z / n);
        }
    }
}

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware, Reference }
    [Flags]
    public enum CreateFlags { FpuPreserve = 1, HardwareVertexProcessing = 2, SoftwareVertexProcessing = 4 }
    public enum SwapEffect { Flip }
    public enum Format { X8R8G8B8 }
    public enum DepthFormat { D16 }
    public enum Compare { LessEqual }
    public enum LightType { Directional }
    public enum TransformType { World }
    public enum Cull { Clockwise }
    public enum PrimitiveType { TriangleList }
    public enum TextureOperation { MultiplyAdd, Disable }
    public enum TextureArgument { Temp, TextureColor, Current }
    public enum ClearFlags { ZBuffer }
    public enum BackBufferType { Mono }
    public enum TextureFilter { None }
    public enum Usage { WriteOnly }
    public enum Pool { Managed }
    public enum VertexFormats { PositionNormal, PositionTextured }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
        public Format BackBufferFormat;
        public int BackBufferCount;
        public bool EnableAutoDepthStencil;
        public DepthFormat AutoDepthStencilFormat;
    }

    public struct Viewport
    {
        public int X, Y, Width, Height;
        public float MaxZ;
    }

    public struct Material
    {
        public Color Diffuse, Ambient, Specular, Emissive;
        public float SpecularSharpness;
    }

    public class Light
    {
        public LightType Type;
        public Color Diffuse;
        public Vector3 Direction;
        public bool Enabled;
    }

    public class RenderStates
    {
        public bool ZBufferEnable;
        public Compare ZBufferFunction;
        public bool Lighting;
        public Color Ambient;
        public Cull CullMode;
    }

    public class Transforms
    {
        public Matrix Projection, View, World;
    }

    public class TextureStage
    {
        public int ConstantColorValue;
        public TextureOperation ColorOperation, AlphaOperation;
        public TextureArgument ColorArgument0, ColorArgument1, ColorArgument2;
    }

    public class CustomVertex
    {
        public struct PositionNormal
        {
            public const VertexFormats Format = VertexFormats.PositionNormal;
            public float X, Y, Z, Nx, Ny, Nz;

            public PositionNormal(float x, float y, float z, float nx, float ny, float nz)
            {
                this.X = x; this.Y = y; this.Z = z;
                this.Nx = nx; this.Ny = ny; this.Nz = nz;
            }
        }

        public struct PositionTextured
        {
            public const VertexFormats Format = VertexFormats.PositionTextured;
            public float X, Y, Z, Tu, Tv;

            public PositionTextured(float x, float y, float z, float u, float v)
            {
                this.X = x; this.Y = y; this.Z = z;
                this.Tu = u; this.Tv = v;
            }
        }
    }

    /// <summary>
    /// 32-bit XRGB pixels.
    /// </summary>
    public class Surface : IDisposable
    {
        internal readonly Bitmap Bitmap;

        internal Surface(int width, int height)
        {
            this.Bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);
        }

        public void Dispose()
        {
            this.Bitmap.Dispose();
        }
    }

    public class Texture : IDisposable
    {
        internal readonly Bitmap Bitmap;

        internal Texture(Bitmap bitmap)
        {
            this.Bitmap = bitmap;
        }

        public void Dispose()
        {
            this.Bitmap.Dispose();
        }
    }

    public class TextureLoader
    {
        public static Texture FromFile(Device device, string srcFile)
        {
            return new Texture(new Bitmap(srcFile));
        }
    }

    public class GraphicsBuffer : IDisposable
    {
        internal object Data;

        /// <summary>
        /// Keeps a reference to data instead of copying it, and ignores the offset and flags;
        /// Direct3D copies the data into the buffer at that offset.
        /// </summary>
        public void SetData(object data, int lockAtOffset, int flags)
        {
            this.Data = data;
        }

        public void Dispose()
        {
            this.Data = null;
        }
    }

    public class VertexBuffer : GraphicsBuffer
    {
        /// <summary>
        /// All arguments are ignored and no storage is allocated, unlike Direct3D, which creates a
        /// buffer of the given size and format on the device.
        /// </summary>
        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
        {
        }
    }

    public class IndexBuffer : GraphicsBuffer
    {
        public IndexBuffer(Device device, int sizeOfBufferInBytes, Usage usage, Pool pool, bool sixteenBitIndices)
        {
        }
    }

    public class Device : IDisposable
    {
        public readonly RenderStates RenderState = new RenderStates();
        public readonly Light[] Lights = { new Light() };
        public readonly Transforms Transform = new Transforms();
        public readonly TextureStage[] TextureState = { new TextureStage() };
        public Viewport Viewport;
        public VertexFormats VertexFormat;
        public IndexBuffer Indices;
        public Material Material;
        private Control _window;
        private Surface _backBuffer;

        /// <summary>
        /// The back buffer takes the window's client size, as a windowed device does.
        /// </summary>
        public Device(int adapter, DeviceType deviceType, IntPtr renderWindowHandle, CreateFlags behaviorFlags, PresentParameters[] presentationParameters)
        {
            this._window = Control.FromHandle(renderWindowHandle);
            this._backBuffer = new Surface(this._window.ClientSize.Width, this._window.ClientSize.Height);
        }

        public Surface GetBackBuffer(int swapChain, int backBuffer, BackBufferType backBufferType)
        {
            return this._backBuffer;
        }

        public void StretchRectangle(Surface sourceSurface, Rectangle sourceRectangle, Surface destSurface, Rectangle destRectangle, TextureFilter filter)
        {
            using (Graphics g = Graphics.FromImage(destSurface.Bitmap))
            {
                g.CompositingMode = CompositingMode.SourceCopy;
                g.InterpolationMode = InterpolationMode.NearestNeighbor;
                g.DrawImage(sourceSurface.Bitmap, destRectangle, sourceRectangle, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// The state argument is ignored and the matrix always goes to World; Direct3D sets the
        /// transform that the state names.
        /// </summary>
        public void SetTransform(TransformType state, Matrix matrix)
        {
            this.Transform.World = matrix;
        }

        public void BeginScene()
        {
        }

        /// <summary>
        /// Clears nothing; in Direct3D this fills the targets named by the flags with the colour,
        /// depth and stencil values.
        /// </summary>
        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
        }

        /// <summary>
        /// Binds nothing; in Direct3D the buffer becomes the vertex source for later draws.
        /// </summary>
        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
        {
        }

        /// <summary>
        /// Binds nothing; in Direct3D the texture is set on the given stage for later draws.
        /// </summary>
        public void SetTexture(int stage, Texture texture)
        {
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount)
        {
        }

        public void EndScene()
        {
        }

        public void Present()
        {
            using (Graphics g = this._window.CreateGraphics())
            {
                g.DrawImageUnscaled(this._backBuffer.Bitmap, 0, 0);
            }
        }

        public void Dispose()
        {
            this._backBuffer.Dispose();
        }
    }
}
