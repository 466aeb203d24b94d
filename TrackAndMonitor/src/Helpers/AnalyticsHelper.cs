/*
 * Sends App Center analytics events through static async void helpers, which return to the caller
 * at their first await, so callers cannot tell when or whether an event was sent. Each helper
 * first returns without sending when App Center is not configured or analytics is disabled. For
 * timing, a caller takes GetStartTime before some work and passes it to TrackTimedEvent
 * afterwards.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TrackAndMonitor.Helpers
{
    public static class AnalyticsHelper
    {
        public static DateTime GetStartTime()
        {
            return DateTime.UtcNow;
        }

        public static async void TrackTimedEvent(string eventType, string name, DateTime startTime)
        {
            // Elapsed time is taken before the awaited enabled check, so that wait is not counted;
            // e.g. type "Page", name "Home" and 2.5 elapsed seconds give event "Page,Home" with
            // Duration(sec) "2.5", formatted in the current culture.
            var duration = DateTime.UtcNow - startTime;

            string eventName = $"{eventType},{name}";
            var parameters = new Dictionary<string, string> { { "Duration(sec)", $"{duration.TotalSeconds}" } };

            if (!AppCenter.Configured || !await Analytics.IsEnabledAsync())
            {
                return;
            }
           
            Analytics.TrackEvent(eventName, parameters);
        }

        public static async void TrackEvent(string eventName, Dictionary<string, string> parameters)
        {

            if (!AppCenter.Configured || !await Analytics.IsEnabledAsync())
            {
                return;
            }

            var parametersList = parameters.Select(kvp => kvp.Key + ": " + kvp.Value.ToString());
            string.Join(Environment.NewLine, parametersList);
            Analytics.TrackEvent(eventName, parameters);
        }

        public static async void TrackEvent(string eventName, string parameter = null)
        {
            if (!AppCenter.Configured || !await Analytics.IsEnabledAsync())
            {
                return;
            }

            // A non-empty parameter is sent as the single property "Param"; otherwise the event
            // carries no properties.
            if (parameter.IsNotNullOrEmpty())
            {
                var parameters = new Dictionary<string, string> { { "Param",  parameter} };
                Analytics.TrackEvent(eventName, parameters);
            }
            else
            {
                Analytics.TrackEvent(eventName);
            }
           
        }


    }
}
