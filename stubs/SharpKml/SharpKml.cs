// Stand-in for the SharpKml library (SharpKml.Base, SharpKml.Dom, SharpKml.Engine): reads and writes
// KML 2.2. Each DOM object is a view on its XML element, so what it does not know (descriptions,
// extended data, other styles) stays in the file when it is saved again.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SharpKml.Dom;

namespace SharpKml.Base
{
    /// <summary>
    /// A struct here, so a Vector is copied on assignment and is never null; SharpKml's Vector is a
    /// class, and it also has an optional Altitude that this one lacks.
    /// </summary>
    public struct Vector
    {
        public Vector(double latitude, double longitude)
            : this()
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
    }

    /// <summary>A KML colour, written aabbggrr in hex.</summary>
    public struct Color32
    {
        public Color32(byte alpha, byte blue, byte green, byte red)
            : this()
        {
            Alpha = alpha;
            Blue = blue;
            Green = green;
            Red = red;
        }

        public byte Alpha { get; private set; }
        public byte Blue { get; private set; }
        public byte Green { get; private set; }
        public byte Red { get; private set; }

        internal static Color32 Parse(string text)
        {
            uint value = uint.Parse(text.Trim().TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }
    }

    public class Parser
    {
        public Element Root { get; private set; }

        /// <summary>Reads KML text; with namespaces the root must be in the KML 2.2 namespace,
        /// without them element names alone count.</summary>
        public void ParseString(string xml, bool namespaces)
        {
            Root = Parse(XDocument.Parse(xml), namespaces);
        }

        internal static Element Parse(XDocument document, bool namespaces)
        {
            if (namespaces && document.Root.Name.Namespace != Element.Kml22) return null;
            return Element.Wrap(document.Root);
        }
    }

    public class Serializer
    {
        public string Xml { get; private set; }

        public void Serialize(Element root)
        {
            Xml = root.Xml.ToString();
        }
    }
}

namespace SharpKml.Dom
{
    using SharpKml.Base;

    public abstract class Element
    {
        internal static readonly XNamespace Kml22 = "http://www.opengis.net/kml/2.2";
        private static readonly string[] geometries = { "Point", "LineString", "LinearRing", "Polygon" };

        protected Element(string name)
        {
            Xml = new XElement(Kml22 + name);
        }

        internal XElement Xml { get; set; }

        internal static Element Wrap(XElement xml)
        {
            Element element;
            switch (xml == null ? "" : xml.Name.LocalName)
            {
                case "kml": element = new Kml(); break;
                case "Document": element = new Document(); break;
                case "Folder": element = new Folder(); break;
                case "Placemark": element = new Placemark(); break;
                case "Point": element = new Point(); break;
                case "LineString": element = new LineString(); break;
                case "LinearRing": element = new LinearRing(); break;
                case "Polygon": element = new Polygon(); break;
                case "Style": element = new Style(); break;
                case "StyleMap": element = new StyleMap(); break;
                default: return null;
            }
            element.Xml = xml;
            return element;
        }

        internal static bool IsFeature(XElement xml)
        {
            return Wrap(xml) is Feature;
        }

        internal static bool IsGeometry(XElement xml)
        {
            return geometries.Contains(xml.Name.LocalName);
        }

        internal XElement Child(string name)
        {
            return Xml.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }

        internal string ChildValue(string name)
        {
            XElement child = Child(name);
            return child == null ? null : child.Value.Trim();
        }

        /// <summary>Puts the child element in place of any of the same name.</summary>
        internal void SetChild(string name, XElement value)
        {
            XElement old = Child(name);
            if (old != null) old.Remove();
            if (value != null) Xml.Add(value);
        }

        internal void SetChildValue(string name, string value)
        {
            SetChild(name, value == null ? null : new XElement(Kml22 + name, value));
        }
    }

    public class Kml : Element
    {
        public Kml() : base("kml") { }

        public Feature Feature
        {
            get { return (Feature)Wrap(Xml.Elements().FirstOrDefault(IsFeature)); }
            set
            {
                Xml.Elements().Where(IsFeature).Remove();
                Xml.Add(value.Xml);
            }
        }
    }

    public abstract class Feature : Element
    {
        protected Feature(string name) : base(name) { }

        /// <summary>The name, the feature's first child.</summary>
        public string Name
        {
            get { return ChildValue("name"); }
            set
            {
                SetChildValue("name", value);
                XElement name = Child("name");
                if (name != null && name != Xml.Elements().First()) { name.Remove(); Xml.AddFirst(name); }
            }
        }

        public Uri StyleUrl
        {
            get { string url = ChildValue("styleUrl"); return url == null ? null : new Uri(url, UriKind.RelativeOrAbsolute); }
            set { SetChildValue("styleUrl", value == null ? null : value.OriginalString); }
        }

        public IEnumerable<StyleSelector> Styles
        {
            get { return Xml.Elements().Select(Wrap).OfType<StyleSelector>().ToList(); }
        }

        /// <summary>Adds the style before the feature's geometry or children.</summary>
        public void AddStyle(StyleSelector style)
        {
            XElement after = Xml.Elements().FirstOrDefault(e => IsGeometry(e) || IsFeature(e));
            if (after != null) after.AddBeforeSelf(style.Xml);
            else Xml.Add(style.Xml);
        }
    }

    public abstract class Container : Feature
    {
        protected Container(string name) : base(name) { }

        public IEnumerable<Feature> Features
        {
            get { return Xml.Elements().Where(IsFeature).Select(e => (Feature)Wrap(e)).ToList(); }
        }

        public void AddFeature(Feature feature)
        {
            Xml.Add(feature.Xml);
        }
    }

    public class Document : Container
    {
        public Document() : base("Document") { }
    }

    public class Folder : Container
    {
        public Folder() : base("Folder") { }
    }

    public class Placemark : Feature
    {
        public Placemark() : base("Placemark") { }

        public Geometry Geometry
        {
            get { return (Geometry)Wrap(Xml.Elements().FirstOrDefault(IsGeometry)); }
            set
            {
                Xml.Elements().Where(IsGeometry).Remove();
                if (value != null) Xml.Add(value.Xml);
            }
        }

        public Placemark Clone()
        {
            return (Placemark)Wrap(new XElement(Xml));
        }
    }

    public abstract class Geometry : Element
    {
        protected Geometry(string name) : base(name) { }

        public CoordinateCollection Coordinates
        {
            get { XElement xml = Child("coordinates"); return xml == null ? null : new CoordinateCollection(xml); }
            set { SetChild("coordinates", value == null ? null : value.Xml); }
        }
    }

    public class Point : Geometry
    {
        public Point() : base("Point") { }

        public Vector Coordinate
        {
            get { return Coordinates.First(); }
            set { Coordinates = new CoordinateCollection(); Coordinates.Add(value); }
        }
    }

    public class LineString : Geometry
    {
        public LineString() : base("LineString") { }
    }

    public class LinearRing : Geometry
    {
        public LinearRing() : base("LinearRing") { }
    }

    public class Polygon : Geometry
    {
        public Polygon() : base("Polygon") { }

        public OuterBoundary OuterBoundary
        {
            get { XElement xml = Child("outerBoundaryIs"); return xml == null ? null : new OuterBoundary { Xml = xml }; }
            set { SetChild("outerBoundaryIs", value == null ? null : value.Xml); }
        }
    }

    public class OuterBoundary : Element
    {
        public OuterBoundary() : base("outerBoundaryIs") { }

        public LinearRing LinearRing
        {
            get { return (LinearRing)Wrap(Child("LinearRing")); }
            set { SetChild("LinearRing", value == null ? null : value.Xml); }
        }
    }

    /// <summary>The tuples "longitude,latitude[,altitude]" of a coordinates element.</summary>
    public class CoordinateCollection : IEnumerable<Vector>
    {
        public CoordinateCollection()
        {
            Xml = new XElement(Element.Kml22 + "coordinates", "");
        }

        internal CoordinateCollection(XElement xml)
        {
            Xml = xml;
        }

        internal XElement Xml { get; private set; }

        public void Add(Vector vector)
        {
            string tuple = vector.Longitude.ToString("R", CultureInfo.InvariantCulture) + "," + vector.Latitude.ToString("R", CultureInfo.InvariantCulture);
            Xml.Value = (Xml.Value.Trim() + " " + tuple).Trim();
        }

        public IEnumerator<Vector> GetEnumerator()
        {
            foreach (string tuple in Xml.Value.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] values = tuple.Split(',');
                // Only the first two values of a tuple are read, so a third value, the altitude,
                // is dropped; SharpKml keeps it in the Vector's Altitude.
                yield return new Vector(double.Parse(values[1], CultureInfo.InvariantCulture), double.Parse(values[0], CultureInfo.InvariantCulture));
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class StyleSelector : Element
    {
        protected StyleSelector(string name) : base(name) { }

        public string Id
        {
            get { return (string)Xml.Attribute("id"); }
            set { Xml.SetAttributeValue("id", value); }
        }
    }

    public class StyleMap : StyleSelector
    {
        public StyleMap() : base("StyleMap") { }
    }

    public class Style : StyleSelector
    {
        public Style() : base("Style") { }

        public IconStyle Icon
        {
            get { XElement xml = Child("IconStyle"); return xml == null ? null : new IconStyle { Xml = xml }; }
            set { SetChild("IconStyle", value == null ? null : value.Xml); }
        }

        public LineStyle Line
        {
            get { XElement xml = Child("LineStyle"); return xml == null ? null : new LineStyle { Xml = xml }; }
            set { SetChild("LineStyle", value == null ? null : value.Xml); }
        }
    }

    public class IconStyle : Element
    {
        public IconStyle() : base("IconStyle") { }

        public IconLink Icon
        {
            get { XElement xml = Child("Icon"); return xml == null ? null : new IconLink { Xml = xml }; }
            set { SetChild("Icon", value == null ? null : value.Xml); }
        }

        public class IconLink : Element
        {
            internal IconLink() : base("Icon") { }

            public IconLink(Uri href) : base("Icon")
            {
                SetChildValue("href", href.OriginalString);
            }

            public Uri Href
            {
                get { string href = ChildValue("href"); return href == null ? null : new Uri(href, UriKind.RelativeOrAbsolute); }
            }
        }
    }

    public class LineStyle : Element
    {
        public LineStyle() : base("LineStyle") { }

        /// <summary>
        /// Color and Width can only be read in this stub; SharpKml's LineStyle can also set them.
        /// </summary>
        public Color32? Color
        {
            get { string color = ChildValue("color"); return color == null ? (Color32?)null : Color32.Parse(color); }
        }

        public double? Width
        {
            get { string width = ChildValue("width"); return width == null ? (double?)null : double.Parse(width, CultureInfo.InvariantCulture); }
        }
    }
}

namespace SharpKml.Engine
{
    using SharpKml.Base;

    public class KmlFile
    {
        private KmlFile(Element root)
        {
            Root = root;
        }

        public Element Root { get; private set; }

        /// <summary>Every style in the file that has an id.</summary>
        public IEnumerable<StyleSelector> Styles
        {
            get { return Root == null ? new List<StyleSelector>() : Root.Xml.Descendants().Select(Element.Wrap).OfType<StyleSelector>().Where(s => s.Id != null).ToList(); }
        }

        /// <summary>
        /// The duplicates argument is ignored here, and repeated ids are not checked; SharpKml,
        /// given false, throws when ids repeat.
        /// </summary>
        public static KmlFile Create(Element root, bool duplicates)
        {
            return new KmlFile(root);
        }

        public static KmlFile Load(Stream input)
        {
            return new KmlFile(Parser.Parse(XDocument.Load(input), true));
        }

        public static KmlFile Load(TextReader input)
        {
            return new KmlFile(Parser.Parse(XDocument.Load(input), true));
        }

        public void Save(Stream output)
        {
            using (XmlWriter writer = XmlWriter.Create(output, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                new XDocument(Root.Xml).Save(writer);
        }
    }
}
