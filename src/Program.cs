/*
 * Runs the sample: creates the window and renderer, hands them the first capture device, then
 * renders frames until the window is closed and tears everything down in reverse order.
 */
using System;
using System.Windows.Forms;
using NyARToolkitCSUtils.Capture;

namespace SimpleLiteDirect3d
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイント
        /// </summary>
        [STAThread]
        static void Main()
        {
            Form1 frm = new Form1();
            SimpleLiteD3d sample = new SimpleLiteD3d();
            CaptureDeviceList capture_device_list = new CaptureDeviceList();
            if (capture_device_list.count < 1)
            {
                MessageBox.Show("キャプチャデバイスが見つかりません");
                return;
            }
            sample.InitializeApplication(frm, capture_device_list[0]);
            // On failure the program exits before the window is shown or capture starts.
            if (!sample.ADCInitialize())
            {
                return;
            }
            frm.Show();
            sample.StartCap();
            // Created turns false once the window closes, and DoEvents lets that close happen
            // between frames.
            while (frm.Created)
            {
                sample.MainLoop();
                Application.DoEvents();
            }
            sample.StopCap();
            sample.ADCTerminate();
            sample.Dispose();
        }
    }
}
