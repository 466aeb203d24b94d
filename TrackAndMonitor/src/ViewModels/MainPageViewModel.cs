/*
 * Prepares the main screen for scanning and checks device conditions. ScanningInitializationAsync
 * runs its steps in order: it writes the default BLE service UUID filter, refreshes the event hub
 * token if it has expired, and then, on the main thread, asks the OS helper to show the
 * battery-optimization exclusion unless that permission is already held.
 * CheckLocationPowerSaveMode shows a power-saver popup only while the AppContext flag is unset,
 * and it always runs the location check.
 */
using System;
using System.Threading.Tasks;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Interfaces;
using TrackAndMonitor.Services;
using Xamarin.Essentials;
using static TrackAndMonitor.Helpers.Constants;

namespace TrackAndMonitor.ViewModels
{
    public class MainPageViewModel : BaseViewModel
    {
        private bool _isPageLoadComplete;
        private string _loadUrl;
        private bool _isLoginSuccessful;

        public bool IsPageLoadComplete
        {
            get { return _isPageLoadComplete; }
            set { SetPropertyChanged(ref _isPageLoadComplete, value); }
        }

        public string LoadUrl
        {
            get {
                _loadUrl = "https://trackandmonitor.example/";
                return _loadUrl; }
            set { SetPropertyChanged(ref _loadUrl, value); }
        }

        public bool IsLoginSuccessful
        {
            get { return _isLoginSuccessful; }
            set { SetPropertyChanged(ref _isLoginSuccessful, value); }
        }

        
        ILocationService LocationService;
        /// <summary>
        /// The location service comes from Xamarin.Forms DependencyService;
        /// CheckLocationPowerSaveMode uses it without a null check.
        /// </summary>
        public MainPageViewModel()
        {
            if (LocationService == null)
                LocationService = Xamarin.Forms.DependencyService.Get<ILocationService>();
        }

        internal async Task ScanningInitializationAsync()
        {
            ObtainBLEServiceUUIDFilter();

            await ObtainEventHubToken();

            if (!AppContext.IsBatteryOptimizedPermission)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    AppContext.OSHelperService.ShowBatteryExclusion();
                });
            }
        }
        internal async Task ObtainEventHubToken()
        {
            // The app version is recorded on every call, even when the token is still valid.
            AppContext.ELotPreferences.AppVersion = AppInfo.VersionString.ToString();

            if (AppContext.DataRestService.IsEventHubTokenExpired())
            {

                // The package signature is fetched only while the stored value is empty, and is
                // then reused.
                if (AppContext.ELotPreferences.AppSignatureString.IsNullOrEmpty())
                {
                    AppContext.ELotPreferences.AppSignatureString = AppContext.OSHelperService.GetPackageSignature();
                }

                AppContext.ELotPreferences.DeviceImei = await AppContext.OSHelperService.GetDeviceIMEIAsync();
                var d = await AppContext.DataRestService.GetEventHubToken(AppContext.ELotPreferences.DeviceImei);
                // A null token result stores 0 as the telemetry client; otherwise its SourceId is
                // stored.
                AppContext.ELotPreferences.TelemetryClient = d != null ? d.SourceId : 0;
            }
        }

        internal void ObtainBLEServiceUUIDFilter()
        {
            // For example, a default list of "A" and "B" becomes "A,B", which is written to
            // persistent storage and to the in-memory preferences alike.
            var serviceUUIDFilter = string.Join(",", Helpers.Settings.UUIDDefaultList);
            Helpers.PersistentSettings.UuidFilterList = serviceUUIDFilter;
            AppContext.ELotPreferences.UuidFilterList = serviceUUIDFilter;
        }

        public async Task CheckLocationPowerSaveMode()
        {
            // Power save mode check
            if (!AppContext.IsPowerSaverTurnedOnPopupShown && Battery.EnergySaverStatus == EnergySaverStatus.On)
            {
                // The flag is set before the popup is awaited, so a second call made while the
                // popup is open does not show it again.
                AppContext.IsPowerSaverTurnedOnPopupShown = true;
                await ShowPowerSaverEnabledPopup();
            }

            // Location not enabled check
            LocationService.CheckLocationModeToShowPopup();
        }
    }
}
