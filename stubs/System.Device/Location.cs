// Stand-in for System.Device.Location (a GPS device; Mono has no System.Device). The fix comes
// from the environment variable GEOVIEWER_GPS, "latitude,longitude" in invariant culture; without
// it the status is NoData and no position is raised.
using System;
using System.Globalization;

namespace System.Device.Location
{
    public enum GeoPositionStatus
    {
        Ready,
        Initializing,
        NoData,
        Disabled
    }

    public enum GeoPositionPermission
    {
        Unknown,
        Granted,
        Denied
    }

    public class GeoCoordinate
    {
        /// <summary>
        /// Any values are kept here; the framework's GeoCoordinate throws
        /// ArgumentOutOfRangeException for a latitude outside -90 to 90 or a longitude outside -180
        /// to 180.
        /// </summary>
        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(T location)
        {
            Location = location;
        }

        public T Location { get; private set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position)
        {
            Position = position;
        }

        public GeoPosition<T> Position { get; private set; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status)
        {
            Status = status;
        }

        public GeoPositionStatus Status { get; private set; }
    }

    public class GeoCoordinateWatcher
    {
        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public GeoCoordinateWatcher()
        {
            Status = GeoPositionStatus.Disabled;
            Permission = GeoPositionPermission.Granted;
        }

        public GeoPositionStatus Status { get; private set; }
        public GeoPositionPermission Permission { get; private set; }

        /// <summary>Reads the device's fix and reports the status, then the position if there is one.</summary>
        public void Start()
        {
            string[] fix = (Environment.GetEnvironmentVariable("GEOVIEWER_GPS") ?? "").Split(',');
            double latitude = 0, longitude = 0;
            bool ready = fix.Length == 2
                && double.TryParse(fix[0], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                && double.TryParse(fix[1], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude);
            Status = ready ? GeoPositionStatus.Ready : GeoPositionStatus.NoData;
            // Both events are raised here at once, inside Start and on the caller's thread; the
            // framework's watcher raises them later, as the device reports.
            if (StatusChanged != null) StatusChanged(this, new GeoPositionStatusChangedEventArgs(Status));
            if (ready && PositionChanged != null)
                PositionChanged(this, new GeoPositionChangedEventArgs<GeoCoordinate>(new GeoPosition<GeoCoordinate>(new GeoCoordinate(latitude, longitude))));
        }

        public void Stop()
        {
            Status = GeoPositionStatus.Disabled;
        }
    }
}
