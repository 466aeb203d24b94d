/*
 * Tests the SDK's Nortenor service against a BLE device built straight on the phone stub rather
 * than on the shared simulated tracker. The constructor defines the IMEI, WiFi scan, button press
 * and battery characteristics. It also makes any write answer with the same two scan notifications
 * on the written characteristic. ConnectedNortenorTracker scans, advertises under the Nortenor
 * service UUID and connects, and the tests then read values or push notifications through _device.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AndroidStub;
using DalroTec;
using Xunit;

namespace TrackAndMonitor.Tests.Sdk
{
    public class NortenorTrackerTests : SdkTest
    {
        /// <summary>
        /// Kept so that tests can push notifications to the SDK after connecting.
        /// </summary>
        private readonly BleDevice _device;

        public NortenorTrackerTests()
        {
            var service = Constants.CATM1_NORTENOR_SVC_UUID;
            // The IMEI is stored as UTF-8 text, the button press count starts as four zero bytes,
            // and the battery characteristic holds the single byte 87 under its own service.
            _device = Phone.AddBleDevice(Mac, "Nortenor")
                .Characteristic(service, Constants.CATM1_NORTENOR_IMEI_CBC, Encoding.UTF8.GetBytes("356938035643809"))
                .Characteristic(service, Constants.CATM1_NORTENOR_WIFI_SCAN_CBC, notify: true)
                .Characteristic(service, Constants.ELTERA_LOT_BUTTONPRESS_CBC, new byte[4], notify: true)
                .Characteristic(Constants.CATM1_NORTENOR_BATTERY_INFO_SVC_UUID, Constants.CATM1_NORTENOR_BATTERY_INFO_PERCENTAGE_CBC, new byte[] { 87 });
            // A scan sends each network in two parts: [odd index, BSSID, channel and flags, RSSI, SSID start], then [index + 1, SSID rest].
            _device.OnWrite = (characteristic, value) => _device.NotifyInTurn(characteristic,
                new byte[] { 1, 0x00, 0x11, 0x22, 0x33, 0x44, 0x55, 0x16, 0xC4 }.Concat(Encoding.UTF8.GetBytes("Office")).ToArray(),
                new byte[] { 2 }.Concat(Encoding.UTF8.GetBytes("-Guest-5G")).ToArray());
        }

        private INortenorBluetoothTrackerInfoService Nortenor => Sdk.NortenorBluetoothTrackerInfoService;

        /// <summary>
        /// Subscribes to FindTracker before starting the scan, so the advert heard next cannot be
        /// missed.
        /// </summary>
        private async Task<ILXTracker> ConnectedNortenorTracker()
        {
            var found = Next<ILXTracker>(handler => Sdk.FindTracker += handler);
            Sdk.StartScan();
            // Advertises with the Nortenor service UUID instead of the default tracker service
            // that Hear uses.
            Phone.Advertise(Mac, -60, Advert(0), Constants.ELTERA_LOT_UUID_NORTENOR);
            var tracker = await found;
            Assert.True(await Sdk.ConnectToTracker(tracker));
            return tracker;
        }

        [Fact]
        public async Task ImeiBatteryAndAWiFiScanAreRead()
        {
            // Gives this connection 15 seconds, instead of the 10-second default in TestConstants.
            Constants.ConnectTimeout = 15;
            var tracker = await ConnectedNortenorTracker();
            Assert.Equal("356938035643809", await Nortenor.GetImei(tracker));
            Assert.Equal(87, await Nortenor.GetBatteryInformation(tracker));

            // The two notifications are joined into a single network.
            var network = Assert.Single(await Nortenor.WiFiScan(tracker));
            // 0xC4 read as a signed byte is -60. The SSID is "Office" followed by "-Guest-5G".
            // Channel 6 and the secure flag are expected from the 0x16 byte.
            Assert.Equal(("00-11-22-33-44-55", "Office-Guest-5G", 6, true, -60), (network.BSSID, network.SSID, network.Channel, network.IsSecure, network.Rssi));
        }

        [Fact]
        public async Task ButtonPressNotificationsReachTheApp()
        {
            var tracker = await ConnectedNortenorTracker();
            // Enabling the notification returns its result directly, with nothing to await.
            Assert.True(Nortenor.EnableButtonPressNotify(tracker, true));
            var pressed = Next<ILXTracker>(handler => Sdk.ButtonPressedFromTracker += handler);
            // A four-byte count of 4, which the SDK reports as the tracker's ButtonPresses.
            _device.Notify(Constants.ELTERA_LOT_BUTTONPRESS_CBC, BitConverter.GetBytes(4));
            Assert.Equal(4, (await pressed).ButtonPresses);
        }
    }
}
