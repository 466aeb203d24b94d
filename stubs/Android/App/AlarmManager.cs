// Stand-in for Android's Android.App.AlarmManager (Mono.Android): alarms on the phone's clock. Setting an
// alarm for a PendingIntent replaces the one it had; when due, the PendingIntent is sent.
using System;
using System.Collections.Generic;
using AndroidStub;

namespace Android.App
{
    public enum AlarmType
    {
        RtcWakeup = 0
    }

    public sealed class AlarmManager : Java.Lang.Object
    {
        internal static readonly AlarmManager Instance = new AlarmManager();

        private readonly Dictionary<PendingIntent, object> _alarms = new Dictionary<PendingIntent, object>();

        private AlarmManager()
        {
        }

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => SetExactAndAllowWhileIdle(type, triggerAtMillis, operation);

        /// <summary>Fires at triggerAtMillis (Java time on the phone's clock), at once if that has passed.</summary>
        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            var key = new object();
            lock (_alarms)
            {
                Cancel(operation);
                _alarms[operation] = key;
            }
            Phone.At(DateTime.UnixEpoch.AddMilliseconds(triggerAtMillis), key, () =>
            {
                lock (_alarms)
                {
                    if (!_alarms.TryGetValue(operation, out var current) || current != key) return;
                    _alarms.Remove(operation);
                }
                operation.Send();
            });
        }

        public void Cancel(PendingIntent operation)
        {
            lock (_alarms)
            {
                if (_alarms.Remove(operation, out var key)) Phone.CancelTimer(key);
            }
        }
    }
}
