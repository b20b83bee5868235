/*
 * Tests program start. Without NoDialog a demo message appears, and the map shows in an 800×600
 * window with the button bar below. Vollbild=1 gives a borderless full-screen form. A missing ini
 * file, map file or [Maps] section each yields exactly one message, and no form callback runs.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace MFGeoViewer.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheDemoDialogThenTheMapInAWindowWithTheButtonsBelow()
        {
            App app = new App();
            // Creates a GeoTIFF in EPSG:25832 covering 512 by 512 metres, given as its north-west
            // and south-east corners.
            string map = Raster.Make(Path.Combine(app.Dir, "karte.tif"), "EPSG:25832", 440000, 5520000, 440512, 5519488);
            app.WriteIni(App.StandardIni(map));
            app.Run("standalone", form =>
            {
                Assert.Equal("MF.GeoViewer(Demo)", form.Text);
                Assert.Equal(new System.Drawing.Size(800, 600), form.Size);
                Control bar = form.geoViewerControl1.Parent.Controls.OfType<Panel>().Single();
                Assert.Equal(form.geoViewerControl1.Bottom, bar.Top);
                // Buttons count as shown only when visible and not moved to a negative Left; four
                // must remain.
                Assert.Equal(4, bar.Controls.Cast<Control>().Count(c => c.Visible && c.Left >= 0));
            });
            // "Tage?" accepts both "1 Tag" and "n Tage".
            Assert.Matches(new Regex(@"^Demoversion \(\d+ Tage?\)$"), app.Messages.Single());
        }

        [Fact]
        public void WithTheLicenceValueAFullScreenMapStartsWithoutDialog()
        {
            App app = new App();
            string map = Raster.Make(Path.Combine(app.Dir, "karte.tif"), "EPSG:25832", 440000, 5520000, 440512, 5519488);
            // NoDialog suppresses the demo message, so Messages must stay empty.
            app.WriteIni(App.StandardIni(map, App.NoDialog).Replace("Vollbild=0", "Vollbild=1"));
            app.Run("standalone", form =>
            {
                Assert.Equal(Screen.PrimaryScreen.Bounds, form.Bounds);
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
                // The map takes the screen height less one tenth, by integer division: a
                // 1080-pixel screen leaves 1080 − 108 = 972.
                Assert.Equal(Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.Bounds.Height / 10, form.geoViewerControl1.Height);
            });
            Assert.Empty(app.Messages);
        }

        [Fact]
        public void AMissingIniMapFileOrMapsSectionIsReportedAndTheProgramEnds()
        {
            App noIni = new App();
            // Each Run here must end before any form is shown; Assert.Fail in the callback catches
            // a form that opens anyway.
            noIni.Run("standalone", form => Assert.Fail("no map without ini"));
            Assert.Equal(new[] { "MF.GeoViewer.ini fehlt, GeoViewer kann nicht gestartet werden!" }, noIni.Messages);

            App noMap = new App();
            string map = Path.Combine(noMap.Dir, "fehlt.tif");
            noMap.WriteIni(App.StandardIni(map, App.NoDialog));
            noMap.Run("standalone", form => Assert.Fail("no map without its file"));
            Assert.Equal(new[] { "Datei " + map + " nicht vorhanden, GeoViewer kann nicht gestartet werden!" }, noMap.Messages);

            App noMaps = new App();
            // The replaced text must equal StandardIni's [Maps] lines exactly. The map path still
            // points to a missing file, yet only the "no map configured" message is expected.
            noMaps.WriteIni(App.StandardIni(map, App.NoDialog).Replace("[Maps]\nKarte=" + map + "\n", ""));
            noMaps.Run("standalone", form => Assert.Fail("no map without [Maps]"));
            Assert.Equal(new[] { "GeoViewer kann nicht gestartet werden, da keine Karte konfiguriert ist!" }, noMaps.Messages);
        }
    }
}
