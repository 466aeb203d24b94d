// Stand-in for AndroidX Core's AndroidX.Core.App: NotificationCompat (the builder of a notification) and
// JobIntentService. Work enqueued for a JobIntentService class runs off the main thread, one item at a time:
// an instance is created (by reflection, OnCreate on the main thread) when work arrives, gets OnHandleWork
// for each item and is destroyed once its queue is empty.
using System;
using System.Collections.Concurrent;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidStub;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public const int PriorityHigh = 1;
        public const int DefaultVibrate = 2;
        public const int DefaultAll = -1;

        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            internal string Text { get; private set; }

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }

        /// <summary>Builds the notification; what the phone prints of it is its title and text.</summary>
        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string title) => Set(() => _notification.Title = title);

            public Builder SetContentText(string text) => Set(() => _notification.Text = text);

            /// <summary>
            /// Here a big-text style replaces the content text, while in AndroidX it sets only the
            /// expanded text.
            /// </summary>
            public Builder SetStyle(Style style) => Set(() => _notification.Text = (style as BigTextStyle)?.Text ?? _notification.Text);

            /// <summary>
            /// From here to SetChannelId the setters ignore their argument in this stub, as the
            /// constructor ignores its channel, unlike AndroidX, where they set the intent,
            /// auto-cancel, icon, colour, priority, defaults, ongoing flag and channel.
            /// </summary>
            public Builder SetContentIntent(PendingIntent intent) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetColor(int argb) => this;

            public Builder SetPriority(int priority) => this;

            public Builder SetDefaults(int defaults) => this;

            public Builder SetOngoing(bool ongoing) => this;

            public Builder SetChannelId(string channelId) => this;

            /// <summary>
            /// In this stub every Build returns the same Notification, while AndroidX builds a new
            /// one.
            /// </summary>
            public Notification Build() => _notification;

            private Builder Set(Action set)
            {
                set();
                return this;
            }
        }
    }

    public abstract class JobIntentService : Service
    {
        private static readonly ConcurrentDictionary<Type, Jobs> JobsByClass = new ConcurrentDictionary<Type, Jobs>();

        public static void EnqueueWork(Context context, Java.Lang.Class cls, int jobId, Intent work)
        {
            var jobs = JobsByClass.GetOrAdd(cls.Type, _ => new Jobs());
            lock (jobs) jobs.Pending++;
            jobs.Queue.Post(Phone.Busy(() =>
            {
                if (jobs.Service == null)
                {
                    Phone.Run(() =>
                    {
                        jobs.Service = (JobIntentService)Activator.CreateInstance(cls.Type);
                        jobs.Service.OnCreate();
                    });
                }
                try
                {
                    jobs.Service.OnHandleWork(work);
                }
                finally
                {
                    lock (jobs)
                    {
                        if (--jobs.Pending == 0 && jobs.Service is JobIntentService done)
                        {
                            jobs.Service = null;
                            Phone.Post(done.OnDestroy);
                        }
                    }
                }
            }));
        }

        protected abstract void OnHandleWork(Intent work);

        public override IBinder OnBind(Intent intent) => null;

        private sealed class Jobs
        {
            internal SerialQueue Queue { get; } = new SerialQueue();

            internal int Pending { get; set; }

            internal JobIntentService Service { get; set; }
        }
    }
}
