// Part of the phone stand-in (no Android API): a thread that runs posted callbacks one after
// another, as Android's looper and binder threads deliver them, off the caller's thread.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidStub
{
    internal sealed class SerialQueue
    {
        private readonly object _lock = new object();
        private Task _tail = Task.CompletedTask;

        public void Post(Action action)
        {
            lock (_lock)
            {
                _tail = _tail.ContinueWith(_ => Run(action), CancellationToken.None,
                    TaskContinuationOptions.None, TaskScheduler.Default);
            }
        }

        public void PostDelayed(Action action, TimeSpan delay)
        {
            if (delay <= TimeSpan.Zero) Post(action);
            else Task.Delay(delay).ContinueWith(_ => Post(action), TaskScheduler.Default);
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // On a phone an exception in a callback stops the app; here it is reported.
                Console.Error.WriteLine($"FATAL EXCEPTION in callback: {e}");
            }
        }
    }
}
