/*
 * Holds one version string each for iOS and for Android.
 */
namespace TrackAndMonitor.Models
{
    public class AppVersionInfo
    {
        public string version_ios { get; set; }

        public string version_android { get; set; }
    }
}
