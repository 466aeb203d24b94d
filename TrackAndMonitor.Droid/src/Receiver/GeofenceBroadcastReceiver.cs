using Android.Content;
using TrackAndMonitor.Droid.Services;

namespace TrackAndMonitor.Droid.Receiver
{
    /// <summary>
    /// Receives the geofence transitions sent to the PendingIntent of GeofenceServiceManager and hands them
    /// to GeofenceTransitionsJobIntentService.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class GeofenceBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            GeofenceTransitionsJobIntentService.EnqueueWork(context, intent);
        }
    }
}
