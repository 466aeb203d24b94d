/*
 * Subscribes to activity recognition. LocationActivityManager requests a detection every 30
 * seconds, and each result is delivered through a PendingIntent that starts
 * LocationForegroundService with the accelerometer action. An equal PendingIntent removes the
 * subscription again. Success listeners set the static IsAMListening flag, true after a request
 * and false after a removal; the failure listeners leave it unchanged.
 * ActivityDetectionBroadcastReceiver forwards each broadcast to a delegate assigned from outside.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Gms.Tasks;
using TrackAndMonitor.Droid.Helpers;
using TrackAndMonitor.Helpers;
using AndroidLocation = Android.Locations.Location;

namespace TrackAndMonitor.Droid.Services
{
    public class LocationActivityManager
    {
        /// <summary>
        /// 30 * 1000 = 30000 ms between activity detections.
        /// </summary>
        public const long DetectionIntervalInMilliseconds = 30 * 1000;
        /// <summary>
        /// IsAMListening changes only when a Play services task succeeds, so it stays unchanged
        /// while a request is pending or after it fails.
        /// </summary>
        public static bool IsAMListening = false;

        private ActivityRecognitionClient mActivityRecognitionClient;
        private Context mContext;

        public LocationActivityManager(Context context)
        {
            mContext = context;
            mActivityRecognitionClient = new ActivityRecognitionClient(mContext);
        }

        /// <summary>
        /// A new PendingIntent is built on each read. The same component, action and request code 0
        /// make it match the registered one, so RemoveActivityUpdates finds the subscription.
        /// </summary>
        private PendingIntent ActivityDetectionPendingIntent
        {
            get
            {
                var intent = new Intent(mContext, typeof(LocationForegroundService));
                intent.SetAction(AndroidConstants.ACTION_START_LOCATION_FG_SERVICE_ACCELEROMETER);

                return PendingIntent.GetService(mContext, 0, intent, PendingIntentFlags.UpdateCurrent);
            }
        }

        public void StartMotionUpdates()
        {
            var task = mActivityRecognitionClient.RequestActivityUpdates(DetectionIntervalInMilliseconds, ActivityDetectionPendingIntent);
            task.AddOnSuccessListener(new RequestOnSuccessListener());
            task.AddOnFailureListener(new RequestOnFailureListener());
        }

        public void StopMotionUpdates()
        {
            var task = mActivityRecognitionClient.RemoveActivityUpdates(ActivityDetectionPendingIntent);
            task.AddOnSuccessListener(new RemoveOnSuccessListener());
            task.AddOnFailureListener(new RemoveOnFailureListener());
        }
    }

    public class ActivityDetectionBroadcastReceiver : BroadcastReceiver
    {
        public Action<Context, Intent> OnReceiveImpl { set; get; }

        public override void OnReceive(Context context, Intent intent)
        {
            // OnReceiveImpl must be assigned before a broadcast arrives, because it is invoked
            // without a null check.
            OnReceiveImpl(context, intent);
        }
    }

    public class RequestOnSuccessListener : Java.Lang.Object, Android.Gms.Tasks.IOnSuccessListener
    {
        public void OnSuccess(Java.Lang.Object result)
        {
            LocationActivityManager.IsAMListening = true;
        }
    }
    public class RequestOnFailureListener : Java.Lang.Object, Android.Gms.Tasks.IOnFailureListener
    {
        public void OnFailure(Java.Lang.Exception e) { }
    }

    public class RemoveOnSuccessListener : Java.Lang.Object, Android.Gms.Tasks.IOnSuccessListener
    {
        public void OnSuccess(Java.Lang.Object result)
        {
            LocationActivityManager.IsAMListening = false;
        }
    }
    public class RemoveOnFailureListener : Java.Lang.Object, Android.Gms.Tasks.IOnFailureListener
    {
        public void OnFailure(Java.Lang.Exception e) { }
    }
}
