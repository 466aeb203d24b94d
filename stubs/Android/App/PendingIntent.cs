// Stand-in for Android's Android.App.PendingIntent (Mono.Android): a broadcast, service start or activity
// start kept for later. Asking again with the same kind, request code and intent (extras aside) gives the
// same PendingIntent: UpdateCurrent replaces its extras; Cancel ends it; OneShot ends it once sent.
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    [System.Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000,
        OneShot = 0x40000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private enum Kind
        {
            Broadcast,
            Service,
            Activity
        }

        private static readonly List<PendingIntent> Active = new List<PendingIntent>();

        private readonly Kind _kind;
        private readonly int _requestCode;
        private readonly bool _oneShot;
        private Intent _intent;
        private bool _canceled;

        private PendingIntent(Kind kind, int requestCode, Intent intent, bool oneShot)
        {
            _kind = kind;
            _requestCode = requestCode;
            _intent = intent;
            _oneShot = oneShot;
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => Get(Kind.Broadcast, requestCode, intent, flags);

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => Get(Kind.Service, requestCode, intent, flags);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => Get(Kind.Activity, requestCode, intent, flags);

        public void Cancel()
        {
            lock (Active)
            {
                Active.Remove(this);
                _canceled = true;
            }
        }

        /// <summary>Sends the intent with the fill-in's extras added; false once canceled.</summary>
        internal bool Send(Intent fillIn = null)
        {
            Intent intent;
            lock (Active)
            {
                // A canceled intent gives false here; Android's public Send throws
                // PendingIntent.CanceledException instead.
                if (_canceled) return false;
                intent = new Intent(_intent);
                if (_oneShot) Cancel();
            }
            if (fillIn != null) intent.PutExtras(fillIn);
            var context = Application.Context;
            switch (_kind)
            {
                case Kind.Broadcast: context.SendBroadcast(intent); break;
                case Kind.Service: context.StartService(intent); break;
                default: context.StartActivity(intent); break;
            }
            return true;
        }

        /// <summary>
        /// No flag beyond these two is checked in this stub; Android, for apps targeting API 31 or
        /// later, throws when neither FLAG_IMMUTABLE nor FLAG_MUTABLE is given.
        /// </summary>
        private static PendingIntent Get(Kind kind, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Active)
            {
                var existing = Active.Find(p => p._kind == kind && p._requestCode == requestCode && p._intent.FilterEquals(intent));
                if (existing == null)
                {
                    existing = new PendingIntent(kind, requestCode, new Intent(intent), flags.HasFlag(PendingIntentFlags.OneShot));
                    Active.Add(existing);
                }
                else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                {
                    existing._intent = new Intent(intent);
                }
                return existing;
            }
        }
    }
}
