/*
 * Runs the SDK's connect, authenticate, disconnect and tracker command calls against the simulated
 * tracker that SdkTest supplies. The tests change the shared Constants timeouts and the device's
 * write handling to force the failure paths.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalroTec;
using SdkExample;
using Xunit;

namespace TrackAndMonitor.Tests.Sdk
{
    public class ConnectionTests : SdkTest
    {
        /// <summary>
        /// The simulated tracker built with this key, rather than the project key, is expected to
        /// fail authentication.
        /// </summary>
        private const string OtherKey = "00112233445566778899AABBCCDDEEFF00112233445566778899AABBCCDDEEFF";

        [Fact]
        public async Task ConnectAuthenticateAndDisconnect()
        {
            var tracker = await ConnectedTracker();
            Assert.True(tracker.Connected);
            Assert.Equal(OtaProfile.RealtekDfuProfile, tracker.OtaProfile);
            Assert.True(await Info.AuthenticateTracker(tracker));

            Assert.True(await Sdk.DisconnectFromTracker(tracker));
            Assert.False(tracker.Connected);
            Assert.False(Tracker.Device.Connected);
        }

        [Fact]
        public async Task AuthenticationFailsForAnotherKeyAndForNoAnswer()
        {
            Tracker = new SimulatedTracker(Mac, "Tag", Constants, ProjectKey, OtherKey);
            // A timeout of 1 ends the unanswered second attempt. Clearing OnWrite leaves the
            // device silent, so authentication fails for no answer as well as for a wrong key.
            Constants.InfoTimeout = 1;
            var tracker = await ConnectedTracker();
            Assert.False(await Info.AuthenticateTracker(tracker));

            Tracker.Device.OnWrite = null;
            Assert.False(await Info.AuthenticateTracker(tracker));
        }

        [Fact]
        public async Task ConnectGivesUpAtTheTimeoutAndMinusOneWaitsWithoutLimit()
        {
            Constants.ConnectTimeout = 1;
            // With a timeout of 1, connecting to a tracker found at another address returns false.
            // With -1, the connect to the simulated tracker succeeds.
            var away = await FoundTracker(address: 0xAA, mac: "AA:AA:AA:AA:AA:AA");
            Assert.False(await Sdk.ConnectToTracker(away));
            Assert.False(away.Connected);

            Constants.ConnectTimeout = -1;
            var tracker = await FoundTracker();
            Assert.True(await Sdk.ConnectToTracker(tracker));
            Assert.True(await Sdk.DisconnectFromTracker(tracker));
            Assert.False(Tracker.Device.Connected);
        }

        [Fact]
        public async Task TokenCommandsReachTheTrackerAndOtaModeNeedsAStrongSignal()
        {
            var tracker = await ConnectedTracker(rssi: -70);
            var token = await Info.GetAuthenticatedToken(tracker);
            Assert.Equal(Convert.ToHexString(Tracker.Device.Value(Constants.ELTERA_LOT_SECURECOMMAND_CBC)), token);
            // At -70 the pre-OTA checks throw and nothing is written. Once an advert at -60 has
            // updated the tracker, OTA mode is accepted.
            await Assert.ThrowsAsync<PreOtaChecksFailedException>(() => Info.GoToOTAMode(tracker, token));
            Assert.Empty(Tracker.Device.Writes);

            var updated = Next<ILXTracker>(handler => Sdk.UpdatedTracker += handler);
            Hear(Advert(0), -60);
            await updated;
            Assert.True(await Info.GoToOTAMode(tracker, token));
            // Commands reach the simulation asynchronously, so each one is awaited with Eventually
            // before the next. They end up as 0100, 0200 and 0300 in order.
            await Eventually(() => Tracker.Commands.Count == 1);
            Assert.True(await Info.PerformFactoryReset(tracker));
            await Eventually(() => Tracker.Commands.Count == 2);
            Assert.True(await Info.GotoShippingMode(tracker));
            await Eventually(() => Tracker.Commands.Count == 3);
            Assert.Equal(new[] { "0100", "0200", "0300" }, Tracker.Commands.ToArray());
        }
    }
}
