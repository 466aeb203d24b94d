// Part of the phone stand-in (no Android API): the location switch, the fixes the phone gets and the motion
// activity recognition detects. While location is on, a fix goes to the fused-location requests and the
// geofences.
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Locations;

namespace AndroidStub
{
    public static partial class Phone
    {
        /// <summary>Turns location (GPS) on or off; apps get android.location.PROVIDERS_CHANGED.</summary>
        public static void SetGps(bool on)
        {
            if (GpsOn == on) return;
            GpsOn = on;
            SystemSettings["location_mode"] = on ? "3" : "0";
            Application.Context.SendBroadcast(new Intent(LocationManager.ProvidersChangedAction));
        }

        /// <summary>The phone gets a fix (accuracy in metres, speed in m/s; mock: from a mock location app).</summary>
        public static void SetLocation(double latitude, double longitude, float accuracy = 10, float? speed = null, bool mock = false)
        {
            if (!GpsOn) return;
            var fix = new Location("fused")
            {
                Latitude = latitude,
                Longitude = longitude,
                Accuracy = accuracy,
                Time = Java.Lang.JavaSystem.CurrentTimeMillis(),
                IsFromMockProvider = mock
            };
            if (speed is float s) fix.Speed = s;
            FusedLocationProviderClient.Instance.Deliver(fix);
            GeofencingClient.Instance.Deliver(fix);
        }

        /// <summary>Activity recognition detects what the user does (a DetectedActivity type, e.g. 7 walking).</summary>
        public static void SetMotion(int detectedActivityType) => ActivityRecognitionClient.Deliver(detectedActivityType);
    }
}
