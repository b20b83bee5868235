using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace MFGeoViewer.Tests
{
    /// <summary>
    /// A web server of the test's own on 127.0.0.1, answering each query with Answer. It keeps the
    /// queries it was sent and the users of basic authentication. The challenge of basic
    /// authentication is sent here: Mono's HttpListener, when it sends it itself
    /// (AuthenticationSchemes.Basic), now and then leaves the request after it unanswered.
    /// </summary>
    public abstract class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// When true, requests without an Authorization header get a 401 challenge and are neither
        /// recorded nor answered.
        /// </summary>
        private readonly bool login;
        /// <summary>
        /// Each entry is the raw URL query with its leading '?'. The list is also the lock object
        /// guarding both lists, because the server thread appends while test code reads.
        /// </summary>
        public readonly List<string> Queries = new List<string>();
        public readonly List<string> Users = new List<string>();

        protected LocalServer(bool login)
        {
            // Random.Next(20000) yields 0 to 19999, so the port lies between 20000 and 39999.
            Port = 20000 + new Random().Next(20000);
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            this.login = login;
            // The listener is started before the thread, so IsListening is already true when Serve
            // first checks it.
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        protected abstract byte[] Answer(string query);

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose has closed the listener; returning here ends the
                // background thread.
                try { context = listener.GetContext(); } catch { return; }
                string authorization = context.Request.Headers["Authorization"];
                // A challenged request is not added to Queries, so in login mode every recorded
                // query has a matching entry in Users.
                if (login && authorization == null)
                {
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"wms\"");
                    // An explicit zero length lets Close finish the 401 with an empty body.
                    context.Response.ContentLength64 = 0;
                    context.Response.Close();
                    continue;
                }
                string query = context.Request.Url.Query;
                lock (Queries)
                {
                    Queries.Add(query);
                    // The header value after "Basic " is Base64 of "user:password" and is stored
                    // decoded, so a client logging in as waldi with password geheim adds
                    // "waldi:geheim".
                    if (authorization != null) Users.Add(Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring("Basic ".Length))));
                }
                // Answer runs outside the lock, so the slow image encoding does not block readers
                // of Queries.
                byte[] body = Answer(query);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Closing the listener makes the pending GetContext in Serve throw, which stops the
            // loop.
            listener.Close();
        }
    }

    /// <summary>
    /// A WMS server: one layer "Karte" in the bounding box given, capabilities of the version asked
    /// for, and GetMap answered with a teal image of the size asked for (or, when Broken, with an
    /// error text).
    /// </summary>
    public sealed class WmsServer : LocalServer
    {
        private readonly double minX, minY, maxX, maxY;
        /// <summary>
        /// Set between runs to make GetMap return an XML error text instead of an image, while
        /// capabilities are still served.
        /// </summary>
        public bool Broken;
        /// <summary>
        /// Only "1.3.0" selects the 1.3.0 document; any other value produces the 1.1.1 form.
        /// </summary>
        public string Version = "1.3.0";

        public WmsServer(double minX, double minY, double maxX, double maxY, bool login = false)
            : base(login)
        {
            this.minX = minX; this.minY = minY; this.maxX = maxX; this.maxY = maxY;
        }

        public string Url { get { return "http://127.0.0.1:" + Port + "/wms?map=karte.map"; } }

        /// <summary>
        /// The filtered list is copied inside the lock, so callers can enumerate it while the
        /// server keeps appending.
        /// </summary>
        public IEnumerable<string> GetMaps { get { lock (Queries) return Queries.Where(q => q.Contains("REQUEST=GetMap")).ToList(); } }

        protected override byte[] Answer(string query)
        {
            byte[] body;
            if (query.Contains("REQUEST=GetCapabilities"))
                body = Encoding.UTF8.GetBytes(Capabilities());
            else if (Broken)
                body = Encoding.UTF8.GetBytes("<ServiceExceptionReport>kaputt</ServiceExceptionReport>");
            else
            {
                // Splits "?WIDTH=256&HEIGHT=128&..." into name/value pairs with unescaped values.
                // The image size comes from these, so WIDTH=256 and HEIGHT=128 give a 256×128 teal
                // JPEG.
                var parameters = query.TrimStart('?').Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
                using (Bitmap image = new Bitmap(int.Parse(parameters["WIDTH"]), int.Parse(parameters["HEIGHT"])))
                using (MemoryStream jpeg = new MemoryStream())
                {
                    using (Graphics g = Graphics.FromImage(image)) g.Clear(Color.Teal);
                    image.Save(jpeg, ImageFormat.Jpeg);
                    body = jpeg.ToArray();
                }
            }
            return body;
        }

        private string Capabilities()
        {
            // Round-trip format with the invariant culture writes 8.16 as "8.16" whatever the
            // machine's culture.
            Func<double, string> n = v => v.ToString("R", CultureInfo.InvariantCulture);
            // The escaped "&amp;" makes the href read as the Url followed by '&', ready for
            // further parameters.
            string online = "<OnlineResource xmlns:xlink='http://www.w3.org/1999/xlink' xlink:href='" + Url + "&amp;'/>";
            // Version 1.3.0 gives the box as EX_GeographicBoundingBox elements; otherwise it is a
            // LatLonBoundingBox with attributes.
            string box = Version == "1.3.0"
                ? "<EX_GeographicBoundingBox><westBoundLongitude>" + n(minX) + "</westBoundLongitude><eastBoundLongitude>" + n(maxX) + "</eastBoundLongitude><southBoundLatitude>" + n(minY) + "</southBoundLatitude><northBoundLatitude>" + n(maxY) + "</northBoundLatitude></EX_GeographicBoundingBox>"
                : "<LatLonBoundingBox minx='" + n(minX) + "' miny='" + n(minY) + "' maxx='" + n(maxX) + "' maxy='" + n(maxY) + "'/>";
            // The root element and its namespace follow the version. Layer "Karte" is nested
            // inside a root layer named "wurzel".
            return (Version == "1.3.0" ? "<WMS_Capabilities version='1.3.0' xmlns='http://www.opengis.net/wms'>" : "<WMT_MS_Capabilities version='1.1.1'>")
                + "<Capability><Request><GetMap><DCPType><HTTP><Get>" + online + "</Get></HTTP></DCPType></GetMap></Request>"
                + "<Layer><Name>wurzel</Name><Layer><Name>Karte</Name>" + box + "</Layer></Layer></Capability>"
                + (Version == "1.3.0" ? "</WMS_Capabilities>" : "</WMT_MS_Capabilities>");
        }
    }

    /// <summary>
    /// A geocoding service: each address given answers with its places (formatted address,
    /// latitude, longitude); other addresses find nothing.
    /// </summary>
    public sealed class GeocodingServer : LocalServer
    {
        /// <summary>
        /// Maps an address to its places. Each place is { formatted address, latitude, longitude },
        /// inserted verbatim into the XML.
        /// </summary>
        public readonly Dictionary<string, string[][]> Places = new Dictionary<string, string[][]>();

        public GeocodingServer() : base(false) { }

        public string Url { get { return "http://127.0.0.1:" + Port + "/maps/api/geocode/xml"; } }

        protected override byte[] Answer(string query)
        {
            // Takes the first "address=" parameter; Substring(8) drops the prefix "address=". A
            // query without one makes First throw.
            string address = Uri.UnescapeDataString(query.TrimStart('?').Split('&').First(p => p.StartsWith("address=")).Substring(8));
            string[][] places;
            // When TryGetValue fails, places is null: the status is ZERO_RESULTS and the loop
            // below runs over an empty array.
            string xml = "<GeocodeResponse><status>" + (Places.TryGetValue(address, out places) ? "OK" : "ZERO_RESULTS") + "</status>";
            foreach (string[] place in places ?? new string[0][])
                xml += "<result><formatted_address>" + place[0] + "</formatted_address><geometry><location><lat>" + place[1] + "</lat><lng>" + place[2] + "</lng></location></geometry></result>";
            return Encoding.UTF8.GetBytes(xml + "</GeocodeResponse>");
        }
    }
}
