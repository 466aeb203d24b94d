/*
 * String, exception and sequence helpers: toast display on the UI thread through a notifier
 * resolved from the dependency service, string truncation, crash reporting that swallows its own
 * failures, and null-or-empty checks and formatting.
 */
using TrackAndMonitor.Helpers.Interface;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TrackAndMonitor.Helpers
{
    public static class Extensions
    {
        public static void ToToast(this string message,
            ToastNotificationType type = ToastNotificationType.Info,
            string title = null,
            ToastNotificationDuration duration = ToastNotificationDuration.Short)
        {
            // The notifier is resolved and called on the main thread; if none is registered, Get
            // yields null and the toast is skipped.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Without a title, the upper-cased type name is used, e.g. Info gives INFO.
                DependencyService.Get<IToastNotifier>()?.Notify(type, title ?? type.ToString().ToUpper(), message, duration);
            });
        }

        public static string TrimToMaxLen(this string source, int maxLength)
        {
            // A null source throws here; "abcdef" with maxLength 3 returns "abc".
            if (source.Length <= maxLength)
            {
                return source;
            }
            else
            {
                return source.Substring(0, maxLength);
            }
        }

        public static void Track(this Exception ex, string message = null)
        {
            // Errors raised while reporting are caught and discarded, so tracking never throws to
            // the caller.
            try
            {
                string stackTrace = ex.GetBaseException().StackTrace;
                if (stackTrace?.Length > 101)
                {
                    stackTrace = stackTrace.Substring(0, 100);
                }

                Crashes.TrackError(ex);
            }
            catch { }
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // Runs eagerly and in order; an exception from action stops the loop.
            foreach (T element in source)
            {
                action(element);
            }
        }

        public static bool IsNullOrEmpty(this string source)
        {
            return string.IsNullOrEmpty(source);
        }

        public static bool IsNotNullOrEmpty(this string source)
        {
            return !string.IsNullOrEmpty(source);
        }

        public static bool IsNullOrWhiteSpace(this string source)
        {
            return string.IsNullOrWhiteSpace(source);
        }

        public static string Fmt(this string s, params object[] args)
        {
            // Null or empty format strings are returned unchanged instead of reaching
            // string.Format.
            return (!IsNullOrEmpty(s)) ? string.Format(s, args) : s;
        }
    }
}
