using System;
using System.Threading.Tasks;

namespace TrackAndMonitor.Helpers
{
    /// <summary>
    /// Holds a task that is finished while the app is in the foreground and pending while it is
    /// not.
    /// </summary>
    public static class AppActiveTracker
	{
        public static IAppActiveTracker tracker;
        private static TaskCompletionSource<object> appIsActiveCompletionSource;

        public static bool IsReseted { get; private set; }

		static AppActiveTracker()
		{
			appIsActiveCompletionSource = new TaskCompletionSource<object>();
			// Completed at start so callers never wait before the platform tracker reports a
			// state.
			appIsActiveCompletionSource.TrySetResult(true);
		}

		/// <summary>
		/// Call this method within platform specific `Init` function in custom
		/// application class.
		/// </summary>
		/// <param name="stateTracker">Platform specific instance of `IAppActiveTracker`</param>
		public static void Init(IAppActiveTracker stateTracker)
		{
			if (tracker != null)
				throw new InvalidOperationException("Can only init AppActiveTracker once");

			tracker = stateTracker;

			tracker.AppBecameActive += () =>
			{
				appIsActiveCompletionSource.TrySetResult(true);
                IsReseted = false;
			};

			tracker.AppBecameInActive += () =>
			{
                // After ResetTask the pending source is kept, so callers already waiting on it are
                // not left with an orphaned task.
                if (!IsReseted)
                {
                    appIsActiveCompletionSource = new TaskCompletionSource<object>();
                }
            };
		}

		/// <summary>
		/// This task will resolve when the app comes to the foreground.
		/// return `Task.CompletedTask` that is already finished if the app is in the foreground now
		/// </summary>
		/// <returns></returns>
		public static Task WaitForAppToBeActive()
		{
			return appIsActiveCompletionSource.Task;
		}

        /// <summary>
        /// Forces later waits to block until the next AppBecameActive; repeat calls before that do
        /// nothing.
        /// </summary>
        public static void ResetTask()
        {
            if (!IsReseted)
            {
                appIsActiveCompletionSource = new TaskCompletionSource<object>();
                IsReseted = true;
            }
        }
	}
}
