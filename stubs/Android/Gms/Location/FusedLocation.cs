// Stand-in for Google Play services' fused location (Android.Gms.Location): the client, its requests and
// results. Each fix the phone gets goes to every PendingIntent registered (as a LocationResult extra,
// readable with LocationResult.ExtractResult) and becomes the last location.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Task = Android.Gms.Tasks.Task;

namespace Android.Gms.Location
{
    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => FusedLocationProviderClient.Instance;

        public static GeofencingClient GetGeofencingClient(Context context) => GeofencingClient.Instance;
    }

    public sealed class FusedLocationProviderClient : Java.Lang.Object
    {
        internal static readonly FusedLocationProviderClient Instance = new FusedLocationProviderClient();

        private readonly List<PendingIntent> _requests = new List<PendingIntent>();

        private FusedLocationProviderClient()
        {
        }

        internal Locations.Location LastLocation { get; private set; }

        /// <summary>The request's priority and intervals aside, each fix the phone gets is delivered.</summary>
        public Task RequestLocationUpdates(LocationRequest request, PendingIntent callbackIntent)
        {
            lock (_requests)
            {
                if (!_requests.Contains(callbackIntent)) _requests.Add(callbackIntent);
            }
            return new Task();
        }

        public Task RemoveLocationUpdates(PendingIntent callbackIntent)
        {
            lock (_requests) _requests.Remove(callbackIntent);
            return new Task();
        }

        public System.Threading.Tasks.Task<Locations.Location> GetLastLocationAsync() => System.Threading.Tasks.Task.FromResult(LastLocation);

        /// <summary>A canceled PendingIntent loses its request.</summary>
        internal void Deliver(Locations.Location fix)
        {
            LastLocation = fix;
            List<PendingIntent> requests;
            lock (_requests) requests = new List<PendingIntent>(_requests);
            foreach (var request in requests)
            {
                if (!request.Send(new Intent().Put(LocationResult.Extra, new LocationResult(fix))))
                    RemoveLocationUpdates(request);
            }
        }
    }

    public sealed class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        public const int PriorityBalancedPowerAccuracy = 102;

        private LocationRequest()
        {
        }

        public static LocationRequest Create() => new LocationRequest();

        /// <summary>
        /// The priority and intervals are not stored here, unlike Play services, whose
        /// LocationRequest keeps them.
        /// </summary>
        public LocationRequest SetPriority(int priority) => this;

        public LocationRequest SetInterval(long millis) => this;

        public LocationRequest SetFastestInterval(long millis) => this;
    }

    public sealed class LocationResult : Java.Lang.Object, IParcelable
    {
        internal const string Extra = "com.google.android.gms.location.EXTRA_LOCATION_RESULT";

        internal LocationResult(Locations.Location fix)
        {
            // Each result here holds the one fix, while Play services may batch several locations
            // into one result.
            Locations = new List<Locations.Location> { fix };
        }

        public IList<Locations.Location> Locations { get; }

        public Locations.Location LastLocation => Locations.Count == 0 ? null : Locations[Locations.Count - 1];

        public static bool HasResult(Intent intent) => intent?.GetParcelableExtra(Extra) is LocationResult;

        public static LocationResult ExtractResult(Intent intent) => intent?.GetParcelableExtra(Extra) as LocationResult;
    }
}
