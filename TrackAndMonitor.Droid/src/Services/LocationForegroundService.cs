/*
 * Runs location tracking as a foreground service driven by intent actions. OnStartCommand starts
 * or stops tracking, and on the accelerometer action it records the most likely motion type and
 * starts urgent tracking when the user is walking, running, cycling or in a vehicle. A start shows
 * a low-priority notification once per running period, guarded by isStarted, then asks
 * BackgroundTrackingUtil for location updates. A stop cancels the request, removes the
 * notification and stops the service. While IsNativeFG is set, a start stops the service instead
 * of tracking.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Log = Android.Util.Log;
using TrackAndMonitor.Droid.Helpers;
using TrackAndMonitor.Helpers;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Gms.Location;
using static Android.Provider.Settings;
using System.Linq;

namespace TrackAndMonitor.Droid.Services
{
    [Service(Name = "eltera.trackandmonitor.droid.LocationForegroundService",
        ForegroundServiceType = Android.Content.PM.ForegroundService.Location,
        Permission = "android.permission.ACCESS_BACKGROUND_LOCATION",
        Exported = false)]
    public class LocationForegroundService : Service
    {
        #region Fields
        /// <summary>
        /// isStarted keeps the foreground notification from being registered twice, and it is
        /// cleared on stop and on destroy so a later start registers it again.
        /// </summary>
        bool isStarted;
        Android.OS.Handler _mLocationHandler;
        /// <summary>
        /// wl and wl_cpu are acquired only by SwitchOnScreen and released only by SwitchOffScreen.
        /// </summary>
        PowerManager.WakeLock wl = null;
        PowerManager.WakeLock wl_cpu = null;
        #endregion

        #region Service Lifecycle

        public override void OnCreate()
        {
            base.OnCreate();
            Log.Debug(AndroidConstants.AndroidLogTag, "LocationForegroundService : OnCreate: the service is initializing.");
        }
        /// <summary>
        /// Acts only when the screen is not interactive. The full lock with AcquireCausesWakeup
        /// turns the screen on, the partial lock keeps the CPU running, and both end after 20000 ms
        /// (20 s) even if never released.
        /// </summary>
        void SwitchOnScreen()
        {
            PowerManager pm = (PowerManager)GetSystemService(Context.PowerService);
            bool isScreenOn = pm.IsInteractive;

            if (!isScreenOn)
            {
                wl = pm.NewWakeLock(WakeLockFlags.Full | WakeLockFlags.AcquireCausesWakeup | WakeLockFlags.OnAfterRelease, "LocationForegroundService");
                wl.Acquire(20000); //Set timeout
                wl_cpu = pm.NewWakeLock(Android.OS.WakeLockFlags.Partial, "LocationForegroundService");
                wl_cpu.Acquire(20000); //Set timeout
            }
        }
        /// <summary>
        /// Locks are released only while the screen is interactive; if it is already off, they stay
        /// until their 20 s timeout. A failed release is tracked and not rethrown.
        /// </summary>
        void SwitchOffScreen()
        {
            PowerManager pm = (PowerManager)GetSystemService(Context.PowerService);
            bool isScreenOn = pm.IsInteractive;

            if (isScreenOn)
            {
                try
                {
                    if (wl != null && wl.IsHeld)
                    {
                        wl?.Release();
                        wl = null;
                    }
                    if (wl_cpu != null && wl_cpu.IsHeld)
                    {
                        wl_cpu?.Release();
                        wl_cpu = null;
                    }
                }
                catch (Exception ex)
                {
                    ex.Track();
                }
            }
        }

        /// <summary>
        /// Start the FG service and request background location updates.
        /// </summary>
        void StartBackgroundLocationFGService(bool isUrgent)
        {
            // When IsNativeFG is set, no location request is made here.
            if (AppContext.IsNativeFG)
            {
                base.StopSelf();
                return;
            }
            // A repeated start, such as one for each activity detection, skips registration but
            // still calls StartBackgroundLocationRequest, so the request is renewed with the
            // latest isUrgent value.
            if (isStarted)
            {
                Log.Debug(AndroidConstants.AndroidLogTag, $"LocationForegroundService : StartBackgroundLocationFGService: the service is already running. isUrgent : {isUrgent}");
            }
            else
            {
                Log.Debug(AndroidConstants.AndroidLogTag, $"LocationForegroundService : StartBackgroundLocationFGService: the service is starting. isUrgent : {isUrgent}");
                RegisterForegroundService();
                isStarted = true;
            }
            BackgroundTrackingUtil.Instance.StartBackgroundLocationRequest(this, isUrgent);
        }
        
        /// <summary>
        /// The location request is removed before the notification (StopForeground(true) removes
        /// it) and before the service stops.
        /// </summary>
        void StopBackgroundLocationFGService(bool isUrgent)
        {
            Log.Debug(AndroidConstants.AndroidLogTag, $"LocationForegroundService : StopBackgroundLocationFGService: isUrgent :{isUrgent}");
            BackgroundTrackingUtil.Instance.StopBackgroundLocationRequest(this, isUrgent);

            StopForeground(true);
            StopSelf();
            isStarted = false;
        }
        /// <summary>
        /// Expects an intent with an action; only the two stop actions stop tracking, and the base
        /// call runs in every case.
        /// </summary>
        public override bool StopService(Intent name)
        {
            if (name.Action.Equals(AndroidConstants.ACTION_STOP_LOCATION_FG_SERVICE))
            {
                StopBackgroundLocationFGService(false);
            }
            else if (name.Action.Equals(AndroidConstants.ACTION_STOP_LOCATION_FG_SERVICE_URGENT))
            {
                StopBackgroundLocationFGService(true);
            }
            return base.StopService(name);
        }
        /// <summary>
        /// Dispatches on intent.Action, so every start intent must carry an action; an unknown
        /// action does nothing before returning NotSticky.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent.Action.Equals(AndroidConstants.ACTION_START_LOCATION_FG_SERVICE))
            {
                StartBackgroundLocationFGService(false);
            }
            else if (intent.Action.Equals(AndroidConstants.ACTION_START_LOCATION_FG_SERVICE_URGENT))
            {
                StartBackgroundLocationFGService(true);
            }
            else if (intent.Action.Equals(AndroidConstants.ACTION_START_LOCATION_FG_SERVICE_ACCELEROMETER))
            {
                // This intent comes from the PendingIntent in LocationActivityManager, and
                // ExtractResult reads the detection from it.
                ActivityRecognitionResult detectedActivities = ActivityRecognitionResult.ExtractResult(intent);
                DetectedActivity activity = detectedActivities.MostProbableActivity;

                // If preferences are not set yet, they are created from GlobalPreferences and
                // initialised before the motion type is written.
                if (AppContext.ELotPreferences == null)
                {
                    AppContext.ELotPreferences = GlobalPreferences.Instance;
                    AppContext.ELotPreferences.InitializeFromSettings();
                }
                AppContext.ELotPreferences.MobileLastRecordedMotionActivity = GetMotionActivityTypeInt(activity);

                // Running or walking counts as on foot, and vehicle or bicycle counts as in a
                // vehicle; both start urgent tracking. Still, unknown, the generic OnFoot type and
                // others only record the motion type and leave tracking as it is.
                bool isOnFoot = (activity.Type == DetectedActivity.Running || activity.Type == DetectedActivity.Walking);
                bool isInVehicle = (activity.Type == DetectedActivity.InVehicle || activity.Type == DetectedActivity.OnBicycle);

                if (isOnFoot)
                {
                    StartBackgroundLocationFGService(true);
                }
                else if (isInVehicle)
                {
                    StartBackgroundLocationFGService(true);
                }
            }
            else if (intent.Action.Equals(AndroidConstants.ACTION_STOP_LOCATION_FG_SERVICE))
            {
                StopBackgroundLocationFGService(false);
            }
            else if (intent.Action.Equals(AndroidConstants.ACTION_STOP_LOCATION_FG_SERVICE_URGENT))
            {
                StopBackgroundLocationFGService(true);
            }
            // b/c we are starting background tracking only if the activity is detected.
            // not handling the service bcos of any restart.
            return StartCommandResult.NotSticky;
        }

        /// <summary>
        /// Maps the type to a stored integer: Still 1, Walking 2, Running 3, InVehicle 4, OnBicycle
        /// 5, OnFoot 6. Unknown and any unlisted type give 0; for example, a walking detection
        /// stores 2.
        /// </summary>
        int GetMotionActivityTypeInt(DetectedActivity detectedActivity)
        {
            if (detectedActivity.Type.Equals(DetectedActivity.Unknown))
                return 0;
            else if (detectedActivity.Type.Equals(DetectedActivity.Walking))
                return 2;
            else if (detectedActivity.Type.Equals(DetectedActivity.Running))
                return 3;
            else if (detectedActivity.Type.Equals(DetectedActivity.OnFoot))
                return 6;
            else if (detectedActivity.Type.Equals(DetectedActivity.OnBicycle))
                return 5;
            else if (detectedActivity.Type.Equals(DetectedActivity.InVehicle))
                return 4;
            else if (detectedActivity.Type.Equals(DetectedActivity.Still))
                return 1;

            return 0;
        }

        /// <summary>
        /// The service is started, not bound, so binding returns no binder.
        /// </summary>
        public override IBinder OnBind(Intent intent) => null;

        /// <summary>
        /// The notification is cancelled by the same id that StartForeground used, and isStarted is
        /// cleared so a recreated instance registers again.
        /// </summary>
        public override void OnDestroy()
        {
            Log.Debug(AndroidConstants.AndroidLogTag, "LocationForegroundService : StartCommandResult: the service is shutting down.");
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.Cancel(AndroidConstants.FG_SERVICE_NOTIFICATION_ID);
            isStarted = false;
            base.OnDestroy();
        }

        #endregion
        #region Background Location Tracking Notification Handling
        /// <summary>
        /// ClearTop brings an existing MainActivity to the top, and OneShot lets the PendingIntent
        /// be sent only once.
        /// </summary>
        private PendingIntent BuildIntentToShowMainActivity()
        {
            var notificationIntent = new Intent(this, typeof(MainActivity));
            notificationIntent.AddFlags(ActivityFlags.ClearTop);

            var pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.OneShot);
            return pendingIntent;
        }
        void RegisterForegroundService()
        {
            var notificationDetailText = "Getting Location";
            var title = "Track and Monitor";

            //Build Notification

            NotificationCompat.Builder builder = new NotificationCompat.Builder(Android.App.Application.Context, "default")
                .SetAutoCancel(true)
                .SetSmallIcon(Resource.Mipmap.ic_launcher_round)
                .SetColor(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.elteraBlue))
                .SetDefaults((int)NotificationDefaults.Lights)
                .SetContentText(notificationDetailText)
                .SetContentTitle(title)
                .SetContentIntent(BuildIntentToShowMainActivity())
                .SetOngoing(true)
                .SetPriority((int)NotificationPriority.Low);

            Android.App.Notification notification;

            // Above API 25 a notification channel is needed; Importance Min overrides the Low
            // value passed to the constructor, and lights, vibration and sound are turned off.
            if (Build.VERSION.SdkInt > BuildVersionCodes.NMr1)
            {
                var notificationManager = (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);
                var channel = new NotificationChannel("updateLocationChannel", "Eltera Track and Monitor Update Location", NotificationImportance.Low)
                {
                    Importance = NotificationImportance.Min,
                    LockscreenVisibility = unchecked((NotificationVisibility)(-1))
                };

                channel.EnableLights(false);
                channel.EnableVibration(false);
                channel.SetSound(null, null);

                notificationManager.CreateNotificationChannel(channel);

                builder.SetChannelId("updateLocationChannel");
            }
            notification = builder.Build();

            // Enlist this instance of the service as a foreground service
            StartForeground(AndroidConstants.FG_SERVICE_NOTIFICATION_ID, notification);
        }
        #endregion
    }
}
