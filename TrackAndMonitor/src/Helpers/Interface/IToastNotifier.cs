namespace TrackAndMonitor.Helpers.Interface
{
    /// <summary>
    /// Platform toast shown by Extensions.ToToast.
    /// </summary>
    public interface IToastNotifier
    {
        void Notify(ToastNotificationType type, string title, string message, ToastNotificationDuration duration);
    }
}
