/*
 * Builds the App and each page inside Phone.Run after Forms.Init. It then checks that named
 * elements from each page's XAML are found and carry the expected values.
 */
using AndroidStub;
using TrackAndMonitor.CustomControls;
using TrackAndMonitor.Models;
using TrackAndMonitor.Pages;
using TrackAndMonitor.Views;
using Xamarin.Forms;
using Xunit;

namespace TrackAndMonitor.Tests.App
{
    public class PagesTests
    {
        private TrackAndMonitor.App _app;

        /// <summary>
        /// xUnit runs the constructor before each test, so each test gets a new App built on the
        /// phone's side.
        /// </summary>
        public PagesTests()
        {
            Phone.Run(() =>
            {
                Forms.Init(Android.App.Application.Context, null);
                _app = new TrackAndMonitor.App();
            });
        }

        [Fact]
        public void EachPageAndViewIsBuiltFromItsXaml()
        {
            Phone.Run(() =>
            {
                Assert.NotNull(new MainPage().FindByName<CustomWebView>("trackAndMonitorWebView"));
                Assert.Equal("Scan the code on your device or packaging.", new CodeScanPage(false).FindByName<Label>("labelMessage").Text);
                var error = new ErrorPage(new ErrorDetails { Title = "Offline", Message = "Check the network", ButtonTitle = "Retry" });
                Assert.Equal("Retry", error.FindByName<Button>("NextButton").Text);
                Assert.NotNull(new LocationServiceOffPage().FindByName<Button>("TurnOnButton"));
                // The environment list's source is a string array, and CSIT-LTE is the entry that
                // ScreensTests taps.
                Assert.Contains("CSIT-LTE", (string[])new SelectEnvironmentPage().FindByName<ListView>("EnviromentList").ItemsSource);
                Assert.NotNull(new LocationRequiredView().FindByName<Button>("TurnOnButton"));
            });
        }

        [Fact]
        public void NewAppBuildsItsLaunchPage()
        {
            // Read outside Phone.Run, after the constructor has built the App.
            var launch = Assert.IsType<NavigationPage>(_app.MainPage);
            Assert.IsType<SelectEnvironmentPage>(launch.CurrentPage);
        }
    }
}
