// Stand-in for DotSpatial.Projections: the coordinate systems GeoViewer names, reprojected through
// PROJ's C API (Debian libproj25 with proj-data).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DotSpatial.Projections
{
    /// <summary>A coordinate system, known by its EPSG code.</summary>
    public class ProjectionInfo
    {
        /// <summary>
        /// Only the EPSG code is kept, and PROJ resolves it when a transform is built; DotSpatial's
        /// ProjectionInfo carries the full projection parameters.
        /// </summary>
        public ProjectionInfo(int epsg)
        {
            Epsg = epsg;
        }

        public int Epsg { get; private set; }
    }

    public static class KnownCoordinateSystems
    {
        public static class Geographic
        {
            public static class World
            {
                public static readonly ProjectionInfo WGS1984 = new ProjectionInfo(4326);
            }
        }

        public static class Projected
        {
            public static class UtmWgs1984
            {
                public static readonly ProjectionInfo WGS1984UTMZone28N = new ProjectionInfo(32628);
                public static readonly ProjectionInfo WGS1984UTMZone29N = new ProjectionInfo(32629);
                public static readonly ProjectionInfo WGS1984UTMZone30N = new ProjectionInfo(32630);
                public static readonly ProjectionInfo WGS1984UTMZone31N = new ProjectionInfo(32631);
                public static readonly ProjectionInfo WGS1984UTMZone32N = new ProjectionInfo(32632);
                public static readonly ProjectionInfo WGS1984UTMZone33N = new ProjectionInfo(32633);
                public static readonly ProjectionInfo WGS1984UTMZone34N = new ProjectionInfo(32634);
                public static readonly ProjectionInfo WGS1984UTMZone35N = new ProjectionInfo(32635);
            }

            public static class World
            {
                public static readonly ProjectionInfo WebMercator = new ProjectionInfo(3857);
            }

            public static class NationalGrids
            {
                public static readonly ProjectionInfo DHDN3DegreeGaussZone2 = new ProjectionInfo(31466);
                public static readonly ProjectionInfo DHDN3DegreeGaussZone3 = new ProjectionInfo(31467);
                public static readonly ProjectionInfo DHDN3DegreeGaussZone4 = new ProjectionInfo(31468);
                public static readonly ProjectionInfo DHDN3DegreeGaussZone5 = new ProjectionInfo(31469);
            }
        }
    }

    public static class Reproject
    {
        private const string Lib = "libproj.so.25";
        [DllImport(Lib)] private static extern IntPtr proj_create_crs_to_crs(IntPtr ctx, string source, string target, IntPtr area);
        [DllImport(Lib)] private static extern IntPtr proj_normalize_for_visualization(IntPtr ctx, IntPtr pj);
        [DllImport(Lib)] private static extern PJ_COORD proj_trans(IntPtr pj, int direction, PJ_COORD coord);

        [StructLayout(LayoutKind.Sequential)]
        private struct PJ_COORD
        {
            public double X, Y, Z, T;
        }

        private static readonly Dictionary<string, IntPtr> transforms = new Dictionary<string, IntPtr>();

        /// <summary>
        /// Reprojects count points from start in place: xy holds x and y of each point in turn
        /// (longitude and latitude for degrees), z their heights where it holds them.
        /// </summary>
        public static void ReprojectPoints(double[] xy, double[] z, ProjectionInfo source, ProjectionInfo dest, int startIndex, int numPoints)
        {
            IntPtr pj;
            lock (transforms)
            {
                string key = source.Epsg + ">" + dest.Epsg;
                if (!transforms.TryGetValue(key, out pj))
                {
                    pj = proj_create_crs_to_crs(IntPtr.Zero, "EPSG:" + source.Epsg, "EPSG:" + dest.Epsg, IntPtr.Zero);
                    if (pj != IntPtr.Zero) pj = proj_normalize_for_visualization(IntPtr.Zero, pj);
                    if (pj == IntPtr.Zero) throw new InvalidOperationException("PROJ: keine Transformation " + key);
                    transforms[key] = pj;
                }
            }
            for (int i = startIndex; i < startIndex + numPoints; i++)
            {
                bool height = z != null && i < z.Length;
                PJ_COORD c = proj_trans(pj, 1, new PJ_COORD { X = xy[i * 2], Y = xy[i * 2 + 1], Z = height ? z[i] : 0 });
                xy[i * 2] = c.X;
                xy[i * 2 + 1] = c.Y;
                if (height) z[i] = c.Z;
            }
        }
    }
}
