/*
 * Answers boot and quick-boot broadcasts by queuing the app's tracking listeners again, then
 * sending a restore-geofence job to RequestLocationUpdatesService.
 */
using Android.Content;
using Android.App;
using Android.Gms.Location;
using Android.Util;
using TrackAndMonitor.Droid.Helpers;
using TrackAndMonitor.Droid.Services;

namespace TrackAndMonitor.Droid.Receiver
{
    /// <summary>
    /// Exported so the system can deliver boot broadcasts; a sender must hold the boot-completed
    /// permission.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true, Permission = Android.Manifest.Permission.ReceiveBootCompleted)]
    [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED", "android.intent.action.REBOOT", "android.intent.action.QUICKBOOT_POWERON"})]
    public class RebootReceiver : BroadcastReceiver
    {
        // The action is only logged, so each of the three filtered actions runs the same steps.
        public override void OnReceive(Context context, Intent intent)
        {
            Log.Debug(AndroidConstants.AndroidLogTag, "BootReceiver : onReceive : " + intent.Action);
            // Listeners are queued again and geofences restored after boot, because alarms and
            // geofences do not survive a restart.
            BackgroundTrackingUtil.Instance.EnqueueLOTListeners(context);

            // This is the same restore-geofence work that the package-data-cleared receiver
            // queues.
            Intent restoreGeofenceIntent = new Intent(context, typeof(RequestLocationUpdatesService));
            restoreGeofenceIntent.SetAction(AndroidConstants.INTENT_ACTION_RESTORE_GEOFENCE);
            RequestLocationUpdatesService.EnqueueWork(context, restoreGeofenceIntent);
        }
    }
}
