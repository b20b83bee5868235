// Stand-in for DotSpatial.Data and DotSpatial.Data.Rasters.GdalExtension: the members GeoViewer
// calls, reading rasters through GDAL's C API (Debian libgdal32).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace DotSpatial.Data
{
    /// <summary>A rectangle in the raster's coordinate system.</summary>
    public class Extent
    {
        public double MinX { get; set; }
        public double MaxX { get; set; }
        public double MinY { get; set; }
        public double MaxY { get; set; }
    }

    /// <summary>The raster's geotransform: its top-left corner and the size of one cell.</summary>
    public class WorldFile
    {
        public double TopLeftX { get; set; }
        public double TopLeftY { get; set; }
        public double CellWidth { get; set; }
        public double CellHeight { get; set; }
    }
}

namespace DotSpatial.Data.Rasters.GdalExtension
{
    /// <summary>A raster file opened with GDAL, read into bitmaps block by block.</summary>
    public class GdalImage
    {
        private const string Lib = "libgdal.so.32";
        [DllImport(Lib)] private static extern void GDALAllRegister();
        [DllImport(Lib)] private static extern IntPtr GDALOpen(string path, int access);
        [DllImport(Lib)] private static extern int GDALGetRasterXSize(IntPtr ds);
        [DllImport(Lib)] private static extern int GDALGetRasterYSize(IntPtr ds);
        [DllImport(Lib)] private static extern int GDALGetRasterCount(IntPtr ds);
        [DllImport(Lib)] private static extern IntPtr GDALGetProjectionRef(IntPtr ds);
        [DllImport(Lib)] private static extern int GDALGetGeoTransform(IntPtr ds, double[] transform);
        [DllImport(Lib)] private static extern IntPtr GDALGetRasterBand(IntPtr ds, int band);
        [DllImport(Lib)] private static extern IntPtr GDALGetRasterColorTable(IntPtr band);
        [DllImport(Lib)] private static extern IntPtr GDALGetColorEntry(IntPtr table, int index);
        [DllImport(Lib)] private static extern int GDALGetColorEntryCount(IntPtr table);
        [DllImport(Lib)] private static extern int GDALRasterIO(IntPtr band, int rwFlag, int xOff, int yOff, int xSize, int ySize, byte[] buffer, int bufXSize, int bufYSize, int dataType, long pixelSpace, long lineSpace);

        private static readonly object gdal = new object();
        private readonly string fileName;
        private IntPtr dataset;

        public GdalImage(string fileName)
        {
            this.fileName = fileName;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public string ProjectionString { get; private set; }
        public WorldFile WorldFile { get; private set; }

        public void Open()
        {
            lock (gdal)
            {
                GDALAllRegister();
                dataset = GDALOpen(fileName, 0);
                if (dataset == IntPtr.Zero)
                    throw new Exception("GDAL kann " + fileName + " nicht lesen.");
                Width = GDALGetRasterXSize(dataset);
                Height = GDALGetRasterYSize(dataset);
                ProjectionString = Marshal.PtrToStringAnsi(GDALGetProjectionRef(dataset)) ?? "";
                double[] gt = { 0, 1, 0, 0, 0, 1 };
                GDALGetGeoTransform(dataset, gt);
                WorldFile = new WorldFile { TopLeftX = gt[0], CellWidth = gt[1], TopLeftY = gt[3], CellHeight = gt[5] };
            }
        }

        /// <summary>The raster window x, y, width, height at full resolution; what lies outside
        /// the raster stays transparent.</summary>
        public Bitmap ReadBlock(int x, int y, int width, int height)
        {
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            Rectangle inside = Rectangle.Intersect(new Rectangle(x, y, width, height), new Rectangle(0, 0, Width, Height));
            if (inside.Width > 0 && inside.Height > 0)
                Draw(bmp, new Rectangle(inside.X - x, inside.Y - y, inside.Width, inside.Height), inside.X, inside.Y, inside.Width, inside.Height);
            return bmp;
        }

        /// <summary>The part of the raster inside the extent, drawn into a bitmap of the rectangle's
        /// size; what lies outside the raster stays transparent.</summary>
        public Bitmap GetBitmap(Extent extent, Rectangle rectangle)
        {
            Bitmap bmp = new Bitmap(rectangle.Width, rectangle.Height, PixelFormat.Format32bppArgb);
            double px = (extent.MaxX - extent.MinX) / rectangle.Width;
            double py = (extent.MaxY - extent.MinY) / rectangle.Height;
            // Raster cells of the extent's corners, clipped to the raster.
            double left = (extent.MinX - WorldFile.TopLeftX) / WorldFile.CellWidth;
            double right = (extent.MaxX - WorldFile.TopLeftX) / WorldFile.CellWidth;
            double top = (extent.MaxY - WorldFile.TopLeftY) / WorldFile.CellHeight;
            double bottom = (extent.MinY - WorldFile.TopLeftY) / WorldFile.CellHeight;
            int x0 = (int)Math.Max(0, Math.Floor(left)), x1 = (int)Math.Min(Width, Math.Ceiling(right));
            int y0 = (int)Math.Max(0, Math.Floor(top)), y1 = (int)Math.Min(Height, Math.Ceiling(bottom));
            if (x1 <= x0 || y1 <= y0) return bmp;
            // Where that window lands in the bitmap: its whole cells may begin before the extent.
            double sx = rectangle.Width / (right - left), sy = rectangle.Height / (bottom - top);
            int dx = (int)Math.Round((x0 - left) * sx), dy = (int)Math.Round((y0 - top) * sy);
            int dw = Math.Max(1, (int)Math.Round((x1 - x0) * sx)), dh = Math.Max(1, (int)Math.Round((y1 - y0) * sy));
            using (Bitmap window = new Bitmap(dw, dh, PixelFormat.Format32bppArgb))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                Draw(window, new Rectangle(0, 0, dw, dh), x0, y0, x1 - x0, y1 - y0);
                g.DrawImageUnscaled(window, dx, dy);
            }
            return bmp;
        }

        /// <summary>Reads the window x, y, w, h scaled to dest and writes it into bmp: one band as
        /// grey or through its colour table, two as grey and alpha, three or more as RGB(A).</summary>
        private void Draw(Bitmap bmp, Rectangle dest, int x, int y, int w, int h)
        {
            int n = dest.Width * dest.Height;
            byte[] argb = new byte[n * 4];
            lock (gdal)
            {
                int bands = GDALGetRasterCount(dataset);
                byte[][] data = new byte[Math.Min(bands, 4)][];
                for (int b = 0; b < data.Length; b++)
                {
                    data[b] = new byte[n];
                    if (GDALRasterIO(GDALGetRasterBand(dataset, b + 1), 0, x, y, w, h, data[b], dest.Width, dest.Height, 1, 0, 0) != 0)
                        throw new Exception("GDAL kann " + fileName + " nicht lesen.");
                }
                IntPtr table = bands == 1 ? GDALGetRasterColorTable(GDALGetRasterBand(dataset, 1)) : IntPtr.Zero;
                short[][] palette = new short[table == IntPtr.Zero ? 0 : GDALGetColorEntryCount(table)][];
                for (int i = 0; i < palette.Length; i++)
                {
                    palette[i] = new short[4];
                    Marshal.Copy(GDALGetColorEntry(table, i), palette[i], 0, 4);
                }
                for (int i = 0; i < n; i++)
                {
                    byte v = data[0][i];
                    if (palette.Length > 0)
                    {
                        short[] c = v < palette.Length ? palette[v] : new short[4];
                        argb[i * 4] = (byte)c[2]; argb[i * 4 + 1] = (byte)c[1]; argb[i * 4 + 2] = (byte)c[0]; argb[i * 4 + 3] = (byte)c[3];
                    }
                    else if (data.Length < 3)
                    {
                        argb[i * 4] = argb[i * 4 + 1] = argb[i * 4 + 2] = v;
                        argb[i * 4 + 3] = data.Length == 2 ? data[1][i] : (byte)255;
                    }
                    else
                    {
                        argb[i * 4] = data[2][i]; argb[i * 4 + 1] = data[1][i]; argb[i * 4 + 2] = v;
                        argb[i * 4 + 3] = data.Length == 4 ? data[3][i] : (byte)255;
                    }
                }
            }
            BitmapData bd = bmp.LockBits(dest, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int row = 0; row < dest.Height; row++)
                Marshal.Copy(argb, row * dest.Width * 4, bd.Scan0 + row * bd.Stride, dest.Width * 4);
            bmp.UnlockBits(bd);
        }
    }
}
