using System;
using System.Drawing;

namespace GeoViewer
{
    /// <summary>
    /// One map handed to AddMap: a raster, .tpk or WMS path, the WMS layer and credentials, the
    /// scale range it covers and the colour drawn transparent over the maps below it (none by
    /// default).
    /// </summary>
    public class Map
    {
        public String Name { get; set; }
        public String Path { get; set; }
        public String Layer { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
        public bool UseMapCache { get; set; }
        public Color TransparentColor { get; set; } = Color.Transparent;
        public double ZoomVon { get; set; }
        public double ZoomBis { get; set; }
    }
}
