/*
 * Application root for the Xamarin.Forms app. The constructor records the static instance, sets
 * Android's soft keyboard to resize the window, watches the battery's energy-saver status and
 * builds navigation around a SelectEnvironmentPage root. App-wide state is held here, such as
 * notification details, permission-asked flags and the geofenced zones loaded at start. On sleep,
 * Bluetooth scanning stops. On resume, a Bluetooth manager is created if none exists and "App
 * Resumed" is broadcast through MessagingCenter.
 */
using FFImageLoading.Forms;
using System;
using System.Threading.Tasks;
using TrackAndMonitor.CustomControls;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Managers.Bluetooth;
using TrackAndMonitor.Models;
using TrackAndMonitor.Pages;
using TrackAndMonitor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using AppCenterAnalytics = Microsoft.AppCenter.Analytics.Analytics;

namespace TrackAndMonitor
{
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Set in the constructor, so Instance is null until an App is built; a later App replaces
        /// it.
        /// </summary>
        private static App _instance;

        public static App Instance { get { return _instance; } }

        #region Properties

        public static NavigationService NavigationService { get; } = new NavigationService();
        public CustomWebView customWebView { get; set; }
        public bool IsQrScanScreen { get; set; } = false;
        public bool CanLoadUI = false;
        public System.Collections.Generic.IList<ZoneGeofence> GeoFencedZones { get; set; }
        public Thickness SafeAreaInsets { get; set; }
        public NotificationType NotificationType { get; set; }
        public string NotificationMessage { get; set; }
        public bool NotificationPending { get; set; } = false;
        public string NotificationTapDeviceId { get; set; }

        public bool IsBTAskedForPermission { get; set; } 
        public bool IsPhoneAskedForPermission { get; set; } 

        /// <summary>
        /// Static, so every App instance shares this value through the TelemetryNotifications
        /// property.
        /// </summary>
        private static bool telemetryNotifications;
        public bool TelemetryNotifications {
            get { return telemetryNotifications; }
            set { App.telemetryNotifications = value; }
        }
        #endregion

        ~App()
        {
        }

        public App()
        {
            // Assigned before InitializeComponent and StartUI so that code run by them can already
            // reach App.Instance.
            _instance = this;
            InitializeComponent();
            if (AppContext.OSType == MobileOSType.ANDROID)
            {
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(this,
                WindowSoftInputModeAdjust.Resize);
            }
            Battery.EnergySaverStatusChanged += Battery_EnergySaverStatusChanged;
            StartUI();
        }

        public void StartUI()
        {
            // Page keys are registered before Initialize; the launch root is
            // SelectEnvironmentPage, which is not among these keys.
            NavigationService.Configure("LocationServiceOffPage", typeof(LocationServiceOffPage));
            NavigationService.Configure("MainPage", typeof(MainPage));
            NavigationService.Configure("ErrorPage", typeof(ErrorPage));
            NavigationPage pg = GetLaunchPage();
            NavigationService.Initialize(pg);
            // The same NavigationPage goes to the service and to MainPage, so both act on one
            // stack.
            MainPage = pg;
        }

        protected override void OnStart()
        {
            // The query runs on a background thread, and GeoFencedZones stays null until it
            // finishes, so readers must allow for null.
            Task.Run(async () => {
                GeoFencedZones = await AppContext.DBManager.GetGeoFencedZonesAsync();
            });
        }

        protected override void OnSleep()
        {
            System.Diagnostics.Debug.WriteLine("On Sleep");

            // Handle when your app sleeps
            if (AppContext.BluetoothManager != null)
            {
                // Only scanning stops; the manager object is kept for resume.
                AppContext.BluetoothManager.StopScanning();
            }
        }

        protected override void OnResume()
        {
            System.Diagnostics.Debug.WriteLine("On Resume");
            if (AppContext.BluetoothManager == null)
            {
                // A manager is created only when none exists; scanning is not restarted here.
                AppContext.BluetoothManager = new BluetoothManager();
            }

            MessagingCenter.Send<App>(this, "App Resumed");
            // Handle when your app resumes
        }

        public static NavigationPage GetLaunchPage()
        {
            var main = new SelectEnvironmentPage();
            // The root page's background colour is copied so the navigation frame matches it.
            return new NavigationPage(main)
            {
                BackgroundColor = main.BackgroundColor
            };
        }

        private void Battery_EnergySaverStatusChanged(object sender, EnergySaverStatusChangedEventArgs e)
        {

            // True only for EnergySaverStatus.On; any other status gives false.
            AppContext.IsPowerSaverTurnedOn = e.EnergySaverStatus == EnergySaverStatus.On;

            if (AppContext.IsPowerSaverTurnedOn)
            {
                // The flag is cleared each time the saver turns on, so the popup can show again;
                // turning it off leaves the flag unchanged.
                AppContext.IsPowerSaverTurnedOnPopupShown = false;
            }



        }

        public void CloseQRScanner() {

            // Closing is left to whatever subscribes to the Settings.CancelQRScan message.
            MessagingCenter.Send<App>(this, Settings.CancelQRScan);

        }
    }
}
