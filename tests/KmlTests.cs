/*
 * Tests the KML mode, where [KML] Kml in the ini names a file. Its placemarks become map points,
 * labels and figures, and figures drawn in the viewer are written back into it. Start writes
 * daten.kml into the App directory, replacing $DIR with that directory so that a style can name a
 * local icon file. It also sets Position2-Groesse=16, which becomes the size of icon points.
 * Coordinates turns UTM pairs into the space-separated longitude,latitude tuples that KML uses, so
 * every test places its data on known raster pixels.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using GeoViewer;
using Xunit;

namespace MFGeoViewer.Tests
{
    /// <summary>The KML mode: [KML] Kml names a file whose placemarks are shown and which takes
    /// new figures.</summary>
    public class KmlTests
    {
        private static readonly XNamespace Kml = "http://www.opengis.net/kml/2.2";

        /// <summary>
        /// Takes easting, northing pairs. An odd trailing value is dropped, because the length is
        /// halved with integer division.
        /// </summary>
        private static string Coordinates(params double[] utm)
        {
            return string.Join(" ", Enumerable.Range(0, utm.Length / 2).Select(i => Raster.ToWgs84("EPSG:25832", utm[2 * i], utm[2 * i + 1])).Select(p => Raster.Invariant(p[0]) + "," + Raster.Invariant(p[1])));
        }

        private static App Start(string kml)
        {
            App app = new App();
            string file = Path.Combine(app.Dir, "daten.kml");
            File.WriteAllText(file, kml.Replace("$DIR", app.Dir));
            app.WriteIni(App.StandardIni(PositionsTests.UtmMap(app), App.NoDialog + "[Design]\nPosition2-Groesse=16\n[KML]\nKml=" + file + "\n"));
            return app;
        }

        [Fact]
        public void PlacemarksShowInNameOrderWithTheirIconsAndLineStylesAndTheViewFitsThem()
        {
            // The placemarks are given out of name order, one outside and three inside a Folder.
            // The checks show that nested ones are read and that the result is sorted by name.
            string kml = "<kml xmlns='http://www.opengis.net/kml/2.2'><Document>"
                + "<Style id='icon'><IconStyle><Icon><href>file://$DIR/icon.png</href></Icon></IconStyle></Style>"
                + "<Style id='blau'><LineStyle><color>ffff0000</color><width>4</width></LineStyle></Style>"
                + "<Placemark><name>C Icon</name><styleUrl>#icon</styleUrl><Point><coordinates>" + Coordinates(440100, 5519900) + "</coordinates></Point></Placemark>"
                + "<Folder><Placemark><name>A Text</name><Point><coordinates>" + Coordinates(440400, 5519900) + "</coordinates></Point></Placemark>"
                + "<Placemark><name>B Fläche</name><styleUrl>#blau</styleUrl><Polygon><outerBoundaryIs><LinearRing><coordinates>"
                + Coordinates(440200, 5519800, 440300, 5519800, 440300, 5519700, 440200, 5519800) + "</coordinates></LinearRing></outerBoundaryIs></Polygon></Placemark>"
                + "<Placemark><name>D Linie</name><Style><LineStyle><color>8000a0ff</color><width>3</width></LineStyle></Style><LineString><coordinates>"
                + Coordinates(440100, 5519600, 440400, 5519500) + "</coordinates></LineString></Placemark></Folder></Document></kml>";
            foreach (string mode in new[] { "standalone", "wfp" })
            {
                App app = Start(kml);
                using (Bitmap icon = new Bitmap(8, 8))
                {
                    using (Graphics g = Graphics.FromImage(icon)) g.Clear(Color.Red);
                    icon.Save(Path.Combine(app.Dir, "icon.png"), ImageFormat.Png);
                }
                app.Run(mode, form =>
                {
                    GeoViewerControl map = form.geoViewerControl1;
                    GeoViewerControl.position[] points = map.posPolter1;
                    // B Fläche comes first as four ring points of category 1000, then C Icon as
                    // one point of category 0, then D Linie as two points of category 1001. A
                    // Text, a point without a style, shows only in posText.
                    Assert.Equal(new[] { 1000, 1000, 1000, 1000, 0, 1001, 1001 }, points.Select(p => p.category));
                    Assert.Equal("A Text", map.posText.Single().text);
                    Assert.Equal(400, map.posText.Single().X, 0.5);
                    Assert.Equal("C Icon", points[4].text);
                    Assert.Equal(SymbolForm.Bitmap, points[4].symbol.Form);
                    Assert.Equal(Color.Red.ToArgb(), points[4].symbol.Bitmap.GetPixel(4, 4).ToArgb());
                    Assert.Equal(16, points[4].symbol.Size);
                    // KML colours are aabbggrr. ffff0000 gives full alpha and blue ff, so
                    // Color.Blue, and 8000a0ff gives alpha 80, blue 00, green a0 and red ff.
                    Assert.Equal(Color.Blue.ToArgb(), points[0].linecolor.ToArgb());
                    Assert.Equal(4, points[0].linewidth);
                    Assert.Equal(Color.FromArgb(0x80, 0xff, 0xa0, 0).ToArgb(), points[5].linecolor.ToArgb());
                    Assert.Equal(3, points[5].linewidth);
                    // The view fits the points and figures: 100..400 across, 100..500 down.
                    Assert.Equal(250, map.posCenter[0].X, 0.5);
                    Assert.Equal(300, map.posCenter[0].Y, 0.5);
                });
                Assert.Empty(app.Messages);
            }
        }

        [Fact]
        public void AFileThatIsNoKmlIsReported()
        {
            // Errors from reading the file reach App.Messages with their own text: first the XML
            // parser's error, then the complaint about a file that holds no KML.
            App broken = Start("kein XML");
            broken.Run("standalone", form => { });
            Assert.StartsWith("Data at the root level is invalid", broken.Messages.Single());

            App other = Start("<gpx><wpt/></gpx>");
            other.Run("standalone", form => { });
            Assert.Equal("Unable to find any recognized Kml in the specified file.", other.Messages.Single());
        }

        [Fact]
        public void NewFiguresAreAppendedToTheKmlFileAndShowAtTheNextStart()
        {
            // One placemark as root, written with wide indentation and CRLF line ends.
            string pad = "\r\n" + new string(' ', 400);
            // This file has no Document element, so writing the new placemarks has to create one,
            // as the Document lookup after Run shows. The long padding and CRLF line ends must not
            // stop the file from being read or extended.
            App app = Start("<kml xmlns='http://www.opengis.net/kml/2.2'>" + pad + "<Placemark>" + pad + "<name>A Alt</name>" + pad + "<Point>" + pad + "<coordinates>"
                + Coordinates(440100, 5519900) + "</coordinates>" + pad + "</Point>" + pad + "</Placemark>" + pad + "</kml>");
            string file = Path.Combine(app.Dir, "daten.kml");
            app.Run("wfp", form =>
            {
                Control info = (Control)App.Field(form, "buttonInfo");
                // Sets a text figure: a tap places it, the text box takes the name, and Return
                // confirms it.
                Action<string, int, int> text = (value, x, y) => { App.Tap(form, x, y); form.textBox1.Text = value; App.Key(form.textBox1, Keys.Return); };
                // The number of clicks on buttonInfo before each group of taps chooses what the
                // taps make. The file checked below shows the results in order: a named point with
                // the red icon style, the label Schild, a ring from three taps and a line from
                // two.
                App.Click(info);
                text("Z Info", 300, 200);
                App.Click(info);
                App.Click(info);
                text("Schild", 350, 250);
                for (int i = 0; i < 3; i++) App.Click(info);
                App.Tap(form, 300, 300);
                App.Tap(form, 400, 300);
                App.Tap(form, 400, 400);
                App.Click((Control)App.Field(form, "buttonReturn"));
                for (int i = 0; i < 4; i++) App.Click(info);
                App.Tap(form, 250, 350);
                App.Tap(form, 450, 380);
                App.Click((Control)App.Field(form, "buttonReturn"));
            });
            // Figures go only into the KML file, and no position.xml is written.
            Assert.False(File.Exists(app.PositionXml));
            XElement document = XDocument.Load(file).Root.Element(Kml + "Document");
            XElement[] placemarks = document.Elements(Kml + "Placemark").ToArray();
            Assert.Equal(new[] { "A Alt", "Z Info", "Schild" }, placemarks.Take(3).Select(p => (string)p.Element(Kml + "name")));
            Assert.Equal("geoviewer_icon_red", (string)placemarks[1].Element(Kml + "Style").Attribute("id"));
            // Three taps make a ring of four coordinates, because the first one is repeated at the
            // end to close it.
            string[] ring = placemarks[3].Descendants(Kml + "coordinates").Single().Value.Split(' ');
            Assert.Equal(4, ring.Length);
            Assert.Equal(ring[0], ring[3]);
            Assert.Equal(2, placemarks[4].Element(Kml + "LineString").Element(Kml + "coordinates").Value.Split(' ').Length);

            // The information point's icon lies at a web address, which these machines don't reach:
            // the point shows as a label.
            app.Run("standalone", form =>
            {
                GeoViewerControl map = form.geoViewerControl1;
                Assert.Equal(new[] { "A Alt", "Schild", "Z Info" }, map.posText.Select(t => t.text).OrderBy(t => t));
                // The ring's four coordinates come back as four points of category 1000 and the
                // line's two as category 1001. These are the same categories as for figures read
                // in the first test.
                Assert.Equal(4, map.posPolter1.Count(p => p.category == 1000));
                Assert.Equal(2, map.posPolter1.Count(p => p.category == 1001));
            });
            Assert.Empty(app.Messages);
        }
    }
}
