using System;

namespace GeoViewer
{
    /// <summary>
    /// A map scale by its denominator: M10K is 1:10000, M100K is 1:100000. It converts to the
    /// denominator wherever a scale number is expected.
    /// </summary>
    public struct Zoom
    {
        public static readonly Zoom M10K = new Zoom(10000);
        public static readonly Zoom M100K = new Zoom(100000);

        private readonly double scale;

        private Zoom(double scale)
        {
            this.scale = scale;
        }

        public static implicit operator double(Zoom zoom)
        {
            return zoom.scale;
        }
    }
}
