/*
 * Checks the first-initialisation mode of the [Matrix] settings: a run with value 1 writes the
 * tile cache, switches the ini to 2 and draws afterwards; later runs draw from the cache alone.
 * Drawn waits until the map panel has an image and reads the colour at raster point 40, 40. Tiles
 * points at a map's cache folder for 128-pixel tiles. A second test checks that a %Forstamt% path
 * writes tiles for each matching raster of its folder.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace MFGeoViewer.Tests
{
    /// <summary>[Matrix] Erstinitialisierung=1: every tile is written first, later starts (=2)
    /// draw from the cache only.</summary>
    public class FirstInitialisationTests
    {
        /// <summary>The colour of the map at the point 40, 40 of the raster, once it is drawn.</summary>
        private static int Drawn(Form1 form)
        {
            // Pumps messages until panel1 has a background image, so the pixel read below sees a
            // drawn map.
            App.Pump(() => ((System.Windows.Forms.Control)App.Field(form.geoViewerControl1, "panel1")).BackgroundImage != null);
            return App.MapPixel(form, (int)form.geoViewerControl1.AbsToPixX(40, 0), (int)form.geoViewerControl1.AbsToPixY(40, 0)).ToArgb();
        }

        private static string Tiles(App app, string name)
        {
            return Path.Combine(app.Dir, "cache", "0128x0128", name);
        }

        [Fact]
        public void EveryTileIsWrittenFirstThenTheIniSaysSoAndTheNextStartNeedsNoRaster()
        {
            App app = new App();
            string map = PositionsTests.UtmMap(app);
            // The setting is inserted as the first line after the [Matrix] header of the standard
            // ini.
            app.WriteIni(App.StandardIni(map, App.NoDialog).Replace("[Matrix]\n", "[Matrix]\nErstinitialisierung=1\n"));
            List<string> shown = new List<string>();
            bool painted = false;
            // Each check records the status text while the box is visible and whether the map was
            // ever marked for painting meanwhile.
            app.Watch = form => { if (form.textBox1.Visible) { shown.Add(form.textBox1.Text); painted |= form.geoViewerControl1.bPaint; } };
            int red = Color.Red.ToArgb();
            app.Run("standalone", form => Assert.Equal(red, Drawn(form)));
            Assert.Contains("Erstinitialisierung läuft... ", shown);
            // The map is not painted while its tiles are written.
            Assert.False(painted);
            Assert.Contains("Erstinitialisierung=2", File.ReadAllLines(app.Ini));
            Assert.False(File.Exists(Path.Combine(app.Dir, "status.txt")));
            // The bottom row of tiles is all black: one colour, not written.
            string[] written = Directory.GetFiles(Tiles(app, "Karte"), "*.tif", SearchOption.AllDirectories).Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToArray();
            // Twelve tiles named 000000 to 000011 are expected, in that sorted order.
            Assert.Equal(Enumerable.Range(0, 12).Select(i => i.ToString("000000")), written);

            // With the raster moved away, the second run can only draw the red corner from the
            // written tiles.
            File.Move(map, map + ".weg");
            app.Run("standalone", form => Assert.Equal(red, Drawn(form)));

            // Deleting the parameter file beside the tile folder must stop the start with this one
            // message and never reach the form callback.
            File.Delete(Tiles(app, "Karte") + ".xml");
            app.Run("standalone", form => Assert.Fail("no map without its parameters"));
            Assert.Equal("Kartenparameter fehlen, GeoViewer kann nicht gestartet werden!", app.Messages.Single());
        }

        [Fact]
        public void AForstamtPathTakesEveryTifOfItsFolder()
        {
            App app = new App();
            string folder = Path.Combine(app.Dir, "karten");
            Directory.CreateDirectory(folder);
            // Two adjacent 512 m rasters, nord above sued, share the edge at northing 5519488.
            Raster.Make(Path.Combine(folder, "nord.tif"), "EPSG:25832", 440000, 5520000, 440512, 5519488);
            Raster.Make(Path.Combine(folder, "sued.tif"), "EPSG:25832", 440000, 5519488, 440512, 5518976);
            app.WriteIni(App.StandardIni(Path.Combine(folder, "%Forstamt%.tif"), App.NoDialog).Replace("[Matrix]\n", "[Matrix]\nErstinitialisierung=1\n"));
            app.Run("standalone", form => { });
            Assert.Equal(12, Directory.GetFiles(Tiles(app, "nord"), "*.tif", SearchOption.AllDirectories).Length);
            Assert.Equal(12, Directory.GetFiles(Tiles(app, "sued"), "*.tif", SearchOption.AllDirectories).Length);
        }
    }
}
