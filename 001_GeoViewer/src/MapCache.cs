/*
 * Holds map cache settings as independent read/write properties with fixed defaults; no member
 * reads another, so callers may set them in any order.
 */
using System;
using System.IO;

namespace GeoViewer
{
    public class MapCache
    {
        /// <summary>
        /// Default folder name; the setter stores any value, null or empty included.
        /// </summary>
        private String directory = "MapCache";
        /// <summary>
        /// Int64, so values past Int32.MaxValue fit; zero or negative values are stored as given.
        /// </summary>
        private Int64 mapcachesplit = 10000;
        /// <summary>
        /// The four matrix values start at 0; nothing here keeps them positive or ties the pixel
        /// values to the others.
        /// </summary>
        private int matrixx = 0;
        private int matrixy = 0;
        private int matrixpixelx = 0;
        private int matrixpixely = 0;
        /// <summary>
        /// Like every setter here, this one takes any int without a range check.
        /// </summary>
        private int touch = 5;
        private int erstinitialisierung = 0;
     
        /// <summary>
        /// Does nothing itself; all defaults come from the field initializers.
        /// </summary>
        public MapCache()
        {
        }
     
        public String Directory
        {
            get
            {
                return directory;
            }
            set
            {
                directory = value;
            }
        }
        public Int64 MapCacheSplit
        {
            get
            {
                return mapcachesplit;
            }
            set
            {
                mapcachesplit = value;
            }
        }
        public int MatrixX
        {
            get
            {
                return matrixx;
            }
            set
            {
                matrixx = value;
            }
        }
        public int MatrixY
        {
            get
            {
                return matrixy;
            }
            set
            {
                matrixy = value;
            }
        }
        public int MatrixPixelX
        {
            get
            {
                return matrixpixelx;
            }
            set
            {
                matrixpixelx = value;
            }
        }
        public int MatrixPixelY
        {
            get
            {
                return matrixpixely;
            }
            set
            {
                matrixpixely = value;
            }
        }
        public int Touch
        {
            get
            {
                return touch;
            }
            set
            {
                touch = value;
            }
        }
        public int Erstinitialisierung
        {
            get
            {
                return erstinitialisierung;
            }
            set
            {
                erstinitialisierung = value;
            }
        }
    }
}
