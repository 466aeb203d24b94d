using System;
using System.IO;
using System.Linq;
using AndroidStub;
using Newtonsoft.Json;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Models;
using Xunit;

namespace TrackAndMonitor.Tests.App
{
    public class BackendTests
    {
        /// <summary>
        /// Only writes lines to the phone's input, so callers must WaitFor. firstLine goes in
        /// before the url, so a state such as a denied permission is in place before the backend is
        /// chosen.
        /// </summary>
        private static PhoneProcess StartOnBackend(string url, string dataDir, string firstLine = null)
        {
            var phone = PhoneProcess.StartPhone(dataDir);
            if (firstLine != null)
                phone.Send(firstLine);
            phone.Send($"type {url}");
            phone.Send("tap Go");
            return phone;
        }

        [Fact]
        public void ChoosingTheBackendGetsATokenThatASecondStartReuses()
        {
            var dataDir = Directory.CreateTempSubdirectory("phone").FullName;
            using (var backend = PhoneProcess.StartBackend(out var url))
            {
                using (var phone = StartOnBackend(url, dataDir))
                {
                    backend.WaitFor("^token [0-9a-f]{64} until");
                    phone.WaitFor("REQUEST_IGNORE_BATTERY_OPTIMIZATIONS");
                }
                // Unread counts the lines after the token line, which WaitFor consumed. Skipping
                // this many later leaves only lines printed during the second start: 3 unread now
                // and 5 then means only the last 2 are checked.
                var linesOfTheFirstStart = backend.Unread().Count;

                using (var again = PhoneProcess.StartPhone(dataDir))
                {
                    again.WaitFor("REQUEST_IGNORE_BATTERY_OPTIMIZATIONS");
                    again.Send("screen");
                    // Reaching MainPage gives the second start time to call the backend, if it
                    // were going to, before the backend's lines are checked.
                    again.WaitFor("^screen: MainPage");
                    Assert.DoesNotContain(backend.Unread().Skip(linesOfTheFirstStart), line => line.StartsWith("token "));
                }
            }
        }

        [Fact]
        public void DialogsShowTheBackendsTextsAlsoFromTheCacheOnceTheBackendIsGone()
        {
            var dataDir = Directory.CreateTempSubdirectory("phone").FullName;
            var deniedBackgroundLocation = "permission android.permission.ACCESS_BACKGROUND_LOCATION denied";
            using (var backend = PhoneProcess.StartBackend(out var url))
            using (var phone = StartOnBackend(url, dataDir, deniedBackgroundLocation))
            {
                phone.WaitFor(@"^alert: Check your phone's settings \| To locate your assets.*\[Open settings\] \[Cancel\]$");
            }
            using (var phone = PhoneProcess.StartPhone(dataDir))
            {
                // The backend's using block has ended and its process was killed, so this dialog
                // can only come from what the first start kept. The pattern accepts any body text.
                phone.WaitFor(@"^alert: Check your phone's settings .*\[Open settings\] \[Cancel\]$");
            }
        }

        [Fact]
        public void ANewerVersionOnTheBackendOffersTheUpdate()
        {
            var data = Path.Combine(Directory.CreateTempSubdirectory("backend").FullName, "data.json");
            // The replacement needs the exact text "version_android": "1.0" in the shipped
            // data.json; without it the copy is unchanged.
            File.WriteAllText(data, File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "data.json")).Replace("\"version_android\": \"1.0\"", "\"version_android\": \"1.2\""));
            using (var backend = PhoneProcess.StartBackend(out var url, data))
            using (var phone = StartOnBackend(url, null))
            {
                phone.WaitFor(@"^alert: Update available \| .* \[Update\] \[Cancel\]$");
                phone.Send("answer Update");
                phone.WaitFor("^Opens: https://install.appcenter.ms/.*android");
            }
        }

        [Fact]
        public void TheTokenExpiresAtItsExpiryAndTheEnvironmentNamesTheAddress()
        {
            Phone.DataDir = Directory.CreateTempSubdirectory("phone").FullName;
            AppContext.ELotPreferences ??= GlobalPreferences.Instance;
            Assert.True(RestService.Instance.IsEventHubTokenExpired());
            PersistentSettings.EventHubSharedToken = JsonConvert.SerializeObject(new EventHubToken { ExpiryTimestamp = DateTimeOffset.UtcNow.AddMinutes(1).ToUnixTimeSeconds() });
            Assert.False(RestService.Instance.IsEventHubTokenExpired());
            // An expiry one minute ahead (now plus 60 seconds) is not expired, while an expiry
            // equal to now already counts as expired.
            PersistentSettings.EventHubSharedToken = JsonConvert.SerializeObject(new EventHubToken { ExpiryTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
            Assert.True(RestService.Instance.IsEventHubTokenExpired());

            Assert.Null(RestService.BaseUrl);
            var environment = new ViewModels.SelectEnvironmentViewModel { CustomEnvironmentUrl = "http://127.0.0.1:5999" };
            environment.SetEnviroment("CUSTOM_URL");
            // The custom address comes back exactly as typed, with no slash added, while PROD-PROD
            // gives a fixed address ending in one.
            Assert.Equal("http://127.0.0.1:5999", RestService.BaseUrl);
            environment.SetEnviroment("PROD-PROD");
            Assert.Equal("https://api.trackandmonitor.example/", RestService.BaseUrl);
        }
    }
}
