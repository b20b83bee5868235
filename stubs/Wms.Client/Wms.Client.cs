// Stand-in for the WMS client library Wms.Client: builds GetCapabilities and GetMap request URIs
// and reads a capabilities document of WMS 1.1.1 or 1.3.0.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Wms.Client
{
    /// <summary>A request URI: the base URI with its own query, then the parameters set here.</summary>
    public class RequestBuilder
    {
        private readonly Uri baseUri;
        private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

        public RequestBuilder(Uri baseUri)
        {
            this.baseUri = baseUri;
        }

        /// <summary>Sets a parameter, replacing one of the same name (case ignored).</summary>
        public void SetParam(string name, string value)
        {
            parameters.RemoveAll(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase));
            parameters.Add(new KeyValuePair<string, string>(name, value));
        }

        protected string GetParam(string name)
        {
            return parameters.Where(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Select(p => p.Value).FirstOrDefault();
        }

        public Uri Uri
        {
            get
            {
                string uri = baseUri.OriginalString;
                string query = string.Join("&", parameters.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? "")));
                if (uri.IndexOf('?') == -1) uri += "?";
                else if (!uri.EndsWith("?") && !uri.EndsWith("&")) uri += "&";
                return new Uri(uri + query);
            }
        }
    }

    public class CapabilitiesRequestBuilder : RequestBuilder
    {
        public CapabilitiesRequestBuilder(Uri baseUri)
            : base(baseUri)
        {
            SetParam("SERVICE", "WMS");
            SetParam("REQUEST", "GetCapabilities");
        }
    }

    /// <summary>A GetMap request; SRS is sent for versions before 1.3.0, CRS from 1.3.0 on.</summary>
    public class MapRequestBuilder : RequestBuilder
    {
        private string srs, crs;

        public MapRequestBuilder(Uri baseUri)
            : base(baseUri)
        {
            SetParam("SERVICE", "WMS");
            SetParam("REQUEST", "GetMap");
        }

        public string Version { get { return GetParam("VERSION"); } set { SetParam("VERSION", value); SetReference(); } }
        public string Layers { get { return GetParam("LAYERS"); } set { SetParam("LAYERS", value); } }
        public string Styles { get { return GetParam("STYLES"); } set { SetParam("STYLES", value); } }
        public string Format { get { return GetParam("FORMAT"); } set { SetParam("FORMAT", value); } }
        public string Srs { get { return srs; } set { srs = value; SetReference(); } }
        public string Crs { get { return crs; } set { crs = value; SetReference(); } }
        public string BoundingBox { get { return GetParam("BBOX"); } set { SetParam("BBOX", value); } }
        public int Width { get { return int.Parse(GetParam("WIDTH")); } set { SetParam("WIDTH", value.ToString(CultureInfo.InvariantCulture)); } }
        public int Height { get { return int.Parse(GetParam("HEIGHT")); } set { SetParam("HEIGHT", value.ToString(CultureInfo.InvariantCulture)); } }
        public bool Transparent { get { return GetParam("TRANSPARENT") == "TRUE"; } set { SetParam("TRANSPARENT", value ? "TRUE" : "FALSE"); } }

        private void SetReference()
        {
            bool v13 = string.CompareOrdinal(Version ?? "", "1.3.0") >= 0;
            if (v13 && crs != null) SetParam("CRS", crs);
            if (!v13 && srs != null) SetParam("SRS", srs);
        }
    }

    /// <summary>A WMS server as its capabilities document, read from a file.</summary>
    public class Server
    {
        public Server(string capabilitiesFile)
        {
            Capabilities = new Capabilities(XDocument.Load(capabilitiesFile).Root);
        }

        public Capabilities Capabilities { get; private set; }
    }

    public class Capabilities
    {
        internal Capabilities(XElement root)
        {
            Version = (string)root.Attribute("version");
            XElement capability = Child(root, "Capability");
            XElement get = Child(Child(Child(Child(Child(Child(capability, "Request"), "GetMap"), "DCPType"), "HTTP"), "Get"), "OnlineResource");
            GetMapRequestUri = get == null ? null : (string)get.Attributes().FirstOrDefault(a => a.Name.LocalName == "href");
            Layers = Layer.Read(capability, null);
        }

        public string Version { get; private set; }
        public string GetMapRequestUri { get; private set; }
        public Layer[] Layers { get; private set; }

        internal static XElement Child(XElement element, string name)
        {
            return element == null ? null : element.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }
    }

    public class Layer
    {
        public string Name { get; private set; }
        public Layer[] Layers { get; private set; }
        /// <summary>The bounding box in degrees (1.1.1 LatLonBoundingBox, 1.3.0
        /// EX_GeographicBoundingBox), inherited from the parent layer where it has none.</summary>
        public BoundingBox LatLonBoundingBox { get; private set; }

        internal static Layer[] Read(XElement parent, BoundingBox inherited)
        {
            if (parent == null) return new Layer[0];
            return parent.Elements().Where(e => e.Name.LocalName == "Layer").Select(e =>
            {
                Layer layer = new Layer { Name = (string)Capabilities.Child(e, "Name") ?? "" };
                XElement bb111 = Capabilities.Child(e, "LatLonBoundingBox");
                XElement bb130 = Capabilities.Child(e, "EX_GeographicBoundingBox");
                if (bb111 != null)
                    layer.LatLonBoundingBox = new BoundingBox(Number(bb111.Attribute("minx")), Number(bb111.Attribute("miny")), Number(bb111.Attribute("maxx")), Number(bb111.Attribute("maxy")));
                else if (bb130 != null)
                    layer.LatLonBoundingBox = new BoundingBox(Number(Capabilities.Child(bb130, "westBoundLongitude")), Number(Capabilities.Child(bb130, "southBoundLatitude")), Number(Capabilities.Child(bb130, "eastBoundLongitude")), Number(Capabilities.Child(bb130, "northBoundLatitude")));
                else
                    layer.LatLonBoundingBox = inherited;
                layer.Layers = Read(e, layer.LatLonBoundingBox);
                return layer;
            }).ToArray();
        }

        private static double Number(XObject value)
        {
            string text = value is XAttribute ? ((XAttribute)value).Value : ((XElement)value).Value;
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public class BoundingBox
    {
        public BoundingBox(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        public double MinX { get; private set; }
        public double MinY { get; private set; }
        public double MaxX { get; private set; }
        public double MaxY { get; private set; }
    }
}
