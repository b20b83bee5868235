using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MFGeoViewer;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MFGeoViewer.Tests
{
    /// <summary>
    /// Starts MFGeoViewer as its Main does, in a folder of the test's own: MF.GeoViewer_Pfade.ini
    /// beside the exe points the ini and position.xml there. Dialogs are answered as they open
    /// (their texts are kept in Messages), and once the map shows, the job runs on the UI thread;
    /// the program is closed after it.
    /// </summary>
    public class App
    {
        public readonly string Dir;
        public readonly List<string> Messages = new List<string>();
        /// <summary>Answers an open dialog; the default presses its first button.</summary>
        public Func<Form, bool> Answer = dialog => false;
        /// <summary>Looks at the program's form every 50 ms, before and while the job runs.</summary>
        public Action<Form1> Watch = form => { };

        public App()
        {
            Dir = Path.Combine(Path.GetTempPath(), "mfgv-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(Dir);
        }

        /// <summary>Writes MF.GeoViewer.ini, $DIR standing for the test's folder.</summary>
        public void WriteIni(string ini)
        {
            File.WriteAllText(Ini, ini.Replace("$DIR", Dir));
        }

        public string Ini { get { return Path.Combine(Dir, "MF.GeoViewer.ini"); } }
        public string PositionXml { get { return Path.Combine(Dir, "position.xml"); } }

        public static string ExeDir { get { return Path.GetDirectoryName(typeof(Form1).Assembly.Location); } }

        /// <summary>The licence value that starts the demo without its dialog.</summary>
        public const string NoDialog = "[Lizenz]\nLizenz=47380\n";

        /// <summary>An ini for a map of its own: the raster, steps, tile cache and a window.</summary>
        public static string StandardIni(string map, string more = "")
        {
            return "[Maps]\nKarte=" + map + "\n[Zoom]\nStufen=2500,5000,10000,25000\nStandard=5000\n[MapCache]\nMapCache=$DIR/cache/%M%\nMapCacheSplit=10\n"
                + "[Matrix]\nX-Pixel=128\nY-Pixel=128\n[Fenster]\nVollbild=0\nBreite=800\nHoehe=600\n" + more;
        }

        public void Run(string mode, Action<Form1> job)
        {
            File.WriteAllText(Path.Combine(ExeDir, "MF.GeoViewer_Pfade.ini"), "[Pfade]\nMF.GeoViewer.ini_Pfad=" + Dir + "\nPosition.xml_Pfad=" + Dir + "\n");
            Program.bRun = true;
            Program.bKmlFile = false;
            Program.bGeoDb = false;
            Program.strKml = null;
            Exception error = null;
            Thread ui = new Thread(() =>
            {
                Dictionary<Form, int> seen = new Dictionary<Form, int>();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form1 program in Application.OpenForms.OfType<Form1>().Where(f => !f.InvokeRequired && !f.IsDisposed)) Watch(program);
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (dialog.Visible && (dialog is Form2 || dialog is FormSearch || dialog is ThreadExceptionDialog || dialog.GetType().Name == "MessageBoxForm"))
                        {
                            // A dialog is answered once it has shown for a few ticks, when its own
                            // message loop surely runs; each showing counts anew.
                            if (!seen.ContainsKey(dialog))
                            {
                                seen[dialog] = 0;
                                dialog.VisibleChanged += (a, b) => seen.Remove(dialog);
                            }
                            // Mono shows a window while it pumps messages: not yet in its own loop.
                            if ((int)Field(dialog, "is_changing_visible_state") != 0 || (bool)Field(dialog, "waiting_showwindow")) return;
                            if (++seen[dialog] != 3) return;
                            Messages.Add(dialog is Form2 ? ((Form2)dialog).label1.Text : dialog is FormSearch ? dialog.Text
                                : dialog is ThreadExceptionDialog ? dialog.Controls.OfType<TextBox>().Single().Lines[0] : (string)Field(dialog, "msgbox_text"));
                            if (!Answer(dialog) && !Press(dialog, "&Ignore")) Click(dialog.Controls.OfType<Button>().OrderBy(b => b.Left).First());
                            return;
                        }
                    }
                };
                // The job runs from a timer of its own, so that the first one answers the dialogs
                // it opens, and not while the map paints (the control lets messages through then).
                System.Windows.Forms.Timer runner = new System.Windows.Forms.Timer { Interval = 50 };
                runner.Tick += (s, e) =>
                {
                    // In the integration modes the program hides itself at the start and waits for its host.
                    bool integration = mode == "RLP" || mode == "Hessen" || mode == "MFNG";
                    Form1 form = Application.OpenForms.OfType<Form1>().FirstOrDefault(f => !f.InvokeRequired
                        && (integration ? !f.Visible && !((System.Windows.Forms.Timer)Field(f, "timer1")).Enabled : f.Visible && f.Enabled));
                    if (form == null || form.geoViewerControl1.label1.Visible) return;
                    runner.Stop();
                    try { job(form); }
                    catch (Exception ex) { error = ex; }
                    finally { if (!form.IsDisposed) form.Close(); }
                };
                timer.Start();
                runner.Start();
                try { typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new[] { mode } }); }
                catch (TargetInvocationException ex) { error = ex.InnerException; }
                timer.Dispose();
                runner.Dispose();
                // A program that ended before its message loop leaves its form undisposed, and with
                // it the map's mouse wheel filter: the process ends here instead.
                Control map = (Control)typeof(GeoViewer.GeoViewerControl).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                if (map != null && map.FindForm() != null) map.FindForm().Dispose();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            if (!ui.Join(120000))
            {
                Control map = (Control)typeof(GeoViewer.GeoViewerControl).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                Form last = map == null ? null : map.FindForm();
                throw new TimeoutException("MFGeoViewer did not end; dialogs: " + string.Join(" | ", Messages) + "; forms: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + (f.Visible ? "+" : "-")))
                    + (last == null ? "" : "; last map form visible " + last.Visible + ", enabled " + last.Enabled + ", handle " + last.IsHandleCreated + ", disposed " + last.IsDisposed + ", text " + last.Text));
            }
            File.Delete(Path.Combine(ExeDir, "MF.GeoViewer_Pfade.ini"));
            if (error != null) throw new Exception("job failed: " + error.Message, error);
        }

        /// <summary>Runs a host of the map control on a thread of its own, as a program's UI thread.</summary>
        public static void OnUiThread(Action host)
        {
            Exception error = null;
            Thread ui = new Thread(() => { try { host(); } catch (Exception ex) { error = ex; } });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            if (!ui.Join(120000)) throw new TimeoutException("the host did not end");
            if (error != null) throw new Exception("host failed: " + error.Message, error);
        }

        /// <summary>Lets the program handle its messages and timers until done, at most for the time given.</summary>
        public static void Pump(Func<bool> done, int milliseconds = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds) { Application.DoEvents(); Thread.Sleep(10); }
        }

        /// <summary>Answers a message box with the button of that caption.</summary>
        public static bool Press(Form dialog, string caption)
        {
            Button button = dialog.Controls.OfType<Button>().FirstOrDefault(b => b.Text == caption);
            if (button == null) return false;
            Click(button);
            return true;
        }

        public static object Field(object target, string name)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) return field.GetValue(target);
            }
            throw new MissingFieldException(name);
        }

        public static object Call(object target, string name, params object[] args)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo method = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                if (method != null) return method.Invoke(target, args);
            }
            throw new MissingMethodException(name);
        }

        /// <summary>A click on a button as the user makes it.</summary>
        public static void Click(Control control)
        {
            Call(control, "OnClick", EventArgs.Empty);
        }

        public static void Key(Control control, Keys key)
        {
            Call(control, "OnKeyDown", new KeyEventArgs(key));
        }

        /// <summary>Presses and releases the mouse on the map at x, y (pixels of the map panel).</summary>
        public static void Tap(Form1 form, int x, int y, int toX = -1, int toY = -1)
        {
            Control panel = (Control)Field(form.geoViewerControl1, "panel1");
            Call(panel, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            if (toX >= 0) Call(panel, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, toX, toY, 0));
            Call(panel, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, toX >= 0 ? toX : x, toX >= 0 ? toY : y, 0));
            Call(panel, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, toX >= 0 ? toX : x, toX >= 0 ? toY : y, 0));
        }

        /// <summary>The colour of the map as drawn at x, y of the map panel.</summary>
        public static Color MapPixel(Form1 form, int x, int y)
        {
            Control panel = (Control)Field(form.geoViewerControl1, "panel1");
            return ((Bitmap)panel.BackgroundImage).GetPixel(x, y);
        }
    }

    /// <summary>Georeferenced rasters made for the tests with GDAL's gdal_translate.</summary>
    public static class Raster
    {
        /// <summary>A width x height raster, coloured in four quadrants (red, green, blue, yellow
        /// clockwise from top left) crossed by lines every 16 pixels, with a one-coloured black
        /// band at the bottom, whose corners lie at ulx, uly and lrx, lry of srs.</summary>
        public static string Make(string path, string srs, double ulx, double uly, double lrx, double lry, int width = 512, int height = 512, Color? lines = null)
        {
            using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.FillRectangle(Brushes.Red, 0, 0, width / 2, height / 2);
                    g.FillRectangle(Brushes.Lime, width / 2, 0, width - width / 2, height / 2);
                    g.FillRectangle(Brushes.Yellow, 0, height / 2, width / 2, height - height / 2);
                    g.FillRectangle(Brushes.Blue, width / 2, height / 2, width - width / 2, height - height / 2);
                    using (Pen pen = new Pen(lines ?? Color.White, 3))
                        for (int i = 0; i < Math.Max(width, height); i += 16) g.DrawLine(pen, i, 0, i, height);
                    g.FillRectangle(Brushes.Black, 0, height - 128, width, 128);
                }
                bmp.Save(path + ".png", ImageFormat.Png);
            }
            string format = path.EndsWith(".vrt") ? "VRT" : "GTiff";
            Tool("gdal_translate", "-q -of " + format + " -a_srs \"" + srs + "\" -a_ullr " + string.Join(" ", new[] { ulx, uly, lrx, lry }.Select(Invariant)) + " \"" + path + ".png\" \"" + path + "\"");
            return path;
        }

        /// <summary>Longitude and latitude of the point x, y of srs (gdaltransform).</summary>
        public static double[] ToWgs84(string srs, double x, double y)
        {
            return Tool("gdaltransform", "-s_srs \"" + srs + "\" -t_srs EPSG:4326 -output_xy", Invariant(x) + " " + Invariant(y) + "\n")
                .Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries).Take(2).Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>The point of srs at longitude, latitude (gdaltransform).</summary>
        public static double[] FromWgs84(string srs, double lon, double lat)
        {
            return Tool("gdaltransform", "-s_srs EPSG:4326 -t_srs \"" + srs + "\" -output_xy", Invariant(lon) + " " + Invariant(lat) + "\n")
                .Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries).Take(2).Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        public static string Invariant(double value)
        {
            return value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Runs a GDAL command line tool and gives what it printed.</summary>
        public static string Tool(string name, string arguments, string input = null)
        {
            ProcessStartInfo info = new ProcessStartInfo(name, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, RedirectStandardError = true };
            using (Process p = Process.Start(info))
            {
                if (input != null) p.StandardInput.Write(input);
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                string errors = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception(name + " failed: " + errors);
                return output;
            }
        }
    }
}
