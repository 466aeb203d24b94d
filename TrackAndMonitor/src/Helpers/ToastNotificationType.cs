/*
 * Defines four toast notification kinds and two durations, Short and Long.
 */
namespace TrackAndMonitor.Helpers
{
    public enum ToastNotificationType
    {
        Info,
        Success,
        Error,
        Warning
    }

    public enum ToastNotificationDuration
    {
        Short,
        Long
    }
}
