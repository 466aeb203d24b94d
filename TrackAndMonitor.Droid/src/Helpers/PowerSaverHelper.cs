/*
 * Reports the device's doze, battery-saver and battery-optimization whitelist state as enums
 * instead of raw booleans, builds the settings intent that asks the user to exempt a package, and
 * registers a receiver for power-state changes. Each query first checks the API level, then
 * fetches PowerManager, and maps a missing manager or old API to a dedicated enum value rather
 * than throwing. The intent builder relies on the whitelist query, so both share the same API
 * cutoffs.
 */
using System;
using Android.Annotation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using AndroidX.Core.Content;

namespace TrackAndMonitor.Droid.Helpers
{
    public class PowerSaverHelper
    {
        /// <summary>
        /// ERROR and old-API values let callers tell "not known" apart from a real on/off answer;
        /// callers must handle them.
        /// </summary>
        public enum DozeState { NORMAL_INTERACTIVE, DOZE_TURNED_ON_IDLE, NORMAL_NON_INTERACTIVE, ERROR_GETTING_STATE, IRRELEVANT_OLD_ANDROID_API, UNKNOWN_TOO_OLD_ANDROID_API_FOR_CHECKING }
        public enum PowerSaveState { ON, OFF, ERROR_GETTING_STATE, IRRELEVANT_OLD_ANDROID_API }
        public enum WhiteListedInBatteryOptimizations { WHITE_LISTED, NOT_WHITE_LISTED, ERROR_GETTING_STATE, UNKNOWN_TOO_OLD_ANDROID_API_FOR_CHECKING, IRRELEVANT_OLD_ANDROID_API }

        /// <summary>
        /// On API 21 or 22 this returns UNKNOWN_TOO_OLD_ANDROID_API_FOR_CHECKING; idle mode is
        /// checked before interactivity, so a dozing screen-off device reports DOZE_TURNED_ON_IDLE,
        /// not NORMAL_NON_INTERACTIVE.
        /// </summary>
        public static DozeState GetDozeState(Context context)
        {
            if ((int)Build.VERSION.SdkInt < 21) return DozeState.IRRELEVANT_OLD_ANDROID_API;
            if ((int)Build.VERSION.SdkInt < 23) return DozeState.UNKNOWN_TOO_OLD_ANDROID_API_FOR_CHECKING;
            PowerManager powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
            if (powerManager == null) return DozeState.ERROR_GETTING_STATE;
            if (powerManager.IsDeviceIdleMode) return DozeState.DOZE_TURNED_ON_IDLE;
            if (!powerManager.IsInteractive) return DozeState.NORMAL_NON_INTERACTIVE;
            return DozeState.NORMAL_INTERACTIVE;
        }

        /// <summary>
        /// Only the API 21 cutoff applies here, so on API 21 and 22 this gives a real ON or OFF.
        /// </summary>
        public static PowerSaveState GetPowerSaveState(Context context)
        {
            if ((int)Build.VERSION.SdkInt < 21) return PowerSaveState.IRRELEVANT_OLD_ANDROID_API;
            PowerManager powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
            if (powerManager == null) return PowerSaveState.ERROR_GETTING_STATE;
            if (!powerManager.IsPowerSaveMode) return PowerSaveState.OFF;
            return PowerSaveState.ON;
        }

        public static WhiteListedInBatteryOptimizations GetIfAppIsWhiteListedFromBatteryOptimizations(Context context, string packageName)
        {
            if ((int)Build.VERSION.SdkInt < 21) return WhiteListedInBatteryOptimizations.IRRELEVANT_OLD_ANDROID_API;
            if ((int)Build.VERSION.SdkInt < 23) return WhiteListedInBatteryOptimizations.UNKNOWN_TOO_OLD_ANDROID_API_FOR_CHECKING;
            PowerManager powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
            if (powerManager == null) return WhiteListedInBatteryOptimizations.ERROR_GETTING_STATE;
            if (!powerManager.IsIgnoringBatteryOptimizations(packageName)) return WhiteListedInBatteryOptimizations.NOT_WHITE_LISTED;
            return WhiteListedInBatteryOptimizations.WHITE_LISTED;
        }

        [TargetApi(Value = 23)] //the method below will return null until API23, but will only be used from API23
        [RequiresPermission(Android.Manifest.Permission.RequestIgnoreBatteryOptimizations)]
        public static Intent PrepareIntentForWhiteListingOfBatteryOptimization(Context context, string packageName, bool alsoWhenWhiteListed)
        {
            if ((int) Build.VERSION.SdkInt < 21) return null;
            // Any check result other than Denied counts as granted.
            bool isPermissionGranted = ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.RequestIgnoreBatteryOptimizations) != Permission.Denied;
            if (!isPermissionGranted) return null;
            WhiteListedInBatteryOptimizations whiteListState = GetIfAppIsWhiteListedFromBatteryOptimizations(context, packageName);
            Intent result = null;
            // States other than the two cases leave result null; e.g. on API 22 the query gives
            // UNKNOWN_TOO_OLD_ANDROID_API_FOR_CHECKING, so null is returned.
            switch (whiteListState)
            {
                case WhiteListedInBatteryOptimizations.WHITE_LISTED:
                    if (alsoWhenWhiteListed) result = new Intent(Settings.ActionIgnoreBatteryOptimizationSettings);
                    break;
                case WhiteListedInBatteryOptimizations.NOT_WHITE_LISTED:
                    // The data URI names the package, e.g. package name "a.b" becomes
                    // "package:a.b", so the dialog targets that app directly.
                    result = new Intent(Settings.ActionRequestIgnoreBatteryOptimizations).SetData(Android.Net.Uri.Parse("package:" + packageName));
                    break;
            }
            return result;
        }



        [TargetApi(Value = 23)]
        public static bool RegisterPowerSaveReceiver(Context context, BroadcastReceiver receiver)
        {
            if ((int)Build.VERSION.SdkInt < 21) return false;
            IntentFilter intentFilter = new IntentFilter();
            // The receiver fires when battery saver is switched on or off, and from API 23 (where
            // device idle mode exists) also when doze starts or ends.
            intentFilter.AddAction(PowerManager.ActionPowerSaveModeChanged);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M) intentFilter.AddAction(PowerManager.ActionDeviceIdleModeChanged);
            // Returns true once registered; the caller owns the receiver and must unregister it
            // from the same context.
            context.RegisterReceiver(receiver, intentFilter);
            return true;
        }
    }
}
