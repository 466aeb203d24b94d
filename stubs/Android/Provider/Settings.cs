// Stand-in for Android's Android.Provider.Settings (Mono.Android): the settings screens' intent actions, and
// Settings.Secure / Settings.Global values read from the phone's settings table.
using Android.Content;
using AndroidStub;

namespace Android.Provider
{
    /// <summary>
    /// Reads Secure and Global values from one shared phone settings table, ignoring the resolver
    /// argument.
    /// </summary>
    public static class Settings
    {
        public const string ActionSettings = "android.settings.SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionBatterySaverSettings = "android.settings.BATTERY_SAVER_SETTINGS";
        public const string ActionIgnoreBatteryOptimizationSettings = "android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS";
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";

        public static class Secure
        {
            public const string AndroidId = "android_id";
            public const string LocationMode = "location_mode";

            /// <summary>
            /// A stored value that is not an integer throws FormatException here, where Android
            /// throws SettingNotFoundException.
            /// </summary>
            public static int GetInt(ContentResolver cr, string name) => int.Parse(GetValue(name));

            public static string GetString(ContentResolver resolver, string name)
                => Phone.SystemSettings.TryGetValue(name, out var value) ? value : null;
        }

        public static class Global
        {
            public static int GetInt(ContentResolver cr, string name) => int.Parse(GetValue(name));
        }

        public class SettingNotFoundException : System.Exception
        {
            public SettingNotFoundException(string msg) : base(msg)
            {
            }
        }

        private static string GetValue(string name)
            => Phone.SystemSettings.TryGetValue(name, out var value) ? value : throw new SettingNotFoundException(name);
    }
}
