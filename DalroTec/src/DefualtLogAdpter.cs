namespace DalroTec
{
    /// <summary>
    /// this class can be used to log the content.
    /// This default implementation does not work on gui on any platfrom
    /// you need to write extensions for all platforms on your own.
    /// feel free to use this class. this implementation does not log any sensitive data like
    /// password or auth urls on console.
    /// </summary>
    public class DefualtLogAdpter : ILogAdpter
    {
        /// <summary>
        /// Throws if tracker is null. A missing UID is shown as "N/A".
        /// </summary>
        public string FindTrackerLog(ILXTracker tracker)
        {
            return $"Tracker found Name: {tracker.Name}, UID: {(tracker.LxUid ?? "N/A")}, MAC: {tracker.Mac}, Bat: {tracker.BatteryLevel}, RSSI: {tracker.Rssi},  Button Presses {tracker.ButtonPresses}";
        }

        public string ReadFromTrackerLog(string data)
        {
            return "Read from tracker " + data;
        }

        public string TrackerConnectStateChangedLog(ILXTracker tracker, string status)
        {
            // Uses the first non-null of name, UID and MAC.
            return $"Tracker {(tracker.Name ?? tracker.LxUid ?? tracker.Mac)} connect status change to {status}";
        }

        /// <summary>
        /// Returns null, so callers need to handle a missing message.
        /// </summary>
        public string UpdateTrackerLog(ILXTracker tracker)
        {
            return null;
        }

        public string WriteToTrackerLog(string data)
        {
            return "Write from tracker " + data;
        }

    }
}
