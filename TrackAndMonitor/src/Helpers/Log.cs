/*
 * Debug-only logging helpers: because of Conditional("DEBUG"), calls to these methods are removed
 * from any calling code compiled without DEBUG defined. Most bodies are empty, so even in debug
 * builds their calls do nothing. Only WriteLine(string, bool) has an effect: it reports the
 * message as an App Center "Log" event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace TrackAndMonitor.Helpers
{
    using Diag = System.Diagnostics;

    /// <summary>
    /// Class to replace Console.WriteLine, Debug.WriteLine, Debug.Assert
    /// </summary>
    public static class Log
    {
        [Diag.Conditional("DEBUG")]
        public static void Assert(bool condition)
        {
        }

        [Diag.Conditional("DEBUG")]
        public static void Assert(bool condition, string message)
        {
        }

        [Diag.Conditional("DEBUG")]
        public static void WriteLine(object value)
        {
        }

        [Diag.Conditional("DEBUG")]
        public static void WriteLine(string message, bool isEnabled = true)
        {

            // Add parameters
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // The message goes under the key "data" after TrimToMaxLen with 125. Unlike
            // AnalyticsHelper, this calls Analytics.TrackEvent directly, with no Configured or
            // IsEnabledAsync check.
            parameters.Add("data", message.TrimToMaxLen(125));
            Analytics.TrackEvent("Log", parameters);

        }

        [Diag.Conditional("DEBUG")]
        public static void WriteLine(string format, params object[] args)
        {
        }

        [Diag.Conditional("DEBUG")]
        public static void WriteLineIf(bool condition, string message)
        {
        }

        private static string AppendTime(this String source) => $"{DateTime.UtcNow:O} - {source}";
    }
}
