/*
 * Declares how local notifications are shown, optionally scheduled with an expiry time, and
 * cancelled one at a time or all at once, plus an async NotificationClick callback that takes a
 * string.
 */
using System;
using System.Threading.Tasks;
using TrackAndMonitor.Models;

namespace TrackAndMonitor.Interfaces
{
    public interface ILocalNotification
    {
        void ShowNotification(NotificationEvent notificationEvent, bool bIsScheduled = false, DateTime timeToExpire = new DateTime(), int notificationId = 0);

        void CancelNotification(int deviceId);

        Func<string, Task> NotificationClick { get; set; }

        void CancelAll();
    }
}
