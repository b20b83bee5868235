/*
 * Builds rasters in several coordinate systems around one WGS84 point and checks that the
 * standalone program detects each system and places a marker at that point. DhdnPrj writes a DHDN
 * projection text named by its zone, and Around writes a 500 x 500 raster centred on a point. The
 * first test runs the program once per system with a fresh App, so no settings carry over. The
 * second stacks maps of two systems 100 m apart and checks that they line up and that the upper
 * map's transparent colour lets the lower one show.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GeoViewer;
using Xunit;

namespace MFGeoViewer.Tests
{
    public class CoordinateSystemTests
    {
        /// <summary>
        /// Every raster is centred on this point and every position file puts its marker here, so
        /// the marker should land on raster pixel 250, 250.
        /// </summary>
        private const double Lon = 8.18, Lat = 49.82;

        /// <summary>A projection text as GDAL gives it for a raster of a DHDN Gauss zone that carries
        /// the zone's ESRI name.</summary>
        private static string DhdnPrj(string dir, int zone)
        {
            // Zone 3 asks gdalsrsinfo for EPSG:31467; the output is trimmed because the regex
            // below anchors at the text's start.
            string wkt = Raster.Tool("gdalsrsinfo", "-o wkt1 EPSG:" + (31464 + zone)).Trim();
            wkt = Regex.Replace(wkt, "^PROJCS\\[\"[^\"]*\"", "PROJCS[\"DHDN_3_Degree_Gauss_Zone_" + zone + "\"");
            // Everything from the last AUTHORITY onward is cut and the bracket closed again, so
            // the projected system's own code goes and only the name set above remains.
            wkt = wkt.Substring(0, wkt.LastIndexOf("AUTHORITY")).TrimEnd().TrimEnd(',') + "]";
            string path = Path.Combine(dir, "dhdn" + zone + ".prj");
            File.WriteAllText(path, wkt);
            return path;
        }

        /// <summary>A 500 x 500 raster of srs whose middle lies at lon, lat, with pixels of size.</summary>
        private static string Around(string dir, string name, string srs, string epsg, double size, double lon = Lon, double lat = Lat, System.Drawing.Color? lines = null)
        {
            // The corners lie 250 pixels of the given size either side of the middle in both
            // directions; with size 1 the raster covers 500 m, with 0.00001 it covers 0.005
            // degrees.
            double[] c = Raster.FromWgs84(epsg, lon, lat);
            return Raster.Make(Path.Combine(dir, name), srs, c[0] - 250 * size, c[1] + 250 * size, c[0] + 250 * size, c[1] - 250 * size, 500, 500, lines);
        }

        [Fact]
        public void EachCoordinateSystemOfTheZoneRuleShowsThePointAtItsPlace()
        {
            string merc = "PROJCS[\"Mercator\",GEOGCS[\"Sphere\",DATUM[\"Sphere\",SPHEROID[\"Sphere\",6378137,0]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],"
                + "PROJECTION[\"Mercator_1SP\"],PARAMETER[\"central_meridian\",0],PARAMETER[\"scale_factor\",1],PARAMETER[\"false_easting\",0],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1]]";
            // Each case pairs the expected zone number with the system written into the raster and
            // the EPSG code used to place the raster's middle; the Mercator raster is placed with
            // EPSG:3857 coordinates.
            var kinds = new[] { new { Zone = 0, Srs = "EPSG:4326", Epsg = "EPSG:4326", Size = 0.00001 }, new { Zone = 1, Srs = "merc.prj", Epsg = "EPSG:3857", Size = 1.5 } }.ToList();
            // EPSG:25830 to EPSG:25835 are expected as zones 30 to 35.
            for (int zone = 30; zone <= 35; zone++) kinds.Add(new { Zone = zone, Srs = "EPSG:258" + zone, Epsg = "EPSG:258" + zone, Size = 1.0 });
            // Zones 2 to 5 use EPSG:31466 to EPSG:31469 for placement but a generated .prj as the
            // raster's system.
            for (int zone = 2; zone <= 5; zone++) kinds.Add(new { Zone = zone, Srs = "dhdn" + zone + ".prj", Epsg = "EPSG:" + (31464 + zone), Size = 1.0 });
            foreach (var kind in kinds)
            {
                App app = new App();
                File.WriteAllText(Path.Combine(app.Dir, "merc.prj"), merc);
                string srs = kind.Srs.EndsWith(".prj") ? (kind.Zone == 1 ? Path.Combine(app.Dir, "merc.prj") : DhdnPrj(app.Dir, kind.Zone)) : kind.Srs;
                // Rasters with a DHDN projection file are written as .vrt, all others as .tif.
                string map = Around(app.Dir, "karte" + (kind.Zone >= 2 && kind.Zone <= 5 ? ".vrt" : ".tif"), srs, kind.Epsg, kind.Size);
                app.WriteIni(App.StandardIni(map, App.NoDialog));
                File.WriteAllText(app.PositionXml, "<GeoViewer><Position1><ID>A</ID><Longitude>" + Lon + "</Longitude><Latitude>" + Lat + "</Latitude><Text>A</Text></Position1></GeoViewer>");
                app.Run("standalone", form =>
                {
                    GeoViewerControl control = form.geoViewerControl1;
                    Assert.Equal(kind.Zone, control.zonenumber[0]);
                    // The marker must lie within 1.5 pixels of the raster's middle in both
                    // directions.
                    Assert.True(System.Math.Abs(250 - control.posPolter1[0].X) < 1.5 && System.Math.Abs(250 - control.posPolter1[0].Y) < 1.5,
                        kind.Srs + ": " + control.posPolter1[0].X + ", " + control.posPolter1[0].Y);
                    // Converting the marker's pixel back must give the original longitude and
                    // latitude to 6 decimal places.
                    Assert.Equal(Lon, control.KoordFromPixX(control.posPolter1[0].X, control.posPolter1[0].Y), 6);
                    Assert.Equal(Lat, control.KoordFromPixY(control.posPolter1[0].X, control.posPolter1[0].Y), 6);
                });
            }
        }

        [Fact]
        public void StackedMapsOfTwoSystemsLineUpAndTheTransparentColourShowsTheLowerMap()
        {
            App app = new App();
            string lower = Around(app.Dir, "unten.tif", "EPSG:25832", "EPSG:25832", 1, lines: Color.Black);
            // The point 100 m east and north of the middle in EPSG:25832, converted back to WGS84,
            // becomes the upper map's middle.
            double[] shifted = Raster.ToWgs84("EPSG:25832", Raster.FromWgs84("EPSG:25832", Lon, Lat)[0] + 100, Raster.FromWgs84("EPSG:25832", Lon, Lat)[1] + 100);
            string upper = Around(app.Dir, "oben.vrt", DhdnPrj(app.Dir, 3), "EPSG:31467", 1, shifted[0], shifted[1]);
            // The standard scale becomes 2500 and the single map entry is replaced by a lower map
            // plus a zoom entry that puts the upper map at step 2500 with WHITE as its transparent
            // colour.
            app.WriteIni(App.StandardIni(lower, App.NoDialog).Replace("Standard=5000", "Standard=2500").Replace("Karte=" + lower, "Unten=" + lower + "\nZoom_2500:Oben:WHITE=" + upper));
            File.WriteAllText(app.PositionXml, "<GeoViewer><Position1><ID>A</ID><Longitude>" + Lon + "</Longitude><Latitude>" + Lat + "</Latitude><Text>A</Text></Position1></GeoViewer>");
            app.Run("standalone", form =>
            {
                GeoViewerControl map = form.geoViewerControl1;
                // A zoom entry names its map for its steps without the transparent colour.
                Assert.Equal(new[] { "Oben", "Unten", "Unten", "Unten" }, form.strZoomMaps);
                // Converts a pixel of the upper map, through its corner posCorner[1] and its
                // extent dPixelsX[1] and dPixelsY[1], into a point on the control.
                System.Func<double, double, Point> onScreen = (x, y) => new Point((int)((x - map.posCorner[1].X) * map.Width / map.dPixelsX[1]), (int)((y - map.posCorner[1].Y) * map.Height / map.dPixelsY[1]));
                // The upper map's middle lies 100 m east and north of the lower map's.
                Point middle = onScreen(250, 250);
                // 100 m east moves the lower map's pixel x from 250 to 350 and 100 m north moves
                // its y from 250 to 150, since y grows downward; up to 2 pixels of difference are
                // allowed.
                Assert.InRange(middle.X - map.AbsToPixX(350, 0), -2, 2);
                Assert.InRange(middle.Y - map.AbsToPixY(150, 0), -2, 2);
                // Its blue quadrant lies on top of the lower map's green one; its white lines let the green show.
                Color top = App.MapPixel(form, onScreen(300, 300).X, onScreen(300, 300).Y);
                // Four pixels right of the probe above lies one of the upper map's white lines.
                Color line = App.MapPixel(form, onScreen(304, 300).X, onScreen(304, 300).Y);
                Assert.True(top.R < 60 && top.G < 60 && top.B > 200, top.ToString());
                Assert.True(line.R < 60 && line.G > 200 && line.B < 60, line.ToString());
            });
        }
    }
}
