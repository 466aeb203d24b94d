// Stand-in for the phone's main (UI) thread, Android's main looper: work posted here runs one item at a
// time, and awaits that start on it continue on it.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace AndroidStub
{
    public static partial class Phone
    {
        private static readonly BlockingCollection<Action> MainQueue = new BlockingCollection<Action>();
        private static readonly Thread MainThread = StartMainThread();
        private static int _busy;

        public static bool IsMainThread => Thread.CurrentThread == MainThread;

        /// <summary>Queues work on the main thread.</summary>
        public static void Post(Action action)
        {
            Interlocked.Increment(ref _busy);
            MainQueue.Add(action);
        }

        /// <summary>Wraps work the phone runs off the main thread (jobs), so that Settle waits for it too.</summary>
        internal static Action Busy(Action action)
        {
            Interlocked.Increment(ref _busy);
            return () =>
            {
                try { action(); }
                finally { Interlocked.Decrement(ref _busy); }
            };
        }

        /// <summary>Runs work on the main thread and waits for it; its exception is rethrown here.</summary>
        public static void Run(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Waits until the main thread (and the jobs) have had nothing to do for the given quiet time.</summary>
        public static void Settle(int quietMilliseconds = 300, int timeoutMilliseconds = 20000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < deadline)
            {
                Thread.Sleep(20);
                if (Volatile.Read(ref _busy) > 0)
                    quietSince = DateTime.UtcNow;
                else if ((DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMilliseconds)
                    return;
            }
        }

        private static Thread StartMainThread()
        {
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
                foreach (var action in MainQueue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Show($"FATAL EXCEPTION: main: {e.GetBaseException()}"); }
                    finally { Interlocked.Decrement(ref _busy); }
                }
            }) { IsBackground = true, Name = "main" };
            thread.Start();
            return thread;
        }

        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
