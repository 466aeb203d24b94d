/*
 * Tests over-the-air firmware updates, using the example project's SimulatedDfu attached to the
 * simulated tracker. Each read of the Ota property reassigns the service callbacks, so step
 * reports, failures and progress are collected into the test's lists. The theory runs a full
 * update under both DFU profiles. The other tests check refusal on weak signal, failure on a
 * corrupt image, and version comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalroTec;
using SdkExample;
using Xunit;

namespace TrackAndMonitor.Tests.Sdk
{
    public class OtaTests : SdkTest
    {
        /// <summary>
        /// 500 bytes of varying content (i * 7, truncated to a byte), so a corrupted byte changes
        /// the image.
        /// </summary>
        private static readonly byte[] Image = Enumerable.Range(0, 500).Select(i => (byte)(i * 7)).ToArray();
        private readonly List<string> _reports = new List<string>();
        private readonly List<int> _progress = new List<int>();

        private ILXTrackerOTAService Ota
        {
            get
            {
                var ota = Sdk.OTAService;
                ota.OnOTAUpdate = (tracker, step, message) => _reports.Add($"{step}");
                ota.OnOTAFail = (tracker, step, message) => _reports.Add($"{step} failed");
                // Packs both numbers into one int. For example, 182_500 means 182 of 500 bytes
                // sent.
                ota.OnSendingImageProgress = (sent, total) => _progress.Add(sent * 1000 + total);
                return ota;
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task FirmwareIsSentValidatedAndActivatedOverTheTrackersDfuService(bool realtek)
        {
            // Passing OtaKey selects the Realtek profile. A null key gives the Zangor profile, as
            // the next assertion checks.
            var dfu = new SimulatedDfu(Tracker.Device, Constants, 1, realtek ? OtaKey : null);
            var tracker = await ConnectedTracker();
            Assert.Equal(realtek ? OtaProfile.RealtekDfuProfile : OtaProfile.ZangorDfuProfile, tracker.OtaProfile);

            // Builds a version 2 image for a device that starts at version 1.
            Assert.True(await Ota.StartOTA(tracker, new MemoryStream(SimulatedDfu.FirmwareFile(2, Image))));
            // Every step in LXTrackerOTASteps is reported once, in declaration order, with no
            // failure.
            Assert.Equal(Enum.GetNames<LXTrackerOTASteps>(), _reports);
            // The image goes out as 182, 182 and 136 bytes.
            Assert.Equal(new[] { 182_500, 364_500, 500_500 }, _progress);
            // Activation leaves the device at version 2 and ends the connection.
            await Eventually(() => dfu.Version == 2 && !tracker.Connected);
        }

        [Fact]
        public async Task AWeakSignalRefusesTheUpdateAndACorruptImageFailsValidation()
        {
            new SimulatedDfu(Tracker.Device, Constants, 1, OtaKey);
            var file = SimulatedDfu.FirmwareFile(2, Image);
            // At -70 dBm the pre-OTA checks throw before anything is written to the tracker.
            var tracker = await ConnectedTracker(rssi: -70);
            await Assert.ThrowsAsync<PreOtaChecksFailedException>(() => Ota.StartOTA(tracker, new MemoryStream(file)));
            Assert.Empty(Tracker.Device.Writes);

            // Hearing a -60 advert updates the tracker's RSSI. Awaiting UpdatedTracker makes sure
            // the update has landed before the next attempt.
            var updated = Next<ILXTracker>(handler => Sdk.UpdatedTracker += handler);
            Hear(Advert(0), -60);
            await updated;
            // Flipping every bit of one byte lets the image transfer but fails validation.
            file[100] ^= 0xFF;
            Assert.False(await Ota.StartOTA(tracker, new MemoryStream(file)));
            // The refused first attempt reported no step, so the list holds only the second
            // attempt, which fails at ValidateFW.
            Assert.Equal(new[] { "LoadFirmwareFile", "GetImageInfo", "StartDFU", "ReceiveFWImage", "ValidateFW failed" }, _reports);
        }

        /// <summary>
        /// Parts compare as numbers: 10 &gt; 9, so 1.10 is newer. "1.2" and "1.2.0" count as equal,
        /// so not newer. A lower first part is never newer.
        /// </summary>
        [Theory]
        [InlineData("1.9.5", "1.10", true)]
        [InlineData("1.2", "1.2.0", false)]
        [InlineData("2.0.1", "1.99", false)]
        public void VersionsCompareByNumberPartByPart(string current, string next, bool newer)
        {
            Assert.Equal(newer, Sdk.OTAService.IsNewerVersion(current, next));
        }
    }
}
