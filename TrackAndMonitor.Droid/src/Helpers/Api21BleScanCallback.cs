/*
 * Adapts the platform BLE scan callback so each scan result is handed to a delegate supplied at
 * construction.
 */
using System;

namespace TrackAndMonitor.Droid.Helpers
{
    public class Api21BleScanCallback : Android.Bluetooth.LE.ScanCallback
    {
        
        Action<Android.Bluetooth.LE.ScanCallbackType, Android.Bluetooth.LE.ScanResult> _action;

        public Api21BleScanCallback(Action<Android.Bluetooth.LE.ScanCallbackType, Android.Bluetooth.LE.ScanResult> action)
        {
            _action = action;
        }

        //Callback when BLE fidning is success
        public override void OnScanResult(Android.Bluetooth.LE.ScanCallbackType callbackType, Android.Bluetooth.LE.ScanResult result)
        {
            base.OnScanResult(callbackType, result);
            // With a null delegate the result is dropped after the base call.
            _action?.Invoke(callbackType, result);
        }

    }
}
