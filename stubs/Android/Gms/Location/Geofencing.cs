// Stand-in for Google Play services' geofencing (Android.Gms.Location): fences, requests, the client and the
// event it sends. The client keeps the fences; on each fix (and when a fence is added, by its initial
// triggers) an enter or exit goes to the fence's PendingIntent, and a dwell once the device has stayed
// inside for the loitering delay (GeofencingEvent.FromIntent reads it).
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidStub;
using Task = Android.Gms.Tasks.Task;

namespace Android.Gms.Location
{
    public interface IGeofence
    {
        string RequestId { get; }
    }

    public static class Geofence
    {
        public const long NeverExpire = -1;
        public const int GeofenceTransitionEnter = 1;
        public const int GeofenceTransitionExit = 2;
        public const int GeofenceTransitionDwell = 4;
    }

    public sealed class GeofenceBuilder : Java.Lang.Object
    {
        private readonly Fence _fence = new Fence();

        public GeofenceBuilder SetRequestId(string requestId) => Set(() => _fence.RequestId = requestId);

        public GeofenceBuilder SetCircularRegion(double latitude, double longitude, float radius)
            => Set(() => (_fence.Latitude, _fence.Longitude, _fence.Radius) = (latitude, longitude, radius));

        /// <summary>Fences here never expire.</summary>
        public GeofenceBuilder SetExpirationDuration(long durationMillis) => this;

        public GeofenceBuilder SetTransitionTypes(int transitionTypes) => Set(() => _fence.TransitionTypes = transitionTypes);

        public GeofenceBuilder SetLoiteringDelay(int loiteringDelayMs) => Set(() => _fence.LoiteringDelay = loiteringDelayMs);

        /// <summary>
        /// Build checks nothing here, while Play services' Geofence.Builder.build throws
        /// IllegalArgumentException when the request id, circular region or transition types are
        /// unset.
        /// </summary>
        public IGeofence Build() => _fence.Copy();

        private GeofenceBuilder Set(System.Action set)
        {
            set();
            return this;
        }
    }

    public sealed class GeofencingRequest : Java.Lang.Object
    {
        public const int InitialTriggerEnter = 1;
        public const int InitialTriggerExit = 2;
        public const int InitialTriggerDwell = 4;

        private GeofencingRequest()
        {
        }

        /// <summary>
        /// When SetInitialTrigger is never called, this stays 0, so an added fence sends no initial
        /// enter or exit. Play services defaults to enter plus dwell.
        /// </summary>
        internal int InitialTrigger { get; private set; }

        internal List<IGeofence> Geofences { get; } = new List<IGeofence>();

        public sealed class Builder : Java.Lang.Object
        {
            private readonly GeofencingRequest _request = new GeofencingRequest();

            public Builder SetInitialTrigger(int initialTrigger)
            {
                _request.InitialTrigger = initialTrigger;
                return this;
            }

            public Builder AddGeofences(IList<IGeofence> geofences)
            {
                _request.Geofences.AddRange(geofences);
                return this;
            }

            public Builder AddGeofence(IGeofence geofence)
            {
                _request.Geofences.Add(geofence);
                return this;
            }

            /// <summary>
            /// Builds even with no fences, and returns the same request each time, so later adds
            /// also change requests already built. Play services throws IllegalArgumentException
            /// for an empty request.
            /// </summary>
            public GeofencingRequest Build() => _request;
        }
    }

    public sealed class GeofencingEvent : Java.Lang.Object, IParcelable
    {
        internal const string Extra = "com.google.android.location.intent.extra.geofencing_event";

        internal GeofencingEvent(int transition, IList<IGeofence> fences, Locations.Location location)
        {
            GeofenceTransition = transition;
            TriggeringGeofences = fences;
            TriggeringLocation = location;
        }

        /// <summary>
        /// Always false here; in Play services it is true when the event carries an error code.
        /// </summary>
        public bool HasError => false;

        public int GeofenceTransition { get; }

        public IList<IGeofence> TriggeringGeofences { get; }

        public Locations.Location TriggeringLocation { get; }

        /// <summary>Null when the intent holds no geofencing event.</summary>
        public static GeofencingEvent FromIntent(Intent intent) => intent.GetParcelableExtra(Extra) as GeofencingEvent;
    }

    public sealed class GeofencingClient : Java.Lang.Object
    {
        internal static readonly GeofencingClient Instance = new GeofencingClient();

        private readonly Dictionary<string, (Fence Fence, PendingIntent Intent)> _fences = new Dictionary<string, (Fence, PendingIntent)>();

        private GeofencingClient()
        {
        }

        /// <summary>Adds (or replaces, by request id) the fences; with a last fix, the initial triggers fire.</summary>
        public System.Threading.Tasks.Task AddGeofencesAsync(GeofencingRequest geofencingRequest, PendingIntent pendingIntent)
        {
            var fix = FusedLocationProviderClient.Instance.LastLocation;
            var added = geofencingRequest.Geofences.Cast<Fence>().Select(f => f.Copy()).ToList();
            lock (_fences)
            {
                foreach (var fence in added)
                {
                    _fences[fence.RequestId] = (fence, pendingIntent);
                }
            }
            if (fix != null) Track(added.Select(f => (f, pendingIntent)), fix, geofencingRequest.InitialTrigger);
            // Completes successfully without checking any permission, whereas Play services
            // requires ACCESS_FINE_LOCATION for this call.
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public System.Threading.Tasks.Task RemoveGeofencesAsync(IList<string> geofenceRequestIds)
        {
            Remove(geofenceRequestIds);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public Task RemoveGeofences(IList<string> geofenceRequestIds)
        {
            Remove(geofenceRequestIds);
            return new Task();
        }

        internal void Deliver(Locations.Location fix)
        {
            List<(Fence, PendingIntent)> fences;
            lock (_fences) fences = _fences.Values.ToList();
            Track(fences, fix, null);
        }

        private void Remove(IList<string> ids)
        {
            lock (_fences)
            {
                foreach (var id in ids) _fences.Remove(id);
            }
        }

        /// <summary>
        /// Enters and exits, one event per PendingIntent and transition; a fence of unknown state (just added)
        /// reports only what the initial trigger asks for. A fence entered with a dwell type waits out its
        /// loitering delay on the phone's clock.
        /// </summary>
        private void Track(IEnumerable<(Fence Fence, PendingIntent Intent)> fences, Locations.Location fix, int? initialTrigger)
        {
            var events = new List<(PendingIntent Intent, int Transition, Fence Fence)>();
            foreach (var (fence, intent) in fences)
            {
                var results = new float[1];
                Locations.Location.DistanceBetween(fence.Latitude, fence.Longitude, fix.Latitude, fix.Longitude, results);
                bool inside = results[0] <= fence.Radius;
                if (inside == fence.Inside) continue;
                fence.Inside = inside;
                int transition = inside ? Geofence.GeofenceTransitionEnter : Geofence.GeofenceTransitionExit;
                if ((transition & (initialTrigger ?? fence.TransitionTypes)) != 0) events.Add((intent, transition, fence));
                if (inside && (fence.TransitionTypes & Geofence.GeofenceTransitionDwell) != 0)
                {
                    Phone.At(Phone.Now.AddMilliseconds(fence.LoiteringDelay), fence, () =>
                    {
                        if (fence.Inside == true && Kept(fence)) Send(intent, Geofence.GeofenceTransitionDwell, new[] { fence }, fix);
                    });
                }
                else if (!inside)
                {
                    Phone.CancelTimer(fence);
                }
            }
            foreach (var group in events.GroupBy(e => (e.Intent, e.Transition)))
            {
                Send(group.Key.Intent, group.Key.Transition, group.Select(e => e.Fence).ToArray(), fix);
            }
        }

        private bool Kept(Fence fence)
        {
            lock (_fences) return _fences.TryGetValue(fence.RequestId, out var kept) && kept.Fence == fence;
        }

        private static void Send(PendingIntent intent, int transition, IList<IGeofence> fences, Locations.Location fix)
            => intent.Send(new Intent().Put(GeofencingEvent.Extra, new GeofencingEvent(transition, fences, fix)));
    }

    /// <summary>A circular fence, and whether the device is inside it (null until known).</summary>
    internal sealed class Fence : IGeofence
    {
        public string RequestId { get; set; }

        internal double Latitude { get; set; }

        internal double Longitude { get; set; }

        internal float Radius { get; set; }

        internal int TransitionTypes { get; set; }

        internal int LoiteringDelay { get; set; }

        internal bool? Inside { get; set; }

        internal Fence Copy() => (Fence)MemberwiseClone();
    }
}
