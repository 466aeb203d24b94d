// Stand-in for Android's Android.Locations (Mono.Android): a location fix, the distance between two points,
// and the location manager, whose providers are on while the phone's location switch is.
using System;
using Android.OS;
using AndroidStub;

namespace Android.Locations
{
    public class Location : Java.Lang.Object, IParcelable
    {
        private float _speed;

        internal Location(string provider)
        {
            Provider = provider;
        }

        internal string Provider { get; }

        public double Latitude { get; internal set; }

        public double Longitude { get; internal set; }

        /// <summary>Horizontal accuracy in metres.</summary>
        public float Accuracy { get; internal set; }

        /// <summary>Java time of the fix (milliseconds since 1970).</summary>
        public long Time { get; internal set; }

        public bool IsFromMockProvider { get; internal set; }

        public bool HasSpeed { get; private set; }

        /// <summary>Metres per second.</summary>
        public float Speed
        {
            get => _speed;
            internal set
            {
                _speed = value;
                HasSpeed = true;
            }
        }

        /// <summary>The great-circle distance in metres (on a sphere of the Earth's mean radius) in results[0].</summary>
        public static void DistanceBetween(double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
        {
            double rad(double degrees) => degrees * Math.PI / 180;
            var a = Math.Pow(Math.Sin(rad(endLatitude - startLatitude) / 2), 2)
                + Math.Cos(rad(startLatitude)) * Math.Cos(rad(endLatitude)) * Math.Pow(Math.Sin(rad(endLongitude - startLongitude) / 2), 2);
            results[0] = (float)(2 * 6371008.8 * Math.Asin(Math.Min(1, Math.Sqrt(a))));
        }

        public override string ToString() => FormattableString.Invariant(
            $"Location[{Provider} {Latitude:F6},{Longitude:F6} hAcc={Accuracy}{(HasSpeed ? $" vel={Speed}" : "")}{(IsFromMockProvider ? " mock" : "")}]");
    }

    public sealed class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        internal const string ProvidersChangedAction = "android.location.PROVIDERS_CHANGED";

        internal static readonly LocationManager Instance = new LocationManager();

        private LocationManager()
        {
        }

        public bool IsProviderEnabled(string provider) => Phone.GpsOn;
    }
}
