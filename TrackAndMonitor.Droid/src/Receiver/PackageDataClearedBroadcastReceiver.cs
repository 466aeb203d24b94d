/*
 * Restores geofences after Google Play services data is cleared, by enqueueing a restore action on
 * RequestLocationUpdatesService. The filter also admits a quick-boot power-on action, but only the
 * data-cleared action is acted on.
 */
using Android.Content;
using Android.App;
using Android.Net;
using Microsoft.AppCenter.Analytics;
using TrackAndMonitor.Droid.Helpers;
using TrackAndMonitor.Droid.Services;

namespace TrackAndMonitor.Droid.Receiver
{
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { Intent.ActionPackageDataCleared, "android.intent.action.QUICKBOOT_POWERON" }, DataScheme = "package", DataPathPrefix = "com.google.android.gms")]
    public class PackageDataClearedBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var action = intent.Action;
            if (action == Intent.ActionPackageDataCleared)
            {
                Android.Net.Uri data = intent.Data;
                // The data URI reads package:com.google.android.gms only when the cleared package
                // is Google Play services; other packages are ignored.
                if(data.ToString().Equals("package:com.google.android.gms"))
                {
                   
                    //start in service and add restore goenfence action.
                    Intent restoreGoeIntent = new Intent(context, typeof(RequestLocationUpdatesService));
                    restoreGoeIntent.SetAction(AndroidConstants.INTENT_ACTION_RESTORE_GEOFENCE);
                    RequestLocationUpdatesService.EnqueueWork(context, restoreGoeIntent);
               }
            }
        }
    }
}
