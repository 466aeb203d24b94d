/*
 * Answers location-permission and GPS checks and decides when to prompt the user to change
 * location-related system settings. CheckLocationModeToShowPopup compares current settings with
 * the values seen on the previous call, kept in fields of this instance. A popup is therefore
 * driven by a change rather than a steady state, except when the always-on location permission is
 * denied. notifiedUser is only ever set, so one instance shows the popup at most once.
 */
using Android.Locations;
using AndroidX.Core.Content;
using Plugin.CurrentActivity;
using Plugin.Permissions.Abstractions;
using System;
using TrackAndMonitor.Droid.Services;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Interfaces;
using Xamarin.Forms;
using static Android.OS.Build;
using Permission = Android.Content.PM.Permission;

[assembly: Xamarin.Forms.Dependency(typeof(TrackAndMonitor.Droid.Services.LocationService))]
namespace TrackAndMonitor.Droid.Services
{
    public class LocationService : ILocationService
    {
        bool notifiedUser;
        const int RequestLocationId = 0;
        LocationManager locMgr;
        private int previousMode = -1;
        private int previousWifiState = -1;
        private int previousBLEState = -1;
        public LocationService()
        {
            // A current activity must exist at construction; this manager is reused by
            // IsLocationServicesOn.
            locMgr = CrossCurrentActivity.Current.Activity.GetSystemService(Android.Content.Context.LocationService) as LocationManager;
        }



        public void TryGetLocationAsync()
        {
            if ((int)VERSION.SdkInt < 23)
            {
                return;
            }

            GetLocationPermissionAsync();
         }

        public PermissionStatus GetLocationPermissionAsync()
        {
            var activity = CrossCurrentActivity.Current.Activity ?? Android.App.Application.Context;

            var permission = Android.Manifest.Permission.AccessFineLocation;

            // Only an explicit Denied check for fine location yields Denied; any other result
            // reports Granted.
            if (activity != null && ContextCompat.CheckSelfPermission(activity, permission) == Permission.Denied)
            {
                return PermissionStatus.Denied;
            }
            else
            {
                return PermissionStatus.Granted;
            }
        }

        public async void CheckLocationModeToShowPopup()
        {
            var hasSettingsChanged = false;
            var canShowPopup = false;
            int current_method = 0;

            // location_mode
            int bleState = -1;
            int wifiState = -1;
            var popupBodyKey = String.Empty;
            Android.Content.Context context = Android.App.Application.Context;


            if ((int)VERSION.SdkInt >= VersionCodes.P)
            {
                popupBodyKey = "To locate your assets with Eltera Track and Monitor, in Settings, please turn Wi-Fi and Blutetooth scanning on and set Location permission to Always Allow.";
                try
                {
                    bleState = Android.Provider.Settings.Global.GetInt(context.ContentResolver, "ble_scan_always_enabled");
                    wifiState = Android.Provider.Settings.Global.GetInt(context.ContentResolver, "wifi_scan_always_enabled");
                    var locationAlwaysOn =
                        await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationAlways>();

                    hasSettingsChanged = previousBLEState != bleState || previousWifiState != wifiState;
                    // && binds tighter than ||: the popup is wanted when always-on location is
                    // denied, or when the scan settings changed since the last call and either one
                    // is 0. Example: a first call with ble 1 and wifi 0 differs from the initial
                    // -1 values and shows it. An identical second call does not, unless the
                    // permission is denied.
                    canShowPopup = locationAlwaysOn == Xamarin.Essentials.PermissionStatus.Denied || hasSettingsChanged && (wifiState == 0 || bleState == 0);
                    previousWifiState = wifiState;
                    previousBLEState = bleState;
                }
                catch (Exception e)
                {
                    // A failure before canShowPopup is assigned leaves it false, so no popup
                    // follows.
                    e.Track();
                }
            }
            else if ((int)VERSION.SdkInt >= VersionCodes.Kitkat)// 19
            {
                popupBodyKey = "For Eltera Track and Monitor to work as intended, please change the Locating method to High accuracy.";
                current_method = Android.Provider.Settings.Secure.GetInt(context.ContentResolver, Android.Provider.Settings.Secure.LocationMode);
                hasSettingsChanged = !(previousMode == current_method);
                // On the first call any real mode differs from the initial -1. Only mode values 1
                // or 2 ask for the popup.
                canShowPopup = hasSettingsChanged && (current_method == 1 || current_method == 2);
                previousMode = current_method;
            }

            
            // Below KitKat neither branch runs, so canShowPopup stays false and nothing is shown.
            if (canShowPopup && !notifiedUser)
            {
                notifiedUser = true;

                await AppContext.DialogHelper.ShowOkCancelActionDialog("Check your settings", popupBodyKey, "Settings", "Cancel", () =>
                {
                    DependencyService.Get<IPhoneSettings>().OpenLocationSettings();
                });
            }
        }

        public bool IsLocationServicesOn()
        {
            // Only the GPS provider is checked; other location providers being on does not count.
            return locMgr.IsProviderEnabled(LocationManager.GpsProvider);
        }

    }
}
