/*
 * Builds and posts a local notification from the message, title and id carried in the broadcast
 * intent. Tapping it opens the app's launch activity, and on API 26 and later a high-importance
 * default channel is created first. Id 1001 gets a title and vibration only; any other id gets no
 * title and all default sound, vibration and lights.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using TrackAndMonitor.Helpers;

namespace TrackAndMonitor.Droid.Receiver
{
    [BroadcastReceiver(Enabled = true)]
    public class LocalNotificationBroadcastReceiver : BroadcastReceiver
    {

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                var message = intent.GetStringExtra("messageKey");
                var title = intent.GetStringExtra("titleKey");
                // A missing id falls back to 1, so such notifications replace one another.
                var notificationId = intent.GetIntExtra("notificationIdKey", 1);

                var launchIntent = Application.Context.PackageManager.GetLaunchIntentForPackage(Application.Context.PackageName);
                // The notification id doubles as the request code, so each id keeps its own
                // PendingIntent; UpdateCurrent refreshes an existing one with the new launch
                // intent.
                var pendingIntent = PendingIntent.GetActivity(Application.Context, notificationId, launchIntent, PendingIntentFlags.UpdateCurrent);

                NotificationCompat.Builder mBuilder;

#pragma warning disable CS0618 // Type or member is obsolete
                if (notificationId == 1001)
                {
                    mBuilder = new NotificationCompat.Builder(Application.Context, "default")
                    .SetContentIntent(pendingIntent)
                    .SetAutoCancel(true)
                    .SetContentTitle(title)
                    .SetSmallIcon(Resource.Drawable.icon_notification_36)
                    .SetColor(ContextCompat.GetColor(Application.Context, Resource.Color.custom_red))
                    .SetPriority(NotificationCompat.PriorityHigh)
                    .SetDefaults(NotificationCompat.DefaultVibrate)
                    .SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
                    .SetContentText(message);
                }
                else
                {
                    mBuilder = new NotificationCompat.Builder(Application.Context, "default")
                        .SetContentIntent(pendingIntent)
                        .SetAutoCancel(true)
                        .SetSmallIcon(Resource.Drawable.icon_notification_36)
                        .SetColor(ContextCompat.GetColor(Application.Context, Resource.Color.custom_red))
                        .SetPriority(NotificationCompat.PriorityHigh)                        
                        .SetDefaults(NotificationCompat.DefaultAll)
                        .SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
                        .SetContentText(message);
                }
#pragma warning restore CS0618 // Type or member is obsolete

                var notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

                // SdkInt above 25 means API 26 (Android O) or later, where a notification without
                // a channel is not shown; creating an existing channel again does not reset the
                // user's settings for it.
                if ((int)Build.VERSION.SdkInt > 25)
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    NotificationChannel channel = new NotificationChannel("default", "Eltera Track and Monitor Default", NotificationImportance.High);
#pragma warning restore CS0618 // Type or member is obsolete
                    channel.LockscreenVisibility = NotificationVisibility.Public;

                    notificationManager.CreateNotificationChannel(channel);
                    mBuilder.SetChannelId("default");
                }

                // Posting with an id that is already shown replaces that notification instead of
                // adding another.
                notificationManager.Notify(notificationId, mBuilder.Build());
            }
            catch (Exception ex)
            {
                // Any failure, including a null intent, is only tracked, and no notification is
                // posted.
                ex.Track();
            }
        }
    }
}
