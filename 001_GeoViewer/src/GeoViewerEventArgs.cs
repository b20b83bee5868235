using System;

namespace GeoViewer
{
    /// <summary>
    /// What the control reports with its events: the element's ID and text, its WGS84 longitude
    /// (XKoord) and latitude (YKoord), the pixel position in the control (X, Y) and the scale.
    /// </summary>
    public class GeoViewerEventArgs : EventArgs
    {
        public GeoViewerEventArgs()
        {
        }

        public GeoViewerEventArgs(string ID, double XKoord, double YKoord, string text, int X, int Y, long scale)
        {
            this.ID = ID;
            this.XKoord = XKoord;
            this.YKoord = YKoord;
            this.Text = text;
            this.X = X;
            this.Y = Y;
            this.Scale = scale;
        }

        public string ID { get; set; }
        public double XKoord { get; set; }
        public double YKoord { get; set; }
        public string Text { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public long Scale { get; set; }
    }
}
