/*
 * Each test starts its own phone process on a new data folder and sets the phone's network, GPS,
 * permission or power saver state by sending lines. It then picks the CSIT-LTE environment or
 * starts on MainPage, and matches the printed screen lines and started activities. Screen and
 * StartOnMainPage come from WebBridgeTests through the static import.
 */
using System.Linq;
using Xunit;
using static TrackAndMonitor.Tests.App.WebBridgeTests;

namespace TrackAndMonitor.Tests.App
{
    /// <summary>The screens MainPage puts up for the network, location, permissions and the battery, on a freshly started app.</summary>
    public class ScreensTests
    {
        [Fact]
        public void OfflineShowsTheErrorPageWhoseButtonReloadsOnceTheNetworkIsBack()
        {
            using var phone = PhoneProcess.StartPhone();
            // The network is off before the environment is picked, so the first load ends on
            // ErrorPage.
            phone.Send("network off");
            phone.Send("tap CSIT-LTE");
            phone.Send("screen");
            phone.WaitFor("^screen: ErrorPage$");
            phone.WaitFor("^  text: Unable to connect. Please check your internet connection.$");
            // While the phone is still offline, OK opens the settings; after network on, the same
            // button reloads the web view.
            phone.Send("tap OK");
            phone.WaitFor("^activity started: android.settings.SETTINGS$");
            phone.Send("network on");
            phone.Send("tap OK");
            phone.WaitFor("^web view loads https://trackandmonitor.example/$");
            phone.Send("screen");
            phone.WaitFor("^screen: MainPage$");
        }

        [Fact]
        public void GpsOffShowsLocationRequiredAndGpsOnWithoutPermissionTheLocationOffPageUntilGranted()
        {
            using var phone = StartOnMainPage();
            phone.Send("gps off");
            Assert.Equal(new[] { "  text: Enable Location Services", "  text: To locate your assets, you need to enable Location Services.", "  button: Enable Location Services" },
                Screen(phone).Skip(1));
            phone.Send("tap Enable Location Services");
            phone.WaitFor("^activity started: android.settings.LOCATION_SOURCE_SETTINGS$");

            // With permission denied before GPS comes back, the app shows LocationServiceOffPage
            // instead of MainPage. Each return from the background keeps that page until the
            // permission is granted.
            phone.Send("permission location denied");
            phone.Send("gps on");
            phone.Send("screen");
            phone.WaitFor("^screen: LocationServiceOffPage$");
            phone.Send("tap Turn on Location Services");
            phone.WaitFor("^activity started: android.settings.SETTINGS$");
            phone.Send("background");
            phone.Send("foreground");
            phone.Send("screen");
            phone.WaitFor("^screen: LocationServiceOffPage$");

            phone.Send("permission location granted");
            phone.Send("background");
            phone.Send("foreground");
            phone.Send("screen");
            phone.WaitFor("^screen: MainPage$");
        }

        [Fact]
        public void LocationComplianceNoteShowsOnceAndTheDeniedOverlayOpensTheAppSettings()
        {
            using var phone = PhoneProcess.StartPhone();
            phone.Send("permission location denied");
            phone.Send("tap CSIT-LTE");
            // The note has an empty title, hence the two spaces after "alert:". Answering Ok leads
            // to the permission dialog.
            phone.WaitFor(@"^alert:  \| This app collects location data .* \[Ok\]$");
            phone.Send("answer Ok");
            phone.WaitFor("^permission dialog: android.permission.ACCESS_COARSE_LOCATION, android.permission.ACCESS_FINE_LOCATION -> denied$");
            // Index 1 is the first text line after the screen line.
            Assert.Equal("  text: Enable App Location Service", Screen(phone)[1]);
            phone.Send("tap Enable Location Services");
            phone.WaitFor("^activity started: android.settings.APPLICATION_DETAILS_SETTINGS package:");

            // Back from the settings with a page over MainPage, the start-up checks run again: no second note.
            phone.Send("js scanQRCode");
            phone.Send("background");
            phone.Send("foreground");
            phone.WaitFor("^permission dialog: android.permission.ACCESS_COARSE_LOCATION");
            Assert.DoesNotContain(phone.Unread(), line => line.Contains("This app collects location data"));
        }

        [Fact]
        public void StartUpAsksForTheBatteryExemptionAndShowsThePowerSaverAlert()
        {
            using var phone = PhoneProcess.StartPhone();
            phone.Send("powersave on");
            phone.Send("tap CSIT-LTE");
            phone.WaitFor(@"^activity started: android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS \(request 1002\)");
            phone.WaitFor(@"^alert: Battery saver is on \| .* \[Settings\] \[Cancel\]$");
            // Allow answers the battery prompt, and the power saver alert is still the last thing
            // on screen afterwards.
            phone.Send("answer Allow");
            Assert.Equal("  alert: Battery saver is on | Eltera Track and Monitor cannot locate your assets in the background while battery saver is on. Please turn it off in Settings.",
                Screen(phone).Last());
            phone.Send("answer Settings");
            phone.WaitFor("^activity started: android.settings.BATTERY_SAVER_SETTINGS$");
            // Answering Settings opens the battery saver settings and leaves no alert on screen.
            Assert.DoesNotContain(Screen(phone), line => line.StartsWith("  alert:"));
        }
    }
}
