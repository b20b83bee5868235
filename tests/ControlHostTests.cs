/*
 * Runs the example program's form and drives the map control it hosts, checking what it prints,
 * the screenshots it saves, zoom-map drawing and tile packages. Host redirects the console, starts
 * the form on the UI thread and polls with a timer until the print-area image exists; only then
 * does the test's job run against the form's single map control. After that the form is closed and
 * any failure is rethrown. Panel and Wheel reach the control's inner drawing panel and feed it
 * wheel input, so the jobs can act like a user.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GeoViewer;
using Xunit;

namespace MFGeoViewer.Tests
{
    /// <summary>The map control as other programs host it: the example program's form.</summary>
    public class ControlHostTests
    {
        /// <summary>Runs the example's form for the map, the job once its screenshots are saved,
        /// and gives what it printed.</summary>
        private static string Host(string map, string folder, Action<GeoViewerControl> job)
        {
            // Console output is captured for the whole run and restored in the finally block, even
            // when the form or the job fails.
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                App.OnUiThread(() =>
                {
                    Exception failed = null;
                    // Only the first UI-thread exception is kept; later ones are dropped by the
                    // null-coalescing assignment.
                    Application.ThreadException += (s, e) => failed = failed ?? e.Exception;
                    Form form = GeoViewerExample.Program.CreateForm(map, folder);
                    Timer runner = new Timer { Interval = 50 };
                    runner.Tick += (s, e) =>
                    {
                        // The saved print-area image marks the end of the example's startup saves;
                        // until it exists, or a failure is recorded, each 50 ms tick just returns.
                        if (failed == null && !File.Exists(Path.Combine(folder, "druckbereich.png"))) return;
                        runner.Stop();
                        // Single throws unless the form's top-level controls hold exactly one map
                        // control; that exception, like one from the job, is recorded and rethrown
                        // after the form closes.
                        try { if (failed == null) job(form.Controls.OfType<GeoViewerControl>().Single()); }
                        catch (Exception ex) { failed = ex; }
                        form.Close();
                    };
                    runner.Start();
                    Application.Run(form);
                    // Application.Run returns only after form.Close, so the failure is rethrown
                    // here, outside the message loop, to reach the caller of OnUiThread.
                    if (failed != null) throw failed;
                });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// The inner panel1 is the surface whose BackgroundImage the tests read as the drawn map
        /// and whose mouse handlers they call directly.
        /// </summary>
        private static Control Panel(GeoViewerControl map)
        {
            return (Control)App.Field(map, "panel1");
        }

        private static void Wheel(GeoViewerControl map, int delta)
        {
            Point screen = map.PointToScreen(new Point(100, 100));
            // The delta goes in the high word of wParam and the screen point is packed into
            // lParam, Y high and X low; for delta 120 wParam is 7864320.
            Message m = Message.Create(map.Handle, 0x20A, (IntPtr)(delta << 16), (IntPtr)((screen.Y << 16) | screen.X));
            // FilterMessage passes the message through the application's message filters rather
            // than to the control's window procedure.
            Application.FilterMessage(ref m);
        }

        [Fact]
        public void TheExampleShowsItsElementsPrintsTheEventsAndSavesTheViewAndThePrintArea()
        {
            App app = new App();
            string map = PositionsTests.UtmMap(app);
            string printed = Host(map, app.Dir, viewer =>
            {
                GeoViewerControl.position marker = viewer.posPolter1.Single();
                int x = (int)viewer.AbsToPixX(marker.X, 0), y = (int)viewer.AbsToPixY(marker.Y, 0);
                Assert.Equal(256, marker.X, 0.5);
                // A left and a right click on the marker's own pixel produce the MarkerClick and
                // MarkerRightClick lines checked below.
                App.Call(Panel(viewer), "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                App.Call(Panel(viewer), "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, x, y, 0));
                Rectangle label = viewer.posText.Single().rect;
                // The point 3 pixels left of the label box's right edge and 2 below its top lies
                // inside the label, so the move and the click report MouseOver and LabelClick.
                App.Call(Panel(viewer), "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, label.Right - 3, label.Y + 2, 0));
                App.Call(Panel(viewer), "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, label.Right - 3, label.Y + 2, 0));
                Wheel(viewer, 120);
                Control scale = (Control)App.Field(viewer, "panel2");
                Assert.True(scale.Visible && scale.Width > 0, scale.Bounds.ToString());
            });
            Assert.True(Directory.Exists(Path.Combine(app.Dir, "0256x0256", "karte")));
            // The expected longitude is the marker's UTM position converted to WGS84; only its
            // first 8 characters are compared, so later digits may differ.
            Assert.Contains("<Point><ID>P1</ID><Longitude>" + Raster.ToWgs84("EPSG:25832", 440256, 5519744)[0].ToString("R", System.Globalization.CultureInfo.InvariantCulture).Substring(0, 8), printed);
            Assert.Contains("<Label><ID>L1</ID>", printed);
            Assert.Contains("MarkerClick: ID=P1 Longitude=8.1", printed);
            Assert.Contains("Text=Punkt P1", printed);
            Assert.Contains("MarkerRightClick: ID=P1", printed);
            Assert.Contains("MouseOver: ID=L1", printed);
            Assert.Contains("LabelClick: ID=L1", printed);
            Assert.Contains("ScaleChanged: 1:10000", printed);

            using (Bitmap view = new Bitmap(Path.Combine(app.Dir, "ansicht.jpg")))
            using (Bitmap area = new Bitmap(Path.Combine(app.Dir, "druckbereich.png")))
            {
                Assert.Equal(new Size(800, 600), view.Size);
                Assert.Equal(new Size(400, 300), area.Size);
                // The scale bar: a black line 20 pixels above its box's bottom.
                Color bar = area.GetPixel(14, 300 - 30 + 10);
                // The pixel checked is at y = 300 - 30 + 10 = 280, 20 rows above the image's
                // bottom edge; all three channels must be below 80.
                Assert.True(bar.R < 80 && bar.G < 80 && bar.B < 80, bar.ToString());
            }
        }

        [Fact]
        public void InZoomMapModeTheMapOfTheStepIsDrawnAndWithoutTheCacheAtItsPlace()
        {
            App app = new App();
            string map = PositionsTests.UtmMap(app);
            App.OnUiThread(() =>
            {
                // Zoom-map mode with two steps, 2500 and 5000, starting at 2500; strForstamt fills
                // the %Forstamt% placeholder in the second map's name.
                GeoViewerControl viewer = new GeoViewerControl { bZoomMaps = true, strForstamt = "Nord", lStufen = new double[] { 2500, 5000 }, lScale = 2500 };
                viewer.SetMaxSize(800, 600);
                Map[] maps = new[] { "Grob", "%Forstamt%" }.Select(name => new Map { Name = name, Path = map, UseMapCache = name == "Grob", ZoomVon = Zoom.M10K / 10, ZoomBis = Zoom.M100K }).ToArray();
                // A null result means AddMap accepted the cache and both maps; the %M% in the
                // cache directory is a placeholder for each map's name.
                Assert.Null(viewer.AddMap(new MapCache { Directory = Path.Combine(app.Dir, "%M%"), MatrixPixelX = 256, MatrixPixelY = 256 }, maps));
                // Both maps cover every step, so the last one's name, with its placeholder replaced, counts.
                Assert.Equal(1, viewer.iZoomMapStart);
                Assert.Equal(2, viewer.iZoomMapEnd);
                // bPaint is set before Paint is called.
                viewer.bPaint = true;
                viewer.Paint();
                // The red top left and the blue bottom right quadrant of the raster, drawn at their places.
                Bitmap drawn = (Bitmap)Panel(viewer).BackgroundImage;
                // Both probes convert raster coordinates with index 1, the same system the
                // zoom-map index points at.
                Assert.Equal(Color.Red.ToArgb(), drawn.GetPixel((int)viewer.AbsToPixX(120, 1), (int)viewer.AbsToPixY(120, 1)).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), drawn.GetPixel((int)viewer.AbsToPixX(390, 1), (int)viewer.AbsToPixY(330, 1)).ToArgb());
                viewer.Dispose();
            });
        }

        /// <summary>A tile package with two levels of detail (2 m and 1 m) of 256-pixel tiles over
        /// 512 m from 440000, 5520000, each level's tiles of one colour.</summary>
        private static string Tpk(string dir, Color coarse, Color fine)
        {
            string path = Path.Combine(dir, "karte.tpk");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // Every entry goes under the package's layer folder; each stream is closed before
                // the next entry is created.
                Action<string, byte[]> add = (name, bytes) => { using (Stream s = zip.CreateEntry("v101/Karte/" + name).Open()) s.Write(bytes, 0, bytes.Length); };
                add("conf.xml", Encoding.UTF8.GetBytes("<CacheInfo><TileCacheInfo><TileOrigin><X>440000</X><Y>5520000</Y></TileOrigin><TileCols>256</TileCols><TileRows>256</TileRows><DPI>96</DPI>"
                    + "<LODInfos><LODInfo><LevelID>0</LevelID><Resolution>2</Resolution></LODInfo><LODInfo><LevelID>1</LevelID><Resolution>1</Resolution></LODInfo></LODInfos></TileCacheInfo></CacheInfo>"));
                add("conf.cdi", Encoding.UTF8.GetBytes("<EnvelopeN><XMin>440000</XMin><YMin>5519488</YMin><XMax>440512</XMax><YMax>5520000</YMax></EnvelopeN>"));
                // Level 0 has one tile of 256 pixels at 2 m, covering the whole 512 m; level 1 has
                // 2 x 2 tiles at 1 m, each 256 m wide.
                for (int level = 0; level < 2; level++)
                    for (int row = 0; row <= level; row++)
                        for (int column = 0; column <= level; column++)
                            using (Bitmap tile = new Bitmap(256, 256))
                            using (MemoryStream png = new MemoryStream())
                            {
                                using (Graphics g = Graphics.FromImage(tile)) g.Clear(level == 0 ? coarse : fine);
                                tile.Save(png, ImageFormat.Png);
                                // Levels are written in decimal, rows and columns in eight hex
                                // digits, so level 1, row 1, column 0 becomes
                                // _alllayers/L01/R00000001/C00000000.png.
                                add(string.Format("_alllayers/L{0:00}/R{1:x8}/C{2:x8}.png", level, row, column), png.ToArray());
                            }
            }
            return path;
        }

        [Fact]
        public void ATilePackageIsDrawnAtTheLevelOfDetailOfTheScale()
        {
            App app = new App();
            string tpk = Tpk(app.Dir, Color.Blue, Color.Orange);
            Host(tpk, app.Dir, viewer =>
            {
                // The view's middle is the package's top left corner, its tiles lie right below.
                Func<Color> tile = () => ((Bitmap)Panel(viewer).BackgroundImage).GetPixel(450, 350);
                Assert.Equal(Color.Orange.ToArgb(), tile().ToArgb());
                // After this wheel turn the coarse level's colour must show instead of the fine
                // one's.
                Wheel(viewer, -120);
                Assert.Equal(Color.Blue.ToArgb(), tile().ToArgb());
            });
        }
    }
}
