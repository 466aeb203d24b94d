// Stand-in for Android's Android.Content (Mono.Android): Context, Intent, IntentFilter and
// BroadcastReceiver. Registered receivers get matching broadcasts on the main thread.
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Content.PM;
using AndroidStub;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";

        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers =
            new List<(BroadcastReceiver, IntentFilter, Context)>();

        public virtual PackageManager PackageManager => new PackageManager();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return name == BluetoothService ? BluetoothManager.Instance : null;
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
            {
                Receivers.Add((receiver, filter, this));
            }
            return null;
        }

        public virtual void SendBroadcast(Intent intent)
        {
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
        }
    }

    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

        public virtual Intent PutExtra(string name, int value)
        {
            _extras[name] = value;
            return this;
        }

        public virtual int GetIntExtra(string name, int defaultValue)
        {
            return _extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        internal virtual bool Matches(Intent intent) => _actions.Contains(intent.Action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}
