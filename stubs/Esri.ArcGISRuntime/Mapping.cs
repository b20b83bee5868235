// Stand-in for the Esri ArcGIS Runtime engine (Esri.ArcGISRuntime.Mapping), a plain one: it reads
// a .tpk tile package, a zip holding conf.xml (tiling scheme), conf.cdi (full extent) and the
// exploded tiles _alllayers/Lnn/Rrrrrrrrr/Ccccccccc.ext, and hands out tile bytes.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Esri.ArcGISRuntime.Mapping
{
    public class MapPoint
    {
        public double X { get; internal set; }
        public double Y { get; internal set; }
    }

    public class Envelope
    {
        public double Width { get; internal set; }
        public double Height { get; internal set; }
    }

    public class LevelOfDetail
    {
        public double Resolution { get; internal set; }
    }

    public class TileInfo
    {
        public MapPoint Origin { get; internal set; }
        public LevelOfDetail[] LevelsOfDetail { get; internal set; }
        public int Dpi { get; internal set; }
        public int TileWidth { get; internal set; }
        public int TileHeight { get; internal set; }
    }

    public class TileCache
    {
        private readonly ZipArchive package;
        private readonly string layerFolder;

        /// <summary>
        /// The package is opened and parsed at once, so a missing file, conf.xml or tag throws
        /// here; the Esri TileCache does this work when it is loaded.
        /// </summary>
        public TileCache(string path)
        {
            package = ZipFile.OpenRead(path);
            ZipArchiveEntry conf = package.Entries.First(e => e.FullName.EndsWith("conf.xml", StringComparison.OrdinalIgnoreCase));
            layerFolder = conf.FullName.Substring(0, conf.FullName.Length - "conf.xml".Length);
            XElement info = Find(Read(conf), "TileCacheInfo");
            TileInfo = new TileInfo
            {
                Origin = new MapPoint { X = Number(Find(info, "TileOrigin"), "X"), Y = Number(Find(info, "TileOrigin"), "Y") },
                Dpi = (int)Number(info, "DPI"),
                TileWidth = (int)Number(info, "TileCols"),
                TileHeight = (int)Number(info, "TileRows"),
                LevelsOfDetail = Find(info, "LODInfos").Elements().Select(lod => new LevelOfDetail { Resolution = Number(lod, "Resolution") }).ToArray()
            };
            ZipArchiveEntry cdi = package.GetEntry(layerFolder + "conf.cdi");
            XElement extent = cdi == null ? null : Read(cdi);
            FullExtent = extent == null ? new Envelope() : new Envelope { Width = Number(extent, "XMax") - Number(extent, "XMin"), Height = Number(extent, "YMax") - Number(extent, "YMin") };
        }

        public TileInfo TileInfo { get; private set; }
        internal Envelope FullExtent { get; private set; }

        /// <summary>The bytes of the tile at level, column and row, or null where there is none.</summary>
        public byte[] GetTileData(int level, int column, int row)
        {
            // Only exploded tiles are matched, so a package holding a compact cache (bundle files)
            // gives null for every tile here; the Esri runtime reads both kinds.
            string name = string.Format(CultureInfo.InvariantCulture, "{0}_alllayers/L{1:00}/R{2:x8}/C{3:x8}.", layerFolder, level, row, column);
            lock (package)
            {
                ZipArchiveEntry tile = package.Entries.FirstOrDefault(e => e.FullName.StartsWith(name, StringComparison.OrdinalIgnoreCase));
                if (tile == null) return null;
                using (Stream stream = tile.Open())
                using (MemoryStream bytes = new MemoryStream())
                {
                    stream.CopyTo(bytes);
                    return bytes.ToArray();
                }
            }
        }

        private static XElement Read(ZipArchiveEntry entry)
        {
            using (Stream stream = entry.Open())
                return XDocument.Load(stream).Root;
        }

        private static XElement Find(XElement element, string name)
        {
            return element.DescendantsAndSelf().First(e => e.Name.LocalName == name);
        }

        private static double Number(XElement element, string name)
        {
            return double.Parse(element.Elements().First(e => e.Name.LocalName == name).Value, CultureInfo.InvariantCulture);
        }
    }

    public class ImageTiledLayer
    {
        public TileInfo TileInfo { get; protected set; }
        public Envelope FullExtent { get; protected set; }
    }

    /// <summary>A tiled layer drawn from a tile cache.</summary>
    public class ArcGISTiledLayer : ImageTiledLayer
    {
        public ArcGISTiledLayer(TileCache tileCache)
        {
            TileInfo = tileCache.TileInfo;
            FullExtent = tileCache.FullExtent;
        }
    }
}
