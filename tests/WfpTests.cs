/*
 * Tests wfp mode, where markers, labels, information points, text fields, polygons and lines are
 * edited on the map and saved to the position file. Start writes the ini and a fixed set of six
 * entries, and the tests drive the form through simulated taps and button clicks. Saving is
 * checked by reading the file back through Kinds. The printing tests answer the single-map
 * question through SingleMaps and inspect the image or PDF files written to the print folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using GeoViewer;
using Xunit;

namespace MFGeoViewer.Tests
{
    /// <summary>The haul map (mode wfp): editing, drawing and printing.</summary>
    public class WfpTests
    {
        /// <summary>
        /// Print settings for the printing tests: output folder druck under the test directory,
        /// file base name Karte.
        /// </summary>
        private const string Print = "[Printscreen]\nPfad=$DIR/druck\nName=Karte\n";

        private static App Start(string more = "")
        {
            App app = new App();
            // ORANGE is the background colour of the selected label, checked in the selection
            // test.
            app.WriteIni(App.StandardIni(PositionsTests.UtmMap(app), App.NoDialog + "[Design]\nText-Hintergrundfarbe-Aktiv=ORANGE\n" + more));
            // Two Position1 markers (A and B), an information point, a free text, and two
            // PositionX points that share ID 100000.
            File.WriteAllText(app.PositionXml, "<GeoViewer>" + PositionsTests.Entry("Position1", "A", 440150, 5519850, "Polter A")
                + PositionsTests.Entry("Position1", "B", 440350, 5519650, "Polter B") + PositionsTests.Entry("Position2", "I", 440300, 5519800, "Info")
                + PositionsTests.Entry("PositionText", "T", 440150, 5519650, "Text") + PositionsTests.Entry("PositionX", "100000", 440100, 5519600, "")
                + PositionsTests.Entry("PositionX", "100000", 440200, 5519600, "") + "</GeoViewer>");
            return app;
        }

        /// <summary>
        /// Uses integer division, so a 45×21 rectangle at (10, 10) gives (32, 20).
        /// </summary>
        private static Point Middle(Rectangle r)
        {
            return new Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
        }

        private static string[] Kinds(App app)
        {
            // Lists entries in file order as "ElementName:ID", for example "Position1:A".
            return XDocument.Load(app.PositionXml).Root.Elements().Select(e => e.Name.LocalName + ":" + (string)e.Element("ID")).ToArray();
        }

        [Fact]
        public void WfpStartsAsProfessionalDemoWithSevenButtonsInAPanelAtTheLeft()
        {
            App app = Start();
            // Removing NoDialog brings back the demo message asserted at the end.
            app.WriteIni(File.ReadAllText(app.Ini).Replace(App.NoDialog, ""));
            app.Run("wfp", form =>
            {
                Control panel = (Control)App.Field(form, "panel1");
                // The panel stands at the left and is as tall as the form's iHeight, and one
                // seventh of that wide.
                Assert.Equal(new Rectangle(0, 0, form.iHeight / 7, form.iHeight), panel.Bounds);
                // Buttons moved to a negative Left count as hidden; the rest are ordered top to
                // bottom.
                Control[] buttons = panel.Controls.Cast<Control>().Where(c => c.Visible && c.Left >= 0).OrderBy(c => c.Top).ToArray();
                Assert.Equal(new[] { "buttonBack", "buttonPlus", "buttonMinus", "buttonText", "buttonInfo", "buttonSearch", "buttonReturn" }, buttons.Select(b => b.Name));
                Assert.Equal("MF.GeoViewer(Professional-Demoversion)", form.Text);
            });
            Assert.Matches(new Regex(@"^Professional-Demoversion \(\d+ Tage?\)$"), app.Messages.Single());
        }

        [Fact]
        public void ALabelTapSelectsATapMovesBackRestoresDragsMoveAndReturnSaves()
        {
            App app = Start("Position0-Farbe=BLUE\nPosition1-Farbe=MAGENTA\n");
            double[] dragged = null;
            app.Run("wfp", form =>
            {
                GeoViewerControl map = form.geoViewerControl1;
                // A's label rectangle; tapping its middle selects the marker rather than the map.
                Point label = Middle(map.posPolter1[0].rect);
                App.Tap(form, label.X, label.Y);
                Assert.True(map.bActivePolter);
                // The pixel just inside the label's top-right corner shows the active background
                // colour set in Start.
                Assert.Equal(Color.Orange.ToArgb(), App.MapPixel(form, map.posPolter1[0].rect.Right - 1, map.posPolter1[0].rect.Top + 1).ToArgb());
                // The selected marker keeps its own symbol.
                Assert.Equal(Color.Magenta.ToArgb(), App.MapPixel(form, (int)map.AbsToPixX(150, 0), (int)map.AbsToPixY(150, 0)).ToArgb());

                // While A is selected, a tap elsewhere moves it to the tapped point. Back then
                // undoes the move and clears the selection.
                App.Tap(form, 400, 300);
                Assert.Equal(map.PixToAbsX(400, 0), map.posPolter1[0].X, 0.01);
                App.Click((Control)App.Field(form, "buttonBack"));
                Assert.False(map.bActivePolter);
                Assert.Equal(150, map.posPolter1[0].X, 0.5);

                App.Tap(form, label.X, label.Y);
                int textX = map.posPolter1[0].text_X;
                // Dragging from the label 30 pixels to the right moves only the label's text
                // offset, by exactly 30.
                App.Tap(form, label.X, label.Y, label.X + 30, label.Y);
                Assert.Equal(textX + 30, map.posPolter1[0].text_X);
                int x = (int)map.AbsToPixX(150, 0), y = (int)map.AbsToPixY(150, 0);
                App.Tap(form, x, y, x + 20, y);
                // Dragging the marker itself 20 pixels moves its map X. The expected value is
                // built from PixToAbsX and the view corner, with a tolerance of 2.
                Assert.Equal(150 + map.PixToAbsX(20, 0) - map.posCorner[0].X, map.posPolter1[0].X, 2);
                // The dragged position in geographic coordinates, kept to compare with the saved
                // file after the form closes.
                dragged = new[] { map.KoordFromPixX(map.posPolter1[0].X, map.posPolter1[0].Y), map.KoordFromPixY(map.posPolter1[0].X, map.posPolter1[0].Y) };
                App.Click((Control)App.Field(form, "buttonReturn"));
                Assert.False(map.bActivePolter);

                // A free label is selected and moved the same way.
                App.Tap(form, Middle(map.posText[0].rect).X, Middle(map.posText[0].rect).Y);
                Assert.True(map.bActiveText);
                App.Tap(form, 300, 350);
                App.Click((Control)App.Field(form, "buttonReturn"));
                Assert.Equal(map.PixToAbsX(300, 0), map.posText[0].X, 0.01);
                // A search hit (drawn with the Position0 symbol) is not saved.
                map.PointAdd("S", map.posPolter1[0].XKoord, map.posPolter1[0].YKoord, form.symbolPos0, "Treffer", form.font0, 1);
                App.Tap(form, Middle(map.posText[0].rect).X, Middle(map.posText[0].rect).Y);
                App.Click((Control)App.Field(form, "buttonReturn"));
            });
            // The listing expects PositionText after the PositionX entries, unlike the order
            // written in Start.
            Assert.Equal(new[] { "Position1:A", "Position1:B", "Position2:I", "PositionX:100000", "PositionX:100000", "PositionText:T" }, Kinds(app));
            XElement a = XDocument.Load(app.PositionXml).Root.Elements("Position1").First();
            // A's saved latitude and longitude must be the dragged position to five decimal
            // places.
            DotSpatial.Positioning.Position saved = new DotSpatial.Positioning.Position((string)a.Element("Latitude"), (string)a.Element("Longitude"), System.Globalization.CultureInfo.InvariantCulture);
            Assert.Equal(dragged[0], saved.Longitude.DecimalDegrees, 5);
            Assert.Equal(dragged[1], saved.Latitude.DecimalDegrees, 5);
        }

        private static int Colour(Image image)
        {
            // Pixel (1, 1) serves as a fingerprint of a button image, so the button's current
            // image can be matched against a resource.
            return ((Bitmap)image).GetPixel(1, 1).ToArgb();
        }

        [Fact]
        public void InformationPointsAndTextFieldsAreAddedEditedDeletedOrCancelledAndSaved()
        {
            App app = Start();
            app.Run("wfp", form =>
            {
                GeoViewerControl map = form.geoViewerControl1;
                Resco.Controls.OutlookControls.ImageButton info = (Resco.Controls.OutlookControls.ImageButton)App.Field(form, "buttonInfo");
                // One click puts the info button in information-point mode, shown by its Info
                // image.
                App.Click(info);
                Assert.Equal(Colour(Properties.Resources.Info), Colour(info.ImageDefault));
                App.Tap(form, 400, 300);
                Assert.True(form.textBox1.Visible);
                // The text box opens at the tap, moved by the map control's offset on the form.
                Assert.Equal(new Point(400 + map.Left, 300 + map.Top), form.textBox1.Location);
                form.textBox1.Text = "Holz";
                App.Key(form.textBox1, Keys.Return);
                // After an information point is added, the button shows the Wood image. The new
                // point has category 1 and is saved as Position2.
                Assert.Equal(Colour(Properties.Resources.Wood), Colour(info.ImageDefault));
                GeoViewerControl.position added = map.posPolter1.Last();
                Assert.Equal("Holz", added.text);
                Assert.Equal(1, added.category);
                Assert.Equal(map.PixToAbsX(400, 0), added.X, 0.01);
                Assert.Contains("Position2:" + added.ID, Kinds(app));

                App.Click(info);
                // Two further clicks switch to text-field mode, shown by the InputField image;
                // Return then adds a PositionText.
                App.Click(info);
                Assert.Equal(Colour(Properties.Resources.InputField), Colour(info.ImageDefault));
                App.Tap(form, 450, 150);
                form.textBox1.Text = "Schild";
                App.Key(form.textBox1, Keys.Return);
                Assert.Equal("Schild", map.posText.Last().text);
                Assert.Contains("PositionText:" + map.posText.Last().ID, Kinds(app));

                // The selected information point's text is edited, then emptied, which deletes it.
                Point label = Middle(map.posPolter1.Last().rect);
                App.Tap(form, label.X, label.Y);
                // With an information point selected, info and a tap open the box holding that
                // point's current text.
                App.Click(info);
                App.Tap(form, 300, 300);
                Assert.Equal("Holz", form.textBox1.Text);
                form.textBox1.Text = "Holz neu";
                App.Key(form.textBox1, Keys.Return);
                Assert.Equal("Holz neu", map.posPolter1.Last().text);
                label = Middle(map.posPolter1.Last().rect);
                App.Tap(form, label.X, label.Y);
                App.Click(info);
                App.Tap(form, 300, 300);
                form.textBox1.Text = "";
                // Confirming an empty text deletes the selected point from the map and from the
                // file.
                App.Key(form.textBox1, Keys.Return);
                Assert.DoesNotContain(map.posPolter1, p => p.ID == added.ID);
                Assert.DoesNotContain("Position2:" + added.ID, Kinds(app));

                // Escape cancels the input.
                int count = map.posPolter1.Length;
                App.Click(info);
                App.Tap(form, 350, 350);
                form.textBox1.Text = "verworfen";
                // Escape hides the box and adds nothing.
                App.Key(form.textBox1, Keys.Escape);
                Assert.False(form.textBox1.Visible);
                Assert.Equal(count, map.posPolter1.Length);

                // With nothing selected an empty text adds and deletes nothing, though a label was
                // selected and moved before.
                Point text = Middle(map.posText[0].rect);
                // Selects and moves the free text and confirms with Return, so no selection
                // remains when the empty input follows.
                App.Tap(form, text.X, text.Y);
                App.Tap(form, 250, 350);
                App.Click((Control)App.Field(form, "buttonReturn"));
                App.Click(info);
                App.Tap(form, 350, 250);
                form.textBox1.Text = "";
                App.Key(form.textBox1, Keys.Return);
                Assert.Equal(count, map.posPolter1.Length);
                Assert.Contains("PositionText:T", Kinds(app));
            });
        }

        [Fact]
        public void PolygonsAndLinesAreDrawnTapByTapClosedAndSavedOrDroppedByBack()
        {
            App app = Start();
            app.Run("wfp", form =>
            {
                GeoViewerControl map = form.geoViewerControl1;
                Control info = (Control)App.Field(form, "buttonInfo");
                // Three clicks from the start state enter polygon drawing; three taps and Return
                // close it.
                for (int i = 0; i < 3; i++) App.Click(info);
                App.Tap(form, 300, 300);
                App.Tap(form, 400, 300);
                App.Tap(form, 400, 400);
                App.Click((Control)App.Field(form, "buttonReturn"));
                // The test expects the first drawn shape as category 100001, following the 100000
                // already in the file. Its ring has four points, the fourth repeating the first.
                GeoViewerControl.position[] ring = map.posPolter1.Where(p => p.category == 100001).ToArray();
                Assert.Equal(4, ring.Length);
                Assert.Equal(ring[0].XKoord, ring[3].XKoord);
                Assert.Equal(ring[0].YKoord, ring[3].YKoord);
                Assert.Equal(4, Kinds(app).Count(k => k == "PositionX:100001"));

                // Four clicks enter line drawing; two taps and Return save exactly two points as
                // 100002.
                for (int i = 0; i < 4; i++) App.Click(info);
                App.Tap(form, 300, 200);
                App.Tap(form, 450, 250);
                App.Click((Control)App.Field(form, "buttonReturn"));
                Assert.Equal(2, Kinds(app).Count(k => k == "PositionX:100002"));

                // A third shape, expected as 100003, is dropped entirely by Back, and Back does
                // not close the form.
                for (int i = 0; i < 3; i++) App.Click(info);
                App.Tap(form, 200, 200);
                App.Tap(form, 250, 200);
                App.Click((Control)App.Field(form, "buttonBack"));
                Assert.DoesNotContain(map.posPolter1, p => p.category == 100003);
                Assert.False(form.IsDisposed);
            });
        }

        /// <summary>Answers the question for single maps with the caption given, after checking
        /// its captions and that it stands in the middle of the map's form.</summary>
        private static Func<Form, bool> SingleMaps(string answer)
        {
            // Besides answering, the handler checks the caption and the three buttons from left to
            // right, and that the dialog's centre lies within 2 pixels of the main form's centre.
            return dialog =>
            {
                Form form = Application.OpenForms.OfType<Form1>().Single();
                Assert.Equal("Einzelkarten erstellen?", (string)App.Field(dialog, "msgbox_text"));
                Assert.Equal(new[] { "Nein", "Ja", "Anzeige" }, dialog.Controls.OfType<Button>().OrderBy(b => b.Left).Select(b => b.Text));
                Assert.InRange(dialog.Left + dialog.Width / 2 - (form.Left + form.Width / 2), -2, 2);
                Assert.InRange(dialog.Top + dialog.Height / 2 - (form.Top + form.Height / 2), -2, 2);
                // App.Press clicks the button with the given caption; its result is returned to
                // the caller.
                return App.Press(dialog, answer);
            };
        }

        [Fact]
        public void JaPrintsTheOverviewThenEachMarkersMapAndCloses()
        {
            App app = Start(Print);
            // Ja: Return prints the overview, then one single map per marker, and closes the form.
            app.Answer = SingleMaps("Ja");
            app.Run("wfp", form =>
            {
                App.Click((Control)App.Field(form, "buttonReturn"));
                App.Pump(() => form.IsDisposed);
                Assert.True(form.IsDisposed);
            });
            // US is the overview, named after marker A. EZ files follow for A, B and the PositionX
            // shape 100000, whose empty text leaves the name ending in "#". Ordinal sorting puts
            // "#" before letters.
            Assert.Equal(new[] { "Karte#EZ#100000#.jpg", "Karte#EZ#A#Polter A.jpg", "Karte#EZ#B#Polter B.jpg", "Karte#US#A#Polter A.jpg" },
                Directory.GetFiles(Path.Combine(app.Dir, "druck")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void NeinClosesAfterTheOverviewAnzeigeStaysAndPdfIsWrittenThroughThePrintLibrary()
        {
            // Nein writes only the overview; Format=pdf makes it a PDF.
            App nein = Start(Print + "Format=pdf\n");
            nein.Answer = SingleMaps("Nein");
            nein.Run("wfp", form =>
            {
                App.Click((Control)App.Field(form, "buttonReturn"));
                App.Pump(() => form.IsDisposed);
                Assert.True(form.IsDisposed);
            });
            string pdf = Path.Combine(nein.Dir, "druck", "Karte#US#A#Polter A.pdf");
            Assert.Equal(new[] { pdf }, Directory.GetFiles(Path.Combine(nein.Dir, "druck")));
            // The file must begin with the PDF header and contain an image object.
            Assert.StartsWith("%PDF", File.ReadAllText(pdf));
            Assert.Contains("/Image", File.ReadAllText(pdf));

            App anzeige = Start(Print);
            anzeige.Answer = SingleMaps("Anzeige");
            anzeige.Run("wfp", form =>
            {
                App.Click((Control)App.Field(form, "buttonReturn"));
                // Anzeige: the test waits until the overview exists, then pumps for 1.5 seconds,
                // and the form must still be open.
                App.Pump(() => File.Exists(Path.Combine(anzeige.Dir, "druck", "Karte#US#A#Polter A.jpg")));
                App.Pump(() => form.IsDisposed, 1500);
                Assert.False(form.IsDisposed);
            });
        }
    }
}
