/*
 * Exercises the SDK's hybrid tracker service against the shared simulated tracker, extended here
 * with the action-state and safe-config characteristics. The constructor chains the earlier write
 * handler before Written, so every write reaches both the base simulator and this firmware model.
 * Written keeps per-test state in _zones, _ssid and _tokenReply, and answers safe-config commands
 * with notifications that echo the command byte. Each test connects through ConnectedTracker,
 * calls the Hybrid service and compares what comes back. The failure test swaps the write handler
 * so that most commands get no answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DalroTec;
using Xunit;

namespace TrackAndMonitor.Tests.Sdk
{
    public class HybridTrackerTests : SdkTest
    {
        /// <summary>
        /// Each safe zone payload, stored in the order written: the bytes after the 0x12 command
        /// byte. Command 0x10 lists them back in that order.
        /// </summary>
        private readonly List<byte[]> _zones = new List<byte[]>();
        /// <summary>
        /// Starts empty, so reading the SSID before any set replies with just [0x00, 0].
        /// </summary>
        private byte[] _ssid = new byte[0];
        /// <summary>
        /// Set by each test before it asks for the token. Command 0x07 notifies these bytes exactly
        /// as given, without the [command, status] prefix that Answer adds.
        /// </summary>
        private byte[] _tokenReply;

        public HybridTrackerTests()
        {
            // The action state starts at 0x10, which the first test reads back as
            // TrackerMode.NotConfigured.
            Tracker.Device.Characteristic(TrackerService, Constants.ELTERA_LOT_ACTION_STATE_CBC, new byte[] { 0x10 }, notify: true)
                .Characteristic(TrackerService, Constants.ELTERA_LOT_SAFE_CONFIG_CBC, notify: true);
            // The earlier handler is kept and called first, so writes the base simulator handles
            // still reach it.
            var written = Tracker.Device.OnWrite;
            Tracker.Device.OnWrite = (characteristic, value) =>
            {
                written(characteristic, value);
                Written(characteristic, value);
            };
        }

        private ILXHybridTrackerInfoService Hybrid => Sdk.HybridTrackerInfoService;

        /// <summary>The tracker's firmware: actions move its state; safe config commands answer [command, status, values].</summary>
        private void Written(string characteristic, byte[] value)
        {
            // Comparing parsed Guids makes the match independent of letter case in the UUID
            // strings.
            if (Guid.Parse(characteristic) == Guid.Parse(Constants.ELTERA_LOT_ACTION_STATE_CBC))
            {
                // Action bytes 16, 17 and 18 store states 0x10, 0x20 and 0x30. Writing 17, for
                // example, stores 0x20. Any other byte writes back the current state, so it stays
                // unchanged.
                var state = value[0] switch { 16 => 0x10, 17 => 0x20, 18 => 0x30, _ => Tracker.Device.Value(characteristic)[0] };
                Tracker.Device.SetValue(characteristic, new[] { (byte)state });
                return;
            }
            // Prefixes the command byte and a zero status. With _ssid set to "Home net", a 0x00
            // read gives [0x00, 0x00, 'H', 'o', ...].
            byte[] Answer(byte[] values = null) => new[] { value[0], (byte)0 }.Concat(values ?? new byte[0]).ToArray();
            void Reply(byte[] values = null) => Tracker.Device.Notify(characteristic, Answer(values));
            // A command not listed below gets no notification, so an SDK call that sends it waits
            // until its timeout.
            switch (value[0])
            {
                case 0x00: Reply(_ssid); break;
                // Stores every byte after the command byte, and a later 0x00 read returns them as
                // they are.
                case 0x01: _ssid = value[1..]; Reply(); break;
                case 0x02: Reply(); break;
                case 0x12: _zones.Add(value[1..]); Reply(); break;
                // One notification per zone, then a bare [0x10, 0] that ends the list, sent 50 ms
                // apart.
                case 0x10: Tracker.Device.NotifyInTurn(characteristic, _zones.Select(zone => Answer(zone)).Append(Answer()).ToArray()); break;
                case 0x07: Tracker.Device.Notify(characteristic, _tokenReply); break;
            }
        }

        [Fact]
        public async Task StateModeSafeZonesAndHomeWiFiAreSetAndRead()
        {
            var tracker = await ConnectedTracker();
            Assert.Equal(TrackerMode.NotConfigured, await Hybrid.GetMode(tracker));
            Assert.True(await Hybrid.SetMode(tracker, TrackerMode.Roaming));
            var state = await Hybrid.GetTrackerState(tracker);
            // After SetMode(Roaming), the tracker state reads as Roaming mode in the Passive
            // state.
            Assert.Equal((HybridTrackerMode.Roaming, HybridTrackerStates.Passive), (state.Mode, state.State));
            Assert.Equal(TrackerMode.Roaming, await Hybrid.GetMode(tracker));

            Assert.True(await Hybrid.AddSafeZone(tracker, "00-11-22-33-44-55"));
            Assert.True(await Hybrid.AddSafeZone(tracker, "66-77-88-99-AA-BB"));
            Assert.Equal(new[] { "00-11-22-33-44-55", "66-77-88-99-AA-BB" }, await Hybrid.GetSafeZones(tracker));

            Assert.True(await Hybrid.SetHomeWiFi(tracker, "Home net", "secret"));
            Assert.Equal("Home net", await Hybrid.GetHomeWiFiSSID(tracker));
        }

        [Fact]
        public async Task JwtTokenShowsItsFirstFourBytesAndAShortReplyIsAnError()
        {
            var tracker = await ConnectedTracker();
            // Status 0 and a little-endian length 0x012C (300), followed by five token bytes. Only
            // the first four bytes appear in the Token string.
            _tokenReply = new byte[] { 0x07, 0x00, 0x2C, 0x01, 0xAB, 0xCD, 0xEF, 0x01, 0x23 };
            var token = await Hybrid.GetJWTToked(tracker);
            Assert.Equal(("AB-CD-EF-01", 300), (token.Token, token.Length));

            // The length field says 2 and only two token bytes follow. The SDK turns this into
            // ("Error", 0).
            _tokenReply = new byte[] { 0x07, 0x00, 0x02, 0x00, 0xAB, 0xCD };
            token = await Hybrid.GetJWTToked(tracker);
            Assert.Equal(("Error", 0), (token.Token, token.Length));
            // A non-zero status byte (0x04) gives the "Not Set" token.
            _tokenReply = new byte[] { 0x07, 0x04 };
            Assert.Equal("Not Set", (await Hybrid.GetJWTToked(tracker)).Token);
        }

        [Fact]
        public async Task CommandsTheTrackerLeavesUnansweredGiveTheirFailureValues()
        {
            // A one-second info timeout keeps each unanswered call short.
            Constants.InfoTimeout = 1;
            Tracker.Device.Characteristic(TrackerService, Constants.ELTERA_LOT_BARRIS_GET_PARAM_CBC, notify: true);
            var written = Tracker.Device.OnWrite;
            // The tracker answers no parameter read, and never ends the zone list.
            Tracker.Device.OnWrite = (characteristic, value) =>
            {
                // Only safe-config writes other than the 0x10 list command reach the earlier
                // handlers. Writes to every other characteristic are dropped, and the zone list
                // never starts.
                if (Guid.Parse(characteristic) == Guid.Parse(Constants.ELTERA_LOT_SAFE_CONFIG_CBC) && value[0] != 0x10) written(characteristic, value);
            };
            var tracker = await ConnectedTracker();

            // Each unanswered call has its own failure result: 0 for the pause duration, null for
            // a one-byte token reply, null for zones, -1 for both voltages, a TimeoutException for
            // charge status, and false for the self-test.
            Assert.Equal(0, await Hybrid.GetPauseDurationInSeconds(tracker));
            _tokenReply = new byte[] { 0x07 };
            Assert.Null(await Hybrid.GetJWTToked(tracker));
            // WaitAsync bounds the wait to five seconds, so a zone list that never ends cannot
            // stall the test.
            Assert.Null(await Hybrid.GetSafeZones(tracker).WaitAsync(Wait));
            Assert.Equal(-1, await Hybrid.GetBatteryVoltage(tracker));
            Assert.Equal(-1, await Hybrid.GetRailVoltage(tracker));
            await Assert.ThrowsAsync<TimeoutException>(() => Hybrid.GetChargeStatus(tracker));
            Assert.False(await Hybrid.AccelerometerSelfTest(tracker));
        }

        [Fact]
        public async Task WiFiScanAndHomeWiFiValidationFailWhenTheLinkDrops()
        {
            Tracker.Device.Characteristic(TrackerService, Constants.ELTERA_LOT_WIFI_SCAN_CBC, notify: true);
            var written = Tracker.Device.OnWrite;
            Tracker.Device.OnWrite = (characteristic, value) =>
            {
                written(characteristic, value);
                if (Guid.Parse(characteristic) == Guid.Parse(Constants.ELTERA_LOT_WIFI_SCAN_CBC))
                {
                    // The scan completes, then the tracker drops the link before any result.
                    Tracker.Device.Notify(characteristic, new byte[] { 0x00 });
                    Tracker.Device.Disconnect();
                }
            };
            var tracker = await ConnectedTracker();

            // The scan notification arrives, but the link drops before any result, so the scan
            // returns null.
            Assert.Null(await Hybrid.WiFiScan(tracker).WaitAsync(Wait));
            // The SDK must first see the disconnection. Only then is ValidateHomeWiFi expected to
            // return false.
            await Eventually(() => !tracker.Connected);
            Assert.False(await Hybrid.ValidateHomeWiFi(tracker));
        }
    }
}
