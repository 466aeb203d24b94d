/*
 * Tests scanning: finding trackers from adverts, updating them from later adverts, and reporting
 * Bluetooth power state and permission checks. Each test subscribes to an SDK event through Next
 * before doing what raises it, then awaits the result. Adverts come from SdkTest's Advert and
 * Hear. Bluetooth power and system features are changed on the shared Phone stub, and the
 * permission test restores what it changes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using AndroidStub;
using DalroTec;
using Plugin.CurrentActivity;
using Xunit;

namespace TrackAndMonitor.Tests.Sdk
{
    public class ScanningTests : SdkTest
    {
        [Fact]
        public async Task ScanFindsTheTrackerThenReportsUpdatesAndButtonPresses()
        {
            var found = Next<ILXTracker>(handler => Sdk.FindTracker += handler);
            Sdk.StartScan();
            Assert.Equal(AppBluetoothState.LXBluetoothTrackerStateScanning, Sdk.State);
            // Only adverts listing a tracker service pass the scan's filters.
            Phone.Advertise(Mac, -70, Advert(0));
            // Hear advertises under the tracker service, so this is the advert that finds the
            // tracker at -61.
            Hear(Advert(0), -61);
            var tracker = await found;
            // Advert(0) carries the default battery value 12, which reads as 80. Later adverts
            // show the same scale: 6 reads as 40 and 3 as 20.
            Assert.Equal((Mac, "Tag", -61, 80, TrackerType.BluetoothTracker), (tracker.Mac, tracker.Name, tracker.Rssi, tracker.BatteryLevel, tracker.TrackerType));
            Assert.Equal(Constants.ELTERA_LOT_UUID_LX_0, tracker.TrackerServiceUUID);

            var updated = Next<ILXTracker>(handler => Sdk.UpdatedTracker += handler);
            var pressed = Next<ILXTracker>(handler => Sdk.ButtonPressedFromTracker += handler);
            // Both events are subscribed before this advert. One press and battery 6 raise both of
            // them on the same tracker object.
            Hear(Advert(1, battery: 6), -55);
            Assert.Same(tracker, await pressed);
            Assert.Same(tracker, await updated);
            // Two adverts have been counted, so the earlier advert without the service was not
            // counted.
            Assert.Equal((-55, 40, 1, 2), (tracker.Rssi, tracker.BatteryLevel, tracker.ButtonPresses, tracker.ReceivedAdvertismentCount));
            Assert.Same(tracker, Assert.Single(Sdk.TrackersFound));

            // Stopping with true also clears the found list, as the last assertion checks.
            Sdk.StopScan(true);
            Assert.Equal(AppBluetoothState.LXBluetoothTrackerStatePoweredOn, Sdk.State);
            Assert.Empty(Sdk.TrackersFound);
        }

        [Fact]
        public async Task ErrorFlagsComeFromTheAdvertAndAShortAdvertKeepsThem()
        {
            var found = Next<ILXTracker>(handler => Sdk.FindTracker += handler);
            Sdk.StartScan();
            // A flags byte of 0x09 is reported as WiFiConnection together with OverTemperature.
            Hear(Advert(0, flags: 0x09));
            var tracker = await found;
            Assert.Equal(TrackerErrorFlags.WiFiConnection | TrackerErrorFlags.OverTemperature, tracker.ErrorFlags);

            var updated = Next<ILXTracker>(handler => Sdk.UpdatedTracker += handler);
            // Without flags, Advert omits the final flags byte. The battery updates to 20 and the
            // earlier flags stay.
            Hear(Advert(0, battery: 3));
            await updated;
            Assert.Equal((20, TrackerErrorFlags.WiFiConnection | TrackerErrorFlags.OverTemperature), (tracker.BatteryLevel, tracker.ErrorFlags));
        }

        [Fact]
        public async Task BluetoothOffAndOnAreReportedAndNoScanStartsWhileOff()
        {
            var off = Next<AppBluetoothState>(handler => Sdk.BluetoothStateChanged += handler);
            Phone.SetBluetooth(false);
            Assert.Equal(AppBluetoothState.LXBluetoothTrackerStatePoweredOff, await off);
            // Starting a scan while Bluetooth is off leaves the state at PoweredOff.
            Sdk.StartScan();
            Assert.Equal(AppBluetoothState.LXBluetoothTrackerStatePoweredOff, Sdk.State);

            var on = Next<AppBluetoothState>(handler => Sdk.BluetoothStateChanged += handler);
            Phone.SetBluetooth(true);
            Assert.Equal(AppBluetoothState.LXBluetoothTrackerStatePoweredOn, await on);
            Assert.Equal(AppBluetoothState.LXBluetoothTrackerStatePoweredOn, Sdk.State);
        }

        [Fact]
        public void CheckPermissionAsksToEnableBluetoothAndNeedsBluetoothLe()
        {
            // Captures what the phone stub shows, and gives CheckPermission a current Activity to
            // show it from.
            var shown = new StringWriter();
            var screen = Phone.Out;
            Phone.Out = shown;
            CrossCurrentActivity.Current.Activity = new Activity();
            try
            {
                Assert.True(Sdk.CheckPermission());
                Assert.Equal("", shown.ToString());

                Phone.SetBluetooth(false);
                // With Bluetooth off the check still passes, but it shows a request to enable the
                // adapter.
                Assert.True(Sdk.CheckPermission());
                Assert.Contains("android.bluetooth.adapter.action.REQUEST_ENABLE", shown.ToString());

                Phone.SystemFeatures.Remove("android.hardware.bluetooth_le");
                // Without the Bluetooth LE feature the check fails.
                Assert.False(Sdk.CheckPermission());
            }
            finally
            {
                // Phone is static, so the feature and output writer are restored for the tests
                // that follow.
                Phone.SystemFeatures.Add("android.hardware.bluetooth_le");
                Phone.Out = screen;
            }
        }
    }
}
