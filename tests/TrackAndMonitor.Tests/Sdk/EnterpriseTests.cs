/*
 * Checks the SDK's enterprise tracker calls against SimulatedEnterprise. The simulation answers
 * from the values each test puts in Tracker.Status, its Histograms and its Console callback. The
 * constructor, run anew for each test, gives the SDK constants both key arguments as the same
 * phone key, and gives the simulation that key too.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DalroTec;
using Jallarel;
using Xunit;

namespace TrackAndMonitor.Tests.Sdk
{
    public class EnterpriseTests : SdkTest
    {
        private static readonly byte[] PhoneKey = Convert.FromHexString("C9AFA9D845BA75166B5C215767B1D6934E50C3DB36E89B127B8A622B120F6721");
        private readonly SimulatedEnterprise _enterprise;

        public EnterpriseTests()
        {
            Constants.SetAuthCommandECDHPrivateKey(PhoneKey, PhoneKey);
            _enterprise = new SimulatedEnterprise(Tracker, Constants, PhoneKey);
        }

        private ILXEnterpriseTrackerInfoService Enterprise => Sdk.EnterpriseTrackerInfoService;

        [Fact]
        public async Task StatsDeviceInformationAndAHistogramAreReadAndLedSettingsWritten()
        {
            // The eight stats get raw values 1, 11, 21 and so on up to 71, from 10 × i + 1. The
            // time-valued ones are expected back as that many seconds.
            var stats = new[] { StatusType.StatsRunTime, StatusType.StatsResetCount, StatusType.StatsBleConnectionCount, StatusType.StatsTimeSpentConnected,
                StatusType.StatsBleConnectionTimeoutCount, StatusType.StatsRemainAwakeTime, StatusType.StatsBleOtaCount, StatusType.StatsNvSaveCount };
            for (int i = 0; i < stats.Length; i++)
            {
                Tracker.Status[stats[i]] = BitConverter.GetBytes(10 * i + 1);
            }
            Tracker.Status[StatusType.DevicePropSerialNumber] = Encoding.UTF8.GetBytes("SN-9");
            Tracker.Status[StatusType.DevicePropHardwareVersion] = Encoding.UTF8.GetBytes("HW-3");
            Tracker.Status[StatusType.DevicePropFirmwareVersion] = Encoding.UTF8.GetBytes("2.0.1");
            Tracker.Status[StatusType.DevicePropModelNumber] = Encoding.UTF8.GetBytes("EX-1");
            Tracker.Status[StatusType.DevicePropBleAddress] = new byte[] { 0x66, 0x55, 0x44, 0x33, 0x22, 0x11 };
            Tracker.Status[StatusType.EnvironmentTemperature] = BitConverter.GetBytes(-153_000_000);
            Tracker.Status[StatusType.CellularImei] = Encoding.UTF8.GetBytes("356938035643809");
            Tracker.Status[StatusType.UiLedSettings] = new byte[0];
            // There are two buckets: 4 counts for -10 to 0 and 9 for 0 to 25. They are expected
            // back as padded text lines joined by a newline.
            _enterprise.Histograms[StatusType.EnvironmentTemperatureHistogram] = new[] { (4, (short)-10, (short)0), (9, (short)0, (short)25) };
            var tracker = await ConnectedTracker();

            var read = await Enterprise.ReadAllStats(tracker);
            Assert.Equal((TimeSpan.FromSeconds(1), 11, 21, TimeSpan.FromSeconds(31), 41, TimeSpan.FromSeconds(51), 61, 71),
                (read.RunTime, read.Count, read.LifetimeBleConnectionCount, read.TimeSpentConnected, read.LifetimeBleConnectionTimeoutCount,
                read.LifetimeRemainAwakeTime, read.LifetimeBleOtaCount, read.LifetimeNvSaveCount));
            var device = await Enterprise.ReadAllDeviceInformation(tracker);
            Assert.Equal(("SN-9", "HW-3", "2.0.1", "EX-1", Mac), (device.SerialNumber, device.HardwareVersion, device.FirmwareVersion, device.ModelNumber, device.BleAddress));
            Assert.Equal(25.5, await Enterprise.ReadCachedTemperatureDegreesC(tracker));
            Assert.Equal("356938035643809", await Enterprise.ReadCellularImei(tracker));

            var histogram = await Enterprise.ReadTemperatureHistogram(tracker);
            Assert.Equal("[    -10 -      0 °C]:          4\n[      0 -     25 °C]:          9", histogram.ToString());

            // The last write must carry colour 2, pattern 5 and 30 (hex 1E) after its leading
            // byte.
            Assert.True(await Enterprise.WriteLedSettings(tracker, new LedSetting { Colour = 2, Pattern = 5 }, 30));
            Assert.Equal("45-02-05-1E-00-00-00", BitConverter.ToString(Tracker.Device.Writes.Last().Value));
        }

        [Fact]
        public async Task ConsoleCommandsRunUnderSessionKeysAgreedOnce()
        {
            // The console answers version with two lines and anything else with ?, and the SDK
            // returns each answer split into lines.
            _enterprise.Console = command => command == "version" ? "fw 2.0.1\nbl 1.4" : "?";
            var tracker = await ConnectedTracker();

            Assert.Equal(new[] { "fw 2.0.1", "bl 1.4" }, await Enterprise.SendConsoleCommand(tracker, "version"));
            var keys = (ITrackerDeviceAuthSessionKeyCache)tracker;
            var encryptKey = keys.CachedCommandEncryptKey;
            Assert.Equal(32, encryptKey.Length);
            Assert.Equal(new[] { "?" }, await Enterprise.SendConsoleCommand(tracker, "status"));
            // The second command reuses the very same 32-byte encrypt key object, so the session
            // keys are agreed only once on this connection.
            Assert.Same(encryptKey, keys.CachedCommandEncryptKey);
        }
    }
}
