// Stand-in for DotSpatial.Positioning: positions in WGS84 degrees, their degree-minute-second
// parts and distances on the WGS84 ellipsoid.
using System;
using System.Globalization;

namespace DotSpatial.Positioning
{
    public enum ZoneLetter
    {
        N
    }

    /// <summary>An angle in decimal degrees, split into whole degrees (Hours, signed), whole
    /// minutes and seconds.</summary>
    public struct Latitude
    {
        public Latitude(double decimalDegrees)
            : this()
        {
            DecimalDegrees = decimalDegrees;
        }

        public double DecimalDegrees { get; private set; }
        public int Hours { get { return (int)DecimalDegrees; } }
        public int Minutes { get { return Angle.Minutes(DecimalDegrees); } }
        public double Seconds { get { return Angle.Seconds(DecimalDegrees); } }

        public static explicit operator Latitude(double decimalDegrees)
        {
            return new Latitude(decimalDegrees);
        }

        public static explicit operator double(Latitude latitude)
        {
            return latitude.DecimalDegrees;
        }
    }

    /// <summary>See Latitude.</summary>
    public struct Longitude
    {
        public Longitude(double decimalDegrees)
            : this()
        {
            DecimalDegrees = decimalDegrees;
        }

        public double DecimalDegrees { get; private set; }
        public int Hours { get { return (int)DecimalDegrees; } }
        public int Minutes { get { return Angle.Minutes(DecimalDegrees); } }
        public double Seconds { get { return Angle.Seconds(DecimalDegrees); } }

        public static explicit operator Longitude(double decimalDegrees)
        {
            return new Longitude(decimalDegrees);
        }

        public static explicit operator double(Longitude longitude)
        {
            return longitude.DecimalDegrees;
        }
    }

    internal static class Angle
    {
        public static int Minutes(double degrees)
        {
            return (int)((Math.Abs(degrees) - Math.Floor(Math.Abs(degrees))) * 60);
        }

        public static double Seconds(double degrees)
        {
            double minutes = (Math.Abs(degrees) - Math.Floor(Math.Abs(degrees))) * 60;
            return (minutes - Math.Floor(minutes)) * 60;
        }

        /// <summary>Reads decimal degrees ("7.5") or degrees, minutes and seconds ("07 30 00.00");
        /// anything else throws a FormatException.</summary>
        public static double Parse(string text, CultureInfo culture)
        {
            string[] parts = text.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 1 || parts.Length > 3)
                throw new FormatException("'" + text + "' ist keine Koordinate.");
            double value = 0, unit = 1;
            foreach (string part in parts)
            {
                value += Math.Abs(double.Parse(part, NumberStyles.Float, culture)) / unit;
                unit *= 60;
            }
            return parts[0].StartsWith("-") ? -value : value;
        }
    }

    public struct Distance
    {
        public Distance(double value)
            : this()
        {
            Value = value;
        }

        /// <summary>The distance in metres, or in centimetres after ToCentimeters.</summary>
        public double Value { get; private set; }

        /// <summary>
        /// This Distance keeps no unit, unlike DotSpatial's, which carries one. Value is in metres
        /// or centimetres only according to which call made it.
        /// </summary>
        public Distance ToCentimeters()
        {
            return new Distance(Value * 100);
        }
    }

    public struct Position
    {
        public Position(Latitude latitude, Longitude longitude)
            : this()
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public Position(Longitude longitude, Latitude latitude)
            : this(latitude, longitude)
        {
        }

        /// <summary>
        /// Only bare numbers are read here. Hemisphere letters or degree and minute signs throw a
        /// FormatException, while DotSpatial's parser accepts such text.
        /// </summary>
        public Position(string latitude, string longitude, CultureInfo culture)
            : this(new Latitude(Angle.Parse(latitude, culture)), new Longitude(Angle.Parse(longitude, culture)))
        {
        }

        public Latitude Latitude { get; private set; }
        public Longitude Longitude { get; private set; }

        /// <summary>The geodesic distance on the WGS84 ellipsoid (Vincenty's inverse formula).</summary>
        public Distance DistanceTo(Position destination)
        {
            const double a = 6378137.0, f = 1 / 298.257223563, b = a * (1 - f);
            double rad = Math.PI / 180;
            double L = (destination.Longitude.DecimalDegrees - Longitude.DecimalDegrees) * rad;
            double U1 = Math.Atan((1 - f) * Math.Tan(Latitude.DecimalDegrees * rad));
            double U2 = Math.Atan((1 - f) * Math.Tan(destination.Latitude.DecimalDegrees * rad));
            double sinU1 = Math.Sin(U1), cosU1 = Math.Cos(U1), sinU2 = Math.Sin(U2), cosU2 = Math.Cos(U2);
            double lambda = L, sigma = 0, sinSigma = 0, cosSigma = 1, cos2Alpha = 1, cos2SigmaM = 0;
            for (int i = 0; i < 200; i++)
            {
                double sinLambda = Math.Sin(lambda), cosLambda = Math.Cos(lambda);
                sinSigma = Math.Sqrt(Math.Pow(cosU2 * sinLambda, 2) + Math.Pow(cosU1 * sinU2 - sinU1 * cosU2 * cosLambda, 2));
                if (sinSigma == 0) return new Distance(0);
                cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
                sigma = Math.Atan2(sinSigma, cosSigma);
                double sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
                cos2Alpha = 1 - sinAlpha * sinAlpha;
                cos2SigmaM = cos2Alpha == 0 ? 0 : cosSigma - 2 * sinU1 * sinU2 / cos2Alpha;
                double C = f / 16 * cos2Alpha * (4 + f * (4 - 3 * cos2Alpha));
                double previous = lambda;
                lambda = L + (1 - C) * f * sinAlpha * (sigma + C * sinSigma * (cos2SigmaM + C * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
                if (Math.Abs(lambda - previous) < 1e-12) break;
            }
            double u2 = cos2Alpha * (a * a - b * b) / (b * b);
            double A = 1 + u2 / 16384 * (4096 + u2 * (-768 + u2 * (320 - 175 * u2)));
            double B = u2 / 1024 * (256 + u2 * (-128 + u2 * (74 - 47 * u2)));
            double deltaSigma = B * sinSigma * (cos2SigmaM + B / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM) - B / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) * (-3 + 4 * cos2SigmaM * cos2SigmaM)));
            return new Distance(b * A * (sigma - deltaSigma));
        }
    }
}
