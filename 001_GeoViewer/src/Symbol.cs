using System;
using System.Drawing;

namespace GeoViewer
{
    /// <summary>
    /// How a marker is drawn. The control knows Bitmap, Dreieck (triangle), Quadrat (square) and
    /// draws anything else as a circle; Triangle and Rectangle are the same forms under the names
    /// the program uses, and SymbolOrFirstChar draws the marker's bitmap.
    /// </summary>
    public enum SymbolForm
    {
        Circle,
        Dreieck,
        Quadrat,
        Bitmap,
        Triangle = Dreieck,
        Rectangle = Quadrat,
        SymbolOrFirstChar = Bitmap
    }

    /// <summary>
    /// Colour, form and size in pixels of a marker; Bitmap is drawn for the form Bitmap. The
    /// control gives markers without a symbol a new Symbol, so the size starts at 10 pixels.
    /// </summary>
    public class Symbol
    {
        public Color Color { get; set; }
        public SymbolForm Form { get; set; }
        public int Size { get; set; } = 10;
        public Bitmap Bitmap { get; set; }
    }
}
