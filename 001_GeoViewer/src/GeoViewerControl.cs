using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DotSpatial.Data;
using DotSpatial.Data.Rasters.GdalExtension;
using DotSpatial.Positioning;
using Wms.Client;

namespace GeoViewer
{
    /// <summary>
    /// 
    /// </summary>
    public class GeoViewerControl : UserControl
    {
        /// <summary>
        /// 
        /// </summary>
        public struct position
        {
            #region Variables Declaration
            /// <summary>
            /// In posPolter1 and posText, X and Y are pixel positions in map 0's source raster,
            /// counted right and down from its top-left corner. posCenter, posCorner and posPolter
            /// hold one such position per map.
            /// </summary>
            public double X;
            public double Y;
            public string text;
            /// <summary>
            /// text_X and text_Y are the label's screen-pixel offset from the symbol's top-left
            /// corner; for posText entries they are measured from the anchor point itself. The
            /// layout passes in GetBackgroundImage and label dragging in panel1_MouseUp change
            /// them.
            /// </summary>
            public int text_X;
            public int text_Y;
            public int count;
            public int index;
            /// <summary>
            /// rect is the label's screen rectangle from the most recent paint, and the mouse
            /// handlers hit-test against it. Entries without text get (-1, -1, 0, 0), a rectangle
            /// that still contains the point (-1, -1) under the inclusive tests used there.
            /// </summary>
            public Rectangle rect;
            public Symbol symbol;
            public Font font;
            public string ID;
            /// <summary>
            /// XKoord and YKoord keep the longitude and latitude exactly as passed to the add
            /// methods, and the click events report these values. GetElements instead converts X
            /// and Y back from pixels.
            /// </summary>
            public double XKoord;
            public double YKoord;
            /// <summary>
            /// category 0 marks a plain point, which is what iPrintPolter filtering and
            /// PerformAutoScale (without bAll) look at. A value of 1000 or more turns the entry
            /// into a polyline vertex, joined to the previous entry when that entry has the same
            /// category.
            /// </summary>
            public int category;
            /// <summary>
            /// linecolor and linewidth are used only for the polyline segments of entries with a
            /// category of 1000 or more; PointAddBase resets them to black and 1.
            /// </summary>
            public Color linecolor;
            public float linewidth;
            #endregion
        };

        #region Definition der Ereignisse
        /// <summary>
        /// 
        /// </summary>
        public delegate void MyMouseUp(object sender, GeoViewerEventArgs e);

        /// <summary>
        /// 
        /// </summary>
        public delegate void MyMouseDown(object sender, GeoViewerEventArgs e);

        /// <summary>
        /// 
        /// </summary>
        public delegate void MyMouseMove(object sender, GeoViewerEventArgs e);

        /// <summary>
        /// 
        /// </summary>
        public delegate void MyMouseOver(object sender, GeoViewerEventArgs e);

        /// <summary>
        /// SetZoomMap raises this after every scale change and passes the scale rounded to the
        /// nearest integer; the coordinates are 0.
        /// </summary>
        public delegate void OnScaleChanged(object sender, GeoViewerEventArgs e);

        /// <summary>
        /// The marker events fire when a click falls within half the symbol size of a point's
        /// center. The label events fire when a click falls inside a point's or a text label's
        /// rectangle; the symbol test is made first.
        /// </summary>
        public delegate void OnMarkerClick(object sender, GeoViewerEventArgs e);
        public delegate void OnLabelClick(object sender, GeoViewerEventArgs e);
        public delegate void OnMarkerRightClick(object sender, GeoViewerEventArgs e);
        public delegate void OnLabelRightClick(object sender, GeoViewerEventArgs e);
        /// <summary>
        /// BitmapCreated is raised with null event arguments once a new background image is in
        /// place, from both Paint overloads and from the end of a panel drag.
        /// </summary>
        public delegate void OnBitmapCreated(object sender, GeoViewerEventArgs e);

        /// <summary>
        /// 
        /// </summary>
        public event MyMouseOver GeoViewerMouseOver;

        /// <summary>
        /// 
        /// </summary>
        public event MyMouseDown GeoViewerMouseDown;

        /// <summary>
        /// 
        /// </summary>
        public event MyMouseUp GeoViewerMouseUp;

        /// <summary>
        /// 
        /// </summary>
        public event MyMouseMove GeoViewerMouseMove;

        public event OnScaleChanged GeoViewerScaleChanged;

        public event OnMarkerClick GeoViewerMarkerClick;
        public event OnLabelClick GeoViewerLabelClick;
        public event OnMarkerRightClick GeoViewerMarkerRightClick;
        public event OnLabelRightClick GeoViewerLabelRightClick;
        /// <summary>
        /// Handlers must accept a null GeoViewerEventArgs, because every raise site shown passes
        /// null.
        /// </summary>
        public event OnBitmapCreated BitmapCreated;
        #endregion

        #region Defintion Keyboard Event
        /// <summary>
        /// Win32 keybd_event synthesises a keyboard event as if it had been typed; SendKey is the
        /// only caller shown.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);
        #endregion

        /// <summary>
        /// Wires the mouse handlers, hides the picture box and parks btDummy far outside the
        /// visible area with the focus, so no visible child holds the keyboard focus.
        /// </summary>
        public GeoViewerControl()
        {
            InitializeComponent();
            // The message filter catches wheel messages over this control even when another
            // control has the focus, and routes them to MyOnMouseWheel.
            MouseWheelHandler.Add(this, MyOnMouseWheel);
            // panel1 receives all map clicks; panel3 overlays it as the print frame and forwards
            // its events with translated coordinates.
            panel1.MouseClick += new MouseEventHandler(panel1_MouseClick);
            panel1.MouseMove += new MouseEventHandler(panel1_MouseMove);
            panel1.MouseDown += new MouseEventHandler(panel1_MouseDown);
            panel1.MouseUp += new MouseEventHandler(panel1_MouseUp);
            panel3.MouseClick += new MouseEventHandler(panel3_MouseClick);
            this.Scroll += new ScrollEventHandler(GeoViewerControl_Scroll);
            pictureBox1.Bounds = new Rectangle(0, 0, 0, 0);
            // bZoomActPosition true keeps the current view center when zooming. PolterAdd sets it
            // false, so that later zooms recenter on the added point.
            bZoomActPosition = true;
            btDummy.Left = -1000;
            btDummy.Focus();
            this.BackColor = Color.White;
            // instance is the static handle through which the Erstinitialisierung worker reads
            // every field; if several controls exist, it refers to the one constructed last.
            instance = this;
        }

        /// <summary>
        /// Sets the size of the whole drawing surface, meaning panel1 and the background bitmap.
        /// CalcSize later raises each value to at least the control's size and never lowers it, and
        /// the -1 defaults become the control's size on the first CalcSize.
        /// </summary>
        public void SetMaxSize(int width, int height)
        {
            iWholeWidth = width;
            iWholeHeight = height;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="mapcache"></param>
        /// <param name="maps"></param>
        public string AddMap(MapCache mapcache, Map[] maps)
        {
            // Paint() returns at once while bPaint is false. AddMap leaves it false, and in this
            // class only the public field itself or CalcSize restoring an earlier value can set it
            // again.
            bPaint = false;
            // ClearMap only detaches panel1's background image and does not dispose it.
            ClearMap();
            String strMatrix = "";

            // The directory may still contain "%M%", which is replaced further down by the matrix
            // label strMatrix.
            strMapCache = mapcache.Directory;
            // lMapCacheSplit is the number of consecutive tile numbers that share one subfolder of
            // a map's cache.
            lMapCacheSplit = mapcache.MapCacheSplit;

            // MapCache
            if (mapcache.MatrixX != 0)
            {
                // A tile count across; iIniBlockWidth 0 tells the matrix loop to derive the tile
                // width from the map width.
                iIniMatrixX = mapcache.MatrixX;
                iIniBlockWidth = 0;
            }
            if (mapcache.MatrixPixelX != 0)
            {
                // A tile width in pixels is tested after the count, so when both are set the width
                // wins. iIniMatrixX 0 then makes the matrix loop compute a rounded-up tile count
                // for each map.
                iIniMatrixX = 0;
                iIniBlockWidth = mapcache.MatrixPixelX;
            }
            if (mapcache.MatrixY != 0)
            {
                // The same rule holds vertically: a count sets iIniBlockHeight to 0, and a later
                // pixel height overrides the count.
                iIniMatrixY = mapcache.MatrixY;
                iIniBlockHeight = 0;
            }
            if (mapcache.MatrixPixelY != 0)
            {
                iIniMatrixY = 0;
                iIniBlockHeight = mapcache.MatrixPixelY;
            }

            // iTouch is the pixel distance below which a press and release count as a click rather
            // than a drag.
            iTouch = mapcache.Touch;
            // iErstinitialisierung 1 rebuilds the tile cache on a worker thread, 2 reuses the
            // georeference stored in each map's .xml and draws only tiles already on disk, and 0
            // fetches missing tiles while painting.
            iErstinitialisierung = mapcache.Erstinitialisierung;

            // strMatrix labels the cache folder through "%M%". A pixel block size of 512 by 512
            // gives "0512x0512"; a matrix of 10 by 8 tiles gives "010x008".
            if (iIniMatrixX == 0)
                strMatrix = string.Format("{0,4:0000}x{1,4:0000}", iIniBlockWidth, iIniBlockHeight);
            else
                strMatrix = string.Format("{0,3:000}x{1,3:000}", iIniMatrixX, iIniMatrixY);

            // If the host has not set any zoom steps, four default scale denominators are used and
            // the view starts at 1:25000, which also becomes the default scale for
            // PerformAutoScale and Printscreen.
            if (lStufen == null)
            {
                lStufen = new double[] { 10000,25000,50000, 100000};
				lScale = lStufen[1];
                lDefScale = lScale;
            }

            // Every per-map array below is sized from the definitions passed in; the directory
            // listing further down can later replace the name and path lists with a different
            // count.
            int lnumMaps = maps.Length;

            // MapStrings
            strMapName = new string[lnumMaps];
            strMapPath = new string[lnumMaps];
            bWmsProtokol = new bool[lnumMaps];
            strMapLayer = new string[lnumMaps];
            strCapabilities = new string[lnumMaps];
            wmsParam = new Dictionary<string, string>[lnumMaps];
            wmsServer = new Server[lnumMaps];
            wmsCaps = new Capabilities[lnumMaps];
            wmsUser = new string[lnumMaps];
            wmsPassw = new string[lnumMaps];
            raster = new GdalImage[lnumMaps];
            wmsUseMapCache = new bool[lnumMaps];
            // strZoomMaps holds one map name per zoom step and is used by SetZoomMap only when
            // bZoomMaps is on.
            strZoomMaps = new string[lStufen.Length];
            colMapTransparentColor = new Color[lnumMaps];

            // A step covered by several maps gets the name of the last of those maps, with
            // "%Forstamt%" replaced, as the map names are outside mode 1 and the .tif names in it.
            for (int iSeg = 0; iSeg < maps.Length; iSeg++)
            {
                // Zoomstufen
                for (int iZoom = 0; iZoom < lStufen.Length; iZoom++)
                    if (lStufen[iZoom] >= maps[iSeg].ZoomVon && lStufen[iZoom] <= maps[iSeg].ZoomBis)
                        strZoomMaps[iZoom] = maps[iSeg].Name.Replace("%Forstamt%", strForstamt);

                // TransparentColor
                colMapTransparentColor[iSeg] = maps[iSeg].TransparentColor;

                // In mode 1 names and paths keep "%Forstamt%" unreplaced, so that a path ending in
                // "%Forstamt%.tif" can be expanded into the directory listing below.
                if (iErstinitialisierung == 1)
                {
                    strMapName[iSeg] = maps[iSeg].Name;
                    strMapPath[iSeg] = maps[iSeg].Path;
                }
                else
                {
                    strMapName[iSeg] = maps[iSeg].Name.Replace("%Forstamt%", strForstamt);
                    strMapPath[iSeg] = maps[iSeg].Path.Replace("%Forstamt%", strForstamt);
                }

                if (strMapPath[iSeg].Contains("http://") || strMapPath[iSeg].Contains("https://"))
                    bWmsProtokol[iSeg] = true;
                else
                    bWmsProtokol[iSeg] = false;

				// A single WMS source switches the whole run to mode 0, because the background
				// tile build reads GDAL rasters only.
				if (bWmsProtokol[iSeg])
					iErstinitialisierung = 0;

                // A null user name means requests go out without credentials; the password is used
                // only together with it.
                wmsUser[iSeg] = maps[iSeg].Username;
                wmsPassw[iSeg] = maps[iSeg].Password;
                wmsUseMapCache[iSeg] = maps[iSeg].UseMapCache;
                strMapLayer[iSeg] = maps[iSeg].Layer;

                // After the first map's pass, every step that no range covered holds the first
                // map's name; later maps overwrite a step only if the step lies in their own
                // ZoomVon..ZoomBis range.
                for (int iZoom = 0; iZoom < strZoomMaps.Length; iZoom++)
                    if (strZoomMaps[iZoom] == null)
                        strZoomMaps[iZoom] = strMapName[iSeg];
            }

            // Runs before sizes are known; it needs only strMapPath, lStufen, lScale and
            // strZoomMaps.
            SetZoomMap();

            // A first path containing "%Forstamt%.tif" replaces the name and path lists with every
            // .tif file in that directory, each named after its file name without the extension.
            if (strMapPath[0].IndexOf("%Forstamt%.tif") != -1)
            {
                DirectoryInfo dir = new DirectoryInfo(strMapPath[0].Substring(0, strMapPath[0].IndexOf("%Forstamt%.tif")));
                FileInfo[] fileinfo = dir.GetFiles("*.tif");
                strMapName = new string[fileinfo.Length];
                strMapPath = new string[fileinfo.Length];
                for (int ipath = 0; ipath < fileinfo.Length; ipath++)
                {
                    // The extension is removed in three letter casings only; a name such as
                    // "a.tIf" keeps it.
                    strMapName[ipath] = fileinfo[ipath].Name.Replace(".tif", "").Replace(".TIF", "").Replace(".Tif", "");
                    strMapPath[ipath] = fileinfo[ipath].FullName;
                }
            }

            // Happens when the directory listing found no .tif file.
            if (strMapPath.Length == 0)
            {
                return "Keine Karte vorhanden, GeoViewer kann nicht gestartet werden!";
            }

            // Bilddimensionen
            dUtmX = new double[strMapPath.Length];
            // From here on every per-map array has the length of the final path list.
            dUtmY = new double[strMapPath.Length];
            dPixelWidth = new double[strMapPath.Length];
            dPixelHeight = new double[strMapPath.Length];
            zoneletter = new ZoneLetter[strMapPath.Length];
            zonenumber = new int[strMapPath.Length];
            iBlockWidth = new int[strMapPath.Length];
            iBlockHeight = new int[strMapPath.Length];
            iMatrixX = new double[strMapPath.Length];
            iMatrixY = new double[strMapPath.Length];
            iMapWidthPx = new double[strMapPath.Length];
            iMapHeightPx = new double[strMapPath.Length];
            iMapWidthCm = new double[strMapPath.Length];
            iMapHeightCm = new double[strMapPath.Length];
            posCenter = new position[strMapPath.Length];
            posCorner = new position[strMapPath.Length];
            posPolter = new position[strMapPath.Length];
            posPolterOld = new position[strMapPath.Length];
            dPixelsX = new double[strMapPath.Length];
            dPixelsY = new double[strMapPath.Length];

            // Bilddimensionen ermitteln
            for (int iSeg = 0; iSeg < strMapPath.Length; iSeg++)
            {
                // A leading backslash is dropped, so the path is resolved relative to the current
                // directory.
                if (strMapPath[iSeg][0] == '\\') strMapPath[iSeg] = strMapPath[iSeg].Remove(0, 1);
                // Raster width and height in pixels before rounding to whole tiles; they stay 0
                // for a tile package.
                int lXSegment = 0;
                int lYSegment = 0;

                try
                {
                    // strMapCachePath is the cache directory with "%M%" replaced and without a
                    // leading backslash. The per-map geotransform .xml and capabilities .cap files
                    // go there, and the tiles below it.
                    // In mode 1 the .xml is deleted first so that it is rebuilt from the raster;
                    // File.Delete does not throw when the file is missing.
                    strMapCache = strMapCache.Replace("%M%", strMatrix);
                    string strMapCachePath = strMapCache;
                    if (strMapCachePath != "")
                    {
                        if (strMapCachePath[0] == '\\') strMapCachePath = strMapCachePath.Remove(0, 1);
                    }

                    // Datenverzeichnis ggf. anlegen

                    try
                    {
                        if (strMapCache != "")
                        {
                            if (!Directory.Exists(strMapCache)) Directory.CreateDirectory(strMapCache);
                            // A cache given as a single backslash becomes empty, so tile paths
                            // then start with one separator.
                            if (strMapCache == "\\") strMapCache = "";
                        }
                        // Bildverzeichnis ggf. anlegen
                        for (int i = 0; i < strMapPath.Length; i++)
                        {
                            // The replacement is repeated on every pass of the outer loop, but
                            // after the first pass there is nothing left to replace; each map gets
                            // its own folder under the cache.
                            strMapName[i] = strMapName[i].Replace("%M%", strMatrix);
                            if (!Directory.Exists(strMapCache + Path.DirectorySeparatorChar + strMapName[i])) Directory.CreateDirectory(strMapCache + Path.DirectorySeparatorChar + strMapName[i]);
                        }
                    }
                    catch
                    {
                        // AddMap reports every failure by returning a message text and returns
                        // null on success, so callers must test the return value.
                        return "MapCache-Verzeichnis kann nicht erstellt und somit GeoViewer nicht gestartet werden!";
                    }

                    // Erstinitialisierung Kacheln
                    if (iErstinitialisierung == 1)
                        File.Delete(strMapCachePath + Path.DirectorySeparatorChar + strMapName[iSeg] + ".xml");

                    // Kartenparameter aus XML-Datei aktualisieren
                    if (iErstinitialisierung == 2 && File.Exists(strMapCachePath + Path.DirectorySeparatorChar + strMapName[iSeg] + ".xml"))
                    {
                        // Mode 2 with an existing .xml reads the georeference only and never opens
                        // the raster, so raster[iSeg] stays null; mode 2 painting reads tiles from
                        // disk only and never uses it.
                        try
                        {
                            using (StreamReader sr = new StreamReader(strMapCachePath + Path.DirectorySeparatorChar + strMapName[iSeg] + ".xml", Encoding.UTF8))
                            {
                                XmlDocument doc = new XmlDocument();
                                doc.Load(sr);
                                XmlNode node = doc.SelectSingleNode("Geotransform");

                                // Doubles are parsed with the invariant culture to match how they
                                // were written; the integers contain no separators.
                                lXSegment = Int32.Parse(node.SelectSingleNode("Raster_X").InnerText);
                                lYSegment = Int32.Parse(node.SelectSingleNode("Raster_Y").InnerText);
                                dUtmX[iSeg] = Double.Parse(node.SelectSingleNode("UTM_X").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                dUtmY[iSeg] = Double.Parse(node.SelectSingleNode("UTM_Y").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                dPixelWidth[iSeg] = Double.Parse(node.SelectSingleNode("Pixel_width").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                dPixelHeight[iSeg] = Double.Parse(node.SelectSingleNode("Pixel_height").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                zonenumber[iSeg] = Int32.Parse(node.SelectSingleNode("Zone").InnerText);

                                sr.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A missing element makes SelectSingleNode return null, and the
                            // resulting exception text is returned as the error.
                            return ex.Message;
                        }
                    }
                    else
                    {
                        // Mode 2 without a cached .xml still works if the raster file exists,
                        // since the branch below then rebuilds the .xml.
                        if (iErstinitialisierung == 2 && !File.Exists(strMapCachePath + Path.DirectorySeparatorChar + strMapName[iSeg] + ".xml") && !File.Exists(strMapPath[iSeg]) && !bWmsProtokol[iSeg])
                        {
                            return "Kartenparameter fehlen, GeoViewer kann nicht gestartet werden!";
                        }
                        else if (!File.Exists(strMapPath[iSeg]) && !bWmsProtokol[iSeg])
                        {
                            return "Datei " + strMapPath[iSeg] + " nicht vorhanden, GeoViewer kann nicht gestartet werden!";
                        }
                        else if (!bWmsProtokol[iSeg])
                        {
                            // For a tile package the origin comes from the tile cache and the
                            // resolution from level iSeg of the tiled layer, so the map index
                            // doubles as the level index. The zone is fixed at 32, and
                            // GetBackgroundImage recomputes the sizes on every paint.
                            if (strMapPath[iSeg].ToLower().EndsWith(".tpk"))
                            {
                                dUtmX[iSeg] = cache.TileInfo.Origin.X;
                                dUtmY[iSeg] = cache.TileInfo.Origin.Y;
                                zonenumber[iSeg] = 32;
                                dPixelHeight[iSeg] = tiledlayer.TileInfo.LevelsOfDetail[iSeg].Resolution;
                                dPixelWidth[iSeg] = tiledlayer.TileInfo.LevelsOfDetail[iSeg].Resolution;
                            }
                            else
                            {
                                // The raster stays open in raster[] for on-demand block reads and
                                // for the worker thread.
                                raster[iSeg] = new GdalImage(strMapPath[iSeg]);
                                raster[iSeg].Open();
                                int width = raster[iSeg].Width;
                                int height = raster[iSeg].Height;

                                // The Geotransform document stores raster size, top-left world
                                // coordinates and cell sizes, all written with the invariant
                                // culture.
                                XmlDocument doc = new XmlDocument();
                                XmlElement p = doc.CreateElement("Geotransform");
                                doc.AppendChild(p);
                                XmlNode node = doc.SelectSingleNode("Geotransform");

                                XmlElement p2 = doc.CreateElement("Raster_X");
                                p2.InnerText = width.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                node.AppendChild(p2);
                                XmlElement p3 = doc.CreateElement("Raster_Y");
                                p3.InnerText = height.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                node.AppendChild(p3);
                                XmlElement p4 = doc.CreateElement("UTM_X");
                                p4.InnerText = raster[iSeg].WorldFile.TopLeftX.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                node.AppendChild(p4);
                                XmlElement p5 = doc.CreateElement("UTM_Y");
                                p5.InnerText = raster[iSeg].WorldFile.TopLeftY.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                node.AppendChild(p5);
                                XmlElement p6 = doc.CreateElement("Pixel_width");
                                p6.InnerText = raster[iSeg].WorldFile.CellWidth.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                node.AppendChild(p6);
                                XmlElement p7 = doc.CreateElement("Pixel_height");
                                p7.InnerText = raster[iSeg].WorldFile.CellHeight.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                node.AppendChild(p7);
                                XmlElement p8 = doc.CreateElement("Zone");
                                // Zone codes: 0 plain degrees, 1 Web Mercator (.ecw files and
                                // Mercator_1SP), 2 to 5 DHDN Gauss zones, 30 to 35 UTM north. The
                                // tests run in order and a later match overwrites an earlier one,
                                // so a projection string containing "WGS_1984" ends at 0 unless a
                                // DHDN zone name also matches; a string that matches nothing stays
                                // 0.
                                zonenumber[iSeg] = 0;
                                if (strMapPath[iSeg].ToLower().Contains(".ecw"))
                                    zonenumber[iSeg] = 1;
                                if (raster[iSeg].ProjectionString.Contains("Mercator_1SP"))
                                    zonenumber[iSeg] = 1;
                                if (raster[iSeg].ProjectionString.Contains("30N\""))
                                    zonenumber[iSeg] = 30;
                                if (raster[iSeg].ProjectionString.Contains("[\"EPSG\",\"25830\"]"))
                                    zonenumber[iSeg] = 30;
                                if (raster[iSeg].ProjectionString.Contains("31N\""))
                                    zonenumber[iSeg] = 31;
                                if (raster[iSeg].ProjectionString.Contains("[\"EPSG\",\"25831\"]"))
                                    zonenumber[iSeg] = 31;
                                if (raster[iSeg].ProjectionString.Contains("32N\""))
                                    zonenumber[iSeg] = 32;
                                if (raster[iSeg].ProjectionString.Contains("[\"EPSG\",\"25832\"]"))
                                    zonenumber[iSeg] = 32;
                                if (raster[iSeg].ProjectionString.Contains("33N\""))
                                    zonenumber[iSeg] = 33;
                                if (raster[iSeg].ProjectionString.Contains("[\"EPSG\",\"25833\"]"))
                                    zonenumber[iSeg] = 33;
                                if (raster[iSeg].ProjectionString.Contains("34N\""))
                                    zonenumber[iSeg] = 34;
                                if (raster[iSeg].ProjectionString.Contains("[\"EPSG\",\"25834\"]"))
                                    zonenumber[iSeg] = 34;
                                if (raster[iSeg].ProjectionString.Contains("35N\""))
                                    zonenumber[iSeg] = 35;
                                if (raster[iSeg].ProjectionString.Contains("[\"EPSG\",\"25835\"]"))
                                    zonenumber[iSeg] = 35;
                                if (raster[iSeg].ProjectionString.Contains("WGS_1984"))
                                    zonenumber[iSeg] = 0;

                                if (raster[iSeg].ProjectionString.Contains("DHDN_3_Degree_Gauss_Zone_2"))
                                    zonenumber[iSeg] = 2;
                                if (raster[iSeg].ProjectionString.Contains("DHDN_3_Degree_Gauss_Zone_3"))
                                    zonenumber[iSeg] = 3;
                                if (raster[iSeg].ProjectionString.Contains("DHDN_3_Degree_Gauss_Zone_4"))
                                    zonenumber[iSeg] = 4;
                                if (raster[iSeg].ProjectionString.Contains("DHDN_3_Degree_Gauss_Zone_5"))
                                    zonenumber[iSeg] = 5;

                                p8.InnerText = zonenumber[iSeg].ToString(System.Globalization.CultureInfo.InvariantCulture);
                                node.AppendChild(p8);
                                // The file is saved and read straight back, so the values in
                                // memory are exactly those that a later mode 2 run will load.
                                doc.Save(strMapCachePath + Path.DirectorySeparatorChar + strMapName[iSeg] + ".xml");

                                try
                                {
                                    using (StreamReader sr = new StreamReader(strMapCachePath + Path.DirectorySeparatorChar + strMapName[iSeg] + ".xml", Encoding.UTF8))
                                    {
                                        doc = new XmlDocument();
                                        doc.Load(sr);
                                        node = doc.SelectSingleNode("Geotransform");

                                        lXSegment = Int32.Parse(node.SelectSingleNode("Raster_X").InnerText);
                                        lYSegment = Int32.Parse(node.SelectSingleNode("Raster_Y").InnerText);
                                        dUtmX[iSeg] = Double.Parse(node.SelectSingleNode("UTM_X").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                        dUtmY[iSeg] = Double.Parse(node.SelectSingleNode("UTM_Y").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                        dPixelWidth[iSeg] = Double.Parse(node.SelectSingleNode("Pixel_width").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                        dPixelHeight[iSeg] = Double.Parse(node.SelectSingleNode("Pixel_height").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                        zonenumber[iSeg] = Int32.Parse(node.SelectSingleNode("Zone").InnerText);

                                        sr.Close();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    return ex.Message;
                                }
                            }
                        }
                        else
                        {
                            // The capabilities builder is created from the full path, including
                            // any query string, before the query is split off.
                            UriBuilder uriMapSource = new UriBuilder(strMapPath[iSeg]);
                            CapabilitiesRequestBuilder bldrCapabilities = new CapabilitiesRequestBuilder(uriMapSource.Uri);
                            try
                            {
                                // Query pairs are moved into wmsParam and the path keeps only the
                                // part before '?'. For "a=b&c=d" the entries are a→b and c→d,
                                // unless a name followed by '=' already appears, in any letter
                                // case, in the capabilities URI.
                                int i = strMapPath[iSeg].IndexOf('?');
                                if (i != -1)
                                {
                                    wmsParam[iSeg] = new Dictionary<string, string>();
                                    string strParam = strMapPath[iSeg].Substring(i + 1, strMapPath[iSeg].Length - i - 1);
                                    strMapPath[iSeg] = strMapPath[iSeg].Substring(0, i);
                                    while (strParam != "")
                                    {
                                        i = strParam.IndexOf('&');
                                        string strParamEntry;
                                        if (i == -1)
                                        {
                                            strParamEntry = strParam;
                                            strParam = "";
                                        }
                                        else
                                        {
                                            strParamEntry = strParam.Substring(0, i);
                                            strParam = strParam.Substring(i + 1, strParam.Length - i - 1);
                                        }

                                        // A pair without '=' makes Substring(0, -1) throw; the
                                        // empty catch ends the parsing and keeps the entries
                                        // collected so far.
                                        i = strParamEntry.IndexOf('=');
                                        if (!bldrCapabilities.Uri.OriginalString.ToUpper().Contains(strParamEntry.Substring(0, i).ToUpper() + "="))
                                            wmsParam[iSeg].Add(strParamEntry.Substring(0, i), strParamEntry.Substring(i + 1, strParamEntry.Length - i - 1));
                                    }
                                }
                            }
                            catch
                            { }

                            if (wmsParam[iSeg] != null)
                            {
                                // Extra parameters are added to the capabilities request; GetMap
                                // requests later reuse them, except VERSION.
                                foreach (KeyValuePair<string, string> entry in wmsParam[iSeg])
                                    bldrCapabilities.SetParam(entry.Key, entry.Value);
                            }

                            // Expect100Continue is a process-wide ServicePointManager setting, so
                            // this assignment affects every later web request in the process.
                            System.Net.ServicePointManager.Expect100Continue = true;

                            WebRequest reqCapabilities = HttpWebRequest.Create(bldrCapabilities.Uri);
                            if (wmsUser[iSeg] != null)
                                reqCapabilities.Credentials = new NetworkCredential(wmsUser[iSeg], wmsPassw[iSeg]);
                            WebResponse resWms = reqCapabilities.GetResponse();

                            // The capabilities are cached as a .cap file in the cache directory.
                            // It is deleted first because File.OpenWrite, used by
                            // copyStreamToFile, does not truncate an existing file.
                            strCapabilities[iSeg] = strMapCachePath + Path.DirectorySeparatorChar + strMapName[iSeg] + ".cap";
                            File.Delete(strCapabilities[iSeg]);
                            copyStreamToFile(resWms.GetResponseStream(), strCapabilities[iSeg]);
                            XmlDocument doc = new XmlDocument();
                            doc.Load(strCapabilities[iSeg]);
                            // A default namespace is removed by erasing its URI text from the
                            // document and reparsing; the result is saved back before Server reads
                            // the file.
                            if (doc.DocumentElement.NamespaceURI != "")
                                doc.LoadXml(doc.OuterXml.Replace(doc.DocumentElement.NamespaceURI, ""));
                            doc.Save(strCapabilities[iSeg]);

                            wmsServer[iSeg] = new Server(strCapabilities[iSeg]);
                            wmsCaps[iSeg] = wmsServer[iSeg].Capabilities;

                            // Bildparameter
                            bool bLayerOk = false;
                            // Only the children of the first top-level layer are searched, with
                            // names compared case-insensitively; if several match, the last one's
                            // values remain.
                            for (int i = 0; i < wmsCaps[iSeg].Layers[0].Layers.Length; i++)
                            {
                                if (wmsCaps[iSeg].Layers[0].Layers[i].Name.ToUpper() == strMapLayer[iSeg].ToUpper())
                                {
                                    bLayerOk = true;
                                    // WMS maps are georeferenced in degrees (zone 0), with the
                                    // origin at the box's west and north edges.
                                    dUtmX[iSeg] = wmsCaps[iSeg].Layers[0].Layers[i].LatLonBoundingBox.MinX;
                                    dUtmY[iSeg] = wmsCaps[iSeg].Layers[0].Layers[i].LatLonBoundingBox.MaxY;
                                    zonenumber[iSeg] = 0;

                                    double dMaxX = wmsCaps[iSeg].Layers[0].Layers[i].LatLonBoundingBox.MaxX;
                                    double dMinY = wmsCaps[iSeg].Layers[0].Layers[i].LatLonBoundingBox.MinY;
                                    Latitude latitude = new Latitude(dUtmY[iSeg]);
                                    Longitude longitude = new Longitude(dUtmX[iSeg]);
                                    Position oriWgs = new Position(latitude, longitude);
                                    latitude = new Latitude(dMinY);
                                    Position rechtsUnten = new Position(latitude, longitude);
                                    longitude = new Longitude(dMaxX);
                                    Position obenRechts = new Position(new Latitude(dUtmY[iSeg]), longitude);
                                    // Ground height and width in centimetres are measured along
                                    // the west edge and the north edge.
                                    iMapHeightCm[iSeg] = rechtsUnten.DistanceTo(oriWgs).ToCentimeters().Value;
                                    iMapWidthCm[iSeg] = obenRechts.DistanceTo(oriWgs).ToCentimeters().Value;

                                    if (Math.Round(dUtmX[iSeg]) == -180.0 || Math.Round(dUtmY[iSeg]) == 90.0)
                                    { // in diesem Falle Grosse rechnen zw. -180 und 0
                                        latitude = new Latitude(0.0);
                                        longitude = new Longitude(-180.0);
                                        oriWgs = new Position(latitude, longitude);
                                        latitude = new Latitude(0.0);
                                        longitude = new Longitude(0.0);
                                        obenRechts = new Position(latitude, longitude);
                                        iMapWidthCm[iSeg] = obenRechts.DistanceTo(oriWgs).ToCentimeters().Value * 2.0;
                                    }

                                    // The pixel width is fixed at 2.5e-05 degrees and the pixel
                                    // height follows from the ground aspect ratio. For a box from
                                    // 10.0 to 10.5 east and 50.0 to 50.3 north: width 0.5 /
                                    // 2.5e-05 = 20000 px, ground ratio about 33.4 km / 35.8 km =
                                    // 0.933, height about 18660 px, pixel height -0.3 / 18660 ≈
                                    // -1.6e-05, made positive below.
                                    dPixelWidth[iSeg] = 2.5e-05;
                                    lXSegment = (int)((dMaxX - dUtmX[iSeg]) / dPixelWidth[iSeg]);
                                    lYSegment = (int)((iMapHeightCm[iSeg] / iMapWidthCm[iSeg] * (dMaxX - dUtmX[iSeg])) / dPixelWidth[iSeg]);

                                    dPixelHeight[iSeg] = (dMinY - dUtmY[iSeg]) / lYSegment;
                                }
                            }
                            // The outer catch turns this into the returned error message.
                            if (!bLayerOk)
                                throw new Exception("WMS-Layer '" + strMapLayer[iSeg] + "' existiert nicht!");
                        }

                        // Written for every source that reaches this point, so WMS maps also get
                        // an .xml; for a raster file it repeats the content just saved.
                        XmlDocument doc2 = new XmlDocument();
                        XmlElement p9 = doc2.CreateElement("Geotransform");
                        doc2.AppendChild(p9);
                        XmlNode node2 = doc2.SelectSingleNode("Geotransform");

                        XmlElement p10 = doc2.CreateElement("Raster_X");
                        p10.InnerText = lXSegment.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        node2.AppendChild(p10);
                        XmlElement p11 = doc2.CreateElement("Raster_Y");
                        p11.InnerText = lYSegment.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        node2.AppendChild(p11);
                        XmlElement p12 = doc2.CreateElement("UTM_X");
                        p12.InnerText = dUtmX[iSeg].ToString(System.Globalization.CultureInfo.InvariantCulture);
                        node2.AppendChild(p12);
                        XmlElement p13 = doc2.CreateElement("UTM_Y");
                        p13.InnerText = dUtmY[iSeg].ToString(System.Globalization.CultureInfo.InvariantCulture);
                        node2.AppendChild(p13);
                        XmlElement p14 = doc2.CreateElement("Pixel_width");
                        p14.InnerText = dPixelWidth[iSeg].ToString(System.Globalization.CultureInfo.InvariantCulture);
                        node2.AppendChild(p14);
                        XmlElement p15 = doc2.CreateElement("Pixel_height");
                        p15.InnerText = dPixelHeight[iSeg].ToString(System.Globalization.CultureInfo.InvariantCulture);
                        node2.AppendChild(p15);
                        XmlElement p16 = doc2.CreateElement("Zone");
                        p16.InnerText = zonenumber[iSeg].ToString(System.Globalization.CultureInfo.InvariantCulture);
                        node2.AppendChild(p16);
                        doc2.Save(strMapCachePath + Path.DirectorySeparatorChar + strMapName[iSeg] + ".xml");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure for any map ends AddMap; maps already processed keep their
                    // values and the control stays unusable.
                    return ex.Message + " GeoViewer kann nicht gestartet werden!";
                }

                // Provisional sizes; the matrix loop below rounds them up to whole tiles.
                iMapWidthPx[iSeg] = lXSegment;
                iMapHeightPx[iSeg] = lYSegment;

                // The zone letter is N for every map.
                zoneletter[iSeg] = ZoneLetter.N;

                // The pixel height is made positive because every later formula subtracts Y times
                // dPixelHeight from the top edge.
                dPixelHeight[iSeg] = Math.Abs(dPixelHeight[iSeg]);
            }

            for (int iSeg = 0; iSeg < strMapPath.Length; iSeg++)
            {
                // Matrix
                if (iIniBlockWidth == 0)
                {
                    // With a tile count, every map takes its tile width from map 0's width.
                    // Example: map 0 at 10000 px with 8 tiles gives 1250-px tiles for all maps.
                    iMatrixX[iSeg] = iIniMatrixX;
                    iBlockWidth[iSeg] = (int)(iMapWidthPx[0] / iIniMatrixX);
                }
                else
                {
                    iBlockWidth[iSeg] = iIniBlockWidth;
                    // With a tile width, the count is rounded up. Example: 10000 px with 512-px
                    // tiles gives 19.53, so 20 tiles.
                    iMatrixX[iSeg] = (int)(iMapWidthPx[iSeg] / iBlockWidth[iSeg]);
                    if ((iMapWidthPx[iSeg] / iBlockWidth[iSeg] - iMatrixX[iSeg]) > 0)
                        iMatrixX[iSeg]++;
                }
                if (iIniBlockHeight == 0)
                {
                    iMatrixY[iSeg] = iIniMatrixY;
                    iBlockHeight[iSeg] = (int)(iMapHeightPx[0] / iIniMatrixY);
                }
                else
                {
                    iBlockHeight[iSeg] = iIniBlockHeight;
                    iMatrixY[iSeg] = (int)(iMapHeightPx[iSeg] / iBlockHeight[iSeg]);
                    if ((iMapHeightPx[iSeg] / iBlockHeight[iSeg] - iMatrixY[iSeg]) > 0)
                        iMatrixY[iSeg]++;
                }
                // The map size becomes a whole number of tiles: 20 × 512 = 10240 px, so the last
                // column reaches past the raster, and block reads are trimmed to the map size.
                iMapWidthPx[iSeg] = iMatrixX[iSeg] * iBlockWidth[iSeg];
                iMapHeightPx[iSeg] = iMatrixY[iSeg] * iBlockHeight[iSeg];
            }

            for (int iSeg = 0; iSeg < strMapPath.Length; iSeg++)
            {
                // The view starts at the middle of each map, and posPolter starts there too.
                posCenter[iSeg].X = iMapWidthPx[iSeg] / 2;
                posCenter[iSeg].Y = iMapHeightPx[iSeg] / 2;

                posPolter[iSeg] = posCenter[iSeg];

                // For geographic maps the size in centimetres comes from ellipsoid distances along
                // the north and west edges. Projected maps multiply pixels by map units per pixel
                // and by 100; for example 10240 px at 0.5 m gives 512000 cm.
                if (zonenumber[iSeg] == 0)
                {
                    Latitude latitude = new Latitude(dUtmY[iSeg]);
                    Longitude longitude = new Longitude(dUtmX[iSeg]);
                    Position oriWgs = new Position(latitude, longitude);
                    latitude = new Latitude(dUtmY[iSeg] - iMapHeightPx[iSeg] * dPixelHeight[iSeg]);
                    longitude = new Longitude(dUtmX[iSeg] + dPixelWidth[iSeg] * iMapWidthPx[iSeg]);
                    Position rechtsUnten = new Position(latitude, new Longitude(dUtmX[iSeg]));
                    latitude = new Latitude(dUtmY[iSeg]);
                    longitude = new Longitude(dUtmX[iSeg] + dPixelWidth[iSeg] * iMapWidthPx[iSeg]);
                    Position obenRechts = new Position(latitude, longitude);
                    iMapHeightCm[iSeg] = rechtsUnten.DistanceTo(oriWgs).ToCentimeters().Value;
                    iMapWidthCm[iSeg] = obenRechts.DistanceTo(oriWgs).ToCentimeters().Value;

                    if (Math.Round(dUtmX[iSeg]) == -180.0 || Math.Round(dUtmY[iSeg]) == 90.0)
                    { // in diesem Falle Grosse rechnen zw. -180 und 0
                        latitude = new Latitude(0.0);
                        longitude = new Longitude(-180.0);
                        oriWgs = new Position(latitude, longitude);
                        latitude = new Latitude(0.0);
                        longitude = new Longitude(0.0);
                        obenRechts = new Position(latitude, longitude);
                        iMapWidthCm[iSeg] = obenRechts.DistanceTo(oriWgs).ToCentimeters().Value * 2.0;
                    }
                }
                else
                {
                    iMapWidthCm[iSeg] = (iMapWidthPx[iSeg] * dPixelWidth[iSeg]) * 100.0;
                    iMapHeightCm[iSeg] = (iMapHeightPx[iSeg] * dPixelHeight[iSeg]) * 100.0;
                }
            }

            // Scrolling is reset before panel1 takes the whole-surface size set by SetMaxSize.
            AutoScrollPosition = new Point(0, 0);

            panel1.Bounds = new Rectangle(0, 0, iWholeWidth, iWholeHeight);
            // The control stays disabled until timer1_Tick enables it; in mode 1 the tile build
            // starts on a worker thread instead of the timer.
            this.Enabled = false;
            if (iErstinitialisierung == 1)
            {
                Thread workerThread = new Thread(Erstinitialisierung);
                workerThread.Start();
            }
            else
            {
                timer1.Enabled = true;
            }

            // null signals success to the caller.
            return null;
        }

        /// <summary>
        /// Die neuen Mapes auf volle Höchte und Weite zeichnen
        /// </summary>
        private void CalcSize()
        {
            // wegen Thread sicherheit
            bool bOldPaint = bPaint;
            bPaint = false;

            // iWidth and iHeight cache the control size. Example: after SetMaxSize(2000, 1500) an
            // 800×600 control keeps a 2000×1500 surface, and widening the control to 2400 raises
            // the surface width to 2400.
            iWidth = Width;
            iHeight = Height;

            // Die neuen Mapes auf volle Höchte und Weite zeichnen
            if (iWholeHeight < iHeight)
            {
                iWholeHeight = iHeight;
            }
            if (iWholeWidth < iWidth)
            {
                iWholeWidth = iWidth;
            }
            panel1.Bounds = new Rectangle(panel1.Left, panel1.Top, iWholeWidth, iWholeHeight);

            // wegen Thread sicherheit
            bPaint = bOldPaint;
        }

        /// <summary>
        /// Builds the full iWholeWidth × iWholeHeight bitmap: map tiles first, then label layout,
        /// labels, polylines and symbols. It returns null when a tile cannot be fetched or drawn.
        /// </summary>
        private Image GetBackgroundImage()
        {
            label1.Text = "Lade Karte, bitte warten...";
            label1.Visible = true;
            label1.BringToFront();
            // DoEvents lets the loading label paint before the blocking work; inside the tile loop
            // it also lets other input be handled while the drawing is unfinished.
            Application.DoEvents();
            Cursor.Current = Cursors.WaitCursor;

            CalcSize();

            Bitmap bmp = new Bitmap(iWholeWidth, iWholeHeight);
            Graphics g = Graphics.FromImage(bmp);

            // Areas that no tile covers stay white.
            g.FillRectangle(new SolidBrush(Color.White), 0, 0, iWholeWidth, iWholeHeight);

            // Maps in the half-open range iZoomMapStart..iZoomMapEnd are drawn on top of each
            // other in index order.
            for (int iZoomMap = iZoomMapStart; iZoomMap < iZoomMapEnd; iZoomMap++)
            {
                // Every map after the first takes its center from map 0: map 0 pixel, then map 0's
                // coordinates, then WGS84, then this map's coordinates, then this map's pixel.
                // Pans and zooms therefore only need to change posCenter[0].
                if (iZoomMap > 0) // Korrektur je nach Unterschied der UTM-Parameter
                {
                    Position posUrsprungWgs;

                    if (zonenumber[0] == 0)
                        posUrsprungWgs = new Position(new Longitude(dUtmX[0] + posCenter[0].X * dPixelWidth[0]), new Latitude(dUtmY[0] - posCenter[0].Y * dPixelHeight[0]));
                    else if (zonenumber[0] == 1)
                        posUrsprungWgs = WebToWgs(dUtmX[0] + posCenter[0].X * dPixelWidth[0], dUtmY[0] - posCenter[0].Y * dPixelHeight[0]);
                    else if (zonenumber[0] >= 2 && zonenumber[0] <= 5)
                        posUrsprungWgs = GkToWgs(dUtmX[0] + posCenter[0].X * dPixelWidth[0], dUtmY[0] - posCenter[0].Y * dPixelHeight[0], zonenumber[0]);
                    else
                        posUrsprungWgs = UtmToWgs(zoneletter[0], zonenumber[0], dUtmX[0] + posCenter[0].X * dPixelWidth[0], dUtmY[0] - posCenter[0].Y * dPixelHeight[0]);

                    if (zonenumber[iZoomMap] == 0)
                    {
                        posCenter[iZoomMap].X = (posUrsprungWgs.Longitude.DecimalDegrees - dUtmX[iZoomMap]) / dPixelWidth[iZoomMap];
                        posCenter[iZoomMap].Y = (dUtmY[iZoomMap] - posUrsprungWgs.Latitude.DecimalDegrees) / dPixelHeight[iZoomMap];
                    }
                    else if (zonenumber[iZoomMap] == 1)
                    {
                        WgsToWeb(posUrsprungWgs, out easting, out northing);
                        posCenter[iZoomMap].X = (easting - dUtmX[iZoomMap]) / dPixelWidth[iZoomMap];
                        posCenter[iZoomMap].Y = (dUtmY[iZoomMap] - northing) / dPixelHeight[iZoomMap];
                    }
                    else if (zonenumber[iZoomMap] >= 2 && zonenumber[iZoomMap] <= 5)
                    {
                        WgsToGk(posUrsprungWgs, out easting, out northing, zonenumber[iZoomMap]);
                        posCenter[iZoomMap].X = (easting - dUtmX[iZoomMap]) / dPixelWidth[iZoomMap];
                        posCenter[iZoomMap].Y = (dUtmY[iZoomMap] - northing) / dPixelHeight[iZoomMap];
                    }
                    else
                    {
                        WgsToUtm(posUrsprungWgs, zonenumber[iZoomMap], out easting, out northing);
                        posCenter[iZoomMap].X = (easting - dUtmX[iZoomMap]) / dPixelWidth[iZoomMap];
                        posCenter[iZoomMap].Y = (dUtmY[iZoomMap] - northing) / dPixelHeight[iZoomMap];
                    }
                }

                // Tile packages recompute size, resolution, dpi and tile matrix from the tiled
                // layer for level iZoomMap on every paint.
                if (strMapPath[iZoomMap].ToLower().EndsWith(".tpk"))
                {
                    iMapHeightCm[iZoomMap] = tiledlayer.FullExtent.Height * 100;
                    iMapWidthCm[iZoomMap] = tiledlayer.FullExtent.Width * 100;
                    iDpi = tiledlayer.TileInfo.Dpi;
                    double resolution = tiledlayer.TileInfo.LevelsOfDetail[iZoomMap].Resolution;
                    iMapHeightPx[iZoomMap] = iMapHeightCm[iZoomMap] / 100 / resolution;
                    iMapWidthPx[iZoomMap] = iMapWidthCm[iZoomMap] / 100 / resolution;
                    iBlockWidth[iZoomMap] = tiledlayer.TileInfo.TileWidth;
                    iBlockHeight[iZoomMap] = tiledlayer.TileInfo.TileHeight;
                    iMatrixX[iZoomMap] = iMapWidthPx[iZoomMap] / iBlockWidth[iZoomMap];
                    iMatrixY[iZoomMap] = iMapHeightPx[iZoomMap] / iBlockHeight[iZoomMap];
                }

                // dPixelsX is the number of source pixels the surface spans. Example: 960 px at 96
                // dpi is 25.4 cm on screen; at 1:25000 that is 635000 cm of ground, and at 50 cm
                // per source pixel that is 12700 source pixels.
                dPixelsX[iZoomMap] = iMapWidthPx[iZoomMap] / (iMapWidthCm[iZoomMap] / ((iWholeWidth / iDpi) * 2.54 * lScale));
                dPixelsY[iZoomMap] = iMapHeightPx[iZoomMap] / (iMapHeightCm[iZoomMap] / ((iWholeHeight / iDpi) * 2.54 * lScale));

                // posCorner is the top-left of the view in source pixels: center minus half the
                // span.
                posCorner[iZoomMap].X = posCenter[iZoomMap].X - dPixelsX[iZoomMap] / 2;
                posCorner[iZoomMap].Y = posCenter[iZoomMap].Y - dPixelsY[iZoomMap] / 2;

                // This is the first tile column and row touched by the view. iMapWidthPx /
                // iMatrixX equals the tile width in source pixels. The int cast truncates toward
                // zero, so a corner between -1 and -511 still gives tile 0, drawn at a positive
                // offset with white space to its left. Below -512 the index goes negative; those
                // tiles are skipped at the >= 0 test but still advance posX. Without the tile
                // cache the one image of the view is drawn whatever the index.
                int lImageX = (int)((posCenter[iZoomMap].X - dPixelsX[iZoomMap] / 2) / (iMapWidthPx[iZoomMap] / iMatrixX[iZoomMap]));
                int lImageY = (int)((posCenter[iZoomMap].Y - dPixelsY[iZoomMap] / 2) / (iMapHeightPx[iZoomMap] / iMatrixY[iZoomMap]));

                // dFirstTileX is the screen x of the left edge of the first tile drawn. It takes
                // how far the view corner lies inside that tile, scales it from source to screen
                // pixels and negates it. Example: center 7000 and dPixelsX 12700 give a corner of
                // 650. With 512-px tiles, lImageX is 1 and the remainder is 138. Times 960 / 12700
                // that is 10.4, so posX is -10.
                double dFirstTileX = posCenter[iZoomMap].X - dPixelsX[iZoomMap] / 2;
                double dFirstTileY = posCenter[iZoomMap].Y - dPixelsY[iZoomMap] / 2;
                dFirstTileX -= lImageX * iMapWidthPx[iZoomMap] / iMatrixX[iZoomMap];
                dFirstTileY -= lImageY * iMapHeightPx[iZoomMap] / iMatrixY[iZoomMap];
                dFirstTileX *= -1 * iWholeWidth / dPixelsX[iZoomMap];
                dFirstTileY *= -1 * iWholeHeight / dPixelsY[iZoomMap];
                int posX = (int)dFirstTileX;
                int posY = (int)dFirstTileY;

                // rectDest keeps the last tile's screen size, which the loops use to step posX and
                // posY.
                Rectangle rectDest = new Rectangle(0, 0, 0, 0);
                ImageAttributes imgattr = new ImageAttributes();
                // The transparent colour and a partner colour 50 steps away on each channel at 0
                // or 255 form the colour-key range, ordered low to high by the red channel. White
                // gives the range 205..255 on each channel and black gives 0..50; a colour with no
                // channel at 0 or 255 keys only itself.
                if (colMapTransparentColor[iZoomMap] != Color.Transparent)
                {
                    int Rt = colMapTransparentColor[iZoomMap].R;
                    int Gt = colMapTransparentColor[iZoomMap].G;
                    int Bt = colMapTransparentColor[iZoomMap].B;

                    if (Rt == 255)
                        Rt -= 50;
                    if (Gt == 255)
                        Gt -= 50;
                    if (Bt == 255)
                        Bt -= 50;

                    if (Rt == 0)
                        Rt += 50;
                    if (Gt == 0)
                        Gt += 50;
                    if (Bt == 0)
                        Bt += 50;

                    if (Rt < 128)
                        imgattr.SetColorKey(colMapTransparentColor[iZoomMap], Color.FromArgb(Rt, Gt, Bt));
                    else
                        imgattr.SetColorKey(Color.FromArgb(Rt, Gt, Bt), colMapTransparentColor[iZoomMap]);
                }

                // Rows and columns are walked until the surface edge or the end of the tile
                // matrix.
                while (posY < iWholeHeight && lImageY < iMatrixY[iZoomMap])
                {
                    while (posX < iWholeWidth && lImageX < iMatrixX[iZoomMap])
                    {
                        Application.DoEvents();

                        // The tile size on screen is the tile size in source pixels times
                        // iWholeWidth / dPixelsX; 512 × 960 / 12700 truncates to 38 px.
                        rectDest = new Rectangle(posX, posY, (int)(iMapWidthPx[iZoomMap] / iMatrixX[iZoomMap] * iWholeWidth / dPixelsX[iZoomMap]), (int)(iMapHeightPx[iZoomMap] / iMatrixY[iZoomMap] * iWholeHeight / dPixelsY[iZoomMap]));

                        // && binds tighter than ||, so without the tile cache this block always
                        // runs, while with the cache only non-negative tile indices are drawn.
                        if (!wmsUseMapCache[iZoomMap] || lImageX >= 0 && lImageY >= 0)
                        {
                            string strPath = "";
                            bool DeleteDest;

                            if (strMapPath[iZoomMap].ToLower().EndsWith(".tpk"))
                            {
                                // Tile package paths are only named here, as zoom_x_y.png in the
                                // map's folder, and each tile is drawn from the fetched bytes
                                // rather than from this path.
                                string tpkPath = strMapCache + Path.DirectorySeparatorChar + strMapName[iZoomMap];
                                if (!Directory.Exists(tpkPath)) Directory.CreateDirectory(tpkPath);
                                strPath = tpkPath + Path.DirectorySeparatorChar + iZoomMap + "_" + lImageX + "_" + lImageY + ".png";
                            }
                            else
                            {
                                if (!wmsUseMapCache[iZoomMap])
                                {
                                    // Without the cache, one temp.jpg holds the whole view. It is
                                    // deleted first so that the File.Exists test below fails and
                                    // the view is fetched again on every paint.
                                    strPath = strMapCache + Path.DirectorySeparatorChar + "temp.jpg";
                                    File.Delete(strPath);
                                    rectDest = new Rectangle(0, 0, iWholeWidth, iWholeHeight);
                                }
                                else
                                {
                                    // The folder is the tile number y × columns + x, rounded down
                                    // to a multiple of lMapCacheSplit. With 20 columns, tile (5,
                                    // 3) is number 65; with a split of 100000 it lands in folder
                                    // 000000 as 000065.jpg for WMS or 000065.tif for rasters.
                                    long lFolder = (((lImageY * (int)iMatrixX[iZoomMap] + lImageX) / lMapCacheSplit) * lMapCacheSplit);
                                    string strCachePath;
                                    if (bWmsProtokol[iZoomMap])
                                        strCachePath = strMapCache + Path.DirectorySeparatorChar + strMapName[iZoomMap] + Path.DirectorySeparatorChar + string.Format("{0,6:000000}", lFolder);
                                    else
                                        strCachePath = strMapCache + Path.DirectorySeparatorChar + strMapName[iZoomMap] + Path.DirectorySeparatorChar + string.Format("{0,6:000000}", lFolder);

                                    if (!Directory.Exists(strCachePath)) Directory.CreateDirectory(strCachePath);
                                    if (bWmsProtokol[iZoomMap])
                                        strPath = strCachePath + Path.DirectorySeparatorChar + string.Format("{0,6:000000}", (lImageY * iMatrixX[iZoomMap] + lImageX)) + ".jpg";
                                    else
                                        strPath = strCachePath + Path.DirectorySeparatorChar + string.Format("{0,6:000000}", (lImageY * iMatrixX[iZoomMap] + lImageX)) + ".tif";
                                }
                            }

                            // Missing tiles are fetched only in mode 0; modes 1 and 2 draw what is
                            // already on disk.
                            if (!File.Exists(strPath) && iErstinitialisierung == 0)
                            {
                                try
                                {
                                    if (strMapPath[iZoomMap].ToLower().EndsWith(".tpk"))
                                    {
                                        // mapfolder is set from the last step in range whose scale
                                        // lScale reaches, counted from the end of the range. With
                                        // steps 10000..100000 over maps 0 to 3 and lScale 25000,
                                        // it ends at 2, so only map 2 draws its tiles.
                                        int mapfolder = 0;
                                        for (int i = iZoomMapStart; i < iZoomMapEnd; i++)
                                        {
                                            if (lScale >= lStufen[i])
                                            {
                                                mapfolder = iZoomMapEnd - 1 - i;
                                            }
                                        }
                                        if (iZoomMap == mapfolder)
                                        {
                                            Byte[] byteArrayInBytes = cache.GetTileData(iZoomMap, lImageX, lImageY);
                                            if (byteArrayInBytes != null)
                                            {
                                                using (MemoryStream MS = new MemoryStream(byteArrayInBytes))
                                                {
                                                    Bitmap imgFresh = new Bitmap(MS);
                                                    // The tile is scaled by its real size relative to
                                                    // the block size and grown by one pixel on each
                                                    // side, so that neighbouring tiles overlap instead
                                                    // of leaving rounding gaps.
                                                    Rectangle rectDestFresh = new Rectangle(rectDest.Left - 1, rectDest.Top - 1, rectDest.Width * imgFresh.Width / iBlockWidth[iZoomMap] + 2, rectDest.Height * imgFresh.Height / iBlockHeight[iZoomMap] + 2);
                                                    g.DrawImage(imgFresh, rectDestFresh, 0, 0, imgFresh.Width, imgFresh.Height, GraphicsUnit.Pixel, imgattr);
                                                    imgFresh.Dispose();
                                                }
                                            }
                                        }
                                    }
                                    else if (bWmsProtokol[iZoomMap])
                                    {
                                        // The GetMap request reuses the extra query parameters,
                                        // except VERSION, which comes from the capabilities.
                                        MapRequestBuilder mapRequests = new MapRequestBuilder(new Uri(wmsCaps[iZoomMap].GetMapRequestUri));
                                        if (wmsParam[iZoomMap] != null)
                                        {
                                            foreach (KeyValuePair<string, string> entry in wmsParam[iZoomMap])
                                            {
                                                if (entry.Key.ToUpper() != "VERSION")
                                                    mapRequests.SetParam(entry.Key, entry.Value);
                                            }
                                        }
                                        mapRequests.Version = wmsCaps[iZoomMap].Version;
                                        mapRequests.Layers = strMapLayer[iZoomMap];
                                        mapRequests.Styles = "";
                                        mapRequests.Format = "image/jpeg";
                                        mapRequests.Srs = "EPSG:4326";
                                        mapRequests.Crs = "EPSG:4326";

                                        double dUtmLeft, dUtmRight, dUtmTop, dUtmBottom;
                                        // Bounds are in degrees: the whole view without the cache,
                                        // otherwise one tile. With origin 10.0, tile column 3,
                                        // 512-px tiles and 2.5e-05 degrees per pixel: left
                                        // 10.0384, right 10.0512.
                                        if (!wmsUseMapCache[iZoomMap])
                                        {
                                            dUtmLeft = dUtmX[iZoomMap] + (posCenter[iZoomMap].X - dPixelsX[iZoomMap] / 2) * dPixelWidth[iZoomMap];
                                            dUtmRight = dUtmX[iZoomMap] + (posCenter[iZoomMap].X + dPixelsX[iZoomMap] / 2) * dPixelWidth[iZoomMap];
                                            dUtmTop = dUtmY[iZoomMap] - (posCenter[iZoomMap].Y - dPixelsY[iZoomMap] / 2) * dPixelHeight[iZoomMap];
                                            dUtmBottom = dUtmY[iZoomMap] - (posCenter[iZoomMap].Y + dPixelsY[iZoomMap] / 2) * dPixelHeight[iZoomMap];
                                            mapRequests.Height = iWholeHeight;
                                            mapRequests.Width = iWholeWidth;
                                        }
                                        else
                                        {
                                            dUtmLeft = dUtmX[iZoomMap] + lImageX * iBlockWidth[iZoomMap] * dPixelWidth[iZoomMap];
                                            dUtmRight = dUtmLeft + iBlockWidth[iZoomMap] * dPixelWidth[iZoomMap];
                                            dUtmTop = dUtmY[iZoomMap] - lImageY * iBlockHeight[iZoomMap] * dPixelHeight[iZoomMap];
                                            dUtmBottom = dUtmTop - iBlockHeight[iZoomMap] * dPixelHeight[iZoomMap];
                                            mapRequests.Height = iBlockHeight[iZoomMap];
                                            mapRequests.Width = iBlockWidth[iZoomMap];
                                        }
                                        // For EPSG:4326, WMS 1.3.0 expects latitude first, so the
                                        // box is south, west, north, east; older versions take
                                        // west, south, east, north.
                                        if (wmsCaps[iZoomMap].Version == "1.3.0")
                                            mapRequests.BoundingBox = dUtmBottom.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + dUtmLeft.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + dUtmTop.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + dUtmRight.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                        else
                                            mapRequests.BoundingBox = dUtmLeft.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + dUtmBottom.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + dUtmRight.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + dUtmTop.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                        mapRequests.Transparent = false;
                                        WebRequest requestPNG = HttpWebRequest.Create(mapRequests.Uri);
                                        if (wmsUser[iZoomMap] != null)
                                            requestPNG.Credentials = new NetworkCredential(wmsUser[iZoomMap], wmsPassw[iZoomMap]);
                                        WebResponse responsePNG = requestPNG.GetResponse();

                                        // Deleted first because File.OpenWrite does not truncate
                                        // an existing file.
                                        File.Delete(strPath);
                                        copyStreamToFile(responsePNG.GetResponseStream(), strPath);

                                        // The response is checked by decoding it as an image. A
                                        // failed decode is renamed to response.err in the same
                                        // folder, replacing any older one, and the thrown
                                        // exception reaches the catch below.
                                        try
                                        {
                                            Bitmap imgDest = new Bitmap(strPath);
                                            imgDest.Dispose();
                                        }
                                        catch
                                        {
                                            File.Delete(Path.Combine(Path.GetDirectoryName(strPath), "response.err"));
                                            File.Move(strPath, Path.Combine(Path.GetDirectoryName(strPath), "response.err"));
                                            throw new Exception("GetMap-Response fehlerhaft!");
                                        }
                                    }
                                    else
                                    {
                                        Bitmap imgFresh;
                                        if (!wmsUseMapCache[iZoomMap])
                                        {
                                            // Without the cache, GDAL renders the view's extent in
                                            // the raster's own coordinates straight to the full
                                            // surface size.
                                            Extent extGeoNeu = new Extent();
                                            extGeoNeu.MinX = dUtmX[iZoomMap] + posCorner[iZoomMap].X * dPixelWidth[iZoomMap];
                                            extGeoNeu.MaxX = extGeoNeu.MinX + dPixelsX[iZoomMap] * dPixelWidth[iZoomMap];
                                            extGeoNeu.MaxY = dUtmY[iZoomMap] - posCorner[iZoomMap].Y * dPixelHeight[iZoomMap];
                                            extGeoNeu.MinY = extGeoNeu.MaxY - dPixelsY[iZoomMap] * dPixelHeight[iZoomMap];
                                            imgFresh = raster[iZoomMap].GetBitmap(extGeoNeu, new Rectangle(0, 0, iWholeWidth, iWholeHeight));
                                        }
                                        else
                                        {
                                            // With the cache, one block is read at the tile's
                                            // pixel offset, trimmed where it would pass
                                            // iMapWidthPx or iMapHeightPx.
                                            int x = lImageX * iBlockWidth[iZoomMap];
                                            int y = lImageY * iBlockHeight[iZoomMap];
                                            int w = iBlockWidth[iZoomMap];
                                            int h = iBlockHeight[iZoomMap];
                                            if ((x + w) > iMapWidthPx[iZoomMap])
                                                w = (int)iMapWidthPx[iZoomMap] - x;
                                            if ((y + h) > iMapHeightPx[iZoomMap])
                                                h = (int)iMapHeightPx[iZoomMap] - y;
                                            imgFresh = raster[iZoomMap].ReadBlock(x, y, w, h);
                                        }

                                        // Each pixel is compared with the first one, stopping at
                                        // the first difference, to detect a single-colour tile.
                                        Color backColor = imgFresh.GetPixel(0, 0);
                                        bool bUniColor = true;
                                        for (int i = 0; i < imgFresh.Width; i++)
                                        {
                                            for (int j = 0; j < imgFresh.Height; j++)
                                            {
                                                if (backColor != imgFresh.GetPixel(i, j))
                                                {
                                                    bUniColor = false;
                                                    break;
                                                }
                                            }
                                            if (!bUniColor)
                                            {
                                                break;
                                            }
                                        }

                                        // A single-colour tile is stored as an empty file: it
                                        // counts as present, so it is not fetched again, and its
                                        // zero length makes it skipped when drawing.
                                        if (!bUniColor)
                                            imgFresh.Save(strPath, ImageFormat.Tiff);
                                        else
                                            File.Create(strPath).Close();
                                        imgFresh.Dispose();
                                    }
                                }
                                catch (Exception e)
                                {
                                    // On a fetch error the cursor and label are reset and the
                                    // method returns null, leaving the tiles drawn so far unused;
                                    // Paint then sets a null background.
                                    Cursor.Current = Cursors.Default;
                                    label1.Visible = false;
                                    MessageBox.Show(e.Message);
                                    return null;
                                }
                            }

                            DeleteDest = false;
                            // Outside mode 0 a tile that is still missing is skipped instead of
                            // failing to load.
                            if (!File.Exists(strPath) && iErstinitialisierung != 0) DeleteDest = true; // soll kein nicht vorhandenes Bild verarbeitet werden
                            if (File.Exists(strPath)) // soll kein das TIFF-Bild 'NoData' verarbeitet werden
                            {
                                FileInfo fi = new FileInfo(strPath);
                                if (fi.Length == 0)
                                    DeleteDest = true;
                            }
                            if (!strMapPath[iZoomMap].ToLower().EndsWith(".tpk"))
                            {
                                if (!DeleteDest)
                                {
                                    try
                                    {
                                        Bitmap imgDest = new Bitmap(strPath);
                                        Rectangle rectDestFresh;
                                        // Without the cache the single image fills the surface. A
                                        // cached tile uses the same one-pixel overlap as tile
                                        // packages and is scaled by its real size, so a trimmed
                                        // edge tile of 300 px with 512-px blocks and a 38-px slot
                                        // draws 22 + 2 px wide.
                                        if (!wmsUseMapCache[iZoomMap])
                                            rectDestFresh = new Rectangle(0, 0, iWholeWidth, iWholeHeight);
                                        else
                                            rectDestFresh = new Rectangle(rectDest.Left - 1, rectDest.Top - 1, rectDest.Width * imgDest.Width / iBlockWidth[iZoomMap] + 2, rectDest.Height * imgDest.Height / iBlockHeight[iZoomMap] + 2);
                                        g.DrawImage(imgDest, rectDestFresh, 0, 0, imgDest.Width, imgDest.Height, GraphicsUnit.Pixel, imgattr);
                                        imgDest.Dispose();
                                    }
                                    catch (Exception e)
                                    {
                                        Cursor.Current = Cursors.Default;
                                        label1.Visible = false;
                                        MessageBox.Show(e.Message);
                                        return null;
                                    }
                                }
                            }
                        }

                        // Without the cache the single image covers the whole view, so both loops
                        // stop after the first pass.
                        if (!wmsUseMapCache[iZoomMap])
                            break;

                        // posX advances by the integer tile width computed for rectDest.
                        posX += rectDest.Width;
                        lImageX++;
                    }
                    if (!wmsUseMapCache[iZoomMap])
                        break;

                    // A new row restarts at the first column's screen position and tile index.
                    posX = (int)dFirstTileX;
                    lImageX = (int)((posCenter[iZoomMap].X - dPixelsX[iZoomMap] / 2) / (iMapWidthPx[iZoomMap] / iMatrixX[iZoomMap]));
                    posY += rectDest.Height;
                    lImageY++;
                }
            }

            // Symbole und Texte zeichnen
            try
            {
                // Points added without a symbol get a shared default Symbol before anything reads
                // its size.
                Symbol symbol = new Symbol();
                for (int iPol = 0; iPol < posPolter1.Length; iPol++)
                    if (posPolter1[iPol].symbol == null)
                        posPolter1[iPol].symbol = symbol;

                // The overlay always uses map 0's geometry, because points and labels are stored
                // in map 0 pixels.
                int iZoomMap = 0;
                // The layout passes run only while bFirstPaint is set, which is initially and
                // after PerformOptimalLayout; later paints reuse the offsets they produced,
                // including offsets changed by dragging.
                if (bFirstPaint)
                {
                    bFirstPaint = false;

                    // Ursprünglliche Positionen immer gleich Symbolmitte mit rechtem Textversatz
                    for (int i = 0; i < posPolter1.Length; i++)
                    {
                        // The text starts 3 px right of the symbol and one symbol size above its
                        // top edge.
                        posPolter1[i].text_X = posPolter1[i].symbol.Size + 3;
                        posPolter1[i].text_Y = -1 * posPolter1[i].symbol.Size;
                    }

                    // Array auf volle Größe vorbereiten (ein Segment kann dann maximal komplett verschmelzen)
                    long[] iTrans = new long[posPolter1.Length];
                    // iTx counts the visible labelled points collected in iTrans; only these take
                    // part in the overlap and border passes.
                    long iTx = 0;

                    long[] iTransText = new long[posText.Length];
                    long iTextTx = 0;

                    for (int i = 0; i < posPolter1.Length; i++)
                    {
                        if (posPolter1[i].text != null)
                        {
                            // Screen position = (source pixel - corner) × iWholeWidth / dPixelsX.
                            // With a point at 7000, corner 650, 960 px and 12700 source pixels, X
                            // is 480; half the symbol size is then subtracted and the text offset
                            // added.
                            int X = (int)((posPolter1[i].X - posCorner[iZoomMap].X) * iWholeWidth / dPixelsX[iZoomMap]);
                            int Y = (int)((posPolter1[i].Y - posCorner[iZoomMap].Y) * iWholeHeight / dPixelsY[iZoomMap]);
                            X -= posPolter1[i].symbol.Size / 2;
                            Y -= posPolter1[i].symbol.Size / 2;
                            X += posPolter1[i].text_X;
                            Y += posPolter1[i].text_Y;
                            System.Drawing.SizeF proportionLabel = g.MeasureString(posPolter1[i].text, posPolter1[i].font);
                            // YvC centres the text in a box of iLabelHeight - 2 px that starts 1
                            // px below Y.
                            int YvC = Y + 1 + (iLabelHeight - 2 - (int)proportionLabel.Height) / 2;
                            posPolter1[i].rect = new Rectangle(X, Y + 1, (int)proportionLabel.Width, iLabelHeight - 2);
                            // Only labels whose rectangle touches the surface enter the layout
                            // passes.
                            if (posPolter1[i].rect.Right >= 0 && posPolter1[i].rect.Bottom >= 0 && posPolter1[i].rect.Left <= iWholeWidth && posPolter1[i].rect.Top <= iWholeHeight)
                                iTrans[iTx++] = i;
                        }
                        else
                            posPolter1[i].rect = new Rectangle(-1, -1, 0, 0);
                    }

                    // Text labels have no symbol, so their offset is measured from the anchor
                    // point itself.
                    for (int i = 0; i < posText.Length; i++)
                    {
                        if (posText[i].text != null)
                        {
                            int X = (int)((posText[i].X - posCorner[iZoomMap].X) * iWholeWidth / dPixelsX[iZoomMap]);
                            int Y = (int)((posText[i].Y - posCorner[iZoomMap].Y) * iWholeHeight / dPixelsY[iZoomMap]);
                            X += posText[i].text_X;
                            Y += posText[i].text_Y;
                            System.Drawing.SizeF proportionLabel = g.MeasureString(posText[i].text, posText[i].font);
                            int YvC = Y + 1 + (iLabelHeight - 2 - (int)proportionLabel.Height) / 2;
                            posText[i].rect = new Rectangle(X, Y + 1, (int)proportionLabel.Width, iLabelHeight - 2);
                            if (posText[i].rect.Right >= 0 && posText[i].rect.Bottom >= 0 && posText[i].rect.Left <= iWholeWidth && posText[i].rect.Top <= iWholeHeight)
                                iTransText[iTextTx++] = i;
                        }
                        else
                            posText[i].rect = new Rectangle(-1, -1, 0, 0);
                    }

                    // nun evtl. Überlappungen beseitigen durch rechts/links Wechsel des Beschriftungsversatzes (nie untereinander)
                    long lMaxTrans = iTx;
                    for (long iTransFirst = lMaxTrans - 1; iTransFirst >= 0; iTransFirst--)
                    {
                        // From the last label to the first, a label that overlaps any other flips
                        // once to the left of its symbol, moved by 3 + symbol size + 3 + its
                        // width. With size 16, width 60 and text_X 19, text_X becomes -63, ending
                        // 3 px before the symbol.
                        for (long iTransSecond = 0; iTransSecond < lMaxTrans; iTransSecond++)
                        {
                            if (iTransFirst != iTransSecond)
                            {
                                if (posPolter1[iTrans[iTransFirst]].rect.IntersectsWith(posPolter1[iTrans[iTransSecond]].rect))
                                {
                                    posPolter1[iTrans[iTransFirst]].text_X = (posPolter1[iTrans[iTransFirst]].text_X - 3 - posPolter1[iTrans[iTransFirst]].symbol.Size - 3 - posPolter1[iTrans[iTransFirst]].rect.Width);
                                    posPolter1[iTrans[iTransFirst]].rect.X = (posPolter1[iTrans[iTransFirst]].rect.X - 3 - posPolter1[iTrans[iTransFirst]].symbol.Size - 3 - posPolter1[iTrans[iTransFirst]].rect.Width);
                                    break;
                                }
                            }
                        }
                    }

                    // A label moved left of its symbol (its rect.X is left of the symbol) goes
                    // back to the right if the right-hand position would overlap no other label's
                    // current rectangle.
                    for (long iTransFirst = 0; iTransFirst < lMaxTrans; iTransFirst++)
                    {
                        int X = (int)((posPolter1[iTrans[iTransFirst]].X - posCorner[iZoomMap].X) * iWholeWidth / dPixelsX[iZoomMap]);
                        X -= posPolter1[iTrans[iTransFirst]].symbol.Size / 2;
                        if (posPolter1[iTrans[iTransFirst]].rect.X < X)
                        {
                            // noch rechtsverschiebung möglich?
                            Rectangle rectBoth = new Rectangle(posPolter1[iTrans[iTransFirst]].rect.X + 3 + posPolter1[iTrans[iTransFirst]].symbol.Size + 3 + posPolter1[iTrans[iTransFirst]].rect.Width, posPolter1[iTrans[iTransFirst]].rect.Y, posPolter1[iTrans[iTransFirst]].rect.Width, posPolter1[iTrans[iTransFirst]].rect.Height);
                            bool bOverlap = false;
                            for (long iTransSecond = 0; iTransSecond < lMaxTrans; iTransSecond++)
                            {
                                if (iTransFirst != iTransSecond)
                                {
                                    if (rectBoth.IntersectsWith(posPolter1[iTrans[iTransSecond]].rect))
                                    {
                                        bOverlap = true;
                                        break;
                                    }
                                }
                            }
                            if (!bOverlap)
                            {
                                posPolter1[iTrans[iTransFirst]].text_X = (posPolter1[iTrans[iTransFirst]].text_X + 3 + posPolter1[iTrans[iTransFirst]].symbol.Size + 3 + posPolter1[iTrans[iTransFirst]].rect.Width);
                                posPolter1[iTrans[iTransFirst]].rect.X = (posPolter1[iTrans[iTransFirst]].rect.X + 3 + posPolter1[iTrans[iTransFirst]].symbol.Size + 3 + posPolter1[iTrans[iTransFirst]].rect.Width);
                            }
                        }
                    }

                    // Ränder unten/rechts beachten (d.h. verschieben)
                    lMaxTrans = iTx;
                    // Labels are pushed inside the surface: right edge, then left, then bottom,
                    // then top. A label wider or taller than the surface therefore ends aligned to
                    // the left or top edge.
                    for (long iTransFirst = lMaxTrans - 1; iTransFirst >= 0; iTransFirst--)
                    {
                        if (posPolter1[iTrans[iTransFirst]].rect.Right > iWholeWidth)
                        {
                            posPolter1[iTrans[iTransFirst]].text_X -= posPolter1[iTrans[iTransFirst]].rect.Right - iWholeWidth;
                            posPolter1[iTrans[iTransFirst]].rect.X -= posPolter1[iTrans[iTransFirst]].rect.Right - iWholeWidth;
                        }
                        if (posPolter1[iTrans[iTransFirst]].rect.Left < 0)
                        {
                            posPolter1[iTrans[iTransFirst]].text_X -= posPolter1[iTrans[iTransFirst]].rect.Left;
                            posPolter1[iTrans[iTransFirst]].rect.X -= posPolter1[iTrans[iTransFirst]].rect.Left;
                        }
                        if (posPolter1[iTrans[iTransFirst]].rect.Bottom > iWholeHeight)
                        {
                            posPolter1[iTrans[iTransFirst]].text_Y -= posPolter1[iTrans[iTransFirst]].rect.Bottom - iWholeHeight;
                            posPolter1[iTrans[iTransFirst]].rect.Y -= posPolter1[iTrans[iTransFirst]].rect.Bottom - iWholeHeight;
                        }
                        if (posPolter1[iTrans[iTransFirst]].rect.Top < 0)
                        {
                            posPolter1[iTrans[iTransFirst]].text_Y -= posPolter1[iTrans[iTransFirst]].rect.Top;
                            posPolter1[iTrans[iTransFirst]].rect.Y -= posPolter1[iTrans[iTransFirst]].rect.Top;
                        }
                    }

                    // Ränder unten/rechts beachten (d.h. verschieben)
                    lMaxTrans = iTextTx;
                    // Text labels get the same border correction.
                    for (long iTransFirst = lMaxTrans - 1; iTransFirst >= 0; iTransFirst--)
                    {
                        if (posText[iTransText[iTransFirst]].rect.Right > iWholeWidth)
                        {
                            posText[iTransText[iTransFirst]].text_X -= posText[iTransText[iTransFirst]].rect.Right - iWholeWidth;
                            posText[iTransText[iTransFirst]].rect.X -= posText[iTransText[iTransFirst]].rect.Right - iWholeWidth;
                        }
                        if (posText[iTransText[iTransFirst]].rect.Left < 0)
                        {
                            posText[iTransText[iTransFirst]].text_X -= posText[iTransText[iTransFirst]].rect.Left;
                            posText[iTransText[iTransFirst]].rect.X -= posText[iTransText[iTransFirst]].rect.Left;
                        }
                        if (posText[iTransText[iTransFirst]].rect.Bottom > iWholeHeight)
                        {
                            posText[iTransText[iTransFirst]].text_Y -= posText[iTransText[iTransFirst]].rect.Bottom - iWholeHeight;
                            posText[iTransText[iTransFirst]].rect.Y -= posText[iTransText[iTransFirst]].rect.Bottom - iWholeHeight;
                        }
                        if (posText[iTransText[iTransFirst]].rect.Top < 0)
                        {
                            posText[iTransText[iTransFirst]].text_Y -= posText[iTransText[iTransFirst]].rect.Top;
                            posText[iTransText[iTransFirst]].rect.Y -= posText[iTransText[iTransFirst]].rect.Top;
                        }
                    }

                    // nun letzte Überlappungen beseitigen durch oben/unten/rechts Verschieben d. Beschriftungsversatzes (nie untereinander)
                    lMaxTrans = iTx;
                    // Any label still overlapping another is lifted by 2 px, and setting
                    // iTransFirst to lMaxTrans restarts the scan from the last label after each
                    // move.
                    for (long iTransFirst = lMaxTrans - 1; iTransFirst >= 0; iTransFirst--)
                    {
                        for (long iTransSecond = 0; iTransSecond < lMaxTrans; iTransSecond++)
                        {
                            if (iTransFirst != iTransSecond)
                            {
                                if (posPolter1[iTrans[iTransFirst]].rect.IntersectsWith(posPolter1[iTrans[iTransSecond]].rect))
                                {
                                    posPolter1[iTrans[iTransFirst]].text_Y -= 2;
                                    posPolter1[iTrans[iTransFirst]].rect.Y -= 2;
                                    iTransFirst = lMaxTrans;
                                    break;
                                }
                            }
                        }
                    }

                    // nun Texte austauschen
                    lMaxTrans = iTextTx;
                    // Overlapping text labels shift once to the left by their own width.
                    for (long iTransFirst = lMaxTrans - 1; iTransFirst >= 0; iTransFirst--)
                    {
                        for (long iTransSecond = 0; iTransSecond < lMaxTrans; iTransSecond++)
                        {
                            if (iTransFirst != iTransSecond)
                            {
                                if (posText[iTransText[iTransFirst]].rect.IntersectsWith(posText[iTransText[iTransSecond]].rect))
                                {
                                    posText[iTransText[iTransFirst]].text_X = (posText[iTransText[iTransFirst]].text_X - posText[iTransText[iTransFirst]].rect.Width);
                                    posText[iTransText[iTransFirst]].rect.X = (posText[iTransText[iTransFirst]].rect.X - posText[iTransText[iTransFirst]].rect.Width);
                                    break;
                                }
                            }
                        }
                    }

                    // Text labels still overlapping are lifted by 2 px at a time, restarting the
                    // scan after each move.
                    for (long iTransFirst = lMaxTrans - 1; iTransFirst >= 0; iTransFirst--)
                    {
                        for (long iTransSecond = 0; iTransSecond < lMaxTrans; iTransSecond++)
                        {
                            if (iTransFirst != iTransSecond)
                            {
                                if (posText[iTransText[iTransFirst]].rect.IntersectsWith(posText[iTransText[iTransSecond]].rect))
                                {
                                    posText[iTransText[iTransFirst]].text_Y -= 2;
                                    posText[iTransText[iTransFirst]].rect.Y -= 2;
                                    iTransFirst = lMaxTrans;
                                    break;
                                }
                            }
                        }
                    }
                }


                // Zeichnen Punkte und ggfs. Linien
                for (int i = 0; i < posPolter1.Length; i++)
                {
                    // While Printscreen is stepping through points (iPrintPolter set), every
                    // category-0 point other than the current one is skipped.
                    if (iPrintPolter != -1 && iPrintPolter != i && posPolter1[i].category == 0)
                        continue;

                    if (posPolter1[i].text != null)
                    {
                        int X = (int)((posPolter1[i].X - posCorner[iZoomMap].X) * iWholeWidth / dPixelsX[iZoomMap]);
                        int Y = (int)((posPolter1[i].Y - posCorner[iZoomMap].Y) * iWholeHeight / dPixelsY[iZoomMap]);
                        X -= posPolter1[i].symbol.Size / 2;
                        Y -= posPolter1[i].symbol.Size / 2;
                        X += posPolter1[i].text_X;
                        Y += posPolter1[i].text_Y;
                        System.Drawing.SizeF proportionLabel = g.MeasureString(posPolter1[i].text, posPolter1[i].font);
                        int YvC = Y + 1 + (iLabelHeight - 2 - (int)proportionLabel.Height) / 2;
                        // The rectangle is rebuilt on every paint from the stored offsets, so hit
                        // tests match what was drawn.
                        posPolter1[i].rect = new Rectangle(X, Y + 1, (int)proportionLabel.Width, iLabelHeight - 2);

                        // The marked point's label is filled with colActive. Other labels get a
                        // background whose alpha is 255 minus the opacity percentage of 255: 0
                        // gives 255, 40 gives 153, 100 gives 0.
                        if (bActivePolter && iMarkPolter != -1 && iMarkPolter == i)
                            g.FillRectangle(new SolidBrush(colActive), posPolter1[i].rect);
                        else if (PolterBackColor != Color.Transparent)
                            g.FillRectangle(new SolidBrush(Color.FromArgb(255 - (int)(((float)PolterBackColorOpacity / 100) * 255), PolterBackColor)), posPolter1[i].rect);

                        g.DrawString(posPolter1[i].text, posPolter1[i].font, new SolidBrush(PolterForeColor), X, YvC);

                        if (bShowConnectors)
                        {
                            // The connector runs from the point itself to the bottom-left corner
                            // of its label.
                            X = (int)((posPolter1[i].X - posCorner[iZoomMap].X) * iWholeWidth / dPixelsX[iZoomMap]);
                            Y = (int)((posPolter1[i].Y - posCorner[iZoomMap].Y) * iWholeHeight / dPixelsY[iZoomMap]);
                            g.DrawLine(new Pen(cConnector, fConnector), X, Y, posPolter1[i].rect.Left, posPolter1[i].rect.Bottom);
                        }
                    }
                }

                for (int i = 0; i < posText.Length; i++)
                {
                    if (posText[i].text != null)
                    {
                        int X = (int)((posText[i].X - posCorner[iZoomMap].X) * iWholeWidth / dPixelsX[iZoomMap]);
                        int Y = (int)((posText[i].Y - posCorner[iZoomMap].Y) * iWholeHeight / dPixelsY[iZoomMap]);
                        X += posText[i].text_X;
                        Y += posText[i].text_Y;
                        System.Drawing.SizeF proportionLabel = g.MeasureString(posText[i].text, posText[i].font);
                        int YvC = Y + 1 + (iLabelHeight - 2 - (int)proportionLabel.Height) / 2;
                        posText[i].rect = new Rectangle(X, Y + 1, (int)proportionLabel.Width, iLabelHeight - 2);

                        // The text label at iMarkText is highlighted whether or not bActiveText is
                        // set.
                        if (iMarkText == i)
                            g.FillRectangle(new SolidBrush(colActive), posText[i].rect);
                        else if (LabelBackColor != Color.Transparent)
                            g.FillRectangle(new SolidBrush(Color.FromArgb(255 - (int)(((float)LabelBackColorOpacity / 100) * 255), LabelBackColor)), posText[i].rect);

                        g.DrawString(posText[i].text, posText[i].font, new SolidBrush(LabelForeColor), X, YvC);
                    }
                }

                // Zeichnen Linien
                for (int i = 0; i < posPolter1.Length; i++)
                {
                    // Entries with a category of 1000 or more form polylines: each is joined to
                    // the previous entry when that entry has the same category, so vertices must
                    // sit next to each other in order. A run's first vertex draws nothing unless
                    // it is the last entry, which gets a small ring.
                    if (posPolter1[i].category >= 1000)
                    {
                        int X = (int)((posPolter1[i].X - posCorner[iZoomMap].X) * iWholeWidth / dPixelsX[iZoomMap]);
                        int Y = (int)((posPolter1[i].Y - posCorner[iZoomMap].Y) * iWholeHeight / dPixelsY[iZoomMap]);

                        if (i > 0 && posPolter1[i - 1].category == posPolter1[i].category)
                        {
                            int XPrev = (int)((posPolter1[i - 1].X - posCorner[iZoomMap].X) * iWholeWidth / dPixelsX[iZoomMap]);
                            int YPrev = (int)((posPolter1[i - 1].Y - posCorner[iZoomMap].Y) * iWholeHeight / dPixelsY[iZoomMap]);
                            g.DrawLine(new Pen(posPolter1[i].linecolor, posPolter1[i].linewidth), XPrev, YPrev, X, Y);
                        }
                        else if (i == posPolter1.Length - 1)
                            g.DrawEllipse(new Pen(Color.Black, 4), X, Y, 4, 4);
                    }
                    else
                    {
                        // The same print filter as for labels applies to symbols; the marked point
                        // is skipped here and drawn last.
                        if (iPrintPolter != -1 && iPrintPolter != i && posPolter1[i].category == 0)
                            continue;

                        // die aktiven werden zum Schluss gezeichnet
                        if (i == iMarkPolter)
                            continue;

                        int X = (int)((posPolter1[i].X - posCorner[iZoomMap].X) * iWholeWidth / dPixelsX[iZoomMap]);
                        int Y = (int)((posPolter1[i].Y - posCorner[iZoomMap].Y) * iWholeHeight / dPixelsY[iZoomMap]);
                        X -= posPolter1[i].symbol.Size / 2;
                        Y -= posPolter1[i].symbol.Size / 2;

                        // Bitmap symbols are scaled into a square of the symbol size, Dreieck
                        // draws an upward triangle, Quadrat a square inset by 1 px, and any other
                        // form a circle, each with a 2-px black outline.
                        Color KoordFarbe = posPolter1[i].symbol.Color;

                        if (posPolter1[i].symbol.Form == SymbolForm.Bitmap)
                        {
                            Rectangle destRect = new Rectangle(X, Y, posPolter1[i].symbol.Size, posPolter1[i].symbol.Size);
                            Rectangle srcRect = new Rectangle(0, 0, posPolter1[i].symbol.Bitmap.Width, posPolter1[i].symbol.Bitmap.Height);
                            g.DrawImage(posPolter1[i].symbol.Bitmap, destRect, srcRect, GraphicsUnit.Pixel);
                        }
                        else if (posPolter1[i].symbol.Form == SymbolForm.Dreieck)
                        {
                            Point[] p = new Point[3];
                            p[0] = new Point(X + posPolter1[i].symbol.Size / 2, Y);
                            p[1] = new Point(X, Y + posPolter1[i].symbol.Size);
                            p[2] = new Point(X + posPolter1[i].symbol.Size, Y + posPolter1[i].symbol.Size);
                            g.FillPolygon(new SolidBrush(KoordFarbe), p);
                            g.DrawPolygon(new Pen(Color.Black, 2), p);
                        }
                        else if (posPolter1[i].symbol.Form == SymbolForm.Quadrat)
                        {
                            g.FillRectangle(new SolidBrush(KoordFarbe), X + 1, Y + 1, posPolter1[i].symbol.Size - 2, posPolter1[i].symbol.Size - 2);
                            g.DrawRectangle(new Pen(Color.Black, 2), X, Y, posPolter1[i].symbol.Size, posPolter1[i].symbol.Size);
                        }
                        else
                        {
                            g.FillEllipse(new SolidBrush(KoordFarbe), X, Y, posPolter1[i].symbol.Size, posPolter1[i].symbol.Size);
                            g.DrawEllipse(new Pen(Color.Black, 2), X, Y, posPolter1[i].symbol.Size, posPolter1[i].symbol.Size);
                        }
                    }
                }

                // Drawn after all other symbols so that the marked point sits on top.
                if (bActivePolter && iMarkPolter != -1) // Zeichne zum Schluss den aktiven
                {
                    int X = (int)((posPolter1[iMarkPolter].X - posCorner[iZoomMap].X) * iWholeWidth / dPixelsX[iZoomMap]);
                    int Y = (int)((posPolter1[iMarkPolter].Y - posCorner[iZoomMap].Y) * iWholeHeight / dPixelsY[iZoomMap]);
                    X -= posPolter1[iMarkPolter].symbol.Size / 2;
                    Y -= posPolter1[iMarkPolter].symbol.Size / 2;

                    Color KoordFarbe = posPolter1[iMarkPolter].symbol.Color;

                    if (posPolter1[iMarkPolter].symbol.Form == SymbolForm.Bitmap)
                    {
                        Rectangle destRect = new Rectangle(X, Y, posPolter1[iMarkPolter].symbol.Size, posPolter1[iMarkPolter].symbol.Size);
                        Rectangle srcRect = new Rectangle(0, 0, posPolter1[iMarkPolter].symbol.Bitmap.Width, posPolter1[iMarkPolter].symbol.Bitmap.Height);
                        g.DrawImage(posPolter1[iMarkPolter].symbol.Bitmap, destRect, srcRect, GraphicsUnit.Pixel);
                    }
                    else if (posPolter1[iMarkPolter].symbol.Form == SymbolForm.Dreieck)
                    {
                        Point[] p = new Point[3];
                        p[0] = new Point(X + posPolter1[iMarkPolter].symbol.Size / 2, Y);
                        p[1] = new Point(X, Y + posPolter1[iMarkPolter].symbol.Size);
                        p[2] = new Point(X + posPolter1[iMarkPolter].symbol.Size, Y + posPolter1[iMarkPolter].symbol.Size);
                        g.FillPolygon(new SolidBrush(KoordFarbe), p);
                        g.DrawPolygon(new Pen(Color.Black, 2), p);
                    }
                    else if (posPolter1[iMarkPolter].symbol.Form == SymbolForm.Quadrat)
                    {
                        g.FillRectangle(new SolidBrush(KoordFarbe), X + 1, Y + 1, posPolter1[iMarkPolter].symbol.Size - 2, posPolter1[iMarkPolter].symbol.Size - 2);
                        g.DrawRectangle(new Pen(Color.Black, 2), X, Y, posPolter1[iMarkPolter].symbol.Size, posPolter1[iMarkPolter].symbol.Size);
                    }
                    else
                    {
                        g.FillEllipse(new SolidBrush(KoordFarbe), X, Y, posPolter1[iMarkPolter].symbol.Size, posPolter1[iMarkPolter].symbol.Size);
                        g.DrawEllipse(new Pen(Color.Black, 2), X, Y, posPolter1[iMarkPolter].symbol.Size, posPolter1[iMarkPolter].symbol.Size);
                    }
                }


                // The single point set by PolterAdd uses posPolter[0]'s symbol, which ActivePoint
                // sets. A null symbol throws here, and the catch below ends the overlay.
                if (bShowPolter)
                {
                    // das ist der eine aktive Punkt
                    posPolterOld[iZoomMap].X = posPolter[iZoomMap].X;
                    posPolterOld[iZoomMap].Y = posPolter[iZoomMap].Y;

                    // Drawn with map 0's corner and span like the other points.
                    int X = (int)((posPolter[iZoomMap].X - posCorner[iZoomMap].X) * iWholeWidth / dPixelsX[iZoomMap]);
                    int Y = (int)((posPolter[iZoomMap].Y - posCorner[iZoomMap].Y) * iWholeHeight / dPixelsY[iZoomMap]);

                    X -= posPolter[iZoomMap].symbol.Size / 2;
                    Y -= posPolter[iZoomMap].symbol.Size / 2;

                    Color KoordFarbe = posPolter[iZoomMap].symbol.Color;

                    if (posPolter[iZoomMap].symbol.Form == SymbolForm.Bitmap)
                    {
                        Rectangle destRect = new Rectangle(X, Y, posPolter[iZoomMap].symbol.Size, posPolter[iZoomMap].symbol.Size);
                        Rectangle srcRect = new Rectangle(0, 0, posPolter[iZoomMap].symbol.Bitmap.Width, posPolter[iZoomMap].symbol.Bitmap.Height);
                        g.DrawImage(posPolter[iZoomMap].symbol.Bitmap, destRect, srcRect, GraphicsUnit.Pixel);
                    }
                    else if (posPolter[iZoomMap].symbol.Form == SymbolForm.Dreieck)
                    {
                        Point[] p = new Point[3];
                        p[0] = new Point(X + posPolter[iZoomMap].symbol.Size / 2, Y);
                        p[1] = new Point(X, Y + posPolter[iZoomMap].symbol.Size);
                        p[2] = new Point(X + posPolter[iZoomMap].symbol.Size, Y + posPolter[iZoomMap].symbol.Size);
                        g.FillPolygon(new SolidBrush(KoordFarbe), p);
                        g.DrawPolygon(new Pen(Color.Black, 2), p);
                    }
                    else if (posPolter[iZoomMap].symbol.Form == SymbolForm.Quadrat)
                    {
                        g.FillRectangle(new SolidBrush(KoordFarbe), X + 1, Y + 1, posPolter[iZoomMap].symbol.Size - 2, posPolter[iZoomMap].symbol.Size - 2);
                        g.DrawRectangle(new Pen(Color.Black, 2), X, Y, posPolter[iZoomMap].symbol.Size, posPolter[iZoomMap].symbol.Size);
                    }
                    else
                    {
                        g.FillEllipse(new SolidBrush(KoordFarbe), X, Y, posPolter[iZoomMap].symbol.Size, posPolter[iZoomMap].symbol.Size);
                        g.DrawEllipse(new Pen(Color.Black, 2), X, Y, posPolter[iZoomMap].symbol.Size, posPolter[iZoomMap].symbol.Size);
                    }
                }
            }
            catch (Exception ex)
            {
                // Overlay errors are only written to the console; the tiles already drawn are kept
                // and the bitmap is still returned.
                Console.WriteLine(ex.Message);
            }

            g.Dispose();
            Cursor.Current = Cursors.Default;
            label1.Visible = false;
            return bmp;
        }

        /// <summary>
        /// Renders the whole surface but copies only rect into panel1's current background image,
        /// which must already exist, and invalidates just that area; the scale panel is not
        /// updated.
        /// </summary>
        public void Paint(Rectangle rect)
        {
            Image imgBackground = GetBackgroundImage();

            // von der gesamten Karte nur den gewünschten Ausschnitt für den aktiven zeichnen
            Image imgMap = new Bitmap(rect.Width, rect.Height);
            Graphics imgMapG = Graphics.FromImage(imgMap);
            // The requested part is first copied into a bitmap of rect's size and then drawn at
            // the same place in the panel image.
            imgMapG.DrawImage(imgBackground, new Rectangle(0, 0, rect.Width, rect.Height), rect, GraphicsUnit.Pixel);
            imgMapG.Dispose();
            imgMapG = Graphics.FromImage(panel1.BackgroundImage);
            imgMapG.DrawImage(imgMap, rect, new Rectangle(0, 0, rect.Width, rect.Height), GraphicsUnit.Pixel);
            imgMapG.Dispose();
            panel1.Invalidate(rect);
            if (BitmapCreated != null) BitmapCreated(this, null);
        }

        /// <summary>
        /// 
        /// </summary>
        public void Paint()
        {
            // Does nothing before AddMap or while bPaint is false.
            if (strMapName == null) return;
            if (bPaint == false) return;
            Image imgOld = panel1.BackgroundImage;
            // The new image is set before the old one is disposed, so the panel never shows a
            // disposed image.
            panel1.BackgroundImage = GetBackgroundImage();
            if (imgOld != null) imgOld.Dispose();
            panel2.Visible = bShowScale;
            PositionScale();
            if (BitmapCreated != null) BitmapCreated(this, null);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private int CalculatePixels(long meters, int width)
        {
            // dSourcePixels is the number of source pixels across width, and dGroundCm is the same
            // span in ground centimetres. The result reduces to meters * 100 * iDpi / (2.54 *
            // lScale), so width cancels out. Example: 1000 m at 1:25000 and 96 dpi gives 9600000 /
            // 63500 = 151 px.
            double dSourcePixels = iMapWidthPx[0] / (iMapWidthCm[0] / ((width / iDpi) * 2.54 * lScale));
            double dGroundCm = (dSourcePixels * iMapWidthCm[0] / iMapWidthPx[0]);
            return ((int)(meters * 100 * width / dGroundCm));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                // Finds the highest step at or below lScale and moves to the next larger scale
                // number. With steps 10000..100000: 25000 becomes 50000, 30000 becomes 50000, and
                // below every step the first step is used. At 100000 the index passes the end and
                // the empty catch leaves everything unchanged.
                int i = lStufen.Length - 1;
                for (; i >= 0; i--)
                    if (lStufen[i] <= lScale)
                    { break; }
                lScale = lStufen[i + 1];

                SetZoomMap();

                // With bZoomActPosition false the view recenters on posPolter[0], the point set by
                // PolterAdd.
                if (!bZoomActPosition)
                    posCenter[0] = posPolter[0];

                if (!bZoomActPosition)
                    CenterScrollbars();

                Paint();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                // Finds the first step at or above lScale and moves to the one below it: 25000
                // becomes 10000 and 30000 becomes 25000. At 10000 the index -1 throws and nothing
                // changes; above every step the largest step is used.
                int i = 0;
                for (; i < lStufen.Length; i++)
                    if (lStufen[i] >= lScale)
                    { break; }
                lScale = lStufen[i - 1];

                SetZoomMap();

                if (!bZoomActPosition)
                    posCenter[0] = posPolter[0];

                if (!bZoomActPosition)
                    CenterScrollbars();

                Paint();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pixX"></param>
        /// <param name="pixY"></param>
        /// <returns></returns>
        public double KoordFromPixX(double pixX, double pixY)
        {
            // Turns a map 0 pixel into map coordinates (x = origin + px × pixel width, y = origin
            // - py × pixel height) and then into WGS84 according to zonenumber[0]: 0 is already
            // degrees, 1 Web Mercator, 2 to 5 DHDN Gauss, others UTM. Example: origin 500000, 0.5
            // m per pixel, px 1000 gives easting 500500.
            Position UrsprungWgs;

            if (zonenumber[0] == 0)
                UrsprungWgs = new Position(new Longitude(dUtmX[0] + pixX * dPixelWidth[0]), new Latitude(dUtmY[0] - pixY * dPixelHeight[0]));
            else if (zonenumber[0] == 1)
                UrsprungWgs = WebToWgs(dUtmX[0] + pixX * dPixelWidth[0], dUtmY[0] - pixY * dPixelHeight[0]);
            else if (zonenumber[0] >= 2 && zonenumber[0] <= 5)
                UrsprungWgs = GkToWgs(dUtmX[0] + pixX * dPixelWidth[0], dUtmY[0] - pixY * dPixelHeight[0], zonenumber[0]);
            else
                UrsprungWgs = UtmToWgs(zoneletter[0], zonenumber[0], dUtmX[0] + pixX * dPixelWidth[0], dUtmY[0] - pixY * dPixelHeight[0]);

            return UrsprungWgs.Longitude.DecimalDegrees;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pixX"></param>
        /// <param name="pixY"></param>
        /// <returns></returns>
        public double KoordFromPixY(double pixX, double pixY)
        {
            // Same conversion as KoordFromPixX, returning the latitude instead.
            Position UrsprungWgs;

            if (zonenumber[0] == 0)
                UrsprungWgs = new Position(new Longitude(dUtmX[0] + pixX * dPixelWidth[0]), new Latitude(dUtmY[0] - pixY * dPixelHeight[0]));
            else if (zonenumber[0] == 1)
                UrsprungWgs = WebToWgs(dUtmX[0] + pixX * dPixelWidth[0], dUtmY[0] - pixY * dPixelHeight[0]);
            else if (zonenumber[0] >= 2 && zonenumber[0] <= 5)
                UrsprungWgs = GkToWgs(dUtmX[0] + pixX * dPixelWidth[0], dUtmY[0] - pixY * dPixelHeight[0], zonenumber[0]);
            else
                UrsprungWgs = UtmToWgs(zoneletter[0], zonenumber[0], dUtmX[0] + pixX * dPixelWidth[0], dUtmY[0] - pixY * dPixelHeight[0]);

            return UrsprungWgs.Latitude.DecimalDegrees;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pix"></param>
        /// <param name="iMap"></param>
        /// <returns></returns>
        public double PixToAbsX(double pix, int iMap)
        {
            // Koordinaten in Abhängigkeit zum aktuellen Zoom
            return (posCorner[iMap].X + (pix / (iWholeWidth / dPixelsX[iMap])));
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="pix"></param>
        /// <param name="iMap"></param>
        /// <returns></returns>
        public double PixToAbsY(double pix, int iMap)
        {
            // Koordinaten in Abhängigkeit zum aktuellen Zoom
            return (posCorner[iMap].Y + (pix / (iWholeHeight / dPixelsY[iMap])));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="abs"></param>
        /// <param name="iMap"></param>
        /// <returns></returns>
        public double AbsToPixX(double abs, int iMap)
        {
            // Pixelwerte in Abhängigkeit zum aktuellen Zoom
            return ((abs - posCorner[iMap].X) * (iWholeWidth / dPixelsX[iMap]));
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="abs"></param>
        /// <param name="iMap"></param>
        /// <returns></returns>
        public double AbsToPixY(double abs, int iMap)
        {
            // Pixelwerte in Abhängigkeit zum aktuellen Zoom
            return ((abs - posCorner[iMap].Y) * (iWholeHeight / dPixelsY[iMap]));
        }

        #region Mouse Event Handling
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void panel1_MouseUp(object sender, MouseEventArgs e)
        {
            // A release without a recorded press on panel1 is ignored.
            if (!bMouseDown) return;
            bMouseDown = false;

            if (strMapPath == null)
                return;

            // A panel drag just ended: the panel's offset, converted to source pixels, is
            // subtracted from the center. Dragging the panel 100 px left moves the view right by
            // 100 screen pixels' worth of source pixels.
            if (bPanelDragDrop)
            {
                bPanelDragDrop = false;
                posCenter[0].X = posCenter[0].X - (PixToAbsX(panel1.Left, 0) - posCorner[0].X);
                posCenter[0].Y = posCenter[0].Y - (PixToAbsY(panel1.Top, 0) - posCorner[0].Y);

                if (strMapName == null) return;
                if (bPaint == false) return;
                // The new background is rendered while the dragged panel is still offset, and only
                // then is the panel moved back to 0, 0.
                Image imgBackground = GetBackgroundImage();
                Image imgOld = panel1.BackgroundImage;
                ClearMap();
                panel1.Left = 0;
                panel1.Top = 0;
                panel1.BackgroundImage = imgBackground;
                if (imgOld != null) imgOld.Dispose();
                panel2.Visible = bShowScale;
                PositionScale();
                if (BitmapCreated != null) BitmapCreated(this, null);
                return;
            }

            bool bReDraw = false;
            // With no active point or text label, a release either drags a label, clears the
            // marked point, or pans the map.
            if (!bActivePolter && !bActiveText)
            {
                if (bCanMove)
                {
                    // The first point label containing the press point moves by the drag distance
                    // if the mouse moved more than iTouch on either axis.
                    for (int p = 0; p < posPolter1.Length; p++)
                        if (iMouseDownX >= posPolter1[p].rect.Left && iMouseDownX <= posPolter1[p].rect.Right && iMouseDownY >= posPolter1[p].rect.Top && iMouseDownY <= posPolter1[p].rect.Bottom)
                        {
                            if (Math.Abs(iMouseDownX - e.X) > iTouch || Math.Abs(iMouseDownY - e.Y) > iTouch)
                            {
                                posPolter1[p].text_X += (e.X - iMouseDownX);
                                posPolter1[p].text_Y += (e.Y - iMouseDownY);
                                bReDraw = true;
                            }
                            break;
                        }

                    // A text label moves its anchor instead: the X - corner + PixToAbsX(dx) form
                    // adds dx converted to source pixels. A point label and a text label under the
                    // same press can both move.
                    for (int p = 0; p < posText.Length; p++)
                        if (iMouseDownX >= posText[p].rect.Left && iMouseDownX <= posText[p].rect.Right && iMouseDownY >= posText[p].rect.Top && iMouseDownY <= posText[p].rect.Bottom)
                        {
                            if (Math.Abs(iMouseDownX - e.X) > iTouch || Math.Abs(iMouseDownY - e.Y) > iTouch)
                            {
                                posText[p].X = posText[p].X - posCorner[0].X + PixToAbsX((e.X - iMouseDownX), 0);
                                posText[p].Y = posText[p].Y - posCorner[0].Y + PixToAbsY((e.Y - iMouseDownY), 0);
                                bReDraw = true;
                            }
                            break;
                        }
                }

                if (bReDraw)
                {
                    Paint();
                    return;
                }

                // A move below iTouch on both axes counts as a click and clears the marked point.
                // A move of exactly iTouch neither drags a label (which needs more than iTouch)
                // nor counts as a click, so it pans.
                if (Math.Abs(iMouseDownX - e.X) < iTouch && Math.Abs(iMouseDownY - e.Y) < iTouch)
                {
                    if (iMarkPolter != -1)
                    {
                        iMarkPolter = -1;
                        Paint();
                    }
                }
                else
                {
                    // Panning moves the center opposite to the drag, so the map follows the mouse:
                    // dragging 100 px right moves the center left by 100 screen pixels' worth of
                    // source pixels.
                    posCenter[0].X = posCenter[0].X - posCorner[0].X + PixToAbsX((iMouseDownX - e.X), 0);
                    posCenter[0].Y = posCenter[0].Y - posCorner[0].Y + PixToAbsY((iMouseDownY - e.Y), 0);
                    Paint();
                }
            }

            // The release position is reported in WGS84 from the current corner, which a pan above
            // has already changed.
            Position posKoordinaten;
            if (zonenumber[0] == 0)
                posKoordinaten = new Position(new Longitude(dUtmX[0] + PixToAbsX(e.X, 0) * dPixelWidth[0]), new Latitude(dUtmY[0] - PixToAbsY(e.Y, 0) * dPixelHeight[0]));
            else if (zonenumber[0] == 1)
                posKoordinaten = WebToWgs(dUtmX[0] + PixToAbsX(e.X, 0) * dPixelWidth[0], dUtmY[0] - PixToAbsY(e.Y, 0) * dPixelHeight[0]);
            else if (zonenumber[0] >= 2 && zonenumber[0] <= 5)
                posKoordinaten = GkToWgs(dUtmX[0] + PixToAbsX(e.X, 0) * dPixelWidth[0], dUtmY[0] - PixToAbsY(e.Y, 0) * dPixelHeight[0], zonenumber[0]);
            else
                posKoordinaten = UtmToWgs(zoneletter[0], zonenumber[0], dUtmX[0] + PixToAbsX(e.X, 0) * dPixelWidth[0], dUtmY[0] - PixToAbsY(e.Y, 0) * dPixelHeight[0]);

            if (GeoViewerMouseUp != null) GeoViewerMouseUp(this, new GeoViewerEventArgs(null, posKoordinaten.Longitude.DecimalDegrees, posKoordinaten.Latitude.DecimalDegrees, null, e.X, e.Y, 0));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void panel1_MouseDown(object sender, MouseEventArgs e)
        {
            // The flag is set even before a map exists, but the press position is recorded only
            // afterwards.
            bMouseDown = true;

            if (strMapPath == null)
                return;

            iMouseDownX = e.X;
            iMouseDownY = e.Y;

            Position posKoordinaten;
            if (zonenumber[0] == 0)
                posKoordinaten = new Position(new Longitude(dUtmX[0] + PixToAbsX(e.X, 0) * dPixelWidth[0]), new Latitude(dUtmY[0] - PixToAbsY(e.Y, 0) * dPixelHeight[0]));
            else if (zonenumber[0] == 1)
                posKoordinaten = WebToWgs(dUtmX[0] + PixToAbsX(e.X, 0) * dPixelWidth[0], dUtmY[0] - PixToAbsY(e.Y, 0) * dPixelHeight[0]);
            else if (zonenumber[0] >= 2 && zonenumber[0] <= 5)
                posKoordinaten = GkToWgs(dUtmX[0] + PixToAbsX(e.X, 0) * dPixelWidth[0], dUtmY[0] - PixToAbsY(e.Y, 0) * dPixelHeight[0], zonenumber[0]);
            else
                posKoordinaten = UtmToWgs(zoneletter[0], zonenumber[0], dUtmX[0] + PixToAbsX(e.X, 0) * dPixelWidth[0], dUtmY[0] - PixToAbsY(e.Y, 0) * dPixelHeight[0]);

            // The scale is passed rounded to the nearest integer by adding 0.5 before the cast.
            if (GeoViewerMouseDown != null) GeoViewerMouseDown(this, new GeoViewerEventArgs(null, posKoordinaten.Longitude.DecimalDegrees, posKoordinaten.Latitude.DecimalDegrees, null, e.X, e.Y, (long)(lScale + 0.5)));
        }

        /// <summary>
        /// Path of the settings file that the Erstinitialisierung worker rewrites when the tile
        /// build ends.
        /// </summary>
        public string strIniPath
        {
            get
            {
                return strinipath;
            }
            set
            {
                strinipath = value;
            }
        }

        /// <summary>
        /// Directory where the worker writes status.txt.
        /// </summary>
        public string strPositionPath
        {
            get
            {
                return strpositionpath;
            }
            set
            {
                strpositionpath = value;
            }
        }


        /// <summary>
        /// 
        /// </summary>
        public static void Erstinitialisierung()
        {
            // Runs on its own thread and reaches everything through the static instance, including
            // the open GDAL rasters and the cache paths set by AddMap.
            Application.DoEvents();
            bool bChanged = true;
            int i = 0;

            // Each map's cache folder is deleted recursively first; errors such as a missing
            // folder are ignored.
            while (i < instance.strMapPath.Length)
            {
                try
                {
                    Directory.Delete(instance.strMapCache + Path.DirectorySeparatorChar + instance.strMapName[i], true);
                }
                catch
                { }
                i++;
            }

            // Every tile of every map is read and written row by row.
            for (int j = 0; j < instance.strMapPath.Length; j++)
            {
                for (int y = 0; y < (int)instance.iMatrixY[j]; y++)
                {
                    for (int x = 0; x < (int)instance.iMatrixX[j]; x++)
                    {
                        StreamWriter log;
                        //begin of file
                        log = new StreamWriter(instance.strPositionPath + Path.DirectorySeparatorChar + "status.txt");

                        //continue writing
                        log.WriteLine(string.Format("{0}", (int)((y * (float)(int)instance.iMatrixX[j] + x) / ((int)instance.iMatrixX[j] * (int)instance.iMatrixY[j]) * 100)));

                        //close stream
                        log.Close();

                        // The folder and file names must match those GetBackgroundImage builds for
                        // raster tiles: tile number y × columns + x, folder rounded down to a
                        // multiple of lMapCacheSplit, six digits each. With 20 columns, tile (5,
                        // 3) becomes 000000\000065.tif.
                        long lFolder = (((y * (int)instance.iMatrixX[j] + x) / instance.lMapCacheSplit) * instance.lMapCacheSplit);
                        Directory.CreateDirectory(instance.strMapCache + Path.DirectorySeparatorChar + instance.strMapName[j] + Path.DirectorySeparatorChar + String.Format("{0,6:000000}", lFolder));
                        string strPath = instance.strMapCache + Path.DirectorySeparatorChar + instance.strMapName[j] + Path.DirectorySeparatorChar + String.Format("{0,6:000000}{2}{1,6:000000}.tif", lFolder, (y * (int)instance.iMatrixX[j] + x), Path.DirectorySeparatorChar);

                        int lBreite = instance.iBlockWidth[j];
                        int lHoehe = instance.iBlockHeight[j];
                        // The last column and row are trimmed to the map size in pixels.
                        if (x * instance.iBlockWidth[j] + lBreite > instance.iMapWidthPx[j])
                            lBreite = (int)instance.iMapWidthPx[j] - x * instance.iBlockWidth[j];
                        if (y * instance.iBlockHeight[j] + lHoehe > instance.iMapHeightPx[j])
                            lHoehe = (int)instance.iMapHeightPx[j] - y * instance.iBlockHeight[j];

                        Bitmap imgFresh = instance.raster[j].ReadBlock(x * instance.iBlockWidth[j], y * instance.iBlockHeight[j], lBreite, lHoehe);
                        // Single-colour tiles are detected as in GetBackgroundImage but not
                        // written at all; later mode 2 painting skips missing files, so both cases
                        // draw nothing.
                        Color backColor = imgFresh.GetPixel(0, 0);
                        bool bUniColor = true;
                        for (int iFresh = 0; iFresh < imgFresh.Width; iFresh++)
                        {
                            for (int jFresh = 0; jFresh < imgFresh.Height; jFresh++)
                            {
                                if (backColor != imgFresh.GetPixel(iFresh, jFresh))
                                {
                                    bUniColor = false;
                                    break;
                                }

                            }
                            if (!bUniColor)
                            {
                                break;
                            }
                        }

                        if (!bUniColor)
                            imgFresh.Save(strPath, ImageFormat.Tiff);
                        imgFresh.Dispose();
                    }
                }
            }
            // Lines reading exactly "Erstinitialisierung=1" after trimming become
            // "Erstinitialisierung=2" in a .tmp copy that then replaces the settings file, so the
            // next AddMap reuses the stored georeference and tiles. Failures are ignored.
            if (bChanged)
            {
                try
                {
                    string strZeile;
                    string tmpf = instance.strIniPath + ".tmp";

                    StreamReader sr = new StreamReader(instance.strIniPath);
                    StreamWriter sw = new StreamWriter(tmpf, false, Encoding.UTF8);

                    strZeile = sr.ReadLine();
                    while (strZeile != null)
                    {
                        if (strZeile.Trim() == "Erstinitialisierung=1")
                            strZeile = "Erstinitialisierung=2";

                        sw.WriteLine(strZeile);
                        strZeile = sr.ReadLine();
                    }
                    sw.Close();
                    sr.Close();
                    File.Delete(instance.strIniPath);
                    File.Move(tmpf, instance.strIniPath);
                    File.Delete(tmpf);

                    // After all tiles, status.txt holds 999 in place of the last percentage.
                    sw = new StreamWriter(instance.strPositionPath + Path.DirectorySeparatorChar + "status.txt");
                    sw.Write("999");
                    sw.Close();
                }
                catch
                { }
            }
        }




        private void timer1_Tick(object sender, EventArgs e)
        {
            // One-shot: the timer turns itself off, then the control is enabled, sized and
            // scrolled to the middle.
            timer1.Enabled = false;
            this.Enabled = true;
            label1.Visible = false;
            CalcSize();
            CenterScrollbars();

            // The first paint still depends on bPaint inside Paint().
            if (bPaintOnInit)
            {
                Paint();
            }
        }

        private void CenterScrollbars()
        {
            // iWholeWidth / (iWholeWidth / iWidth) equals iWidth, so the position is (surface -
            // window) / 2: a 2000-px surface in an 800-px control scrolls to 600.
            if (VerticalScroll.Visible || HorizontalScroll.Visible)
                AutoScrollPosition = new Point(
                    iWholeWidth / 2 - (int)((iWholeWidth / ((float)iWholeWidth / iWidth)) / 2.0f),
                    iWholeHeight / 2 - (int)((iWholeHeight / ((float)iWholeHeight / iHeight)) / 2.0f));
        }

        private void button3_GotFocus(object sender, EventArgs e)
        {
            // Sends the focus back to the off-screen dummy button.
            btDummy.Focus();
        }

        /// <summary>
        /// Computes ((num + 15)² × 11) shifted left by 10 bits: 5 gives 20² = 400, then 4400, then
        /// 4505600.
        /// </summary>
        private long Crypt(long num)
        {
            num = num + 15;
            num = num * num;
            long num2 = num * 11;
            num2 <<= 10;
            return num2;
        }

        /// <summary>
        /// Reverses Crypt: shift right 10, require divisibility by 11, take the integer square root
        /// and subtract 15. 4505600 gives 4400, 400, 20, then 5; anything not divisible by 11 after
        /// the shift gives Int64.MaxValue.
        /// </summary>
        private long Decrypt(long num)
        {
            long num2 = num >> 10;

            if (num2 % 11 == 0)
                return ((int)Math.Sqrt(num2 / 11) - 15);
            else
                return Int64.MaxValue;
        }

        /// <summary>
        /// 
        /// </summary>
        public void SetZoomMap()
        {
            Console.WriteLine("GeoViewerControl: SetZoomMap()");
            // Without zoom maps every map is drawn, layered in index order.
            if (!bZoomMaps)
            { // unabhängig von Bereichsstufen
                iZoomMapStart = 0;
                iZoomMapEnd = strMapPath.Length;
            }
            else
            {
                // With zoom maps lScale must equal one of the steps exactly. Otherwise iNum
                // reaches lStufen.Length and the lookup throws; SetZoom and PerformAutoScale can
                // produce such a scale.
                int iNum = 0;
                for (; iNum < lStufen.Length; iNum++)
                    if (lStufen[iNum] == lScale)
                    { break; }

                // The first map whose name equals that step's entry becomes the only one drawn; if
                // none matches, the range keeps its previous value.
                for (int iMap = 0; iMap < strMapName.Length; iMap++)
                    if (strZoomMaps[iNum] == strMapName[iMap])
                    {
                        iZoomMapStart = iMap;
                        iZoomMapEnd = iMap + 1;
                        break;
                    }
            }

            if (GeoViewerScaleChanged != null) GeoViewerScaleChanged(this, new GeoViewerEventArgs(null, 0, 0, null, 0, 0, (long)(lScale + 0.5)));
        }
        #region Rad-Event
        private void MyOnMouseWheel(MouseEventArgs e)
        {
            // A negative wheel delta (wheel turned toward the user) selects the next larger scale
            // number through button1_Click, and a positive delta the next smaller through
            // button2_Click.
            if (e.Delta < 0)
                button1_Click(null, null);
            if (e.Delta > 0)
                button2_Click(null, null);
        }

        public static class MouseWheelHandler
        {
            public static void Add(Control ctrl, Action<MouseEventArgs> onMouseWheel)
            {
                // The filter is application-wide and is removed again when the control is
                // disposed.
                if (ctrl == null || onMouseWheel == null) throw new ArgumentNullException();

                MouseWheelMessageFilter filter = new MouseWheelMessageFilter(ctrl, onMouseWheel);
                Application.AddMessageFilter(filter);
                ctrl.Disposed += (s, e) => Application.RemoveMessageFilter(filter);
            }

            /// <summary>Filters the mouse wheel event for a specific control. This is required because when scrolling over an unfocused control, the OS sends the scroll message to the focused control.</summary>
            private class MouseWheelMessageFilter : IMessageFilter
            {
                private readonly Control _ctrl;
                private readonly Action<MouseEventArgs> _onMouseWheel;

                public MouseWheelMessageFilter(Control ctrl, Action<MouseEventArgs> onMouseWheel)
                {
                    _ctrl = ctrl;
                    _onMouseWheel = onMouseWheel;
                }

                /// <summary>Determines whether the Message is WM_MOUSEWHEEL destined for the control.</summary>
                public bool PreFilterMessage(ref Message m)
                {
                    // 0x20A is WM_MOUSEWHEEL. Its lParam carries the screen x in the low 16 bits
                    // and the screen y in the next 16.
                    Control parentCtrl = _ctrl.Parent;
                    if (parentCtrl != null && m.Msg == 0x20A)
                    {
                        // get the window under the mouse coordinates, this can be an unfocused control
                        Point screenCoord = new Point((int)m.LParam.ToInt64() & 0xffff, (int)m.LParam.ToInt64() >> 16);
                        Point clientCoord = _ctrl.PointToClient(screenCoord);

                        // The wheel message is taken only when the pointer is over this control
                        // and no sibling covers it there.
                        if (_ctrl.ClientRectangle.Contains(clientCoord) && _ctrl == parentCtrl.GetChildAtPoint(parentCtrl.PointToClient(screenCoord)))
                        {
                            // scroll if the window under the mouse is the control
                            int wParam = (int)m.WParam.ToInt64();
                            // The low word of wParam holds the button flags: 0x1 left, 0x2 right,
                            // 0x10 middle, 0x20 and 0x40 the extra buttons.
                            Func<int, MouseButtons, MouseButtons> translateButtons = (int flag, MouseButtons button) => ((wParam & flag) == flag) ? button : 0;
                            MouseButtons mouseButtons = translateButtons(0x001, MouseButtons.Left) | translateButtons(0x010, MouseButtons.Middle) | translateButtons(0x002, MouseButtons.Right) | translateButtons(0x020, MouseButtons.XButton1) | translateButtons(0x040, MouseButtons.XButton2);
                            // The shift keeps the sign, so wParam 0xFF880000 gives a delta of
                            // -120, one notch toward the user.
                            int delta = wParam >> 16;

                            MouseEventArgs e = new MouseEventArgs(mouseButtons, 0, clientCoord.X, clientCoord.Y, delta);
                            _onMouseWheel(e);

                            // stop the message from passing to the active control
                            return true;
                        }
                    }
                    // Returning true swallows the message so the focused control does not scroll
                    // as well; any other message passes on.
                    return false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Sets the symbol and font used to draw the PolterAdd point. It needs the arrays from
        /// AddMap and must run before that point is painted.
        /// </summary>
        public void ActivePoint(Symbol symbol, Font font)
        {
            // Ursprüngliche Positionen immer gleich Symbolmitte mit rechtem Textversatz
            posPolter[0].text_X = symbol.Size + 3;
            posPolter[0].text_Y = -1 * symbol.Size;
            // posCenter[0] gets the same symbol and font, so that zooming with bZoomActPosition
            // false, which copies posPolter[0] into posCenter[0], keeps consistent values.
            posPolter[0].count = 0;
            posPolter[0].index = 0;
            posPolter[0].symbol = symbol;
            posPolter[0].font = font;

            // Ursprüngliche Positionen immer gleich Symbolmitte mit rechtem Textversatz
            posCenter[0].text_X = symbol.Size + 3;
            posCenter[0].text_Y = -1 * symbol.Size;
            posCenter[0].count = 0;
            posCenter[0].index = 0;
            posCenter[0].symbol = symbol;
            posCenter[0].font = font;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="XKoord"></param>
        /// <param name="YKoord"></param>
        /// <returns></returns>
        public bool PolterAdd(double XKoord, double YKoord)
        {
            if (strMapPath == null)
            {
                return false;
            }

            // The coordinates are WGS84 longitude and latitude, converted into map 0 pixels by the
            // inverse of the dispatch in KoordFromPixX. Example for zone 0: origin 10.0 and
            // 2.5e-05 degrees per pixel put longitude 10.05 at pixel 2000.
            Position posKoordinaten = new Position((Longitude)XKoord, (Latitude)YKoord);
            if (zonenumber[0] == 0)
            {// da Koordinate in WGS84
                posPolter[0].X = (posKoordinaten.Longitude.DecimalDegrees - dUtmX[0]) / dPixelWidth[0];
                posPolter[0].Y = (dUtmY[0] - posKoordinaten.Latitude.DecimalDegrees) / dPixelHeight[0];
            }
            else if (zonenumber[0] == 1)
            {
                WgsToWeb(posKoordinaten, out easting, out northing);
                posPolter[0].X = (easting - dUtmX[0]) / dPixelWidth[0];
                posPolter[0].Y = (dUtmY[0] - northing) / dPixelHeight[0];
            }
            else if (zonenumber[0] >= 2 && zonenumber[0] <= 5)
            {
                WgsToGk(posKoordinaten, out easting, out northing, zonenumber[0]);
                posPolter[0].X = (easting - dUtmX[0]) / dPixelWidth[0];
                posPolter[0].Y = (dUtmY[0] - northing) / dPixelHeight[0];
            }
            else
            {
                WgsToUtm(posKoordinaten, zonenumber[0], out easting, out northing);
                posPolter[0].X = (easting - dUtmX[0]) / dPixelWidth[0];
                posPolter[0].Y = (dUtmY[0] - northing) / dPixelHeight[0];
            }

            posPolter[0].XKoord = XKoord;
            posPolter[0].YKoord = YKoord;
            posPolter[0].count = 1;

            // From now on the point is drawn on every paint, and zooming recenters on it.
            bShowPolter = true;

            bZoomActPosition = false;
            Paint();

            return true;
        }

        /// <summary>
        /// Grows posPolter1 by range empty entries and returns the old length, which is the first
        /// new index. With 3 points and range 5 the array becomes 8 long and the call returns 3, so
        /// PointAddNoPaint can fill indices 3 to 7.
        /// </summary>
        public long PointAddRange(long range)
        {
            long i = posPolter1.Length;
            position[] tmp = new position[posPolter1.Length + range];
            for (int j = 0; j < posPolter1.Length; j++)
                tmp[j] = posPolter1[j];
            posPolter1 = tmp;
            return i;
        }

        /// <summary>
        /// Same growth for text labels, returning the first new index.
        /// </summary>
        public long LabelAddRange(long range)
        {
            long i = posText.Length;
            position[] tmp = new position[posText.Length + range];
            for (int j = 0; j < posText.Length; j++)
                tmp[j] = posText[j];
            posText = tmp;
            return i;
        }

        private bool PointAddBase(long index, string ID, double XKoord, double YKoord, Symbol symbol, string text, System.Drawing.Font font, int category)
        {
            if (strMapPath == null)
            {
                return false;
            }

            // Longitudes outside ±180 and latitudes outside ±90 are rejected, as is an index past
            // the end; -1 appends one slot, and any other negative index passes these tests and
            // fails at the array access.
            if (XKoord < -180 || XKoord > 180 || YKoord < -90 || YKoord > 90)
                return false;

            else if (index > posPolter1.Length - 1)
                return false;

            else
            {
                if (index == -1)
                    index = PointAddRange(1);

                Position posKoordinaten = new Position((Longitude)XKoord, (Latitude)YKoord);
                if (zonenumber[0] == 0)
                {
                    posPolter1[index].X = (posKoordinaten.Longitude.DecimalDegrees - dUtmX[0]) / dPixelWidth[0];
                    posPolter1[index].Y = (dUtmY[0] - posKoordinaten.Latitude.DecimalDegrees) / dPixelHeight[0];
                }
                else if (zonenumber[0] == 1)
                {
                    WgsToWeb(posKoordinaten, out easting, out northing);
                    posPolter1[index].X = (easting - dUtmX[0]) / dPixelWidth[0];
                    posPolter1[index].Y = (dUtmY[0] - northing) / dPixelHeight[0];
                }
                else if (zonenumber[0] >= 2 && zonenumber[0] <= 5)
                {
                    WgsToGk(posKoordinaten, out easting, out northing, zonenumber[0]);
                    posPolter1[index].X = (easting - dUtmX[0]) / dPixelWidth[0];
                    posPolter1[index].Y = (dUtmY[0] - northing) / dPixelHeight[0];
                }
                else
                {
                    WgsToUtm(posKoordinaten, zonenumber[0], out easting, out northing);
                    posPolter1[index].X = (easting - dUtmX[0]) / dPixelWidth[0];
                    posPolter1[index].Y = (dUtmY[0] - northing) / dPixelHeight[0];
                }

                posPolter1[index].ID = ID;
                posPolter1[index].text = text;
                // The default text offset is set only when a symbol is given; without one the
                // entry keeps its earlier offsets until the next layout pass resets them.
                if (symbol != null)
                {
                    posPolter1[index].text_X = symbol.Size + 3;
                    posPolter1[index].text_Y = -1 * symbol.Size;
                }
                posPolter1[index].symbol = symbol;
                posPolter1[index].count = 0;
                posPolter1[index].index = 0;
                posPolter1[index].font = font;
                posPolter1[index].XKoord = XKoord;
                posPolter1[index].YKoord = YKoord;
                posPolter1[index].category = category;
                posPolter1[index].linecolor = Color.Black;
                posPolter1[index].linewidth = 1;

                return true;
            }
        }

        /// <summary>
        /// Adds one point at the end and repaints. For batches, PointAddRange plus the NoPaint
        /// overloads and one final Paint avoid a repaint per point.
        /// </summary>
        public bool PointAdd(string ID, double XKoord, double YKoord, Symbol symbol, string text, Font font)
        {
            if (PointAddBase(-1, ID, XKoord, YKoord, symbol, text, font, 0))
            {
                Paint();
                return true;
            }
            return false;
        }

        public bool PointAdd(string ID, double XKoord, double YKoord, Symbol symbol, string text, Font font, int category)
        {
            if (PointAddBase(-1, ID, XKoord, YKoord, symbol, text, font, category))
            {
                Paint();
                return true;
            }
            return false;
        }

        public bool PointAddNoPaint(long index, string ID, double XKoord, double YKoord, Symbol symbol, string text, Font font)
        {
            return PointAddBase(index, ID, XKoord, YKoord, symbol, text, font, 0);
        }

        public bool PointAddNoPaint(long index, string ID, double XKoord, double YKoord, Symbol symbol, string text, Font font, int category)
        {
            return PointAddBase(index, ID, XKoord, YKoord, symbol, text, font, category);
        }

        private bool LabelAddBase(long index, string ID, double XKoord, double YKoord, string text, Font font)
        {
            if (strMapPath == null)
            {
                return false;
            }

            if (XKoord < -180 || XKoord > 180 || YKoord < -90 || YKoord > 90)
                return false;

            else if (index > posText.Length - 1)
                return false;

            else
            {
                // -1 appends one slot; other checks match PointAddBase.
                if (index == -1)
                    index = LabelAddRange(1);

                Position posKoordinaten = new Position((Longitude)XKoord, (Latitude)YKoord);
                if (zonenumber[0] == 0)
                {
                    posText[index].X = (posKoordinaten.Longitude.DecimalDegrees - dUtmX[0]) / dPixelWidth[0];
                    posText[index].Y = (dUtmY[0] - posKoordinaten.Latitude.DecimalDegrees) / dPixelHeight[0];
                }
                else if (zonenumber[0] == 1)
                {
                    WgsToWeb(posKoordinaten, out easting, out northing);
                    posText[index].X = (easting - dUtmX[0]) / dPixelWidth[0];
                    posText[index].Y = (dUtmY[0] - northing) / dPixelHeight[0];
                }
                else if (zonenumber[0] >= 2 && zonenumber[0] <= 5)
                {
                    WgsToGk(posKoordinaten, out easting, out northing, zonenumber[0]);
                    posText[index].X = (easting - dUtmX[0]) / dPixelWidth[0];
                    posText[index].Y = (dUtmY[0] - northing) / dPixelHeight[0];
                }
                else
                {
                    WgsToUtm(posKoordinaten, zonenumber[0], out easting, out northing);
                    posText[index].X = (easting - dUtmX[0]) / dPixelWidth[0];
                    posText[index].Y = (dUtmY[0] - northing) / dPixelHeight[0];
                }

                posText[index].ID = ID;
                posText[index].text = text;
                // Text labels start with no offset, so the text begins at the anchor point.
                posText[index].text_X = 0;
                posText[index].text_Y = 0;
                posText[index].count = 0;
                posText[index].index = 0;
                posText[index].font = font;
                posText[index].XKoord = XKoord;
                posText[index].YKoord = YKoord;

                return true;
            }
        }

        public bool LabelAdd(string ID, double XKoord, double YKoord, string text, Font font)
        {
            if (LabelAddBase(-1, ID, XKoord, YKoord, text, font))
            {
                Paint();
                return true;
            }
            return false;
        }

        public bool LabelAddNoPaint(long index, string ID, double XKoord, double YKoord, string text, Font font)
        {
            return LabelAddBase(index, ID, XKoord, YKoord, text, font);
        }

        /// <summary>
        /// Builds an XML string with one Point element per posPolter1 entry and then one Label
        /// element per posText entry, each holding ID, Longitude, Latitude and Text.
        /// </summary>
        public string GetElements()
        {
            XmlDocument doc = new XmlDocument();
            XmlNode node;
            XmlElement p = doc.CreateElement("GeoViewer");
            doc.AppendChild(p);
            node = doc.SelectSingleNode("GeoViewer");

            for (int iList = 0; iList < 2; iList++)
            {
                int lMaxElements;
                if (iList == 0)
                    lMaxElements = posPolter1.Length;
                else
                    lMaxElements = posText.Length;

                for (int i = 0; i < lMaxElements; i++)
                {
                    position posTmp;
                    if (iList == 0)
                    {
                        posTmp = posPolter1[i];
                        p = doc.CreateElement("Point");
                    }
                    else
                    {
                        posTmp = posText[i];
                        p = doc.CreateElement("Label");
                    }

                    XmlElement p2 = doc.CreateElement("ID");
                    p2.InnerText = posTmp.ID;
                    p.AppendChild(p2);

                    // Coordinates are recomputed from the stored pixel positions, not taken from
                    // XKoord and YKoord, so a label moved by dragging reports its new anchor.
                    Position posKoordinaten;
                    if (zonenumber[0] == 0)
                        posKoordinaten = new Position(new Longitude(dUtmX[0] + posTmp.X * dPixelWidth[0]), new Latitude(dUtmY[0] - posTmp.Y * dPixelHeight[0]));
                    else if (zonenumber[0] == 1)
                        posKoordinaten = WebToWgs(dUtmX[0] + posTmp.X * dPixelWidth[0], dUtmY[0] - posTmp.Y * dPixelHeight[0]);
                    else if (zonenumber[0] >= 2 && zonenumber[0] <= 5)
                        posKoordinaten = GkToWgs(dUtmX[0] + posTmp.X * dPixelWidth[0], dUtmY[0] - posTmp.Y * dPixelHeight[0], zonenumber[0]);
                    else
                        posKoordinaten = UtmToWgs(zoneletter[0], zonenumber[0], dUtmX[0] + posTmp.X * dPixelWidth[0], dUtmY[0] - posTmp.Y * dPixelHeight[0]);
                    XmlElement p3 = doc.CreateElement("Longitude");
                    // The current-culture number text has any comma turned into a dot, so a German
                    // decimal separator comes out as "10.05".
                    p3.InnerText = posKoordinaten.Longitude.DecimalDegrees.ToString().Replace(',', '.');
                    p.AppendChild(p3);

                    XmlElement p5 = doc.CreateElement("Latitude");
                    p5.InnerText = posKoordinaten.Latitude.DecimalDegrees.ToString().Replace(',', '.');
                    p.AppendChild(p5);

                    XmlElement p7 = doc.CreateElement("Text");
                    p7.InnerText = posTmp.text;
                    p.AppendChild(p7);

                    node.AppendChild(p);
                }
            }
            return doc.InnerXml;
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool PerformAutoScale()
        {
            // Fits the view to the category-0 points only.
            return PerformAutoScale(false);
        }

        public bool PerformAutoScale(bool bAll)
        {
            if (strMapPath == null)
            {
                return false;
            }

            // CalcSize refreshes iWidth and iHeight, which the scale calculation below uses.
            CalcSize();

            double lNeuScale = lDefScale;

            position ulUrsprung = new position();
            position urUrsprung = new position();
            ulUrsprung.X = posCenter[0].X;
            ulUrsprung.Y = posCenter[0].Y;

            urUrsprung.X = posCenter[0].X;
            urUrsprung.Y = posCenter[0].Y;

            int iCount = 0;
            // Builds the bounding box, in map 0 pixels, of the selected points; the
            // non-short-circuit | makes bAll include every category.
            for (int i = 0; i < posPolter1.Length; i++)
            {
                if (posPolter1[i].category == 0 | bAll)
                {
                    if (iCount == 0)
                    {
                        ulUrsprung.X = posPolter1[i].X;
                        ulUrsprung.Y = posPolter1[i].Y;
                        urUrsprung.X = posPolter1[i].X;
                        urUrsprung.Y = posPolter1[i].Y;
                    }
                    else
                    {
                        if (posPolter1[i].X < ulUrsprung.X)
                            ulUrsprung.X = posPolter1[i].X;
                        if (posPolter1[i].Y < ulUrsprung.Y)
                            ulUrsprung.Y = posPolter1[i].Y;
                        if (posPolter1[i].X > urUrsprung.X)
                            urUrsprung.X = posPolter1[i].X;
                        if (posPolter1[i].Y > urUrsprung.Y)
                            urUrsprung.Y = posPolter1[i].Y;
                    }
                    iCount++;
                }
            }

            if (iCount > 0)
            {
                // The view and the PolterAdd point both move to the middle of the box.
                posCenter[0].X = (ulUrsprung.X + urUrsprung.X) / 2;
                posCenter[0].Y = (ulUrsprung.Y + urUrsprung.Y) / 2;
                posPolter[0].X = posCenter[0].X;
                posPolter[0].Y = posCenter[0].Y;

                double Abstand = urUrsprung.X - ulUrsprung.X;
                double Hoehe = urUrsprung.Y - ulUrsprung.Y;

                // Box pixels × centimetres per pixel ÷ control width × dpi ÷ 2.54 is the scale
                // denominator that fits the box across the control. Example: 2000 px at 50 cm per
                // pixel on an 800-px control at 96 dpi gives 4724, plus 15% gives 5433, which is
                // then raised to lDefScale.
                double lPixWidthX = Abstand * iMapWidthCm[0] / iMapWidthPx[0] / iWidth * iDpi / 2.54;
                double lPixWidthY = Hoehe * iMapHeightCm[0] / iMapHeightPx[0] / iHeight * iDpi / 2.54;
                if (lPixWidthX > lPixWidthY)
                    lNeuScale = lPixWidthX;
                else
                    lNeuScale = lPixWidthY;

                // The 15% margin keeps edge points off the border; the long cast drops the
                // fraction, and the default scale is the lower limit.
                lNeuScale = (long)(lNeuScale + lNeuScale * 0.15);
                if (lNeuScale < lDefScale)
                    lNeuScale = lDefScale;
            }

            // With no selected points the scale returns to lDefScale and the center stays where it
            // was.
            lScale = lNeuScale;

            SetZoomMap();

            CenterScrollbars();

            Paint();
            return true;
        }

        public bool PerformMoveToCenter(double XKoord, double YKoord)
        {
            if (strMapPath == null)
            {
                return false;
            }

            // Moves map 0's center to the given WGS84 position; the other maps follow on the next
            // paint.
            Position posKoordinaten = new Position((Longitude)XKoord, (Latitude)YKoord);
            if (zonenumber[0] == 0)
            {
                posCenter[0].X = (posKoordinaten.Longitude.DecimalDegrees - dUtmX[0]) / dPixelWidth[0];
                posCenter[0].Y = (dUtmY[0] - posKoordinaten.Latitude.DecimalDegrees) / dPixelHeight[0];
            }
            else if (zonenumber[0] == 1)
            {
                WgsToWeb(posKoordinaten, out easting, out northing);
                posCenter[0].X = (easting - dUtmX[0]) / dPixelWidth[0];
                posCenter[0].Y = (dUtmY[0] - northing) / dPixelHeight[0];
            }
            else if (zonenumber[0] >= 2 && zonenumber[0] <= 5)
            {
                WgsToGk(posKoordinaten, out easting, out northing, zonenumber[0]);
                posCenter[0].X = (easting - dUtmX[0]) / dPixelWidth[0];
                posCenter[0].Y = (dUtmY[0] - northing) / dPixelHeight[0];
            }
            else
            {
                WgsToUtm(posKoordinaten, zonenumber[0], out easting, out northing);
                posCenter[0].X = (easting - dUtmX[0]) / dPixelWidth[0];
                posCenter[0].Y = (dUtmY[0] - northing) / dPixelHeight[0];
            }

            CenterScrollbars();

            Paint();

            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        public void PerformClearAll()
        {
            // Removes every point and every text label.
            posPolter1 = new position[0];
            posText = new position[0];
            Paint();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool PerformOptimalLayout()
        {
            if (strMapPath == null)
            {
                return false;
            }

            // Makes the next paint reset all label offsets and run the overlap and border passes
            // again.
            bFirstPaint = true;
            Paint();
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        public void PerformZoomIn()
        {
            button1_Click(null, null);
        }

        /// <summary>
        /// 
        /// </summary>
        public void PerformZoomOut()
        {
            button2_Click(null, null);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string GetZoom()
        {
            // The scale is formatted with the current culture and any fraction it has.
            return "1:" + lScale.ToString();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="zoom"></param>
        public void SetZoom(Zoom zoom)
        {
            Console.WriteLine("GeoViewerControl: SetZoom()");
            // The numeric value of the Zoom argument becomes the scale denominator; with zoom maps
            // on it must equal a step, or SetZoomMap throws.
            lScale = (long)zoom;
            SetZoomMap();
            Paint();
        }

        public bool GetCenter(ref double XKoord, ref double YKoord)
        {
            if (strMapPath == null)
            {
                return false;
            }

            // Converts posCenter[0] back to WGS84 the same way as KoordFromPixX.
            Position posKoordinaten;
            if (zonenumber[0] == 0)
                posKoordinaten = new Position(new Longitude(dUtmX[0] + posCenter[0].X * dPixelWidth[0]), new Latitude(dUtmY[0] - posCenter[0].Y * dPixelHeight[0]));
            else if (zonenumber[0] == 1)
                posKoordinaten = WebToWgs(dUtmX[0] + posCenter[0].X * dPixelWidth[0], dUtmY[0] - posCenter[0].Y * dPixelHeight[0]);
            else if (zonenumber[0] >= 2 && zonenumber[0] <= 5)
                posKoordinaten = GkToWgs(dUtmX[0] + posCenter[0].X * dPixelWidth[0], dUtmY[0] - posCenter[0].Y * dPixelHeight[0], zonenumber[0]);
            else
                posKoordinaten = UtmToWgs(zoneletter[0], zonenumber[0], dUtmX[0] + posCenter[0].X * dPixelWidth[0], dUtmY[0] - posCenter[0].Y * dPixelHeight[0]);

            XKoord = posKoordinaten.Longitude.DecimalDegrees;
            YKoord = posKoordinaten.Latitude.DecimalDegrees;

            return true;
        }

        private bool PerformClearElementBase(string ID)
        {
            if (strMapPath == null)
            {
                return false;
            }

            // Points are searched first. Once a list holds the ID, every entry with that ID is
            // removed from that list only: two points with ID "a" both go, while a text label "a"
            // stays.
            for (int iList = 0; iList < 2; iList++)
            {
                position[] posCur;
                if (iList == 0)
                    posCur = posPolter1;
                else
                    posCur = posText;

                for (int i = 0; i < posCur.Length; i++)
                {
                    // String equality also matches a null ID against entries whose ID is null.
                    if (posCur[i].ID == ID)
                    {
                        position[] posTmp = new position[posCur.Length - 1];
                        int j = 0;
                        for (int k = 0; k < posCur.Length; k++)
                            if (posCur[k].ID != ID)
                                posTmp[j++] = posCur[k];

                        if (iList == 0)
                            posPolter1 = posTmp;
                        else
                            posText = posTmp;

                        return true;
                    }
                }
            }
            return false;
        }

        public void PerformClearElements(int category)
        {
            // Counts the entries to keep, then copies them in order; no map is needed, and Paint
            // returns early before AddMap.
            long lCount = posPolter1.Length;
            for (int i = 0; i < posPolter1.Length; i++)
                if (posPolter1[i].category == category)
                    lCount--;

            position[] posTmp = new position[lCount];

            lCount = 0;
            for (int i = 0; i < posPolter1.Length; i++)
                if (!(posPolter1[i].category == category))
                    posTmp[lCount++] = posPolter1[i];

            posPolter1 = posTmp;
            Paint();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public bool PerformClearElement(string ID)
        {
            if (PerformClearElementBase(ID))
            {
                Paint();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public bool PerformClearElementNoPaint(string ID)
        {
            return PerformClearElementBase(ID);
        }

        private void ScreenShot(string strPfad, string strName, ImageFormat format, long compression)
        {
            Image imgBackground;
            Graphics g;
            // Without a print area the scale bar is drawn straight into panel1's background image,
            // which keeps it on screen. With one, only that rectangle is copied into a new bitmap.
            if (rectPrintArea == Rectangle.Empty)
            {
                imgBackground = panel1.BackgroundImage;
                g = Graphics.FromImage(imgBackground);
            }
            else
            {
                Rectangle rect = rectPrintArea;
                imgBackground = new Bitmap(rect.Width, rect.Height);
                g = Graphics.FromImage(imgBackground);
                g.DrawImage(panel1.BackgroundImage, new Rectangle(0, 0, rect.Width, rect.Height), rectPrintArea, GraphicsUnit.Pixel);
            }

            // add scale
            if (bShowScale)
            {
                // The bar sits 10 px from the left and 30 px above the image's bottom edge.
                PaintScale(g, 10, imgBackground.Height - 30, imgBackground.Width);
            }

            g.Dispose();

            string filename = Path.Combine(strPfad, strName);
            // A negative compression saves with the default encoder. Any other value looks for a
            // codec whose format GUID matches and saves with quality 50; if none matches, the
            // default is used.
            if (compression < 0)
                imgBackground.Save(filename, format);
            else
            {
                ImageCodecInfo myImageCodecInfo = null;
                ImageCodecInfo[] encoders;
                encoders = ImageCodecInfo.GetImageDecoders();
                foreach (ImageCodecInfo encoder in encoders)
                {
                    if (encoder.FormatID == format.Guid)
                    {
                        myImageCodecInfo = encoder;
                        break;
                    }
                }

                if (myImageCodecInfo == null)
                    imgBackground.Save(filename, format);
                else
                {
                    // Create an Encoder object based on the GUID   
                    // for the Quality parameter category.   
                    System.Drawing.Imaging.Encoder myEncoder;
                    myEncoder = System.Drawing.Imaging.Encoder.Quality;

                    // Create an EncoderParameters object.   
                    // An EncoderParameters object has an array of EncoderParameter   
                    // objects. In this case, there is only one   
                    // EncoderParameter object in the array.   
                    EncoderParameters myEncoderParameters = new EncoderParameters(1);

                    // 50% JPEG quality   
                    EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 50L);

                    myEncoderParameters.Param[0] = myEncoderParameter;

                    imgBackground.Save(filename, myImageCodecInfo, myEncoderParameters);
                }
            }
        }

        public void PerformScreenShot(string strPfad, string strName)
        {
            // JPEG with the default encoder settings.
            ScreenShot(strPfad, strName, ImageFormat.Jpeg, -1);
        }

        public void PerformScreenShotEx(string strPfad, string strName, ImageFormat format, long compression)
        {
            ScreenShot(strPfad, strName, format, compression);
        }

        #region weitere Control-Events
        private void panel1_MouseMove(object sender, MouseEventArgs e)
        {
            if (strMapPath == null)
                return;

            // In drag mode a press with no active point or text moves panel1 itself instead of
            // raising move events.
            if (bEnablePanelDragDrop)
            {
                if (!bActivePolter && !bActiveText && bMouseDown)
                {
                    // bRepaint toggles on every event, so only every second move event is handled.
                    bRepaint = !bRepaint;
                    if (!bRepaint)
                        return;
                    if (e.X == iMouseDownX && e.Y == iMouseDownY)
                        return;
                    // e is in panel1's coordinates, which move with the panel, so e minus the
                    // press point is the movement since the last handled event. The panel moves
                    // only while the pointer is inside the control and beyond iTouch from the
                    // press point.
                    if (e.Y + panel1.Top >= 0 && e.X + panel1.Left >= 0 && e.Y + panel1.Top <= this.Height && e.X + panel1.Left <= this.Width)
                    {
                        if (Math.Abs(e.X - iMouseDownX) < iTouch && Math.Abs(e.Y - iMouseDownY) < iTouch)
                            return;
                        panel1.Left += (e.X - iMouseDownX);
                        panel1.Top += (e.Y - iMouseDownY);
                        Console.WriteLine(panel1.Left.ToString() + " " + panel1.Top.ToString());
                        bPanelDragDrop = true;
                    }
                    return;
                }
            }

            // Move events carry only the pointer position and the scale, not coordinates.
            if (GeoViewerMouseMove != null)
                GeoViewerMouseMove(this, new GeoViewerEventArgs(null, 0, 0, null, e.X, e.Y, (long)(lScale + 0.5)));

            // Hover events report the first point label under the pointer, otherwise the first
            // text label.
            for (int p = 0; p < posPolter1.Length; p++)
                if (e.X >= posPolter1[p].rect.Left && e.X <= posPolter1[p].rect.Right && e.Y >= posPolter1[p].rect.Top && e.Y <= posPolter1[p].rect.Bottom)
                {
                    if (GeoViewerMouseOver != null) GeoViewerMouseOver(this, new GeoViewerEventArgs(posPolter1[p].ID, 0, 0, posPolter1[p].text, e.X, e.Y, (long)(lScale + 0.5)));
                    return;
                }

            for (int p = 0; p < posText.Length; p++)
                if (e.X >= posText[p].rect.Left && e.X <= posText[p].rect.Right && e.Y >= posText[p].rect.Top && e.Y <= posText[p].rect.Bottom)
                {
                    if (GeoViewerMouseOver != null) GeoViewerMouseOver(this, new GeoViewerEventArgs(posText[p].ID, 0, 0, posText[p].text, e.X, e.Y, (long)(lScale + 0.5)));
                    return;
                }
        }

        private void panel1_MouseClick(object sender, MouseEventArgs e)
        {
            if (strMapPath == null)
            {
                return;
            }

            // Punkttest
            for (int p = 0; p < posPolter1.Length; p++)
            {
                int X = (int)((posPolter1[p].X - posCorner[0].X) * iWholeWidth / dPixelsX[0]);
                int Y = (int)((posPolter1[p].Y - posCorner[0].Y) * iWholeHeight / dPixelsY[0]);
                int lRad = posPolter1[p].symbol.Size / 2;

                if (e.X >= X - lRad && e.X <= X + lRad && e.Y >= (Y - lRad) && e.Y <= (Y + lRad))
                {
                    if (e.Button == MouseButtons.Right)
                    {
                        if (GeoViewerMarkerRightClick != null)
                            GeoViewerMarkerRightClick(this, new GeoViewerEventArgs(posPolter1[p].ID, posPolter1[p].XKoord, posPolter1[p].YKoord, posPolter1[p].text, e.X, e.Y, (long)(lScale + 0.5)));
                    }
                    else
                    {
                        if (GeoViewerMarkerClick != null)
                            GeoViewerMarkerClick(this, new GeoViewerEventArgs(posPolter1[p].ID, posPolter1[p].XKoord, posPolter1[p].YKoord, posPolter1[p].text, e.X, e.Y, (long)(lScale + 0.5)));
                    }

                    return;
                }
            }
            // Then point labels, whose events carry the stored XKoord and YKoord.
            for (int p = 0; p < posPolter1.Length; p++)
                if (e.X >= posPolter1[p].rect.Left && e.X <= posPolter1[p].rect.Right && e.Y >= posPolter1[p].rect.Top && e.Y <= posPolter1[p].rect.Bottom)
                {
                    if (e.Button == MouseButtons.Right)
                    {
                        if (GeoViewerLabelRightClick != null)
                            GeoViewerLabelRightClick(this, new GeoViewerEventArgs(posPolter1[p].ID, posPolter1[p].XKoord, posPolter1[p].YKoord, posPolter1[p].text, e.X, e.Y, (long)(lScale + 0.5)));
                    }
                    else
                    {
                        if (GeoViewerLabelClick != null)
                            GeoViewerLabelClick(this, new GeoViewerEventArgs(posPolter1[p].ID, posPolter1[p].XKoord, posPolter1[p].YKoord, posPolter1[p].text, e.X, e.Y, (long)(lScale + 0.5)));
                    }
                    return;
                }

            // Text label events carry 0, 0 instead of coordinates.
            for (int p = 0; p < posText.Length; p++)
                if (e.X >= posText[p].rect.Left && e.X <= posText[p].rect.Right && e.Y >= posText[p].rect.Top && e.Y <= posText[p].rect.Bottom)
                {
                    if (e.Button == MouseButtons.Right)
                    {
                        if (GeoViewerLabelRightClick != null)
                            GeoViewerLabelRightClick(this, new GeoViewerEventArgs(posText[p].ID, 0, 0, posText[p].text, e.X, e.Y, (long)(lScale + 0.5)));
                    }
                    else
                    {
                        if (GeoViewerLabelClick != null)
                            GeoViewerLabelClick(this, new GeoViewerEventArgs(posText[p].ID, 0, 0, posText[p].text, e.X, e.Y, (long)(lScale + 0.5)));
                    }
                    return;
                }
        }
        #endregion

        /// <summary>
        /// Stores the area for screenshots and repaints, but does not show the print frame.
        /// </summary>
        public void SetPrintArea(Rectangle rect)
        {
            rectPrintArea = rect;
            Paint();
        }

        /// <summary>
        /// Shows the hatched frame panel3 over the area without repainting; screenshots then crop
        /// to it.
        /// </summary>
        public void SetPrintArea(Int32 x, Int32 y, Int32 width, Int32 height)
        {
            rectPrintArea = new Rectangle(x, y, width, height);
            panel3.Bounds = rectPrintArea;
            panel3.Visible = true;
        }

        public void ClearPrintArea()
        {
            rectPrintArea = Rectangle.Empty;
            panel3.Visible = false;
        }

        public void ShowScale(bool show)
        {
            bShowScale = show;
            // Before AddMap only the flag is stored; Paint() applies it later.
            if (strMapPath != null)
                panel2.Visible = show;
        }

        public void ShowConnectors(Color color, float width)
        {
            bShowConnectors = true;
            cConnector = color;
            fConnector = width;
            Paint();
        }

        public void HideConnectors()
        {
            bShowConnectors = false;
            Paint();
        }

        public void SetActivePolter(string Id)
        {
            // Marks the first point with the ID and the first text label with the ID, repainting
            // after each, so a match in both lists paints twice. While either flag is set,
            // releases do not drag labels or pan.
            for (int i = 0; i < posPolter1.Length; i++)
                if (posPolter1[i].ID == Id)
                {
                    bActivePolter = true;
                    iMarkPolter = i;
                    Paint();
                    break;
                }

            for (int i = 0; i < posText.Length; i++)
                if (posText[i].ID == Id)
                {
                    bActiveText = true;
                    iMarkText = i;
                    Paint();
                    return;
                }
        }

        public void ResetActivePolter()
        {
            // Clears both marks and repaints.
            bActivePolter = false;
            iMarkPolter = -1;
            bActiveText = false;
            iMarkText = -1;
            Paint();
        }


        public bool Printscreen(string strPrintPfad, string strPrintName, float scale = 1)
        {
            try
            {
                Bitmap bmp;
                string strBmpName = strPrintName + ".jpg";

                // Copies the control's screen area into a JPEG named path + name + ".jpg", so the
                // path needs its own trailing separator. scale multiplies both the screen origin
                // and the size, and the height loses 2 px.
                bmp = new Bitmap((int)(this.ClientSize.Width * scale), (int)(this.ClientSize.Height * scale) - 2);
                Graphics gBmp = Graphics.FromImage(bmp);

                Point point1 = PointToScreen(new Point(0, 0));

                int x = (int)(point1.X * scale);
                int y = (int)(point1.Y *scale);

                gBmp.CopyFromScreen(x, y, 0, 0, bmp.Size);
                bmp.Save(strPrintPfad + strBmpName, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // Errors are shown and reported as finished, which stops a caller that loops until
                // true.
                return true;
            }

            // Each call captures the current view, then advances iPrintPolter and centers at the
            // default scale on the next point. With 3 points the fourth call captures point 2 and
            // returns true, leaving iPrintPolter at 3, so later paints hide every category-0 point
            // until it is set back to -1.
            lScale = lDefScale;
            SetZoomMap();
            iPrintPolter++;
            if (iPrintPolter == posPolter1.Length)
                return true;

            // posPolter[0] takes the listed point's symbol for this paint, and the previous symbol
            // is put back afterwards.
            position oldPol = posPolter[0];
            posCenter[0] = posPolter1[iPrintPolter];
            posPolter[0] = posPolter1[iPrintPolter];
            CenterScrollbars();
            Paint();
            posPolter[0].symbol = oldPol.symbol;
            return false;
        }


        #region Hilfsfunktionen
        private static void copyStreamToFile(Stream stream, String destination)
        {
            // Copies in 8 KiB chunks. File.OpenWrite does not truncate, so callers delete the
            // target first.
            using (BufferedStream input = new BufferedStream(stream))
            {
                using (FileStream output = System.IO.File.OpenWrite(destination))
                {
                    byte[] buffer = new byte[8192];
                    int bytesRead;
                    while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, bytesRead);
                    }
                }
            }
        }
        #endregion

        private void GeoViewerControl_Resize(object sender, EventArgs e)
        {
            // Repaints on resize only once painting is allowed.
            if (bPaint)
            {
                Paint();
                PositionScale();
                Console.WriteLine("Resize:" + panel1.Left.ToString() + " " + panel1.Top.ToString());
            }
        }

        private void PositionScale()
        {
            // panel2 lies inside panel1, which scrolls with the control, so the scroll values are
            // added. A 600-px tall control scrolled down by 200 without a horizontal bar gives a
            // top of 600 - 30 + 200 = 770.
            int top = 0;
            int left = 0;
            if (HorizontalScroll.Visible)
                top -= 50;
            else
                top -= 30;
            if (VerticalScroll.Visible)
                top += VerticalScroll.Value;
            if (HorizontalScroll.Visible)
                left += HorizontalScroll.Value;
            panel2.Top = iHeight + top;
            panel2.Left = 10 + left;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        private int PaintScale(Graphics g, int left, int top, int width)
        {
            int P = 0;
            string T = "";

            // Picks the first length from 5 m to 100 km whose bar is longer than a twentieth of
            // the width. For 960 px at 1:25000 and 96 dpi the limit is 48 px and 500 m gives 75
            // px; if none fits, the bar has no length and no text.
            int X = width / 20;
            int k;

            if ((k = CalculatePixels(5, width)) > X)
            {
                T = "5 m";
                P = k;
            }
            else if ((k = CalculatePixels(10, width)) > X)
            {
                T = "10 m";
                P = k;
            }
            else if ((k = CalculatePixels(20, width)) > X)
            {
                T = "20 m";
                P = k;
            }
            else if ((k = CalculatePixels(50, width)) > X)
            {
                T = "50 m";
                P = k;
            }
            else if ((k = CalculatePixels(100, width)) > X)
            {
                T = "100 m";
                P = k;
            }
            else if ((k = CalculatePixels(200, width)) > X)
            {
                T = "200 m";
                P = k;
            }
            else if ((k = CalculatePixels(500, width)) > X)
            {
                T = "500 m";
                P = k;
            }
            else if ((k = CalculatePixels(1000, width)) > X)
            {
                T = "1 km";
                P = k;
            }
            else if ((k = CalculatePixels(2000, width)) > X)
            {
                T = "2 km";
                P = k;
            }
            else if ((k = CalculatePixels(5000, width)) > X)
            {
                T = "5 km";
                P = k;
            }
            else if ((k = CalculatePixels(10000, width)) > X)
            {
                T = "10 km";
                P = k;
            }
            else if ((k = CalculatePixels(20000, width)) > X)
            {
                T = "20 km";
                P = k;
            }
            else if ((k = CalculatePixels(50000, width)) > X)
            {
                T = "50 km";
                P = k;
            }
            else if ((k = CalculatePixels(100000, width)) > X)
            {
                T = "100 km";
                P = k;
            }

            // The background box uses the same opacity rule as the labels and is 45 px high.
            Rectangle rectBox = new Rectangle(left - 2, top, P + 4, 45);
            if (ScaleBackColor != Color.Transparent)
                g.FillRectangle(new SolidBrush(Color.FromArgb(255 - (int)(((float)ScaleBackColorOpacity / 100) * 255), ScaleBackColor)), rectBox);

            // A 3-px baseline 10 px below the top, with end ticks rising to the top.
            g.DrawLine(new Pen(ScaleForeColor, 3), left, top + 10, left + P, top + 10);
            g.DrawLine(new Pen(ScaleForeColor, 3), left, top, left, top + 10);
            g.DrawLine(new Pen(ScaleForeColor, 3), left + P - 1, top, left + P - 1, top + 10);
            g.DrawString(T, new Font(System.Drawing.FontFamily.GenericSansSerif, 9, FontStyle.Bold), new SolidBrush(ScaleForeColor), left - 1, top + 15);
            return P;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void panel2_Paint(object sender, PaintEventArgs e)
        {
            if (strMapPath == null)
                return;

            // The bar is drawn at the panel's origin for the control's width, and the panel
            // shrinks to the bar length.
            int P = PaintScale(e.Graphics, 0, 0, iWidth);

            panel2.Width = P;
        }

        private void panel3_Paint(object sender, PaintEventArgs e)
        {
            // Red outline with red diagonal hatching over a transparent background marks the print
            // area.
            e.Graphics.DrawRectangle(new Pen(Color.Red, 2), 0, 0, panel3.Width, panel3.Height);
            e.Graphics.FillRectangle(new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.ForwardDiagonal, Color.Red, Color.Transparent), 0, 0, panel3.Width, panel3.Height);
        }

        private void panel3_MouseDown(object sender, MouseEventArgs e)
        {
            // Events on the print frame are shifted by its offset into panel1's coordinates and
            // handled as if panel1 had received them.
            MouseEventArgs eMoved = new MouseEventArgs(e.Button, 0, e.X + panel3.Left, e.Y + panel3.Top, 0);
            panel1_MouseDown(sender, eMoved);
        }

        private void panel3_MouseUp(object sender, MouseEventArgs e)
        {
            MouseEventArgs eMoved = new MouseEventArgs(e.Button, 0, e.X + panel3.Left, e.Y + panel3.Top, 0);
            panel1_MouseUp(sender, eMoved);
        }

        private void panel3_MouseClick(object sender, MouseEventArgs e)
        {
            MouseEventArgs eMoved = new MouseEventArgs(e.Button, 0, e.X + panel3.Left, e.Y + panel3.Top, 0);
            panel1_MouseClick(sender, eMoved);
        }

        private void panel3_MouseMove(object sender, MouseEventArgs e)
        {
            MouseEventArgs eMoved = new MouseEventArgs(e.Button, 0, e.X + panel3.Left, e.Y + panel3.Top, 0);
            panel1_MouseMove(sender, eMoved);
        }

        private void GeoViewerControl_Scroll(object sender, ScrollEventArgs e)
        {
            // Keeps the scale panel in the visible corner while scrolling.
            PositionScale();
            Console.WriteLine("Scroll:" + panel1.Left.ToString() + " " + panel1.Top.ToString());
        }


        public void LockLabels(bool bLock)
        {
            // bLock true stops labels from being dragged.
            bCanMove = !bLock;
        }

        public void ClearMap()
        {
            panel1.BackgroundImage = null;
        }

        public static void SendKey(char character)
        {
            // Sends a key-down only, with the character code used as the virtual-key code; these
            // codes match for digits and uppercase letters.
            keybd_event((byte)character, 0, 0, 0);
        }

        private Position UtmToWgs(ZoneLetter zoneletter, int zonenumber, double X, double Y)
        {
            double[] xy = new double[] { X, Y };
            double[] z = new double[1];

            // DotSpatial ships fixed UTM zone definitions, so the zone number selects one, with
            // 32N as the fallback.
            DotSpatial.Projections.ProjectionInfo p_src = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone32N;
            // Only zones 28 to 35 are mapped; any other zone number uses zone 32N.
            switch (zonenumber)
            {
                case 28: p_src = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone28N; break;
                case 29: p_src = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone29N; break;
                case 30: p_src = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone30N; break;
                case 31: p_src = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone31N; break;
                case 32: p_src = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone32N; break;
                case 33: p_src = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone33N; break;
                case 34: p_src = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone34N; break;
                case 35: p_src = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone35N; break;
            }
            DotSpatial.Projections.ProjectionInfo p_dest = DotSpatial.Projections.KnownCoordinateSystems.Geographic.World.WGS1984;

            DotSpatial.Projections.Reproject.ReprojectPoints(xy, z, p_src, p_dest, 0, 1);
            // DotSpatial reprojects in place: xy holds the x,y pair and z the heights.
            // Position is built from longitude then latitude.
            return new Position((Longitude)xy[0], (Latitude)xy[1]);
        }

        private void WgsToUtm(Position position, int zonenumber, out double easting, out double northing)
        {
            double[] xy = new double[] { position.Longitude.DecimalDegrees, position.Latitude.DecimalDegrees };
            double[] z = new double[1];

            // Any zone number outside 28 to 35 projects into zone 32N.
            DotSpatial.Projections.ProjectionInfo p_dest = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone32N;
            switch (zonenumber)
            {
                case 28: p_dest = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone28N; break;
                case 29: p_dest = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone29N; break;
                case 30: p_dest = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone30N; break;
                case 31: p_dest = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone31N; break;
                case 32: p_dest = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone32N; break;
                case 33: p_dest = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone33N; break;
                case 34: p_dest = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone34N; break;
                case 35: p_dest = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.WGS1984UTMZone35N; break;
            }
            DotSpatial.Projections.ProjectionInfo p_src = DotSpatial.Projections.KnownCoordinateSystems.Geographic.World.WGS1984;

            DotSpatial.Projections.Reproject.ReprojectPoints(xy, z, p_src, p_dest, 0, 1);
            easting = xy[0];
            northing = xy[1];
        }

        private Position WebToWgs(double X, double Y)
        {
            double[] xy = new double[] { X, Y };
            double[] z = new double[1];

            // Web Mercator to geographic WGS84; x and y come back as longitude and latitude.
            DotSpatial.Projections.ProjectionInfo p_src = DotSpatial.Projections.KnownCoordinateSystems.Projected.World.WebMercator;
            DotSpatial.Projections.ProjectionInfo p_dest = DotSpatial.Projections.KnownCoordinateSystems.Geographic.World.WGS1984;

            DotSpatial.Projections.Reproject.ReprojectPoints(xy, z, p_src, p_dest, 0, 1);
            return new Position((Longitude)xy[0], (Latitude)xy[1]);
        }

        private void WgsToWeb(Position position, out double easting, out double northing)
        {
            double[] xy = new double[] { position.Longitude.DecimalDegrees, position.Latitude.DecimalDegrees };
            double[] z = new double[1];

            // Geographic WGS84 to Web Mercator, returning metres.
            DotSpatial.Projections.ProjectionInfo p_src = DotSpatial.Projections.KnownCoordinateSystems.Geographic.World.WGS1984;
            DotSpatial.Projections.ProjectionInfo p_dest = DotSpatial.Projections.KnownCoordinateSystems.Projected.World.WebMercator;

            DotSpatial.Projections.Reproject.ReprojectPoints(xy, z, p_src, p_dest, 0, 1);
            easting = xy[0];
            northing = xy[1];
        }

        private Position GkToWgs(double X, double Y, int zone)
        {
            double[] xy = new double[] { X, Y };
            double[] z = new double[1];

            // Zones 2 to 4 are explicit and every other value uses zone 5; this class passes only
            // 2 to 5.
            DotSpatial.Projections.ProjectionInfo p_src;
            switch (zone)
            {
                case 2: p_src = DotSpatial.Projections.KnownCoordinateSystems.Projected.NationalGrids.DHDN3DegreeGaussZone2; break;
                case 3: p_src = DotSpatial.Projections.KnownCoordinateSystems.Projected.NationalGrids.DHDN3DegreeGaussZone3; break;
                case 4: p_src = DotSpatial.Projections.KnownCoordinateSystems.Projected.NationalGrids.DHDN3DegreeGaussZone4; break;
                default: p_src = DotSpatial.Projections.KnownCoordinateSystems.Projected.NationalGrids.DHDN3DegreeGaussZone5; break;
            }
            DotSpatial.Projections.ProjectionInfo p_dest = DotSpatial.Projections.KnownCoordinateSystems.Geographic.World.WGS1984;

            DotSpatial.Projections.Reproject.ReprojectPoints(xy, z, p_src, p_dest, 0, 1);
            return new Position((Longitude)xy[0], (Latitude)xy[1]);
        }

        private void WgsToGk(Position position, out double easting, out double northing, int zone)
        {
            double[] xy = new double[] { position.Longitude.DecimalDegrees, position.Latitude.DecimalDegrees };
            double[] z = new double[1];

            DotSpatial.Projections.ProjectionInfo p_src = DotSpatial.Projections.KnownCoordinateSystems.Geographic.World.WGS1984;
            // Same zone rule as GkToWgs, in the opposite direction.
            DotSpatial.Projections.ProjectionInfo p_dest;
            switch (zone)
            {
                case 2: p_dest = DotSpatial.Projections.KnownCoordinateSystems.Projected.NationalGrids.DHDN3DegreeGaussZone2; break;
                case 3: p_dest = DotSpatial.Projections.KnownCoordinateSystems.Projected.NationalGrids.DHDN3DegreeGaussZone3; break;
                case 4: p_dest = DotSpatial.Projections.KnownCoordinateSystems.Projected.NationalGrids.DHDN3DegreeGaussZone4; break;
                default: p_dest = DotSpatial.Projections.KnownCoordinateSystems.Projected.NationalGrids.DHDN3DegreeGaussZone5; break;
            }
            DotSpatial.Projections.Reproject.ReprojectPoints(xy, z, p_src, p_dest, 0, 1);
            easting = xy[0];
            northing = xy[1];
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer container; other GDI objects created in this class are not
            // disposed here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Vom editor generierter Code
		/// <summary>
		/// Designer layout: panel1 carries the map image and contains the print frame panel3, the
		/// scale panel2 and pictureBox1; AutoScroll shows scrollbars when panel1 exceeds the
		/// control.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer();
            this.btDummy = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(5, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(220, 25);
            this.label1.TabIndex = 10;
            this.label1.Text = "GeoViewerControl";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // btDummy
            // 
            this.btDummy.Location = new System.Drawing.Point(3, 308);
            this.btDummy.Name = "btDummy";
            this.btDummy.Size = new System.Drawing.Size(75, 23);
            this.btDummy.TabIndex = 9;
            this.btDummy.Text = "button1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Location = new System.Drawing.Point(15, 66);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(314, 236);
            this.panel1.TabIndex = 0;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.Transparent;
            this.panel3.Location = new System.Drawing.Point(97, 43);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(124, 92);
            this.panel3.TabIndex = 0;
            this.panel3.Visible = false;
            this.panel3.Paint += new System.Windows.Forms.PaintEventHandler(this.panel3_Paint);
            this.panel3.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel3_MouseDown);
            this.panel3.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel3_MouseMove);
            this.panel3.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panel3_MouseUp);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Transparent;
            this.panel2.Location = new System.Drawing.Point(27, 196);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(122, 37);
            this.panel2.TabIndex = 1;
            this.panel2.Visible = false;
            this.panel2.Paint += new System.Windows.Forms.PaintEventHandler(this.panel2_Paint);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(79, 82);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // GeoViewerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btDummy);
            this.Controls.Add(this.label1);
            this.Name = "GeoViewerControl";
            this.Size = new System.Drawing.Size(249, 347);
            this.Resize += new System.EventHandler(this.GeoViewerControl_Resize);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        #region RandFelder

        #region Fensterdaten

        /// <summary>
        /// Set by the constructor; the static worker thread has no other way to reach the control.
        /// </summary>
        private static GeoViewerControl instance = null;

        /// <summary>
        /// Control size cached by CalcSize; PerformAutoScale and the scale bar use it.
        /// </summary>
        public int iWidth = 0;
        public int iHeight = 0;
        /// <summary>
        /// Tile size and count from the map cache settings; a 0 in one of a pair selects the other.
        /// </summary>
        private int iIniBlockWidth = 0;
        private int iIniBlockHeight = 0;
        private double iIniMatrixX = 0;
        private double iIniMatrixY = 0;


        /// <summary>
        /// Per map: top-left corner in map units (degrees, Web Mercator or Gauss metres, UTM
        /// metres) and map units per source pixel, the height kept positive.
        /// </summary>
        public double[] dUtmX = null;
        public double[] dUtmY = null;
        public double[] dPixelWidth = null;
        public double[] dPixelHeight = null;
        /// <summary>
        /// Zone codes as set in AddMap: 0 degrees, 1 Web Mercator, 2 to 5 DHDN Gauss, others UTM.
        /// </summary>
        public ZoneLetter[] zoneletter = null;
        public int[] zonenumber = null;

        /// <summary>
        /// Tile size in source pixels and tile count per axis for each map.
        /// </summary>
        private int[] iBlockWidth = null;
        private int[] iBlockHeight = null;
        private double[] iMatrixX = null;
        private double[] iMatrixY = null;

        /// <summary>
        /// Map size in source pixels rounded up to whole tiles, and ground size in centimetres.
        /// </summary>
        public double[] iMapWidthPx = null;
        public double[] iMapHeightPx = null;
        public double[] iMapWidthCm = null;
        public double[] iMapHeightCm = null;
        /// <summary>
        /// True until the first label layout has run; PerformOptimalLayout sets it again.
        /// </summary>
        public bool bFirstPaint = true;

        /// <summary>
        /// -1 outside a Printscreen run; otherwise the index of the point being printed.
        /// </summary>
        public int iPrintPolter = -1;
        /// <summary>
        /// Index of the marked point in posPolter1, or -1.
        /// </summary>
        public int iMarkPolter = -1;
        public int iMarkText = -1;
        /// <summary>
        /// Scale denominators in ascending order; the zoom buttons step through them by index.
        /// </summary>
        public double[] lStufen = null;
        public string[] strZoomMaps;
        /// <summary>
        /// Half-open range of map indices drawn on each paint.
        /// </summary>
        public int iZoomMapStart;
        public int iZoomMapEnd;
        /// <summary>
        /// Gate for Paint() and Resize; the host must set it to true.
        /// </summary>
        public bool bPaint = false;
        public bool bPaintOnInit = true;

        /// <summary>
        /// Per map: view center, view top-left and the PolterAdd point, all in that map's source
        /// pixels.
        /// </summary>
        public position[] posCenter = null;
        public position[] posCorner = null;
        public position[] posPolter = null;
        private position[] posPolterOld = null;
        /// <summary>
        /// Points and polyline vertices; an empty array, never null.
        /// </summary>
        public position[] posPolter1 = new position[0];
        /// <summary>
        /// Free text labels; an empty array, never null.
        /// </summary>
        public position[] posText = new position[0];

        /// <summary>
        /// Source pixels spanned by the surface in each map at the current scale.
        /// </summary>
        public double[] dPixelsX = null;
        public double[] dPixelsY = null;

        //Param für die WMS-Server
        private Dictionary<string, string>[] wmsParam = null;

        /// <summary>
        /// Map names used as cache folder names and for zoom step matching.
        /// </summary>
        private string[] strMapName = null;
        public string[] strMapPath = null;
        public bool[] bWmsProtokol = null;
        public string[] strMapLayer = null;
        public string[] strCapabilities = null;
        private Color[] colMapTransparentColor = null;
        /// <summary>
        /// Label box height; boxes are drawn 2 px shorter, starting 1 px lower.
        /// </summary>
        public int iLabelHeight = 22;

        private Wms.Client.Server[] wmsServer = null;
        private Wms.Client.Capabilities[] wmsCaps = null;

        private string[] wmsUser = null;
        private string[] wmsPassw = null;

        /// <summary>
        /// Open GDAL rasters; null for WMS, tile packages and maps read in mode 2.
        /// </summary>
        private GdalImage[] raster = null;
        /// <summary>
        /// False renders the whole view per paint into temp.jpg, for both WMS and GDAL maps; true
        /// uses the tile cache.
        /// </summary>
        private bool[] wmsUseMapCache = null;

        #endregion
        #region Touchpad

        /// <summary>
        /// Press position in panel1 coordinates, the reference for drags and clicks.
        /// </summary>
        private int iMouseDownX = -1;
        private int iMouseDownY = -1;
        int iTouch = 10;

        #endregion
        #region Dateipfade

        /// <summary>
        /// Cache root; after AddMap "%M%" is replaced and a single backslash becomes empty.
        /// </summary>
        private string strMapCache = "";
        /// <summary>
        /// Tile numbers per cache subfolder.
        /// </summary>
        private long lMapCacheSplit = 100000;
        /// <summary>
        /// 0 fetch on demand, 1 rebuild in the background, 2 use stored tiles only.
        /// </summary>
        private int iErstinitialisierung = 0;
        public bool bZoomActPosition = false;

        #endregion

        /// <summary>
        /// Draws the single point set by PolterAdd.
        /// </summary>
        public bool bShowPolter = false;
        public bool bActivePolter = false;
        public bool bActiveText = false;
        /// <summary>
        /// Highlight fill for the marked point or text label.
        /// </summary>
        public Color colActive = Color.Red;

        /// <summary>
        /// Opacity values are percentages from 0 (opaque) to 100 (invisible).
        /// </summary>
        public Color PolterBackColor = Color.White;
        public int PolterBackColorOpacity = 0;
        public Color PolterForeColor = Color.Black;
        public Color LabelBackColor = Color.White;
        public int LabelBackColorOpacity = 0;
        public Color LabelForeColor = Color.Black;

        public Color ScaleBackColor = Color.Transparent;
        public int ScaleBackColorOpacity = 0;
        public Color ScaleForeColor = Color.Black;

        /// <summary>
        /// Enables dragging panel1 itself during a press, replacing the pan on release.
        /// </summary>
        public bool bEnablePanelDragDrop = false;

        /// <summary>
        /// Drawing surface size; -1 until SetMaxSize or CalcSize sets it.
        /// </summary>
        private int iWholeWidth = -1;
        private int iWholeHeight = -1;

        /// <summary>
        /// Replaces "%Forstamt%" in map names and paths outside mode 1.
        /// </summary>
        public string strForstamt = "";
        public bool bVollbild = true;

        /// <summary>
        /// Current scale denominator, such as 25000 for 1:25000.
        /// </summary>
        public double lScale = 10000;
        public double lDefScale = 10000;
        /// <summary>
        /// Screen dots per inch used to convert between scale and pixels; tile packages overwrite
        /// it from their tile info.
        /// </summary>
        public double iDpi = 96;
        private bool bCanMove = true;
        private bool bMouseDown = false;
        private bool bPanelDragDrop = false;
        /// <summary>
        /// Toggled on every drag move so that only every second move event is handled.
        /// </summary>
        private bool bRepaint = true;

        /// <summary>
        /// True draws only the one map assigned to the current scale step.
        /// </summary>
        public bool bZoomMaps = false;

        private string strinipath;
        private string strpositionpath;
        /// <summary>
        /// Output fields of the Wgs-to conversions, overwritten by each call.
        /// </summary>
        private double easting;
        private double northing;
        /// <summary>
        /// Screenshot crop; Rectangle.Empty means the whole surface.
        /// </summary>
        private Rectangle rectPrintArea = Rectangle.Empty;

        public bool bShowScale = false;
        private Color cConnector;
        public bool bShowConnectors = false;
        private float fConnector;

        public System.Windows.Forms.Label label1;
        public System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Button btDummy;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        /// <summary>
        /// Read only for map paths ending in .tpk.
        /// </summary>
        public Esri.ArcGISRuntime.Mapping.TileCache cache;
        public Esri.ArcGISRuntime.Mapping.ArcGISTiledLayer tiledlayer;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.PictureBox pictureBox1;

        private System.ComponentModel.IContainer components = null;

        #endregion
    }
}
