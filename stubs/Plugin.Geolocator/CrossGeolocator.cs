// Stand-in for Plugin.Geolocator (CrossGeolocator.Current.IsGeolocationAvailable/IsGeolocationEnabled and
// the Position type), reading the phone's GPS.
using AndroidStub;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>A position; the product only holds one (AppContext.TelemetryPosition).</summary>
    public class Position
    {
    }
}

namespace Plugin.Geolocator
{
    public class GeolocatorImplementation
    {
        /// <summary>The phone has a location provider (GPS).</summary>
        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => Phone.GpsOn;
    }

    public static class CrossGeolocator
    {
        public static GeolocatorImplementation Current { get; } = new GeolocatorImplementation();
    }
}
