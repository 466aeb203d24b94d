/*
 * Handles fused location results delivered as broadcasts for three request kinds: plain updates,
 * background start responses and urgent background start responses. A result with a location is
 * checked for a mock provider and then passed to BackgroundTrackingUtil.ProcessLocationResults.
 * Both background kinds then stop the LocationForegroundService with the matching stop action.
 * When a background response carries no result, a one-off last-location request is made instead,
 * but only in Doze idle mode and when no location check is running.
 */
using Android.Content;
using Android.Gms.Location;
using Android.OS;
using Android.Util;
using Microsoft.AppCenter.Analytics;
using TrackAndMonitor.Droid.Helpers;
using TrackAndMonitor.Droid.Services;

namespace TrackAndMonitor.Droid.Receiver
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class LocationUpdateBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Log.Debug(AndroidConstants.AndroidLogTag, "LocationUpdateBroadcastReceiver : onReceive", true);
            // When the app is not open natively in the foreground, preferences and common setup
            // are loaded before any result is handled.
            if (!AppContext.IsNativeFG)
            {
                BackgroundTrackingUtil.Instance.LoadAppPreferences();
                BackgroundTrackingUtil.Instance.CommonAppLaunchSetup();
            }
            if (intent?.Action == AndroidConstants.INTENT_ACTION_REQ_LOC_RESPONSE)
            {
                Analytics.TrackEvent("TNM_INTENT_ACTION_REQ_LOC_RESPONSE");
                // Plain updates with no result are ignored; no fallback or service stop follows.
                if (CheckLocationResult(intent))
                {
                    ProcessLocationResult(intent, false, context);
                }
            }
            else if (intent?.Action == AndroidConstants.INTENT_ACTION_REQ_LOC_BG_START_RESPONSE)
            {
                Analytics.TrackEvent("INTENT_ACTION_REQ_LOC_BG_START_RESPONSE");

                if (CheckLocationResult(intent))
                {
                    ProcessLocationResult(intent, false, context);

                    // The foreground service is stopped only once a result has arrived; the
                    // no-result path leaves it running.
                    StopLocationForegroundService(context, false);
                }
                else
                {
                    ProcessLastKnownLocation(context, false);
                }
            }
            else if (intent?.Action == AndroidConstants.INTENT_ACTION_REQ_LOC_BG_START_RESPONSE_URGENT)
            {
                Analytics.TrackEvent("TNM_INTENT_ACTION_REQ_LOC_BG_START_RESPONSE_URGENT");
                // The urgent flag and context passed here are not read by CheckLocationResult;
                // only ProcessLocationResult and the stop action use urgency.
                if (CheckLocationResult(intent, true, context))
                {
                    ProcessLocationResult(intent, true, context);

                    StopLocationForegroundService(context, true);
                }
                else
                {
                    ProcessLastKnownLocation(context, true);
                }
            }
        }

        private void StopLocationForegroundService(Context context, bool isUrgent)
        {
            Intent stopIntent = new Intent(context, typeof(LocationForegroundService));
            // Urgent runs are stopped with their own stop action, normal runs with the plain one.
            var action = isUrgent ? AndroidConstants.ACTION_STOP_LOCATION_FG_SERVICE_URGENT : AndroidConstants.ACTION_STOP_LOCATION_FG_SERVICE;
            stopIntent.SetAction(action);
            context.StopService(stopIntent);
        }

        private void ProcessLastKnownLocation(Context context, bool isUrgent)
        {
            PowerManager pwrManager = (PowerManager)context.GetSystemService(Context.PowerService);
            //Trigger this process only if the device is waking up From Doze Mode
            //Also if another process for location check is running, we should not even think of overlapping, it will create the same issue
            if (pwrManager.IsDeviceIdleMode && !AppContext.IsLocationCheckRunning)
            {
                // The urgency flag is passed on so the one-off request keeps the same urgency as
                // the response.
                BackgroundTrackingUtil.Instance.RequestOneOffLastLocation(context, isUrgent);
            }
        }

        private bool CheckLocationResult(Intent intent, bool isUrgent = false, Context locContext = null)
        {
            if (LocationResult.HasResult(intent))
            {
                Analytics.TrackEvent("LocationHasResult");
                return true;
            }
            else
            {
                Analytics.TrackEvent("LocationHasNoResult");
                return false;
            }
        }

        private void ProcessLocationResult(Intent intent, bool isUrgent = false, Context locContext = null)
        {
            var result = LocationResult.ExtractResult(intent);
            // The mock flag is saved to preferences before the check, so it stays recorded even
            // though a mock result is then dropped without processing.
            AppContext.ELotPreferences.IsLocationFromMockProvider = result.LastLocation.IsFromMockProvider;
            if (AppContext.ELotPreferences.IsLocationFromMockProvider)
            {
                Analytics.TrackEvent("MockGPSData");
                return;
            }
            Log.Debug(AndroidConstants.AndroidLogTag, string.Format("LocationUpdateBroadcastReceiver : onReceive : {0}", result.LastLocation));
            BackgroundTrackingUtil.Instance.ProcessLocationResults(result, isUrgent, locContext);
        }
    }
}
