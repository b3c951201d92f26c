// Stand-in for Windows' location service (System.Device.Location), which Mono lacks.
// The position is GEO_LOCATION, "latitude,longitude"; unset, location access is denied.
using System.Globalization;
using System.Threading.Tasks;

namespace System.Device.Location
{
    public enum GeoPositionAccuracy
    {
        Default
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
        /// Unlike the library, there is no range check here, so an out-of-range latitude does not
        /// throw.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool IsUnknown => double.IsNaN(Latitude) || double.IsNaN(Longitude);
    }

    public class GeoPosition<T>
    {
        public T Location { get; set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPosition<T> Position { get; set; }
    }

    public class GeoCoordinateWatcher
    {
        string location = Environment.GetEnvironmentVariable("GEO_LOCATION");

        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy)
        {
        }

        public double MovementThreshold { get; set; }

        public GeoPositionPermission Permission => location == null ? GeoPositionPermission.Denied : GeoPositionPermission.Granted;

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        /// <summary>
        /// Both arguments are ignored and only one PositionChanged is raised, whereas the library
        /// watcher keeps reporting until stopped.
        /// </summary>
        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            if (location == null)
                return false;
            double[] value = Array.ConvertAll(location.Split(','), s => double.Parse(s, CultureInfo.InvariantCulture));
            var coord = new GeoCoordinate { Latitude = value[0], Longitude = value[1] };
            var e = new GeoPositionChangedEventArgs<GeoCoordinate> { Position = new GeoPosition<GeoCoordinate> { Location = coord } };
            Task.Run(() => PositionChanged?.Invoke(this, e));
            return true;
        }
    }
}
