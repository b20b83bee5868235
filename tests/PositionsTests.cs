/*
 * Provides the UTM raster and the position.xml entries that the other test classes build on, and
 * tests how stored positions are read, drawn and fitted. UtmMap makes a 512 by 512 raster of 1 m
 * pixels, so a UTM point x, y lands on pixel x - 440000, 5520000 - y. Entry converts such a point
 * to WGS84 and writes one XML element of the given kind.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using GeoViewer;
using Xunit;

namespace MFGeoViewer.Tests
{
    public class PositionsTests
    {
        private const string Utm = "EPSG:25832";

        /// <summary>A raster of 1 m pixels whose top left corner is 440000, 5520000.</summary>
        public static string UtmMap(App app)
        {
            return Raster.Make(Path.Combine(app.Dir, "karte.tif"), Utm, 440000, 5520000, 440512, 5519488);
        }

        /// <summary>A position.xml entry at the point x, y of the UTM raster, in decimal degrees or
        /// as "DD MM SS.ss".</summary>
        public static string Entry(string kind, string id, double x, double y, string text, bool dms = false)
        {
            double[] p = Raster.ToWgs84(Utm, x, y);
            // For degrees, minutes and seconds, the whole degrees, the whole minutes and the
            // remaining seconds are split off in turn. For example, 8.1868 gives 8; 0.1868 * 60 =
            // 11.208 gives 11; and 0.208 * 60 = 12.48 gives "08 11 12.48".
            Func<double, string> f = v => dms ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:00} {1:00} {2:00.00}", (int)v, (int)((v - (int)v) * 60), ((v - (int)v) * 60 - (int)((v - (int)v) * 60)) * 60) : Raster.Invariant(v);
            return "<" + kind + "><ID>" + id + "</ID><Longitude>" + f(p[0]) + "</Longitude><Latitude>" + f(p[1]) + "</Latitude><Text>" + text + "</Text></" + kind + ">";
        }

        [Fact]
        public void StoredPositionsShowAtTheirPlaceInTheirDesignAndTheViewFitsTheMarkers()
        {
            App app = new App();
            string design = "[Design]\nPosition1-Farbe=YELLOW\nPosition1-Form=Dreieck\nPosition1-Groesse=18\nPosition2-Farbe=BLUE\nPosition2-Form=Quadrat\nPosition2-Groesse=12\n"
                + "Text-Vordergrundfarbe=DARKBLUE\nText-Hintergrundfarbe=LIGHTYELLOW\n";
            app.WriteIni(App.StandardIni(UtmMap(app), App.NoDialog + design));
            File.WriteAllText(app.PositionXml, "<GeoViewer>" + Entry("Position1", "A", 440100, 5519900, "Polter A")
                + Entry("Position1", "B", 440300, 5519700, "Polter B", dms: true) + Entry("Position2", "I", 440400, 5519600, "Info")
                + Entry("PositionText", "T", 440200, 5519600, "Text") + Entry("PositionX", "100000", 440050, 5519550, "")
                + Entry("PositionX", "100000", 440450, 5519950, "") + "</GeoViewer>");
            app.Run("standalone", form =>
            {
                GeoViewerControl map = form.geoViewerControl1;
                GeoViewerControl.position[] points = map.posPolter1;
                // PositionText T is not among the points and shows in posText instead. The two
                // PositionX entries carry category 100000, so their category is compared in place
                // of the ID.
                Assert.Equal(new[] { "A", "B", "I", "100000", "100000" }, points.Select(p => p.category >= 100000 ? p.category.ToString() : p.ID));
                // B, written in degrees, minutes and seconds, still lands within half a pixel of
                // 300, 300, since 0.01 second is about 0.3 m or less.
                double[,] expected = { { 100, 100 }, { 300, 300 }, { 400, 400 }, { 50, 450 }, { 450, 50 } };
                for (int i = 0; i < points.Length; i++)
                {
                    Assert.Equal(expected[i, 0], points[i].X, 0.5);
                    Assert.Equal(expected[i, 1], points[i].Y, 0.5);
                }
                Assert.Equal(200, map.posText.Single().X, 0.5);
                Assert.Equal(400, map.posText.Single().Y, 0.5);

                // Markers of one kind share the form's symbol object itself, so the design
                // settings are read through symbolPos1 and symbolPos2.
                Assert.Same(form.symbolPos1, points[0].symbol);
                Assert.Equal(Color.Yellow, points[0].symbol.Color);
                Assert.Equal(SymbolForm.Dreieck, points[0].symbol.Form);
                Assert.Equal(18, points[0].symbol.Size);
                Assert.Same(form.symbolPos2, points[2].symbol);
                Assert.Equal(SymbolForm.Quadrat, points[2].symbol.Form);
                Assert.Equal(Color.DarkBlue, map.LabelForeColor);
                Assert.Equal(Color.LightYellow, map.PolterBackColor);

                // The figure's two points are joined by a black line, drawn through its middle.
                Color middle = App.MapPixel(form, (int)map.AbsToPixX(250, 0), (int)map.AbsToPixY(250, 0));
                // Pixel 250, 250 is the middle of the PositionX points at 50, 450 and 450, 50.
                Assert.True(middle.R < 60 && middle.G < 60 && middle.B < 60, middle.ToString());

                // Without Position0 the view is centred on the Position1 markers.
                Assert.Equal(200, map.posCenter[0].X, 0.5);
                Assert.Equal(200, map.posCenter[0].Y, 0.5);
                Assert.False(form.bCanSetPolter);
            });
        }

        [Fact]
        public void AnUnreadableCoordinateIsReportedAndThePositionFileSetAside()
        {
            App app = new App();
            app.WriteIni(App.StandardIni(UtmMap(app), App.NoDialog));
            // Prefixing x makes the latitude unreadable. The viewer still starts, with no points,
            // and position.xml is moved aside to position.alt.xml.
            File.WriteAllText(app.PositionXml, "<GeoViewer>" + Entry("Position1", "A", 440100, 5519900, "A").Replace("<Latitude>", "<Latitude>x") + "</GeoViewer>");
            app.Run("standalone", form => Assert.Empty(form.geoViewerControl1.posPolter1));
            Assert.Equal("Falsches Positions-Format wurde übergeben!", app.Messages.Single());
            Assert.False(File.Exists(app.PositionXml));
            Assert.True(File.Exists(Path.Combine(app.Dir, "position.alt.xml")));
        }
    }
}
