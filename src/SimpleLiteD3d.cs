/*
 * Overlays a tracked marker in live video with a rod, a colour bar and a picture whose colour,
 * position and choice follow a reading from an AD converter on a serial port. The capture device
 * calls OnBuffer for each frame, which finds the marker, stores its pose and copies the frame into
 * a surface. MainLoop, under the same lock, puts that frame on screen. When a confident marker is
 * seen, it requests a reading, turns it into an index from 0 to 255 and pushes pose and colour
 * into a 50-slot ring that is redrawn every frame as a trail. InitializeApplication must run
 * before StartCap, and ADCInitialize before MainLoop sees a marker, because ADconvert uses the
 * port it opens. Dispose releases the Direct3D resources, and ADCTerminate stops the converter and
 * closes the port.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using jp.nyatla.nyartoolkit.cs.detector;// AR用
using jp.nyatla.nyartoolkit.cs.core;//ARToolKit用
using jp.nyatla.nyartoolkit.cs.utils;//ARToolKit用
using NyARToolkitCSUtils.Direct3d;
using NyARToolkitCSUtils.Capture;
using NyARToolkitCSUtils.NyAR;
//以下追加
using System.IO.Ports;


namespace SimpleLiteDirect3d
{
    /// <summary>
    /// Registered as the capture listener in InitializeApplication, so OnBuffer runs for each
    /// captured frame while MainLoop is called separately; both take lock(this), which guards the
    /// raster, the video surface, the pose and the marker flag that they share.
    /// </summary>
    public class SimpleLiteD3d : IDisposable, CaptureListener
    {
        //ポート番号の変更
        private const string COMPORT="COM3";
        
        /// <summary>
        /// Every buffer, texture and surface below is created from this device, and Dispose
        /// releases it only after all of them.
        /// </summary>
        private Device _device = null;
        /// <summary>
        /// Holds the 92 scaled rod vertices; _indexBuffer holds the rod's 540 16-bit indices, drawn
        /// as 180 triangles.
        /// </summary>
        private VertexBuffer _vertexBuffer = null;
        private IndexBuffer _indexBuffer = null;
        /// <summary>
        /// The 100-by-10 colour-bar quad; its index buffer _indexBufferT (six indices, two
        /// triangles) is also bound for the 25-by-25 picture quad in _vertexBufferM, since both
        /// quads list their corners in the same order.
        /// </summary>
        private VertexBuffer _vertexBufferT = null;
        private IndexBuffer _indexBufferT = null;
        /// <summary>
        /// Eleven names loaded in order into _textureS; MainLoop picks entry ADcount / 25.5
        /// truncated, so every index from 0 to 10 can be reached (255 / 25.5 = 10).
        /// </summary>
        private static string[] Texture_FileName =
		{	
		    "T00.jpg",
		    "T01.jpg",
		    "T02.jpg",
		    "T03.jpg",
		    "T04.jpg",
		    "T05.jpg",
		    "T06.jpg",
		    "T07.jpg",
		    "T08.jpg",
		    "T09.jpg",
		    "T10.jpg"
		};
		/// <summary>
		/// Loaded into _textureC and drawn on the colour-bar quad, along which the side rod slides
		/// as the reading changes.
		/// </summary>
		private const string ColorBar_FileName="ColorBar.jpg";
        private Texture _textureC = null;
        private VertexBuffer _vertexBufferM = null;
        /// <summary>
        /// Same length and order as Texture_FileName; filled by InitializeApplication and released
        /// slot by slot in Dispose.
        /// </summary>
        private Texture[] _textureS = new Texture[11];
        /// <summary>
        /// 640 by 480 sets the window client area, the capture request, the AR screen size, the
        /// video surface and the rectangle stretched onto the back buffer, so all of these change
        /// together.
        /// </summary>
        private const int SCREEN_WIDTH = 640;
        private const int SCREEN_HEIGHT = 480;
        /// <summary>
        /// Relative paths, resolved against the process working directory at the moment the files
        /// are loaded.
        /// </summary>
        private const string AR_CODE_FILE = "../../AR_Data/patt.hiro";
        private const string AR_CAMERA_FILE = "../../AR_Data/camera_para.dat";
        private const string TEXTURE_FILE_PATH = "../../Image/";
        /* for AR */
        private CaptureDevice _cap;
        /// <summary>
        /// One result object reused on every frame; getTransmationMatrix overwrites it before
        /// toD3dMatrix reads it.
        /// </summary>
        private NyARTransMatResult __OnBuffer_nyar_transmat = new NyARTransMatResult();
        private NyARSingleDetectMarker _ar;
        /// <summary>
        /// Wraps the buffer passed to OnBuffer; its stride is video_width times bytes per pixel,
        /// e.g. 640 * 32 / 8 = 2560 bytes.
        /// </summary>
        private DsBGRX32Raster _raster;
        private NyARD3dUtil _utils;
        /// <summary>
        /// Receives a copy of each captured frame in OnBuffer; MainLoop stretches it onto the back
        /// buffer, so the video shown is the last frame copied before MainLoop took the lock.
        /// </summary>
        private NyARSurface_XRGB32 _surface;
        /// <summary>
        /// Written by OnBuffer and read by MainLoop, both under lock(this); true only after a frame
        /// in which detectMarkerLite found the marker.
        /// </summary>
        private bool _is_marker_enable;
        /// <summary>
        /// The last pose detection produced. It is left unchanged when the marker is lost, so
        /// MainLoop keeps drawing at the last pose seen.
        /// </summary>
        private Matrix _trans_mat;

        /// <summary>
        /// nVertex is the number of six-float rows in _vertex and nTriangle the number of index
        /// triples in _vertexIndices; the loader and every rod DrawIndexedPrimitives call rely on
        /// these matching.
        /// </summary>
        public const int nVertex = 92;
        public const int nTriangle = 180;
        /// <summary>
        /// Scales positions only, not normals, so lighting is unaffected; a coordinate of 0.2
        /// becomes 4.0 units. MainLoop also subtracts it from the side rod's x position.
        /// </summary>
        public const float Bairitsu =20f;//ｾﾝｻｰの棒の長さの倍率を設定
        /// <summary>
        /// Length of the FIFO ring and the number of trail copies drawn on each presented frame.
        /// </summary>
        private const short nSample = 50;
        //Format:X,Y,Z,Nx,Ny,Nz
        //Cf.----    排気側●○吸気側-----
        //              後ろ前
        private static Microsoft.DirectX.Direct3D.CustomVertex.PositionNormal[] vertices = new Microsoft.DirectX.Direct3D.CustomVertex.PositionNormal[nVertex];
        /// <summary>
        /// Six floats per vertex, position then normal; positions lie within 0.2 of the origin
        /// before Bairitsu scales them.
        /// </summary>
        private static float[] _vertex = {
										//0    1    2    3    4    5
		                                //先端はsin波を回して階段状になるようにして透明度を増すと、回転するとき棒の色の反映がよくなる。
		                                //(↑この処理はLCDサンプル色に合うようにして省略しました)
                                        0f,            0.2f,          0f,              0f,    1f,    0f,
                                        0.03633f,      0.19021f,     -0.05f,           0f,   0.951287f, -0.308306f,
                                        0f,            0.19021f,     -0.0618f,         0.174705f,   0.940623f, -0.291043f,
                                        0.05878f,      0.19021f,     -0.0191f,         0.312413f,   0.940622f, -0.132769f,
                                        0.05878f,      0.19021f,      0.0191f,         0.330788f,   0.940622f,  0.076221f,
                                        0.03633f,      0.19021f,      0.05f,           0.22281f,    0.940623f,  0.256095f,
                                        0f,            0.19021f,      0.0618f,         0.029729f,    0.940623f,  0.338148f,
                                        -0.03633f,     0.19021f,      0.05f,           -0.174705f,   0.940623f,  0.291043f,
                                        -0.05878f,     0.19021f,      0.0191f,         -0.312413f,   0.940622f,  0.132769f,
                                        -0.05878f,     0.19021f,     -0.0191f,         -0.330788f,   0.940622f, -0.076221f,
                                        -0.03633f,     0.19021f,     -0.05f,           -0.21049f,    0.93368f,  -0.289717f,
                                        0f,           -0.19021f,     -0.0618f,         -0.032919f,   0.82232f,  -0.568073f,
                                        0.03633f,     -0.19021f,     -0.05f,            0.334054f,   0.809641f, -0.482586f,
                                        0f,           -0.2f,          0f,              0.553915f,   0.80964f,  -0.194065f,
                                        0.05878f,     -0.19021f,     -0.0191f,         0.562196f,   0.80964f,   0.168578f,
                                        0.05878f,     -0.19021f,      0.0191f,         0.355736f,   0.809643f,  0.46683f,
                                        0.03633f,     -0.19021f,      0.05f,           0.0134f,     0.809641f,  0.586773f,
                                        0f,           -0.19021f,      0.0618f,         -0.334054f,   0.809641f,  0.482586f,
                                        -0.03633f,    -0.19021f,      0.05f,           -0.553915f,   0.80964f,   0.194065f,
                                        -0.05878f,    -0.19021f,      0.0191f,         -0.562196f,   0.80964f,  -0.168578f,
                                        -0.05878f,    -0.19021f,     -0.0191f,         -0.396815f,   0.789858f, -0.467613f,
                                        -0.03633f,    -0.19021f,     -0.05f,          -0.009447f,   0.588687f, -0.808306f,
                                        0.0691f,       0.1618f,      -0.09511f,       0.467467f,   0.588689f, -0.659485f,
                                        0f,            0.1618f,      -0.11756f,       0.765823f,   0.588691f, -0.258763f,
                                        0.1118f,       0.1618f,      -0.03633f,       0.771659f,   0.588694f,  0.240792f,
                                        0.1118f,       0.1618f,       0.03633f,       0.48275f,    0.588689f,  0.648381f,
                                        0.0691f,       0.1618f,       0.09511f,       0.009447f,   0.588687f,  0.808306f,
                                        0f,            0.1618f,       0.11756f,      -0.467467f,   0.588689f,  0.659485f,
                                        -0.0691f,      0.1618f,       0.09511f,      -0.765823f,   0.588691f,  0.258763f,
                                        -0.1118f,      0.1618f,       0.03633f,      -0.771659f,   0.588694f, -0.240792f,
                                        -0.1118f,      0.1618f,      -0.03633f,      -0.48275f,    0.588689f, -0.648381f,
                                        -0.0691f,      0.1618f,      -0.09511f,      -0.004851f,   0.309673f, -0.950831f,
                                        0.09511f,      0.11756f,     -0.1309f,        0.55496f,    0.309671f, -0.77209f,
                                        0f,            0.11756f,     -0.1618f,        0.902794f,   0.309673f, -0.298437f,
                                        0.15388f,      0.11756f,     -0.05f,          0.905793f,   0.309668f,  0.289213f,
                                        0.15388f,      0.11756f,      0.05f,          0.562806f,   0.309667f,  0.766392f,
                                        0.09511f,      0.11756f,      0.1309f,        0.004851f,   0.309673f,  0.950831f,
                                        0f,            0.11756f,      0.1618f,       -0.55496f,    0.309671f,  0.77209f,
                                        -0.09511f,     0.11756f,      0.1309f,       -0.902794f,   0.309673f,  0.298437f,
                                        -0.15388f,     0.11756f,      0.05f,         -0.896945f,   0.287817f, -0.335636f,
                                        -0.15388f,     0.11756f,     -0.05f ,        -0.504411f,   0.339009f, -0.79413f,
                                        -0.09511f,     0.11756f,     -0.1309f,        0f          , 0         , -1,
                                        0.1118f,       0.0618f,      -0.15388f,       0.587786f,   -0.000003f, -0.809017f,
                                        0f,            0.0618f,      -0.19021f,       0.951056f,   -0.000002f, -0.309018f,
                                        0.1809f,       0.0618f,      -0.05878f,       0.951056f,    0.000002f,  0.309018f,
                                        0.1809f,       0.0618f,       0.05878f,       0.587786f,    0.000003f,  0.809017f,
                                        0.1118f,       0.0618f,       0.15388f,       0         ,   0         , 1,
                                        0f,            0.0618f,       0.19021f,      -0.587786f,   -0.000003f,  0.809017f,
                                        -0.1118f,      0.0618f,       0.15388f,      -0.951056f,   -0.000002f,  0.309018f,
                                        -0.1809f,      0.0618f,       0.05878f,      -0.96861f,    -0.031593f, -0.24657f,
                                        -0.1809f,      0.0618f,      -0.05878f,      -0.624505f,    0.022597f, -0.780694f,
                                        -0.1118f,      0.0618f,      -0.15388f,      0.004851f,    -0.309673f, -0.950831f,
                                        0.11756f,      0f,           -0.1618f,       0.562806f,    -0.309667f, -0.766392f,
                                        0f,            0f,           -0.2f,          0.905793f,    -0.309668f, -0.289213f,
                                        0.19021f,      0f,           -0.0618f,       0.902794f,    -0.309673f,  0.298437f,
                                        0.19021f,      0f,           0.0618f,        0.554961f,   -0.309671f,  0.77209f,
                                        0.11756f,      0f,            0.1618f,      -0.004851f,    -0.309673f,  0.950831f,
                                        0f,            0f,            0.2f,         -0.562806f,    -0.309667f,  0.766392f,
                                        -0.11756f,     0f,            0.1618f,      -0.905793f,    -0.309668f,  0.289213f,
                                        -0.19021f,     0f,           0.0618f,       -0.902794f,    -0.309673f, -0.298437f,
                                        -0.19021f,     0f,          -0.0618f,       -0.554961f,    -0.309671f, -0.77209f,
                                        -0.11756f,     0f,          -0.1618f,        0.009447f,    -0.588687f, -0.808306f,
                                        0.1118f,      -0.0618f,     -0.15388f,       0.48275f,     -0.588689f, -0.648381f,
                                        0f,           -0.0618f,     -0.19021f,       0.771659f,    -0.588694f, -0.240792f,
                                        0.1809f,      -0.0618f,	    -0.05878f,      0.74246f    , -0.60631f ,  0.284853f,
                                        0.1809f,      -0.0618f,      0.05878f,       0.437992f,    -0.561835f,  0.701786f,
                                        0.1118f,      -0.0618f,      0.15388f,      -0.009447f,    -0.588687f,  0.808306f,
                                        0f,           -0.0618f,      0.19021f,      -0.48275f,     -0.588689f,  0.648381f,
                                        -0.1118f,     -0.0618f,      0.15388f,      -0.771659f,    -0.588694f,  0.240792f,
                                        -0.1809f,     -0.0618f,      0.05878f,      -0.765823f,    -0.588691f, -0.258763f,
                                        -0.1809f,     -0.0618f,     -0.05878f,      -0.467467f,    -0.588689f, -0.659485f,
                                        -0.1118f,     -0.0618f,     -0.15388f,      0.0134f,      -0.809641f, -0.586773f,
                                        0.09511f,     -0.11756f,    -0.1309f,       0.355736f,    -0.809643f, -0.46683f,
                                        0f,           -0.11756f,    -0.1618f,       0.562194f,    -0.809642f, -0.168576f,
                                        0.15388f,     -0.11756f,    -0.05f,         0.542518f,    -0.827486f,  0.14471f,
                                        0.15388f,     -0.11756f,     0.05f,         0.372934f,    -0.796035f,  0.476706f,
                                        0.09511f,     -0.11756f,     0.1309f,       -0.0134f,     -0.809641f,  0.586773f,
                                        0f,           -0.11756f,     0.1618f,       -0.355736f,   -0.809643f,  0.46683f,
                                        -0.09511f,    -0.11756f,     0.1309f,       -0.562194f,   -0.809642f,  0.168576f,
                                        -0.15388f,    -0.11756f,     0.05f,         -0.553912f,   -0.809642f, -0.194065f,
                                        -0.15388f,    -0.11756f,    -0.05f,         -0.334054f,   -0.809642f, -0.482585f,
                                        -0.09511f,    -0.11756f,    -0.1309f,        0.029729f,   -0.940623f, -0.338148f,
                                        0.0691f,      -0.1618f,     -0.09511f,       0.22281f,    -0.940623f, -0.256092f,
                                        0f,           -0.1618f,     -0.11756f,       0.330786f,   -0.940623f, -0.076218f,
                                        0.1118f,      -0.1618f,     -0.03633f,       0.312413f,   -0.940623f,  0.132766f,
                                        0.1118f,      -0.1618f,      0.03633f,       0.174707f,   -0.940623f,  0.291041f,
                                        0.0691f,      -0.1618f,      0.09511f,       -0.029729f,  -0.940623f,  0.338148f,
                                        0f,           -0.1618f,      0.11756f,       -0.22281f,   -0.940623f,  0.256092f,
                                        -0.0691f,     -0.1618f,      0.09511f,       -0.330786f,  -0.940623f,  0.076218f,
                                        -0.1118f,     -0.1618f,      0.03633f,       -0.312413f,  -0.940623f, -0.132766f,
                                        -0.1118f,     -0.1618f,     -0.03633f,       -0.174707f,  -0.940623f, -0.291041f,
                                        -0.0691f,     -0.1618f,     -0.09511f,       0f,           -1f,       0,
                                        };

        /// <summary>
        /// Triangle list in triples: a fan of ten around vertex 0, a fan of ten around vertex 13,
        /// then eight bands of twenty between rings of ten vertices, 20 + 20 + 8 * 20 = 180
        /// triangles.
        /// </summary>
        private static short[] _vertexIndices = {0,1,2,
                                                 0,3,1,
                                                 0,4,3,
                                                 0,5,4,
                                                 0,6,5,
                                                 0,7,6,
                                                 0,8,7,
                                                 0,9,8,
                                                 0,10,9,
                                                 0,2,10,
                                                 
                                                 11,12,13,
                                                 12,14,13,
                                                 14,15,13,
                                                 15,16,13,
                                                 16,17,13,
                                                 17,18,13,
                                                 18,19,13,
                                                 19,20,13,
                                                 20,21,13,
                                                 21,11,13,
                        
                                                 1,22,23,
                                                 1,23,2,
                                                 3,24,22,
                                                 3,22,1,
                                                 4,25,24,
                                                 4,24,3,
                                                 5,26,25,
                                                 5,25,4,
                                                 6,27,26,
                                                 6,26,5,
                                                 7,28,27,
                                                 7,27,6,
                                                 8,29,28,
                                                 8,28,7,
                                                 9,30,29,
                                                 9,29,8,
                                                 10,31,30,
                                                 10,30,9,
                                                 10,2,23,
                                                 10,23,31,
                                                 
                                                 22,32,33,
                                                 22,33,23,
                                                 24,34,32,
                                                 24,32,22,
                                                 25,35,34,
                                                 25,34,24,
                                                 26,36,35,
                                                 26,35,25,
                                                 27,37,36,
                                                 27,36,26,
                                                 28,38,37,
                                                 28,37,27,
                                                 29,39,38,
                                                 29,38,28,
                                                 30,40,39,
                                                 30,39,29,
                                                 31,41,40,
                                                 31,40,30,
                                                 23,33,41,
                                                 23,41,31,
                        
                                                 32,42,43,
                                                 32,43,33,
                                                 34,44,42,
                                                 34,42,32,
                                                 35,45,44,
                                                 35,44,34,
                                                 36,46,45,
                                                 36,45,35,
                                                 37,47,46,
                                                 37,46,36,
                                                 38,48,47,
                                                 38,47,37,
                                                 39,49,48,
                                                 39,48,38,
                                                 40,50,49,
                                                 40,49,39,
                                                 41,51,50,
                                                 41,50,40,
                                                 33,43,51,
                                                 33,51,41,
                                                 
                                                 42,52,53,
                                                 42,53,43,
                                                 44,54,52,
                                                 44,52,42,
                                                 45,55,54,
                                                 45,54,44,
                                                 46,56,55,
                                                 46,55,45,
                                                 47,57,56,
                                                 47,56,46,
                                                 48,58,57,
                                                 48,57,47,
                                                 49,59,58,
                                                 49,58,48,
                                                 50,60,59,
                                                 50,59,49,
                                                 50,51,61,
                                                 50,61,60,
                                                 43,53,61,
                                                 43,61,51,
                                                 
                                                 52,62,63,
                                                 52,63,53,
                                                 54,64,62,
                                                 54,62,52,
                                                 55,65,64,
                                                 55,64,54,
                                                 56,66,65,
                                                 56,65,55,
                                                 57,67,66,
                                                 57,66,56,
                                                 58,68,67,
                                                 58,67,57,
                                                 59,69,68,
                                                 59,68,58,
                                                 60,70,69,
                                                 60,69,59,
                                                 61,71,70,
                                                 61,70,60,
                                                 53,63,71,
                                                 53,71,61,
                                                 
                                                 62,72,73,
                                                 62,73,63,
                                                 64,74,72,
                                                 64,72,62,
                                                 65,75,74,
                                                 65,74,64,
                                                 66,76,75,
                                                 66,75,65,
                                                 67,77,76,
                                                 67,76,66,
                                                 68,78,77,
                                                 68,77,67,
                                                 69,79,78,
                                                 69,78,68,
                                                 70,80,79,
                                                 70,79,69,
                                                 71,81,80,
                                                 71,80,70,
                                                 63,73,81,
                                                 63,81,71,
                        
                                                 72,82,83,
                                                 72,83,73,
                                                 74,84,82,
                                                 74,82,72,
                                                 75,85,84,
                                                 75,84,74,
                                                 75,76,86,
                                                 75,86,85,
                                                 77,87,86,
                                                 77,86,76,
                                                 78,88,87,
                                                 78,87,77,
                                                 79,89,88,
                                                 79,88,78,
                                                 80,90,89,
                                                 80,89,79,
                                                 81,91,90,
                                                 81,90,80,
                                                 73,83,91,
                                                 73,91,81,
                                                 
                                        82,12,11,
                                        82,11,83,
                                        84,14,12,
                                        84,12,82,
                                        85,15,14,
                                        85,14,84,
                                        86,16,15,
                                        86,15,85,
                                        87,17,16,
                                        87,16,86,
                                        88,18,17,
                                        88,17,87,
                                        89,19,18,
                                        89,18,88,
                                        90,20,19,
                                        90,19,89,
                                        91,21,20,
                                        91,20,90,
                                        83,11,21,
                                        83,21,91,
                                        };

        // 同じく３Ｄモデル(テクスチャ貼り付き)の色々定義
        //Format:X,Y,Z,tu,tv
        /*暖色系(R,G,B)の次は寒色系(B,G,R)、256はcol256、255はcol255に対応  */
        // インジケータの各値                    0    1     2      0   1  
        private static float[] GaugeVertex = {   0f,  0f,   2f,  0f,  0f  ,
                                                100f,  0f,   2f,  1f,  0f  ,
                                                100f, 10f,   2f,  1f,  1f  ,
                                                  0f, 10f,   2f,  0f,  1f};

        /// <summary>
        /// Picture quad centred on the marker origin, 25 units a side at z 0; tv is 1 on the -y
        /// edge and 0 on the +y edge, so the texture's top row lands on the +y side.
        /// </summary>
        private static float[] MikuGaugeVertex = { -12.5f, -12.5f,    0f,  0f,  1f,
                                                    12.5f, -12.5f,    0f,  1f,  1f,
                                                    12.5f,  12.5f,    0f,  1f,  0f,
                                                   -12.5f,  12.5f,    0f,  0f,  0f};
        /// <summary>
        /// Two triangles, 0-1-2 and 2-3-0, covering the four corners of either quad; six 16-bit
        /// indices fill the 12-byte _indexBufferT exactly.
        /// </summary>
        private static short[] GaugeIndex = {0,1,2,   2,3,0};

        /// <summary>
        /// Filled once in InitializeApplication and written back into their vertex buffers on every
        /// presented frame.
        /// </summary>
        private static CustomVertex.PositionTextured[] verticesT = new CustomVertex.PositionTextured[4];
        private static CustomVertex.PositionTextured[] verticesM = new CustomVertex.PositionTextured[4];
        /* ARToolKit対応 */
        private static Matrix[] FIFO_mat = new Matrix[nSample];
        /// <summary>
        /// FIFO_mat and FIFO_color form one ring of 50, and the same slot in both arrays belongs to
        /// one reading. MainLoop walks it with the same nSample.
        /// </summary>
        private static int[] FIFO_color = new int[nSample];
        /// <summary>
        /// wp is the slot the next reading goes into; it runs from 0 to 49 and then wraps to 0.
        /// </summary>
        private short wp = 0;
        /// <summary>
        /// rp starts each presented frame at the newest slot and walks backwards through the ring
        /// while the trail is drawn.
        /// </summary>
        private short rp = 0;
        
        /* ADコンバータからの温度計測値用 */
        private int ADcount = 1;                    //ADコンバータからの不定値対策
        /// <summary>
        /// Counts MainLoop calls from 1; the scene is drawn and presented only once it reaches 50,
        /// after which it stays at 50 and every call draws. Readings can still enter the ring
        /// during the first 49 calls.
        /// </summary>
        private int LoopNum = 1;                    //数値取得のループ回数
        /// <summary>
        /// 256 colours indexed by the scaled reading 0 to 255, in five ramps of 51 or 52 entries as
        /// labelled; the 0xRRGGBB values are passed to Color.FromArgb when materials are built.
        /// </summary>
        private static int[] ColorLookupTable = {  //moveSampleLowerBGRの値(ARToolKitで取得)をColor型にするためのデータ
                     //白→灰
                     0xFFFFFF, 0xFBFBFB, 0xF7F7F7, 0xF3F3F3, 0xEFEFEF, 0xEBEBEB, 0xE7E7E7, 0xE4E4E4,
                     0xE0E0E0, 0xDCDCDC, 0xD8D8D8, 0xD4D4D4, 0xD0D0D0, 0xCCCCCC, 0xC8C8C8, 0xC4C4C4,
                     0xC0C0C0, 0xBCBCBC, 0xB8B8B8, 0xB4B4B4, 0xB1B1B1, 0xADADAD, 0xA9A9A9, 0xA5A5A5,
                     0xA1A1A1, 0x9D9D9D, 0x999999, 0x959595, 0x919191, 0x8D8D8D, 0x898989, 0x858585,
                     0x828282, 0x7E7E7E, 0x7A7A7A, 0x767676, 0x727272, 0x6E6E6E, 0x6A6A6A, 0x666666,
                     0x626262, 0x5E5E5E, 0x5A5A5A, 0x565656, 0x525252, 0x4F4F4F, 0x4B4B4B, 0x474747,
                     0x434343, 0x3F3F3F, 0x3B3B3B,
                     //青→水色
                     0x0000FF, 0x0005FF, 0x000AFF, 0x000FFF, 0x0014FF, 0x0019FF, 0x001EFF, 0x0023FF,
                     0x0028FF, 0x002DFF, 0x0032FF, 0x0037FF, 0x003CFF, 0x0041FF, 0x0046FF, 0x004BFF,
                     0x0050FF, 0x0055FF, 0x005AFF, 0x005FFF, 0x0064FF, 0x0069FF, 0x006EFF, 0x0073FF,
                     0x0078FF, 0x007DFF, 0x0082FF, 0x0087FF, 0x008CFF, 0x0091FF, 0x0096FF, 0x009BFF,
                     0x00A0FF, 0x00A5FF, 0x00AAFF, 0x00AFFF, 0x00B4FF, 0x00B9FF, 0x00BEFF, 0x00C3FF,
                     0x00C8FF, 0x00CDFF, 0x00D2FF, 0x00D7FF, 0x00DCFF, 0x00E1FF, 0x00E6FF, 0x00EBFF,
                     0x00F0FF, 0x00F5FF, 0x00FAFF, 0x00FFFF,
                     //水色→緑
                     0x00FFFA, 0x00FFF5, 0x00FFF0, 0x00FFEB, 0x00FFE6, 0x00FFE1, 0x00FFDC, 0x00FFD7,
                     0x00FFD2, 0x00FFCD, 0x00FFC8, 0x00FFC3, 0x00FFBE, 0x00FFB9, 0x00FFB4, 0x00FFAF,
                     0x00FFAA, 0x00FFA5, 0x00FFA0, 0x00FF9B, 0x00FF96, 0x00FF91, 0x00FF8C, 0x00FF87,
                     0x00FF82, 0x00FF7D, 0x00FF78, 0x00FF73, 0x00FF6E, 0x00FF69, 0x00FF64, 0x00FF5F,
                     0x00FF5A, 0x00FF55, 0x00FF50, 0x00FF4B, 0x00FF46, 0x00FF41, 0x00FF3C, 0x00FF37,
                     0x00FF32, 0x00FF2D, 0x00FF28, 0x00FF23, 0x00FF1E, 0x00FF19, 0x00FF14, 0x00FF0F,
                     0x00FF0A, 0x00FF05, 0x00FF00,
                     //緑→黄
                     0x05FF00, 0x0AFF00, 0x0FFF00, 0x14FF00, 0x19FF00, 0x1EFF00, 0x23FF00, 0x28FF00,
                     0x2DFF00, 0x32FF00, 0x37FF00, 0x3CFF00, 0x41FF00, 0x46FF00, 0x4BFF00, 0x50FF00,
                     0x55FF00, 0x5AFF00, 0x5FFF00, 0x64FF00, 0x69FF00, 0x6EFF00, 0x73FF00, 0x78FF00,
                     0x7DFF00, 0x82FF00, 0x87FF00, 0x8CFF00, 0x91FF00, 0x96FF00, 0x9BFF00, 0xA0FF00,
                     0xA5FF00, 0xAAFF00, 0xAFFF00, 0xB4FF00, 0xB9FF00, 0xBEFF00, 0xC3FF00, 0xC8FF00,
                     0xCDFF00, 0xD2FF00, 0xD7FF00, 0xDCFF00, 0xE1FF00, 0xE6FF00, 0xEBFF00, 0xF0FF00,
                     0xF5FF00, 0xFAFF00, 0xFFFF00,
                     //黄→赤
                     0xFFFA00, 0xFFF500, 0xFFF000, 0xFFEB00, 0xFFE600, 0xFFE100, 0xFFDC00, 0xFFD700,
                     0xFFD200, 0xFFCD00, 0xFFC800, 0xFFC300, 0xFFBE00, 0xFFB900, 0xFFB400, 0xFFAF00,
                     0xFFAA00, 0xFFA500, 0xFFA000, 0xFF9B00, 0xFF9600, 0xFF9100, 0xFF8C00, 0xFF8700,
                     0xFF8200, 0xFF7D00, 0xFF7800, 0xFF7300, 0xFF6E00, 0xFF6900, 0xFF6400, 0xFF5F00,
                     0xFF5A00, 0xFF5500, 0xFF5000, 0xFF4B00, 0xFF4600, 0xFF4100, 0xFF3C00, 0xFF3700,
                     0xFF3200, 0xFF2D00, 0xFF2800, 0xFF2300, 0xFF1E00, 0xFF1900, 0xFF1400, 0xFF0F00,
                     0xFF0A00, 0xFF0500, 0xFF0000
                                    };

        /// <summary>
        /// Static send and receive buffers shared by every command; each command overwrites the
        /// leading bytes and passes its own length to Write.
        /// </summary>
        private static byte[] TxBuf = new byte[256];
        private static byte[] RxBuf = new byte[256];

        //以下追加
        private SerialPort SerialPort_for_ADC = new SerialPort();
        /// <summary>
        /// Holds the most recent reply line; setup and stop replies are read only to take them off
        /// the port, while ADconvert parses its reply.
        /// </summary>
        private string RxMsg;
        /// <summary>
        /// Computed in MainLoop from the raw count, then turned into the 0 to 255 index that is
        /// stored back in ADcount.
        /// </summary>
        private float Temperature;

        /// <summary>
        /// Win32 Sleep blocks the calling thread for the given milliseconds; it gives the converter
        /// time before each ReadLine.
        /// </summary>
        [DllImport("kernel32.dll")]
	    public static extern void Sleep(int dwMilliseconds); 


        /// <summary>
        /// Runs as the capture callback for each frame. Detection, pose conversion and the frame
        /// copy all happen under the lock, so MainLoop never reads a pose, flag or video surface
        /// that is halfway through being updated.
        /// </summary>
        public void OnBuffer(CaptureDevice i_sender, double i_sample_time, IntPtr i_buffer, int i_buffer_len)
        {

            NyARTransMatResult ar_trans_mat = this.__OnBuffer_nyar_transmat;
            bool is_marker_enable;
            lock (this)
            {
                // Points the raster at this callback's buffer, passing on the device's vertical
                // flip setting so detection reads the image the right way up.
                this._raster.setBuffer(i_buffer, i_sender.video_vertical_flip);
                is_marker_enable = this._ar.detectMarkerLite(this._raster, 160);//thresholdを指定
                if (is_marker_enable)
                {
                    //検出したマットを変換する。
                    this._ar.getTransmationMatrix(ar_trans_mat);
                    // Writes the Direct3D form of the pose into _trans_mat; on frames without a
                    // marker this step is skipped and _trans_mat keeps the old pose.
                    this._utils.toD3dMatrix(ar_trans_mat, ref this._trans_mat);
                }
                // Set on every frame, so a lost marker clears the flag even though the pose stays.
                this._is_marker_enable = is_marker_enable;
                //ビデオ中身をVRAMにコピー
                this._surface.CopyFromXRGB32(this._raster);
            }
        }
        /// <summary>
        /// Starts frame delivery to OnBuffer; InitializeApplication must have run first, since
        /// OnBuffer uses _raster, _ar, _utils and _surface that it creates.
        /// </summary>
        public void StartCap(){
            this._cap.StartCapture();
        }
        /// <summary>
        /// Stops the capture started by StartCap.
        /// </summary>
        public void StopCap(){
            this._cap.StopCapture();
        }


        /// <summary>
        /// Creates the device in up to three attempts: hardware with hardware vertex processing,
        /// then hardware with software vertex processing, then the reference rasterizer. Each
        /// failure is written to the debug output, and only the last one propagates to the caller.
        /// </summary>
        private Device PrepareD3dDevice(Control i_window)
        {
            // Windowed, with one flipped back buffer, X8R8G8B8 colour and an automatic 16-bit
            // depth buffer; the depth buffer is needed because InitializeApplication turns on Z
            // testing.
            PresentParameters present_params = new PresentParameters();
            present_params.Windowed = true;
            present_params.SwapEffect = SwapEffect.Flip;
            present_params.BackBufferFormat = Format.X8R8G8B8;
            present_params.BackBufferCount = 1;
            present_params.EnableAutoDepthStencil = true;
            present_params.AutoDepthStencilFormat = DepthFormat.D16;
            /* Direct3Dを初期化 */
            CreateFlags flag = CreateFlags.FpuPreserve;
            // The same parameter array is passed to every attempt.
            PresentParameters[] pps = new PresentParameters[] { present_params };
            try
            {
                // FpuPreserve is added to every attempt so Direct3D does not switch the FPU to
                // single precision, which would affect double arithmetic elsewhere in the process.
                return new Device(0, DeviceType.Hardware, i_window.Handle, flag | CreateFlags.HardwareVertexProcessing, pps);
            }
            catch (Exception ex0)
            {
                Debug.WriteLine(ex0.ToString());
                try
                {
                    // Falls back to software vertex processing on the same hardware adapter.
                    return new Device(0, DeviceType.Hardware, i_window.Handle,flag |CreateFlags.SoftwareVertexProcessing,pps);
                }
                catch (Exception ex1)
                {
                    Debug.WriteLine(ex1.ToString());
                    try
                    {
                        // Last resort: the reference rasterizer, which runs entirely in software.
                        return new Device(0, DeviceType.Reference, i_window.Handle, flag | CreateFlags.SoftwareVertexProcessing, pps);
                    }
                    catch (Exception ex2)
                    {
                        throw ex2;
                    }
                }
            }
        }

        /// <summary>
        /// アプリケーションの初期化
        /// </summary>
        /// <param name="topLevelForm"></param>
        /// <param name="i_cap_device"></param>
        /// <returns></returns>
		public bool InitializeApplication(Form1 topLevelForm,CaptureDevice i_cap_device)
		{
			// Sizes the client area to 640 by 480 before the device is created; in windowed mode,
			// with no back buffer size set, the back buffer takes its size from this client area.
			topLevelForm.ClientSize = new Size(SCREEN_WIDTH, SCREEN_HEIGHT);
            // Registers this object so the capture device delivers frames to OnBuffer.
            i_cap_device.SetCaptureListener(this);
            // Requests 640 by 480 at 30 frames per second; the raster is then sized from
            // video_width, video_height and video_bit_count as the device reports them.
            i_cap_device.PrepareCapture(SCREEN_WIDTH, SCREEN_HEIGHT,30f);
            // Kept so StartCap and StopCap can reach the device.
            this._cap = i_cap_device;
            /* for AR */
            this._raster = new DsBGRX32Raster(i_cap_device.video_width, i_cap_device.video_height, i_cap_device.video_width * i_cap_device.video_bit_count / 8);
            NyARParam ar_param = new NyARParam();
            // The camera parameters are read from file and rescaled to the screen below; the same
            // object later gives the projection matrix and the viewport size.
            ar_param.loadARParamFromFile(AR_CAMERA_FILE);
            ar_param.changeScreenSize(SCREEN_WIDTH, SCREEN_HEIGHT);//スクリーンサイズの変更
            // A 16 by 16 pattern grid, filled from AR_CODE_FILE on the next line.
            NyARCode ar_code = new NyARCode(16,16);//マーカーサイズを16とする
            ar_code.loadARPattFromFile(AR_CODE_FILE);
            // Single-marker detector built from the camera parameters, the pattern and the
            // raster's buffer type, so it reads _raster directly; 25.0 is passed as the marker
            // width, the unit in which pose translations, and so the offsets in MainLoop, are
            // measured.
            this._ar = new NyARSingleDetectMarker(ar_param, ar_code, 25.0, this._raster.getBufferType(), 2);//thresholdを25とする
            
            // Converts NyARToolkit results to Direct3D matrices: the pose in OnBuffer and the
            // projection below.
            this._utils = new NyARD3dUtil();
            
            this._ar.setContinueMode(true);

		    /* U2K内部用Direct3Dデバイスオブジェクト生成 */
		    this._device = PrepareD3dDevice(topLevelForm);
           
		    /* レンダリングステート設定 */
		    this._device.RenderState.ZBufferEnable = true;
		    // LessEqual lets a fragment at equal depth pass, so trail copies drawn at an identical
		    // pose still show the later colour.
		    this._device.RenderState.ZBufferFunction = Compare.LessEqual;
		    this._device.RenderState.Lighting = true;
		    // One white directional light pointing along (-1, -1, -1) normalised (0.57735 is
		    // 1/√3); only the rod uses it, since MainLoop turns lighting off before the textured
		    // quads.
		    this._device.Lights[0].Type = LightType.Directional;
		    this._device.Lights[0].Diffuse=Color.White;//色・光強度　
		    this._device.Lights[0].Direction = new Vector3(-0.57735f, -0.57735f, -0.57735f);//方向
		    this._device.Lights[0].Enabled = true;
		    /* 環境光 */
		    this._device.RenderState.Ambient = Color.FromArgb(0x202020);

		    Matrix wk_projection = new Matrix();
		    // The projection comes from the camera parameters, so drawn geometry lines up with the
		    // video image.
		    this._utils.toCameraFrustumRH(ar_param, ref wk_projection);

		    /* ビュワー用パースペクティブ行列 */
		    this._device.Transform.Projection = wk_projection;

		    /* ビュー行列（ビュー行列を操作することはカメラを動かす（視点を動かす）） */
		    Vector3 eye_pt = new Vector3(0f, 0f, 0f);      //カメラ位置
		    Vector3 look_pt = new Vector3(0f, 0f, 1f);    //カメラの焦点
		    Vector3 up_pt = new Vector3(0f, 1.0f, 0f);    //カメラの上方向
            // Camera at the origin looking along +Z with +Y up; all placement comes from world
            // matrices built on _trans_mat.
            this._device.Transform.View = Matrix.LookAtLH(eye_pt, look_pt, up_pt);
               
           /**************************************
            * No.1　銀色の棒状モデルを初期化
            ***************************************/

            /* ViewPort取得 */
            Viewport vpt = new Viewport();
            vpt.X = 0;
            vpt.Y = 0;
            // The viewport covers the screen size held by the camera parameters, which
            // changeScreenSize set to 640 by 480.
            vpt.Height = ar_param.getScreenSize().h;
            vpt.Width = ar_param.getScreenSize().w;
            vpt.MaxZ = 1.0f;
            this._device.Viewport = vpt;
		
		    /* ３Ｄ頂点データ生成 */
		    this._vertexBuffer=new VertexBuffer(typeof(CustomVertex.PositionNormal), nVertex, this._device, 0, CustomVertex.PositionNormal.Format, Pool.Managed);
		    // 頂点データのロード
            for (int i = 0; i <nVertex; i++ )
			{ 
				// Row i of _vertex starts at 6*i; e.g. vertex 1 becomes position (0.7266, 3.8042,
				// -1.0), with its normal copied unchanged.
				vertices[i] = new CustomVertex.PositionNormal(_vertex[6*i]  *Bairitsu, //倍率を変更してpegに対する棒の大きさを調整
                                                              _vertex[6*i+1]*Bairitsu,
                                                              _vertex[6*i+2]*Bairitsu, 
                                                              _vertex[6*i+3],
                                                              _vertex[6*i+4],
                                                              _vertex[6*i+5]);
			}
            // Uploads all 92 vertices; the static vertices array is kept and uploaded again on
            // every presented frame.
            this._vertexBuffer.SetData(vertices, 0, 0);
		
		    /* ３Ｄモデル用インデックスデータ生成 */
            this._indexBuffer = new IndexBuffer(this._device, nTriangle * 3 * 2, Usage.WriteOnly, Pool.Managed, true);
		    // インデックスデータのロード
            this._indexBuffer.SetData(_vertexIndices, 0, 0);
            
            
            //ここまでで３Ｄモデル作成完了
				
		    /**************************************
		     * No.2　インジケータを初期化
		     ***************************************/

            /* ０番目のテクスチャの初期化 */
            this._vertexBufferT = new VertexBuffer(typeof(CustomVertex.PositionTextured), 4, this._device, 0, CustomVertex.PositionTextured.Format, Pool.Managed);
            // 頂点データのロード
            for (int i = 0; i < 4; i++)
			{ 
			    // Row i of GaugeVertex starts at 5*i: position, then texture coordinates, copied
			    // as they are.
			    verticesT[i]=new CustomVertex.PositionTextured(GaugeVertex[5*i  ], GaugeVertex[5*i+1], GaugeVertex[5*i+2],GaugeVertex[5*i+3], GaugeVertex[5*i+4]);
		    }
		    this._vertexBufferT.SetData(verticesT, 0, 0);

		    /* ３Ｄモデル用インデックスデータ生成 */
            this._indexBufferT = new IndexBuffer(this._device, 12, Usage.WriteOnly, Pool.Managed, true);
		    /* インデックスデータのロード */
            this._indexBufferT.SetData(GaugeIndex, 0, 0);

		
	   		
		    /**************************************
		     * miku+colorgauge
		     ***************************************/
		    /* ０番目のテクスチャの初期化 */
            this._vertexBufferM = new VertexBuffer(typeof(CustomVertex.PositionTextured), 4,this._device, 0, CustomVertex.PositionTextured.Format, Pool.Managed);
            // 頂点データのロード
            for (int i = 0; i < 4; i++)
			{ 
			    // The same copy for the picture quad, which MainLoop draws with _indexBufferT.
			    verticesM[i]=new CustomVertex.PositionTextured(MikuGaugeVertex[5*i], MikuGaugeVertex[5*i+1], MikuGaugeVertex[5*i+2],MikuGaugeVertex[5*i+3], MikuGaugeVertex[5*i+4]);
		    }
		    this._vertexBufferM.SetData(verticesM, 0, 0);

            /*テクスチャ画像ファイルを読み込む*/
            this._textureC = TextureLoader.FromFile(this._device, TEXTURE_FILE_PATH+ColorBar_FileName);
		    /*温度ごとのテクスチャ画像ファイルを読み込む*/
		    for (int i = 0; i <11; i++)
		    {
                // Loads T00 to T10 from TEXTURE_FILE_PATH; if a load throws, later slots stay
                // null, which Dispose checks for.
                this._textureS[i] = TextureLoader.FromFile(this._device, TEXTURE_FILE_PATH + Texture_FileName[i]);
		    }
            /* サーフェイスを作成 */
            this._surface = new NyARSurface_XRGB32(this._device, SCREEN_WIDTH, SCREEN_HEIGHT);

		    // No pose is used for new ring entries until OnBuffer reports a detection.
		    this._is_marker_enable = false;
            // Every path that gets here returns true; failures above surface as exceptions instead
            // of false.
            return true;
		}

        /// <summary>
        /// 描画ルーチン
        /// </summary>
        public void MainLoop()
        {
            // Held for the whole call, so OnBuffer waits while the scene and any serial exchange
            // in ADconvert run.
            lock (this)
            {
                /* サーフェイスを描画先に設定 */
                Surface surface = this._device.GetBackBuffer(0, 0, BackBufferType.Mono);
                /* ビデオ画像を描画 */
                //画面サイズとカメラ画像の撮影サイズが異なる場合は、アスペクト比を優先して画面全体に描画
                Rectangle rect = new Rectangle(0, 0, SCREEN_WIDTH, SCREEN_HEIGHT);
                // Copies the whole 640 by 480 video surface onto the back buffer on every call,
                // including warm-up calls that do not present.
                this._device.StretchRectangle(this._surface.d3d_surface, rect, surface, rect, TextureFilter.None);
                /* ３Ｄ描画 */
                if (this._is_marker_enable && _ar.getConfidence() > 0.4)
                {
                    //温度計測値読み出し
                    ADconvert();
                    // Worked example: a raw count of 3,500,000 gives 1.17 * 3,500,000 / 13,589.545
                    // ≈ 301.34, minus 273.15 ≈ 28.19. Up to this point ADcount holds the raw
                    // count, not the index.
                    Temperature = (1.17f * ADcount) / (13589.545f) - 273.15f;//変換式(1周期)
                    // Maps the value in steps of 0.2 starting at -10: 28.19 gives 38.19 * 5 =
                    // 190.95, truncated to 190. Only -10 up to just under 41.2 lands inside 0 to
                    // 255 before the clamps.
                    ADcount = (int)((Temperature + 10) * 5);//持ってきた値－40で1mVのオフセット。５倍の倍率で50mVの温度ゲインが参考値として得られるが、データを見て倍率は調整すべき。
                    // The clamps keep ADcount a valid index into the 256-entry ColorLookupTable
                    // and keep image_choice between 0 and 10.
                    if (ADcount < 0) ADcount = 0;//ゼロ以下の対策
                    if (ADcount > 255) ADcount = 255;//255以上の対策
                    if (ADcount != -1)
                    {
                        /* ポリゴンの位置と向き */
                        Matrix m = Matrix.Translation(-0.0f, 25.0f, 3.0f);//-は指定された方向に3移動 ここでpegに対する棒の大きさを調節
                        // In Direct3D's row-vector order, the offset of 25 along y and 3 along z
                        // is applied in marker space first and the marker pose second, so the rod
                        // floats at a fixed spot relative to the marker.
                        m *= this._trans_mat;

                        //前のデータを繰り返し描く
                        FIFO_mat[wp] = m;
                        // Pose and colour go into the same slot, so each trail copy is drawn in
                        // the colour measured when its pose was stored.
                        FIFO_color[wp] = ColorLookupTable[ADcount];
                        // rp is set to the newest slot before wp advances; the drawing below
                        // starts from here.
                        rp = wp;//読察場所を書き込み場所に合わせる
                        wp++;
                        // After 50 readings, each new one overwrites the oldest slot.
                        if (wp == nSample) wp = 0;//決められた量だけ描いたら頭に戻る
                    }

                }
                //ここまではＡＲ処理 処理は絵を(num~50)書くことを継続する(残像効果と順番を替える役割)
                if (LoopNum == 50)
                {
                    //まずは、ポリゴンを描く。
                    this._device.BeginScene();

                    /* ビューポートを自分でクリア */
                    this._device.Clear(ClearFlags.ZBuffer, System.Drawing.Color.DarkBlue, 1.0f, 0);
                    // Binds the rod mesh (vertex buffer, PositionNormal format and index buffer)
                    // for the side rod and every trail copy below.
                    this._device.SetStreamSource(0, _vertexBuffer, 0);
                    this._device.VertexFormat = CustomVertex.PositionNormal.Format;
                    this._device.Indices = this._indexBuffer;

                    // Lighting is turned on again on every presented frame because the quad pass
                    // at the end of the previous frame turned it off.
                    this._device.RenderState.Lighting = true;
                    this._device.Lights[0].Enabled = true;
                            
                    // Scales the index to 0 to just under 100 across the colour bar: 190 gives 100
                    // * 190 / 256 ≈ 74.2.
                    float gauge = (100.0f * ADcount) / (256.0f);//gauge変更
                    // The bar quad spans x 0 to 100 and is shifted by -20, so it covers -20 to 80;
                    // subtracting Bairitsu (20) puts the side rod at the same fraction along it,
                    // e.g. 74.2 - 20 = 54.2. It sits at y -20, above the bar's y range of -35 to
                    // -25.
                    Matrix wp2 = Matrix.Translation(gauge - Bairitsu, -20.0f, -5.0f);//棒を横に置く
                                                                      
                    // Follows the current pose, so the side rod moves with the marker; when no
                    // marker was seen this frame, the last pose and the last ADcount are used.
                    wp2 *= this._trans_mat;//行列の積による運動

                    //次に、今までのデータを描く(残像効果)
                    Microsoft.DirectX.Direct3D.Material MyMaterial = new Microsoft.DirectX.Direct3D.Material();
                    // Diffuse, ambient and emissive all take the newest colour, so faces turned
                    // away from the light still show it; specular stays white.
                    MyMaterial.Diffuse = Color.FromArgb(FIFO_color[rp]);
                    MyMaterial.Ambient = Color.FromArgb(FIFO_color[rp]);
                    MyMaterial.Specular = Color.White;
                    MyMaterial.SpecularSharpness = 10.0f;
                    MyMaterial.Emissive = Color.FromArgb(FIFO_color[rp]);
                    this._device.Material = MyMaterial;

                    // Uploads the same static vertex data again before the side rod is drawn.
                    this._vertexBuffer.SetData(vertices, 0, 0);
                    /* ポリゴンの位置と向き */
                    this._device.SetTransform(TransformType.World, wp2);
                    /* 描画 */
                    this._device.RenderState.CullMode = Cull.Clockwise;
                    // Draws all 180 triangles over the 92 vertices, culling faces wound clockwise
                    // on screen.
                    this._device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, nVertex, 0, nTriangle);
                    //残像を描く
                    for (int i = 0; i < nSample; i++)
                    { 
                        //set(残像用の行列と色と）
                        MyMaterial.Diffuse = Color.FromArgb(FIFO_color[rp]);
                        // Each trail copy uses the colour stored with its pose, starting from the
                        // newest slot, which matches the side rod's colour.
                        MyMaterial.Ambient = Color.FromArgb(FIFO_color[rp]);
                        MyMaterial.Specular = Color.White;
                        MyMaterial.SpecularSharpness = 10.0f;
                        MyMaterial.Emissive = Color.FromArgb(FIFO_color[rp]);
                        this._device.Material = MyMaterial;

                        // The same unchanged upload as before the side rod, repeated for each
                        // copy.
                        this._vertexBuffer.SetData(vertices, 0, 0);
                        /* ポリゴンの位置と向き */
                        this._device.SetTransform(TransformType.World, FIFO_mat[rp]);
                        /* 描画 */
                        this._device.RenderState.CullMode = Cull.Clockwise;
                        // Fifty draws per presented frame, one per slot, including slots no
                        // reading has filled yet.
                        this._device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, nVertex, 0, nTriangle);

                        // The loop runs nSample times over a ring of nSample. rp therefore walks
                        // back from the newest entry through every stored one and ends where it
                        // began, so the next frame's side rod again takes the newest colour.
                        if (rp == 0) rp = nSample - 1;//ゼロになったら末尾に戻る
                        else rp--;
                    }
                    //ここまでで棒状モデルは終了

                    /* 次に、テクスチャを描く  */
                    this._device.Lights[0].Enabled = false;
                    // With lighting off, both quads take their colour from the texture stage
                    // instead of the light.
                    this._device.RenderState.Lighting = false;

                    /* ０番目のポリゴン */
                    this._device.SetStreamSource(0, _vertexBufferT, 0);
                    // Binds the colour-bar quad with its own vertex format and the shared
                    // two-triangle index buffer.
                    this._device.VertexFormat = CustomVertex.PositionTextured.Format;
                    this._device.Indices = this._indexBufferT;
                    this._vertexBufferT.SetData(verticesT, 0, 0);
                    /* テクスチャ貼り付け */
                    this._device.SetTexture(0, this._textureC);
                    // Stage 0 computes Arg0 + Arg1 * Arg2, here Temp plus texture colour times
                    // Current. These stage settings stay on the device after this draw, so the
                    // picture quad below is combined the same way.
                    this._device.TextureState[0].ConstantColorValue = 0xAA00BB;
                    this._device.TextureState[0].ColorOperation = TextureOperation.MultiplyAdd;
                    this._device.TextureState[0].ColorArgument0 = TextureArgument.Temp;
                    this._device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
                    this._device.TextureState[0].ColorArgument2 = TextureArgument.Current;
                    // Alpha is switched off at stage 0, so only the colour result above is used.
                    this._device.TextureState[0].AlphaOperation = TextureOperation.Disable;

                    // Places the bar 20 units left of the marker origin, 35 down and -5 along z
                    // before the pose is applied.
                    Matrix wp3 = Matrix.Translation(-20f, -35f, -5f);//ゲイジを移動する一番左に設定
                          
                    //行列の積による運動
                    wp3 *= this._trans_mat;
                    /* ポリゴンの位置と向き */
                    this._device.SetTransform(TransformType.World, wp3);
                    /* 描画 */
                    this._device.RenderState.CullMode = Cull.Clockwise;
                    // Four vertices and two triangles: the whole quad.
                    this._device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4, 0, 2);

                    /* １番目のポリゴン */
                    this._device.SetStreamSource(0, _vertexBufferM, 0);
                    this._device.VertexFormat = CustomVertex.PositionTextured.Format;
                    // The same index buffer fits because both quads list their corners in the same
                    // order.
                    this._device.Indices = this._indexBufferT;
                    this._vertexBufferM.SetData(verticesM, 0, 0);
                    /* テクスチャ貼り付け */
                    int image_choice = (int)(ADcount / 25.5f);//温度に合わせて絵を替える
                    // Truncated division gives one picture per 25.5 index steps: 190 / 25.5 ≈ 7.45
                    // gives 7, so T07; 255 gives 10, the last of the 11 textures.
                    this._device.SetTexture(0, this._textureS[image_choice]);
                            
                    /* ポリゴンの位置と向き */
                    this._device.SetTransform(TransformType.World, this._trans_mat);
                    /* 描画 */
                    this._device.RenderState.CullMode = Cull.Clockwise;
                    // Drawn at the bare marker pose, so the picture is centred on the marker
                    // origin.
                    this._device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4, 0, 2);

                    // Unbinds the texture so the next frame's rod pass is drawn without it.
                    this._device.SetTexture(0, null);
                    this._device.EndScene();

                    // Presents only on drawn frames; during warm-up the back buffer receives video
                    // but is never shown.
                    this._device.Present();
                }
                else LoopNum++;//ゼロから+1して50になるまで

				
            }
        }

        /// <summary>
        /// 3Dデバイスを破棄
        /// </summary>
        public void Dispose()
        {
            // Takes the same lock so resources are not released while OnBuffer or MainLoop is
            // using them.
            lock (this)
            {
                // Each resource is checked for null, so Dispose also works after
                // InitializeApplication stopped partway.
                if (this._vertexBuffer != null)
                {
                    this._vertexBuffer.Dispose();
                }
                if (this._indexBuffer != null)
                {
                    this._indexBuffer.Dispose();
                }
                if (this._vertexBufferT != null)
                {
                    this._vertexBufferT.Dispose();
                }
                if (this._indexBufferT != null)
                {
                    this._indexBufferT.Dispose();
                }
                if (this._vertexBufferM != null)
                {
                    this._vertexBufferM.Dispose();
                }
                if (this._textureC != null)
                {
                    this._textureC.Dispose();
                }
                for (int i = 0; i < 11; i++)
                {
                    if (this._textureS[i] != null)
                    {
                        this._textureS[i].Dispose();
                    }
                }

                if (this._surface != null)
                {
                    this._surface.Dispose();
                }
                // The device goes last, after every buffer, texture and surface created from it.
                if (this._device != null)
                {
                    this._device.Dispose();
                }
            }
        }

        /// <summary>
        /// ADコンバータとの初期化ルーチン
        /// 戻り値：エラーが無いとき/True,起こったときはFalse
        /// </summary>
        public bool ADCInitialize()
        {
            //対象ポート番号
            SerialPort_for_ADC.PortName = COMPORT;
            //開く
            try
            {
                // Opens COM3 with SerialPort defaults for everything but the name; on failure a
                // message box is shown and false is returned before any command is sent.
                SerialPort_for_ADC.Open();
            }
            catch (Exception)
            {
                MessageBox.Show("シリアルポートが開けません");
                return false;
            }
            //E(エコーバックなし)
            TxBuf[0] = 69; TxBuf[1] = 0x0D; TxBuf[2] = 0x0A;
            // Each command ends in CR LF (0x0D 0x0A) and is followed by a 50 ms wait and a
            // ReadLine, which waits for a line feed (with no timeout by default) and takes the
            // reply off the port so the next command's reply is read on its own.
            SerialPort_for_ADC.Write(TxBuf, 0, 3);
            Sleep(50);
            RxMsg = SerialPort_for_ADC.ReadLine();
            //C08000A (5V単極)CODE
            TxBuf[0] = 67; TxBuf[1] = 48; TxBuf[2] = 56;
            TxBuf[3] = 48; TxBuf[4] = 48; TxBuf[5] = 48;
            TxBuf[6] = 65; TxBuf[7] = 0x0D; TxBuf[8] = 0x0A;
            // Nine bytes: seven command characters plus CR LF.
            SerialPort_for_ADC.Write(TxBuf, 0, 9);
            Sleep(50);
            RxMsg = SerialPort_for_ADC.ReadLine();
            //C105086    
            TxBuf[0] = 67; TxBuf[1] = 49; TxBuf[2] = 48;
            TxBuf[3] = 53; TxBuf[4] = 48; TxBuf[5] = 56;
            TxBuf[6] = 54; TxBuf[7] = 0x0D; TxBuf[8] = 0x0A;
            SerialPort_for_ADC.Write(TxBuf, 0, 9);
            Sleep(50);
            RxMsg = SerialPort_for_ADC.ReadLine();
            //C280A   
            TxBuf[0] = 67; TxBuf[1] = 50; TxBuf[2] = 56;
            TxBuf[3] = 48; TxBuf[4] = 65; TxBuf[5] = 0x0D;
            TxBuf[6] = 0x0A;
            // Seven bytes here: five command characters plus CR LF.
            SerialPort_for_ADC.Write(TxBuf, 0, 7);
            Sleep(50);
            RxMsg = SerialPort_for_ADC.ReadLine();
            //C30800000 スタート
            TxBuf[0] = 67; TxBuf[1] = 51; TxBuf[2] = 48;
            TxBuf[3] = 56; TxBuf[4] = 48; TxBuf[5] = 48;
            TxBuf[6] = 48; TxBuf[7] = 48; TxBuf[8] = 48;
            TxBuf[9] = 0x0D; TxBuf[10] = 0x0A;
            // Eleven bytes: nine command characters plus CR LF; this is the last setup command
            // before ADconvert starts requesting readings.
            SerialPort_for_ADC.Write(TxBuf, 0, 11);
            Sleep(50);
            RxMsg = SerialPort_for_ADC.ReadLine();

            // Reaching here returns true; the content of the replies is not checked.
            return true;
        }

        /// <summary>
        /// ADコンバータに変換を終了させるルーチン
        /// </summary>
        public void ADCTerminate()
        {
            //C08600A
            TxBuf[0] = 67; TxBuf[1] = 48; TxBuf[2] = 56;
            // Nine bytes, seven characters plus CR LF, like the setup commands.
            TxBuf[3] = 54; TxBuf[4] = 48; TxBuf[5] = 48;
            TxBuf[6] = 65; TxBuf[7] = 0x0D; TxBuf[8] = 0x0A;
            SerialPort_for_ADC.Write(TxBuf, 0, 9);
            // Waits 5 ms here against 50 ms during setup; ReadLine still blocks until the reply
            // line arrives.
            Sleep(5);
            RxMsg = SerialPort_for_ADC.ReadLine();

            // After this, ADconvert needs ADCInitialize to open the port again.
            SerialPort_for_ADC.Close();

        }
        /// <summary>
        /// 温度計測ルーチン
        /// </summary>
        public void ADconvert()
        {
            // Anything left in the input buffer is dropped so the line read below is the reply to
            // this R request.
            SerialPort_for_ADC.DiscardInBuffer();  //   'バッファクリア
            Sleep(10);
            //R
            TxBuf[0] = 82; TxBuf[1] = 0x0D; TxBuf[2] = 0x0A;
            // Three bytes: one command character plus CR LF.
            SerialPort_for_ADC.Write(TxBuf, 0, 3);
            Sleep(10);
            // Blocks until the reply line arrives; since ADconvert is called inside MainLoop's
            // lock, the whole exchange holds up OnBuffer too.
            RxMsg = SerialPort_for_ADC.ReadLine();
            // The reply is read as hexadecimal text, one digit per character, and each new digit
            // multiplies the total by 16. Six digits give 0 to 16,777,215; for example, "3567E0"
            // gives 3,500,000. When the first character is no hex digit (a sign or a space), the
            // first branch reads characters 1 to 6; otherwise the second reads characters 0 to 5.
            string ReturnStr = RxMsg.Substring(0, 1);

            // A reply shorter than seven characters makes Substring throw in this branch, and
            // shorter than six in the other.
            if (ConvertAscii(ReturnStr) == -1)
            {
                ReturnStr = RxMsg.Substring(1, 1); //'１バイトめの読み出し
                ADcount = ConvertAscii(ReturnStr);
                ReturnStr = RxMsg.Substring(2, 1); //'2バイトめの読み出し
                ADcount = ADcount * 16 + ConvertAscii(ReturnStr);
                ReturnStr = RxMsg.Substring(3, 1); //'3バイトめの読み出し
                ADcount = ADcount * 16 + ConvertAscii(ReturnStr);
                ReturnStr = RxMsg.Substring(4, 1); //'4バイトめの読み出し
                ADcount = ADcount * 16 + ConvertAscii(ReturnStr);
                ReturnStr = RxMsg.Substring(5, 1); //'5バイトめの読み出し
                ADcount = ADcount * 16 + ConvertAscii(ReturnStr);
                ReturnStr = RxMsg.Substring(6, 1); //'6バイトめの読み出し
                ADcount = ADcount * 16 + ConvertAscii(ReturnStr);

            }
            else
            {
                // Trace for "3567E0": 3, then 3*16+5 = 53, 854, 13,671, 218,750 and finally
                // 3,500,000.
                ADcount = ConvertAscii(ReturnStr); //'0バイトめの読み出し

                ReturnStr = RxMsg.Substring(1, 1); //'1バイトめの読み出し
                ADcount = ADcount * 16 + ConvertAscii(ReturnStr);
                ReturnStr = RxMsg.Substring(2, 1); //'2バイトめの読み出し
                ADcount = ADcount * 16 + ConvertAscii(ReturnStr);
                ReturnStr = RxMsg.Substring(3, 1); //'3バイトめの読み出し
                ADcount = ADcount * 16 + ConvertAscii(ReturnStr);
                ReturnStr = RxMsg.Substring(4, 1); //'4バイトめの読み出し
                ADcount = ADcount * 16 + ConvertAscii(ReturnStr);
                ReturnStr = RxMsg.Substring(5, 1); //'5バイトめの読み出し
                ADcount = ADcount * 16 + ConvertAscii(ReturnStr);

            }
        }


        /// <summary>
        /// Ascii変換　変数定義　'Chr$(&H0D)キャリッジリターンCR(^M)
        /// Chr$(&H0A)(ラインフィード LF(^J))
        /// </summary>
        public int ConvertAscii(string c)
        {
            // -1 is returned for anything other than 0-9 and upper-case A-F, including lower-case
            // hex digits and spaces. ADconvert skips a first character that gives -1, and adds
            // a -1 from any later character into the total without a check.
            int ret = -1;      
            // Matches exactly one-character strings; any other string, including an empty or a
            // longer one, falls through and returns -1.
            switch (c)
            {

                case "0":
                    ret = 0;
                    break;
                case "1":
                    ret = 1;
                    break;
                case "2":
                    ret = 2;
                    break;
                case "3":
                    ret = 3;
                    break;
                case "4":
                    ret = 4;
                    break;
                case "5":
                    ret = 5;
                    break;
                case "6":
                    ret = 6;
                    break;
                case "7":
                    ret = 7;
                    break;
                case "8":
                    ret = 8;
                    break;
                case "9":
                    ret = 9;
                    break;
                case "A":
                    ret = 10;
                    break;
                case "B":
                    ret = 11;
                    break;
                case "C":
                    ret = 12;
                    break;
                case "D":
                    ret = 13;
                    break;
                case "E":
                    ret = 14;
                    break;
                case "F":
                    ret = 15;
                    break;
            }
            return ret;
        }


	}
}
