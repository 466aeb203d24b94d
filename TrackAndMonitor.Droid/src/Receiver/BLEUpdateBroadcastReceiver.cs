/*
 * Forwards Android O background BLE scan broadcasts to RequestLocationUpdatesService for
 * processing. A scan broadcast is dropped while AppContext.IsLocationCheckRunning is set, which
 * GPSStateChangeBroadcastReceiver raises when GPS goes off while the app is in the background.
 */
using System;
using Android.Content;
using Microsoft.AppCenter.Analytics;
using TrackAndMonitor.Droid.Helpers;
using TrackAndMonitor.Droid.Services;

namespace TrackAndMonitor.Droid.Receiver
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class BLEUpdateBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent?.Action == AndroidConstants.INTENT_ACTION_BLE_SCAN_ANDROID_O)
            {
                if (AppContext.IsLocationCheckRunning)
                {
                    Analytics.TrackEvent("BLEUpdateBroadcastReceiver : GPS_OFF", null);
                    return;
                }

                // The callback type extra defaults to -1 when it is absent, so broadcasts without
                // it are ignored.
                var callbackType = intent.GetIntExtra("android.bluetooth.le.extra.CALLBACK_TYPE", -1);
                if (callbackType != -1)
                {
                    Intent bleRequestIntent = new Intent(context, typeof(RequestLocationUpdatesService));
                    bleRequestIntent.SetAction(AndroidConstants.INTENT_ACTION_REPORT_BLE);
                    // The whole received intent, scan results included, travels as an extra, with
                    // the UTC tick count marking when it arrived.
                    bleRequestIntent.PutExtra(AndroidConstants.INTENT_BLE_SCAN_RESULTS, intent);
                    bleRequestIntent.PutExtra(AndroidConstants.INTENT_BLE_SCAN_DATETIME, DateTime.UtcNow.Ticks);

                    RequestLocationUpdatesService.EnqueueWork(context, bleRequestIntent);
                }  
            }
        }
    }
}
