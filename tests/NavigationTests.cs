using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GeoViewer;
using Xunit;

namespace MFGeoViewer.Tests
{
    public class NavigationTests
    {
        /// <summary>A turn of the mouse wheel over the map, as the window system reports it.</summary>
        private static void Wheel(Form1 form, int delta)
        {
            Point screen = form.geoViewerControl1.PointToScreen(new Point(100, 100));
            Message m = Message.Create(form.geoViewerControl1.Handle, 0x20A, (IntPtr)(delta << 16), (IntPtr)((screen.Y << 16) | screen.X));
            Application.FilterMessage(ref m);
        }

        [Fact]
        public void ButtonsAndWheelStepThroughTheScalesDraggingPansAndEscapeCloses()
        {
            App app = new App();
            app.WriteIni(App.StandardIni(PositionsTests.UtmMap(app), App.NoDialog + "[Design]\nEntfernung=1\nVerbindungen=1\n[Massstab]\nStufen=2000,4000,8000\nStandard=4000\n"));
            File.WriteAllText(app.PositionXml, "<GeoViewer>" + PositionsTests.Entry("Position1", "A", 440250, 5519750, "A") + "</GeoViewer>");
            app.Run("standalone", form =>
            {
                GeoViewerControl map = form.geoViewerControl1;
                Control bar = (Control)App.Field(form, "panel1");
                // [Massstab] has Stufen, so its steps count instead of those of [Zoom].
                Assert.Equal(4000, map.lScale);
                App.Click((Control)App.Field(form, "buttonPlus"));
                Assert.Equal(2000, map.lScale);
                App.Click((Control)App.Field(form, "buttonMinus"));
                App.Click((Control)App.Field(form, "buttonMinus"));
                Assert.Equal(8000, map.lScale);
                Wheel(form, 120);
                Assert.Equal(4000, map.lScale);
                Wheel(form, -120);
                Assert.Equal(8000, map.lScale);

                // A drag of 40 pixels to the right moves the view 40 screen pixels to the left.
                double x = map.posCenter[0].X, perPixel = map.dPixelsX[0] / ((Control)App.Field(map, "panel1")).Width;
                App.Tap(form, 300, 200, 320, 200);
                App.Tap(form, 320, 200, 340, 200);
                Assert.Equal(x - 40 * perPixel, map.posCenter[0].X, 1);

                Assert.True(((Control)App.Field(map, "panel2")).Visible);
                // The connector runs from the marker's middle to the bottom left of its label.
                Color connector = App.MapPixel(form, (int)map.AbsToPixX(250, 0) + 7, (int)map.AbsToPixY(250, 0) + 5);
                Assert.True(connector.R > 200 && connector.G < 80, connector.ToString());

                App.Key(form.btDummy, Keys.Escape);
                Assert.True(form.IsDisposed);
            });
        }
    }
}
