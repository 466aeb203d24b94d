/*
 * Extension helpers for tasks: racing a task against a delay, mapping its result, replacing
 * failures of one exception type with a value, and timing execution. The timeout helpers do not
 * cancel the task, which keeps running after a TimeoutException is thrown.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DalroTec
{
	public static class TaskExtensions
	{
		public static async Task Timeout<T>(this Task task, TimeSpan timeout, string timeoutMessage = null)
		{
			Task timeoutTask = Task.Delay(timeout);
			if (await Task.WhenAny(timeoutTask, task) == timeoutTask)
			{
				throw new TimeoutException(timeoutMessage ?? "Operation timed out");
			}
		}

		public static async Task<T> Timeout<T>(this Task<T> task, TimeSpan timeout, string timeoutMessage = null)
		{
			Task delay = Task.Delay(timeout);
			if (await Task.WhenAny(delay, task) == delay)
			{
				throw new TimeoutException(timeoutMessage ?? "Operation timed out");
			}

			// Awaiting the already finished task returns its result or rethrows its exception.
			return await task;
		}

		public static async Task<TOut> MapTo<TIn, TOut>(this Task<TIn> task, Func<TIn, TOut> transform)
		{
			var input = await task;
			return transform(input);
		}

		/// <summary>
		/// A TException or any subclass of it yields valueOnError; other exceptions propagate.
		/// </summary>
		public static async Task<T> Handle<TException, T>(this Task<T> task, T valueOnError) where TException : Exception
		{
			try
			{
				return await task;
			}
			catch (TException e) when
				(e.GetType() == typeof(TException) || e.GetType().IsSubclassOf(typeof(TException)))
			{
				return valueOnError;
			}
		}

		public static async Task<T> Handle<TException, T>(this Task<T> task, Func<TException, T> valueOnError) where TException : Exception
		{
			try
			{
				return await task;
			}
			catch (TException e) when
				(e.GetType() == typeof(TException) || e.GetType().IsSubclassOf(typeof(TException)))
			{
				return valueOnError(e);
			}
		}

		public static async Task<T> TimeExecution<T>(Func<Task<T>> createTaskToTime, Action<TimeSpan> onCompleted)
		{
			// The stopwatch covers creating the task as well as awaiting it, and onCompleted runs
			// only when the task succeeds.
			var stopwatch = Stopwatch.StartNew();
			var result = await createTaskToTime();
			stopwatch.Stop();
			onCompleted(stopwatch.Elapsed);
			return result;
		}
	}
}
