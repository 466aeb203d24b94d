/*
 * Lists the two mobile platforms, iOS and Android, by name.
 */
namespace TrackAndMonitor.Models
{
    public enum MobileOSType
    {
        IOS,
        ANDROID
    }
}
