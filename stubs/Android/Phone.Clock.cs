// Part of the phone stand-in (no Android API): the phone's clock. It runs with real time and jumps forward
// on AdvanceTime; alarms and delayed posts wait for it and fire in time order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AndroidStub
{
    public static partial class Phone
    {
        private static readonly List<(DateTime Due, long Seq, object Key, Action Fire)> Timers = new List<(DateTime, long, object, Action)>();
        private static readonly Timer TimerWake = new Timer(_ => FireDue());
        private static long _timerSeq;
        private static long _clockOffsetTicks;

        /// <summary>The phone's wall clock (UTC).</summary>
        public static DateTime Now => DateTime.UtcNow.AddTicks(Interlocked.Read(ref _clockOffsetTicks));

        /// <summary>
        /// Time passes: what falls due on the way fires in time order, each at its own time, and (called off
        /// the main thread) the main thread handles it before the clock moves on.
        /// </summary>
        public static void AdvanceTime(TimeSpan span)
        {
            var target = Now + span;
            while (TakeDue(target) is { } timer)
            {
                MoveClockTo(timer.Due);
                timer.Fire();
                if (!IsMainThread) Run(() => { });
            }
            MoveClockTo(target);
            Rearm();
        }

        /// <summary>Runs fire at the given phone time (at once if it has passed); the key cancels it.</summary>
        internal static void At(DateTime due, object key, Action fire)
        {
            lock (Timers) Timers.Add((due, Interlocked.Increment(ref _timerSeq), key, fire));
            Rearm();
        }

        internal static void CancelTimer(object key)
        {
            lock (Timers) Timers.RemoveAll(t => t.Key == key);
        }

        private static void MoveClockTo(DateTime time)
        {
            var ahead = (time - Now).Ticks;
            if (ahead > 0) Interlocked.Add(ref _clockOffsetTicks, ahead);
        }

        private static (DateTime Due, long Seq, object Key, Action Fire)? TakeDue(DateTime until)
        {
            lock (Timers)
            {
                if (Timers.Count == 0) return null;
                var first = Timers.OrderBy(t => t.Due).ThenBy(t => t.Seq).First();
                if (first.Due > until) return null;
                Timers.Remove(first);
                return first;
            }
        }

        private static void FireDue()
        {
            while (TakeDue(Now) is { } timer)
            {
                try { timer.Fire(); }
                catch (Exception e) { Show($"FATAL EXCEPTION: timer: {e.GetBaseException()}"); }
            }
            Rearm();
        }

        /// <summary>Wakes at the next due time as real time passes (at least once a day).</summary>
        private static void Rearm()
        {
            lock (Timers)
            {
                var wait = Timers.Count == 0 ? Timeout.InfiniteTimeSpan : Timers.Min(t => t.Due) - Now;
                TimerWake.Change(wait == Timeout.InfiniteTimeSpan ? wait : TimeSpan.FromTicks(Math.Clamp(wait.Ticks, 0, TimeSpan.TicksPerDay)), Timeout.InfiniteTimeSpan);
            }
        }
    }
}
