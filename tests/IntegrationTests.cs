/*
 * Runs the viewer in the integration modes RLP, Hessen and MFNG and drives it through the
 * registered window messages that Host sends, collecting the answers posted back through Answered.
 * Each test builds a fresh App directory with the standard ini and, where one is given, a
 * position.xml. It then checks the title, error.txt, App.Messages, the points held by the map
 * control, and the form's visibility and place. Markers puts A at pixel 100, 100 and B at pixel
 * 300, 300 of the 1 m raster; the fit and count checks below rely on these places.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using GeoViewer;
using Holzeinnahme;
using Xunit;

namespace MFGeoViewer.Tests
{
    /// <summary>The integration modes RLP, Hessen and MFNG, with the host stand-in sending the
    /// registered messages.</summary>
    public class IntegrationTests
    {
        /// <summary>
        /// Writes the ini for the UTM raster. A null positions leaves position.xml unwritten, so
        /// the viewer starts with no entries.
        /// </summary>
        private static App Start(string positions)
        {
            App app = new App();
            app.WriteIni(App.StandardIni(PositionsTests.UtmMap(app)));
            if (positions != null) File.WriteAllText(app.PositionXml, "<GeoViewer>" + positions + "</GeoViewer>");
            return app;
        }

        private static readonly string Markers = PositionsTests.Entry("Position1", "A", 440100, 5519900, "A") + PositionsTests.Entry("Position1", "B", 440300, 5519700, "B");

        /// <summary>
        /// error.txt may begin with a byte order mark, so it is stripped from every line before the
        /// texts are compared.
        /// </summary>
        private static string[] ErrorTxt(App app)
        {
            return File.ReadAllLines(Path.Combine(app.Dir, "error.txt")).Select(l => l.TrimStart('\uFEFF')).ToArray();
        }

        [Fact]
        public void RlpRunsAsBasisWithoutCheckHessenAndMfngWriteTheDemoToErrorTxt()
        {
            App rlp = Start(null);
            rlp.Run("RLP", form => Assert.Equal("MF.GeoViewer(Basis)", form.Text));
            Assert.Empty(rlp.Messages);
            Assert.False(File.Exists(Path.Combine(rlp.Dir, "error.txt")));

            foreach (string mode in new[] { "Hessen", "MFNG" })
            {
                App app = Start(null);
                app.Run(mode, form => Assert.Equal("MF.GeoViewer(Demo)", form.Text));
                Assert.Empty(app.Messages);
                string[] error = ErrorTxt(app);
                // The first line reads "Demoversion (N Tag)" or "(N Tage)". The second line must
                // hold a day count from 1 to 15, and the file has exactly three lines.
                Assert.Matches(@"^Demoversion \(\d+ Tage?\)$", error[0]);
                Assert.InRange(int.Parse(error[1]), 1, 15);
                Assert.Equal(3, error.Length);
            }
        }

        [Fact]
        public void AMissingIniOrMapIsWrittenToErrorTxt()
        {
            App noIni = new App();
            // Without an ini no form comes up, so the callback must never run, and the only output
            // is one line in error.txt.
            noIni.Run("RLP", form => Assert.Fail("no viewer without ini"));
            Assert.Equal(new[] { "MF.GeoViewer.ini fehlt, GeoViewer kann nicht gestartet werden!" }, ErrorTxt(noIni));

            App noMap = new App();
            // The ini names a map file that was never written, which stops the start with the
            // file's full path in the text.
            noMap.WriteIni(App.StandardIni(Path.Combine(noMap.Dir, "fehlt.tif")));
            noMap.Run("RLP", form => Assert.Fail("no viewer without map"));
            Assert.Equal(new[] { "Datei " + Path.Combine(noMap.Dir, "fehlt.tif") + " nicht vorhanden, GeoViewer kann nicht gestartet werden!" }, ErrorTxt(noMap));
            Assert.Empty(noMap.Messages);
        }

        [Fact]
        public void PositionShowsThePointATapMovesItReturnAnswersPositionAndBackCancel()
        {
            // Position0 at UTM 440256, 5519744 lands on pixel 256, 256, and the two Markers
            // entries come along as Position1 points.
            App app = Start(PositionsTests.Entry("Position0", "P", 440256, 5519744, "Neu") + Markers);
            app.Run("RLP", form =>
            {
                GeoViewerControl map = form.geoViewerControl1;
                List<string> answers = new List<string>();
                Host host = new Host { Answered = answers.Add };
                host.Send(Host.GisPosition, host.Handle);
                Assert.True(form.Visible);
                Assert.True(form.bCanSetPolter);
                Assert.Equal(256, map.posPolter[0].X, 0.5);
                Assert.Equal(2, map.posPolter1.Length);
                // A second message starts afresh: the earlier markers are cleared.
                host.Send(Host.GisPosition, host.Handle);
                Assert.Equal(2, map.posPolter1.Length);

                // Taps the screen point of map pixel 300, 200 to move the set point. Return then
                // answers WM_GIS_POSITION and leaves position.xml with P as its only entry.
                App.Tap(form, (int)map.AbsToPixX(300, 0), (int)map.AbsToPixY(200, 0));
                App.Click((Control)App.Field(form, "buttonReturn"));
                Assert.Equal(new[] { "WM_GIS_POSITION" }, answers);
                Assert.False(form.Visible);
                XElement p0 = XDocument.Load(app.PositionXml).Root.Elements().Single();
                Assert.Equal("P", (string)p0.Element("ID"));

                // Resets position.xml to a single P entry before checking that Back answers
                // WM_GIS_CANCEL and hides the form.
                File.WriteAllText(app.PositionXml, "<GeoViewer>" + PositionsTests.Entry("Position0", "P", 440256, 5519744, "Neu") + "</GeoViewer>");
                host.Send(Host.GisPosition, host.Handle);
                App.Click((Control)App.Field(form, "buttonBack"));
                Assert.Equal(new[] { "WM_GIS_POSITION", "WM_GIS_CANCEL" }, answers);
                Assert.False(form.Visible);

                // An unreadable coordinate is reported and its file set aside.
                File.WriteAllText(app.PositionXml, "<GeoViewer>" + PositionsTests.Entry("Position0", "P", 440256, 5519744, "Neu").Replace("<Longitude>", "<Longitude>x") + "</GeoViewer>");
                host.Send(Host.GisPosition, host.Handle);
                Assert.True(File.Exists(Path.Combine(app.Dir, "position.alt.xml")));
            });
            // The format error is checked after Run has returned, as the single entry of
            // App.Messages.
            Assert.Equal(new[] { "Falsches Positions-Format wurde übergeben!" }, app.Messages);
        }

        [Fact]
        public void MfngKeepsTheEarlierMarkersAndPaintsThePointOfAPositionMessage()
        {
            App app = Start(Markers);
            app.Run("MFNG", form =>
            {
                GeoViewerControl map = form.geoViewerControl1;
                Host host = new Host();
                // In MFNG, two all-positions messages add up to four points: unlike RLP above, the
                // earlier markers are kept.
                host.Send(Host.GisAllPositions, host.Handle);
                host.Send(Host.GisAllPositions, host.Handle);
                Assert.Equal(4, map.posPolter1.Length);

                File.WriteAllText(app.PositionXml, "<GeoViewer>" + PositionsTests.Entry("Position0", "P", 440256, 5519744, "Neu") + "</GeoViewer>");
                host.Send(Host.GisPosition, host.Handle);
                // The pixel at the point's place must have the colour of symbolPos0, the Position0
                // design.
                Assert.Equal(form.symbolPos0.Color.ToArgb(), App.MapPixel(form, (int)map.AbsToPixX(256, 0), (int)map.AbsToPixY(256, 0)).ToArgb());
            });
        }

        [Fact]
        public void AllPositionsFitsThemAndAnswersCancelNoPositionSetsANewPointWindowMovesCloseEnds()
        {
            App app = Start(Markers);
            app.Run("Hessen", form =>
            {
                GeoViewerControl map = form.geoViewerControl1;
                List<string> answers = new List<string>();
                Host host = new Host { Answered = answers.Add };
                // All positions fits the view to the markers, so A at 100 and B at 300 give the
                // centre 200, 200, and no point can be set.
                host.Send(Host.GisAllPositions, host.Handle);
                Assert.True(form.Visible);
                Assert.False(form.bCanSetPolter);
                Assert.Equal(200, map.posCenter[0].X, 0.5);
                Assert.Equal(200, map.posCenter[0].Y, 0.5);
                App.Click((Control)App.Field(form, "buttonReturn"));
                Assert.Equal(new[] { "WM_GIS_CANCEL" }, answers);

                // After the no-position message a point can be set and starts empty. The tap at
                // 200, 200 followed by Return answers WM_GIS_POSITION.
                host.Send(Host.GisNoPosition, host.Handle);
                Assert.True(form.bCanSetPolter);
                Assert.Equal(0, map.posPolter[0].count);
                App.Tap(form, 200, 200);
                App.Click((Control)App.Field(form, "buttonReturn"));
                Assert.Equal(new[] { "WM_GIS_CANCEL", "WM_GIS_POSITION" }, answers);

                // The value packs left and top as left * 10000 + top: 200 * 10000 + 100 = 2000100
                // gives Left 200 and Top 100.
                host.Send(Host.GisWindow, (IntPtr)(200 * 10000 + 100));
                Assert.Equal(200, form.Left);
                Assert.Equal(100, form.Top);
                // The close message disposes of the form rather than only hiding it.
                host.Send(Host.GisClose, host.Handle);
                Assert.True(form.IsDisposed);
            });
        }
    }
}
