using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Esri.ArcGISRuntime.Mapping;
using GeoViewer;

namespace GeoViewerExample
{
    /// <summary>
    /// A short host of the map control: it shows the map given on its command line (a raster, or
    /// a .tpk tile package with one map per level of detail), puts a marker and a label at the
    /// map's middle, prints the control's events and elements to the console and saves the view
    /// (ansicht.jpg) and a print area of it (druckbereich.png) into the folder given.
    /// </summary>
    public static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("GeoViewerExample MAP [FOLDER]");
                return;
            }
            Form form = CreateForm(args[0], args.Length > 1 ? args[1] : Directory.GetCurrentDirectory());
            if (form != null) Application.Run(form);
        }

        private static void Print(string name, GeoViewerEventArgs e)
        {
            Console.WriteLine("{0}: ID={1} Longitude={2} Latitude={3} Text={4} X={5} Y={6}", name, e.ID, e.XKoord, e.YKoord, e.Text, e.X, e.Y);
        }

        public static Form CreateForm(string map, string folder)
        {
            map = Path.GetFullPath(map);
            Form form = new Form { Text = "GeoViewer: " + Path.GetFileName(map), ClientSize = new Size(800, 600) };
            GeoViewerControl viewer = new GeoViewerControl { Dock = DockStyle.Fill };
            form.Controls.Add(viewer);
            viewer.SetMaxSize(800, 600);
            viewer.GeoViewerMarkerClick += (s, e) => Print("MarkerClick", e);
            viewer.GeoViewerLabelClick += (s, e) => Print("LabelClick", e);
            viewer.GeoViewerMarkerRightClick += (s, e) => Print("MarkerRightClick", e);
            viewer.GeoViewerLabelRightClick += (s, e) => Print("LabelRightClick", e);
            viewer.GeoViewerMouseOver += (s, e) => Print("MouseOver", e);
            viewer.GeoViewerScaleChanged += (s, e) => Console.WriteLine("ScaleChanged: 1:" + e.Scale);

            Map[] maps;
            if (map.EndsWith(".tpk", StringComparison.OrdinalIgnoreCase))
            {
                viewer.cache = new TileCache(map);
                viewer.tiledlayer = new ArcGISTiledLayer(viewer.cache);
                TileInfo tiles = viewer.tiledlayer.TileInfo;
                maps = tiles.LevelsOfDetail.Select((lod, i) => new Map { Name = "L" + i, Path = map, UseMapCache = true }).ToArray();
                // One scale step per level of detail, the finest first: at step i the control
                // draws level n - 1 - i.
                viewer.lStufen = tiles.LevelsOfDetail.Reverse().Select(lod => Math.Round(lod.Resolution * tiles.Dpi / 0.0254)).ToArray();
                viewer.lScale = viewer.lDefScale = viewer.lStufen[0];
            }
            else
                maps = new[] { new Map { Name = Path.GetFileNameWithoutExtension(map), Path = map, UseMapCache = true } };

            // As the program does, the scale bar is asked for before the map is added.
            viewer.ShowScale(true);
            MapCache cache = new MapCache { Directory = Path.Combine(folder, "%M%"), MatrixPixelX = 256, MatrixPixelY = 256 };
            string error = viewer.AddMap(cache, maps);
            if (error != null)
            {
                Console.WriteLine(error);
                return null;
            }
            // AddMap leaves painting off, as a host may set more up first.
            viewer.bPaint = true;
            Font font = new Font("Tahoma", 10, FontStyle.Bold);
            viewer.ActivePoint(new Symbol { Color = Color.Red, Size = 16 }, font);

            bool first = true;
            viewer.BitmapCreated += (s, e) =>
            {
                if (!first) return;
                first = false;
                double lon = 0, lat = 0;
                viewer.GetCenter(ref lon, ref lat);
                viewer.PointAdd("P1", lon, lat, new Symbol { Color = Color.Yellow, Form = SymbolForm.Dreieck, Size = 18 }, "Punkt P1", font);
                viewer.LabelAdd("L1", lon + 0.0005, lat + 0.0003, "Beschriftung L1", font);
                Console.WriteLine(viewer.GetElements());
                viewer.PerformScreenShot(folder, "ansicht.jpg");
                viewer.SetPrintArea(200, 150, 400, 300);
                viewer.PerformScreenShotEx(folder, "druckbereich.png", ImageFormat.Png, -1);
            };
            return form;
        }
    }
}
