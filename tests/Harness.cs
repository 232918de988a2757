using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using NyARToolkitCSUtils.Capture;
using SimpleLiteDirect3d;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleLiteDirect3d.Tests
{
    /// <summary>
    /// Runs the program's classes from its own working directory, src/bin/Debug, with the camera
    /// stand-in playing pictures from tests/data and the A/D converter stand-in on ./COM3.
    /// </summary>
    static class Harness
    {
        static readonly string TestDir = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string ProgramDir = Path.GetFullPath(Path.Combine(TestDir, "../../../src/bin/Debug"));

        public static void UseFrames(params string[] names)
        {
            Directory.SetCurrentDirectory(ProgramDir);
            Environment.SetEnvironmentVariable("CAMERA_FRAMES", string.Join(":", names.Select(n => Path.Combine(TestDir, "../../data", n))));
        }

        /// <summary>
        /// Initialises the program with the camera playing the frames, starts the capture and
        /// waits until a frame shows a square.
        /// </summary>
        public static SimpleLiteD3d StartUntilFound(params string[] frames)
        {
            UseFrames(frames);
            SimpleLiteD3d app = new SimpleLiteD3d();
            app.InitializeApplication(new Form1(), new CaptureDeviceList()[0]);
            app.StartCap();
            WaitFor(() => Found(app));
            return app;
        }

        public static bool Found(SimpleLiteD3d app)
        {
            return (bool)Field(app, "_is_marker_enable");
        }

        public static object Field(object o, string name)
        {
            lock (o)
            {
                return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(o);
            }
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 500 && !condition(); i++)
            {
                Thread.Sleep(10);
            }
            Assert.True(condition(), "timed out");
        }
    }

    /// <summary>
    /// stubs/adc-converter.sh with the given readings; Commands collects what it received.
    /// </summary>
    sealed class Converter : IDisposable
    {
        readonly Process _process;
        readonly System.Text.StringBuilder _commands = new System.Text.StringBuilder();

        public Converter(params string[] readings)
        {
            string link = Path.Combine(Harness.ProgramDir, "COM3");
            File.Delete(link);
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(Harness.ProgramDir, "../../../stubs/adc-converter.sh"), string.Join(" ", readings));
            info.WorkingDirectory = Harness.ProgramDir;
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            this._process = Process.Start(info);
            this._process.ErrorDataReceived += (s, e) => { lock (this._commands) this._commands.AppendLine(e.Data); };
            this._process.BeginErrorReadLine();
            Harness.WaitFor(() => File.Exists(link));
        }

        public string[] Commands
        {
            get { lock (this._commands) return this._commands.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        public void Dispose()
        {
            // socat ends by itself once the program closes the port; killing it while it ends fails
            if (!this._process.WaitForExit(1000)) this._process.Kill();
        }
    }
}
