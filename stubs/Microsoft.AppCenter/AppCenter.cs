// Stand-in for Microsoft.AppCenter's AppCenter, Analytics and Crashes: nothing is configured until the app
// calls Start; once started, events and errors are reported as one line each on the console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }

        public static void Start(string appSecret, params Type[] services) => Configured = true;

        internal static void Report(string line)
        {
            if (Configured)
            {
                Console.WriteLine($"[AppCenter] {line}");
            }
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static Task<bool> IsEnabledAsync() => Task.FromResult(AppCenter.Configured);

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
            => AppCenter.Report($"event {name}" + (properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"))));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception)
            => AppCenter.Report($"error {exception.GetType().Name}: {exception.Message}");
    }
}
