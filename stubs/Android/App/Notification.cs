// Stand-in for Android's notifications in Android.App (Mono.Android): the notification, its channel and the
// notification manager. A notification posted prints one line with its title and text.
using System;
using System.Collections.Generic;
using AndroidStub;

namespace Android.App
{
    public enum NotificationImportance
    {
        Min = 1,
        Low = 2,
        High = 4
    }

    public enum NotificationVisibility
    {
        Public = 1
    }

    [Flags]
    public enum NotificationDefaults
    {
        Lights = 4
    }

    public enum NotificationPriority
    {
        Low = -1
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title { get; set; }

        internal string Text { get; set; }

        public override string ToString() => Title == null ? Text : $"{Title}: {Text}";
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The id and name are dropped in this stub; Android's channel keeps both and returns them
        /// from its Id and Name.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Importance = importance;
        }

        public NotificationImportance Importance { get; set; }

        public NotificationVisibility LockscreenVisibility { get; set; }

        /// <summary>
        /// Lights, vibration and sound are ignored in this stub; Android stores each setting on the
        /// channel.
        /// </summary>
        public void EnableLights(bool lights)
        {
        }

        public void EnableVibration(bool vibration)
        {
        }

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes)
        {
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        /// <summary>The notifications in the phone's shade, by id.</summary>
        private readonly Dictionary<int, Notification> _shown = new Dictionary<int, Notification>();

        private NotificationManager()
        {
        }

        public static NotificationManager FromContext(Android.Content.Context context) => Instance;

        /// <summary>Channels only group the app's notifications in the phone's settings.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Notify(int id, Notification notification)
        {
            lock (_shown) _shown[id] = notification;
            Phone.Show($"notification {id}: {notification}");
        }

        public void Cancel(int id)
        {
            lock (_shown) _shown.Remove(id);
        }

        public void CancelAll()
        {
            lock (_shown) _shown.Clear();
        }
    }
}
