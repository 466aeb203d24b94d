/*
 * Handles background tracking work queued as intents. EnqueueWork queues under JOB_ID unless a
 * location check is running, and then the work is dropped. OnHandleWork dispatches on the intent
 * action, either to BackgroundTrackingUtil for telemetry sends, BLE scans, reporting of scan
 * results and starting or stopping location requests, or to GeofenceServiceManager to restore
 * geofences. The constructor does setup each time the system creates an instance. Below Android O
 * that includes the BLE scanner, and when the app is not in the foreground it loads preferences
 * and runs launch setup.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Log = Android.Util.Log;
using Java.Lang;
using TrackAndMonitor.Droid.Helpers;
using Xamarin.Essentials;
using AndroidX.Core.App;
using static Android.Provider.Settings;
using TrackAndMonitor.Helpers;
using Microsoft.AppCenter.Analytics;

namespace TrackAndMonitor.Droid.Services
{
    [Service(Name = "eltera.trackandmonitor.droid.RequestLocationUpdatesService",
            Permission = "android.permission.BIND_JOB_SERVICE",
            Exported = true)]
    public class RequestLocationUpdatesService : JobIntentService
    {
        /// <summary>
        /// This setup runs for each new instance, before any work intent is handled.
        /// </summary>
        public RequestLocationUpdatesService()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                BackgroundTrackingUtil.Instance.SetUpBTScanner();
            }
            if (!AppContext.IsNativeFG)
            {
                BackgroundTrackingUtil.Instance.LoadAppPreferences();
                BackgroundTrackingUtil.Instance.CommonAppLaunchSetup();
            }
        }

        public static void EnqueueWork(Context context, Intent work)
        {
            // While IsLocationCheckRunning is set, the intent is not queued, and only an analytics
            // event records the drop.
            if (AppContext.IsLocationCheckRunning)
            {
                Analytics.TrackEvent("RequestLocationUpdatesService EnqueueWork_GPS_OFF");
                return;
            }
            Class cls = Class.FromType(typeof(RequestLocationUpdatesService));
            EnqueueWork(context, cls, AndroidConstants.JOB_ID, work);
        }
        public override void OnDestroy()
        {
            base.OnDestroy();
        }
        protected override void OnHandleWork(Intent p0)
        {
            // A null intent or an action not listed below is ignored.
            if (p0 != null)
            {
                if (p0.Action == AndroidConstants.INTENT_ACTION_REQ_NETWORK_SEND)
                {
                    Log.Debug(AndroidConstants.AndroidLogTag, $"HandleWork : REQ_SEND_NETWORK");
                    // OnHandleWork waits for the send, so the job lasts until telemetry is sent
                    // and a failure surfaces here.
                    Task.Run(async () =>
                    {
                        await BackgroundTrackingUtil.Instance.SendTelemetry();
                    }).Wait();
                }
                else if (p0.Action == AndroidConstants.INTENT_ACTION_REQ_NETWORK_SEND_URGENT)
                {
                    Log.Debug(AndroidConstants.AndroidLogTag, $"HandleWork : REQ_SEND_NETWORK_URGENT");
                    Task.Run(async () =>
                    {
                        await BackgroundTrackingUtil.Instance.SendTelemetry(true);
                    }).Wait();
                }
                else if (p0.Action == AndroidConstants.INTENT_ACTION_REQ_BLE_SCAN_26)
                {
                    Log.Debug(AndroidConstants.AndroidLogTag, $"HandleWork : REQ_SCAN_BLE_26");
                    BackgroundTrackingUtil.Instance.StartBLEScanForAndroidO(this);
                }
                else if (p0.Action == AndroidConstants.INTENT_ACTION_REQ_BLE_SCAN_25)
                {
                    Log.Debug(AndroidConstants.AndroidLogTag, $"HandleWork : REQ_SCAN_BLE_25");
                    // An earlier scan of this service instance may have ended and nulled the callback.
                    BackgroundTrackingUtil.Instance.SetUpBTScanner();
                    BackgroundTrackingUtil.Instance.VerifyAndLaunchBLEScanner25(this);
                }
                else if (p0.Action == AndroidConstants.INTENT_ACTION_REPORT_BLE)
                {
                    // BLE results are dropped when the last location was inaccurate or came from a
                    // mock provider; GeofenceTransitionsJobIntentService.ProcessLocationResult
                    // sets the mock flag.
                    if (!AppContext.ELotPreferences.IsLocationAccuracyAcceptable)
                    {
                        Analytics.TrackEvent("InAccurateLocationAccuracy");
                        Log.Debug(AndroidConstants.AndroidLogTag, $"HandleWork : Report_BLE_Scan_26 : InAccurateLocationAccuracy");
                        return;
                    }
                    if (AppContext.ELotPreferences.IsLocationFromMockProvider)
                    {
                        Analytics.TrackEvent("MockGPSData");
                        return;
                    }
                    Log.Debug(AndroidConstants.AndroidLogTag, $"HandleWork : REPORT_BLE_FOUND");
                    // The scan results are nested: the extra is itself an Intent, and
                    // ExtraListScanResult inside it holds the result list.
                    var intent = (Intent)p0.GetParcelableExtra(AndroidConstants.INTENT_BLE_SCAN_RESULTS);
                    var results = intent.GetParcelableArrayListExtra(Android.Bluetooth.LE.BluetoothLeScanner.ExtraListScanResult);

                    // If the datetime extra is missing, UtcNow.Ticks is used, so
                    // ProcessBackgroundBLEResults gets .NET ticks (100 ns units since year 1) in
                    // that case.
                    var dataTime = p0.GetLongExtra(AndroidConstants.INTENT_BLE_SCAN_DATETIME, System.DateTime.UtcNow.Ticks);

                    BackgroundTrackingUtil.Instance.ProcessBackgroundBLEResults(results, dataTime);
                }
                else if (p0.Action == AndroidConstants.INTENT_ACTION_REQ_LOC_UPDATE_START)
                {
                    // This service is passed as the context for starting and stopping the
                    // foreground location request.
                    BackgroundTrackingUtil.Instance.StartForegroundLocationRequest(this);
                }
                else if (p0.Action == AndroidConstants.INTENT_ACTION_REQ_LOC_UPDATE_STOP)
                {
                    BackgroundTrackingUtil.Instance.StopForegroundLocationRequest(this);
                }
                else if (p0.Action == AndroidConstants.INTENT_ACTION_RESTORE_GEOFENCE)
                {
                    // Geofences are restored by GeofenceServiceManager without any data from the
                    // intent.
                    GeofenceServiceManager.Instance.RestoreGeoFences();
                }
            }
        }
    }
}
