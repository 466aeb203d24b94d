using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using SQLite;
using TrackAndMonitor.Models;
using TrackAndMonitor.Models.DB;
using Xunit;

namespace TrackAndMonitor.Tests.App
{
    /// <summary>
    /// The background jobs of the app on the phone stand-in, started as the app starts them and driven by the
    /// phone's events. API 25 phones scan by callback; from API 26 the scan reaches a receiver by PendingIntent.
    /// </summary>
    public class BackgroundTests
    {
        /// <summary>
        /// OtherAdvert differs from Advert in its address, the number after the address and its
        /// payload, so the two count as separate trackers.
        /// </summary>
        private const string Advert = "advert 11:22:33:44:55:66 -61 380622665544332211C0000002 0000FE00-0000-1000-8000-00805F9B34FB";
        private const string OtherAdvert = "advert 11:22:33:44:55:77 -50 380622775544332211C0000002 0000FE00-0000-1000-8000-00805F9B34FB";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh folder, and both
        /// the phone process and Db use that folder.
        /// </summary>
        private readonly string _dataDir = Directory.CreateTempSubdirectory("phone").FullName;

        /// <summary>The app on the backend at url, past the battery prompt, on MainPage.</summary>
        private PhoneProcess StartApp(string url, int sdkInt = 33)
        {
            // Tests that pass 25 take the callback scan path; the default of 33 takes the
            // PendingIntent path.
            var phone = PhoneProcess.StartPhone(_dataDir, sdkInt);
            phone.Send($"type {url}");
            phone.Send("tap Go");
            phone.WaitFor("REQUEST_IGNORE_BATTERY_OPTIMIZATIONS");
            phone.Send("answer Allow");
            return phone;
        }

        /// <summary>Waits until the phone has handled the lines sent so far.</summary>
        private static void Sync(PhoneProcess phone)
        {
            phone.Send("screen");
            // WaitFor also moves the read mark past this reply, so later Unread calls see only
            // lines printed after it.
            phone.WaitFor("^screen: ");
        }

        /// <summary>The telemetry rows in the app's SQLite database.</summary>
        private int Rows() => Db(db => db.Table<TelemetryItem>().Count());

        private T Db<T>(Func<SQLiteConnection, T> read)
        {
            // Each call opens a new connection and disposes it at once, so the file is not held
            // open between checks while the app writes to it.
            using (var db = new SQLiteConnection(Path.Combine(_dataDir, "Documents", "ELOTSQLite.db3")))
                return read(db);
        }

        /// <summary>The lines printed so far and not waited for, once one of them matches.</summary>
        private static IList<string> UnreadUntil(PhoneProcess phone, string pattern)
        {
            // The read mark stays where it was, so the returned list also holds the matched line
            // and every line before it since the last WaitFor.
            Eventually(() => phone.Unread().Any(line => Regex.IsMatch(line, pattern)));
            return phone.Unread();
        }

        private static void Eventually(Func<bool> condition)
        {
            // Polls up to 100 times at 50 ms, about five seconds in all, then asserts once more. A
            // condition that turns true only on that last check still passes.
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public void FixesAreStoredAndTheTenMinuteAlarmRunsTheForegroundLocationServiceInTheBackground()
        {
            using (var backend = PhoneProcess.StartBackend(out var url))
            using (var phone = StartApp(url))
            {
                // js getGeoCoordinate makes the page ask for the last fix, and the printed
                // passGeoCoordinate call shows which fix the app holds.
                phone.Send("location -33.86 151.2 12 1.5");
                phone.Send("js getGeoCoordinate");
                phone.WaitFor(@"^page runs: passGeoCoordinate\(-33.86,151.2\)$");

                // Without a fix the service stops itself after a minute; with one the receiver stops it.
                phone.Send("background");
                phone.Send("time 10");
                phone.WaitFor("^foreground service started: LocationForegroundService ACTION_START_LOCATION_FG_SERVICE$");
                phone.WaitFor("^notification 15000: Track and Monitor: Getting Location$");
                Thread.Sleep(1000); // the service asks for fixes half a second after it starts
                phone.Send("time 1");
                phone.WaitFor("^LocationForegroundService leaves the foreground, notification removed$");
                phone.WaitFor("^LocationForegroundService stops itself$");
                // Together with the 1 sent before it, this adds up to the 10 that started the
                // service the first time.
                phone.Send("time 9");
                phone.WaitFor("^foreground service started: LocationForegroundService ");
                Thread.Sleep(1000);
                // This fix is sent in the background while the service runs. It is the fix the
                // page reports once the app is back in the foreground.
                phone.Send("location -33.87 151.21 12 1.5");
                phone.WaitFor("^service stopped: LocationForegroundService$");

                phone.Send("foreground");
                phone.Send("js getGeoCoordinate");
                phone.WaitFor(@"^page runs: passGeoCoordinate\(-33.87,151.21\)$");
            }
        }

        [Fact]
        public void MockFixesAreDroppedAndTrackersHeardAfterOneAreNotStored()
        {
            using (var backend = PhoneProcess.StartBackend(out var url))
            using (var phone = StartApp(url, 25))
            {
                phone.Send("location -33.86 151.2 12 1.5");
                // The mock fix comes after a real one. The advert heard after it stores no row,
                // and the page still reports the real fix.
                phone.Send("location -34 150 12 1.5 mock");
                phone.Send("time 1");
                phone.Send(Advert);
                phone.Send("js getGeoCoordinate");
                phone.WaitFor(@"^page runs: passGeoCoordinate\(-33.86,151.2\)$");
                Assert.Equal(0, Rows());

                phone.Send("location -33.86 151.2 12 1.5");
                // Sync makes sure the real fix is handled before the advert, which is stored this
                // time.
                Sync(phone);
                phone.Send(Advert);
                Eventually(() => Rows() == 1);
            }
        }

        [Fact]
        public void FromApi26TheHourlyAlarmRestartsTheScanByPendingIntentWhichStoresTrackersAsEncryptedRowsWhileTheFixIsAccurate()
        {
            using (var backend = PhoneProcess.StartBackend(out var url))
            using (var phone = StartApp(url))
            {
                // The first advert is heard with this fix of accuracy 300 and the second with a
                // fix of accuracy 12; at the end exactly one row is allowed.
                phone.Send("location -33.86 151.2 300 1.5");
                // Bluetooth going off ends the scan; in the background the app does not restart it at once.
                phone.Send("background");
                phone.Send("bluetooth off");
                phone.Send("bluetooth on");
                // Both adverts are sent after this time step, so storing either of them depends on
                // the scan having been restarted by then.
                phone.Send("time 60");
                Sync(phone);
                // Waits until the clock's second is between 20 and 45, so both adverts, sent a few
                // hundred milliseconds apart, fall in the same minute.
                while (DateTime.UtcNow.Second < 20 || DateTime.UtcNow.Second > 45) // trackers heard late in a minute count too
                    Thread.Sleep(200);
                phone.Send(Advert);
                phone.Send("location -33.86 151.2 12 1.5");
                Sync(phone);
                Thread.Sleep(200);
                phone.Send(Advert);
                Eventually(() => Rows() == 1);
                Sync(phone);
                // Checked again after Sync, so a second row that arrived late would fail the test.
                Assert.Equal(1, Rows());
                // The tracker's address text must not appear in the stored Data column.
                Assert.DoesNotContain("11:22:33", Db(db => db.Table<TelemetryItem>().First().Data));
            }
        }

        [Fact]
        public void TheNetworkAlarmPostsOneRowPerTrackerAndMinuteAndDeletesThem()
        {
            using (var backend = PhoneProcess.StartBackend(out var url))
            using (var phone = StartApp(url, 25))
            {
                phone.Send("background");
                phone.Send("time 1");
                // The fix is given in the background after the time step, and the adverts are sent
                // only once the app is in the foreground again.
                phone.Send("location -33.86 151.2 12 1.5");
                phone.Send("foreground");
                phone.Send(Advert);
                phone.Send(Advert);
                phone.Send(OtherAdvert);
                // Three adverts make three rows, even though two of them share an address.
                Eventually(() => Rows() == 3);
                Assert.DoesNotContain(backend.Unread(), line => line.StartsWith("telemetry "));

                phone.Send("time 4");
                // Each WaitFor consumes the lines up to its match, so the two calls return two
                // different posts. Three rows over two addresses give two posts, one for each
                // address.
                var posted = new[] { backend.WaitFor("^telemetry [0-9a-f]{64} "), backend.WaitFor("^telemetry [0-9a-f]{64} ") };
                Assert.Single(posted, line => line.Contains("\"Macaddress\":\"11:22:33:44:55:66\""));
                Assert.Single(posted, line => line.Contains("\"Macaddress\":\"11:22:33:44:55:77\""));
                Eventually(() => Rows() == 0);
            }
        }

        [Fact]
        public void LeavingAGeofenceSendsTheStoredTelemetry()
        {
            using (var backend = PhoneProcess.StartBackend(out var url))
            using (var phone = StartApp(url, 25))
            {
                phone.Send("location -33.86 151.2 12 1.5");
                Sync(phone);
                Thread.Sleep(500);
                phone.Send(Advert);
                Eventually(() => Rows() == 1);
                phone.Send("background");
                // 0.02 degrees of latitude is about 2.2 km from the first fix. This move in the
                // background is what sends the telemetry.
                phone.Send("location -33.88 151.2 12 1.5");
                backend.WaitFor("^telemetry .*\"Macaddress\":\"11:22:33:44:55:66\"");
                Eventually(() => Rows() == 0);
            }
        }

        [Fact]
        public void AFailedPostKeepsTheRowsForTheNextOne()
        {
            // Nothing listens on this address yet, so the first send fails.
            var url = PhoneProcess.FreeUrl();
            using (var phone = StartApp(url, 25))
            {
                phone.Send("location -33.86 151.2 12 1.5");
                Sync(phone);
                Thread.Sleep(500);
                phone.Send(Advert);
                Eventually(() => Rows() == 1);
                phone.Send("background");
                phone.Send("location -33.88 151.2 12 1.5");
                Sync(phone);
                Thread.Sleep(1000);
                Assert.Equal(1, Rows());

                // The backend takes the address the app already uses, and a further move sends the
                // row that was kept.
                using (var backend = PhoneProcess.StartBackend(url))
                {
                    phone.Send("location -33.90 151.2 12 1.5");
                    backend.WaitFor("^telemetry .*\"Macaddress\":\"11:22:33:44:55:66\"");
                    Eventually(() => Rows() == 0);
                }
            }
        }

        [Fact]
        public void ZonesInTheDatabaseAreRestoredAfterARebootAndAfterPlayServicesDataIsCleared()
        {
            Directory.CreateDirectory(Path.Combine(_dataDir, "Documents"));
            // The zone table and one zone of radius 500 around the fixes' point are written before
            // the app starts. Db needs a result, so both steps are joined into one bool, which is
            // not checked.
            Db(db => db.CreateTable<ZoneGeofence>() == CreateTableResult.Created && db.Insert(new ZoneGeofence { ZoneGeofenceID = "depot", Latitude = -33.86, Longitude = 151.2, Radius = 500 }) == 1);
            using (var backend = PhoneProcess.StartBackend(out var url))
            using (var phone = StartApp(url, 25))
            {
                phone.Send("location -33.86 151.2 12 1.5");
                Sync(phone);
                Thread.Sleep(500);
                phone.Send(Advert);
                Eventually(() => Rows() == 1);
                Sync(phone);
                Assert.DoesNotContain(backend.Unread(), line => line.StartsWith("telemetry "));

                // Restored, the zone the phone is in reports an enter, which sends the stored telemetry.
                phone.Send("broadcast android.intent.action.BOOT_COMPLETED");
                backend.WaitFor("^telemetry ");
                Eventually(() => Rows() == 0);

                phone.Send("time 1");
                phone.Send(Advert);
                Eventually(() => Rows() == 1);
                // A new row is stored first, so the send after the Play services data-cleared
                // broadcast shows as the rows going back to 0.
                phone.Send("broadcast android.intent.action.PACKAGE_DATA_CLEARED package:com.google.android.gms");
                backend.WaitFor("^telemetry ");
                Eventually(() => Rows() == 0);
            }
        }

        [Fact]
        public void GpsOffInTheBackgroundNotifiesAndHoldsTheLocationServiceWhileTheAlarmsGoOn()
        {
            using (var backend = PhoneProcess.StartBackend(out var url))
            using (var phone = StartApp(url))
            {
                phone.Send("background");
                phone.Send("gps off");
                phone.WaitFor("^notification 0: Turning off Location Services will disable location updates");
                phone.Send("time 10");
                phone.Send("screen");
                // The list runs from the notification up to the screen reply, so no line in that
                // span, which includes the time step, may mention the service.
                Assert.DoesNotContain(UnreadUntil(phone, "^screen: "), line => line.Contains("LocationForegroundService"));
                phone.Send("gps on");
                phone.Send("time 10");
                phone.WaitFor("^foreground service started: LocationForegroundService ");

                phone.Send("broadcast android.intent.action.BOOT_COMPLETED");
                phone.Send("time 10");
                // After the boot broadcast, the time step still starts the service.
                phone.WaitFor("^foreground service started: LocationForegroundService ");
            }
        }

        [Fact]
        public void BluetoothGoingOffShowsTheAlertOnce()
        {
            using (var backend = PhoneProcess.StartBackend(out var url))
            using (var phone = StartApp(url))
            {
                Sync(phone);
                phone.Send("bluetooth off");
                phone.WaitFor(@"^alert: Bluetooth is Turned off \| Please turn on Bluetooth \[Turn On\] \[Cancel\]$");
                phone.Send("answer Cancel");
                // The first Cancel answers the alert and the second finds no Cancel button.
                // Exactly one such complaint shows that the alert was not put up again.
                phone.Send("answer Cancel");
                phone.Send("screen");
                Assert.Single(UnreadUntil(phone, "^screen: MainPage"), line => line.StartsWith("phone: nothing on screen has the button Cancel"));
            }
        }
    }
}
