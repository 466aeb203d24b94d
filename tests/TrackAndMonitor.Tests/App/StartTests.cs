using System.IO;
using AndroidStub;
using TrackAndMonitor.Droid.Services;
using Xunit;

namespace TrackAndMonitor.Tests.App
{
    public class StartTests
    {
        [Fact]
        public void LaunchingTheAppSetsUpItsServicesAndShowsTheLaunchPageWithTheWebView()
        {
            // Gives this launch a fresh, empty data directory of its own.
            Phone.DataDir = Directory.CreateTempSubdirectory("phone").FullName;
            // Phone output is captured so that the web view's load line can be searched for after
            // the tap.
            var output = new StringWriter();
            Phone.Out = output;
            Phone.LaunchApp();
            Phone.Settle();

            Assert.IsType<OSHelperService>(AppContext.OSHelperService);
            Assert.IsType<SecureStorage>(AppContext.SecureStorage);
            Assert.Same(RestService.Instance, AppContext.DataRestService);
            Assert.NotNull(AppContext.TelemetryManager);
            Assert.NotNull(AppContext.DataService.CMSManager);
            Assert.Same(GeofenceServiceManager.Instance, AppContext.ZoneGeofenceService);
            Assert.True(AppContext.IsNativeFG);
            Assert.Equal("screen: SelectEnvironmentPage", Phone.Screen()[0]);

            Assert.True(Phone.Tap("CSIT-LTE"));
            Phone.Settle();
            Assert.Equal(new[] { "screen: MainPage", "  web page: https://trackandmonitor.example/" }, Phone.Screen());
            Assert.Contains("web view loads https://trackandmonitor.example/", output.ToString());
            Phone.Out = System.Console.Out;
        }
    }
}
