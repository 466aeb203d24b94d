/*
 * Registers and removes circular geofences with the Google Play services geofencing client, all
 * reporting to one shared broadcast PendingIntent aimed at GeofenceBroadcastReceiver. Zone
 * geofences come from callers or, on restore, from the database. A single moving "dynamic"
 * geofence with the fixed request ID TnMCurrentDynamicGeoFenceID is re-centred whenever the
 * location moves far enough. Its radius is chosen from speed. The lastDynamicLat/lastDynamicLong
 * fields remember the last centre so that small moves are ignored. Every public operation first
 * checks location permission and sends any exception to Track instead of throwing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Location;
using Android.Util;
using Log = Android.Util.Log;
using AndroidX.Core.Content;
using TrackAndMonitor.Droid.Helpers;
using TrackAndMonitor.Droid.Receiver;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Interfaces;
using TrackAndMonitor.Models;
using Xamarin.Essentials;
using static Android.Gms.Location.GeofencingRequest;

namespace TrackAndMonitor.Droid.Services
{
    public class GeofenceServiceManager : IZoneGeofenceService
    {

        static GeofenceServiceManager _instance;
        /// <summary>
        /// Created on first access and then reused, so the cached PendingIntent and the last
        /// dynamic centre are kept between calls that go through Instance.
        /// </summary>
        public static GeofenceServiceManager Instance => _instance ?? (_instance = new GeofenceServiceManager());

        /// <summary>
        /// Fetched once in the constructor from the application context and used for every add and
        /// remove.
        /// </summary>
        GeofencingClient mGeofencingClient;

        PendingIntent mGeofencePendingIntent;

        public GeofenceServiceManager()
        {
            mGeofencingClient = LocationServices.GetGeofencingClient(Application.Context);
        }

        /// <summary>
        /// Used for batches of zone geofences; it asks for enter and exit alerts at registration
        /// time as well as on later crossings.
        /// </summary>
        GeofencingRequest GetGeofencingRequest(IList<IGeofence> mGeofenceList)
        {
            Builder builder = new Builder();

            builder.SetInitialTrigger(GeofencingRequest.InitialTriggerEnter | GeofencingRequest.InitialTriggerExit);

            builder.AddGeofences(mGeofenceList);

            return builder.Build();
        }

        /// <summary>
        /// Used only for the dynamic geofence; it adds the dwell initial trigger to match that
        /// geofence's dwell transition type.
        /// </summary>
        GeofencingRequest GetGeofencingRequest(IGeofence mGeofence)
        {
            Builder builder = new Builder();

            builder.SetInitialTrigger(GeofencingRequest.InitialTriggerEnter | GeofencingRequest.InitialTriggerExit | GeofencingRequest.InitialTriggerDwell);

            builder.AddGeofence(mGeofence);

            return builder.Build();
        }

        /// <summary>
        /// Every add passes this same intent, so all geofence events reach
        /// GeofenceBroadcastReceiver through one broadcast with request code 0.
        /// </summary>
        PendingIntent GetGeofencePendingIntent()
        {
            // Reuse the PendingIntent if we already have it.
            if (mGeofencePendingIntent != null)
                return mGeofencePendingIntent;
            Intent intent = new Intent(Application.Context, typeof(GeofenceBroadcastReceiver));
            // We use FLAG_UPDATE_CURRENT so that we get the same pending intent back when calling
            // addGeofences() and removeGeofences().
            mGeofencePendingIntent = PendingIntent.GetBroadcast(Application.Context, 0, intent, PendingIntentFlags.UpdateCurrent);
            return mGeofencePendingIntent;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or see failures. Without fine location
        /// permission it does nothing at all.
        /// </summary>
        public async void UpdateZoneGeofences(IEnumerable<Zone> zones)
        {
            try
            {
                if (ContextCompat.CheckSelfPermission(Application.Context, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted)
                {
                    List<IGeofence> mGeofenceList = new List<IGeofence>();
                    foreach (var zone in zones)
                    {
                        // The zone ID becomes the request ID, which lets RemoveZoneGeofences
                        // remove the zone using the same strings. The radius is floored at 100, so
                        // 40 becomes 100 and 250 stays 250.
                        mGeofenceList.Add(new GeofenceBuilder()
                        .SetRequestId(zone.ZoneId)
                        .SetCircularRegion(zone.Latitude, zone.Longitude, zone.Radius < 100 ? 100 : (float)zone.Radius)
                        .SetExpirationDuration(Geofence.NeverExpire)
                        .SetTransitionTypes(Geofence.GeofenceTransitionEnter | Geofence.GeofenceTransitionExit)
                        .Build());
                        Log.Debug(AndroidConstants.AndroidLogTag,
                            $"Add GF request: Id:{zone.ZoneId}, Name:{zone.FriendlyName}, Lat:{zone.Latitude}, Lng:{zone.Longitude}, Radius:{zone.Radius}");
                    }
                    // All zones are registered in one call; re-adding an existing request ID
                    // replaces that geofence.
                    await mGeofencingClient.AddGeofencesAsync(GetGeofencingRequest(mGeofenceList), GetGeofencePendingIntent());
                }
            }
            catch (Exception e)
            {
                e.Track("GeofenceServiceManager UpdateZoneGeofences Exception");
            }
        }

        public async void RemoveZoneGeofences(IEnumerable<string> zoneIds)
        {
            try
            {
                if (ContextCompat.CheckSelfPermission(Application.Context, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted)
                {
                    // Removal is by request ID alone; no PendingIntent is needed here.
                    await mGeofencingClient.RemoveGeofencesAsync(zoneIds.ToList());
                }
            }
            catch (Exception e)
            {
                e.Track("GeofenceServiceManager RemoveZoneGeofences Exception");
            }
        }

        public IList<string> GetZoneGeofenceIDs() => null;

        public int GetZoneGeofenceCount() => 0;

        /// <summary>
        /// Restore Geofences on device reboot.
        /// </summary>
        public async void RestoreGeoFences()
        {
            try
            {
                if (ContextCompat.CheckSelfPermission(Application.Context, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted)
                {
                    // Restores from the stored ZoneGeofence rows, using each stored radius as it
                    // is, without the 100 floor applied in UpdateZoneGeofences.
                    IList<ZoneGeofence> geoFenceZones = await AppContext.DBManager.GetGeoFencedZonesAsync();
                    if (geoFenceZones.Any())
                    {
                        List<IGeofence> mGeofenceList = new List<IGeofence>();
                        foreach (ZoneGeofence zone in geoFenceZones)
                        {
                            mGeofenceList.Add(new GeofenceBuilder()
                               .SetRequestId(zone.ZoneGeofenceID)
                               .SetCircularRegion(zone.Latitude, zone.Longitude, (float)zone.Radius)
                               .SetExpirationDuration(Geofence.NeverExpire)
                               .SetTransitionTypes(Geofence.GeofenceTransitionEnter | Geofence.GeofenceTransitionExit)
                               .Build());
                        }
                        await mGeofencingClient.AddGeofencesAsync(GetGeofencingRequest(mGeofenceList), GetGeofencePendingIntent());
                    }

                    // The dynamic geofence is rebuilt around the last known position saved in
                    // preferences. Speed 100 is passed, which GetDynamicGeofenceRadiusBySpeed maps
                    // to the 1000 radius.
                    if (AppContext.DynamicGFToggle)
                    {
                        UpdateDynamicGeofence(AppContext.ELotPreferences.ELotLastKnownLatitudeSetting, AppContext.ELotPreferences.ELotLastKnownLongitudeSetting, 100);
                    }
                }
            }
            catch (Exception e)
            {
                e.Track("GeofenceServiceManager RestoreGeoFences Exception");
            }
        }

        public async void PurgeAllZoneGeofences()
        {
            try
            {
                if (ContextCompat.CheckSelfPermission(Application.Context, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted)
                {
                    // The IDs to unregister are read from the database, so only geofences recorded
                    // there are removed from the client.
                    IList<ZoneGeofence> geoFenceZones = await AppContext.DBManager.GetGeoFencedZonesAsync();
                    List<string> geoFenceRequestIDs = geoFenceZones.Select(geoFence => geoFence.ZoneGeofenceID).ToList();
                    if (geoFenceRequestIDs.Any())
                    {
                        await mGeofencingClient.RemoveGeofencesAsync(geoFenceRequestIDs);
                    }
                    // The stored rows are cleared even when there were no IDs. If the client
                    // removal throws, control jumps to the catch and the rows stay.
                    await AppContext.DBManager.RemoveAllGeoFencedZones();
                }
            }
            catch (Exception e)
            {
                e.Track("GeofenceServiceManager PurgeAllZoneGeofences Exception");
            }
        }

        /// <summary>
        /// Centre of the last dynamic geofence added. It starts at 0,0, so the first real location
        /// is almost always more than 50 away and triggers an update.
        /// </summary>
        double lastDynamicLat = 0;
        double lastDynamicLong = 0;

        /// <summary>
        /// Updates the dynamic geofence if the new received location is away from the last one
        /// by 50m.
        /// </summary>
        /// <param name="latitude">Latitude.</param>
        /// <param name="longitude">Longitude.</param>
        /// <param name="speed">Speed for radius calculation.</param>
        public void UpdateDynamicGeofence(double latitude, double longitude, double speed)
        {
            try
            {
                if (ContextCompat.CheckSelfPermission(Application.Context, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted)
                {
                    // Measures from the last recorded centre, not from the previous location
                    // passed in. Gradual movement therefore builds up until it passes the
                    // threshold.
                    double distance = Utils.GetDistanceFromCoordinates(lastDynamicLat, lastDynamicLong, latitude, longitude);

                    //Note: Update only if the distance is 50m away from the last one
                    if (distance > 50)
                    {
                        // The old dynamic geofence is removed first. The new coordinates and speed
                        // go to OnTaskSuccessListener, which runs only if the removal succeeds.
                        // This call is not awaited, so exceptions raised later in that task are
                        // not caught here.
                        mGeofencingClient.RemoveGeofences(new[] { "TnMCurrentDynamicGeoFenceID" }.ToList())
                                         .AddOnSuccessListener(new OnTaskSuccessListener(latitude, longitude, speed));
                    }
                }
            }
            catch (Exception e)
            {
                e.Track("GeofenceServiceManager UpdateDynamicGeofence Exception");
            }
        }

        public async Task AddDynamicGeofence(double latitude, double longitude, double speed)
        {
            try
            {
                // Uses the Xamarin.Essentials "location always" permission rather than the
                // fine-location check used elsewhere. Only Denied stops the add; any other status
                // continues.
                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
                if (status == PermissionStatus.Denied)
                {
                    return;
                }

                // The loitering delay is in milliseconds: 300000 ms is five minutes inside before
                // a dwell event fires.
                IGeofence mGeofence = new GeofenceBuilder()
                .SetRequestId("TnMCurrentDynamicGeoFenceID")
                .SetCircularRegion(latitude, longitude, GetDynamicGeofenceRadiusBySpeed(speed))
                .SetExpirationDuration(Geofence.NeverExpire)
                .SetTransitionTypes(Geofence.GeofenceTransitionEnter | Geofence.GeofenceTransitionExit | Geofence.GeofenceTransitionDwell)
                .SetLoiteringDelay(300000)
                .Build();

                await mGeofencingClient.AddGeofencesAsync(GetGeofencingRequest(mGeofence), GetGeofencePendingIntent());
                // The centre is recorded only after the add completes without throwing, so a
                // failed add leaves the old centre in place for the next distance check.
                lastDynamicLat = latitude;
                lastDynamicLong = longitude;
            }
            catch (Exception e)
            {
                e.Track("GeofenceServiceManager AddDynamicGeofence Exception");
            }
        }

        /// <summary>
        /// Speeds above 10 give 1000, speeds below 4 give 300, and 4 through 10 inclusive give 100.
        /// For example, 12 maps to 1000, 2 maps to 300 and 5 maps to 100.
        /// </summary>
        float GetDynamicGeofenceRadiusBySpeed(double speed)
        {
            if (speed.CompareTo(10) > 0)
            {
                return 1000f;
            }
            else if (speed.CompareTo(4) < 0)
            {
                return 300f;
            }
            else
            {
                return 100f;
            }
        }
    }
}
