/*
 * Base for the SDK tests. xUnit builds a new instance for each test, so every test gets Bluetooth
 * switched on, the SDK from CrossJallarel.Current configured with fresh TestConstants, and a new
 * simulated tracker. Dispose stops scanning and disposes the SDK. The helpers build on one
 * another: Advert makes advert bytes, Hear broadcasts them, Next turns one event into a timed
 * task, FoundTracker combines the three, and ConnectedTracker then connects. Eventually polls a
 * condition for up to the same five seconds.
 */
using System;
using System.Threading.Tasks;
using AndroidStub;
using DalroTec;
using Jallarel;
using SdkExample;
using Xunit;

namespace TrackAndMonitor.Tests.Sdk
{
    /// <summary>
    /// An app using the SDK through CrossJallarel.Current, with a tracker (the example's
    /// SimulatedTracker) within the phone's reach.
    /// </summary>
    public abstract class SdkTest : IDisposable
    {
        /// <summary>
        /// The address that Advert writes by default, least significant byte first.
        /// </summary>
        protected const string Mac = "11:22:33:44:55:66";
        /// <summary>
        /// ProjectKey and DeviceKey go to both TestConstants and SimulatedTracker, so the SDK and
        /// the tracker share them.
        /// </summary>
        protected const string ProjectKey = "000102030405060708090A0B0C0D0E0F101112131415161718191A1B1C1D1E1F";
        protected const string DeviceKey = "F0E0D0C0B0A090807060504030201000FFEEDDCCBBAA99887766554433221100";
        protected const string OtaKey = "8899AABBCCDDEEFF0011223344556677FFEEDDCCBBAA99887766554433221100";
        protected const string TrackerService = "0000FE00-0000-1000-8000-00805F9B34FB";
        /// <summary>
        /// Bounds every awaited event in Next and the polling in Eventually.
        /// </summary>
        protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        protected readonly TestConstants Constants = new TestConstants();
        protected readonly ILXTrackerBasicService Sdk;
        protected SimulatedTracker Tracker;

        protected SdkTest()
        {
            // Switched on for each test, because some tests turn Bluetooth off on the shared
            // Phone.
            Phone.SetBluetooth(true);
            Sdk = CrossJallarel.Current;
            Sdk.ConstantsConfig = Constants;
            Tracker = new SimulatedTracker(Mac, "Tag", Constants, ProjectKey, DeviceKey);
        }

        protected ILXBluetoothTrackerInfoService Info => Sdk.BluetoothTrackerInfoService;

        /// <summary>A legacy advert: button presses, battery (0-15), the optional error flags; address 11:22:33:44:55:66 unless given.</summary>
        protected static byte[] Advert(int presses, int battery = 12, byte? flags = null, byte address = 0)
        {
            // Fields in order: 16 bits of 0x0638, 5 bits set to 2 when flags follow and 1
            // otherwise, 3 bits of 1, then six address bytes.
            var advert = new AdvertWriter().Bits(0x0638, 16).Bits(flags == null ? 1UL : 2UL, 5).Bits(1, 3);
            advert = address == 0 ? advert.Address(0x66, 0x55, 0x44, 0x33, 0x22, 0x11) : advert.Address(address, address, address, address, address, address);
            // A zero bit, 3 bits of presses and 4 bits of battery. Presses therefore range 0-7 and
            // battery 0-15.
            advert.Bits(0, 1).Bits((ulong)presses, 3).Bits((ulong)battery, 4);
            return (flags == null ? advert : advert.Bits(flags.Value, 8)).ToArray();
        }

        protected static void Hear(byte[] advert, int rssi = -60, string mac = Mac) => Phone.Advertise(mac, rssi, advert, TrackerService);

        protected static Task<T> Next<T>(Action<Action<T>> subscribe)
        {
            // Continuations run asynchronously, so test code awaiting the task never runs inside
            // the SDK's event call.
            var next = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // TrySetResult keeps only the first value, so later raises of the event are ignored.
            // The handler is never unsubscribed.
            subscribe(value => next.TrySetResult(value));
            // Throws TimeoutException if the event does not arrive within five seconds.
            return next.Task.WaitAsync(Wait);
        }

        /// <summary>Scans until the tracker's advert is heard.</summary>
        protected async Task<ILXTracker> FoundTracker(int rssi = -60, byte address = 0, string mac = Mac)
        {
            // Subscribes before scanning and advertising, so the FindTracker event cannot be
            // missed.
            var found = Next<ILXTracker>(handler => Sdk.FindTracker += handler);
            Sdk.StartScan();
            Hear(Advert(0, address: address), rssi, mac);
            return await found;
        }

        protected async Task<ILXTracker> ConnectedTracker(int rssi = -60)
        {
            var tracker = await FoundTracker(rssi);
            Assert.True(await Sdk.ConnectToTracker(tracker));
            return tracker;
        }

        protected static async Task Eventually(Func<bool> condition)
        {
            // Polls every 20 ms, about 250 times within five seconds. The final assertion fails
            // the test if the condition never held.
            for (var waited = TimeSpan.Zero; !condition() && waited < Wait; waited += TimeSpan.FromMilliseconds(20))
            {
                await Task.Delay(20);
            }
            Assert.True(condition());
        }

        public void Dispose()
        {
            // Passing true also clears the found trackers.
            Sdk.StopScan(true);
            CrossJallarel.Dispose();
        }

        protected class TestConstants : ExampleConstants
        {
            public TestConstants() : base(ProjectKey, DeviceKey, OtaKey)
            {
            }

            /// <summary>
            /// Tests may lower this and ConnectTimeout after construction. The overrides below read
            /// them on every call, so the new values take effect.
            /// </summary>
            public int InfoTimeout { get; set; } = 3;

            public int ConnectTimeout { get; set; } = 10;

            public override int InfoAPITimeOutInSeconds => InfoTimeout;

            public override int ConnectionTimeOutInSeconds => ConnectTimeout;
        }
    }
}
