using Android.Content;
using Android.OS;
using Android.Util;
using Microsoft.AppCenter.Analytics;
using TrackAndMonitor.Droid.Helpers;
using TrackAndMonitor.Droid.Services;

namespace TrackAndMonitor.Droid.Receiver
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class BackgroundAlarmsBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Preferences are reloaded first because every branch below reads AppContext flags that
        /// may not be set when the process was started only for this alarm.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            BackgroundTrackingUtil.Instance.LoadAppPreferences();
            // While a location check is running, each branch below still re-arms its alarm, so the
            // chain of alarms goes on, but drops its work until location is turned back on.
            if (AppContext.IsLocationCheckRunning)
            {
                Analytics.TrackEvent("BGAlarmBroadcastReceiver_GPS_OFF", null);
            }

            if (intent?.Action == AndroidConstants.INTENT_ACTION_REQ_60MIN_ALARM_ANDROID_O)
            {
                // We need to check BLE status every 60 min minimum interval.
                if (!AppContext.ELotPreferences.IsFreshLogin)
                {
                    // The next 60-minute alarm is queued before any scan work so the cycle
                    // continues even if the location check below fails.
                    BackgroundTrackingUtil.Instance.EnqueueBLECheckAndroidO(context);

                    // While a location check is running, EnqueueWork drops the scan work.
                    if (BackgroundTrackingUtil.Instance.CheckIfLocationAvailable(context) || AppContext.IsLocationCheckRunning)
                    {
                        Intent alarmIntent = new Intent(context, typeof(RequestLocationUpdatesService));
                        alarmIntent.SetAction(AndroidConstants.INTENT_ACTION_REQ_BLE_SCAN_26);
                        RequestLocationUpdatesService.EnqueueWork(context, alarmIntent);
                    }
                }
            }
            else if (intent?.Action == AndroidConstants.INTENT_ACTION_REQ_10MIN_ALARM_ANDROID_O) {
                // We need to check location every 10 min minimum interval.
                if (!AppContext.ELotPreferences.IsFreshLogin)
                {
                    // The next 10-minute alarm is re-armed before the location check so the cycle
                    // survives a disabled location setting.
                    BackgroundTrackingUtil.Instance.EnqueueLocationAlarmAndroidO(context);

                    if (!BackgroundTrackingUtil.Instance.CheckIfLocationAvailable(context) || AppContext.IsLocationCheckRunning)
                        return;

                    if (AppContext.IsNativeFG)
                    {
                        //If the app is open just ask for the last known location.

                        BackgroundTrackingUtil.Instance.RequestOneOffLastLocation(context, true);
                    }
                    else
                    {
                        Intent alarmIntent = new Intent(context, typeof(LocationForegroundService));
                        alarmIntent.SetAction(AndroidConstants.ACTION_START_LOCATION_FG_SERVICE);
                        // From Android O (API 26) a background app has to start a foreground
                        // service; StartService is kept for older versions.
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                        {
                            context.StartForegroundService(alarmIntent);
                        }
                        else
                        {
                            context.StartService(alarmIntent);
                        }
                    }

                    BackgroundTrackingUtil.Instance.EnqueueNetworkAlarmAndroidO(context);
                }
                else
                {
                    // After a fresh login the BLE scan and the location foreground service are
                    // both stopped and the 10-minute alarm is not re-armed.
                    BackgroundTrackingUtil.Instance.StopBLEScanForAndroidO(context);
                    Intent stopIntent = new Intent(context, typeof(LocationForegroundService));
                    stopIntent.SetAction(AndroidConstants.ACTION_STOP_LOCATION_FG_SERVICE);
                    context.StopService(stopIntent);
                }
            }
            else if (intent?.Action == AndroidConstants.INTENT_ACTION_REQ_NETWORK_ALARM_ANDROID_O)
            {
                Log.Debug(AndroidConstants.AndroidLogTag, string.Format("Received: Network Alarm:{0}", AppContext.ELotPreferences.IsFreshLogin));
                if (!AppContext.ELotPreferences.IsFreshLogin)
                {
                    Intent intentNetwork = new Intent(context, typeof(RequestLocationUpdatesService));
                    intentNetwork.SetAction(AndroidConstants.INTENT_ACTION_REQ_NETWORK_SEND);
                    RequestLocationUpdatesService.EnqueueWork(context, intentNetwork);
                }
            }
            else if (intent?.Action == AndroidConstants.INTENT_ACTION_REQ_5MIN_ALARM_PRE_O_LOCATION)
            {
                // We need to check location every 5 min minimum interval.
                BackgroundTrackingUtil.Instance.Enqueue5MinutesAlarmForLocationPreAndroidO(context);
                // This is the pre-O path: the 5-minute alarm re-arms itself and then starts the
                // location request directly, unless a location check is running.
                if (AppContext.IsLocationCheckRunning)
                    return;
                BackgroundTrackingUtil.Instance.StartBackgroundLocationRequest(context, false);
            }
            else if (intent?.Action == AndroidConstants.INTENT_ACTION_REQ_1MIN_ALARM_PRE_O_BLE)
            {
                // We need to check BLE every 1 min minimum interval.
                BackgroundTrackingUtil.Instance.Enqueue1MinutesAlarmForBLEPreAndroidO(context);
                // The 1-minute alarm is always re-armed, but the scan is skipped while location is
                // unavailable or a check is running.
                if (!BackgroundTrackingUtil.Instance.CheckIfLocationAvailable(context) || AppContext.IsLocationCheckRunning)
                    return;

                Intent intentBLE = new Intent(context, typeof(RequestLocationUpdatesService));
                intentBLE.SetAction(AndroidConstants.INTENT_ACTION_REQ_BLE_SCAN_25);
                RequestLocationUpdatesService.EnqueueWork(context, intentBLE);
            }
            else if (intent?.Action == AndroidConstants.INTENT_ACTION_REQ_5MIN_ALARM_NETWORK_PRE_O)
            {
                BackgroundTrackingUtil.Instance.Enqueue5MinutesAlarmForNetworkPreAndroidO(context);
                Intent intentNetwork = new Intent(context, typeof(RequestLocationUpdatesService));
                intentNetwork.SetAction(AndroidConstants.INTENT_ACTION_REQ_NETWORK_SEND);
                RequestLocationUpdatesService.EnqueueWork(context, intentNetwork);
            }
        }
    }
}
