/*
 * Tests the SDK's basic tracker info service against the shared simulated tracker: the buzzer,
 * counters, device and battery details, and the patch version read through status values. Values
 * are stored on the simulated device before connecting, then read through Info. Two tests starve
 * the SDK of an answer, by blocking a read or dropping write handling, to check its failure
 * results.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalroTec;
using Jallarel;
using Xunit;

namespace TrackAndMonitor.Tests.Sdk
{
    public class TrackerInfoTests : SdkTest
    {
        [Fact]
        public async Task BuzzerPlaysWithPeriodThenTuneAndReportsTuneChanges()
        {
            var tracker = await ConnectedTracker();
            Assert.True(await Info.SetPlayBuzzer(tracker, 3, 1000));
            // The period 1000 is written first as two little-endian bytes (E8-03), then the tune
            // as one byte.
            Assert.Equal(new[] { "E8-03", "03" }, Tracker.Device.Writes.Select(w => BitConverter.ToString(w.Value)));
            Assert.Equal((3, 1000), (await Info.GetBuzzerTune(tracker), await Info.GetBuzzerPeriod(tracker)));
            // A negative period is refused.
            Assert.False(await Info.SetPlayBuzzer(tracker, 3, -1));

            // Enabling and subscribing happen together inside Next, and the enable call must
            // succeed.
            var tune = Next<int>(handler => Assert.True(Info.SetBuzzerTuneNotifyCallBack(tracker, true, handler)));
            Tracker.Device.Notify(Constants.ELTERA_LOT_BUZZERTUNE_CBC, new byte[] { 5 });
            Assert.Equal(5, await tune);
        }

        [Fact]
        public async Task CountersAndButtonPressesAreRead()
        {
            var values = new[] { Constants.ELTERA_LOT_BUTTONPRESS_CBC, Constants.ELTERA_LOT_BUZZERPLAYCOUNT_CBC, Constants.ELTERA_LOT_BUZZERPLAYDURATION_CBC,
                Constants.ELTERA_LOT_TOTALAWAKEDURATION_CBC, Constants.ELTERA_LOT_CONNECTIONCOUNT_CBC, Constants.ELTERA_LOT_TOTALCONNECTDURATION_CBC };
            for (int i = 0; i < values.Length; i++)
            {
                // Each counter is stored as 1000 * i + 2 before connecting, giving 2, 1002, ...,
                // 5002.
                Tracker.Device.SetValue(values[i], BitConverter.GetBytes(1000 * i + 2));
            }
            var tracker = await ConnectedTracker();
            Assert.Equal(new[] { 2, 1002, 2002, 3002, 4002, 5002 }, new[]
            {
                await Info.GetButtonPressCount(tracker), await Info.GetBuzzerPlayCount(tracker), await Info.GetBuzzerPlayDuration(tracker),
                await Info.GetTotalAwakeDuration(tracker), await Info.GetConnectionCount(tracker), await Info.GetTotalConnectionDuration(tracker)
            });

            Assert.True(Info.EnableButtonPressNotify(tracker, true));
            var pressed = Next<ILXTracker>(handler => Sdk.ButtonPressedFromTracker += handler);
            Tracker.PressButton();
            // The press raises the count stored earlier from 2 to 3.
            Assert.Equal(3, (await pressed).ButtonPresses);
        }

        [Fact]
        public async Task ButtonPressNotifyFailsWhenTheLinkDropsMeanwhile()
        {
            // A one-second info timeout lets the unanswered descriptor write fail quickly.
            Constants.InfoTimeout = 1;
            var tracker = await ConnectedTracker();
            using var busy = new ManualResetEventSlim();
            // The tracker leaves while the phone is still answering a read, so the descriptor write gets no answer.
            Tracker.Device.OnRead = _ => { busy.Wait(); Tracker.Device.Disconnect(); };
            // Started but not awaited, so the read stays pending while enabling begins.
            _ = Info.GetButtonPressCount(tracker);
            var enabling = Task.Run(() => Info.EnableButtonPressNotify(tracker, true));
            // Gives EnableButtonPressNotify time to start before the read is released.
            await Task.Delay(200);
            busy.Set();
            Assert.False(await enabling.WaitAsync(Wait));
        }

        [Fact]
        public async Task DeviceAndBatteryInformationAreRead()
        {
            Tracker.Device.SetValue(Constants.DEVICE_INFO_SERIAL_CBC, Encoding.UTF8.GetBytes("SN-7"));
            Tracker.Device.SetValue(Constants.DEVICE_INFO_HARDWARE_VERSION_CBC, Encoding.UTF8.GetBytes("HW-2"));
            Tracker.Device.SetValue(Constants.FIRMWARE_REVISION_CBC_UUID, Encoding.UTF8.GetBytes("1.2.3"));
            // The battery percentage is stored as text and comes back as the string "64".
            Tracker.Device.SetValue(Constants.BATTERY_INFO_PERCENTAGE_CBC, Encoding.UTF8.GetBytes("64"));
            // The patch version is read from the tracker's status values, here the short 7.
            Tracker.Status[StatusType.DevicePropPatchVersion] = BitConverter.GetBytes((short)7);
            var tracker = await ConnectedTracker();

            var device = await Info.GetDeviceInformation(tracker);
            Assert.Equal(("SN-7", "HW-2"), (device.SerialNumber, device.HardwareVersion));
            Assert.Equal("64", (await Info.GetBatteryInformation(tracker)).Percentage);
            Assert.Equal("1.2.3", await Info.GetFirmwareRevision(tracker));
            Assert.Equal(7, await Info.GetPatchVersion(tracker));
        }

        [Fact]
        public async Task AStatusRequestTheTrackerDoesNotAnswerTimesOut()
        {
            Constants.InfoTimeout = 1;
            var tracker = await ConnectedTracker();
            // Removing the write handler leaves status requests unanswered, so the read times out
            // after one second.
            Tracker.Device.OnWrite = null;
            await Assert.ThrowsAsync<TimeoutException>(() => Info.GetPatchVersion(tracker));
        }
    }
}
