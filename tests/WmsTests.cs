/*
 * Tests WMS maps against the local WmsServer. Start writes an ini whose Wms entry combines the
 * server URL, an extra "kunde=forst" parameter, the layer after '?' and options after ';', plus
 * one marker in degrees. The tests check that the layer is placed from the capabilities, which
 * GetMap requests are made, how caching with mc=1 works, how credentials are sent, the axis order
 * for 1.1.1 versus 1.3.0, and how errors are reported.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using GeoViewer;
using Xunit;

namespace MFGeoViewer.Tests
{
    /// <summary>WMS maps, answered by a WMS server of the test's own on 127.0.0.1.</summary>
    public class WmsTests
    {
        private static App Start(WmsServer server, string layer, string extra = "")
        {
            App app = new App();
            // The entry reads "<url>&kunde=forst?<layer>;option=value…". Renaming Karte= to Wms=
            // makes it a WMS map.
            app.WriteIni(App.StandardIni(server.Url + "&kunde=forst?" + layer + extra, App.NoDialog).Replace("Karte=", "Wms="));
            // Marker A at longitude 8.18, latitude 49.82, inside the server's layer box.
            File.WriteAllText(app.PositionXml, "<GeoViewer><Position1><ID>A</ID><Longitude>8.18</Longitude><Latitude>49.82</Latitude><Text>A</Text></Position1></GeoViewer>");
            return app;
        }

        private static double[] Box(string query)
        {
            // Takes the BBOX value, unescapes it and parses its four comma-separated numbers with
            // the invariant culture.
            string box = query.Split('&').Single(p => p.StartsWith("BBOX=")).Substring(5);
            return Uri.UnescapeDataString(box).Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        }

        [Fact]
        public void TheLayerIsPlacedByItsCapabilitiesAndEveryPaintFetchesTheView()
        {
            using (WmsServer server = new WmsServer(8.16, 49.81, 8.20, 49.83))
            {
                App app = Start(server, "karte");
                app.Run("standalone", form =>
                {
                    GeoViewerControl map = form.geoViewerControl1;
                    // The layer's west edge 8.16 is map X 0 at 2.5e-5 degrees per unit: (8.18 −
                    // 8.16) / 2.5e-5 = 800.
                    Assert.Equal((8.18 - 8.16) / 2.5e-5, map.posPolter1[0].X, 0.5);
                    Assert.Equal(Color.Teal.ToArgb(), App.MapPixel(form, (int)map.AbsToPixX(map.posPolter1[0].X, 0) + 30, (int)map.AbsToPixY(map.posPolter1[0].Y, 0)).ToArgb(), new ColourComparer());
                    // Pumps messages for 300 ms so pending paints finish before the GetMap count
                    // is taken.
                    App.Pump(() => false, 300);
                    int fetched = server.GetMaps.Count();
                    // Zooming in must cause exactly one further GetMap, since each paint fetches
                    // the view.
                    App.Click((Control)App.Field(form, "buttonPlus"));
                    Assert.Equal(fetched + 1, server.GetMaps.Count());
                });
                string[] capabilities = server.Queries.Where(q => q.Contains("GetCapabilities")).ToArray();
                Assert.Contains("kunde=forst", capabilities.Single());
                XElement stored = XElement.Load(Path.Combine(app.Dir, "cache", "0128x0128", "Wms.cap"));
                // Even the 1.3.0 capabilities are cached with no namespace on the root element.
                Assert.Equal("", stored.Name.NamespaceName);
                Assert.True(File.Exists(Path.Combine(app.Dir, "cache", "0128x0128", "temp.jpg")));
            }
        }

        [Fact]
        public void WithoutMcAViewReachingFarPastTheLayersNorthWestEdgeIsFetchedToo()
        {
            using (WmsServer server = new WmsServer(8.16, 49.81, 8.20, 49.83))
            {
                App app = Start(server, "Karte");
                // Moving A to 8.161/49.829 puts it 40 units from the layer's west edge, so the
                // view's corner lies more than 128 units outside the layer to the north-west.
                File.WriteAllText(app.PositionXml, File.ReadAllText(app.PositionXml).Replace("8.18", "8.161").Replace("49.82", "49.829"));
                app.Run("standalone", form =>
                {
                    GeoViewerControl map = form.geoViewerControl1;
                    Assert.True(map.posCorner[0].X < -128 && map.posCorner[0].Y < -128);
                    Assert.NotEmpty(server.GetMaps);
                    Assert.Equal(Color.Teal.ToArgb(), App.MapPixel(form, (int)map.AbsToPixX(map.posPolter1[0].X, 0) + 30, (int)map.AbsToPixY(map.posPolter1[0].Y, 0)).ToArgb(), new ColourComparer());
                });
            }
        }

        [Fact]
        public void WithMcTilesAreKeptAndReusedAndTheCredentialsGoWithEveryRequest()
        {
            using (WmsServer server = new WmsServer(8.16, 49.81, 8.20, 49.83, login: true))
            {
                // mc=1 turns on tile caching; Benutzer and Passwort are the basic credentials the
                // server challenges for.
                App app = Start(server, "Karte", ";Benutzer=waldi;Passwort=geheim;mc=1");
                app.Run("standalone", form =>
                {
                    int fetched = server.GetMaps.Count();
                    // Several tiles are fetched at start, but zooming asks for none, since they
                    // come from the cache.
                    Assert.True(fetched > 1);
                    App.Click((Control)App.Field(form, "buttonPlus"));
                    Assert.Equal(fetched, server.GetMaps.Count());
                });
                string[] tiles = Directory.GetFiles(Path.Combine(app.Dir, "cache", "0128x0128", "Wms"), "*.jpg", SearchOption.AllDirectories);
                Assert.Equal(server.GetMaps.Count(), tiles.Length);
                Assert.All(server.Users, user => Assert.Equal("waldi:geheim", user));
                // Challenged requests are never recorded, so equal counts mean every recorded
                // request carried credentials.
                Assert.Equal(server.Queries.Count, server.Users.Count);

                int before = server.GetMaps.Count();
                // A second run fetches nothing and still draws the layer from the cached tiles.
                app.Run("standalone", form => Assert.Equal(Color.Teal.ToArgb(), App.MapPixel(form, 300, 300).ToArgb(), new ColourComparer()));
                Assert.Equal(before, server.GetMaps.Count());
            }
        }

        [Fact]
        public void Wms111And130AskForTheSameAreaIn130InLatitudeLongitudeOrder()
        {
            double[][] boxes = new double[2][];
            foreach (string version in new[] { "1.1.1", "1.3.0" })
                using (WmsServer server = new WmsServer(8.16, 49.81, 8.20, 49.83) { Version = version })
                {
                    Start(server, "Karte").Run("standalone", form => { });
                    string getMap = server.GetMaps.First();
                    Assert.Contains("VERSION=" + version, getMap);
                    // 1.3.0 names the reference system with CRS=, 1.1.1 with SRS=.
                    Assert.Contains(version == "1.3.0" ? "CRS=EPSG" : "SRS=EPSG", getMap);
                    boxes[version == "1.3.0" ? 1 : 0] = Box(getMap);
                }
            // The 1.3.0 box swaps each pair: "minLat,minLon,maxLat,maxLon" against 1.1.1's
            // "minLon,minLat,maxLon,maxLat".
            Assert.Equal(boxes[0], new[] { boxes[1][1], boxes[1][0], boxes[1][3], boxes[1][2] });
        }

        [Fact]
        public void AMissingLayerEndsTheStartAndAGetMapAnswerThatIsNoImageIsKeptAndReported()
        {
            using (WmsServer server = new WmsServer(8.16, 49.81, 8.20, 49.83))
            {
                App missing = Start(server, "Fehlt");
                missing.Run("standalone", form => Assert.Fail("no map without its layer"));
                // A layer name not found in the capabilities stops the start with this one
                // message.
                Assert.Equal("WMS-Layer 'Fehlt' existiert nicht! GeoViewer kann nicht gestartet werden!", missing.Messages.Single());

                // The server is reused, so its Queries still hold the requests of the first run.
                server.Broken = true;
                App broken = Start(server, "Karte");
                broken.Run("standalone", form => { });
                // The error text answered to GetMap is kept in response.err in the cache folder.
                Assert.Equal("GetMap-Response fehlerhaft!", broken.Messages.First());
                Assert.Contains("kaputt", File.ReadAllText(Path.Combine(broken.Dir, "cache", "0128x0128", "response.err")));
            }
        }

        /// <summary>JPEG colours match within a few steps.</summary>
        private class ColourComparer : System.Collections.Generic.IEqualityComparer<int>
        {
            public bool Equals(int a, int b)
            {
                Color x = Color.FromArgb(a), y = Color.FromArgb(b);
                // Each channel may differ by at most 11, which absorbs JPEG rounding around teal.
                return Math.Abs(x.R - y.R) < 12 && Math.Abs(x.G - y.G) < 12 && Math.Abs(x.B - y.B) < 12;
            }

            /// <summary>
            /// A constant hash leaves every comparison to Equals, because a tolerance cannot be
            /// expressed through hash codes.
            /// </summary>
            public int GetHashCode(int value) { return 0; }
        }
    }
}
