/*
 * Defines the program's main window, a plain form that only sets its caption.
 */
using System.Windows.Forms;

namespace SimpleLiteDirect3d
{
    /// <summary>
    /// メインウィンドウ。InitializeApplicationがクライアントサイズを640×480にする。
    /// </summary>
    public class Form1 : Form
    {
        public Form1()
        {
            this.Text = "SimpleLiteDirect3d";
        }
    }
}
