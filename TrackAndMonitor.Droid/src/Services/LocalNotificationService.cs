/*
 * Schedules local notifications as exact wake-up alarms. Each alarm fires a broadcast to
 * LocalNotificationBroadcastReceiver carrying the message, title, id and device id as extras, and
 * alarms are cancelled by rebuilding a matching PendingIntent. The last built intent is kept in a
 * field, so cancelling works only after ShowNotification has run on the same instance.
 */
using System;
using TrackAndMonitor.CustomControls;
using TrackAndMonitor.Droid.Receiver;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Interfaces;
using TrackAndMonitor.Models;
using Android.App;
using Android.Content;

[assembly: Xamarin.Forms.Dependency(typeof(TrackAndMonitor.Droid.Services.LocalNotificationService))]
namespace TrackAndMonitor.Droid.Services
{
    public class LocalNotificationService : ILocalNotification
    {
        private Intent _alarmIntent;
        private PendingIntent _pendingIntent;


        public Func<string, System.Threading.Tasks.Task> NotificationClick { get; set; }

        public async void ShowNotification(NotificationEvent notificationEvent, bool bIsScheduled = false, DateTime timeToExpire = default(DateTime), int notificationId = 0)
        {
            if (notificationEvent == null)
                return;

            //// create an intent to broadcast where alarm goes off (not just limited to app)
            //enables broadcast to go off even when app is killed
            _alarmIntent = new Intent(Application.Context, typeof(LocalNotificationBroadcastReceiver));

            if (bIsScheduled)
            {
                _alarmIntent.PutExtra("messageKey", notificationEvent.Message);
                _alarmIntent.PutExtra("titleKey", notificationEvent.Title);
                _alarmIntent.PutExtra("notificationIdKey", notificationId);
                _alarmIntent.PutExtra("notificationDeviceIdKey", notificationEvent.DeviceId);

                // The request code is notificationId, so scheduling again with the same id updates
                // that pending intent and replaces its alarm instead of adding another.
                _pendingIntent = PendingIntent.GetBroadcast(Application.Context, notificationId, _alarmIntent, PendingIntentFlags.UpdateCurrent);

                // Get the alarm manager service and schedule it to go off at the expiry time
                var alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);

                var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // DateTime subtraction ignores Kind, so timeToExpire must already be UTC. Ten
                // seconds after the epoch yields 10000 ms, the absolute wall-clock time RtcWakeup
                // expects.
                var timeDifference = (long)(timeToExpire - time)
                    .TotalMilliseconds;
                alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, timeDifference, _pendingIntent);

            }
        }

        public void CancelNotification(int deviceId)
        {
            if (_alarmIntent != null)
            {
                // Matches the alarm whose request code equals the argument, so callers must pass
                // the notificationId used when scheduling.
                _pendingIntent = PendingIntent.GetBroadcast(Application.Context, deviceId, _alarmIntent, PendingIntentFlags.UpdateCurrent);

                var alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);

                alarmManager.Cancel(_pendingIntent);
            }
        }

        public void CancelAll()
        {
            // Removes notifications already shown; alarms still pending are not cancelled here.
            var notificationManager = NotificationManager.FromContext(Application.Context);
            notificationManager?.CancelAll();
        }


    }
}
