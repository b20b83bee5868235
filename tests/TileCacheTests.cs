/*
 * Tests the tile cache. A first run writes 128×128 tiles under cache/<layout>/Karte, in folders of
 * ten, plus a Karte.xml. A second run draws from those files, shown by replacing one tile with
 * magenta. A layout given as tile counts names its folder by the counts.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace MFGeoViewer.Tests
{
    public class TileCacheTests
    {
        [Fact]
        public void TilesAreCachedInSplitFoldersAndTheNextStartDrawsFromThem()
        {
            App app = new App();
            app.WriteIni(App.StandardIni(PositionsTests.UtmMap(app), App.NoDialog));
            app.Run("standalone", form => { });
            string tiles = Path.Combine(app.Dir, "cache", "0128x0128", "Karte");
            for (int i = 0; i < 16; i++)
            {
                // Folder names round the index down to tens: tile 13 lies in "000010/000013.tif".
                // The 16 tiles form a 4 × 4 grid for the 512-unit map.
                FileInfo tile = new FileInfo(Path.Combine(tiles, (i / 10 * 10).ToString("000000"), i.ToString("000000") + ".tif"));
                Assert.True(tile.Exists, tile.FullName);
                // The bottom row of tiles is all black: one colour, kept as an empty file.
                Assert.Equal(i >= 12, tile.Length == 0);
            }
            Assert.True(File.Exists(Path.Combine(app.Dir, "cache", "0128x0128", "Karte.xml")));

            // Overwrites tile 5 with solid magenta so the second run can only show magenta if it
            // reads the cache.
            using (Bitmap magenta = new Bitmap(128, 128))
            {
                using (Graphics g = Graphics.FromImage(magenta)) g.Clear(Color.Magenta);
                magenta.Save(Path.Combine(tiles, "000000", "000005.tif"), ImageFormat.Tiff);
            }
            app.Run("standalone", form =>
            {
                // Map point (192, 192) lies in column 192/128 = 1 and row 1, that is tile 1·4 + 1
                // = 5.
                Assert.Equal(Color.Magenta.ToArgb(), App.MapPixel(form, (int)form.geoViewerControl1.AbsToPixX(192, 0), (int)form.geoViewerControl1.AbsToPixY(192, 0)).ToArgb());
            });
        }

        [Fact]
        public void ATileCountLayoutNamesItsFolderByTheCounts()
        {
            App app = new App();
            // X=4 and Y=2 replace the pixel size with tile counts, so the folder becomes
            // "004x002", with three digits per count.
            app.WriteIni(App.StandardIni(PositionsTests.UtmMap(app), App.NoDialog).Replace("X-Pixel=128\nY-Pixel=128", "X=4\nY=2"));
            app.Run("standalone", form => { });
            string[] tiles = Directory.GetFiles(Path.Combine(app.Dir, "cache", "004x002", "Karte"), "*.tif", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            // 4 × 2 tiles give exactly the files 000000.tif to 000007.tif.
            Assert.Equal(Enumerable.Range(0, 8).Select(i => i.ToString("000000") + ".tif"), tiles);
        }
    }
}
