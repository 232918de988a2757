/*
 * Declares an empty public class, WIN32API, with no members or state.
 */
using System.Windows.Forms;
using jp.nyatla.nyartoolkit.cs.core;
using NyARToolkitCSUtils;
using Microsoft.DirectX.Direct3D;

namespace SimpleLiteDirect3d
{
    public class WIN32API {

    }
}
