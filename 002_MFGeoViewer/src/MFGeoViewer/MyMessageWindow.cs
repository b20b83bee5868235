/*
 * A hidden form receives custom window messages, registered in Program, and uses them to drive the
 * main form Form1. A close message shuts Form1 down. A window message moves Form1 to a position
 * packed into WParam. The three position messages show and raise Form1, then fill its
 * geoViewerControl1 from the first usable source in this order: a KML file at Program.strKml, a
 * SQL Server geometry table, or position.xml under Program.strPositionPath. When Program.bKmlFile
 * or Program.bGeoDb is true, the later sources are skipped. The handler rewrites m.Msg to record
 * whether a position was found, and that value decides polter visibility and scaling at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Microsoft.SqlServer.Types;
using DotSpatial.Positioning;
using GeoViewer;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Engine;

namespace MFGeoViewer
{
    /// <summary>
    /// Is never shown itself; it exists to own a window handle that gets messages and forwards
    /// their effects to the Form1 instance it holds.
    /// </summary>
    public class MyMessageWindow : Form
    {

        /// <summary>
        /// The main form that every message handler acts on. It is set once by the constructor.
        /// </summary>
        Form1 form1;

        /// <summary>
        /// Setting Visible to true and then false makes WinForms create the window handle, so
        /// messages can arrive while the form stays hidden; Left = -1000 keeps it off-screen during
        /// that brief show. The caption is fixed and does not depend on Form1's.
        /// </summary>
        public MyMessageWindow(Form1 form)
        {
            form1 = form;
            this.Left = -1000;
            this.Visible = true;
            this.Visible = false;
            this.Text = "CALRIRO.GeoViewer.MessageWindow";
        }

        protected override void WndProc(ref Message m)
        {
            // DoClose runs before Close, so its work happens while Form1 is still open; the
            // message then falls through to the checks below, which it does not match.
            if (m.Msg == Program._msgClose)
            {
                form1.DoClose();
                form1.Close();
            }
            if (m.Msg == Program._msgWindow)
            {
                // In full-screen mode move requests are ignored, so the form keeps covering the
                // screen.
                if (!form1.bVollbild)
                {
                    // WParam packs both coordinates as Left * 10000 + Top; for example 12340567
                    // gives Left 1234 and Top 567, so Top must stay below 10000.
                    int pos = m.WParam.ToInt32();
                    form1.Left = pos / 10000;
                    form1.Top = pos % 10000;
                }
            }
            if (m.Msg == Program._msgPosition || m.Msg == Program._msgNoPosition || m.Msg == Program._msgAllPositions)
            {
                // For RLP and Hessen, painting is suspended and the map is cleared, so the data
                // loaded below replaces what was shown before; painting is switched back on near
                // the end of this handler.
                if (Program.strParameter == "RLP" || Program.strParameter == "Hessen")
                {
                    form1.geoViewerControl1.bPaint = false;
                    form1.geoViewerControl1.PerformClearAll();
                }
                form1.Visible = true;
                form1.btDummy.Focus();
                // Only the all-positions message forbids setting polters here; the XML branch and
                // the no-data branches below set bCanSetPolter to true again.
                if (m.Msg == Program._msgAllPositions)
                {
                    form1.bCanSetPolter = false;
                }
                else
                {
                    form1.bCanSetPolter = true;
                }
                form1.geoViewerControl1.bZoomActPosition = false;
                if(form1.bVollbild)
                {
                    TaskbarHide.Taskbar.Hide();
                }
                form1.BringToFront();
                if (Program.strParameter == "RLP" || Program.strParameter == "Hessen")
                {
                    form1.TopMost = true;
                }
                // Restores the process's main window and makes it the foreground window, so it is
                // visible even if it was minimised or behind other applications.
                Sense.Externals.ShowWindow(Process.GetCurrentProcess().MainWindowHandle, 9);
                Sense.Externals.SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);
                // For position messages WParam is not a screen position; it is kept in
                // Program.ptrHolzeinnahme for use elsewhere.
                Program.ptrHolzeinnahme = m.WParam;
                // Group number for KML polygons and lines, counting up from 1000 per shape. The
                // database branch adds the row index to it, and it runs only when no KML was
                // loaded, so its groups start at 1000 as well.
                int polter = 1000;
                string strFile = Program.strKml;
                if (strFile != null && File.Exists(strFile))
                {
                    KmlFile kml;
                    try
                    {
                        // Any load error shows the exception text and returns, which skips the
                        // later sources, the final paint step and base.WndProc.
                        using (var stream = File.Open(strFile, FileMode.Open))
                        {
                            kml = KmlFile.Load(stream);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }
                    // Fall back on trying to open it like a KML
                    if (kml.Root == null)
                    {
                        string xml;
                        try
                        {
                            using (StreamReader sr = File.OpenText(strFile))
                            {
                                xml = sr.ReadToEnd();
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                            return;
                        }
                        var parser = new Parser();
                        parser.ParseString(xml, false);
                        kml = KmlFile.Create(parser.Root, true);
                    }
                    if (kml.Root == null)
                    {
                        MessageBox.Show("Unable to find any recognized Kml in the specified file.");
                        return;
                    }
                    // Only a Kml root is drawn. Any other root type leaves Program.bKmlFile unset,
                    // so the database and XML sources are still tried.
                    var k = kml.Root as Kml;
                    if (k != null)
                    {
                        //Zuerst auslesen und sortieren
                        var placemarks = new List<Placemark>();
                        ExtractPlacemarks(k.Feature, placemarks);
                        // Sorting before drawing fixes the draw order and the group numbers: a
                        // line named A and a polygon named B get 1000 and 1001 whatever their
                        // order in the file.
                        placemarks.Sort((a, b) => String.Compare(a.Name, b.Name));
                        //Dann malen
                        foreach (var p in placemarks)
                        {
                            if (p.Geometry is SharpKml.Dom.Point)
                            {
                                SharpKml.Dom.Point point = (SharpKml.Dom.Point)p.Geometry;
                                Symbol symbol = new Symbol();
                                // Each point starts as a label; it gets a bitmap only when its
                                // style's icon loads.
                                symbol.Form = SymbolForm.SymbolOrFirstChar;
                                symbol.Bitmap = null;
                                Style style = null;
                                // A placemark with a StyleUrl is looked up in the file's styles.
                                // Without one, FindStyle is given a null URL and returns the first
                                // Style among the placemark's inline styles.
                                if (p.StyleUrl != null)
                                {
                                    style = FindStyle(p.StyleUrl, kml.Styles);
                                }
                                else
                                {
                                    style = FindStyle(p.StyleUrl, p.Styles);
                                }
                                // An icon that can't be fetched or read leaves the placemark a label.
                                if (style != null && style.Icon != null)
                                {
                                    try
                                    {
                                        // The href is fetched through WebRequest. The decoded
                                        // bitmap is copied so that the copy stays usable after the
                                        // response stream and the first Bitmap are disposed. Size
                                        // is set only after a successful load.
                                        WebRequest request = WebRequest.Create(style.Icon.Icon.Href);
                                        using (WebResponse response = request.GetResponse())
                                        using (Bitmap icon = new Bitmap(response.GetResponseStream()))
                                            symbol.Bitmap = new Bitmap(icon);
                                        symbol.Size = form1.symbolPos2.Size;
                                    }
                                    catch
                                    { }
                                }
                                // The NoPaint variants add items without redrawing; id -1 and an
                                // empty key are passed for every KML item.
                                if (symbol.Bitmap != null)
                                {
                                    form1.geoViewerControl1.PointAddNoPaint(-1, "", point.Coordinate.Longitude, point.Coordinate.Latitude, symbol, p.Name, form1.font2, 0);
                                }
                                else
                                {
                                    form1.geoViewerControl1.LabelAddNoPaint(-1, "", point.Coordinate.Longitude, point.Coordinate.Latitude, p.Name, form1.font2);
                                }
                            }
                            if (p.Geometry is Polygon)
                            {
                                Polygon polygon = (Polygon)p.Geometry;
                                Style style = null;
                                if (p.StyleUrl != null)
                                {
                                    style = FindStyle(p.StyleUrl, kml.Styles);
                                }
                                else
                                {
                                    style = FindStyle(p.StyleUrl, p.Styles);
                                }
                                // Only the outer boundary is drawn; inner boundaries (holes) are
                                // ignored.
                                foreach (var coordinate in polygon.OuterBoundary.LinearRing.Coordinates)
                                {
                                    // Each vertex becomes a point in the current polter group, so
                                    // the control can join the group into one outline.
                                    form1.geoViewerControl1.PointAddNoPaint(-1, "", coordinate.Longitude, coordinate.Latitude, null, null, form1.font2, polter);
                                    if (style != null && style.Line != null)
                                    {
                                        if (style.Line.Color.HasValue)
                                        {
                                            // Assumes PointAddNoPaint appended the new vertex as
                                            // the last element of posPolter1, so the style lands
                                            // on that vertex. KML colour channels are copied into
                                            // an ARGB Color.
                                            form1.geoViewerControl1.posPolter1[form1.geoViewerControl1.posPolter1.Length - 1].linecolor = Color.FromArgb(style.Line.Color.Value.Alpha, style.Line.Color.Value.Red, style.Line.Color.Value.Green, style.Line.Color.Value.Blue);
                                        }
                                        if (style.Line.Width.HasValue)
                                        {
                                            form1.geoViewerControl1.posPolter1[form1.geoViewerControl1.posPolter1.Length - 1].linewidth = (float)style.Line.Width.Value;
                                        }
                                    }
                                }
                                // Moving to the next group number keeps the next shape from being
                                // joined to this one.
                                polter = polter + 1;
                            }
                            if (p.Geometry is LineString)
                            {
                                LineString lineString = (LineString)p.Geometry;
                                Style style = null;
                                if (p.StyleUrl != null)
                                {
                                    style = FindStyle(p.StyleUrl, kml.Styles);
                                }
                                else
                                {
                                    style = FindStyle(p.StyleUrl, p.Styles);
                                }
                                foreach (var coordinate in lineString.Coordinates)
                                {
                                    // Line vertices are stored exactly like polygon vertices; only
                                    // the source coordinate list differs.
                                    form1.geoViewerControl1.PointAddNoPaint(-1, "", coordinate.Longitude, coordinate.Latitude, null, null, form1.font2, polter);
                                    if (style != null && style.Line != null)
                                    {
                                        if (style.Line.Color.HasValue)
                                        {
                                            form1.geoViewerControl1.posPolter1[form1.geoViewerControl1.posPolter1.Length - 1].linecolor = Color.FromArgb(style.Line.Color.Value.Alpha, style.Line.Color.Value.Red, style.Line.Color.Value.Green, style.Line.Color.Value.Blue);
                                        }
                                        if (style.Line.Width.HasValue)
                                        {
                                            form1.geoViewerControl1.posPolter1[form1.geoViewerControl1.posPolter1.Length - 1].linewidth = (float)style.Line.Width.Value;
                                        }
                                    }
                                }
                                polter = polter + 1;
                            }
                        }
                        Program.bKmlFile = true;
                    }
                }
                if (!Program.bKmlFile && Program.strDbConnection != null && Program.strDbTable != null)
                {
                    SqlConnection conn = new SqlConnection(Program.strDbConnection);
                    conn.Open();
                    // Reads every column of the rows that the fixed ID filter selects; each row
                    // must have a GEO column holding a SqlGeometry.
                    var da = new SqlDataAdapter("SELECT * FROM " + Program.strDbTable + " WHERE ID = 6547", conn);
                    var cb = new SqlCommandBuilder(da);
                    var ds = new DataSet("Dataset");
                    da.Fill(ds, "geo_table");
                    var myFont = new Font("Arial", 11, FontStyle.Bold);
                    // New database points get ids that follow the points already present, from
                    // count upward.
                    long count = form1.geoViewerControl1.posPolter1.Length;
                    long idCount = 0;
                    // A first pass only counts vertices so PointAddRange can reserve them all at
                    // once. For example, a point row and a three-vertex line row give 4 ids, count
                    // to count + 3.
                    for (int rowIndex = 0; rowIndex < ds.Tables["geo_table"].Rows.Count; ++rowIndex)
                    {
                        SqlGeometry geo = (SqlGeometry)ds.Tables["geo_table"].Rows[rowIndex]["GEO"];
                        for (int iSpatial = 1; iSpatial <= geo.STNumPoints(); iSpatial++)
                        {
                            idCount += 1;
                        }
                    }
                    form1.geoViewerControl1.PointAddRange(idCount);
                    // Suchen von Polteren und Streifen
                    idCount = 0;
                    for (int rowIndex = 0; rowIndex < ds.Tables["geo_table"].Rows.Count; ++rowIndex)
                    {
                        SqlGeometry geo = (SqlGeometry)ds.Tables["geo_table"].Rows[rowIndex]["GEO"];
                        // STPointN is 1-based, hence the loop runs from 1 to STNumPoints
                        // inclusive.
                        for (int iSpatial = 1; iSpatial <= geo.STNumPoints(); iSpatial++)
                        {
                            SqlGeometry point = geo.STPointN(iSpatial);
                            // Point geometries all share group 1. Any other geometry gets its own
                            // group polter + rowIndex, so row 2 of a line table becomes group
                            // 1002.
                            if (geo.STGeometryType().Value == "Point")
                            {
                                form1.geoViewerControl1.PointAddNoPaint(count + idCount, "", point.STX.Value, point.STY.Value, form1.symbolPos1, null, myFont, 1);
                                idCount += 1;
                            }
                            else
                            {
                                form1.geoViewerControl1.PointAddNoPaint(count + idCount, "", point.STX.Value, point.STY.Value, form1.symbolPos1, null, myFont, polter + rowIndex);
                                idCount += 1;
                            }
                        }
                    }
                    conn.Close();
                    // Marks the database as the data source, so the XML branch below is skipped.
                    Program.bGeoDb = true;
                }
                if (!Program.bKmlFile && !Program.bGeoDb)
                {
                    if (File.Exists(Program.strPositionPath + Path.DirectorySeparatorChar + "position.xml"))
                    {
                        try
                        {
                            using (StreamReader sr = new StreamReader(Program.strPositionPath + Path.DirectorySeparatorChar + "position.xml", Encoding.UTF8))
                            {
                                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                                // With no resolver, DTDs or external entities referenced in
                                // position.xml are not fetched while loading.
                                doc.XmlResolver = null;
                                doc.Load(sr);
                                sr.Close();
                                // A missing GeoViewer root element throws here; the outer catch
                                // then shows the message and returns without renaming the file.
                                System.Xml.XmlNode nodeF = doc.SelectSingleNode("GeoViewer").SelectSingleNode("Forstamt");
                                if (nodeF != null)
                                {
                                    form1.strForstamt = nodeF.InnerText;
                                }
                                System.Xml.XmlNode node0 = doc.SelectSingleNode("GeoViewer").SelectSingleNode("Position0");
                                // For RLP and Hessen, Position0 is used only with the plain
                                // position message; for other parameters it is used with all three
                                // messages.
                                bool position0 = true;
                                if (Program.strParameter == "RLP" || Program.strParameter == "Hessen")
                                {
                                    if (m.Msg != Program._msgPosition)
                                    {
                                        position0 = false;
                                    }
                                }
                                if (node0 != null && position0)
                                {
                                    string strLat = "";
                                    string strLon = "";
                                    // Cleared first, so the ID and text of an earlier Position0 do
                                    // not carry over when the new node lacks them.
                                    form1.pos0guid = "";
                                    form1.pos0text = "";
                                    if (node0.SelectSingleNode("Latitude") != null)
                                    {
                                        strLat = node0.SelectSingleNode("Latitude").InnerText;
                                    }
                                    if (node0.SelectSingleNode("Longitude") != null)
                                    {
                                        strLon = node0.SelectSingleNode("Longitude").InnerText;
                                    }
                                    if (node0.SelectSingleNode("ID") != null)
                                    {
                                        form1.pos0guid = node0.SelectSingleNode("ID").InnerText;
                                    }
                                    if (node0.SelectSingleNode("Text") != null)
                                    {
                                        form1.pos0text = node0.SelectSingleNode("Text").InnerText;
                                    }
                                    form1.bCanSetPolter = true;
                                    form1.bAbfuhrkarte = false;
                                    try
                                    {
                                        // Both coordinates are required. The strings are parsed by
                                        // DotSpatial's Position with the invariant culture, so the
                                        // number format does not depend on the machine's locale.
                                        if (strLat != "" && strLon != "")
                                        {
                                            Position position = new Position(strLat, strLon, CultureInfo.InvariantCulture);
                                            form1.geoViewerControl1.PolterAdd((double)position.Longitude, (double)position.Latitude);
                                            form1.geoViewerControl1.PerformMoveToCenter((double)position.Longitude, (double)position.Latitude);
                                            // Rewriting m.Msg records the outcome: the position
                                            // message when Position0 was placed, the no-position
                                            // message otherwise. Later checks read this value
                                            // instead of the one received.
                                            m.Msg = (int)Program._msgPosition;
                                        }
                                        else
                                        {
                                            m.Msg = (int)Program._msgNoPosition;
                                        }
                                        if (m.Msg == Program._msgNoPosition)
                                        {
                                            // Without a usable Position0, the map is recentred on
                                            // its current centre rather than moved.
                                            double lon = 0;
                                            double lat = 0;
                                            form1.geoViewerControl1.GetCenter(ref lon, ref lat);
                                            form1.geoViewerControl1.PerformMoveToCenter(lon, lat);
                                        }
                                    }
                                    catch
                                    {
                                        MessageBox.Show("Falsches Positions-Format wurde übergeben!", "DralaVia GeoViewer");
                                        // On a parse error, an existing position.alt.xml is
                                        // removed and position.xml is renamed to it, so the same
                                        // bad file is not read again by the next message.
                                        File.Delete(Program.strPositionPath + Path.DirectorySeparatorChar + "position.alt.xml");
                                        File.Move(Program.strPositionPath + Path.DirectorySeparatorChar + "position.xml", Program.strPositionPath + Path.DirectorySeparatorChar + "position.alt.xml");
                                        return;
                                    }
                                }
                                int positionInsert = 0;
                                // Four passes over node types: Position1 as symbolPos1 points,
                                // PositionText as labels, Position2 as symbolPos2 points in group
                                // 1, and PositionX as points whose group is their numeric ID. With
                                // the basis caption, only the first pass runs and texts are
                                // blanked.
                                for (int i = 0; i <= 3; i++)
                                {
                                    if (form1.strCaption == "basis")
                                    {
                                        if (i != 0)
                                        {
                                            break;
                                        }
                                    }
                                    System.Xml.XmlNodeList nodes = doc.SelectSingleNode("GeoViewer").SelectNodes("Position1");
                                    if (i == 1)
                                    {
                                        nodes = doc.SelectSingleNode("GeoViewer").SelectNodes("PositionText");
                                    }
                                    if (i == 2)
                                    {
                                        nodes = doc.SelectSingleNode("GeoViewer").SelectNodes("Position2");
                                    }
                                    if (i == 3)
                                    {
                                        nodes = doc.SelectSingleNode("GeoViewer").SelectNodes("PositionX");
                                    }
                                    var count = 0;
                                    if (nodes != null)
                                    {
                                        count = nodes.Count;
                                        for (int j = 0; j < count; j++)
                                        {
                                            // ID, Latitude, Longitude and Text must all exist. A
                                            // missing child throws outside the inner try, so it
                                            // reaches the outer catch, which returns without
                                            // renaming the file.
                                            string id = nodes[j].SelectSingleNode("ID").InnerText;
                                            string strLat = nodes[j].SelectSingleNode("Latitude").InnerText;
                                            string strLon = nodes[j].SelectSingleNode("Longitude").InnerText;
                                            string strText = nodes[j].SelectSingleNode("Text").InnerText;
                                            if (form1.strCaption == "basis")
                                            {
                                                strText = "";
                                            }
                                            try
                                            {
                                                if (strLat != "" && strLon != "")
                                                {
                                                    Position position = new Position(strLat, strLon, CultureInfo.InvariantCulture);
                                                    if (i != 1)
                                                    {
                                                        if (i == 0)
                                                        {
                                                            form1.geoViewerControl1.PointAdd(id, (double)position.Longitude, (double)position.Latitude, form1.symbolPos1, strText, form1.font1);
                                                        }
                                                        if (i == 2)
                                                        {
                                                            form1.geoViewerControl1.PointAdd(id, (double)position.Longitude, (double)position.Latitude, form1.symbolPos2, strText, form1.font2, 1);
                                                        }
                                                        if (i == 3)
                                                        {
                                                            // A non-numeric PositionX ID makes Int32.Parse throw
                                                            // inside the inner try, which leads to the same
                                                            // format-error handling as bad coordinates.
                                                            form1.geoViewerControl1.PointAdd(id, (double)position.Longitude, (double)position.Latitude, form1.symbolPos2, strText, form1.font2, Int32.Parse(id));
                                                        }
                                                        // The first Position1 entry is remembered for
                                                        // printing.
                                                        if (i == 0 && j == 0)
                                                        {
                                                            form1.strPrintFirstId = id;
                                                            form1.strPrintFirstText = strText;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        form1.geoViewerControl1.LabelAdd(id, (double)position.Longitude, (double)position.Latitude, strText, form1.font2);
                                                    }
                                                }
                                            }
                                            catch
                                            {
                                                MessageBox.Show("Falsches Positions-Format wurde übergeben!", "DralaVia GeoViewer");
                                                File.Delete(Program.strPositionPath + Path.DirectorySeparatorChar + "position.alt.xml");
                                                File.Move(Program.strPositionPath + Path.DirectorySeparatorChar + "position.xml", Program.strPositionPath + Path.DirectorySeparatorChar + "position.alt.xml");
                                                return;
                                            }
                                        }
                                    }
                                }
                                // A no-position result asks the control to zoom to its current
                                // position instead.
                                if (m.Msg == Program._msgNoPosition)
                                {
                                    if (positionInsert == 0)
                                    {
                                        form1.geoViewerControl1.bZoomActPosition = true;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                    else
                    {
                        // With no position.xml there is nothing to place, so the result counts as
                        // no position and polters may be set.
                        m.Msg = (int)Program._msgNoPosition;
                        form1.bCanSetPolter = true;
                        form1.bAbfuhrkarte = false;
                    }
                }
                else
                {
                    // Reached when a KML file or the database supplied the data; these cases are
                    // also treated as no position.
                    m.Msg = (int)Program._msgNoPosition;
                    form1.bCanSetPolter = true;
                    form1.bAbfuhrkarte = false;
                }
                // Polters are shown only when a Position0 was placed from position.xml and that
                // file still exists.
                if (m.Msg == Program._msgPosition && File.Exists(Program.strPositionPath + Path.DirectorySeparatorChar + "position.xml"))
                {
                    form1.geoViewerControl1.bShowPolter = true;
                }
                else
                {
                    form1.geoViewerControl1.bShowPolter = false;
                }
                // For these parameters painting is switched on again here. All-positions fits the
                // view to every item; the other messages reset to the default scale and repaint.
                if (Program.strParameter == "RLP" || Program.strParameter == "Hessen" || Program.strParameter == "MFNG")
                {
                    form1.geoViewerControl1.bPaint = true;
                    if (m.Msg == Program._msgAllPositions)
                    {
                        form1.geoViewerControl1.PerformAutoScale();
                    }
                    else
                    {
                        form1.geoViewerControl1.lScale = form1.geoViewerControl1.lDefScale;
                        form1.geoViewerControl1.Paint();
                    }
                }
            }
            // Every message, handled or not, still reaches the default processing, with the Msg
            // value as rewritten above. The early returns above skip this call.
            base.WndProc(ref m);
        }

        /// <summary>
        /// Walks the feature tree depth first and collects placemarks in document order. A Document
        /// holding a Folder with two placemarks yields both; features that are neither placemarks
        /// nor containers, and a null feature, add nothing.
        /// </summary>
        static void ExtractPlacemarks(Feature feature, List<Placemark> placemarks)
        {
            Placemark placemark = feature as Placemark;
            if (placemark != null)
            {
                placemarks.Add(placemark);
                return;
            }
            Container container = feature as Container;
            if (container != null)
            {
                foreach (var child in container.Features)
                {
                    ExtractPlacemarks(child, placemarks);
                }
                return;
            }
        }

        /// <summary>
        /// Returns the first Style in the sequence that either has no Id or matches StyleUrl. A
        /// null StyleUrl matches any Style, and a Style without an Id is returned whatever the URL
        /// is.
        /// </summary>
        static Style FindStyle(Uri StyleUrl, IEnumerable<StyleSelector> styles)
        {
            foreach (var s in styles)
            {
                if (s.Id == null)
                {
                    if (s is Style)
                        return (Style)s;
                    continue;
                }
                // A reference matches in either form, with or without the leading hash: for Id
                // red, both #red and red match.
                var reference1 = new Uri("#" + s.Id, UriKind.Relative);
                var reference2 = new Uri(s.Id, UriKind.Relative);
                if (StyleUrl == reference1 || StyleUrl == reference2 || StyleUrl == null)
                {
                    // A matching selector that is not a Style, such as a style map, is passed over
                    // and the search goes on; null means nothing matched.
                    if (s is Style)
                        return (Style)s;
                }
            }
            return null;
        }
    }
}
