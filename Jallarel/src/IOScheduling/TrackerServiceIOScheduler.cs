using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jallarel.IOScheduling
{
    public interface ITrackerServiceIOScheduler : IDisposable
    {
        Task<T> RunIoSequence<T>(Func<ITrackerServiceIO, Task<T>> sequence);
    }

    /// <summary>
    /// Runs one IO sequence at a time, in the order they were asked for, so the steps of a
    /// multi-step sequence never interleave with another sequence's.
    /// </summary>
    public class TrackerServiceIOScheduler : ITrackerServiceIOScheduler
    {
        private readonly SemaphoreSlim _turn = new SemaphoreSlim(1, 1);
        private readonly ITrackerServiceIO _io;

        public TrackerServiceIOScheduler(ILXTrackerServiceWithDelegate nativeImplement)
        {
            _io = new TrackerServiceIO(nativeImplement);
        }

        public async Task<T> RunIoSequence<T>(Func<ITrackerServiceIO, Task<T>> sequence)
        {
            await _turn.WaitAsync().ConfigureAwait(false);
            try
            {
                return await sequence(_io).ConfigureAwait(false);
            }
            finally
            {
                _turn.Release();
            }
        }

        public void Dispose()
        {
            _io.Dispose();
        }
    }
}
