/*
 * Starts the viewer and holds program-wide state. Main finds the executable's directory and checks
 * for a single mode argument. For a known mode it shows a start form while the main form Form1 is
 * built, then runs Form1's message loop. The public static paths, flags, connection strings and
 * message identifiers can be read or set by any class. GetColor turns an upper-case colour name
 * into a System.Drawing.Color and falls back to brown.
 */
using System;
using System.IO;

namespace MFGeoViewer
{
    static class Program
    {
        /// <summary>
        /// These match the Windows API's message numbers, so they can be compared directly with an
        /// incoming message's Msg value and, for the SC_ values, with a WM_SYSCOMMAND command.
        /// </summary>
        public const int WM_COPYDATA = 0x4A;
        public const int WM_SYSCOMMAND = 0x112;
        public const int SC_MINIMIZE = 0xF020;
        public const int SC_MAXIMIZE = 0xF030;
        public const int SC_RESTORE = 0xF120;

        /// <summary>
        /// Set in Main only when a recognised mode is given, so it stays null otherwise.
        /// </summary>
        public static FormStart formStart;

        /// <summary>
        /// Directory holding the executable, set first thing in Main. The other path fields start
        /// null.
        /// </summary>
        public static String strPath;
        public static String strIniPath;
        public static String strPositionPath;
        public static String strParameter;

        /// <summary>
        /// Starts true. Main checks it after Form1 is constructed and skips Application.Run once it
        /// has been set false, so the program ends with no main window.
        /// </summary>
        public static bool bRun = true;
        public static bool bKmlFile = false;
        public static bool bGeoDb = false;
        public static bool bPositionXml = false;

        /// <summary>
        /// All three start null.
        /// </summary>
        public static String strKml = null;
        public static String strDbConnection = null;
        public static String strDbTable = null;

 
        public static IntPtr ptrHolzeinnahme;

        /// <summary>
        /// Six message identifiers, each 0 until assigned. They are public static, so any class can
        /// set and compare them.
        /// </summary>
        public static uint _msgNoPosition = 0;
        public static uint _msgClose = 0;
        public static uint _msgPosition = 0;
        public static uint _msgAllPositions = 0;
        public static uint _msgCancel = 0;
        public static uint _msgWindow = 0;

        [MTAThread()]
        
        static void Main(string[] args)
        {
            // Stays null unless exactly one argument is given. With zero or several arguments no
            // mode matches and Main returns without showing anything.
            string strCmd = null;

                // Directory of the running assembly's module file. For example, an executable at
                // \Viewer\MFGeoViewer.exe gives \Viewer.
                strPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName);

                if (args.Length == 1)
                    strCmd = args[0];

                // Only these five exact, case-sensitive strings start the UI, so "Standalone" does
                // nothing. The matched string is handed to Form1's constructor.
                if (strCmd == "standalone" || strCmd == "wfp" || strCmd == "MFNG" || strCmd == "RLP" || strCmd == "Hessen")
                {
                    formStart = new FormStart();
                    formStart.Show();

                    // Lets the start form paint before the Form1 constructor runs on this same
                    // thread and keeps the message loop busy.
                    System.Windows.Forms.Application.DoEvents();

                    Form1 f1 = new Form1(strCmd);
                    // The start form is hidden, not closed, once Form1 has been built.
                    formStart.Hide();

                    // Application.Run shows f1 and returns only when it closes. If bRun is false,
                    // Main ends here and Form1 is never shown.
                    if (bRun == true)
                        System.Windows.Forms.Application.Run(f1);
                }
        }

        /// <summary>
        /// Matches exact upper-case names only. "Red", an unknown name or null all fall to the
        /// default and yield Brown, the same result as "BROWN", so a caller can't tell them apart.
        /// </summary>
        public static System.Drawing.Color GetColor(String color)
        {
            switch (color)
            {
                case "BEIGE":
                    return System.Drawing.Color.Beige;
                case "BLACK":
                    return System.Drawing.Color.Black;
                case "BLUE":
                    return System.Drawing.Color.Blue;
                case "BLUEVIOLET":
                    return System.Drawing.Color.BlueViolet;
                case "BROWN":
                    return System.Drawing.Color.Brown;
                case "CYAN":
                    return System.Drawing.Color.Cyan;
                case "CHOCOLATE":
                    return System.Drawing.Color.Chocolate;
                case "DARKBLUE":
                    return System.Drawing.Color.DarkBlue;
                case "DARKGRAY":
                    return System.Drawing.Color.DarkGray;
                case "DARKGREEN":
                    return System.Drawing.Color.DarkGreen;
                case "DARKORANGE":
                    return System.Drawing.Color.DarkOrange;
                case "DARKRED":
                    return System.Drawing.Color.DarkRed;
                case "DARKSEAGREEN":
                    return System.Drawing.Color.DarkSeaGreen;
                case "DARKSLATEBLUE":
                    return System.Drawing.Color.DarkSlateBlue;
                case "DARKSLATEGRAY":
                    return System.Drawing.Color.DarkSlateGray;
                case "DEEPSKYBLUE":
                    return System.Drawing.Color.DeepSkyBlue;
                case "DIMGRAY":
                    return System.Drawing.Color.DimGray;
                case "DODGERBLUE":
                    return System.Drawing.Color.DodgerBlue;
                case "FUCHSIA":
                    return System.Drawing.Color.Fuchsia;
                case "GOLD":
                    return System.Drawing.Color.Gold;
                case "GRAY":
                    return System.Drawing.Color.Gray;
                case "GREEN":
                    return System.Drawing.Color.Green;
                case "HONEYDEW":
                    return System.Drawing.Color.Honeydew;
                case "KHAKI":
                    return System.Drawing.Color.Khaki;
                case "LIGHTBLUE":
                    return System.Drawing.Color.LightBlue;
                case "LIGHTCYAN":
                    return System.Drawing.Color.LightCyan;
                case "LIGHTGRAY":
                    return System.Drawing.Color.LightGray;
                case "LIGHTGREEN":
                    return System.Drawing.Color.LightGreen;
                case "MINTCREAM":
                    return System.Drawing.Color.MintCream;
                // A custom RGB (200, 255, 200), separate from the named PaleGreen below. FromArgb
                // with three values gives full opacity.
                case "GREENPALE":
                    return System.Drawing.Color.FromArgb(200, 255, 200);
                case "PALEGREEN":
                    return System.Drawing.Color.PaleGreen;
                case "LIGHTSEAGREEN":
                    return System.Drawing.Color.LightSeaGreen;
                case "LIGHTSKYBLUE":
                    return System.Drawing.Color.LightSkyBlue;
                case "LIGHTSLATEGRAY":
                    return System.Drawing.Color.LightSlateGray;
                case "LIGHTSTEELBLUE":
                    return System.Drawing.Color.LightSteelBlue;
                case "LIGHTYELLOW":
                    return System.Drawing.Color.LightYellow;
                case "LIME":
                    return System.Drawing.Color.Lime;
                case "MAGENTA":
                    return System.Drawing.Color.Magenta;
                case "MAROON":
                    return System.Drawing.Color.Maroon;
                case "MIDNIGHTBLUE":
                    return System.Drawing.Color.MidnightBlue;
                case "NAVAJOWHITE":
                    return System.Drawing.Color.NavajoWhite;
                case "NAVY":
                    return System.Drawing.Color.Navy;
                case "OLIVE":
                    return System.Drawing.Color.Olive;
                case "ORANGE":
                    return System.Drawing.Color.Orange;
                case "ORANGERED":
                    return System.Drawing.Color.OrangeRed;
                case "LIGHTORANGE":
                    return System.Drawing.Color.FromArgb(255, 200, 70);
                case "PURPLE":
                    return System.Drawing.Color.Purple;
                case "RED":
                    return System.Drawing.Color.Red;
                case "SALMON":
                    return System.Drawing.Color.Salmon;
                case "SANDYBROWN":
                    return System.Drawing.Color.SandyBrown;
                case "SEAGREEN":
                    return System.Drawing.Color.SeaGreen;
                case "SILVER":
                    return System.Drawing.Color.Silver;
                case "SKYBLUE":
                    return System.Drawing.Color.SkyBlue;
                case "SLATEBLUE":
                    return System.Drawing.Color.SlateBlue;
                case "SLATEGRAY":
                    return System.Drawing.Color.SlateGray;
                case "SNOW":
                    return System.Drawing.Color.Snow;
                case "SPRINGGREEN":
                    return System.Drawing.Color.SpringGreen;
                case "STEELBLUE":
                    return System.Drawing.Color.SteelBlue;
                case "TEAL":
                    return System.Drawing.Color.Teal;
                // The only entry that returns a fully see-through colour. Every other case is
                // opaque.
                case "TRANSPARENT":
                    return System.Drawing.Color.Transparent;
                case "TURQUOISE":
                    return System.Drawing.Color.Turquoise;
                case "VIOLET":
                    return System.Drawing.Color.Violet;
                case "WHEAT":
                    return System.Drawing.Color.Wheat;
                case "WHITE":
                    return System.Drawing.Color.White;
                case "WHITESMOKE":
                    return System.Drawing.Color.WhiteSmoke;
                case "YELLOW":
                    return System.Drawing.Color.Yellow;
                // The custom shades from here on are fixed RGB triples with no named counterpart.
                // For example, GRAY94 is (240, 240, 240).
                case "YELLOWLIGHT":
                    return System.Drawing.Color.FromArgb(255, 255, 150);
                case "YELLOWMEDIUM":
                    return System.Drawing.Color.FromArgb(255, 255, 100);
                case "ORANGELIGHT":
                    return System.Drawing.Color.FromArgb(255, 200, 0);
                case "BLUELIGHT":
                    return System.Drawing.Color.FromArgb(170, 220, 255);
                case "GRAY94":
                    return System.Drawing.Color.FromArgb(240, 240, 240);
                default:
                    return System.Drawing.Color.Brown;
            }

        }

    }
}
