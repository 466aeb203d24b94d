// Stand-in for Android's Android.Content (Mono.Android): Context (system services, broadcasts, services,
// activities), BroadcastReceiver and its manifest attribute, and the content resolver. A broadcast reaches
// the receiver class an explicit intent names, or else the registered receivers and the app's manifest
// receivers (classes with [IntentFilter]) that match; each runs on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Bluetooth;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Locations;
using Android.OS;
using AndroidStub;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string BluetoothService = "bluetooth";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string PowerService = "power";

        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers =
            new List<(BroadcastReceiver, IntentFilter, Context)>();

        public virtual PackageManager PackageManager => new PackageManager();

        public virtual string PackageName => Phone.AppPackageName;

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual Resources Resources => Resources.Instance;

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case AlarmService: return AlarmManager.Instance;
                case BluetoothService: return BluetoothManager.Instance;
                case LocationService: return LocationManager.Instance;
                case NotificationService: return NotificationManager.Instance;
                case PowerService: return PowerManager.Instance;
                default: return null;
            }
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
            {
                Receivers.Add((receiver, filter, this));
            }
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers)
            {
                Receivers.RemoveAll(r => r.Receiver == receiver);
            }
        }

        public virtual void SendBroadcast(Intent intent)
        {
            if (intent.ComponentType != null)
            {
                Deliver(intent.ComponentType, intent);
                return;
            }
            lock (Receivers)
            {
                foreach (var (receiver, filter, context) in Receivers)
                {
                    if (filter.Matches(intent))
                    {
                        Phone.Post(() => receiver.OnReceive(context, intent));
                    }
                }
            }
            foreach (var type in Phone.AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Matches(intent))))
            {
                Deliver(type, intent);
            }
        }

        public virtual ComponentName StartService(Intent service) => Service.Start(service, false);

        public virtual ComponentName StartForegroundService(Intent service) => Service.Start(service, true);

        /// <summary>Stops the service the intent names; false when it was not running.</summary>
        public virtual bool StopService(Intent name) => Service.Stop(name.ComponentType, $"service stopped: {name.ComponentType.Name}");

        /// <summary>The phone opens the activity (a settings screen, another app); one for another app's
        /// class, or an intent with neither action nor class, is not found.</summary>
        public virtual void StartActivity(Intent intent)
        {
            if (intent.Component != null ? intent.Component.PackageName != PackageName : intent.Action == null)
            {
                throw new ActivityNotFoundException($"No Activity found to handle {intent}");
            }
            Phone.Show($"activity started: {intent}");
        }

        /// <summary>A manifest receiver: a new instance of the class gets the broadcast.</summary>
        private static void Deliver(Type receiverType, Intent intent)
        {
            Phone.Post(() => ((BroadcastReceiver)Activator.CreateInstance(receiverType)).OnReceive(Application.Context, intent));
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>Declares a manifest receiver; its [IntentFilter]s say which broadcasts it gets.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }

        public string Permission { get; set; }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>Queries go to the phone's contacts provider.</summary>
    public sealed class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        private ContentResolver()
        {
        }

        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
            => Phone.QueryContacts(uri, selection, selectionArgs);
    }
}
