/*
 * Tests the address search of the Search button against GeocodingServer. Its Places map a search
 * text to entries of address, latitude and longitude, and its Queries record each request's query
 * string. Start points [Allgemein] Adressdienst at the service and stores one marker A at pixel
 * 150, 150. Search is given to App.Answer and handles only a FormSearch, returning false for any
 * other dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GeoViewer;
using Xunit;

namespace MFGeoViewer.Tests
{
    /// <summary>The address search of the Search button, against a geocoding service of the test's own.</summary>
    public class SearchTests
    {
        private static App Start(string service, string more = "")
        {
            App app = new App();
            app.WriteIni(App.StandardIni(PositionsTests.UtmMap(app), App.NoDialog + "[Allgemein]\nAdressdienst=" + service + "\n" + more));
            File.WriteAllText(app.PositionXml, "<GeoViewer>" + PositionsTests.Entry("Position1", "A", 440150, 5519850, "Polter A") + "</GeoViewer>");
            return app;
        }

        /// <summary>Answers the search form: the first time with the place typed and Suchen, then
        /// with the list's checks and OK.</summary>
        private static Func<Form, bool> Search(string place, Action<FormSearch> found = null)
        {
            return dialog =>
            {
                FormSearch search = dialog as FormSearch;
                if (search == null) return false;
                // A disabled result list means no search has run yet, so the place is typed and
                // button3 pressed. Once the list holds results, the check runs and button1
                // confirms.
                if (!search.comboBox1.Enabled)
                {
                    search.tbStrasse.Text = place;
                    App.Click(search.button3);
                }
                else
                {
                    if (found != null) found(search);
                    App.Click(search.button1);
                }
                return true;
            };
        }

        [Fact]
        public void AFoundAddressBecomesAMarkerThatTheMapCentresOnAndThatIsNotSaved()
        {
            using (GeocodingServer service = new GeocodingServer())
            {
                // The first result lies at UTM 440300, 5519700, which is pixel 300, 300. The
                // second is listed but not picked, since index 0 stays selected.
                double[] p = Raster.ToWgs84("EPSG:25832", 440300, 5519700);
                service.Places["Waldweg"] = new[] { new[] { "Waldweg 1, Alzey", Raster.Invariant(p[1]), Raster.Invariant(p[0]) }, new[] { "Waldweg 2, Mainz", "50", "8.2" } };
                // Standort gives the latlng sent with the query, as the check on the query string
                // after Run shows.
                App app = Start(service.Url, "Standort=49.82,8.18\n");
                app.Answer = Search("Waldweg", search =>
                {
                    Assert.Equal(new[] { "Waldweg 1, Alzey", "Waldweg 2, Mainz" }, search.comboBox1.Items.Cast<string>());
                    Assert.Equal(0, search.comboBox1.SelectedIndex);
                });
                app.Run("wfp", form =>
                {
                    GeoViewerControl map = form.geoViewerControl1;
                    App.Click((Control)App.Field(form, "buttonSearch"));
                    // The found address is appended as the last point, with category 1 and the
                    // Position0 symbol, and the map centres on it.
                    GeoViewerControl.position hit = map.posPolter1.Last();
                    Assert.Equal("Waldweg 1, Alzey", hit.text);
                    Assert.Equal(1, hit.category);
                    Assert.Same(form.symbolPos0, hit.symbol);
                    Assert.Equal(300, map.posCenter[0].X, 0.5);
                    Assert.Equal(300, map.posCenter[0].Y, 0.5);
                    // Taps inside marker A's rectangle, then Return writes position.xml, which
                    // keeps Polter A but not the found address.
                    App.Tap(form, map.posPolter1[0].rect.Left + 2, map.posPolter1[0].rect.Top + 2);
                    App.Click((Control)App.Field(form, "buttonReturn"));
                });
                Assert.Contains("latlng=49.82,8.18&address=Waldweg&sensor=false&key=", service.Queries.Single());
                Assert.DoesNotContain("Waldweg", File.ReadAllText(app.PositionXml));
                Assert.Contains("Polter A", File.ReadAllText(app.PositionXml));
            }
        }

        [Fact]
        public void APlaceNotFoundIsReportedTheSearchStartsOverAnEmptyFieldAsksForAnEmptyAddressAndEverySearchIsSent()
        {
            using (GeocodingServer service = new GeocodingServer())
            {
                App app = Start(service.Url);
                int shown = 0;
                app.Answer = dialog =>
                {
                    FormSearch search = dialog as FormSearch;
                    if (search == null) return false;
                    Assert.Empty(search.comboBox1.Items);
                    Assert.False(search.button1.Enabled);
                    // Four rounds, each starting with an empty list. The second round's empty
                    // field is still sent as an empty address, while the fourth round is
                    // cancelled, so three queries reach the service.
                    search.tbStrasse.Text = new[] { "Nirgendwo", "", "Irgendwo", "" }[shown++];
                    App.Click(shown < 4 ? search.button3 : (Button)search.CancelButton);
                    return true;
                };
                app.Run("wfp", form => App.Click((Control)App.Field(form, "buttonSearch")));
                Assert.Equal(new[] { "Adresssuche", "'Nirgendwo' wurde nicht gefunden!", "Adresssuche", "'' wurde nicht gefunden!", "Adresssuche", "'Irgendwo' wurde nicht gefunden!", "Adresssuche" }, app.Messages);
                // Without Standort or a GPS position, the query has no latlng part and starts
                // directly with address.
                Assert.EndsWith("?address=&sensor=false&key=GOOGLE_API_KEY", service.Queries[1]);
                Assert.Equal(3, service.Queries.Count);
            }
        }

        [Fact]
        public void WithoutStandortTheGpsFixIsTheLatlng()
        {
            using (GeocodingServer service = new GeocodingServer())
            {
                service.Places["Eiche"] = new[] { new[] { "Forsthaus Eiche", "49.8161", "8.1868" } };
                App app = Start(service.Url);
                app.Answer = Search("Eiche");
                // No Standort is set, so the position in GEOVIEWER_GPS, in latitude,longitude
                // order, becomes the latlng.
                Environment.SetEnvironmentVariable("GEOVIEWER_GPS", "49.8161,8.1868");
                try
                {
                    app.Run("wfp", form => App.Click((Control)App.Field(form, "buttonSearch")));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("GEOVIEWER_GPS", null);
                }
                Assert.StartsWith("?latlng=49.8161,8.1868&address=Eiche", service.Queries.Single());
            }
        }

        [Fact]
        public void AServiceThatDoesNotAnswerIsReportedAndEndsTheSearch()
        {
            // The request to port 9 of the local machine is expected to fail. After the search
            // title comes one message with the error text, and the search ends.
            App app = Start("http://127.0.0.1:9/maps/api/geocode/xml");
            app.Answer = Search("Waldweg");
            app.Run("wfp", form => App.Click((Control)App.Field(form, "buttonSearch")));
            Assert.Equal("Adresssuche", app.Messages[0]);
            Assert.Equal(2, app.Messages.Count);
            Assert.NotEqual("Adresssuche", app.Messages[1]);
        }
    }
}
