/*
 * Hosts the map control in a form and turns taps, buttons and host window messages into placing,
 * selecting, dragging and saving map elements. The constructor stores the start mode in
 * Program.strParameter, checks that the map control assembly matches this one's version, starts
 * the location watcher and calls InitMaps. InitMaps reads the ini files, builds the MapCache and
 * the Map list, runs the day-counting licence check and lays out the button panel. Map mouse
 * events then act on shared mode fields: bCanSetPolter, marktype with bText and bPolygon, and the
 * drag flags with iMouseDownX/Y. Return commits work through TextLeave, AddGeometry, SaveElements
 * or screenshots, while Back and Escape discard or leave; in RLP, Hessen and MFNG mode, errors go
 * to error.txt and leaving only hides the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Resco.Controls.OutlookControls;
using Sense;
using System.Threading;
using GeoViewer;
using System.Data.SqlClient;
using Microsoft.SqlServer.Types;
using System.Net;
using System.IO;
using System.Globalization;
using System.Security.AccessControl;
using System.Device.Location;
using System.Reflection;
using DotSpatial.Positioning;
using SharpKml.Dom;
using SharpKml.Engine;
using System.Data;
using Microsoft.Win32;

namespace MFGeoViewer
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Client size used for layout. It is the screen size in full screen and the client area in
        /// a window. In the bottom-panel layout iHeight is then reduced by the panel height, so
        /// later layout works on the map area only.
        /// </summary>
        public int iWidth, iHeight;

        /// <summary>
        /// After InitMaps only one value of each pair is non-zero. [Matrix] X/Y set a block count
        /// and zero the pixel size, and X-Pixel/Y-Pixel do the reverse. The pixel keys are read
        /// second, so they win when both forms are present.
        /// </summary>
        private int iIniBlockWidth, iIniBlockHeight;
        private double iIniMatrixX, iIniMatrixY;
        /// <summary>
        /// The per-map arrays from here to dPixelsY are allocated in InitMaps with one slot per
        /// entry of strMapPath, so their index matches the Map array passed to AddMap.
        /// </summary>
        public double[] dUtmX, dUtmY;
        public double[] dPixelWidth, dPixelHeight;
        public ZoneLetter[] zoneletter;
        public int[] zonenumber;
        private int[] iBlockWidth, iBlockHeight;
        private double[] iMatrixX;
        private double[] iMatrixY;
        public double[] iMapWidthPx;
        public double[] iMapHeightPx;
        public double[] iMapWidthCm;
        public double[] iMapHeightCm;
        /// <summary>
        /// Scale steps parsed from the comma list under Stufen in [Massstab] or [Zoom]. InitMaps
        /// sizes strZoomMaps from this array, so the list must be configured.
        /// </summary>
        public double[] lStufen;
        /// <summary>
        /// One map name per scale step, with the same index as lStufen. Zoom_ keys claim the steps
        /// in their range, and plain map entries fill any step that is still empty.
        /// </summary>
        public string[] strZoomMaps;
        public int iZoomMapStart, iZoomMapEnd;
        public double[] dPixelsX;
        public double[] dPixelsY;
        /// <summary>
        /// Runs parallel to strMapPath and holds the display name and transparent colour of each
        /// map. The colour is Color.Transparent when the key had no colour suffix after ':'.
        /// </summary>
        private string[] strMapName;
        public string[] strMapPath;
        private Color[] colMapTransparentColor;
        /// <summary>
        /// Marker styles built from the Position0/1/2 ini keys. symbolPos0 marks the active point
        /// and search results, symbolPos1 marks polygon and line vertices, and symbolPos2 marks
        /// information points.
        /// </summary>
        public Symbol symbolPos0;
        public Symbol symbolPos1;
        public Symbol symbolPos2;
        public Font font0;
        public Font font1;
        public Font font2;
        /// <summary>
        /// Stays null if constructing it threw, which is why every later use of the watcher sits in
        /// a try block.
        /// </summary>
        public GeoCoordinateWatcher watcher;
        /// <summary>
        /// Last fix from the location watcher, with longitude in rec_coordx and latitude in
        /// rec_coordy. rec_aktiv turns on with the first fix and off on a NoData status, and the
        /// GPS button icon follows it.
        /// </summary>
        public static double rec_coordx = 0.0;
        public static double rec_coordy = 0.0;
        public static bool rec_aktiv = false;
        private System.Windows.Forms.Timer timerGis;
        /// <summary>
        /// Created once in InitMaps. It is the target of the WM_GIS_ALLPOSITIONS message sent in
        /// standalone and wfp mode.
        /// </summary>
        private MyMessageWindow msgwindow = null;
        /// <summary>
        /// Licence level, one of "demo", "basis", "plus" or "pro". It selects the window title and
        /// the vertical or horizontal button layout, and decides whether Plus-only functions are
        /// refused.
        /// </summary>
        public string strCaption = "demo";

        /// <summary>
        /// Stays 0 until the single-maps question in buttonReturn_Click is answered, then holds 1,
        /// 2 or 3 from the dialog. It decides what happens after each screenshot that does not
        /// close the viewer.
        /// </summary>
        private int iEinzelkarten = 0;
        /// <summary>
        /// Written as the ID and Text of Position0 when Return commits the single placed point.
        /// </summary>
        public string pos0guid;
        public string pos0text;
        /// <summary>
        /// Snapshot of the element selected in geoViewerControl1_GeoViewerMouseDown: its ID, text
        /// and absolute X/Y. buttonBack_Click uses the X/Y to put a moved element back, and
        /// ManuellerText uses the text to prefill editing.
        /// </summary>
        private string strId;
        private string strText;
        private double xkoord;
        private double ykoord;
        /// <summary>
        /// Geo coordinates of the tap that opened the text box. TextLeave places a new label or
        /// information point there.
        /// </summary>
        private double xkoord_text;
        private double ykoord_text;
        /// <summary>
        /// While true, the next tap on the map opens the text box or, if the box is already open,
        /// closes it without saving.
        /// </summary>
        private bool bText = false;
        /// <summary>
        /// When TextLeave creates a new element, true makes it an information point (marktype 1)
        /// and false makes it a free label (marktype 2).
        /// </summary>
        private bool bListeninformation = false;
        private bool bFormatPdf = false;
        /// <summary>
        /// True in wfp mode. It is passed to ShowFixKeys to show the full button set.
        /// </summary>
        public bool bAbfuhrkarte = false;
        public bool bFirstPaint = true;
        public int iPrintPolter = -1;
        public int iMarkText = -1;
        /// <summary>
        /// When true, a short tap places the single point (PolterAdd on mouse up) and Return writes
        /// it. When false, taps select, move and drag existing elements instead.
        /// </summary>
        public bool bCanSetPolter = true;
        private int iErstinitialisierung = 0;
        /// <summary>
        /// Tap tolerance in pixels, default 10. A release closer than this to the press counts as a
        /// tap, and drag moves smaller than this are ignored.
        /// </summary>
        private int iTouch = 10;
        /// <summary>
        /// Optional "lat,lng" text from [Allgemein] Standort. When set, it biases the address
        /// search ahead of the GPS fix.
        /// </summary>
        private string standort = null;
        /// <summary>
        /// Geocoding endpoint that answers in XML. [Allgemein] Adressdienst can replace it, but
        /// buttonSearch_Click expects the same GeocodeResponse/result layout.
        /// </summary>
        private string strAdressdienst = "https://maps.googleapis.com/maps/api/geocode/xml";
        /// <summary>
        /// Screenshot folder from [Printscreen] Pfad, kept with a trailing separator, plus a
        /// file-name prefix. strPrintFirstId and strPrintFirstText fill the overview file name.
        /// </summary>
        public string strPrintPfad = "";
        public string strPrintPrefix = "";
        public string strPrintFirstId = "";
        public string strPrintFirstText = "";
        public string strForstamt = "";

        /// <summary>
        /// Cleared by [Fenster] Vollbild=0. When true the form covers the primary screen, and
        /// DoClose shows the taskbar again.
        /// </summary>
        public bool bVollbild = true;

        /// <summary>
        /// Button panel height from [Fixtasten] Hoehe; 0 means one tenth of the client height.
        /// </summary>
        private int iFixtasten = 0;
        private string strPosColor = "";
        /// <summary>
        /// Size, form and colour of the three marker symbols. Forms other than "Dreieck" and
        /// "Quadrat" give a circle.
        /// </summary>
        private int iPosGroesse = 20;
        private string strPosForm = "Punkt";
        private string strPosColor1 = "";
        public int iPosGroesse1 = 10;
        private string strPosForm1 = "Punkt";
        private string strPosColor2 = "";
        public int iPosGroesse2 = 10;
        private string strPosForm2 = "Punkt";
        /// <summary>
        /// Current and default scale, both later handed to the map control. The Standard key of the
        /// scale section overrides the 10000 default.
        /// </summary>
        public double lScale = 10000.0;
        public double lDefScale = 10000.0;
        public double iDpi = 200;
        public bool bZoomMaps = false;
        public int iLabelHeight = 22;
        public int iLabelFont = 11;
        public int iLabelBold = 1;
        /// <summary>
        /// Pointer position of the last press, -1 before the first one. It moves along with each
        /// processed drag move, so every move applies only the change since the previous one.
        /// </summary>
        private int iMouseDownX = -1;
        private int iMouseDownY = -1;
        /// <summary>
        /// Cache folder and split value, passed to MapCache unchanged.
        /// </summary>
        private string strMapCache = "";
        private long lMapCacheSplit = 100000;
        private int marktype = 0; // 0 = ungluet, 1 = Information, 2 = Textfeld, 3 = Polygon, 4 = Multilinestring
        private bool bPolygon = false;
        /// <summary>
        /// Category number of the polygon or line being drawn, carried by its vertices in
        /// posPolter1. Values of 100000 and above are saved as PositionX. It grows by one after
        /// each committed element in AddGeometry.
        /// </summary>
        private int iPolygon = 100000;

        /// <summary>
        /// Set by a press on the selected element's label, symbol or text box and cleared on
        /// release. While one is set, mouse moves drag that part.
        /// </summary>
        private bool bDragDropLabel = false;
        private bool bDragDropSymbol = false;
        private bool bDragDropText = false;
        /// <summary>
        /// Flipped on every drag move, so only every second move event is processed.
        /// </summary>
        private bool bRepaint = true;

        /// <summary>
        /// Failure is signalled only through Program.bRun = false; the form object is still fully
        /// constructed.
        /// </summary>
        public Form1(string strPar)
        {
            int i;

            InitializeComponent();

            // Each known mode word is copied to Program.strParameter, which all later code reads.
            // Any other value leaves Program.strParameter as it was.
            if (strPar == "standalone")
            {
                Program.strParameter = "standalone";
                strPar = null;
            }
            if (strPar == "wfp")
            {
                Program.strParameter = "wfp";
                strPar = null;
            }
            if (strPar == "RLP")
            {
                Program.strParameter = "RLP";
                strPar = null;
            }
            if (strPar == "MFNG")
            {
                Program.strParameter = "MFNG";
                strPar = null;
            }
            if (strPar == "Hessen")
            {
                Program.strParameter = "Hessen";
                strPar = null;
            }

            this.geoViewerControl1.Enter += new EventHandler(geoViewerControl1_Enter);
            FormClosed += new System.Windows.Forms.FormClosedEventHandler(Form1_FormClosed);

            // The dummy button sits off-screen and holds the focus. The panel buttons and the map
            // send focus back to it, so Escape always reaches btDummy_KeyDown.
            btDummy.Left = -1000;
            btDummy.Focus();

            textBox1.Font = new Font("Tahoma", 11, FontStyle.Bold);

            // Minor versions must match, and the control's build may not be older than this
            // assembly's. For example, with this assembly at 1.4.20, a control at 1.4.21 passes,
            // while 1.4.19 or 1.5.x stops startup before InitMaps runs.
            i = typeof(GeoViewer.GeoViewerControl).Assembly.GetName().Version.Minor;
            if (i != typeof(Form1).Assembly.GetName().Version.Minor || typeof(GeoViewer.GeoViewerControl).Assembly.GetName().Version.Build < typeof(Form1).Assembly.GetName().Version.Build)
            {
                MessageBox.Show("Falsche Version von 'GeoViewer.dll' gefunden!");
                Program.bRun = false;
                return;
            }

            // The form stays disabled until the control raises BitmapCreated or, on first
            // initialisation, timerGis sees completion.
            this.Enabled = false;

            // The text box doubles as a loading message shown over the map until the first bitmap
            // exists.
            geoViewerControl1.label1.Visible = false;
            textBox1.Bounds = new Rectangle(buttonBack.Width + 20, 20, 300, 30);
            textBox1.Text = "Lade Karte, bitte warten...";
            textBox1.Visible = true;

            // Location access is optional; any failure here leaves the viewer running without GPS.
            try
            {
                watcher = new GeoCoordinateWatcher();
                watcher.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(Watcher_PositionChanged);
                watcher.StatusChanged += new EventHandler<GeoPositionStatusChangedEventArgs>(Watcher_StatusChanged);
                watcher.Start();
            }
            catch { }

            // A false result only clears Program.bRun, after InitMaps has already reported the
            // reason.
            if (!InitMaps(Program.strParameter))
            {
                Program.bRun = false;
            }

        }

        /// <summary>
        /// Only NoData switches GPS off; other status changes leave rec_aktiv and the icon as they
        /// are.
        /// </summary>
        private void Watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            if (watcher.Status == GeoPositionStatus.NoData)
            {
                if (rec_aktiv)
                {
                    buttonText.ImageDefault = global::MFGeoViewer.Properties.Resources.Gps_off;
                    rec_aktiv = false;
                }
            }
        }

        /// <summary>
        /// The first fix after GPS was off switches the icon on, and every fix overwrites the
        /// stored coordinates.
        /// </summary>
        private void Watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            if (!rec_aktiv)
            {
                buttonText.ImageDefault = global::MFGeoViewer.Properties.Resources.Gps_on;
                rec_aktiv = true;
            }
            rec_coordx = e.Position.Location.Longitude;
            rec_coordy = e.Position.Location.Latitude;
        }

        /// <summary>
        /// Returns false after reporting the problem when the ini is missing, the map folder cannot
        /// be listed, no map is configured, the trial has run out or AddMap fails. The report goes
        /// to error.txt in RLP, Hessen and MFNG mode and to a message box otherwise.
        /// </summary>
        public bool InitMaps(string strPar)
        {
            int i, j;
            string strPath = "";
            string strLizenz = null;
            IniParser iniArgs;
            MapCache mc;
            Map[] map;
            string ret;

            // Both paths start at the program folder. MF.GeoViewer_Pfade.ini in that folder, if
            // present, can move them.
            Program.strPositionPath = Program.strPath;
            Program.strIniPath = Program.strPath;

            if (File.Exists(Program.strIniPath + Path.DirectorySeparatorChar + "MF.GeoViewer_Pfade.ini"))
            {
                iniArgs = new IniParser(Program.strIniPath + Path.DirectorySeparatorChar + "MF.GeoViewer_Pfade.ini");
                if (iniArgs.GetValue("Pfade", "MF.GeoViewer.ini_Pfad") != null)
                {
                    Program.strIniPath = iniArgs.GetValue("Pfade", "MF.GeoViewer.ini_Pfad");
                    // %Username% expands to the Windows user name, and an empty value falls back
                    // to the program folder. A single backslash becomes empty, so the separator
                    // appended later gives a root path such as "\MF.GeoViewer.ini".
                    Program.strIniPath = Program.strIniPath.Replace("%Username%", Environment.UserName);
                    if (Program.strIniPath == "") Program.strIniPath = Program.strPath;
                    if (Program.strIniPath == "\\") Program.strIniPath = "";
                }
                if (iniArgs.GetValue("Pfade", "Position.xml_Pfad") != null)
                {
                    Program.strPositionPath = iniArgs.GetValue("Pfade", "Position.xml_Pfad");
                    Program.strPositionPath = Program.strPositionPath.Replace("%Username%", Environment.UserName);
                    if (Program.strPositionPath == "") Program.strPositionPath = Program.strPath;
                    if (Program.strPositionPath == "\\") Program.strPositionPath = "";
                }
            }

            Program.strIniPath += Path.DirectorySeparatorChar + "MF.GeoViewer.ini";
            // The parser is created before the existence check, but values are only read inside
            // the branch below.
            iniArgs = new IniParser(Program.strIniPath);
            if (File.Exists(Program.strIniPath))
            {
                // Numeric keys go through int.Parse with no catch in this method, so a non-numeric
                // value throws out of InitMaps and the constructor.
                if (iniArgs.GetValue("Design", "Text-Groesse") != null) iLabelFont = int.Parse(iniArgs.GetValue("Design", "Text-Groesse"));
                if (iniArgs.GetValue("Design", "Text-Hoehe") != null) iLabelHeight = int.Parse(iniArgs.GetValue("Design", "Text-Hoehe"));
                if (iniArgs.GetValue("Design", "Text-Fett") != null) iLabelBold = int.Parse(iniArgs.GetValue("Design", "Text-Fett"));

                if (iniArgs.GetValue("Printscreen", "Pfad") != null) strPrintPfad = iniArgs.GetValue("Printscreen", "Pfad");
                if (iniArgs.GetValue("Printscreen", "Name") != null) strPrintPrefix = iniArgs.GetValue("Printscreen", "Name");
                // Adds a trailing separator so file names can be appended directly.
                if (strPrintPfad != "") if (strPrintPfad[strPrintPfad.Length - 1] != Path.DirectorySeparatorChar) strPrintPfad += Path.DirectorySeparatorChar;
                try
                {
                    if (strPrintPfad != null) Directory.CreateDirectory(strPrintPfad);
                    Directory.CreateDirectory(strPrintPfad);
                }
                catch { }
                if (iniArgs.GetValue("Printscreen", "Format") != null)
                    if (iniArgs.GetValue("Printscreen", "Format").ToLower() == "pdf") bFormatPdf = true;

                if (iniArgs.GetValue("MapCache", "MapCache") != null)
                    strMapCache = iniArgs.GetValue("MapCache", "MapCache");
                if (iniArgs.GetValue("MapCache", "MapCacheSplit") != null)
                    lMapCacheSplit = long.Parse(iniArgs.GetValue("MapCache", "MapCacheSplit"));

                // X sets a block count and X-Pixel a block size in pixels. Because X-Pixel is read
                // second, it overrides X when both are given; Y and Y-Pixel behave the same.
                if (iniArgs.GetValue("Matrix", "X") != null)
                {
                    iIniMatrixX = int.Parse(iniArgs.GetValue("Matrix", "X"));
                    iIniBlockWidth = 0;
                }
                if (iniArgs.GetValue("Matrix", "X-Pixel") != null)
                {
                    iIniMatrixX = 0;
                    iIniBlockWidth = int.Parse(iniArgs.GetValue("Matrix", "X-Pixel"));
                }

                if (iniArgs.GetValue("Matrix", "Y") != null)
                {
                    iIniMatrixY = int.Parse(iniArgs.GetValue("Matrix", "Y"));
                    iIniBlockHeight = 0;
                }
                if (iniArgs.GetValue("Matrix", "Y-Pixel") != null)
                {
                    iIniMatrixY = 0;
                    iIniBlockHeight = int.Parse(iniArgs.GetValue("Matrix", "Y-Pixel"));
                }

                // [Allgemein] Touch is preferred, and [Matrix] Touch is used only when it is
                // missing.
                if (iniArgs.GetValue("Allgemein", "Touch") != null) iTouch = int.Parse(iniArgs.GetValue("Allgemein", "Touch"));
                else if (iniArgs.GetValue("Matrix", "Touch") != null) iTouch = int.Parse(iniArgs.GetValue("Matrix", "Touch"));

                if (iniArgs.GetValue("Allgemein", "Standort") != null) standort = iniArgs.GetValue("Allgemein", "Standort");
                if (iniArgs.GetValue("Allgemein", "Adressdienst") != null) strAdressdienst = iniArgs.GetValue("Allgemein", "Adressdienst");

                // 1 starts first-initialisation mode: %Forstamt% stays unreplaced in map names and
                // paths, painting waits, and timerGis polls status.txt. timerGis_Tick sets the
                // value to 2 when initialisation is done.
                if (iniArgs.GetValue("Matrix", "Erstinitialisierung") != null) iErstinitialisierung = int.Parse(iniArgs.GetValue("Matrix", "Erstinitialisierung"));

                // For example, pixel blocks of 256 by 256 give "0256x0256", and a 4 by 3 matrix
                // gives "004x003".
                if (iIniMatrixX == 0) strPath = string.Format("{0,4:0000}x{1,4:0000}", iIniBlockWidth, iIniBlockHeight);
                else strPath = string.Format("{0,3:000}x{1,3:000}", iIniMatrixX, iIniMatrixY);

                // [Massstab] is used when it has a Stufen key, otherwise [Zoom]. Standard is read
                // from the same section.
                string sec = "Zoom";
                if (iniArgs.GetValue("Massstab", "Stufen") != null) sec = "Massstab";

                if (iniArgs.GetValue(sec, "Stufen") != null)
                {
                    string strZoomstufen = iniArgs.GetValue(sec, "Stufen");
                    // The array size is the comma count plus one, so "5000,10000,25000" has two
                    // commas and yields three steps. Values are parsed with invariant culture, so
                    // a dot is the decimal point.
                    int anz = strZoomstufen.Length - strZoomstufen.Replace(",", "").Length;
                    lStufen = new double[anz + 1];
                    anz = 0;
                    while (strZoomstufen.Length > 0)
                    {
                        int pos = strZoomstufen.IndexOf(',');
                        if (pos > 0)
                        {
                            lStufen[anz++] = double.Parse(strZoomstufen.Substring(0, pos), CultureInfo.InvariantCulture);
                            strZoomstufen = strZoomstufen.Remove(0, pos + 1);
                        }
                        else
                        {
                            lStufen[anz++] = double.Parse(strZoomstufen, CultureInfo.InvariantCulture);
                            strZoomstufen = "";
                        }
                    };
                }
                if (iniArgs.GetValue(sec, "Standard") != null)
                {
                    // Unlike Stufen, this value is parsed with the current culture.
                    lScale = double.Parse(iniArgs.GetValue(sec, "Standard"));
                    lDefScale = lScale;
                }

                // Keys starting with ';' are counted only to shrink the arrays and are skipped
                // below.
                Dictionary<string, string> dict = iniArgs.GetSection("Maps") ?? new Dictionary<string, string>();
                j = 0;
                foreach (KeyValuePair<string, string> kvp in dict) if (kvp.Key[0] == ';') j++;
                if (dict != null)
                {
                    int y = dict.Count - j;
                    strMapName = new string[y];
                    strMapPath = new string[y];
                    colMapTransparentColor = new Color[y];
                    strZoomMaps = new string[lStufen.Length];
                    int anz = 0;
                    foreach (KeyValuePair<string, string> kvp in dict) if (kvp.Key[0] != ';')
                        {
                            string s = kvp.Key;
                            // Keys of the form Zoom_A-B:Name[:COLOR] or Zoom_A:Name tie a map to
                            // the scale steps from A to B inclusive. With steps 5000, 10000,
                            // 25000, Zoom_5000-10000:Topo:WHITE puts "Topo" into strZoomMaps[0]
                            // and [1]. s then becomes "Topo:WHITE" for the name and colour
                            // handling below.
                            if ((s + "     ").Substring(0, 5) == "Zoom_")
                            {
                                s = s.Substring(s.IndexOf(':') + 1, s.Length - s.IndexOf(':') - 1);
                                string kar = kvp.Key.Substring(0, kvp.Key.IndexOf(':'));
                                bZoomMaps = true;
                                string val1 = kar.Substring(5, kar.Length - 5);
                                string val2;
                                if (val1.IndexOf('-') == -1) val2 = val1;
                                else
                                {
                                    val2 = val1.Substring(val1.IndexOf('-') + 1, val1.Length - val1.IndexOf('-') - 1);
                                    val1 = val1.Substring(0, val1.IndexOf('-'));
                                }
                                for (int x = 0; x < lStufen.Length; x++)
                                    if (lStufen[x] >= int.Parse(val1) && lStufen[x] <= int.Parse(val2))
                                        strZoomMaps[x] = s.Split(':')[0].Replace("%Forstamt%", strForstamt);
                            }
                            // Text after the first ':' of the remaining name is the transparent
                            // colour, passed to Program.GetColor in upper case.
                            if (!(s.IndexOf(":") == -1))
                            {
                                colMapTransparentColor[anz] = Program.GetColor(s.Substring(s.IndexOf(':') + 1, s.Length - s.IndexOf(':') - 1).ToUpper());
                                s = s.Substring(0, s.IndexOf(':'));
                            }
                            else colMapTransparentColor[anz] = Color.Transparent;
                            if (iErstinitialisierung == 1)
                            {
                                strMapName[anz] = s;
                                strMapPath[anz] = kvp.Value;
                            }
                            else
                            {
                                strMapName[anz] = s.Replace("%Forstamt%", strForstamt);
                                strMapPath[anz] = kvp.Value.Replace("%Forstamt%", strForstamt);
                            }
                            // A plain map fills only the steps that are still empty, while Zoom_
                            // keys overwrite their whole range. So a Zoom_ entry wins over a plain
                            // one whatever their order in the section.
                            if ((kvp.Key + "     ").Substring(0, 5) != "Zoom_")
                            {
                                for (int x = 0; x < strZoomMaps.Length; x++) if (strZoomMaps[x] == null) strZoomMaps[x] = strMapName[anz];
                            }
                            anz++;
                        }
                }
                if (iniArgs.GetValue("Fenster", "Vollbild") != null)
                    if (int.Parse(iniArgs.GetValue("Fenster", "Vollbild")) == 0) bVollbild = false;
                if (iniArgs.GetValue("Fenster", "Hoehe") != null)
                    iHeight = int.Parse(iniArgs.GetValue("Fenster", "Hoehe"));
                if (iniArgs.GetValue("Fenster", "Breite") != null)
                    iWidth = int.Parse(iniArgs.GetValue("Fenster", "Breite"));
                if (iniArgs.GetValue("Fixtasten", "Hoehe") != null)
                    iFixtasten = int.Parse(iniArgs.GetValue("Fixtasten", "Hoehe"));
                // The Positions-* and Position0-* keys set the same fields. Position0-* is read
                // later and wins when both exist.
                if (iniArgs.GetValue("Design", "Positions-Groesse") != null)
                    iPosGroesse = int.Parse(iniArgs.GetValue("Design", "Positions-Groesse"));
                if (iniArgs.GetValue("Design", "Positions-Form") != null)
                    strPosForm = iniArgs.GetValue("Design", "Positions-Form");
                if (iniArgs.GetValue("Design", "Positions-Farbe") != null)
                    strPosColor = iniArgs.GetValue("Design", "Positions-Farbe");

                if (iniArgs.GetValue("Design", "Position0-Groesse") != null)
                    iPosGroesse = int.Parse(iniArgs.GetValue("Design", "Position0-Groesse"));
                if (iniArgs.GetValue("Design", "Position0-Form") != null)
                    strPosForm = iniArgs.GetValue("Design", "Position0-Form");
                if (iniArgs.GetValue("Design", "Position0-Farbe") != null)
                    strPosColor = iniArgs.GetValue("Design", "Position0-Farbe");

                if (iniArgs.GetValue("Design", "Position1-Groesse") != null)
                    iPosGroesse1 = int.Parse(iniArgs.GetValue("Design", "Position1-Groesse"));
                if (iniArgs.GetValue("Design", "Position1-Form") != null)
                    strPosForm1 = iniArgs.GetValue("Design", "Position1-Form");
                if (iniArgs.GetValue("Design", "Position1-Farbe") != null)
                    strPosColor1 = iniArgs.GetValue("Design", "Position1-Farbe");

                if (iniArgs.GetValue("Design", "Position2-Groesse") != null)
                    iPosGroesse2 = int.Parse(iniArgs.GetValue("Design", "Position2-Groesse"));
                if (iniArgs.GetValue("Design", "Position2-Form") != null)
                    strPosForm2 = iniArgs.GetValue("Design", "Position2-Form");
                if (iniArgs.GetValue("Design", "Position2-Farbe") != null)
                    strPosColor2 = iniArgs.GetValue("Design", "Position2-Farbe");

                // One colour setting feeds both the Polter and the Label colour of the control.
                if (iniArgs.GetValue("Design", "Text-Hintergrundfarbe") != null)
                {
                    geoViewerControl1.PolterBackColor = Program.GetColor(iniArgs.GetValue("Design", "Text-Hintergrundfarbe").ToUpper());
                    geoViewerControl1.LabelBackColor = Program.GetColor(iniArgs.GetValue("Design", "Text-Hintergrundfarbe").ToUpper());
                }
                if (iniArgs.GetValue("Design", "Text-Transparenz") != null)
                {
                    geoViewerControl1.PolterBackColorOpacity = int.Parse(iniArgs.GetValue("Design", "Text-Transparenz"));
                    geoViewerControl1.LabelBackColorOpacity = int.Parse(iniArgs.GetValue("Design", "Text-Transparenz"));
                }
                if (iniArgs.GetValue("Design", "Text-Vordergrundfarbe") != null)
                {
                    geoViewerControl1.PolterForeColor = Program.GetColor(iniArgs.GetValue("Design", "Text-Vordergrundfarbe").ToUpper());
                    geoViewerControl1.LabelForeColor = Program.GetColor(iniArgs.GetValue("Design", "Text-Vordergrundfarbe").ToUpper());
                }
                if (iniArgs.GetValue("Design", "Text-Hintergrundfarbe-Aktiv") != null)
                    geoViewerControl1.colActive = Program.GetColor(iniArgs.GetValue("Design", "Text-Hintergrundfarbe-Aktiv").ToUpper());

                if (iniArgs.GetValue("Design", "Verbindungen") != null)
                    if (iniArgs.GetValue("Design", "Verbindungen") == "1") geoViewerControl1.ShowConnectors(Color.Red, 2f);

                if (iniArgs.GetValue("Design", "Entfernung") != null)
                    if (iniArgs.GetValue("Design", "Entfernung") == "1") geoViewerControl1.ShowScale(true);

                if (iniArgs.GetValue("Lizenz", "Lizenz") != null)
                    strLizenz = iniArgs.GetValue("Lizenz", "Lizenz");

                symbolPos0 = new Symbol();
                symbolPos0.Color = Program.GetColor(strPosColor.ToUpper());
                if (strPosForm == "Dreieck") symbolPos0.Form = SymbolForm.Triangle;
                else if (strPosForm == "Quadrat") symbolPos0.Form = SymbolForm.Rectangle;
                else symbolPos0.Form = SymbolForm.Circle;
                symbolPos0.Size = iPosGroesse;

                symbolPos1 = new Symbol();
                symbolPos1.Color = Program.GetColor(strPosColor1.ToUpper());
                if (strPosForm1 == "Dreieck") symbolPos1.Form = SymbolForm.Triangle;
                else if (strPosForm1 == "Quadrat") symbolPos1.Form = SymbolForm.Rectangle;
                else symbolPos1.Form = SymbolForm.Circle;
                symbolPos1.Size = iPosGroesse1;

                symbolPos2 = new Symbol();
                symbolPos2.Color = Program.GetColor(strPosColor2.ToUpper());
                if (strPosForm2 == "Dreieck") symbolPos2.Form = SymbolForm.Triangle;
                else if (strPosForm2 == "Quadrat") symbolPos2.Form = SymbolForm.Rectangle;
                else symbolPos2.Form = SymbolForm.Circle;
                symbolPos2.Size = iPosGroesse2;

                // The three fonts are equal but separate objects, one per marker symbol.
                FontStyle fs = FontStyle.Regular;
                if (iLabelBold == 1) fs = FontStyle.Bold;
                font0 = new Font("Tahoma", iLabelFont, fs);
                font1 = new Font("Tahoma", iLabelFont, fs);
                font2 = new Font("Tahoma", iLabelFont, fs);

                // Stored in Program for AddGeometry, which writes to this KML file when
                // Program.bKmlFile is set and to this table when Program.bGeoDb is set.
                if (iniArgs.GetValue("KML", "Kml") != null) Program.strKml = iniArgs.GetValue("KML", "Kml");

                if (iniArgs.GetValue("GEODB", "Connection") != null) Program.strDbConnection = iniArgs.GetValue("GEODB", "Connection");
                if (iniArgs.GetValue("GEODB", "Table") != null) Program.strDbTable = iniArgs.GetValue("GEODB", "Table");

            }
            else
            {
                // error.txt is overwritten, not appended, so it holds only the latest report.
                // Every report below follows the same pattern.
                if (Program.strParameter == "RLP" || Program.strParameter == "Hessen" || Program.strParameter == "MFNG")
                {
                    StreamWriter sw = new StreamWriter(Program.strPositionPath + Path.DirectorySeparatorChar + "error.txt", false, System.Text.Encoding.Default);
                    sw.WriteLine("MF.GeoViewer.ini fehlt, GeoViewer kann nicht gestartet werden!");
                    sw.Close();
                }
                else
                {
                    MessageBox.Show("MF.GeoViewer.ini fehlt, GeoViewer kann nicht gestartet werden!", "MobileForst GeoViewer");
                }
                return false;
            }


            try
            {
                if (strMapPath.Length > 0)
                {
                    // If the first map path still contains %Forstamt%.tif (left unreplaced, as
                    // with Erstinitialisierung 1), the map list is replaced by every .tif in that
                    // path's folder. For example, C:\maps\%Forstamt%.tif lists C:\maps\*.tif, and
                    // each map is named after its file without the extension.
                    if (strMapPath[0].IndexOf("%Forstamt%.tif") != -1)
                    {
                        DirectoryInfo dir = new DirectoryInfo(strMapPath[0].Substring(0, strMapPath[0].IndexOf("%Forstamt%.tif")));
                        FileInfo[] files = dir.GetFiles("*.tif");
                        int x = files.Length;
                        strMapName = new string[x];
                        strMapPath = new string[x];
                        // Every .tif takes the transparent colour of the entry it comes from.
                        Color colFirst = colMapTransparentColor[0];
                        colMapTransparentColor = new Color[x];
                        for (int y = 0; y < x; y++)
                        {
                            strMapName[y] = files[y].Name.Replace(".tif", "").Replace(".TIF", "").Replace(".Tif", "");
                            strMapPath[y] = files[y].FullName;
                            colMapTransparentColor[y] = colFirst;
                        }
                    }
                }
            }
            catch (Exception er)
            {
                if (Program.strParameter == "RLP" || Program.strParameter == "Hessen" || Program.strParameter == "MFNG")
                {
                    StreamWriter sw = new StreamWriter(Program.strPositionPath + Path.DirectorySeparatorChar + "error.txt", false, System.Text.Encoding.Default);
                    sw.WriteLine(er.Message + " GeoViewer kann nicht gestartet werden!");
                    sw.Close();
                }
                else
                {
                    MessageBox.Show(er.Message + " GeoViewer kann nicht gestartet werden!", "MobileForst GeoViewer");
                }
                return false;
            }
            if (strMapPath.Length == 0)
            {
                if (Program.strParameter == "RLP" || Program.strParameter == "Hessen" || Program.strParameter == "MFNG")
                {
                    StreamWriter sw = new StreamWriter(Program.strPositionPath + Path.DirectorySeparatorChar + "error.txt", false, System.Text.Encoding.Default);
                    sw.WriteLine("GeoViewer kann nicht gestartet werden, da keine Karte konfiguriert ist!");
                    sw.Close();
                }
                else
                {
                    MessageBox.Show("GeoViewer kann nicht gestartet werden, da keine Karte konfiguriert ist!", "MobileForst GeoViewer");
                }
                return false;
            }
            else
            {
                dUtmX = new double[strMapPath.Length];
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
                dPixelsX = new double[strMapPath.Length];
                dPixelsY = new double[strMapPath.Length];

                // The cache uses block pixel size or block counts, matching whichever [Matrix]
                // form the ini used.
                mc = new MapCache();

                mc.Directory = strMapCache;
                mc.MapCacheSplit = lMapCacheSplit;

                if (iIniMatrixX == 0)
                {
                    mc.MatrixPixelX = iIniBlockWidth;
                    mc.MatrixPixelY = iIniBlockHeight;
                }
                else
                {
                    mc.MatrixX = (int)iIniMatrixX;
                    mc.MatrixY = (int)iIniMatrixY;
                }
                mc.Touch = iTouch;
                mc.Erstinitialisierung = iErstinitialisierung;

                map = new Map[strMapPath.Length];
                for (int x = 0; x < strMapPath.Length; x++)
                {
                    map[x] = new Map();
                    map[x].Name = strMapName[x];
                    map[x].ZoomVon = Zoom.M10K;
                    map[x].ZoomBis = Zoom.M100K;
                    if (strMapPath[x].IndexOf("http://") != -1 || strMapPath[x].IndexOf("https://") != -1)
                    {
                        map[x].UseMapCache = false;
                        int pos = strMapPath[x].LastIndexOf('?');
                        map[x].Path = strMapPath[x].Substring(0, pos);
                        string para = strMapPath[x].Substring(pos + 1, strMapPath[x].Length - pos - 1);
                        pos = para.IndexOf(';');
                        if (pos == -1) map[x].Layer = para;
                        else
                        {
                            map[x].Layer = para.Substring(0, pos);
                            para = para.Substring(pos + 1, para.Length - pos - 1);
                            pos = para.IndexOf("Benutzer=");
                            if (pos != -1)
                            {
                                map[x].Username = "";
                                for (int p = pos + 9; p < para.Length; p++)
                                {
                                    if (para[p] == ';') break;
                                    map[x].Username += para[p].ToString();
                                }
                            }
                            // An option given with no value becomes null.
                            if (map[x].Username == "") map[x].Username = null;
                            pos = para.IndexOf("Passwort=");
                            if (pos != -1)
                            {
                                map[x].Password = "";
                                for (int p = pos + 9; p < para.Length; p++)
                                {
                                    if (para[p] == ';') break;
                                    map[x].Password += para[p].ToString();
                                }
                            }
                            if (map[x].Password == "") map[x].Password = null;
                            pos = para.IndexOf("mc=1");
                            if (pos != -1)
                            {
                                map[x].UseMapCache = true;
                            }
                        }
                    }
                    else
                    {
                        map[x].Path = strMapPath[x];
                        map[x].UseMapCache = true;
                    }
                    map[x].TransparentColor = colMapTransparentColor[x];
                }

                // RLP mode skips the licence check and always runs as basis.
                if (Program.strParameter == "RLP")
                {
                    strCaption = "basis";
                    this.Text = "MF.GeoViewer(Basis)";
                }
                else
                {

                    // Trial bookkeeping in the registry: LIC0 holds the day number last seen, LIC1
                    // the used-day counter encoded by Crypt, and LIC3 an accepted licence key. The
                    // defaults are today and an encoded 0. If an entry is missing, int.Parse
                    // throws on null, the catch keeps the defaults, and the counter starts at 0.
                    string strKey = null;
                    long iTag, iCrypt, iDecrypt;
                    iTag = (DateTime.Now - DateTime.MinValue).Days;
                    iCrypt = Crypt(0);

                    RegistryKey rk = Registry.CurrentUser.CreateSubKey("SOFTWARE");
                    RegistryKey rkL = rk.CreateSubKey("Ixrira");
                    RegistryKey rkG = rkL.CreateSubKey("GV-WFP");
                    // The key name under SOFTWARE comes from the first five characters of the
                    // software version, so each version keeps its own trial count.
                    RegistryKey rkV = rkG.CreateSubKey(ClassAppBase.GetSwVersion().Substring(0, 5));
                    
                    if (rk != null)
                    {
                        if (rkL != null)
                        {
                            if (rkG != null)
                            {
                                if (rkV != null)
                                {
                                    try
                                    {
                                        strKey = (string)rkV.GetValue("LIC3");
                                        iTag = int.Parse((string)rkV.GetValue("LIC0"));
                                        iCrypt = int.Parse((string)rkV.GetValue("LIC1"));
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                    // The counter rises by one per calendar day the viewer starts on, not per day
                    // elapsed. If counter 3 was stored on an earlier day, today it is decoded,
                    // Crypt(4) is stored, and lLic below is 15 - 4 = 11. A value that does not
                    // decode stays long.MaxValue, which makes the trial expired.
                    if (iTag != (DateTime.Now - DateTime.MinValue).Days)
                    {
                        iTag = (DateTime.Now - DateTime.MinValue).Days;
                        iDecrypt = Decrypt(iCrypt);
                        if (iDecrypt == long.MaxValue) iCrypt = iDecrypt;
                        else iCrypt = Crypt(iDecrypt + 1);
                    }
                    iDecrypt = Decrypt(iCrypt);

                   
                    int iLizenz = 1;
                    long lLic;

                    // Three expected keys are computed, one per edition name. The serial number
                    // from the last call stays in ClassDbAppBase.SerialNumber, and that is what
                    // LIC2 stores.
                    ClassAppBase.AppName = "GeoViewer";
                    ClassDbAppBase.SerialNumber = ClassDbAppBase.GetSerialNumber();
                    string strKey1 = ClassDbAppBase.GetLicenseKey();

                    ClassAppBase.AppName = "GeoViewer+";
                    ClassDbAppBase.SerialNumber = ClassDbAppBase.GetSerialNumber();
                    string strKey2 = ClassDbAppBase.GetLicenseKey();

                    ClassAppBase.AppName = "GeoViewer-Professional";
                    ClassDbAppBase.SerialNumber = ClassDbAppBase.GetSerialNumber();
                    string strKey3 = ClassDbAppBase.GetLicenseKey();

                    bool bDemo;
                    int iDefaultDemoLizenz;

                    // Runs at most twice. The first pass checks the stored and ini keys, and the
                    // second (iLizenz 2) checks the text typed into Form2. Every continue sets
                    // iLizenz to 2, and the second pass always leaves.
                    while (true)
                    {
                        bDemo = false;
                        // Later matches overwrite earlier ones, so pro beats plus and plus beats
                        // basis; in wfp mode only the pro key counts. A matching key from the ini
                        // or Form2 is stored as LIC3, so the next start finds it without input.
                        if (strKey == strKey1 && Program.strParameter != "wfp") { bDemo = true; strCaption = "basis"; }
                        if (strKey == strKey2 && Program.strParameter != "wfp") { bDemo = true; strCaption = "plus"; }
                        if (strKey == strKey3) { bDemo = true; strCaption = "pro"; }
                        if (strLizenz == strKey1 && strCaption == "demo" && Program.strParameter != "wfp") { rkV.SetValue("LIC3", strKey1, RegistryValueKind.String); bDemo = true; strCaption = "basis"; }
                        if (strLizenz == strKey2 && strCaption != "pro" && Program.strParameter != "wfp") { rkV.SetValue("LIC3", strKey2, RegistryValueKind.String); bDemo = true; strCaption = "plus"; }
                        if (strLizenz == strKey3) { rkV.SetValue("LIC3", strKey3, RegistryValueKind.String); bDemo = true; strCaption = "pro"; }

                        if (iLizenz == 2) if (bDemo) MessageBox.Show("Lizenz ist korrekt!", "MobileForst GeoViewer");
                        if (bDemo) break;

                        bool bWithMessage = true;
                        iDefaultDemoLizenz = 15;
                        // These two Lizenz values only set the trial length to 30 or 15 days and
                        // silence the trial messages; they never make bDemo true.
                        if (strLizenz == "473830") { iDefaultDemoLizenz = 30; bWithMessage = false; }
                        if (strLizenz == "47380") { iDefaultDemoLizenz = 15; bWithMessage = false; }

                        // Shown only on the second pass, and only when something was typed.
                        if (iLizenz == 2 && strLizenz != "" && bWithMessage) MessageBox.Show("Lizenz falsch!", "MobileForst GeoViewer");

                        // Written on every pass without a valid key, so the day and counter from
                        // above are persisted even when the method then returns false.
                        rkV.SetValue("LIC0", iTag.ToString(), RegistryValueKind.String);
                        rkV.SetValue("LIC1", iCrypt.ToString(), RegistryValueKind.String);
                        rkV.SetValue("LIC2", ClassDbAppBase.SerialNumber, RegistryValueKind.String);

                        // Days left, for example 15 - 4 = 11; a value below 1 means the trial has
                        // expired.
                        lLic = iDefaultDemoLizenz - iDecrypt;
                        // Expired: integration modes write the message, "0" and the basis key to
                        // error.txt and return false. Other modes give one chance to type a key in
                        // Form2 and retry.
                        if (lLic < 1)
                        {
                            if (Program.strParameter == "RLP" || Program.strParameter == "Hessen" || Program.strParameter == "MFNG")
                            {
                                StreamWriter sw = new StreamWriter(Program.strPositionPath + Path.DirectorySeparatorChar + "error.txt", false, System.Text.Encoding.Default);
                                sw.WriteLine("Demoversion (Demo-Zeitraum abgelaufen)");
                                sw.WriteLine("0");
                                sw.WriteLine(strKey1);
                                sw.Close();
                            }
                            else
                            {
                                if (iLizenz == 1)
                                {
                                    Form2 frm = new Form2();
                                    frm.label1.Text = "Professional-Demoversion (Demo-Zeitraum abgelaufen)";
                                    frm.ShowDialog();
                                    strLizenz = frm.textBox2.Text.Trim();
                                    iLizenz = 2;
                                    continue;
                                }
                            }
                            return false;
                        }
                        // Shows the remaining days, with "Tag" for exactly 1 and "Tage" otherwise.
                        // Integration modes write the message, day count and basis key to
                        // error.txt. Other modes offer Form2 once and, after the second pass, keep
                        // running as demo.
                        if (bWithMessage)
                        {
                            string strMessage;
                            if (Program.strParameter == "wfp")
                                if (lLic == 1) strMessage = ("Professional-Demoversion (xxx Tag)").Replace("xxx", lLic.ToString());
                                else strMessage = ("Professional-Demoversion (xxx Tage)").Replace("xxx", lLic.ToString());
                            else
                                if (lLic == 1) strMessage = ("Demoversion (xxx Tag)").Replace("xxx", lLic.ToString());
                            else strMessage = ("Demoversion (xxx Tage)").Replace("xxx", lLic.ToString());
                            if (Program.strParameter == "RLP" || Program.strParameter == "Hessen" || Program.strParameter == "MFNG")
                            {
                                StreamWriter sw = new StreamWriter(Program.strPositionPath + Path.DirectorySeparatorChar + "error.txt", false, System.Text.Encoding.Default);
                                sw.WriteLine(strMessage);
                                sw.WriteLine(lLic.ToString());
                                sw.WriteLine(strKey1);
                                sw.Close();
                                break;
                            }
                            else
                            {
                                if (iLizenz != 1) break;
                                Form2 frm = new Form2();
                                frm.label1.Text = strMessage;
                                frm.ShowDialog();
                                strLizenz = frm.textBox2.Text.Trim();
                                iLizenz = 2;
                                continue;
                            }
                        }
                        else
                        {
                            // Silent trial, set by a special Lizenz value: integration modes still
                            // write "Demoversion", the day count and the basis key to error.txt.
                            if (Program.strParameter == "RLP" || Program.strParameter == "Hessen" || Program.strParameter == "MFNG")
                            {
                                string strMessage = ("Demoversion");
                                StreamWriter sw = new StreamWriter(Program.strPositionPath + Path.DirectorySeparatorChar + "error.txt", false, System.Text.Encoding.Default);
                                sw.WriteLine(strMessage);
                                sw.WriteLine(lLic.ToString());
                                sw.WriteLine(strKey1);
                                sw.Close();
                            }
                        }
                        break;
                    }
                    rkV.Close();
                    rkG.Close();
                    rkL.Close();
                    rk.Close();

                    if (strCaption == "demo") if (Program.strParameter == "wfp") this.Text = "MF.GeoViewer(Professional-Demoversion)"; else this.Text = "MF.GeoViewer(Demo)"; 
                    if (strCaption == "basis") this.Text = "MF.GeoViewer(Basis)";
                    if (strCaption == "plus") this.Text = "MF.GeoViewer(Plus)";
                    if (strCaption == "pro") this.Text = "MF.GeoViewer(Professional)";
                }

                // Integration modes use yellow button gradients, and the control starts with
                // painting switched off both at init and afterwards.
                if (Program.strParameter == "RLP" || Program.strParameter == "Hessen" || Program.strParameter == "MFNG")
                {
                    this.buttonBack.GradientColors = new Resco.Controls.OutlookControls.GradientColor(Color.White, Color.Yellow, Resco.Controls.OutlookControls.FillDirection.TopToBottom);
                    this.buttonBack.GradientColorsPressed = new Resco.Controls.OutlookControls.GradientColor(Color.Yellow, Color.White, Resco.Controls.OutlookControls.FillDirection.TopToBottom);
                    this.buttonPlus.GradientColors = new Resco.Controls.OutlookControls.GradientColor(Color.White, Color.Yellow, Resco.Controls.OutlookControls.FillDirection.TopToBottom);
                    this.buttonPlus.GradientColorsPressed = new Resco.Controls.OutlookControls.GradientColor(Color.Yellow, Color.White, Resco.Controls.OutlookControls.FillDirection.TopToBottom);
                    this.buttonMinus.GradientColors = new Resco.Controls.OutlookControls.GradientColor(Color.White, Color.Yellow, Resco.Controls.OutlookControls.FillDirection.TopToBottom);
                    this.buttonMinus.GradientColorsPressed = new Resco.Controls.OutlookControls.GradientColor(Color.Yellow, Color.White, Resco.Controls.OutlookControls.FillDirection.TopToBottom);
                    this.buttonReturn.GradientColors = new Resco.Controls.OutlookControls.GradientColor(Color.White, Color.Yellow, Resco.Controls.OutlookControls.FillDirection.TopToBottom);
                    this.buttonReturn.GradientColorsPressed = new Resco.Controls.OutlookControls.GradientColor(Color.Yellow, Color.White, Resco.Controls.OutlookControls.FillDirection.TopToBottom);

                    geoViewerControl1.bPaintOnInit = false;
                    geoViewerControl1.bPaint = false;
                    timer1.Interval = 100;
                    // Armed when the form first shows: the map's first paint lets timer ticks
                    // through, and a tick before the form shows would leave it showing.
                    Shown += delegate { timer1.Enabled = true; };
                }
                if (Program.strParameter == "wfp")
                {
                    geoViewerControl1.bPaintOnInit = false;
                    geoViewerControl1.bPaint = false;
                }

                geoViewerControl1.bEnablePanelDragDrop = true;
                geoViewerControl1.strIniPath = Program.strIniPath;
                geoViewerControl1.strPositionPath = Program.strPositionPath;
                // AddMap returns null on success and otherwise the error text reported below. The
                // start form is hidden in both cases.
                ret = geoViewerControl1.AddMap(mc, map);
                Program.formStart.Hide();
                if (ret == null)
                {
                    geoViewerControl1.ActivePoint(symbolPos0, font0);
                }
                else
                {
                    if (Program.strParameter == "RLP" || Program.strParameter == "Hessen" || Program.strParameter == "MFNG")
                    {
                        StreamWriter sw = new StreamWriter(Program.strPositionPath + Path.DirectorySeparatorChar + "error.txt", false, System.Text.Encoding.Default);
                        sw.WriteLine(ret);
                        sw.Close();
                    }
                    else MessageBox.Show(ret);
                    return false;
                }

                // Full screen takes the primary screen's size. In standalone and wfp mode the
                // taskbar is hidden too, and DoClose shows it again.
                if (bVollbild)
                {
                    FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                    iWidth = Screen.PrimaryScreen.Bounds.Width;
                    iHeight = Screen.PrimaryScreen.Bounds.Height;
                    StartPosition = FormStartPosition.Manual;
                    Location = new System.Drawing.Point(0, 0);
                    Size = new Size(iWidth, iHeight);
                    if (Program.strParameter == "standalone" || Program.strParameter == "wfp") TaskbarHide.Taskbar.Hide();
                }
                else
                {
                    // Windowed mode takes its outer size from [Fenster] Breite and Hoehe and
                    // removes the last entry of the window's system menu.
                    FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                    Location = new System.Drawing.Point(0, 0);
                    Size = new Size(iWidth, iHeight);
                    // Read after the form is resized, so iWidth and iHeight exclude border and
                    // caption.
                    iWidth = ClientSize.Width;
                    iHeight = ClientSize.Height;
                    StartPosition = FormStartPosition.CenterScreen;
                    ControlBox = true;
                    MinimizeBox = true;
                    IntPtr ptrMenu = Externals.GetSystemMenu(this.Handle, false);
                    int count = Externals.GetMenuItemCount(ptrMenu);
                    Externals.RemoveMenu(ptrMenu, count - 1, Externals.MF_BYPOSITION);
                }

                // Pro layout, also used for demo in wfp mode: a vertical panel on the left, one
                // seventh of the height wide. A height of 700 gives a 100 px panel and a map
                // starting at x = 100.
                if (strCaption == "pro" || strCaption == "demo" && Program.strParameter == "wfp") 
                {
                    int wpanel = iHeight / 7;
                    geoViewerControl1.Bounds = new Rectangle(wpanel, 0, iWidth - wpanel, iHeight);

                    panel1.Bounds = new Rectangle(0, 0, wpanel, iHeight);
                    panel1.BackColor = Color.White;
                    SetButtonProperties(buttonBack);
                    SetButtonProperties(buttonPlus);
                    SetButtonProperties(buttonMinus);
                    SetButtonProperties(buttonText);
                    SetButtonProperties(buttonInfo);
                    SetButtonProperties(buttonSearch);
                    SetButtonProperties(buttonReturn);
                }
                else
                {
                    // Bottom panel: a height of 800 with Fixtasten 0 gives an 80 px panel, a map
                    // 720 high and buttons 77 high. iHeight becomes 720 for ShowFixKeys.
                    i = iFixtasten == 0 ? iHeight / 10 : iFixtasten;
                    geoViewerControl1.Bounds = new Rectangle(0, 0, iWidth, iHeight - i);

                    panel1.Bounds = new Rectangle(0, iHeight - i, iWidth, i);

                    this.buttonBack.Height = i - 3;
                    iHeight -= i;
                }

                // Message ids are kept in Program and registered only while still 0, so they are
                // registered once per process; MyMessageWindow is also created once.
                if (Program._msgNoPosition == 0) Program._msgNoPosition = Externals.RegisterWindowMessage("WM_GIS_NOPOSITION");
                if (Program._msgClose == 0) Program._msgClose = Externals.RegisterWindowMessage("WM_GIS_CLOSE");
                if (Program._msgPosition == 0) Program._msgPosition = Externals.RegisterWindowMessage("WM_GIS_POSITION");
                if (Program._msgAllPositions == 0) Program._msgAllPositions = Externals.RegisterWindowMessage("WM_GIS_ALLPOSITIONS");
                if (Program._msgCancel == 0) Program._msgCancel = Externals.RegisterWindowMessage("WM_GIS_CANCEL");
                if (Program._msgWindow == 0) Program._msgWindow = Externals.RegisterWindowMessage("WM_GIS_WINDOW");
                if (msgwindow == null) msgwindow = new MyMessageWindow(this);

                if (Program.strParameter == "wfp") bAbfuhrkarte = true;

                // SendMessage to the form's own message window is synchronous, so whatever that
                // window does for WM_GIS_ALLPOSITIONS is done before layout continues.
                if (Program.strParameter == "standalone" || Program.strParameter == "wfp")
                {
                    Externals.SendMessage(msgwindow.Handle, Program._msgAllPositions, IntPtr.Zero, IntPtr.Zero);
                }

                if (strCaption == "pro" || strCaption == "demo" && Program.strParameter == "wfp")
                    ShowFixKeys(true);
                else ShowFixKeys(bAbfuhrkarte);

                // Icon edge k is the smaller side of buttonBack minus a margin of 5, or 30 in the
                // pro layout. Pro with height 700 gives 94 px square buttons and k = 64; bottom
                // layout buttons 77 px high give k = 72.
                i = 5;
                if (strCaption == "pro" || strCaption == "demo" && Program.strParameter == "wfp") i = 30;
                int k; // aktuelle groesse für ikons
                if (buttonBack.Height < buttonBack.Width) k = this.buttonBack.Height - i;
                else k = this.buttonBack.Width - i;

                buttonBack.MaxStretchImageSize = new Size(k, k);
                buttonPlus.MaxStretchImageSize = new Size(k, k);
                buttonMinus.MaxStretchImageSize = new Size(k, k);
                this.buttonReturn.MaxStretchImageSize = new Size(k, k);
                this.buttonText.MaxStretchImageSize = new Size(k, k);
                buttonSearch.MaxStretchImageSize = new Size(k, k);
                buttonInfo.MaxStretchImageSize = new Size(k, k);

                geoViewerControl1.lStufen = this.lStufen;
                geoViewerControl1.lScale = this.lDefScale;
                geoViewerControl1.lDefScale = lDefScale;

                // With KML input, or when points cannot be set, the control fits the scale to the
                // content. The resulting scale is then inserted into the control's step list
                // unless it already is a step.
                if (!bCanSetPolter || Program.bKmlFile)
                {
                    if (Program.bKmlFile) geoViewerControl1.PerformAutoScale(true);
                    else geoViewerControl1.PerformAutoScale();
                    if (iErstinitialisierung != 1) geoViewerControl1.bPaint = true;
                    geoViewerControl1.PerformOptimalLayout();

                    // i ends at the first step larger than the scale, at Length when none is
                    // larger, or at -1 when the scale equals a step. Steps 5000, 10000, 25000 with
                    // scale 7000 give i = 1, and the control gets 5000, 7000, 10000, 25000.
                    for (i = 0; i < lStufen.Length; i++)
                    {
                        if (geoViewerControl1.lScale < lStufen[i])
                        {
                            break;
                        }
                        else if (geoViewerControl1.lScale == lStufen[i])
                        {
                            i = -1;
                            break;
                        }
                    }
                    if (i != -1)
                    {
                        geoViewerControl1.lStufen = new double[lStufen.Length + 1];
                        int j1 = 0;
                        for (int j0 = 0; j0 < geoViewerControl1.lStufen.Length; j0++)
                        {
                            if (j0 == i)
                            {
                                geoViewerControl1.lStufen[j0] = geoViewerControl1.lScale;
                                j1 = 1;
                            }
                            else geoViewerControl1.lStufen[j0] = lStufen[j0 - j1];
                        }
                    }
                }
                else if (iErstinitialisierung != 1)
                {
                    geoViewerControl1.bPaint = true;
                    geoViewerControl1.Paint();
                }

                // First initialisation: the form stays disabled behind a progress text while
                // timerGis polls status.txt every 5 s.
                if (iErstinitialisierung == 1)
                {
                    timerGis = new System.Windows.Forms.Timer();
                    timerGis.Tick += new EventHandler(timerGis_Tick);
                    timerGis.Interval = 5000;
                    timerGis.Enabled = true;
                    this.Enabled = false;
                    geoViewerControl1.ClearMap();
                    textBox1.Visible = true;
                    textBox1.Bounds = new Rectangle(buttonBack.Width + 20, 20, 300, 30);
                    textBox1.Text = "Erstinitialisierung läuft... ";
                }


                return true;
            }
       
        }

        /// <summary>
        /// Reads the first line of status.txt in the position folder. "999" means done: the file is
        /// deleted and Erstinitialisierung becomes 2. Any other line is shown as a percentage, and
        /// a missing or unreadable file just waits for the next tick.
        /// </summary>
        private void timerGis_Tick(object sender, EventArgs e)
        {
            try
            {
                StreamReader sr = new StreamReader(Program.strPositionPath + Path.DirectorySeparatorChar + "status.txt", Encoding.ASCII);
                string status = sr.ReadLine();
                sr.Close();
                if (status == "999")
                {
                    System.IO.File.Delete(Program.strPositionPath + Path.DirectorySeparatorChar + "status.txt");
                    iErstinitialisierung = 2;
                }
                else
                {
                    textBox1.Text = "Erstinitialisierung läuft... " + status + "%";
                    return;
                }
            }
            catch
            {
                return;
            }
            // Once done, hides the progress text, stops polling, re-enables the form and lets the
            // control paint and run its own timer.
            textBox1.Visible = false;
            timerGis.Enabled = false;
            this.Enabled = true;
            geoViewerControl1.bPaint = true;
            geoViewerControl1.bPaintOnInit = true;
            geoViewerControl1.timer1.Enabled = true;

        }

        /// <summary>
        /// Styles panel buttons for the vertical pro layout: contrast style, half-transparent
        /// background and raised border.
        /// </summary>
        private void SetButtonProperties(ImageButton button)
        {
            button.Text = "";
            button.ButtonStyle = Resco.Controls.OutlookControls.ImageButton.ButtonType.Contrast;
            button.BackgroundOpacity = .5;
            button.PressedBackColor = Color.DimGray;
            button.BorderColor = Color.Black;
            button.BorderCornerSize = 10;
            button.BorderStyle = Resco.Controls.RescoBorderStyle.Raised3D;
            button.BorderSize = 2;
            button.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Places the panel buttons. With all set, the full set is shown; otherwise only Back,
        /// Plus, Minus and Return remain in the bottom layout, and Info and Search are hidden in
        /// the pro layout.
        /// </summary>
        private void ShowFixKeys(bool all)
        {
            int w;
            int h = buttonBack.Height;
            if (all)
            {
                buttonText.Visible = true;
                buttonInfo.Visible = true;
                if (strCaption == "pro" || strCaption == "demo" && Program.strParameter == "wfp")
                {
                    // Vertical stack of square buttons, iHeight/7 - 6 wide with 6 px gaps. With
                    // iHeight 700 they are 94 px and start at y = 3, 103, 203 and so on up to 603,
                    // the last ending at 697.
                    w = iHeight / 7 - 6;
                    h = w;
                    buttonSearch.Visible = true;
                    buttonBack.Bounds = new Rectangle(2, 3, w, h);
                    buttonPlus.Bounds = new Rectangle(2, this.buttonBack.Bottom + 6, w, h);
                    buttonMinus.Bounds = new Rectangle(2, this.buttonPlus.Bottom + 6, w, h);
                    buttonText.Bounds = new Rectangle(2, this.buttonMinus.Bottom + 6, w, h);
                    buttonInfo.Bounds = new Rectangle(2, this.buttonText.Bottom + 6, w, h);
                    buttonSearch.Bounds = new Rectangle(2, this.buttonInfo.Bottom + 6, w, h);
                    buttonReturn.Bounds = new Rectangle(2, this.buttonSearch.Bottom + 6, w, h);
                }
                else
                {
                    // Six slots of iWidth/6 - 2; Search is hidden and Return takes the slot after
                    // Info up to the right edge. At width 1200 the buttons are 198 px at x = 1,
                    // 201, 401, 601 and 801, and Return sits at 1001, 198 wide.
                    w = iWidth / 6 - 2;
                    buttonSearch.Visible = false;
                    buttonBack.Bounds = new Rectangle(1, 2, w, h);
                    buttonPlus.Bounds = new Rectangle(this.buttonBack.Right + 2, 2, w, h);
                    buttonMinus.Bounds = new Rectangle(this.buttonPlus.Right + 2, 2, w, h);
                    buttonText.Bounds = new Rectangle(this.buttonMinus.Right + 2, 2, w, h);
                    buttonInfo.Bounds = new Rectangle(this.buttonText.Right + 2, 2, w, h);
                    buttonSearch.Bounds = new Rectangle(this.buttonInfo.Right + 2, 2, w, h);
                    buttonReturn.Bounds = new Rectangle(this.buttonInfo.Right + 2, 2, iWidth - buttonInfo.Right - 3, h);
                }
            }
            else
            {
                if (strCaption == "pro" || strCaption == "demo" && Program.strParameter == "wfp") 
                {
                    buttonInfo.Visible = false;
                    buttonSearch.Visible = false;
                }
                else
                {
                    // Four slots of iWidth/4 - 2, with Return stretched to the right edge.
                    w = iWidth / 4 - 2;
                    buttonText.Visible = false;
                    buttonInfo.Visible = false;
                    buttonSearch.Visible = false;
                    buttonBack.Bounds = new Rectangle(1, 2, w, h);
                    buttonPlus.Bounds = new Rectangle(this.buttonBack.Right + 2, 2, w, h);
                    buttonMinus.Bounds = new Rectangle(this.buttonPlus.Right + 2, 2, w, h);
                    buttonReturn.Bounds = new Rectangle(this.buttonMinus.Right + 2, 2, iWidth - buttonMinus.Right - 3, h);
                }
            }

            // The text box is kept just right of the Back button, where loading and progress
            // messages appear.
            textBox1.Bounds = new Rectangle(buttonBack.Width + 20, 20, 300, 30);
        }

        /// <summary>
        /// Returns to normal mode: no text input, no geometry, marktype 0 and the default icon on
        /// the Info button.
        /// </summary>
        private void ResetMarkType()
        {
            bText = false;
            bListeninformation = false;
            bPolygon = false;
            marktype = 0;
            buttonInfo.ImageDefault = global::MFGeoViewer.Properties.Resources.Wood;
        }

        /// <summary>
        /// Back and Escape work in priority order: cancel text input, discard an unfinished polygon
        /// or line, put a moved element back (wfp), then leave. Integration modes send cancel to
        /// the host and hide; other modes close.
        /// </summary>
        private void buttonBack_Click(object sender, EventArgs e)
        {
            if (bText)
            {
                TextLeave(false);
                ResetMarkType();
                return;				
            }
            if (bPolygon)
            {
                // Removes every vertex of the current geometry (category iPolygon). iPolygon stays
                // the same, so the next drawing reuses the number.
                int anz = 0;
                for (int x = 0; x < geoViewerControl1.posPolter1.Length; x++) if (geoViewerControl1.posPolter1[x].category == iPolygon) anz++;
                if (anz > 0)
                {
                    GeoViewerControl.position[] posP = new GeoViewerControl.position[geoViewerControl1.posPolter1.Length - anz];
                    anz = 0;
                    for (int x = 0; x < geoViewerControl1.posPolter1.Length; x++) if (geoViewerControl1.posPolter1[x].category != iPolygon) posP[anz++] = geoViewerControl1.posPolter1[x];
                    geoViewerControl1.posPolter1 = posP;
                    geoViewerControl1.Paint();
                }
                ResetMarkType();
                return;
            }

            if (Program.strParameter == "wfp")
            {
                if (bAbfuhrkarte)
                {
                    // xkoord/ykoord hold the absolute position saved when the element was
                    // selected. Back therefore undoes any moves and deselects, and the geo
                    // coordinates are recomputed from that position.
                    if (geoViewerControl1.bActivePolter)
                    {
                        geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].X = xkoord;
                        geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].Y = ykoord;
                        geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].XKoord = geoViewerControl1.KoordFromPixX(xkoord, ykoord);
                        geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].YKoord = geoViewerControl1.KoordFromPixY(xkoord, ykoord);
                        geoViewerControl1.ResetActivePolter();
                        geoViewerControl1.PerformOptimalLayout();
                        return;
                    }

                    if (geoViewerControl1.bActiveText)
                    {
                        geoViewerControl1.posText[geoViewerControl1.iMarkText].X = xkoord;
                        geoViewerControl1.posText[geoViewerControl1.iMarkText].Y = ykoord;
                        geoViewerControl1.posText[geoViewerControl1.iMarkText].XKoord = geoViewerControl1.KoordFromPixX(xkoord, ykoord);
                        geoViewerControl1.posText[geoViewerControl1.iMarkText].YKoord = geoViewerControl1.KoordFromPixY(xkoord, ykoord);
                        geoViewerControl1.ResetActivePolter();
                        geoViewerControl1.PerformOptimalLayout();
                        return;
                    }

                }
            }


            // In integration modes the form is hidden rather than closed.
            if (Program.strParameter == "RLP" || Program.strParameter == "Hessen" || Program.strParameter == "MFNG")
            {
                geoViewerControl1.ClearMap();
                Externals.SendMessage(Program.ptrHolzeinnahme, Program._msgCancel, IntPtr.Zero, IntPtr.Zero);
                DoClose();
                this.Visible = false;
                return;
            }

            DoClose();
            Close();
        }

        /// <summary>
        /// Shared GotFocus handler for all panel buttons; focus returns to the off-screen dummy
        /// button.
        /// </summary>
        private void buttonBack_GotFocus(object sender, EventArgs e)
        {
            btDummy.Focus();
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            DoClose();
        }
        /// <summary>
        /// Can run more than once, for example when Back calls it and Close then raises FormClosed.
        /// watcher.Stop is in a try because the watcher may not exist.
        /// </summary>
        public void DoClose()
        {
            Program.bRun = false;
            if (bVollbild) TaskbarHide.Taskbar.Show();
            try
            {
                watcher.Stop();
            }
            catch { }
        }

        /// <summary>
        /// Encodes the day counter as ((n + 15)^2 * 11) &lt;&lt; 10. Crypt(0) is 225 * 11 = 2475,
        /// shifted left 10 bits to 2534400.
        /// </summary>
        private long Crypt(long num)
        {
            num += 15;
            num *= num;
            long x = num * 11;
            x = x << 10;
            return x;
        }

        /// <summary>
        /// Inverse of Crypt: shift back, require a multiple of 11, take the square root and
        /// subtract 15, so 2534400 gives 2475, 225, 15 and then 0. A value that is not a multiple
        /// of 11 after the shift returns long.MaxValue.
        /// </summary>
        private long Decrypt(long num)
        {
            long x = num >> 10;
            if (x % 11 == 0) return (int)(Math.Sqrt(x / 11)) - 15;
            else return long.MaxValue;
        }

        /// <summary>
        /// buttonPlus is wired to the control's PerformZoomOut, and buttonMinus to PerformZoomIn.
        /// </summary>
        private void buttonPlus_Click(object sender, EventArgs e)
        {
            geoViewerControl1.PerformZoomOut();
        }

        private void buttonMinus_Click(object sender, EventArgs e)
        {
            geoViewerControl1.PerformZoomIn();
        }

        /// <summary>
        /// Rewrites position.xml in full from the control's current elements. It does nothing when
        /// saving goes to KML or the database.
        /// </summary>
        private void SaveElements()
        {
            if (!Program.bKmlFile && !Program.bGeoDb)
            {
                XmlDocument doc = new XmlDocument();
                XmlNode root, node;
                XmlElement element = doc.CreateElement("GeoViewer");
                doc.AppendChild(element);
                root = doc.SelectSingleNode("GeoViewer");

                Position pos;
                if (bCanSetPolter)
                {
                    // Position0 is the single placed point and is written only in point-setting
                    // mode.
                    pos = new Position((Longitude)geoViewerControl1.posPolter[0].XKoord, (Latitude)geoViewerControl1.posPolter[0].YKoord);
                    element = doc.CreateElement("Position0");
                    root.AppendChild(element);
                    node = element;
                    element = doc.CreateElement("ID");
                    element.InnerText = geoViewerControl1.posPolter[0].ID;
                    node.AppendChild(element);
                    element = doc.CreateElement("Longitude");
                    // Degrees are written as "DD MM SS.SS" from DotSpatial's Hours, Minutes and
                    // Seconds, with a comma decimal turned into a dot; 8.5 degrees gives "08 30
                    // 00.00".
                    element.InnerText = string.Format("{0,2:00} {1,2:00} {2,5:00.00}", pos.Longitude.Hours, pos.Longitude.Minutes, pos.Longitude.Seconds).Replace(',', '.');
                    node.AppendChild(element);
                    element = doc.CreateElement("Latitude");
                    element.InnerText = string.Format("{0,2:00} {1,2:00} {2,5:00.00}", pos.Latitude.Hours, pos.Latitude.Minutes, pos.Latitude.Seconds).Replace(',', '.');
                    node.AppendChild(element);
                    element = doc.CreateElement("Text");
                    element.InnerText = geoViewerControl1.posPolter[0].text;
                    node.AppendChild(element);
                }

                for (int x = 0; x < geoViewerControl1.posPolter1.Length; x++)
                {
                    // Search results (category 1 drawn with symbolPos0) are not saved. Vertices
                    // with category 100000 and up become PositionX with the category as ID,
                    // information points (category 1) become Position2, and everything else
                    // becomes Position1.
                    if (geoViewerControl1.posPolter1[x].category != 1 || geoViewerControl1.posPolter1[x].symbol != symbolPos0)
                    {
                        pos = new Position((Longitude)geoViewerControl1.posPolter1[x].XKoord, (Latitude)geoViewerControl1.posPolter1[x].YKoord);
                        if (geoViewerControl1.posPolter1[x].category >= 100000) element = doc.CreateElement("PositionX");
                        else if (geoViewerControl1.posPolter1[x].category == 1) element = doc.CreateElement("Position2");
                        else element = doc.CreateElement("Position1");
                        root.AppendChild(element);
                        node = element;
                        element = doc.CreateElement("ID");
                        if (geoViewerControl1.posPolter1[x].category >= 100000) element.InnerText = geoViewerControl1.posPolter1[x].category.ToString();
                        else element.InnerText = geoViewerControl1.posPolter1[x].ID;
                        node.AppendChild(element);
                        element = doc.CreateElement("Longitude");
                        element.InnerText = string.Format("{0,2:00} {1,2:00} {2,5:00.00}", pos.Longitude.Hours, pos.Longitude.Minutes, pos.Longitude.Seconds).Replace(',', '.');
                        node.AppendChild(element);
                        element = doc.CreateElement("Latitude");
                        element.InnerText = string.Format("{0,2:00} {1,2:00} {2,5:00.00}", pos.Latitude.Hours, pos.Latitude.Minutes, pos.Latitude.Seconds).Replace(',', '.');
                        node.AppendChild(element);
                        element = doc.CreateElement("Text");
                        element.InnerText = geoViewerControl1.posPolter1[x].text;
                        node.AppendChild(element);
                    }
                }

                // Free labels follow as PositionText entries.
                for (int x = 0; x < geoViewerControl1.posText.Length; x++)
                {
                    pos = new Position((Longitude)geoViewerControl1.posText[x].XKoord, (Latitude)geoViewerControl1.posText[x].YKoord);
                    element = doc.CreateElement("PositionText");
                    root.AppendChild(element);
                    node = element;
                    element = doc.CreateElement("ID");
                    element.InnerText = geoViewerControl1.posText[x].ID;
                    node.AppendChild(element);
                    element = doc.CreateElement("Longitude");
                    element.InnerText = string.Format("{0,2:00} {1,2:00} {2,5:00.00}", pos.Longitude.Hours, pos.Longitude.Minutes, pos.Longitude.Seconds).Replace(',', '.');
                    node.AppendChild(element);
                    element = doc.CreateElement("Latitude");
                    element.InnerText = string.Format("{0,2:00} {1,2:00} {2,5:00.00}", pos.Latitude.Hours, pos.Latitude.Minutes, pos.Latitude.Seconds).Replace(',', '.');
                    node.AppendChild(element);
                    element = doc.CreateElement("Text");
                    element.InnerText = geoViewerControl1.posText[x].text;
                    node.AppendChild(element);
                }

                doc.Save(Program.strPositionPath + Path.DirectorySeparatorChar + "position.xml");
            }
        }

        /// <summary>
        /// Return and Enter commit in priority order: finish text input, finish a polygon or line,
        /// write the single point, then the wfp actions (deselect and save, or screenshot), and
        /// finally close or hide.
        /// </summary>
        private void buttonReturn_Click(object sender, EventArgs e)
        {
            if (bText)
            {
                TextLeave(true);
                ResetMarkType();
                return;
            }
            if (bPolygon)
            {
                AddGeometry();
                ResetMarkType();
                return;
            }
            if (bCanSetPolter)
            {
                // If nothing has been placed yet, Return behaves like Back.
                if (geoViewerControl1.posPolter[0].count == 0)
                {
                    buttonBack_Click(sender, e);
                    return;
                }
                XmlDocument doc;
                XmlNode root, node;
                XmlElement element;
                Position pos = new Position((Longitude)geoViewerControl1.posPolter[0].XKoord, (Latitude)geoViewerControl1.posPolter[0].YKoord);

                // In file mode, position.xml then holds only Position0, with pos0guid and pos0text
                // as ID and Text.
                if (!Program.bKmlFile && !Program.bGeoDb)
                {
                    doc = new XmlDocument();
                    element = doc.CreateElement("GeoViewer");
                    doc.AppendChild(element);
                    root = doc.SelectSingleNode("GeoViewer");

                    element = doc.CreateElement("Position0");
                    root.AppendChild(element);
                    node = root.SelectSingleNode("Position0");
                    element = doc.CreateElement("ID");
                    element.InnerText = pos0guid;
                    node.AppendChild(element);
                    element = doc.CreateElement("Longitude");
                    element.InnerText = string.Format("{0,2:00} {1,2:00} {2,5:00.00}", pos.Longitude.Hours, pos.Longitude.Minutes, pos.Longitude.Seconds).Replace(',', '.');
                    node.AppendChild(element);
                    element = doc.CreateElement("Latitude");
                    element.InnerText = string.Format("{0,2:00} {1,2:00} {2,5:00.00}", pos.Latitude.Hours, pos.Latitude.Minutes, pos.Latitude.Seconds).Replace(',', '.');
                    node.AppendChild(element);
                    element = doc.CreateElement("Text");
                    element.InnerText = pos0text;
                    node.AppendChild(element);

                    doc.Save(Program.strPositionPath + Path.DirectorySeparatorChar + "position.xml");
                }

                if (Program.strParameter == "wfp")
                {
                    DoClose();
                    Close();
                    return;
                }

            }
            if (Program.strParameter == "wfp")
            {
                // With an element selected, Return only deselects it and saves all elements.
                if (geoViewerControl1.bActivePolter)
                {
                    geoViewerControl1.ResetActivePolter();
                    SaveElements();
                    return;
                }

                if (geoViewerControl1.bActiveText)
                {
                    geoViewerControl1.ResetActivePolter();
                    SaveElements();
                    return;
                }
                // Screenshots need plus or pro; basis is told so and the viewer closes.
                if (strCaption == "basis")
                {
                    System.Windows.Forms.MessageBox.Show("Für diese Funktion wird Lizenz GeoViewer-Plus benötigt, es ist aber nur GeoViewer-Basis lizenziert!");
                    DoClose();
                    Close();
                    return;
                }

                string filename;
                bool bSave;

                // The first screenshot request asks about single maps with swapped button labels:
                // the button showing "Nein" returns Yes (1), the one showing "Ja" returns No (2),
                // and "Anzeige" returns Cancel (3). timer2 then calls this method again after 500
                // ms, once the dialog has gone.
                if (iEinzelkarten == 0)
                {
                    MessageBoxManager.Yes = "Nein";
                    MessageBoxManager.No = "Ja";
                    MessageBoxManager.Cancel = "Anzeige";
                    MessageBoxManager.Register();
                    DialogResult dialogResult;
                    using (new CenterWinDialog(this)) 
                    {
                        dialogResult = MessageBox.Show(this, "Einzelkarten erstellen?", "Frage", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button3);
                    }
                    if (dialogResult == DialogResult.Yes) iEinzelkarten = 1;
                    else if (dialogResult == DialogResult.No) iEinzelkarten = 2;
                    else iEinzelkarten = 3;
                    MessageBoxManager.Unregister();

                    timer2.Interval = 500;
                    timer2.Enabled = true;
                    return;
                }
                // iPrintPolter -1 means the overview: the file name is
                // prefix#US#firstId#firstText, extra keys are hidden and all elements saved.
                // Otherwise the name is prefix#EZ#ID#text for the element being printed.
                if (geoViewerControl1.iPrintPolter == -1)
                {
                    filename = this.strPrintPrefix + "#US#" + this.strPrintFirstId + "#" + this.strPrintFirstText;
                    ShowFixKeys(false);
                    SaveElements();
                }
                else filename = this.strPrintPrefix + "#EZ#" + geoViewerControl1.posPolter1[geoViewerControl1.iPrintPolter].ID + "#" + geoViewerControl1.posPolter1[geoViewerControl1.iPrintPolter].text;

                // For PDF, the map is saved as temp.jpg in the screenshot folder, drawn onto one
                // page with 25-point margins into filename.pdf, and the jpg is then deleted.
                if (bFormatPdf)
                {
                    bSave = geoViewerControl1.Printscreen(strPrintPfad, "temp");
                    PrintCENET.PrintCE ce = null;
                    PrintCENET.PrintInfo pinfo;
                    pinfo.printer = 9;
                    pinfo.port = 9;
                    pinfo.portrait = true;
                    pinfo.draft_mode = false;
                    pinfo.color_mode = 2;
                    pinfo.paper = 0;
                    pinfo.paper_width = 0;
                    pinfo.paper_height = 0;
                    pinfo.end_page = pinfo.start_page = -1;
                    pinfo.right_margin = pinfo.top_margin = pinfo.left_margin = pinfo.bottom_margin = 0;
                    ce = new PrintCENET.PrintCE();
                    ce.Init("PRINTCE-LICENSE-KEY");
                    ce.MeasureUnit = PrintCENET.MeasureUnit.kPoints;
                    ce.PDFFile = strPrintPfad + filename + ".pdf";
                    if (ce.SilentPrintSetup(this.Handle, pinfo))
                    {
                        ce.SilentMode = true;
                        ce.StartDoc();
                        ce.StartPage();
                        Bitmap bmp = new Bitmap(strPrintPfad + "temp.jpg");
                        ce.DrawBitmap(bmp, 25, 25, ce.PageWidth - 50, ce.PageHeight - 50, true);
                        ce.EndDoc();
                        ce.UnInit();
                        bmp.Dispose();
                        File.Delete(strPrintPfad + "temp.jpg");
                    }
                }
                else bSave = geoViewerControl1.Printscreen(strPrintPfad, filename);
                // A true result from Printscreen closes the viewer. Otherwise iPrintPolter moves
                // past information points (category 1), and the viewer closes when the list ends.
                if (bSave)
                {
                    DoClose();
                    Close();
                }
                else
                {
                    while (geoViewerControl1.posPolter1[geoViewerControl1.iPrintPolter].category == 1)
                    {
                        geoViewerControl1.iPrintPolter++;
                        if (geoViewerControl1.iPrintPolter == geoViewerControl1.posPolter1.Length)
                        {
                            DoClose();
                            Close();
                            return;
                        }
                    }
                    // After that, 1 closes the viewer, 2 re-arms timer2 for the next element, and
                    // 3 does nothing more.
                    if (iEinzelkarten == 1) // neue Karte
                    {
                        DoClose();
                        Close();
                    }
                    else if (iEinzelkarten == 2) // gleiche Karte
                    {
                        timer2.Enabled = true;
                    }
                    else // mehrere Karten
                    {
                    }
                }

                return;
            }

            // Integration modes send the host the position message when a point could be set,
            // otherwise cancel, and then hide the form.
            if (Program.strParameter == "RLP" || Program.strParameter == "Hessen" || Program.strParameter == "MFNG")
            {
                geoViewerControl1.ClearMap();
                if (bCanSetPolter) Externals.SendMessage(Program.ptrHolzeinnahme, Program._msgPosition, IntPtr.Zero, IntPtr.Zero);
                else Externals.SendMessage(Program.ptrHolzeinnahme, Program._msgCancel, IntPtr.Zero, IntPtr.Zero);
                DoClose();
                this.Visible = false;
                return;
            }

            DoClose();
            Close();
        }

        /// <summary>
        /// One-shot: it stops itself, shortens the interval to 200 ms for later re-arms and replays
        /// Return.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            timer2.Enabled = false;
            timer2.Interval = 200;
            buttonReturn_Click(sender, e);
        }

        /// <summary>
        /// One-shot timer armed when the form first shows in integration modes. It hides the form
        /// about 100 ms later and stops painting.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            this.timer1.Enabled = false;
            this.Visible = false;
            geoViewerControl1.bPaint = false;
        }

        /// <summary>
        /// GPS button: warns when location permission is not granted. With a fix, it centres the
        /// map there and replays a tap at the centre pixel, so the fix is handled like a tap, for
        /// example placing the point in point-setting mode.
        /// </summary>
        private void buttonText_Click(object sender, EventArgs e)
        {
            try
            {
                if (watcher.Permission != GeoPositionPermission.Granted) MessageBox.Show("Positionsdienst kann nicht angesprochen werden, bitte Windows-Einstellungen kontrollieren!", "MobileForst GeoViewer");
            }
            catch { }
            if (rec_aktiv)
            {
                GeoViewerEventArgs e1 = new GeoViewerEventArgs();
                e1.XKoord = rec_coordx;
                e1.YKoord = rec_coordy;
                geoViewerControl1.PerformMoveToCenter(e1.XKoord, e1.YKoord);
                geoViewerControl1.Paint();
                // The tap position is the centre relative to the top-left corner, both read from
                // the control after the repaint.
                e1.X = (int)(geoViewerControl1.posCenter[0].X - geoViewerControl1.posCorner[0].X);
                e1.Y = (int)(geoViewerControl1.posCenter[0].Y - geoViewerControl1.posCorner[0].Y);
                // Pressing and releasing at the same position keeps the tap within iTouch in the
                // mouse-up handler.
                geoViewerControl1_GeoViewerMouseDown(this, e1);
                geoViewerControl1_GeoViewerMouseUp(this, e1);
            }

        }

        /// <summary>
        /// The Info button cycles marktype 0 to 4 and back to 0: normal, information, text field,
        /// polygon, line. It is ignored while a text or non-information element is selected or a
        /// geometry is being drawn, and refused for basis.
        /// </summary>
        private void buttonInfo_Click(object sender, EventArgs e)
        {
            if (geoViewerControl1.bActiveText) return;
            if (geoViewerControl1.bActivePolter) if (geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].category != 1) return;
            if (bPolygon) return;
            if (this.strCaption == "basis")
            {
                System.Windows.Forms.MessageBox.Show("Für diese Funktion wird Lizenz GeoViewer-Plus benötigt, es ist aber nur GeoViewer-Basis lizenziert!");
                return;
            }
            marktype = (marktype + 1) % 5;
            bText = false;
            bListeninformation = false;
            bPolygon = false;
            if (marktype == 0)
            {
                buttonInfo.ImageDefault = global::MFGeoViewer.Properties.Resources.Wood;
            }
            else if (marktype == 1) // Information
            {
                bText = true;
                bListeninformation = true;
                buttonInfo.ImageDefault = global::MFGeoViewer.Properties.Resources.Info;
            }
            else if (marktype == 2) // Textfeld
            {
                bText = true;
                bListeninformation = false;
                buttonInfo.ImageDefault = global::MFGeoViewer.Properties.Resources.InputField;
            }
            else if (marktype == 3) // Polygon
            {
                // The new geometry number is one above the highest category in use once that
                // reaches iPolygon. With vertices 100000 and 100001 present, iPolygon becomes
                // 100002.
                for (int x = 0; x < geoViewerControl1.posPolter1.Length; x++) if (geoViewerControl1.posPolter1[x].category >= iPolygon) iPolygon = geoViewerControl1.posPolter1[x].category + 1;
                buttonInfo.ImageDefault = global::MFGeoViewer.Properties.Resources.polygon;
            }
            else if (marktype == 4) // Multiline
            {
                for (int x = 0; x < geoViewerControl1.posPolter1.Length; x++) if (geoViewerControl1.posPolter1[x].category >= iPolygon) iPolygon = geoViewerControl1.posPolter1[x].category + 1;
                buttonInfo.ImageDefault = global::MFGeoViewer.Properties.Resources.multiline;
            }

        }

        /// <summary>
        /// Opens the text box at the tap, with the map coordinates shifted by the control's offset
        /// on the form, and keeps the geo position for TextLeave. A selected element's text is
        /// prefilled for editing.
        /// </summary>
        private void ManuellerText(int X, int Y, double XKoord, double YKoord)
        {
            xkoord_text = XKoord;
            ykoord_text = YKoord;
            textBox1.Left = X + this.geoViewerControl1.Left;
            textBox1.Top = Y + this.geoViewerControl1.Top;
            textBox1.Width = 400;
            textBox1.Height = 20;
            if (geoViewerControl1.bActivePolter || geoViewerControl1.iMarkText != -1) textBox1.Text = strText;
            else textBox1.Text = "";
            textBox1.Visible = true;
            textBox1.Focus();
        }

        private void btDummy_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) buttonBack_Click(sender, e);
        }

        private void geoViewerControl1_Enter(object sender, EventArgs e)
        {
            btDummy.Focus();
        }

        /// <summary>
        /// Ends the loading state set up in the constructor.
        /// </summary>
        private void geoViewerControl1_BitmapCreated(object sender, GeoViewerEventArgs e)
        {
            textBox1.Visible = false;
            this.Enabled = true;
        }

        /// <summary>
        /// Release ends a tap or a drag; text and geometry modes already did their work on press.
        /// </summary>
        private void geoViewerControl1_GeoViewerMouseUp(object sender, GeoViewerEventArgs e)
        {
            if (bText) return;
            if (bPolygon) return;
            if (bCanSetPolter)
            {
                // Only a tap counts, not a drag. With iTouch 10, press (100,100) and release
                // (105,108) places a point, while release at (100,115) does not.
                if (Math.Abs(iMouseDownX - e.X) < iTouch && Math.Abs(iMouseDownY - e.Y) < iTouch)
                {
                    geoViewerControl1.PolterAdd(e.XKoord, e.YKoord);
                }
            }
            else
            {
                // The label offset gets the remaining pixel change since the last processed move,
                // because iMouseDownX/Y move along with the drag.
                if (bDragDropLabel)
                {
                    geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].text_X += e.X - iMouseDownX;
                    geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].text_Y += e.Y - iMouseDownY;
                    bDragDropLabel = false;
                    geoViewerControl1.Paint();
                }
                if (bDragDropSymbol)
                {
                    // The absolute position moves by the pixel change, converted through
                    // PixToAbsX/Y relative to posCorner[0]. The geo coordinates are then
                    // recomputed from it.
                    geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].X = geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].X - geoViewerControl1.posCorner[0].X + geoViewerControl1.PixToAbsX(e.X - iMouseDownX, 0);
                    geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].Y = geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].Y - geoViewerControl1.posCorner[0].Y + geoViewerControl1.PixToAbsY(e.Y - iMouseDownY, 0);
                    geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].XKoord = geoViewerControl1.KoordFromPixX(geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].X, geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].Y);
                    geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].YKoord = geoViewerControl1.KoordFromPixY(geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].X, geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].Y);

                    bDragDropSymbol = false;
                    geoViewerControl1.Paint();
                }
                if (bDragDropText)
                {
                    geoViewerControl1.posText[geoViewerControl1.iMarkText].X = geoViewerControl1.posText[geoViewerControl1.iMarkText].X - geoViewerControl1.posCorner[0].X + geoViewerControl1.PixToAbsX(e.X - iMouseDownX, 0);
                    geoViewerControl1.posText[geoViewerControl1.iMarkText].Y = geoViewerControl1.posText[geoViewerControl1.iMarkText].Y - geoViewerControl1.posCorner[0].Y + geoViewerControl1.PixToAbsY(e.Y - iMouseDownY, 0);

                    geoViewerControl1.posText[geoViewerControl1.iMarkText].XKoord = geoViewerControl1.KoordFromPixX(geoViewerControl1.posText[geoViewerControl1.iMarkText].X, geoViewerControl1.posText[geoViewerControl1.iMarkText].Y);
                    geoViewerControl1.posText[geoViewerControl1.iMarkText].YKoord = geoViewerControl1.KoordFromPixY(geoViewerControl1.posText[geoViewerControl1.iMarkText].X, geoViewerControl1.posText[geoViewerControl1.iMarkText].Y);

                    bDragDropText = false;
                    geoViewerControl1.Paint();
                }
            }
        }

        /// <summary>
        /// Press handling, in order: text mode, geometry mode, a label drag in progress, then
        /// point-setting (handled on release), and finally wfp selection and moving.
        /// </summary>
        private void geoViewerControl1_GeoViewerMouseDown(object sender, GeoViewerEventArgs e)
        {
            if (bText)
            {
                if (textBox1.Visible)
                {
                    TextLeave(false);
                }
                else ManuellerText(e.X, e.Y, e.XKoord, e.YKoord);
                return;
            }
            // Each press adds one vertex with category iPolygon. bPolygon then blocks other
            // actions until Return or Back.
            if (marktype == 3 || marktype == 4)
            {
                bPolygon = true;
                geoViewerControl1.PointAdd("", e.XKoord, e.YKoord, symbolPos1, null, font1, iPolygon);
                return;
            }
            if (bDragDropLabel) return;

            iMouseDownX = e.X;
            iMouseDownY = e.Y;
            if (bCanSetPolter) return;
            if (Program.strParameter == "wfp")
            {
                // With an element selected, a press on its own label starts a label drag and a
                // press on its symbol starts a symbol drag. A press anywhere else moves the
                // element to the tap and lays out again.
                if (geoViewerControl1.bActivePolter)
                {
                    bDragDropLabel = false;
                    bDragDropSymbol = false;

                    for (int x = 0; x < geoViewerControl1.posPolter1.Length; x++)
                    {
                        if (iMouseDownX >= geoViewerControl1.posPolter1[x].rect.Left && iMouseDownX <= geoViewerControl1.posPolter1[x].rect.Right && iMouseDownY >= geoViewerControl1.posPolter1[x].rect.Top && iMouseDownY <= geoViewerControl1.posPolter1[x].rect.Bottom)
                        {
                            if (geoViewerControl1.iMarkPolter == x)
                            {
                                bDragDropLabel = true;
                                return;
                            }
                        }

                        // The symbol hit area is a square of symbol.Size centred on the point.
                        // Size 20 at pixel (300,200) spans 290 to 310 and 190 to 210, inclusive.
                        Rectangle rect = new Rectangle((int)geoViewerControl1.AbsToPixX(geoViewerControl1.posPolter1[x].X, 0) - geoViewerControl1.posPolter1[x].symbol.Size / 2, (int)geoViewerControl1.AbsToPixY(geoViewerControl1.posPolter1[x].Y, 0) - geoViewerControl1.posPolter1[x].symbol.Size / 2, geoViewerControl1.posPolter1[x].symbol.Size, geoViewerControl1.posPolter1[x].symbol.Size);
                        if (iMouseDownX >= rect.Left && iMouseDownX <= rect.Right && iMouseDownY >= rect.Top && iMouseDownY <= rect.Bottom)
                        {
                            if (geoViewerControl1.iMarkPolter == x)
                            {
                                bDragDropSymbol = true;
                                return;
                            }
                        }

                    }
                    geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].X = geoViewerControl1.PixToAbsX(e.X, 0);
                    geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].Y = geoViewerControl1.PixToAbsY(e.Y, 0);
                    geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].XKoord = geoViewerControl1.KoordFromPixX(geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].X, geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].Y);
                    geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].YKoord = geoViewerControl1.KoordFromPixY(geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].X, geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].Y);
                    geoViewerControl1.PerformOptimalLayout();
                    return;
                }

                if (geoViewerControl1.bActiveText)
                {
                    bDragDropText = false;

                    for (int x = 0; x < geoViewerControl1.posText.Length; x++)
                    {
                        if (iMouseDownX >= geoViewerControl1.posText[x].rect.Left && iMouseDownX <= geoViewerControl1.posText[x].rect.Right && iMouseDownY >= geoViewerControl1.posText[x].rect.Top && iMouseDownY <= geoViewerControl1.posText[x].rect.Bottom)
                        {
                            if (geoViewerControl1.iMarkText == x)
                            {
                                bDragDropText = true;
                                return;
                            }
                        }
                    }
                    geoViewerControl1.posText[geoViewerControl1.iMarkText].X = geoViewerControl1.PixToAbsX(e.X, 0);
                    geoViewerControl1.posText[geoViewerControl1.iMarkText].Y = geoViewerControl1.PixToAbsY(e.Y, 0);
                    geoViewerControl1.posText[geoViewerControl1.iMarkText].XKoord = geoViewerControl1.KoordFromPixX(geoViewerControl1.posText[geoViewerControl1.iMarkText].X, geoViewerControl1.posText[geoViewerControl1.iMarkText].Y);
                    geoViewerControl1.posText[geoViewerControl1.iMarkText].YKoord = geoViewerControl1.KoordFromPixY(geoViewerControl1.posText[geoViewerControl1.iMarkText].X, geoViewerControl1.posText[geoViewerControl1.iMarkText].Y);
                    geoViewerControl1.PerformOptimalLayout();
                    return;
                }

                // With nothing selected, the first element whose label contains the press is
                // selected, points before free labels and search results skipped. Its ID, text and
                // position are kept for editing and for Back.
                for (int x = 0; x < geoViewerControl1.posPolter1.Length; x++)
                {
                    if (iMouseDownX >= geoViewerControl1.posPolter1[x].rect.Left && iMouseDownX <= geoViewerControl1.posPolter1[x].rect.Right && iMouseDownY >= geoViewerControl1.posPolter1[x].rect.Top && iMouseDownY <= geoViewerControl1.posPolter1[x].rect.Bottom)
                    {
                        if (geoViewerControl1.posPolter1[x].category != 1 || geoViewerControl1.posPolter1[x].symbol != symbolPos0)
                        {
                            strId = geoViewerControl1.posPolter1[x].ID;
                            geoViewerControl1.SetActivePolter(strId);
                            strText = geoViewerControl1.posPolter1[x].text;
                            xkoord = geoViewerControl1.posPolter1[x].X;
                            ykoord = geoViewerControl1.posPolter1[x].Y;
                            return;
                        }
                    }

                }
                for (int x = 0; x < geoViewerControl1.posText.Length; x++)
                {
                    if (iMouseDownX >= geoViewerControl1.posText[x].rect.Left && iMouseDownX <= geoViewerControl1.posText[x].rect.Right && iMouseDownY >= geoViewerControl1.posText[x].rect.Top && iMouseDownY <= geoViewerControl1.posText[x].rect.Bottom)
                    {
                        strId = geoViewerControl1.posText[x].ID;
                        geoViewerControl1.SetActivePolter(strId);
                        strText = geoViewerControl1.posText[x].text;
                        xkoord = geoViewerControl1.posText[x].X;
                        ykoord = geoViewerControl1.posText[x].Y;
                        return;
                    }
                }
            }
           
           
        }

        /// <summary>
        /// Empty input deletes the selected element and adds nothing. Otherwise an existing text or
        /// point gets the new text, or a new GUID element is created: an information point with
        /// category 1, or a free label.
        /// </summary>
        private void TextLeave(bool bSave)
        {
            if (bSave)
            {
                string id;

                // The ID of the selected element; it is replaced by a new GUID only when a new
                // element is created.
                id = strId;
                if (textBox1.Text == "")
                {
                    if (geoViewerControl1.bActiveText || geoViewerControl1.bActivePolter) geoViewerControl1.PerformClearElement(id);
                }
                else if (geoViewerControl1.bActiveText)
                {
                    geoViewerControl1.posText[geoViewerControl1.iMarkText].text = textBox1.Text;
                }
                else if (geoViewerControl1.bActivePolter)
                {
                    geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].text = textBox1.Text;
                }
                else
                {
                    id = System.Guid.NewGuid().ToString();
                    if (bListeninformation)
                    {
                        geoViewerControl1.PointAdd(id, xkoord_text, ykoord_text, symbolPos2, textBox1.Text, font2, 1);
                        // AddGeometry sees marktype 1 or 2 and stores the new element in the file,
                        // database or KML, then advances iPolygon.
                        AddGeometry();
                    }
                    else
                    {
                        geoViewerControl1.LabelAdd(id, xkoord_text, ykoord_text, textBox1.Text, font2);
                        AddGeometry();
                    }
                }
                // Runs after every saved edit, so in file mode position.xml is written again after
                // AddGeometry.
                SaveElements();
            }
            // Runs on both save and cancel, and callers then call ResetMarkType. The pro layout
            // clears the button backgrounds, while the other layout restores the yellow gradient
            // end.
            textBox1.Visible = false;
            bText = false;
            if (strCaption == "pro" || strCaption == "demo" && Program.strParameter == "wfp") 
            {
                buttonText.BackColor = Color.Transparent;
                buttonInfo.BackColor = Color.Transparent;
            }
            else
            {
                buttonText.GradientColors.EndColor = Color.Yellow;
                buttonText.GradientColorsPressed.EndColor = Color.Yellow;
                buttonInfo.GradientColors.EndColor = Color.Yellow;
                buttonInfo.GradientColorsPressed.EndColor = Color.Yellow;
            }
            geoViewerControl1.ResetActivePolter();
        }
        /// <summary>
        /// Enter acts as Return, and Escape acts as Back.
        /// </summary>
        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                buttonReturn_Click(sender, e);
            }
            if (e.KeyCode == Keys.Escape) buttonBack_Click(sender, e);
        }

        private void btDummy_Click(object sender, EventArgs e)
        {
            buttonReturn_Click(sender, e);
        }

        /// <summary>
        /// Address search loop around FormSearch: Retry runs a query and shows the dialog again
        /// with the results, OK places the chosen result, and any other result ends. A query with
        /// no result shows a message and restarts with an empty list.
        /// </summary>
        private void buttonSearch_Click(object sender, EventArgs e)
        {
            XmlNodeList nodes = null;
            FormSearch frm = new FormSearch();
            frm.tbStrasse.Text = "";
            while (true)
            {
                bool bNotFound = false;
                frm.comboBox1.Items.Clear();
                frm.comboBox1.Enabled = false;
                frm.AcceptButton = frm.button3;
                frm.button1.Enabled = false;
                while (true)
                {
                    DialogResult dialogResult = frm.ShowDialog();
                    try
                    {
                        if (dialogResult == DialogResult.Retry)
                        {
                            string q = "";
                            if (frm.tbStrasse.Text != "") q = frm.tbStrasse.Text;
                            string lat = "";
                            // Results are biased by the configured Standort or, failing that, the
                            // GPS fix as latlng=lat,lng. With neither, only the URL-escaped
                            // address is sent.
                            if (standort != null && standort != "") lat = "latlng=" + standort + "&";
                            else if (rec_aktiv) lat = string.Format(CultureInfo.InvariantCulture, "latlng={0},{1}&", rec_coordy, rec_coordx);
                            string requestUri = string.Format("{0}?{1}address={2}&sensor=false&key=GOOGLE_API_KEY", strAdressdienst, lat, Uri.EscapeDataString(q));

                            WebRequest request = WebRequest.Create(requestUri);
                            XmlDocument doc = new XmlDocument();
                            using (WebResponse response = request.GetResponse()) doc.Load(response.GetResponseStream());

                            nodes = doc.SelectSingleNode("GeocodeResponse").SelectNodes("result");
                            if (nodes == null || nodes.Count == 0)
                            {
                                MessageBox.Show("'" + q + "' wurde nicht gefunden!", "MobileForst GeoViewer");
                                bNotFound = true;
                                break;
                            }
                            frm.comboBox1.Items.Clear();
                            for (int x = 0; x < nodes.Count; x++) frm.comboBox1.Items.Add(nodes[x].SelectSingleNode("formatted_address").InnerText);
                            frm.comboBox1.SelectedIndex = 0;
                            frm.comboBox1.Enabled = true;
                            frm.button1.Enabled = true;
                            frm.AcceptButton = frm.button1;
                            continue;
                        }
                        if (dialogResult == DialogResult.OK)
                        {
                            // The chosen entry's location becomes a category 1 point with
                            // symbolPos0 and the address as text; SaveElements does not store such
                            // points.
                            XmlNode node2 = nodes[frm.comboBox1.SelectedIndex].SelectSingleNode("geometry").SelectSingleNode("location");
                            double lat = double.Parse(node2.SelectSingleNode("lat").InnerText, CultureInfo.InvariantCulture);
                            double lon = double.Parse(node2.SelectSingleNode("lng").InnerText, CultureInfo.InvariantCulture);

                            geoViewerControl1.PointAdd(Guid.NewGuid().ToString(), lon, lat, symbolPos0, nodes[frm.comboBox1.SelectedIndex].SelectSingleNode("formatted_address").InnerText, font0, 1);
                            geoViewerControl1.PerformMoveToCenter(lon, lat);
                            geoViewerControl1.bZoomActPosition = true;
                        }
                    }
                    catch (Exception er)
                    {
                        // Network or XML errors are shown and end the search.
                        MessageBox.Show(er.Message);
                    }
                    break;
                }
                if (bNotFound) continue;
                break;
            }

        }

        /// <summary>
        /// Drag feedback: moves the dragged part by the pixel change since the last processed move
        /// and repaints only the area it covers before and after the move.
        /// </summary>
        private void geoViewerControl1_GeoViewerMouseMove(object sender, GeoViewerEventArgs e)
        {
            if (bDragDropSymbol || bDragDropLabel || bDragDropText)
            {
                bRepaint = !bRepaint;
                if (!bRepaint) return;

                // Moves back onto the last point, beyond the form's size or within iTouch of it
                // are skipped without updating the last point, so small moves add up until they
                // pass the threshold.
                if (e.X == iMouseDownX && e.Y == iMouseDownY) return;
                if (e.Y < 0 || e.X < 0 || e.Y > this.Height || e.X > this.Width) return;
                if (Math.Abs(e.X - iMouseDownX) < iTouch && Math.Abs(e.Y - iMouseDownY) < iTouch) return;

                if (bDragDropLabel)
                {
                    geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].text_X += e.X - iMouseDownX;
                    geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].text_Y += e.Y - iMouseDownY;
                }

                if (bDragDropText)
                {
                    geoViewerControl1.posText[geoViewerControl1.iMarkText].X = geoViewerControl1.posText[geoViewerControl1.iMarkText].X - geoViewerControl1.posCorner[0].X + geoViewerControl1.PixToAbsX(e.X - iMouseDownX, 0);
                    geoViewerControl1.posText[geoViewerControl1.iMarkText].Y = geoViewerControl1.posText[geoViewerControl1.iMarkText].Y - geoViewerControl1.posCorner[0].Y + geoViewerControl1.PixToAbsY(e.Y - iMouseDownY, 0);
                }

                if (bDragDropSymbol)
                {
                    geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].X = geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].X - geoViewerControl1.posCorner[0].X + geoViewerControl1.PixToAbsX(e.X - iMouseDownX, 0);
                    geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].Y = geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].Y - geoViewerControl1.posCorner[0].Y + geoViewerControl1.PixToAbsY(e.Y - iMouseDownY, 0);


                }

                // Pixel extents of the point, symbol and label after the move, used to build the
                // repaint rectangle.
                int iPointX = 0, iPointY = 0;
                int iSymbolLeft = 0, iSymbolRight = 0;
                int iSymbolTop = 0, iSymbolBottom = 0;
                int iLabelLeft = 0, iLabelTop = 0;
                int iLabelRight = 0, iLabelBottom = 0;

                if (bDragDropLabel)
                {
                    iPointX = (int)geoViewerControl1.AbsToPixX(geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].X, 0);
                    iPointY = (int)geoViewerControl1.AbsToPixY(geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].Y, 0);
                }

                if (bDragDropSymbol)
                {
                    iPointX = (int)geoViewerControl1.AbsToPixX(geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].X, 0);
                    iPointY = (int)geoViewerControl1.AbsToPixY(geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].Y, 0);
                }

                if (bDragDropLabel)
                {
                    iSymbolLeft = iPointX - geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].symbol.Size / 2;
                    iSymbolTop = iPointY - geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].symbol.Size / 2;
                    iLabelLeft = iSymbolLeft + geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].text_X;
                    iLabelTop = iSymbolTop + geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].text_Y;
                    iLabelRight = iSymbolLeft + geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].text_X + geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].rect.Width;
                    iLabelBottom = iSymbolTop + geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].text_Y + geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].rect.Height;

                }

                if (bDragDropText)
                {
                    iLabelLeft = geoViewerControl1.posText[geoViewerControl1.iMarkText].rect.Left;
                    iLabelTop = geoViewerControl1.posText[geoViewerControl1.iMarkText].rect.Top;
                    iLabelRight = geoViewerControl1.posText[geoViewerControl1.iMarkText].rect.Right;
                    iLabelBottom = geoViewerControl1.posText[geoViewerControl1.iMarkText].rect.Bottom;
                }
                if (bDragDropSymbol)
                {
                    iSymbolLeft = iPointX - geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].symbol.Size / 2;
                    iSymbolTop = iPointY - geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].symbol.Size / 2;
                    iSymbolRight = iPointX + geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].symbol.Size / 2;
                    iSymbolBottom = iPointY + geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].symbol.Size / 2;
                    iLabelLeft = iSymbolLeft + geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].text_X;
                    iLabelTop = iSymbolTop + geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].text_Y;
                    iLabelRight = iSymbolLeft + geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].text_X + geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].rect.Width;
                    iLabelBottom = iSymbolTop + geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].text_Y + geoViewerControl1.posPolter1[geoViewerControl1.iMarkPolter].rect.Height;
                }
                System.Drawing.Point pRectStart = new System.Drawing.Point();
                System.Drawing.Point pRectEnd = new System.Drawing.Point();


                // For labels without connectors, and for text boxes, the point collapses onto the
                // label corner, so the rectangle covers only the label; with connectors it also
                // spans the line to the point.
                if (bDragDropLabel || bDragDropText)
                {
                    if (!geoViewerControl1.bShowConnectors || bDragDropText)
                    {
                        iSymbolLeft = iLabelLeft;
                        iSymbolTop = iLabelTop;
                        iPointX = iLabelLeft;
                        iPointY = iLabelTop;
                    }
                    if (iPointX < iLabelLeft) pRectStart.X = iPointX;
                    else pRectStart.X = iLabelLeft;
                    if (iLabelRight > iPointX) pRectEnd.X = iLabelRight;
                    else pRectEnd.X = iPointX;
                    if (iPointY < iLabelTop) pRectStart.Y = iPointY;
                    else pRectStart.Y = iLabelTop;
                    if (iPointY > iLabelBottom) pRectEnd.Y = iPointY;
                    else pRectEnd.Y = iLabelBottom;
                }
                if (bDragDropSymbol)
                {
                    if (iSymbolLeft < iLabelLeft) pRectStart.X = iSymbolLeft;
                    else pRectStart.X = iLabelLeft;
                    if (iSymbolRight > iLabelRight) pRectEnd.X = iSymbolRight;
                    else pRectEnd.X = iLabelRight;
                    if (iSymbolTop < iLabelTop) pRectStart.Y = iSymbolTop;
                    else pRectStart.Y = iLabelTop;
                    if (iSymbolBottom > iLabelBottom) pRectEnd.Y = iSymbolBottom;
                    else pRectEnd.Y = iLabelBottom;
                }

                // The rectangle is widened backwards by the move to cover where the part was drawn
                // before. For example, point (100,100), symbol 20, offset after the move (15,-5)
                // and a 60 by 20 label give a rectangle from (100,85) to (165,105). A 12 px move
                // right extends it to x = 88, so the repaint area is (78,75) sized 97 by 40.
                if (bDragDropLabel)
                {
                    if (e.X > iMouseDownX) pRectStart.X -= ( e.X - iMouseDownX);
                    if (e.X < iMouseDownX) pRectEnd.X += (iMouseDownX - e.X);
                    if (e.Y > iMouseDownY) pRectStart.Y -= (e.Y - iMouseDownY);
                    if (e.Y < iMouseDownY) pRectEnd.Y += (iMouseDownY - e.Y);
                }
                // Text boxes are widened in both directions by the move.
                if (bDragDropText)
                {
                    if (e.X > iMouseDownX)
                    {
                        pRectStart.X -= (e.X - iMouseDownX);
                        pRectEnd.X += (e.X - iMouseDownX);
                    }
                    if (e.X < iMouseDownX)
                    {
                        pRectStart.X -= (iMouseDownX - e.X);
                        pRectEnd.X += (iMouseDownX - e.X);
                    }
                    if (e.Y > iMouseDownY)
                    {
                        pRectStart.Y -= (e.Y - iMouseDownY);
                        pRectEnd.Y += (e.Y - iMouseDownY);
                    }
                    if (e.Y < iMouseDownY)
                    {
                        pRectStart.Y -= (iMouseDownY - e.Y);
                        pRectEnd.Y += (iMouseDownY - e.Y);
                    }
                }
                if (bDragDropSymbol)
                {
                    if (e.X > iMouseDownX) pRectStart.X -= (e.X - iMouseDownX);
                    if (e.X < iMouseDownX) pRectEnd.X += (iMouseDownX - e.X);
                    if (e.Y > iMouseDownY) pRectStart.Y -= (e.Y - iMouseDownY);
                    if (e.Y < iMouseDownY) pRectEnd.Y += (iMouseDownY - e.Y);
                }

                Console.WriteLine(pRectStart.X - 10 + " " + (pRectStart.Y - 10) + " " + (pRectEnd.X - pRectStart.X + 20) + " " + (pRectEnd.Y - pRectStart.Y + 20));
                geoViewerControl1.Paint(new System.Drawing.Rectangle(pRectStart.X - 10, pRectStart.Y - 10, pRectEnd.X - pRectStart.X + 20, pRectEnd.Y - pRectStart.Y + 20));
                
                // The current position becomes the reference for the next move.
                iMouseDownX = e.X;
                iMouseDownY = e.Y;
            }
        }

        /// <summary>
        /// Commits the current element or geometry. poly is 1 for information and text marks, or
        /// the vertex count of geometry iPolygon, with i its first vertex. Nothing is stored when
        /// poly is 0.
        /// </summary>
        private void AddGeometry()
        {
            int poly = 0;
            int i = 0;
            if (marktype == 1 || marktype == 2)
            {
                poly = 1;
            }
            if (marktype == 3 || marktype == 4)
            {
                for (int x = 0; x < geoViewerControl1.posPolter1.Length; x++) if (geoViewerControl1.posPolter1[x].category == iPolygon)
                {
                    if (poly == 0) i = x;
                    poly++;
                }
            }
            // Polygons are closed by adding a copy of the first vertex as the last vertex.
            if (marktype == 3)
            {
                geoViewerControl1.PointAdd("", geoViewerControl1.posPolter1[i].XKoord, geoViewerControl1.posPolter1[i].YKoord, symbolPos1, null, font1, iPolygon);
            }
            if (poly > 0)
            {
                // File mode rewrites position.xml; otherwise the geometry goes to the database
                // table, the KML file, or both.
                if (!Program.bKmlFile && !Program.bGeoDb)
                {
                    SaveElements();
                }
                else
                {
                    if (Program.bGeoDb)
                    {
                        // Builds an SRID 4326 geometry with x as longitude and y as latitude.
                        // Marks 1 and 2 give a point from the last information point or label, and
                        // marks 3 and 4 give a polygon or line string from the vertices in list
                        // order. One row is inserted with the geometry, the current time and a new
                        // GUID.
                        if (Program.strDbConnection != null && Program.strDbTable != null)
                        {
                            SqlConnection spatialConnection = new SqlConnection(Program.strDbConnection);
                            spatialConnection.Open();
                            SqlGeometryBuilder geo = new SqlGeometryBuilder();
                            geo.SetSrid(4326);
                            if (marktype == 1) geo.BeginGeometry(OpenGisGeometryType.Point);
                            if (marktype == 2) geo.BeginGeometry(OpenGisGeometryType.Point);
                            if (marktype == 3) geo.BeginGeometry(OpenGisGeometryType.Polygon);
                            if (marktype == 4) geo.BeginGeometry(OpenGisGeometryType.LineString);
                            if (marktype == 1)
                            {
                                i = geoViewerControl1.posPolter1.Length - 1;
                                geo.BeginFigure(geoViewerControl1.posPolter1[i].XKoord, geoViewerControl1.posPolter1[i].YKoord);
                                geo.EndFigure();
                            }
                            if (marktype == 2)
                            {
                                i = geoViewerControl1.posText.Length - 1;
                                geo.BeginFigure(geoViewerControl1.posText[i].XKoord, geoViewerControl1.posText[i].YKoord);
                                geo.EndFigure();
                            }
                            if (marktype == 3 || marktype == 4)
                            {
                                geo.BeginFigure(geoViewerControl1.posPolter1[i].XKoord, geoViewerControl1.posPolter1[i].YKoord);
                                i++;
                                for (int x = i; x < geoViewerControl1.posPolter1.Length; x++) if (geoViewerControl1.posPolter1[x].category == iPolygon) geo.AddLine(geoViewerControl1.posPolter1[x].XKoord, geoViewerControl1.posPolter1[x].YKoord);
                                geo.EndFigure();
                            }
                            geo.EndGeometry();
                            SqlCommand cmd = spatialConnection.CreateCommand();
                            cmd.CommandText = "INSERT INTO " + Program.strDbTable + " (GEO, DATUM, GUID) " + "VALUES (@param1, @param2, @param3)";
                            cmd.Parameters.AddWithValue("@param2", DateTime.Now);
                            cmd.Parameters.AddWithValue("@param3", Guid.NewGuid());
                            cmd.Parameters.Add(new SqlParameter("@param1", SqlDbType.Udt));
                            cmd.Parameters["@param1"].UdtTypeName = "geometry";
                            cmd.Parameters["@param1"].Value = geo.ConstructedGeometry;
                            cmd.ExecuteNonQuery();
                            spatialConnection.Close();
                        }
                    }
                    // The KML file is read whole, given a new placemark and written back.
                    // SharpKml's Vector takes latitude first, so YKoord comes before XKoord.
                    if (Program.bKmlFile)
                    {
                        TextReader reader = File.OpenText(Program.strKml);
                        KmlFile kmlFile = KmlFile.Load(reader);
                        reader.Close();
                        Kml kml = kmlFile.Root as Kml;
                        // When loading yields no root, the file is parsed again from its text with
                        // SharpKml's Parser.
                        if (kmlFile.Root == null)
                        {
                            string file;
                            try
                            {
                                using (StreamReader sr = File.OpenText(Program.strKml))
                                {
                                    file = sr.ReadToEnd();
                                }
                            }
                            catch (Exception e)
                            {
                                System.Windows.Forms.MessageBox.Show(e.Message);
                                return;
                            }
                            var parser = new SharpKml.Base.Parser();
                            parser.ParseString(file, false);
                            kmlFile = KmlFile.Create(parser.Root, true);
                            kml = kmlFile.Root as Kml;
                        }

                        Placemark placeMark = null;
                        // Information points get a red paddle icon style and their text as name,
                        // and labels get only their text. Polygons and lines are named with the
                        // current date and time.
                        if (marktype == 1)
                        {
                            SharpKml.Dom.Point kmlPoint = new SharpKml.Dom.Point();
                            i = geoViewerControl1.posPolter1.Length - 1;
                            kmlPoint.Coordinate = new SharpKml.Base.Vector(geoViewerControl1.posPolter1[i].YKoord, geoViewerControl1.posPolter1[i].XKoord);
                            placeMark = new Placemark();
                            placeMark.Geometry = kmlPoint;
                            placeMark.Name = geoViewerControl1.posPolter1[i].text;

                            var style = new Style();
                            style.Id = "geoviewer_icon_red";
                            style.Icon = new IconStyle();
                            style.Icon.Icon = new IconStyle.IconLink(new Uri("http://maps.google.com/mapfiles/kml/paddle/red-blank.png"));
                            placeMark.AddStyle(style);
                        }
                        if (marktype == 2)
                        {
                            SharpKml.Dom.Point kmlPoint = new SharpKml.Dom.Point();
                            i = geoViewerControl1.posText.Length - 1;
                            kmlPoint.Coordinate = new SharpKml.Base.Vector(geoViewerControl1.posText[i].YKoord, geoViewerControl1.posText[i].XKoord);
                            placeMark = new Placemark();
                            placeMark.Geometry = kmlPoint;
                            placeMark.Name = geoViewerControl1.posText[i].text;
                        }
                        if (marktype == 3)
                        {
                            SharpKml.Dom.Polygon kmlPolygon = new SharpKml.Dom.Polygon();
                            kmlPolygon.OuterBoundary = new OuterBoundary();
                            kmlPolygon.OuterBoundary.LinearRing = new LinearRing();
                            kmlPolygon.OuterBoundary.LinearRing.Coordinates = new CoordinateCollection();
                            for (int x = i; x < geoViewerControl1.posPolter1.Length; x++) if (geoViewerControl1.posPolter1[x].category == iPolygon) kmlPolygon.OuterBoundary.LinearRing.Coordinates.Add(new SharpKml.Base.Vector(geoViewerControl1.posPolter1[x].YKoord, geoViewerControl1.posPolter1[x].XKoord));
                            placeMark = new Placemark();
                            placeMark.Geometry = kmlPolygon;
                            placeMark.Name = DateTime.Now.ToString();
                        }
                        if (marktype == 4)
                        {
                            SharpKml.Dom.LineString kmlLine = new SharpKml.Dom.LineString();
                            kmlLine.Coordinates = new CoordinateCollection();
                            for (int x = i; x < geoViewerControl1.posPolter1.Length; x++) if (geoViewerControl1.posPolter1[x].category == iPolygon) kmlLine.Coordinates.Add(new SharpKml.Base.Vector(geoViewerControl1.posPolter1[x].YKoord, geoViewerControl1.posPolter1[x].XKoord));
                            placeMark = new Placemark();
                            placeMark.Geometry = kmlLine;
                            placeMark.Name = DateTime.Now.ToString();
                        }
                        // If the feature is a Container, the placemark is added to it. Otherwise a
                        // new Document replaces the feature and keeps a copy of a single existing
                        // placemark.
                        var container = kml.Feature as SharpKml.Dom.Container;
                        SharpKml.Base.Serializer serializer = new SharpKml.Base.Serializer();
                        if (container != null)
                        {
                            container.AddFeature(placeMark);
                        }
                        else
                        {
                            container = new Document();
                            var pm =
                                (kml.Feature as Placemark);
                            if (pm != null)
                            {
                                container.AddFeature(pm.Clone());
                            }
                            kml.Feature = container;
                            container.AddFeature(placeMark);
                        }

                        serializer.Serialize(container);
                        kmlFile = KmlFile.Create(kml, false);
                        serializer.Serialize(kml);

                        // File.Create truncates, so the file holds exactly the serialised
                        // document.
                        using (var stream = File.Create(Program.strKml))
                        {
                            kmlFile.Save(stream);
                        }

                    }
                    // Gives the next drawing a new geometry number, then repaints.
                    iPolygon++;
                    geoViewerControl1.Paint();
                }
            }
        }
    }
}
