// Stand-in for Android's Android.App.Service (Mono.Android): started services. A start creates the class
// the intent names (by reflection, OnCreate) if it is not running and calls OnStartCommand, on the main
// thread; a stop ends it (OnDestroy). Starting, going to the foreground and stopping print one line each.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.OS;
using AndroidStub;

namespace Android.App
{
    public enum StartCommandResult
    {
        NotSticky = 2
    }

    [Flags]
    public enum StartCommandFlags
    {
    }

    public abstract class Service : Context
    {
        private static readonly Dictionary<Type, Service> Running = new Dictionary<Type, Service>();
        private static int _lastStartId;
        private int _foregroundId;

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.NotSticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        /// <summary>The service goes to the foreground; its notification shows.</summary>
        public void StartForeground(int id, Notification notification)
        {
            Phone.Show($"{GetType().Name} in the foreground");
            _foregroundId = id;
            NotificationManager.Instance.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            Phone.Show($"{GetType().Name} leaves the foreground{(removeNotification ? ", notification removed" : "")}");
            if (removeNotification) NotificationManager.Instance.Cancel(_foregroundId);
        }

        public void StopSelf() => Stop(GetType(), $"{GetType().Name} stops itself");

        internal static ComponentName Start(Intent intent, bool foreground)
        {
            var type = intent.ComponentType;
            Phone.Show($"{(foreground ? "foreground service" : "service")} started: {type.Name} {intent.Action}");
            Phone.Post(() =>
            {
                Service service;
                bool created = false;
                lock (Running)
                {
                    if (!Running.TryGetValue(type, out service))
                    {
                        Running[type] = service = (Service)Activator.CreateInstance(type);
                        created = true;
                    }
                }
                if (created) service.OnCreate();
                service.OnStartCommand(intent, 0, Interlocked.Increment(ref _lastStartId));
            });
            return intent.Component;
        }

        /// <summary>Ends the running service of the type (OnDestroy on the main thread); false when none runs.</summary>
        internal static bool Stop(Type type, string line)
        {
            Service service;
            lock (Running)
            {
                if (!Running.Remove(type, out service)) return false;
            }
            Phone.Show(line);
            Phone.Post(service.OnDestroy);
            return true;
        }
    }

    /// <summary>Declares a service in the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }

        public string Permission { get; set; }

        public bool Exported { get; set; }

        public Android.Content.PM.ForegroundService ForegroundServiceType { get; set; }
    }

    /// <summary>A manifest receiver's filter: the broadcast's action is one of these, and its data has this scheme
    /// when one is given (the path is only matched under a host, which package: data has not).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string DataScheme { get; set; }

        public string DataPathPrefix { get; set; }

        internal bool Matches(Intent intent)
            => Array.IndexOf(Actions, intent.Action) >= 0 && (DataScheme == null ? intent.Data == null : intent.Data?.Scheme == DataScheme);
    }
}
