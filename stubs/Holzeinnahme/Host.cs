// Stand-in for the host program of the integration modes RLP, Hessen and MFNG (its window is the
// viewer's Program.ptrHolzeinnahme). It plays the host's part and no more: it runs MFGeoViewer's
// Main in its own process on a thread of its own, finds the viewer's message window by its title,
// sends it the registered messages and prints each WM_GIS_POSITION or WM_GIS_CANCEL it gets back,
// with position.xml then. After close the viewer is gone and nothing more is sent.
//
//   Holzeinnahme.exe RLP|Hessen|MFNG
//
// then one command a line on standard input: position, noposition, all, window LEFT TOP, close,
// quit. The wParam of a message is the host's window handle, for window LEFT * 10000 + TOP.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Sense;

namespace Holzeinnahme
{
    public class Host : Form
    {
        public static readonly uint GisPosition = Externals.RegisterWindowMessage("WM_GIS_POSITION");
        public static readonly uint GisNoPosition = Externals.RegisterWindowMessage("WM_GIS_NOPOSITION");
        public static readonly uint GisAllPositions = Externals.RegisterWindowMessage("WM_GIS_ALLPOSITIONS");
        public static readonly uint GisWindow = Externals.RegisterWindowMessage("WM_GIS_WINDOW");
        public static readonly uint GisClose = Externals.RegisterWindowMessage("WM_GIS_CLOSE");
        public static readonly uint GisCancel = Externals.RegisterWindowMessage("WM_GIS_CANCEL");

        /// <summary>Called with each answer of the viewer: WM_GIS_POSITION or WM_GIS_CANCEL.</summary>
        public Action<string> Answered = Console.WriteLine;

        public Host()
        {
            Text = "Holzeinnahme";
            CreateHandle();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)GisPosition) Answered("WM_GIS_POSITION");
            if (m.Msg == (int)GisCancel) Answered("WM_GIS_CANCEL");
            base.WndProc(ref m);
        }

        /// <summary>The viewer's thread, when the host started it.</summary>
        private static Thread viewerThread;

        /// <summary>Sends the newest message window of the viewer a message; none is sent before
        /// it exists or after the viewer's thread has ended.</summary>
        public bool Send(uint message, IntPtr wParam)
        {
            Form viewer = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Text == "CALRIRO.GeoViewer.MessageWindow");
            if (viewer == null || viewerThread != null && !viewerThread.IsAlive) return false;
            Externals.SendMessage(viewer.Handle, message, wParam, IntPtr.Zero);
            return true;
        }

        [STAThread]
        static void Main(string[] args)
        {
            Type program = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MFGeoViewer.exe")).GetType("MFGeoViewer.Program");
            // The host's window is made before the viewer's thread starts: libgdiplus and pango
            // are not safe for two windows set up at once.
            Host host = new Host();
            viewerThread = new Thread(() =>
            {
                program.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
                Console.WriteLine("MFGeoViewer ended");
            });
            viewerThread.SetApartmentState(ApartmentState.STA);
            viewerThread.Start();

            host.Answered = answer =>
            {
                Console.WriteLine(answer);
                string xml = Path.Combine((string)program.GetField("strPositionPath").GetValue(null), "position.xml");
                if (answer == "WM_GIS_POSITION" && File.Exists(xml)) Console.WriteLine(File.ReadAllText(xml));
            };
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0) continue;
                    host.BeginInvoke(new Action(() =>
                    {
                        bool sent = true;
                        switch (words[0])
                        {
                            case "position": sent = host.Send(GisPosition, host.Handle); break;
                            case "noposition": sent = host.Send(GisNoPosition, host.Handle); break;
                            case "all": sent = host.Send(GisAllPositions, host.Handle); break;
                            case "window": sent = host.Send(GisWindow, (IntPtr)(int.Parse(words[1]) * 10000 + int.Parse(words[2]))); break;
                            case "close": sent = host.Send(GisClose, host.Handle); if (sent) viewerThread.Join(); break;
                            case "quit": Environment.Exit(0); break;
                            default: Console.WriteLine("? position, noposition, all, window LEFT TOP, close, quit"); break;
                        }
                        if (!sent) Console.WriteLine("MFGeoViewer is not there");
                    }));
                }
            }) { IsBackground = true }.Start();
            Application.Run();
        }
    }
}
