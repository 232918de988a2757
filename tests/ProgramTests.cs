/*
 * Drives the program from outside. The entry point runs on its own thread against a recorded frame
 * and the stub converter. Marker tracking is checked by pushing the marker's corners through the
 * captured pose, view and projection into viewport pixels, and temperature handling by reading
 * private fields through Harness.Field. Every test starts from Harness, which sets the working
 * directory and camera frames. Each test creates its own Converter before the program opens COM3,
 * because the Converter constructor waits for that link to exist.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using jp.nyatla.nyartoolkit.cs.detector;
using Xunit;

namespace SimpleLiteDirect3d.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainRunsOverCameraFramesAndEndsCleanlyWhenTheWindowCloses()
        {
            Harness.UseFrames("frame-marker-1.png");
            using (Converter adc = new Converter("3567E0"))
            {
                // Windows Forms needs a single-threaded apartment, so Main gets its own STA thread
                // while this thread watches the converter.
                Thread main = new Thread(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, null));
                main.SetApartmentState(ApartmentState.STA);
                main.Start();
                // At least three "R" commands mean the program has got past start-up and is
                // looping, so the window exists.
                Harness.WaitFor(() => adc.Commands.Count(c => c == "R") >= 3);
                Form form = Application.OpenForms.Cast<Form>().Single(f => f.Visible);
                // Close must run on the form's own thread; Invoke sends it there, and Join then
                // checks that Main returns within five seconds.
                form.Invoke(new Action(form.Close));
                Assert.True(main.Join(5000));
                // The first five commands must arrive in exactly this order when the port opens;
                // the last command is the one sent on shutdown.
                Assert.Equal(new[] { "E", "C08000A", "C105086", "C280A", "C30800000" }, adc.Commands.Take(5));
                Assert.Equal("C08600A", adc.Commands.Last());
            }
        }
    }

    public class TrackingTests
    {
        static Matrix Pose(SimpleLiteD3d app)
        {
            return (Matrix)Harness.Field(app, "_trans_mat");
        }

        static double Confidence(SimpleLiteD3d app)
        {
            return ((NyARSingleDetectMarker)Harness.Field(app, "_ar")).getConfidence();
        }

        [Fact]
        public void MarkerIsFoundAndItsCornersProjectOntoTheFrame()
        {
            SimpleLiteD3d app = Harness.StartUntilFound("frame-marker-1.png");
            app.StopCap();
            Assert.True(Confidence(app) > 0.4);
            Device device = (Device)Harness.Field(app, "_device");
            Viewport vp = device.Viewport;
            // Each row holds a corner in marker coordinates (±12.5) followed by the pixel (x, y)
            // where that corner appears in frame-marker-1.png.
            float[,] corners = { { -12.5f, 12.5f, 200, 120 }, { 12.5f, 12.5f, 440, 130 }, { 12.5f, -12.5f, 430, 370 }, { -12.5f, -12.5f, 190, 360 } };
            for (int i = 0; i < 4; i++)
            {
                // The corner becomes the row vector (x, y, 0, 1). Direct3D matrices multiply row
                // vectors on the left, so only the first row of the product matters.
                Matrix p = new Matrix { M11 = corners[i, 0], M12 = corners[i, 1], M14 = 1 };
                Matrix c = p * Pose(app) * device.Transform.View * device.Transform.Projection;
                // Dividing by w (M14) gives a position from -1 to 1, which is then scaled to
                // pixels: 0 lands at vp.X + vp.Width/2. The y line flips the sign because pixel
                // rows count downward. Both axes allow ±2 pixels.
                Assert.InRange(vp.X + (c.M11 / c.M14 + 1) / 2 * vp.Width, corners[i, 2] - 2, corners[i, 2] + 2);
                Assert.InRange(vp.Y + (1 - c.M12 / c.M14) / 2 * vp.Height, corners[i, 3] - 2, corners[i, 3] + 2);
            }
            app.Dispose();
        }

        [Fact]
        public void EmptyFrameFindsNothingAndTheLastPoseStays()
        {
            // The camera alternates marker and empty frames, so the test waits for the marker to
            // be found and then lost.
            SimpleLiteD3d app = Harness.StartUntilFound("frame-marker-1.png", "frame-empty.png");
            Matrix seen = Pose(app);
            Harness.WaitFor(() => !Harness.Found(app));
            app.StopCap();
            // Losing the marker must not overwrite the pose kept from the last frame that showed
            // it.
            Assert.Equal(seen, Pose(app));
            app.Dispose();
        }

        [Fact]
        public void OtherPatternIsASquareWithLowConfidence()
        {
            SimpleLiteD3d app = Harness.StartUntilFound("frame-other-pattern.png");
            app.StopCap();
            // A different pattern still sets the found flag, but its confidence stays at or below
            // the 0.4 that the first test requires.
            Assert.InRange(Confidence(app), 0, 0.4);
            app.Dispose();
        }
    }

    public class TemperatureTests
    {
        static SimpleLiteD3d StartWithMarker()
        {
            SimpleLiteD3d app = Harness.StartUntilFound("frame-marker-1.png");
            Assert.True(app.ADCInitialize());
            return app;
        }

        static void Stop(SimpleLiteD3d app)
        {
            app.StopCap();
            // Closing the port lets the converter script end by itself before Converter.Dispose
            // waits for it.
            app.ADCTerminate();
            app.Dispose();
        }

        [Fact]
        public void ReadingColoursTheRodAfterFiftyFrames()
        {
            using (new Converter("3567E0"))
            {
                SimpleLiteD3d app = StartWithMarker();
                // The rod colour is expected after fifty frames, so 55 calls leave a margin.
                // Reading "3567E0" must give ADcount 190.
                for (int i = 0; i < 55; i++)
                {
                    app.MainLoop();
                }
                Assert.Equal(190, Harness.Field(app, "ADcount"));
                int[] colours = (int[])Harness.Field(app, "FIFO_color");
                Assert.Equal(0xB9FF00, colours[(short)Harness.Field(app, "rp")]);
                Stop(app);
            }
        }

        [Fact]
        public void IndexIsClampedToTheColourTable()
        {
            using (new Converter("000000", "FFFFFF"))
            {
                SimpleLiteD3d app = StartWithMarker();
                // Each MainLoop call takes the next reading: "000000" must give 0 and "FFFFFF"
                // must be held at 255.
                app.MainLoop();
                Assert.Equal(0, Harness.Field(app, "ADcount"));
                app.MainLoop();
                Assert.Equal(255, Harness.Field(app, "ADcount"));
                Stop(app);
            }
        }

        [Fact]
        public void ReadingLedByASignIsReadFromTheNextCharacter()
        {
            // The leading '+' is skipped, so this reading gives the same 190 as the unsigned one.
            using (new Converter("+3567E0"))
            {
                SimpleLiteD3d app = StartWithMarker();
                app.MainLoop();
                Assert.Equal(190, Harness.Field(app, "ADcount"));
                Stop(app);
            }
        }
    }
}
