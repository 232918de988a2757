// Small working replacement for NyARToolkit (jp.nyatla.nyartoolkit.cs.core, .detector, .utils),
// which no registry serves, written from SimpleLiteD3d's calls: the camera parameter and pattern
// files are read for real, detectMarkerLite finds the black square and matches its inner pattern,
// and the pose comes from the square's corners through a homography and the camera matrix.
// The parameters' lens distortion is not applied.
using System;
using System.IO;
using System.Runtime.InteropServices;
using jp.nyatla.nyartoolkit.cs.core;
using jp.nyatla.nyartoolkit.cs.utils;
using NyARToolkitCSUtils.NyAR;

namespace jp.nyatla.nyartoolkit.cs.core
{
    public class NyARIntSize
    {
        public int w;
        public int h;
    }

    /// <summary>
    /// ARToolKit camera parameters: big-endian int32 xsize and ysize, then the 3×4 camera matrix
    /// row by row as doubles, then the distortion factors.
    /// </summary>
    public class NyARParam
    {
        private readonly NyARIntSize _size = new NyARIntSize();
        internal readonly double[] Mat = new double[12];

        public void loadARParamFromFile(string i_filename)
        {
            byte[] data = File.ReadAllBytes(i_filename);
            this._size.w = (int)ReadBigEndian(data, 0, 4);
            this._size.h = (int)ReadBigEndian(data, 4, 4);
            for (int i = 0; i < 12; i++)
            {
                this.Mat[i] = BitConverter.Int64BitsToDouble(ReadBigEndian(data, 8 + 8 * i, 8));
            }
        }

        private static long ReadBigEndian(byte[] i_data, int i_offset, int i_length)
        {
            long v = 0;
            for (int i = 0; i < i_length; i++)
            {
                v = (v << 8) | i_data[i_offset + i];
            }
            return v;
        }

        public void changeScreenSize(int i_w, int i_h)
        {
            for (int i = 0; i < 4; i++)
            {
                this.Mat[i] *= (double)i_w / this._size.w;
                this.Mat[4 + i] *= (double)i_h / this._size.h;
            }
            this._size.w = i_w;
            this._size.h = i_h;
        }

        public NyARIntSize getScreenSize()
        {
            return this._size;
        }
    }

    /// <summary>
    /// An ARToolKit pattern: four directions, direction k turned by 90°·k counter-clockwise, each
    /// three colour blocks of rows × columns values. Each direction is kept as its grey values
    /// less their mean, scaled to unit length.
    /// </summary>
    public class NyARCode
    {
        private readonly int _width;
        private readonly int _height;
        internal readonly double[][] Directions = new double[4][];

        public NyARCode(int i_width, int i_height)
        {
            this._width = i_width;
            this._height = i_height;
        }

        internal int Width
        {
            get { return this._width; }
        }

        public void loadARPattFromFile(string i_filename)
        {
            string[] values = File.ReadAllText(i_filename).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int n = this._width * this._height;
            for (int d = 0; d < 4; d++)
            {
                this.Directions[d] = new double[n];
                for (int i = 0; i < 3 * n; i++)
                {
                    this.Directions[d][i % n] += int.Parse(values[d * 3 * n + i]) / 3.0;
                }
                Normalize(this.Directions[d]);
            }
        }

        /// <summary>
        /// Subtracts the mean and scales to unit length; false when all values are equal.
        /// </summary>
        internal static bool Normalize(double[] io_values)
        {
            double mean = 0, norm = 0;
            foreach (double v in io_values)
            {
                mean += v / io_values.Length;
            }
            for (int i = 0; i < io_values.Length; i++)
            {
                io_values[i] -= mean;
                norm += io_values[i] * io_values[i];
            }
            norm = Math.Sqrt(norm);
            for (int i = 0; i < io_values.Length; i++)
            {
                io_values[i] = norm > 1e-9 ? io_values[i] / norm : 0;
            }
            return norm > 1e-9;
        }
    }

    /// <summary>
    /// Marker → camera, [R|t] in millimetres, the camera's x right, y down and z forward.
    /// </summary>
    public class NyARTransMatResult
    {
        public double m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23;
    }
}

namespace jp.nyatla.nyartoolkit.cs.utils
{
    internal static class NyARLinearSystem
    {
        /// <summary>
        /// The homography h (h[8] = 1) that takes the four points (src) onto the four points (dst),
        /// both given as x0, y0, x1, y1, ...
        /// </summary>
        internal static double[] Homography(double[] i_src, double[] i_dst)
        {
            double[,] a = new double[8, 9];
            for (int i = 0; i < 4; i++)
            {
                double x = i_src[2 * i], y = i_src[2 * i + 1], u = i_dst[2 * i], v = i_dst[2 * i + 1];
                double[] r0 = { x, y, 1, 0, 0, 0, -u * x, -u * y, u };
                double[] r1 = { 0, 0, 0, x, y, 1, -v * x, -v * y, v };
                for (int j = 0; j < 9; j++)
                {
                    a[2 * i, j] = r0[j];
                    a[2 * i + 1, j] = r1[j];
                }
            }
            // ガウスの消去法(部分ピボット選択)
            for (int c = 0; c < 8; c++)
            {
                int p = c;
                for (int r = c + 1; r < 8; r++)
                {
                    if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                }
                for (int j = 0; j < 9; j++)
                {
                    double t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t;
                }
                for (int r = 0; r < 8; r++)
                {
                    if (r == c) continue;
                    double f = a[r, c] / a[c, c];
                    for (int j = c; j < 9; j++)
                    {
                        a[r, j] -= f * a[c, j];
                    }
                }
            }
            double[] h = new double[9];
            for (int i = 0; i < 8; i++)
            {
                h[i] = a[i, 8] / a[i, i];
            }
            h[8] = 1;
            return h;
        }

        internal static double[] Apply(double[] h, double x, double y)
        {
            double w = h[6] * x + h[7] * y + h[8];
            return new double[] { (h[0] * x + h[1] * y + h[2]) / w, (h[3] * x + h[4] * y + h[5]) / w };
        }
    }
}

namespace jp.nyatla.nyartoolkit.cs.detector
{
    public class NyARSingleDetectMarker
    {
        private const int MIN_AREA = 400;
        private readonly NyARParam _param;
        private readonly NyARCode _code;
        private readonly double _marker_width;
        private double _confidence;
        // 見つけた四角形の頂点(マーカーの左上、右上、右下、左下の順)
        private double[] _vertex;
        // 毎フレーム使い回す作業領域
        private byte[] _grey = new byte[0];
        private bool[] _seen;
        private int[] _stack;

        public NyARSingleDetectMarker(NyARParam i_param, NyARCode i_code, double i_marker_width, int i_input_raster_type, int i_option)
        {
            this._param = i_param;
            this._code = i_code;
            this._marker_width = i_marker_width;
        }

        /// <summary>
        /// Each pose comes from the corners of its own frame alone, so there is no history to
        /// continue from.
        /// </summary>
        public void setContinueMode(bool i_is_continue)
        {
        }

        public double getConfidence()
        {
            return this._confidence;
        }

        /// <summary>
        /// Looks at every dark region (brightness below i_threshold) that does not touch the edge
        /// of the frame and whose outline is a quadrilateral, and keeps the one whose inner pattern
        /// matches best. Returns whether any such square was found.
        /// </summary>
        public bool detectMarkerLite(DsBGRX32Raster i_raster, int i_threshold)
        {
            int w = i_raster.Width, h = i_raster.Height;
            if (this._grey.Length != w * h)
            {
                this._grey = new byte[w * h];
                this._seen = new bool[w * h];
                this._stack = new int[w * h];
            }
            byte[] grey = this._grey;
            int[] row = new int[w];
            for (int y = 0; y < h; y++)
            {
                Marshal.Copy(i_raster.Row(y), row, 0, w);
                for (int x = 0; x < w; x++)
                {
                    int p = row[x];
                    grey[y * w + x] = (byte)((((p >> 16) & 255) + ((p >> 8) & 255) + (p & 255)) / 3);
                }
            }
            bool[] seen = this._seen;
            int[] stack = this._stack;
            int[] next = new int[4];
            Array.Clear(seen, 0, seen.Length);
            int[] row_min = new int[h], row_max = new int[h], col_min = new int[w], col_max = new int[w];
            bool found = false;
            this._confidence = 0;
            for (int start = 0; start < w * h; start++)
            {
                if (seen[start] || grey[start] >= i_threshold) continue;
                // 暗い領域を塗りつぶし、行ごと列ごとの端を集める
                Fill(row_min, w); Fill(row_max, -1); Fill(col_min, h); Fill(col_max, -1);
                int area = 0, top = 0;
                bool on_edge = false;
                stack[top++] = start;
                seen[start] = true;
                while (top > 0)
                {
                    int i = stack[--top], x = i % w, y = i / w;
                    area++;
                    on_edge |= x == 0 || y == 0 || x == w - 1 || y == h - 1;
                    row_min[y] = Math.Min(row_min[y], x); row_max[y] = Math.Max(row_max[y], x);
                    col_min[x] = Math.Min(col_min[x], y); col_max[x] = Math.Max(col_max[x], y);
                    next[0] = x > 0 ? i - 1 : -1;
                    next[1] = x < w - 1 ? i + 1 : -1;
                    next[2] = i - w;
                    next[3] = i + w;
                    foreach (int n in next)
                    {
                        if (n >= 0 && n < w * h && !seen[n] && grey[n] < i_threshold)
                        {
                            seen[n] = true;
                            stack[top++] = n;
                        }
                    }
                }
                if (on_edge || area < MIN_AREA) continue;
                double[] outline = Outline(row_min, row_max, col_min, col_max);
                double[] vertex = FindQuad(outline);
                if (vertex == null) continue;
                found = true;
                this.MatchPattern(grey, w, h, vertex);
            }
            return found;
        }

        private static void Fill(int[] o_values, int i_value)
        {
            for (int i = 0; i < o_values.Length; i++)
            {
                o_values[i] = i_value;
            }
        }

        /// <summary>
        /// The outer edge points of the region, x0, y0, x1, y1, ...: its first and last pixel in
        /// each row and each column, taken at the pixels' outer sides.
        /// </summary>
        private static double[] Outline(int[] i_row_min, int[] i_row_max, int[] i_col_min, int[] i_col_max)
        {
            System.Collections.Generic.List<double> p = new System.Collections.Generic.List<double>();
            for (int y = 0; y < i_row_min.Length; y++)
            {
                if (i_row_max[y] < 0) continue;
                p.AddRange(new double[] { i_row_min[y] - 0.5, y, i_row_max[y] + 0.5, y });
            }
            for (int x = 0; x < i_col_min.Length; x++)
            {
                if (i_col_max[x] < 0) continue;
                p.AddRange(new double[] { x, i_col_min[x] - 0.5, x, i_col_max[x] + 0.5 });
            }
            return p.ToArray();
        }

        /// <summary>
        /// Four corners, clockwise on the screen, when every outline point lies on the
        /// quadrilateral that the outline's extreme points span; each corner is then refined as the
        /// crossing of the lines fitted to its two sides. Null when the outline is no quadrilateral.
        /// </summary>
        private static double[] FindQuad(double[] p)
        {
            int n = p.Length / 2;
            double cx = 0, cy = 0;
            for (int i = 0; i < n; i++)
            {
                cx += p[2 * i] / n;
                cy += p[2 * i + 1] / n;
            }
            int c0 = Farthest(p, cx, cy);
            int c2 = Farthest(p, p[2 * c0], p[2 * c0 + 1]);
            int c1 = c0, c3 = c0;
            double d1 = 0, d3 = 0;
            for (int i = 0; i < n; i++)
            {
                double d = Side(p, c0, c2, p[2 * i], p[2 * i + 1]);
                if (d > d1) { d1 = d; c1 = i; }
                if (d < d3) { d3 = d; c3 = i; }
            }
            int[] c = { c0, c1, c2, c3 };
            double size = Math.Sqrt(Dist2(p, c0, p[2 * c2], p[2 * c2 + 1]));
            double tolerance = Math.Max(2.0, size * 0.03);
            if (-d3 < size * 0.2 || d1 < size * 0.2) return null;
            // 各点を一番近い辺に振り分け、辺ごとに直線を当てはめる
            double[][] sums = new double[4][];
            for (int k = 0; k < 4; k++)
            {
                sums[k] = new double[6];
            }
            for (int i = 0; i < n; i++)
            {
                int best = -1;
                double best_d = double.MaxValue;
                for (int k = 0; k < 4; k++)
                {
                    double d = Math.Abs(Side(p, c[k], c[(k + 1) % 4], p[2 * i], p[2 * i + 1]));
                    if (d < best_d) { best_d = d; best = k; }
                }
                if (best_d > tolerance) return null;
                if (Dist2(p, c[best], p[2 * i], p[2 * i + 1]) < 4 * tolerance * tolerance || Dist2(p, c[(best + 1) % 4], p[2 * i], p[2 * i + 1]) < 4 * tolerance * tolerance) continue;
                double x = p[2 * i], y = p[2 * i + 1];
                double[] s = sums[best];
                s[0] += 1; s[1] += x; s[2] += y; s[3] += x * x; s[4] += y * y; s[5] += x * y;
            }
            double[][] lines = new double[4][];
            for (int k = 0; k < 4; k++)
            {
                lines[k] = FitLine(sums[k], p, c[k], c[(k + 1) % 4]);
            }
            double[] vertex = new double[8];
            for (int k = 0; k < 4; k++)
            {
                // 頂点kは辺k-1と辺kの交点
                double[] a = lines[(k + 3) % 4], b = lines[k];
                double det = a[0] * b[1] - a[1] * b[0];
                vertex[2 * k] = (a[2] * b[1] - a[1] * b[2]) / det;
                vertex[2 * k + 1] = (a[0] * b[2] - a[2] * b[0]) / det;
            }
            if (Side(vertex, 0, 1, vertex[4], vertex[5]) < 0)
            {
                // 画面上で時計回りにする
                Swap(vertex, 2, 6);
                Swap(vertex, 3, 7);
            }
            return vertex;
        }

        /// <summary>
        /// The line a·x + b·y = c through the points summed in s (count, Σx, Σy, Σx², Σy², Σxy);
        /// through corners i and j when fewer than two points were summed.
        /// </summary>
        private static double[] FitLine(double[] s, double[] p, int i, int j)
        {
            double mx, my, dx, dy;
            if (s[0] < 2)
            {
                mx = p[2 * i]; my = p[2 * i + 1];
                dx = p[2 * j] - mx; dy = p[2 * j + 1] - my;
            }
            else
            {
                mx = s[1] / s[0]; my = s[2] / s[0];
                double sxx = s[3] / s[0] - mx * mx, syy = s[4] / s[0] - my * my, sxy = s[5] / s[0] - mx * my;
                double angle = 0.5 * Math.Atan2(2 * sxy, sxx - syy);
                dx = Math.Cos(angle); dy = Math.Sin(angle);
            }
            return new double[] { dy, -dx, dy * mx - dx * my };
        }

        private static void Swap(double[] v, int i, int j)
        {
            double t = v[i]; v[i] = v[j]; v[j] = t;
        }

        private static int Farthest(double[] p, double x, double y)
        {
            int best = 0;
            for (int i = 1; i < p.Length / 2; i++)
            {
                if (Dist2(p, i, x, y) > Dist2(p, best, x, y)) best = i;
            }
            return best;
        }

        private static double Dist2(double[] p, int i, double x, double y)
        {
            return (p[2 * i] - x) * (p[2 * i] - x) + (p[2 * i + 1] - y) * (p[2 * i + 1] - y);
        }

        /// <summary>
        /// Signed distance of (x, y) from the line through points i and j; positive on the right
        /// of i → j on the screen (y down).
        /// </summary>
        private static double Side(double[] p, int i, int j, double x, double y)
        {
            double dx = p[2 * j] - p[2 * i], dy = p[2 * j + 1] - p[2 * i + 1];
            return (dx * (y - p[2 * i + 1]) - dy * (x - p[2 * i])) / Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Samples the inner half of the square as the pattern's rows × columns and compares it
        /// with the pattern's four directions. The best match, if better than the square kept so
        /// far, becomes the confidence, and its direction orders the corners from the marker's top
        /// left.
        /// </summary>
        private void MatchPattern(byte[] i_grey, int i_w, int i_h, double[] i_vertex)
        {
            int size = this._code.Width;
            double[] unit = { 0, 0, 1, 0, 1, 1, 0, 1 };
            double[] to_image = NyARLinearSystem.Homography(unit, i_vertex);
            double[] sample = new double[size * size];
            for (int i = 0; i < size * size; i++)
            {
                // 升目ごとに3×3点の平均
                for (int s = 0; s < 9; s++)
                {
                    double u = 0.25 + 0.5 * (i % size + (s % 3 + 0.5) / 3) / size;
                    double v = 0.25 + 0.5 * (i / size + (s / 3 + 0.5) / 3) / size;
                    double[] q = NyARLinearSystem.Apply(to_image, u, v);
                    int x = Math.Min(i_w - 1, Math.Max(0, (int)Math.Round(q[0])));
                    int y = Math.Min(i_h - 1, Math.Max(0, (int)Math.Round(q[1])));
                    sample[i] += i_grey[y * i_w + x] / 9.0;
                }
            }
            if (!NyARCode.Normalize(sample)) return;
            for (int d = 0; d < 4; d++)
            {
                double match = 0;
                for (int i = 0; i < sample.Length; i++)
                {
                    match += sample[i] * this._code.Directions[d][i];
                }
                if (match <= this._confidence) continue;
                this._confidence = match;
                // 方向dの型は正立の型を反時計回りにd回回したもの。マーカーの左上は頂点(4-d)%4
                this._vertex = new double[8];
                for (int k = 0; k < 8; k++)
                {
                    this._vertex[k] = i_vertex[(2 * (4 - d) + k) % 8];
                }
            }
        }

        /// <summary>
        /// The homography from the marker plane (x right, y up, millimetres) to the found corners,
        /// taken apart with the camera matrix into the rotation and the translation.
        /// </summary>
        public void getTransmationMatrix(NyARTransMatResult o_result)
        {
            double hw = this._marker_width / 2;
            double[] marker = { -hw, hw, hw, hw, hw, -hw, -hw, -hw };
            double[] h = NyARLinearSystem.Homography(marker, this._vertex);
            double[] k = this._param.Mat;
            // K⁻¹·H の各列(K は上三角)
            double[][] col = new double[3][];
            for (int j = 0; j < 3; j++)
            {
                double z = h[6 + j];
                double y = (h[3 + j] - k[6] * z) / k[5];
                col[j] = new double[] { (h[j] - k[1] * y - k[2] * z) / k[0], y, z };
            }
            double scale = 2 / (Norm(col[0]) + Norm(col[1]));
            if (col[2][2] < 0) scale = -scale;
            // 回転の2列を直交化する
            double[] r1 = Unit(col[0]), r2 = Unit(col[1]);
            double[] a = Unit(new double[] { r1[0] + r2[0], r1[1] + r2[1], r1[2] + r2[2] });
            double[] b = Unit(new double[] { r1[0] - r2[0], r1[1] - r2[1], r1[2] - r2[2] });
            for (int i = 0; i < 3; i++)
            {
                r1[i] = (a[i] + b[i]) * Math.Sign(scale) / Math.Sqrt(2);
                r2[i] = (a[i] - b[i]) * Math.Sign(scale) / Math.Sqrt(2);
            }
            double[] r3 = { r1[1] * r2[2] - r1[2] * r2[1], r1[2] * r2[0] - r1[0] * r2[2], r1[0] * r2[1] - r1[1] * r2[0] };
            o_result.m00 = r1[0]; o_result.m01 = r2[0]; o_result.m02 = r3[0]; o_result.m03 = col[2][0] * scale;
            o_result.m10 = r1[1]; o_result.m11 = r2[1]; o_result.m12 = r3[1]; o_result.m13 = col[2][1] * scale;
            o_result.m20 = r1[2]; o_result.m21 = r2[2]; o_result.m22 = r3[2]; o_result.m23 = col[2][2] * scale;
        }

        private static double Norm(double[] v)
        {
            return Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
        }

        private static double[] Unit(double[] v)
        {
            double n = Norm(v);
            return new double[] { v[0] / n, v[1] / n, v[2] / n };
        }
    }
}
