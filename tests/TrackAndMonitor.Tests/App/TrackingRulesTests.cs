using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidStub;
using DalroTec;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Managers;
using TrackAndMonitor.Managers.Bluetooth;
using TrackAndMonitor.Models.DB;
using Xunit;

namespace TrackAndMonitor.Tests.App
{
    public class TrackingRulesTests
    {
        [Fact]
        public void AnUploadKeepsTheOldestRowOfEachAddressAndMinuteSet()
        {
            var db = new DBManager(Path.Combine(Directory.CreateTempSubdirectory("db").FullName, "rows.db3"));
            // Newest first, as GetLatestTelemetryItemsByCount reads them.
            var rows = new List<TelemetryItem>
            {
                new TelemetryItem { ID = 4, AddressHash = "a", MinuteSet = 2 },
                new TelemetryItem { ID = 3, AddressHash = "b", MinuteSet = 1 },
                new TelemetryItem { ID = 2, AddressHash = "a", MinuteSet = 1 },
                new TelemetryItem { ID = 1, AddressHash = "a", MinuteSet = 1 }
            };
            // Rows are grouped by address hash and minute set, and the oldest row of each group is
            // kept. Set a/2 keeps 4, set a/1 keeps 1 over 2, and set b/1 keeps 3. The expected
            // order puts both a sets before b.
            Assert.Equal(new[] { 4, 1, 3 }, db.GetLatestFilteredTelemetryItemsByCount(rows).Select(r => r.ID));
        }

        [Fact]
        public async Task APurgeDeletesNothingWhileTheTableIsWellUnderTheLimit()
        {
            var db = new DBManager(Path.Combine(Directory.CreateTempSubdirectory("db").FullName, "rows.db3"));
            for (var i = 0; i < 3; i++)
                await db.SaveItemAsync(new TelemetryItem { AddressHash = "a", Data = "reading" });
            // With three rows and a limit of 1000, the purge removes nothing, so it returns 0 and
            // the count stays 3.
            Assert.Equal(0, await db.PurgeOldTelemetryItemsByCount(1000));
            Assert.Equal(3, await db.GetTelemetryCount());
        }

        [Fact]
        public void EqualReadingsAreStoredAsDifferentTextThatDecryptsWhileAnAddressEncryptsTheSameEachTime()
        {
            // SecureStorage needs the phone's data directory, so when no earlier test launched the
            // app, a temporary one is set here.
            if (Phone.Activity == null)
                Phone.DataDir = Directory.CreateTempSubdirectory("phone").FullName;
            var encryption = new DataEncryptionManager(new TrackAndMonitor.Droid.Services.SecureStorage());
            var reading = "{\"Macaddress\":\"11:22:33:44:55:66\",\"Latitude\":-33.86}";
            var first = encryption.EncryptAes(reading);
            var second = encryption.EncryptAes(reading);
            // Encrypting the same reading twice must give different leading 22 characters, yet
            // each result decrypts back to the reading.
            Assert.NotEqual(first.Substring(0, 22), second.Substring(0, 22));
            Assert.Equal(reading, encryption.DecryptAes(first));
            Assert.Equal(reading, encryption.DecryptAes(second));

            // With fixedIv the address gives the same text on both calls and still decrypts.
            var address = encryption.EncryptAes("11:22:33:44:55:66", fixedIv: true);
            Assert.Equal(address, encryption.EncryptAes("11:22:33:44:55:66", fixedIv: true));
            Assert.Equal("11:22:33:44:55:66", encryption.DecryptAes(address));
        }

        [Fact]
        public void TheTrackerManagerScansAgainWhenBluetoothIsBackOnAndAStoppedScanStaysStopped()
        {
            Phone.SetBluetooth(true);
            var manager = new BLETrackerManager();
            try
            {
                // After a Bluetooth off and on cycle, the shared CrossJallarel state must be back
                // at scanning. After StopScanning it must read PoweredOn instead.
                manager.StartScanning();
                Phone.SetBluetooth(false);
                Phone.Settle();
                Phone.SetBluetooth(true);
                Phone.Settle();
                Assert.Equal(AppBluetoothState.LXBluetoothTrackerStateScanning, Jallarel.CrossJallarel.Current.State);
                manager.StopScanning();
                Phone.Settle();
                Assert.Equal(AppBluetoothState.LXBluetoothTrackerStatePoweredOn, Jallarel.CrossJallarel.Current.State);
            }
            finally
            {
                // CrossJallarel.Current is shared across tests, so it is disposed and Bluetooth is
                // switched back on for whichever test runs next.
                Jallarel.CrossJallarel.Dispose();
                Phone.SetBluetooth(true);
                Phone.Settle();
            }
        }

        [Fact]
        public async Task InTheForegroundBluetoothOnStartsTheTrackerScanThatKeepsTrackersFoundAndBluetoothOffStopsIt()
        {
            if (Phone.Activity == null)
            {
                Phone.DataDir = Directory.CreateTempSubdirectory("phone").FullName;
                Phone.LaunchApp();
            }
            // The app in the foreground, past any screen an earlier start opened over it, with MainPage's filter.
            Phone.Settle(2000);
            while (Phone.Answer("Deny"))
                Phone.Settle();
            Assert.True(AppContext.IsNativeFG);
            AppContext.ELotPreferences.UuidFilterList = string.Join(",", Settings.UUIDDefaultList);
            // Bluetooth is off before the manager exists, so switching it on afterwards is what
            // starts the scan.
            Phone.SetBluetooth(false);
            Phone.Settle();
            var manager = new BluetoothManager();
            try
            {
                Phone.SetBluetooth(true);
                Phone.Settle();
                Assert.True(manager.IsScanning());
                Phone.Advertise("11:22:33:44:55:66", -61, Convert.FromHexString("380622665544332211C0000002"), "0000FE00-0000-1000-8000-00805F9B34FB");
                // The advert reaches the manager asynchronously. The test therefore polls up to
                // 100 times at 20 ms, about two seconds, before expecting exactly one tracker with
                // this address.
                for (var i = 0; i < 100 && manager.ObservedTrackers.Count == 0; i++)
                    await Task.Delay(20);
                Assert.Equal("11:22:33:44:55:66", Assert.Single(manager.ObservedTrackers).Tracker.Mac);

                Phone.SetBluetooth(false);
                Phone.Settle();
                // Turning Bluetooth off must both stop the scan and clear the trackers already
                // found.
                Assert.False(manager.IsScanning());
                Assert.Empty(manager.ObservedTrackers);
            }
            finally
            {
                // The manager's event handlers are unwired and the shared scan is stopped, so
                // nothing from this test reacts to later adverts.
                manager.UnWireTrackerEvents();
                Jallarel.CrossJallarel.Current.StopScan(true);
                Phone.SetBluetooth(true);
                Phone.Settle();
            }
        }
    }
}
