// Stand-in for the print library's PrintCE class (PrintCENET). It prints to PDF only: the page
// drawn between StartDoc and EndDoc is written to PDFFile through PDFsharp. It uses the public
// types of 002_MFGeoViewer/src/PrintCENET/PrintCENET.cs and is compiled with them into the program.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PrintCENET
{
    public class PrintCE
    {
        private PdfDocument document;
        private XGraphics graphics;
        private double pageWidth = 595, pageHeight = 842;

        public MeasureUnit MeasureUnit { get; set; }
        public string PDFFile { get; set; }
        public bool SilentMode { get; set; }

        /// <summary>The page size in MeasureUnit: A4, or the paper size of the setup.</summary>
        public double PageWidth { get { return pageWidth / PointsPerUnit; } }
        public double PageHeight { get { return pageHeight / PointsPerUnit; } }

        private double PointsPerUnit
        {
            get
            {
                switch (MeasureUnit)
                {
                    case MeasureUnit.kInches: return 72;
                    case MeasureUnit.kMillimeters: return 72 / 25.4;
                    case MeasureUnit.kCentimeters: return 72 / 2.54;
                    case MeasureUnit.kPoints: return 1;
                    default: return 72.0 / 96;
                }
            }
        }

        public void Init(string licenseKey)
        {
        }

        public void UnInit()
        {
            graphics = null;
            document = null;
        }

        /// <summary>Takes the page of the setup without a dialog; there is nothing to set up
        /// without a PDF file.</summary>
        public bool SilentPrintSetup(IntPtr owner, PrintInfo info)
        {
            if (info.paper_width > 0 && info.paper_height > 0)
            {
                pageWidth = info.paper_width * PointsPerUnit;
                pageHeight = info.paper_height * PointsPerUnit;
            }
            if (info.portrait != pageHeight > pageWidth)
            {
                double width = pageWidth;
                pageWidth = pageHeight;
                pageHeight = width;
            }
            return !string.IsNullOrEmpty(PDFFile);
        }

        public void StartDoc()
        {
            document = new PdfDocument();
        }

        public void StartPage()
        {
            PdfPage page = document.AddPage();
            page.Width = XUnit.FromPoint(pageWidth);
            page.Height = XUnit.FromPoint(pageHeight);
            graphics = XGraphics.FromPdfPage(page);
        }

        /// <summary>Draws the bitmap into the rectangle: with keepAspect as large as fits into it
        /// without distorting it, else stretched to it.</summary>
        public void DrawBitmap(Bitmap bitmap, double x, double y, double width, double height, bool keepAspect)
        {
            double k = PointsPerUnit;
            x *= k; y *= k; width *= k; height *= k;
            if (keepAspect)
            {
                double scale = Math.Min(width / bitmap.Width, height / bitmap.Height);
                width = bitmap.Width * scale;
                height = bitmap.Height * scale;
            }
            MemoryStream png = new MemoryStream();
            bitmap.Save(png, ImageFormat.Png);
            png.Position = 0;
            graphics.DrawImage(XImage.FromStream(png), x, y, width, height);
        }

        public void EndDoc()
        {
            graphics.Dispose();
            document.Save(PDFFile);
        }
    }
}
