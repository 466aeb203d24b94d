/*
 * Schedules the app's background wakeups, collects fused-location fixes and Bluetooth LE
 * advertisements, turns each recognised advertisement into a telemetry record stamped with the
 * last stored position, and pushes queued telemetry to the server. EnqueueLOTListeners is the
 * entry point: it starts a background location request and motion updates, enqueues a BLE scan
 * work item, then arms one-shot alarms whose interval set depends on the API level. Location
 * results are written into AppContext.ELotPreferences, and DeviceFound reads those same fields, so
 * a BLE record carries whatever position was stored last. The singleton keeps scan state in its
 * fields. SetUpBTScanner must create the callback before the pre-26 scan in
 * VerifyAndLaunchBLEScanner25 starts.
 */
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Util;
using Log = Android.Util.Log;
using AndroidX.Core.Content;
using Java.Util;
using Microsoft.AppCenter.Analytics;
using Plugin.Connectivity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;
using TrackAndMonitor.Droid.Receiver;
using TrackAndMonitor.Droid.Services;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Managers;
using TrackAndMonitor.Models;
using Xamarin.Essentials;

namespace TrackAndMonitor.Droid.Helpers
{
    /// <summary>
    /// Process-wide singleton holding BLE scan state and a flag that limits logging when location
    /// permission is restricted; all persistent values live in AppContext rather than here.
    /// </summary>
    public class BackgroundTrackingUtil
    {
        private const int AlarmBufferTime = 5000; //5 second alarm delay
        private DateTime _time;
        /// <summary>
        /// True from the moment a pre-26 scan starts until its delayed stop runs;
        /// VerifyAndLaunchBLEScanner25 refuses to start a second scan while it is set.
        /// </summary>
        private bool _mBLEScanning;
        /// <summary>
        /// Main-looper handler that posts the delayed stop of the pre-26 scan; ScanComplete clears
        /// it.
        /// </summary>
        private Handler _mBLEHandler;
        /// <summary>
        /// Main-looper handler that posts the delayed stop of LocationForegroundService after a
        /// background location request; it resets itself to null when the posted action runs.
        /// </summary>
        private Handler _mLocationHandler;
        /// <summary>
        /// Refreshed from the system BluetoothManager by each BLE entry point, so it reflects the
        /// current adapter rather than one cached at startup.
        /// </summary>
        private BluetoothAdapter _mBluetoothAdapter;
        /// <summary>
        /// Used only by the pre-26 callback-based scan; created by SetUpBTScanner and set back to
        /// null by ScanComplete once a scan finishes.
        /// </summary>
        private Api21BleScanCallback _api21ScanCallback;
        /// <summary>
        /// Set after the first location result that arrives while the always-on permission is
        /// denied and the app is in the background, so the zeroing and analytics event run once per
        /// such streak; a permitted result resets it.
        /// </summary>
        private bool _zeroTelemetryRecorded = false;

        private static BackgroundTrackingUtil _instance;
        public static BackgroundTrackingUtil Instance
        {
            get
            {
                // Created lazily on first access and reused afterwards, so field state such as
                // _mBLEScanning persists across receivers and services in the same process.
                return _instance ?? (_instance = new BackgroundTrackingUtil());
            }
        }

        #region Background LOT Listener Setup
        /// <summary>
        /// Preferences are loaded from settings only once; later calls keep the existing instance
        /// and any values already changed in memory.
        /// </summary>
        public void LoadAppPreferences()
        {
            if (AppContext.ELotPreferences == null)
            {
                AppContext.ELotPreferences = GlobalPreferences.Instance;
                AppContext.ELotPreferences.InitializeFromSettings();
            }
        }

        /// <summary>
        /// The background location request and motion updates start first. After that, the BLE scan
        /// job and alarms are chosen by API level: from API 26, network every 3 minutes and
        /// location every 10 minutes (BLE every 60); below it, location and network every 5 minutes and BLE every
        /// 1 minute.
        /// </summary>
        public void EnqueueLOTListeners(Context context)
        {
            StartBackgroundLocationRequest(context);
            LocationActivityManager lam = new LocationActivityManager(context);
            lam.StartMotionUpdates();

            // BuildVersionCodes.O is API 26; that branch uses the 3/10/60-minute alarm set, and
            // older devices use the 1/5-minute set.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                Intent serviceIntent = new Intent(context, typeof(RequestLocationUpdatesService));
                serviceIntent.SetAction(AndroidConstants.INTENT_ACTION_REQ_BLE_SCAN_26);
                // The scan itself runs from the job-intent work item; the action constant tells
                // the service which API-level path to take.
                RequestLocationUpdatesService.EnqueueWork(context, serviceIntent);
                EnqueueNetworkAlarmAndroidO(context);
                EnqueueLocationAlarmAndroidO(context);
                EnqueueBLECheckAndroidO(context);
            }
            else
            {
                Intent serviceIntent = new Intent(context, typeof(RequestLocationUpdatesService));
                serviceIntent.SetAction(AndroidConstants.INTENT_ACTION_REQ_BLE_SCAN_25);
                RequestLocationUpdatesService.EnqueueWork(context, serviceIntent);
                Enqueue5MinutesAlarmForLocationPreAndroidO(context);
                Enqueue1MinutesAlarmForBLEPreAndroidO(context);
                Enqueue5MinutesAlarmForNetworkPreAndroidO(context);
            }
        }

        /// <summary>
        /// Sets a single exact alarm; RtcWakeup wakes the device at the given wall-clock time, and
        /// repeating every interval depends on this method being called again.
        /// </summary>
        public void EnqueueLocationAlarmAndroidO(Context context)
        {
            Intent serviceIntent = new Intent(context, typeof(BackgroundAlarmsBroadcastReceiver));
            serviceIntent.SetAction(AndroidConstants.INTENT_ACTION_REQ_10MIN_ALARM_ANDROID_O);
            // The fixed request code, action and UpdateCurrent make a repeat call yield a matching
            // PendingIntent, so AlarmManager replaces the pending alarm instead of adding a second
            // one.
            var pendingIntent = PendingIntent.GetBroadcast(context, AndroidConstants.REQUEST_CODE_ALARM_10MIN, serviceIntent, PendingIntentFlags.UpdateCurrent);
            AlarmManager alarm = (AlarmManager)context.GetSystemService(Context.AlarmService);
            // Wall-clock milliseconds now plus the interval; for example, now = 1,000,000 ms and a
            // 600,000 ms interval gives an alarm at 1,600,000 ms.
            long alarmTime = Java.Lang.JavaSystem.CurrentTimeMillis() + AndroidConstants.ALARM_10MIN_INTERVAL;
            alarm.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, alarmTime, pendingIntent);
        }

        /// <summary>
        /// Same one-shot pattern as the location alarm, with its own action and request code so the
        /// two alarms never replace each other.
        /// </summary>
        public void EnqueueBLECheckAndroidO(Context context)
        {
            Intent serviceIntent = new Intent(context, typeof(BackgroundAlarmsBroadcastReceiver));
            serviceIntent.SetAction(AndroidConstants.INTENT_ACTION_REQ_60MIN_ALARM_ANDROID_O);
            var pendingIntent = PendingIntent.GetBroadcast(context, AndroidConstants.REQUEST_CODE_ALARM_60MIN, serviceIntent, PendingIntentFlags.UpdateCurrent);
            AlarmManager alarm = (AlarmManager)context.GetSystemService(Context.AlarmService);
            long alarmTime = Java.Lang.JavaSystem.CurrentTimeMillis() + AndroidConstants.ALARM_60MIN_INTERVAL;
            alarm.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, alarmTime, pendingIntent);
        }

        /// <summary>
        /// Network alarm for API 26 and above, spaced by the 3-minute interval constant; its
        /// distinct request code keeps it separate from the other alarms.
        /// </summary>
        public void EnqueueNetworkAlarmAndroidO(Context context)
        {
            Intent serviceIntent = new Intent(context, typeof(BackgroundAlarmsBroadcastReceiver));
            serviceIntent.SetAction(AndroidConstants.INTENT_ACTION_REQ_NETWORK_ALARM_ANDROID_O);
            var pendingIntent = PendingIntent.GetBroadcast(context, AndroidConstants.REQUEST_CODE_NETWORK_ALARM_ANDROID_O, serviceIntent, PendingIntentFlags.UpdateCurrent);
            AlarmManager alarm = (AlarmManager)context.GetSystemService(Context.AlarmService);
            long alarmTime = Java.Lang.JavaSystem.CurrentTimeMillis() + AndroidConstants.ALARM_3MIN_INTERVAL;
            alarm.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, alarmTime, pendingIntent);
        }

        // API < 26
        public void Enqueue5MinutesAlarmForLocationPreAndroidO(Context context)
        {
            // Pre-26 location alarm; it uses the same replace-on-repeat PendingIntent pattern as
            // the API 26 alarms.
            Intent serviceIntent = new Intent(context, typeof(BackgroundAlarmsBroadcastReceiver));
            serviceIntent.SetAction(AndroidConstants.INTENT_ACTION_REQ_5MIN_ALARM_PRE_O_LOCATION);
            var pendingIntent = PendingIntent.GetBroadcast(context, AndroidConstants.REQUEST_CODE_ALARM_5MIN, serviceIntent, PendingIntentFlags.UpdateCurrent);
            AlarmManager alarm = (AlarmManager)context.GetSystemService(Context.AlarmService);
            long alarmTime = Java.Lang.JavaSystem.CurrentTimeMillis() + AndroidConstants.ALARM_5MIN_INTERVAL;
            // SetExactAndAllowWhileIdle only exists from API 23 (M), so API 21–22 fall back to
            // Set, which the platform may deliver inexactly.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                alarm.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, alarmTime, pendingIntent);
            else
                alarm.Set(AlarmType.RtcWakeup, alarmTime, pendingIntent);
        }

        // API < 26
        public void Enqueue5MinutesAlarmForNetworkPreAndroidO(Context context)
        {
            // Network alarm for devices below API 26; its own action and request code keep it from
            // replacing the location or BLE alarms.
            Intent serviceIntent = new Intent(context, typeof(BackgroundAlarmsBroadcastReceiver));
            serviceIntent.SetAction(AndroidConstants.INTENT_ACTION_REQ_5MIN_ALARM_NETWORK_PRE_O);
            var pendingIntent = PendingIntent.GetBroadcast(context, AndroidConstants.REQUEST_CODE_ALARM_5MIN_NETWORK_PRE_O, serviceIntent, PendingIntentFlags.UpdateCurrent);
            AlarmManager alarm = (AlarmManager)context.GetSystemService(Context.AlarmService);
            long alarmTime = Java.Lang.JavaSystem.CurrentTimeMillis() + AndroidConstants.ALARM_5MIN_INTERVAL_NETWORK_PRE_O;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                alarm.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, alarmTime, pendingIntent);
            else
                alarm.Set(AlarmType.RtcWakeup, alarmTime, pendingIntent);
        }

        // API < 26
        public void Enqueue1MinutesAlarmForBLEPreAndroidO(Context context)
        {
            // The 1-minute pre-26 BLE alarm, scheduled with the same M-level check as the other
            // pre-26 alarms.
            Intent serviceIntent = new Intent(context, typeof(BackgroundAlarmsBroadcastReceiver));
            serviceIntent.SetAction(AndroidConstants.INTENT_ACTION_REQ_1MIN_ALARM_PRE_O_BLE);
            var pendingIntent = PendingIntent.GetBroadcast(context, AndroidConstants.REQUEST_CODE_ALARM_1MIN, serviceIntent, PendingIntentFlags.UpdateCurrent);
            AlarmManager alarm = (AlarmManager)context.GetSystemService(Context.AlarmService);
            long alarmTime = Java.Lang.JavaSystem.CurrentTimeMillis() + AndroidConstants.ALARM_1MIN_INTERVAL;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                alarm.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, alarmTime, pendingIntent);
            else
                alarm.Set(AlarmType.RtcWakeup, alarmTime, pendingIntent);
        }

        #endregion

        #region Location
        /// <summary>
        /// Start and stop of foreground updates are both routed through the work queue, so the
        /// service handles them in submission order.
        /// </summary>
        public void EnqueueForegroundLocationUpdatesStartRequest(Context context)
        {
            Intent serviceIntent = new Intent(context, typeof(RequestLocationUpdatesService));
            serviceIntent.SetAction(AndroidConstants.INTENT_ACTION_REQ_LOC_UPDATE_START);
            RequestLocationUpdatesService.EnqueueWork(context, serviceIntent);
        }

        public void EnqueueForegroundLocationUpdatesStopRequest(Context context)
        {
            Intent serviceIntent = new Intent(context, typeof(RequestLocationUpdatesService));
            serviceIntent.SetAction(AndroidConstants.INTENT_ACTION_REQ_LOC_UPDATE_STOP);
            RequestLocationUpdatesService.EnqueueWork(context, serviceIntent);
        }

        /// <summary>
        /// Returns true only when fine-location permission is granted and at least one of the GPS
        /// or network providers is enabled; any exception is tracked and yields false.
        /// </summary>
        public bool CheckIfLocationAvailable(Context context)
        {
            bool isLocationAvailable = false;

            try
            {
                var fineLocation = ContextCompat.CheckSelfPermission(context, Manifest.Permission.AccessFineLocation);
                if (fineLocation == Permission.Granted)
                {
                    LocationManager locManager = (LocationManager)context.GetSystemService(Context.LocationService);
                    bool gpsEnabled = false, networkEnabled = false;

                    gpsEnabled = locManager.IsProviderEnabled(LocationManager.GpsProvider);
                    networkEnabled = locManager.IsProviderEnabled(LocationManager.NetworkProvider);

                    isLocationAvailable = gpsEnabled || networkEnabled;
                }
            }
            catch (Exception ex)
            {
                ex.Track("BackgroundTrackingUtil CheckIfLocationAvailable Exception");
            }

            return isLocationAvailable;
        }

        public void StartForegroundLocationRequest(Context context)
        {
            try
            {
                // Without permission or an enabled provider no request is made and nothing is
                // reported to the caller.
                if (CheckIfLocationAvailable(context))
                {
                    Intent locUpdatesIntent = new Intent(context, typeof(LocationUpdateBroadcastReceiver));
                    locUpdatesIntent.SetAction(AndroidConstants.INTENT_ACTION_REQ_LOC_RESPONSE);
                    // The request code and action here must stay identical to those in
                    // StopForegroundLocationRequest, or the stop would build a different
                    // PendingIntent and the updates would keep arriving.
                    PendingIntent pendingAlarmIntent = PendingIntent.GetBroadcast(context, AndroidConstants.REQUEST_CODE_FETCH_LOCATION,
                        locUpdatesIntent, PendingIntentFlags.UpdateCurrent);

                    var fusedLocationProviderClient =
                        Android.Gms.Location.LocationServices.GetFusedLocationProviderClient(context);
                    // Balanced-power priority is used for the foreground request; the background
                    // request below asks for high accuracy instead.
                    var locationRequest = Android.Gms.Location.LocationRequest
                         .Create()
                         .SetPriority(Android.Gms.Location.LocationRequest.PriorityBalancedPowerAccuracy)
                         .SetInterval(AndroidConstants.LOC_REQUEST_INTERVAL)
                         .SetFastestInterval(AndroidConstants.LOC_REQUEST_FAST_INTERVAL);
                    fusedLocationProviderClient.RequestLocationUpdates(locationRequest, pendingAlarmIntent);
                }
            }
            catch (Exception ex)
            {
                ex.Track("RequestLocationUpdatesService StartLocationRequest Exception");
            }
        }

        /// <summary>
        /// Rebuilds the same PendingIntent used at start so the fused provider can find and remove
        /// the matching request.
        /// </summary>
        public void StopForegroundLocationRequest(Context context)
        {
            try
            {
                Intent locUpdatesIntent = new Intent(context, typeof(LocationUpdateBroadcastReceiver));
                locUpdatesIntent.SetAction(AndroidConstants.INTENT_ACTION_REQ_LOC_RESPONSE);
                PendingIntent pendingAlarmIntent = PendingIntent.GetBroadcast(context, AndroidConstants.REQUEST_CODE_FETCH_LOCATION,
                    locUpdatesIntent, PendingIntentFlags.UpdateCurrent);

                var locationProvider = Android.Gms.Location.LocationServices.GetFusedLocationProviderClient(context);
                if (locationProvider != null)
                    locationProvider.RemoveLocationUpdates(pendingAlarmIntent);
                // Cancelling the PendingIntent stops any further delivery through it even if
                // removal from the provider did not take effect.
                pendingAlarmIntent.Cancel();
            }
            catch (Exception ex)
            {
                ex.Track("RequestLocationUpdatesService StopLocationRequest Exception");
            }
        }

        /// <summary>
        /// async void: callers cannot await or observe failures, so every exception is caught and
        /// tracked inside.
        /// </summary>
        public async void RequestOneOffLastLocation(Context context, bool isUrgent = false)
        {
            try
            {
                // Skipped during a fresh login and when location is unavailable; in either case no
                // telemetry is sent from here.
                if (!(AppContext.ELotPreferences.IsFreshLogin) && CheckIfLocationAvailable(context))
                {
                    var locationProvider = Android.Gms.Location.LocationServices.GetFusedLocationProviderClient(context);
                    var location = await locationProvider.GetLastLocationAsync();

                    // A null last location counts as not mocked; a mocked one stops processing
                    // before anything is stored or sent.
                    AppContext.ELotPreferences.IsLocationFromMockProvider = location != null && location.IsFromMockProvider;

                    if (AppContext.ELotPreferences.IsLocationFromMockProvider)
                    {
                        Analytics.TrackEvent("MockGPSData");
                        return;
                    }

                    var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
                    // With always-on location denied and the app in the background, stored
                    // coordinates are zeroed so later telemetry does not carry a stale position,
                    // and nothing is sent.
                    if (status == PermissionStatus.Denied && !AppContext.IsNativeFG)
                    {
                        AppContext.ELotPreferences.ELotLastKnownLongitudeSetting = 0;
                        AppContext.ELotPreferences.ELotLastKnownLatitudeSetting = 0;

                        AnalyticsHelper.TrackEvent("RestrictedLocationUpdate", new Dictionary<string, string> {
                                { "Method", "RequestOneOffLastLocation" },
                                { "Reason", "Allow While Use Setting" },
                                { "AppInFG",  AppContext.IsNativeFG.ToString()}
                            });

                        return;
                    }

                    // A null last location leaves the stored position unchanged and sends nothing.
                    if (location != null)
                    {
                        AppContext.ELotPreferences.ELotLastKnownPositionAccuracySetting = location.Accuracy;
                        AppContext.ELotPreferences.ELotLastKnownLatitudeSetting = location.Latitude;
                        AppContext.ELotPreferences.ELotLastKnownLongitudeSetting = location.Longitude;
                        // location.Time is Java epoch milliseconds and is converted to a UTC
                        // DateTime.
                        AppContext.ELotPreferences.ELotLastKnownLatLongTimeSetting = Instance.JavaTimeStampToDateTime(location.Time);
                        AppContext.ELotPreferences.ELotLastKnownSpeedSetting = (location.HasSpeed) ? (double?)location.Speed : null;

                        Analytics.TrackEvent("Sending Location OneOff");
                        // isUrgent is passed through so SendTelemetry skips its next-send-time
                        // throttle.
                        await SendTelemetry(isUrgent);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Track("RequestLocationUpdatesService StartLocationTrack Exception");
            }
        }

        /// <summary>
        /// Urgent and normal requests use different actions and request codes, so both can be
        /// registered at once and each can be removed independently.
        /// </summary>
        private PendingIntent GetBackgroundLocationPendingIntent(Context context, bool isUrgent = false)
        {
            Intent locUpdatesIntent = new Intent(context, typeof(LocationUpdateBroadcastReceiver));
            var action = (isUrgent) ? AndroidConstants.INTENT_ACTION_REQ_LOC_BG_START_RESPONSE_URGENT : AndroidConstants.INTENT_ACTION_REQ_LOC_BG_START_RESPONSE;
            var requestCode = (isUrgent) ? AndroidConstants.REQUEST_CODE_FETCH_LOCATION_BG_URGENT : AndroidConstants.REQUEST_CODE_FETCH_LOCATION_BG;
            locUpdatesIntent.SetAction(action);
            return PendingIntent.GetBroadcast(context, requestCode, locUpdatesIntent, PendingIntentFlags.UpdateCurrent);
        }

        /// <summary>
        /// Runs only while the app is not in the foreground. The work is fire-and-forget on a
        /// thread-pool task, so the caller returns before permission is checked or the request is
        /// made.
        /// </summary>
        public void StartBackgroundLocationRequest(Context context, bool isUrgent = false)
        {
            if (!AppContext.IsNativeFG)
            {
                _ = Task.Run(async () =>
                {
                    //Have to delay some.  Can't have location updates coming in too quickly it seems.
                    await Task.Delay(500);
                    try
                    {
                        var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
                        if (status == PermissionStatus.Denied && !AppContext.IsNativeFG)
                        {
                            AppContext.ELotPreferences.ELotLastKnownLatitudeSetting = 0;
                            AppContext.ELotPreferences.ELotLastKnownLongitudeSetting = 0;
                            // Unlike the other zeroing paths, this one persists the zeroed
                            // coordinates to telemetry settings immediately.
                            AppContext.ELotPreferences.SaveToTelemetrySettings();

                            AnalyticsHelper.TrackEvent("RestrictedLocationUpdate", new Dictionary<string, string> {
                                { "Method", "StartBackgroundLocationRequest" },
                                { "Reason", "Allow While Use Setting" },
                                { "AppInFG",  AppContext.IsNativeFG.ToString()}
                            });

                            return;
                        }

                        if (CheckIfLocationAvailable(context))
                        {
                            // A thread-pool task has no looper of its own, so the handler is bound
                            // to the main looper to run the delayed stop.
                            _mLocationHandler = new Handler(Android.OS.Looper.MainLooper);
                            _mLocationHandler.PostDelayed(() =>
                            {
                                Intent serviceIntent = new Intent(context, typeof(LocationForegroundService));
                                // The stop action mirrors isUrgent so the service can tell which
                                // request's scan window ended.
                                var action = (isUrgent) ? AndroidConstants.ACTION_STOP_LOCATION_FG_SERVICE_URGENT : AndroidConstants.ACTION_STOP_LOCATION_FG_SERVICE;
                                serviceIntent.SetAction(action);
                                context.StopService(serviceIntent);
                                _mLocationHandler = null;
                            }, AndroidConstants.LOC_SCAN_PERIOD);

                            // Obtained after the delayed stop is posted. The stop targets only the
                            // foreground service, not the fused request registered below.
                            var pendingAlarmIntent = GetBackgroundLocationPendingIntent(context, isUrgent);

                            var fusedLocationProviderClient =
                                Android.Gms.Location.LocationServices.GetFusedLocationProviderClient(context);
                            var locationRequest = Android.Gms.Location.LocationRequest
                                 .Create()
                                 .SetPriority(Android.Gms.Location.LocationRequest.PriorityHighAccuracy)
                                 .SetInterval(AndroidConstants.LOC_REQUEST_INTERVAL)
                                 .SetFastestInterval(AndroidConstants.LOC_REQUEST_FAST_INTERVAL);
                            fusedLocationProviderClient.RequestLocationUpdates(locationRequest, pendingAlarmIntent);
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.Track("BackgroundTrackingUtil : StartBackgroundLocationRequest Exception");
                    }
                });
            }
        }

        /// <summary>
        /// isUrgent must match the value used to start, because it selects the action and request
        /// code of the PendingIntent being removed.
        /// </summary>
        public void StopBackgroundLocationRequest(Context context, bool isUrgent = false)
        {
            try
            {
                var pendingAlarmIntent = GetBackgroundLocationPendingIntent(context, isUrgent);
                var locationProvider = Android.Gms.Location.LocationServices.GetFusedLocationProviderClient(context);
                if (locationProvider != null)
                    locationProvider.RemoveLocationUpdates(pendingAlarmIntent);
                pendingAlarmIntent.Cancel();
            }
            catch (Exception ex)
            {
                ex.Track("BackgroundTrackingUtil StopBackgroundLocationRequest Exception");
            }
        }

        /// <summary>
        /// Processes a batch of fused-location results on a background task. Mocked fixes are
        /// rejected, background results with always-on permission denied are handled once, and the
        /// last fix is then stored and fed to the dynamic geofence. The method ends by sending
        /// telemetry directly (foreground) or queuing an urgent network send (urgent background).
        /// </summary>
        public void ProcessLocationResults(Android.Gms.Location.LocationResult locationResult, bool isUrgent = false, Context locContext = null)
        {
            _ = Task.Run(async () =>
            {
                // The mock flag is taken from the last location only; a mocked batch stops here
                // and the flag stays set, which also makes DeviceFound drop BLE results.
                AppContext.ELotPreferences.IsLocationFromMockProvider = locationResult.LastLocation.IsFromMockProvider;

                if (AppContext.ELotPreferences.IsLocationFromMockProvider)
                {
                    Analytics.TrackEvent("MockGPSData");
                    return;
                }

                if (locationResult.Locations.Count > 0)
                {
                    var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
                    var isAllowedDenied = (status == PermissionStatus.Denied);
                    if (isAllowedDenied && !AppContext.IsNativeFG)
                    {
                        // The first denied background result zeros the position and logs once;
                        // later ones return silently until a permitted result resets the flag.
                        if (!_zeroTelemetryRecorded)
                        {
                            _zeroTelemetryRecorded = true;

                            AppContext.ELotPreferences.ELotLastKnownLatitudeSetting = 0;
                            AppContext.ELotPreferences.ELotLastKnownLongitudeSetting = 0;

                            AnalyticsHelper.TrackEvent("RestrictedLocationUpdate", new Dictionary<string, string> {
                                { "Method", "ProcessLocationResults" },
                                { "Reason", "Allow While Use Setting" },
                                { "AppInFG",  AppContext.IsNativeFG.ToString()}
                            });

                            return;
                        }
                        return;
                    }

                    // Reached when permission is granted, or when it is denied but the app is in
                    // the foreground; either case ends the denied streak.
                    _zeroTelemetryRecorded = false;

                    // When denied but in the foreground, DynamicGFToggle keeps whatever value it
                    // already had, so it is never switched on by this path.
                    if (!isAllowedDenied)
                        AppContext.DynamicGFToggle = true;

                    // Acceptable only when accuracy is strictly below the limit: with a 50 m
                    // limit, 25 m gives true and exactly 50 m gives false.
                    AppContext.ELotPreferences.IsLocationAccuracyAcceptable = locationResult.LastLocation.Accuracy.CompareTo(AppContext.ELotPreferences.MaxAcceptableLocationAccuracyMeters) < 0;
                    AppContext.ELotPreferences.ELotLastKnownLatitudeSetting = locationResult.LastLocation.Latitude;
                    AppContext.ELotPreferences.ELotLastKnownLongitudeSetting = locationResult.LastLocation.Longitude;
                    AppContext.ELotPreferences.ELotLastKnownLatLongTimeSetting = Instance.JavaTimeStampToDateTime(locationResult.LastLocation.Time);
                    AppContext.ELotPreferences.ELotLastKnownPositionAccuracySetting = locationResult.LastLocation.Accuracy;
                    AppContext.ELotPreferences.ELotLastKnownSpeedSetting = (locationResult.LastLocation.HasSpeed) ? (double?)locationResult.LastLocation.Speed : null;
                    // The geofence is recentred on the newest fix together with its speed, only
                    // while the toggle is on.
                    if (AppContext.DynamicGFToggle) GeofenceServiceManager.Instance.UpdateDynamicGeofence(locationResult.LastLocation.Latitude, locationResult.LastLocation.Longitude, locationResult.LastLocation.Speed);


                    // Only the foreground path sends directly; it goes through the normal throttle
                    // in SendTelemetry.
                    if (AppContext.IsNativeFG)
                    {
                        Analytics.TrackEvent("Sending LocationUpdate");
                        await SendTelemetry();
                    }

                    // An urgent background result instead hands the send to the job service,
                    // unless the user has just logged in.
                    if (isUrgent && locContext != null)
                    {
                        if (!(AppContext.ELotPreferences.IsFreshLogin))
                        {
                            Analytics.TrackEvent("Sending LocationUpdate JobIntent");
                            Intent serviceIntent = new Intent(locContext, typeof(RequestLocationUpdatesService));
                            serviceIntent.SetAction(AndroidConstants.INTENT_ACTION_REQ_NETWORK_SEND_URGENT);
                            RequestLocationUpdatesService.EnqueueWork(locContext, serviceIntent);
                        }
                    }
                }
            });
        }
        #endregion

        #region BLE
        /// <summary>
        /// On a thread-pool task, starts a PendingIntent-based scan so matching results are
        /// delivered as broadcasts to BLEUpdateBroadcastReceiver rather than to an in-process
        /// callback. Nothing happens when there is no adapter or Bluetooth is off.
        /// </summary>
        public void StartBLEScanForAndroidO(Context context)
        {
            _ = Task.Run(() =>
            {
                var manager = (BluetoothManager)context.GetSystemService(Context.BluetoothService);
                _mBluetoothAdapter = manager.Adapter;
                if (_mBluetoothAdapter != null && _mBluetoothAdapter.IsEnabled)
                {
                    Intent bleScannerIntent = new Intent(context, typeof(BLEUpdateBroadcastReceiver));
                    bleScannerIntent.SetAction(AndroidConstants.INTENT_ACTION_BLE_SCAN_ANDROID_O);
                    // The extra does not affect PendingIntent matching, so the stop method finds
                    // this intent through the action and request code alone.
                    bleScannerIntent.PutExtra("o-scan", true);
                    PendingIntent pendingAlarmIntent = PendingIntent.GetBroadcast(context, AndroidConstants.REQUEST_CODE_BLE_SCAN_ANDROID_O,
                        bleScannerIntent, PendingIntentFlags.UpdateCurrent);
                    InitiateBLEScan(pendingAlarmIntent);
                }
            });
        }

        /// <summary>
        /// Builds the same PendingIntent as the start method so StopScan identifies the same
        /// registration; it runs synchronously, unlike the start.
        /// </summary>
        public void StopBLEScanForAndroidO(Context context)
        {
            var manager = (BluetoothManager)context.GetSystemService(Context.BluetoothService);
            _mBluetoothAdapter = manager.Adapter;
            if (_mBluetoothAdapter != null && _mBluetoothAdapter.IsEnabled)
            {
                Intent bleScannerIntent = new Intent(context, typeof(BLEUpdateBroadcastReceiver));
                bleScannerIntent.SetAction(AndroidConstants.INTENT_ACTION_BLE_SCAN_ANDROID_O);
                bleScannerIntent.PutExtra("o-scan", true);
                PendingIntent pendingAlarmIntent = PendingIntent.GetBroadcast(context, AndroidConstants.REQUEST_CODE_BLE_SCAN_ANDROID_O,
                    bleScannerIntent, PendingIntentFlags.UpdateCurrent);
                _mBluetoothAdapter.BluetoothLeScanner.StopScan(pendingAlarmIntent);
            }
        }

        /// <summary>
        /// With a null argument the scan reports to _api21ScanCallback (pre-26 path); otherwise to
        /// the given PendingIntent. Filters stay null when no service UUIDs are configured, which
        /// makes the scan unfiltered.
        /// </summary>
        private void InitiateBLEScan(PendingIntent bleIntent = null)
        {
            var serviceUuids = getServiceUUIDs();
            bool hasServiceUuids = serviceUuids?.Any() ?? false;
            List<ScanFilter> filters = null;
            if (hasServiceUuids)
            {
                filters = new List<ScanFilter>();
                foreach (UUID serviceUUID in serviceUuids)
                {
                    var sfbuilder = new ScanFilter.Builder();

                    // Each UUID becomes one filter, and a device matching any one of them is
                    // reported; for example, two configured UUIDs yield two filters.
                    sfbuilder.SetServiceUuid(Android.OS.ParcelUuid.FromString(serviceUUID.ToString()));

                    filters.Add(sfbuilder.Build());
                }
            }

            var sbuilder = new ScanSettings.Builder();
            // Low-power mode trades scan frequency for battery use in both delivery paths.
            sbuilder.SetScanMode(Android.Bluetooth.LE.ScanMode.LowPower);

            if (bleIntent == null)
            {
                _mBluetoothAdapter.BluetoothLeScanner.StartScan(filters, sbuilder.Build(), _api21ScanCallback);
            }
            else
            {
                _mBluetoothAdapter.BluetoothLeScanner.StartScan(filters, sbuilder.Build(), bleIntent);
            }
        }

        /// <summary>
        /// Splits the comma-separated preference into UUIDs; a null or empty value yields an empty
        /// array rather than null.
        /// </summary>
        private UUID[] getServiceUUIDs()
        {
            string uuidFilterList = AppContext.ELotPreferences.UuidFilterList;
            UUID[] uuids = new UUID[0];

            if (uuidFilterList.IsNotNullOrEmpty())
            {
                uuids = Array.ConvertAll(uuidFilterList.Split(','),
                    new Converter<string, UUID>(UUID.FromString));
            }

            return uuids;
        }

        // API >= 26
        public void ProcessBackgroundBLEResults(IList scanResults, long scanDateTimeLong)
        {
            DateTime scanDateTime = new DateTime(scanDateTimeLong);

            _ = Task.Run(async () =>
            {
                foreach (var result in scanResults)
                {
                    Log.Debug(AndroidConstants.AndroidLogTag, "Process BLE Tracker Found");
                    DeviceFound(result as ScanResult, scanDateTime);
                }

                // Telemetry is sent only in the foreground; in the background the records stay
                // stored locally for a later send.
                if (AppContext.IsNativeFG)
                {
                    await SendTelemetry();
                }
            });
        }

        /// <summary>
        /// Builds a telemetry record from the first manufacturer-specific entry of an advertisement
        /// and stores it locally. Results without manufacturer data, or seen while the last
        /// location was mocked, are ignored.
        /// </summary>
        private void DeviceFound(ScanResult result, DateTime scanDateTime)
        {
            BluetoothDevice device = result.Device;

            // Parse the payload
            ScanRecord scanRecord = result.ScanRecord;
            var manufacturerData = scanRecord.ManufacturerSpecificData.Clone();
            if (manufacturerData.Size() < 1 || AppContext.ELotPreferences.IsLocationFromMockProvider)
                return;

            // Buffer layout is the 2-byte manufacturer key followed by the payload: a 3-byte
            // payload gives a 5-byte array.
            var bytes = new byte[manufacturerData.ValueAt(0).ToArray<byte>().Length + 2];
            // BitConverter emits the key in machine byte order; on a little-endian device key
            // 0x1234 becomes bytes 34 12 at the start of the buffer.
            var manufactureKey = System.BitConverter.GetBytes((ushort)manufacturerData.KeyAt(0)).Take(2).ToArray();

            Array.Copy(manufactureKey, bytes, 2);
            Array.Copy(manufacturerData.ValueAt(0).ToArray<byte>(), 0, bytes, 2, manufacturerData.ValueAt(0).ToArray<byte>().Length);
            var info = DalroTec.ManufacturingInfo.Generate(bytes);

            // A null result from the parser means the advertisement was not recognised; only an
            // analytics event is recorded for it.
            if (info != null)
            {
                Telemetry telemetry = new Telemetry()
                {
                    Macaddress = info.MacAddress,
                    AdvertisingData = (info.AdvertisingData != null) ? BitConverter.ToString(info.AdvertisingData).Replace("-", "") : "",
                    RSSI = result.Rssi,
                    SignalDateTime = scanDateTime,
                    Latitude = AppContext.ELotPreferences.ELotLastKnownLatitudeSetting,
                    Longitude = AppContext.ELotPreferences.ELotLastKnownLongitudeSetting,
                    Accuracy = AppContext.ELotPreferences.ELotLastKnownPositionAccuracySetting,
                    MobileSpeedAtTelemetryEvent = AppContext.ELotPreferences.ELotLastKnownSpeedSetting,
                    AppVersion = AppContext.ELotPreferences.AppVersion,
                    MobileOS = AppContext.ELotPreferences.MobileOS,
                    TelemetryClient = AppContext.ELotPreferences.TelemetryClient,
                    MobileLastRecordedMotionActivity = AppContext.ELotPreferences.MobileLastRecordedMotionActivity
                };

                // Position, accuracy and speed come from the last stored fix, not from the scan
                // moment, so they are only as recent as the latest location result.
                AppContext.TelemetryManager.InsertLocal(telemetry, telemetry.Macaddress, telemetry.SignalDateTime);
                telemetry = null;
            }
            else
            {
                Analytics.TrackEvent("Invalid Tag Found");
            }
        }

        /// <summary>
        /// Clearing the callback means SetUpBTScanner has to run again before the next pre-26 scan.
        /// </summary>
        private void ScanComplete()
        {
            _mBLEHandler = null;
            _api21ScanCallback = null;
        }

        /// <summary>
        /// Results from the pre-26 callback are dropped while a location check is running;
        /// otherwise they are timestamped with the current UTC time.
        /// </summary>
        private void ProcessBLEResultsApi21(ScanCallbackType callbackType, ScanResult result)
        {
            //we want to wait and see if something better comes in... for now.
            if (AppContext.IsLocationCheckRunning)
                return;

            DeviceFound(result, DateTime.UtcNow);
        }

        /// <summary>
        /// Creates the callback only when none exists, so repeated calls during one scan keep the
        /// same instance that StopScan later needs.
        /// </summary>
        public void SetUpBTScanner()
        {
            if (_api21ScanCallback == null)
            {
                _api21ScanCallback = new Api21BleScanCallback(ProcessBLEResultsApi21);
            }
        }

        // API < 26
        public void VerifyAndLaunchBLEScanner25(Context context)
        {
            // Pre-26 scan. Nothing starts if Bluetooth is off, a location check is running, or a
            // scan is already in progress.
            var manager = (BluetoothManager)context.GetSystemService(Context.BluetoothService);
            _mBluetoothAdapter = manager.Adapter;
            if (_mBluetoothAdapter != null && _mBluetoothAdapter.IsEnabled)
            {
                if (!AppContext.IsLocationCheckRunning && !_mBLEScanning)
                {
                    _mBLEHandler = new Handler(Android.OS.Looper.MainLooper);
                    // After BLE_SCAN_PERIOD_PRE_O the scan is stopped, buffered results are
                    // flushed to the callback, then the callback and handler are cleared.
                    _mBLEHandler.PostDelayed(() =>
                    {
                        _mBLEScanning = false;
                        _mBluetoothAdapter.BluetoothLeScanner.StopScan(_api21ScanCallback);
                        _mBluetoothAdapter.BluetoothLeScanner.FlushPendingScanResults(_api21ScanCallback);
                        ScanComplete();
                    }, AndroidConstants.BLE_SCAN_PERIOD_PRE_O);
                    // The flag is raised before the scan starts, so a second call arriving during
                    // the window is rejected by the check above.
                    _mBLEScanning = true;
                    InitiateBLEScan();
                }
            }
        }
        #endregion

        #region Common
        /// <summary>
        /// Creates each shared service only if it is still null, so repeated launches keep existing
        /// instances. TelemetryManager is created only in the same call that first sets
        /// DataRestService; if the REST service already exists, a missing TelemetryManager is not
        /// created here.
        /// </summary>
        public void CommonAppLaunchSetup()
        {
            try
            {
                if (AppContext.OSHelperService == null)
                {
                    AppContext.OSHelperService = new OSHelperService();
                }

                if (AppContext.SecureStorage == null)
                    AppContext.SecureStorage = new TrackAndMonitor.Droid.Services.SecureStorage();

                if (AppContext.DataRestService == null)
                {
                    AppContext.DataRestService = RestService.Instance;

                    if (AppContext.TelemetryManager == null)
                    {
                        AppContext.TelemetryManager = new TelemetryManager(AppContext.OSHelperService);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Track("SetUpTelemetrySender Exception : Exception");
            }
        }

        /// <summary>
        /// Does nothing without connectivity or a REST service. The IMEI is looked up only while
        /// none is stored, and bCanSendTelemetry records whether one is available.
        /// </summary>
        public async Task SendTelemetry(bool isUrgent = false)
        {
            if (CrossConnectivity.Current.IsConnected && AppContext.DataRestService != null)
            {
                if (AppContext.ELotPreferences.DeviceImei.IsNullOrEmpty())
                {
                    AppContext.ELotPreferences.DeviceImei = await AppContext.OSHelperService.GetDeviceIMEIAsync();
                    if (AppContext.ELotPreferences.DeviceImei.IsNullOrEmpty())
                    {
                        AppContext.bCanSendTelemetry = false;
                    }
                    else
                    {
                        AppContext.bCanSendTelemetry = true;
                    }
                }
                else
                {
                    AppContext.bCanSendTelemetry = true;
                }

                // Sends when urgent or when the stored next-send time has passed; the next time is
                // set to now plus 60 s in the foreground or the configured buffer otherwise.
                // Example: background buffer 300 s, send at t = 0, a call at t = 180 is skipped, a
                // call at t = 301 sends.
                if (isUrgent || DateTime.Compare(AppContext.ELotPreferences.NextTelemetrySentTime, DateTime.UtcNow) < 0)
                {
                    var timeInFuture = (AppContext.IsNativeFG) ? 60 : AppContext.ELotPreferences.LastTelemetryReportBufferTimeInSeconds;
                    AppContext.ELotPreferences.NextTelemetrySentTime = DateTime.UtcNow.AddSeconds(timeInFuture);
                    // The next-send time is advanced and saved even when no IMEI is available, so
                    // a missing IMEI still consumes the slot.
                    AppContext.ELotPreferences.SaveToTelemetrySettings();

                    if (AppContext.bCanSendTelemetry)
                    {
                        await AppContext.TelemetryManager.SendTelemetryData(AppContext.ELotPreferences.DeviceImei);
                    }
                }
            }
        }

        /// <summary>
        /// Converts Java epoch milliseconds to a UTC DateTime; for example, 1500 gives 1.5 seconds
        /// after the Unix epoch. ToUniversalTime leaves it unchanged because the base is already
        /// UTC.
        /// </summary>
        public DateTime JavaTimeStampToDateTime(long javaTimeStamp)
        {
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            // Add the number of milliseconds to our date.
            dtDateTime = dtDateTime.AddMilliseconds(javaTimeStamp).ToUniversalTime();
            // Return our value.
            return dtDateTime;
        }
        #endregion
    }
}
