// Stand-in for what the phone runs: its Android release and the installed app's package name and version.
namespace AndroidStub
{
    public static partial class Phone
    {
        /// <summary>The Android release, as Build.VERSION.Release gives it (e.g. "13").</summary>
        public static string OsVersion { get; set; } = "13";

        public static string AppPackageName { get; set; } = "trackandmonitor.droid";

        /// <summary>The installed app's version name.</summary>
        public static string AppVersionName { get; set; } = "1.0";
    }
}
