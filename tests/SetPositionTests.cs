/*
 * Tests standalone mode when the position file holds a point to be placed. A tap sets the point,
 * and Return rewrites the file with that point alone in degrees, minutes and seconds. When the
 * point has no coordinates, Return leaves the file untouched.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DotSpatial.Positioning;
using GeoViewer;
using Xunit;

namespace MFGeoViewer.Tests
{
    public class SetPositionTests
    {
        [Fact]
        public void ATapSetsThePointAndReturnWritesItAsTheOnlyPosition()
        {
            App app = new App();
            // NoDialog skips the demo dialog so the form opens straight away.
            app.WriteIni(App.StandardIni(PositionsTests.UtmMap(app), App.NoDialog));
            // Position0 is the point to be set; Position1 is an extra entry that the rewritten
            // file must no longer contain.
            File.WriteAllText(app.PositionXml, "<GeoViewer>" + PositionsTests.Entry("Position0", "P-7", 440256, 5519744, "Neuer Polter")
                + PositionsTests.Entry("Position1", "A", 440100, 5519900, "A") + "</GeoViewer>");
            double lon = 0, lat = 0;
            app.Run("standalone", form =>
            {
                GeoViewerControl map = form.geoViewerControl1;
                Assert.True(form.bCanSetPolter);
                // The test expects Position0 at map X 256 and the view centre at map Y 256, each
                // within half a unit.
                Assert.Equal(256, map.posPolter[0].X, 0.5);
                Assert.Equal(256, map.posCenter[0].Y, 0.5);

                // Converts map position (300, 200) to screen pixels. The int cast can shift the
                // result by up to a pixel, which is why the checks below allow 1.5.
                int x = (int)map.AbsToPixX(300, 0), y = (int)map.AbsToPixY(200, 0);
                App.Tap(form, x, y);
                Assert.Equal(300, map.posPolter[0].X, 1.5);
                Assert.Equal(200, map.posPolter[0].Y, 1.5);
                // The geographic coordinates are captured before Return disposes the form, so they
                // can be compared with the written file afterwards.
                lon = map.posPolter[0].XKoord;
                lat = map.posPolter[0].YKoord;
                App.Click((Control)App.Field(form, "buttonReturn"));
                Assert.True(form.IsDisposed);
            });
            // Single() asserts that exactly one element is left, the Position0 entry with its ID
            // and text kept.
            XElement written = XDocument.Load(app.PositionXml).Root;
            XElement p0 = written.Elements().Single();
            Assert.Equal("Position0", p0.Name.LocalName);
            Assert.Equal("P-7", (string)p0.Element("ID"));
            Assert.Equal("Neuer Polter", (string)p0.Element("Text"));
            // The longitude is expected as "dd mm ss.ss", for example "08 10 48.00".
            Assert.Matches(@"^\d\d \d\d \d\d\.\d\d$", (string)p0.Element("Longitude"));
            // DotSpatial parses the latitude and longitude strings back to decimal degrees, which
            // must match the tapped point to five places.
            Position stored = new Position((string)p0.Element("Latitude"), (string)p0.Element("Longitude"), System.Globalization.CultureInfo.InvariantCulture);
            Assert.Equal(lon, stored.Longitude.DecimalDegrees, 5);
            Assert.Equal(lat, stored.Latitude.DecimalDegrees, 5);
        }

        [Fact]
        public void WithoutAPointReturnActsAsBack()
        {
            App app = new App();
            app.WriteIni(App.StandardIni(PositionsTests.UtmMap(app), App.NoDialog));
            // Empty Longitude and Latitude elements mean the point has no position yet, so
            // posPolter[0].count is expected to be 0.
            string xml = "<GeoViewer><Position0><ID>P-8</ID><Longitude></Longitude><Latitude></Latitude><Text>Neu</Text></Position0></GeoViewer>";
            File.WriteAllText(app.PositionXml, xml);
            app.Run("standalone", form =>
            {
                Assert.True(form.bCanSetPolter);
                Assert.Equal(0, form.geoViewerControl1.posPolter[0].count);
                App.Click((Control)App.Field(form, "buttonReturn"));
                Assert.True(form.IsDisposed);
            });
            // Comparing the whole text proves that Return did not rewrite the file.
            Assert.Equal(xml, File.ReadAllText(app.PositionXml));
        }
    }
}
