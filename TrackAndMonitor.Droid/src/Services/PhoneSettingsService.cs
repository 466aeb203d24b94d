/*
 * Implements the shared IPhoneSettings interface on Android by opening system settings screens,
 * and registers itself through the Xamarin.Forms dependency attribute so shared code can resolve
 * it. Each open method builds a settings intent, adds the new task flag and starts it from the
 * application context, so none of them needs an activity. Only the location and battery methods
 * catch failures. Location logs the failure and gives up, while the Samsung battery path logs it
 * and falls back to the general settings screen.
 */
using System;
using TrackAndMonitor.Interfaces;
using TrackAndMonitor.Models;
using Android.Content;
using Android.OS;
using TrackAndMonitor.Helpers;
using Android.Provider;
using Android.Views.InputMethods;
using Android.Util;
using Android.Widget;
using Android.Content.PM;
using static Android.Provider.ContactsContract.CommonDataKinds;
using Android.Net;
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(TrackAndMonitor.Droid.Services.PhoneSettingsService))]
namespace TrackAndMonitor.Droid.Services
{
    public class PhoneSettingsService : IPhoneSettings
    {

        #region Fields

        /// <summary>
        /// Set through Init.
        /// </summary>
        private static Android.Content.Context _context;

        //Android Activity Strings
        private const string SamsungOEMName = "samsung";
        /// <summary>
        /// Samsung ships its battery screen in one of two packages; both use the same activity
        /// class name below, and OpenBatterySettings picks the package by API level.
        /// </summary>
        private const string SamsungPkgNameLool = "com.samsung.android.lool";
        private const string SamsungPkgNamesm = "com.samsung.android.sm";
        private const string SamsungBatteryActivity = "com.samsung.android.sm.ui.battery.BatteryActivity";

        #endregion

        #region Methods

        public static void Init(Android.Content.Context context)
        {
            _context = context;
        }

        public void OpenLocationSettings()
        {
            try
            {
                Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                // Started from the application context, not an activity, so a new task flag is
                // required or StartActivity throws.
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }
            catch (Exception ex)
            {
                ex.Track("Open Location Settings Start Activity Exception");
            }

        }

        public void OpenBluetoothSettings()
        {
            //Not Available in Android
        }

        public void OpenAppSettings()
        {       
            string packageName = Android.App.Application.Context.PackageName;
            // The package URI opens the details page of this app in particular rather than the
            // list of all apps.
            Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + packageName));
            intent.AddFlags(ActivityFlags.NewTask);
            // There is no try/catch here, so if the screen cannot be started the exception reaches
            // the caller.
            Android.App.Application.Context.StartActivity(intent);
        }

        public void OpenGeneralSettings()
        {
            Intent intent = new Intent(Android.Provider.Settings.ActionSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        public void OpenBatterySettings()
        {
            // Samsung devices below API 28 get Samsung's own battery screen; all others get the
            // standard battery saver settings.
            if (SamsungOEMName.Equals(Android.OS.Build.Manufacturer, StringComparison.CurrentCultureIgnoreCase) && (int)Android.OS.Build.VERSION.SdkInt < 28)
            {
                Intent intent = new Intent();
                // API 25–27 use the lool package, 22–24 the sm package; on 21 no component is set,
                // so the empty intent falls to the catch.
                if ((int)Android.OS.Build.VERSION.SdkInt > 24)
                {
                    intent.SetComponent(new ComponentName(SamsungPkgNameLool,SamsungBatteryActivity));
                }
                else if ((int)Android.OS.Build.VERSION.SdkInt > 21)
                {
                    intent.SetComponent(new ComponentName(SamsungPkgNamesm, SamsungBatteryActivity));
                }

                // Only ActivityNotFoundException is caught; any other failure while starting the
                // Samsung screen reaches the caller.
                try
                {
                    intent.AddFlags(ActivityFlags.NewTask);
                    Android.App.Application.Context.StartActivity(intent);
                }
                catch (ActivityNotFoundException ex)
                {
                    ex.Track("Open Battery Settings Start Activity Excpetion");
                    // The fallback start is not guarded, so if the general settings screen also
                    // fails, that exception is thrown to the caller.
                    Intent genSettingsIntent = new Intent(Android.Provider.Settings.ActionSettings);
                    genSettingsIntent.AddFlags(ActivityFlags.NewTask);
                    Android.App.Application.Context.StartActivity(genSettingsIntent);
                }
            }
            else
            {
                // Example: a Samsung device on API 26 takes the branch above with the lool
                // package, while the same device on API 28 ends up here.
                Intent intent = new Intent(Android.Provider.Settings.ActionBatterySaverSettings);
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }
        }


        #endregion
    }
}
