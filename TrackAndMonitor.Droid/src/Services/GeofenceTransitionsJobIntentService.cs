/*
 * Handles geofence transition events that arrive as queued work intents. EnqueueWork queues the
 * intent, and OnHandleWork decodes it, loads preferences when the app is not in the foreground,
 * and passes the triggering location to ProcessLocationResult. A location from a mock provider is
 * flagged in preferences and reported only as an analytics event. Otherwise it becomes the stored
 * last known position, unless location-always permission is denied while in background, and
 * telemetry is sent when a connection exists. Exiting the dynamic geofence also has
 * GeofenceServiceManager rebuild it at the new position.
 */
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Util;
using AndroidX.Core.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TrackAndMonitor.Droid.Helpers;
using Xamarin.Essentials;

namespace TrackAndMonitor.Droid.Services
{

    [Service(Name = "eltera.trackandmonitor.droid.GeofenceTransitionsJobIntentService",
            Permission = "android.permission.BIND_JOB_SERVICE",
            Exported = true)]
    public class GeofenceTransitionsJobIntentService : JobIntentService
    {
        /// <summary>
        /// Every caller queues under the same job id, GEOFENCE_JOB_ID, and the work is later
        /// handled by OnHandleWork.
        /// </summary>
        public static void EnqueueWork(Context context, Intent work)
        {
            Java.Lang.Class cls = Java.Lang.Class.FromType(typeof(GeofenceTransitionsJobIntentService));
            EnqueueWork(context, cls, AndroidConstants.GEOFENCE_JOB_ID, work);
        }
        protected override void OnHandleWork(Intent p0)
        {
            var geofencingEvent = GeofencingEvent.FromIntent(p0);
            // An event with an error is dropped without touching preferences or sending anything.
            if (geofencingEvent.HasError)
            {
                return;
            }

            // When the app is not in the foreground, preferences are loaded here before any of
            // them are read below.
            if (!AppContext.IsNativeFG)
            {
                BackgroundTrackingUtil.Instance.LoadAppPreferences();
            }
            var geofenceTransition = geofencingEvent.GeofenceTransition;

            // A trigger on the dynamic fence is processed for any transition type, and on exit the
            // fence is rebuilt around the triggering position and speed; other fences are
            // processed only on enter or exit, so any other transition value is ignored.
            if (AppContext.DynamicGFToggle && geofencingEvent.TriggeringGeofences.Any(x => x.RequestId == "TnMCurrentDynamicGeoFenceID"))
            {
                ProcessLocationResult(geofencingEvent.TriggeringLocation);
                if (geofenceTransition == Geofence.GeofenceTransitionExit)
                {
                    GeofenceServiceManager.Instance.UpdateDynamicGeofence(geofencingEvent.TriggeringLocation.Latitude, geofencingEvent.TriggeringLocation.Longitude, geofencingEvent.TriggeringLocation.Speed);
                }
            }
            else if ((geofenceTransition == Geofence.GeofenceTransitionEnter) || (geofenceTransition == Geofence.GeofenceTransitionExit))
            {
                ProcessLocationResult(geofencingEvent.TriggeringLocation);
            }
        }
        public void ProcessLocationResult(Android.Locations.Location location)
        {
            // Waited for, so OnHandleWork returns only when this has finished.
            Task.Run(async () =>
            {
                // The flag is stored even when the location is rejected, and
                // RequestLocationUpdatesService checks it before reporting BLE results.
                AppContext.ELotPreferences.IsLocationFromMockProvider = location.IsFromMockProvider;
                if (AppContext.ELotPreferences.IsLocationFromMockProvider)
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("MockGPSData");
                    return;
                }

                var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Permissions.LocationAlways>();

                // When permission is denied in the foreground, the else branch still runs; in
                // background the stored position is zeroed, an event is logged and no telemetry is
                // sent.
                if (status == PermissionStatus.Denied && !AppContext.IsNativeFG)
                {
                    AppContext.ELotPreferences.ELotLastKnownLatitudeSetting = 0;
                    AppContext.ELotPreferences.ELotLastKnownLongitudeSetting = 0;
                    string evtId = "RestrictedLocationUpdate";
                    Dictionary<string, string> eventProperties = new Dictionary<string, string>();
                    eventProperties.Add("Method", "GeoFenceProcessLocation");
                    eventProperties.Add("Reason", "Allow While Use Setting");
                    eventProperties.Add("AppInFG", AppContext.IsNativeFG.ToString());
                    TrackAndMonitor.Helpers.AnalyticsHelper.TrackEvent(evtId, eventProperties);
                }
                else
                {
                    // Both coordinates must be non-zero, so a fix at exactly 0.0 latitude keeps
                    // the previously stored position.
                    if (location.Latitude.CompareTo(0.0) != 0)
                    {
                        if (location.Longitude.CompareTo(0.0) != 0)
                        {
                            AppContext.ELotPreferences.ELotLastKnownLatitudeSetting = location.Latitude;
                            AppContext.ELotPreferences.ELotLastKnownLongitudeSetting = location.Longitude;
                            // Location.Time is milliseconds since the Unix epoch, and it is
                            // converted to a DateTime here.
                            AppContext.ELotPreferences.ELotLastKnownLatLongTimeSetting = BackgroundTrackingUtil.Instance.JavaTimeStampToDateTime(location.Time);
                            AppContext.ELotPreferences.ELotLastKnownPositionAccuracySetting = location.Accuracy;
                        }
                    }

                    // Telemetry is sent only when a connection exists and DataRestService is set.
                    if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                    {
                        if (AppContext.DataRestService != null)
                        {
                            await AppContext.TelemetryManager.SendTelemetryData(AppContext.ELotPreferences.DeviceImei);
                        }
                    }
                }
            }).Wait();
        }
    }
}
