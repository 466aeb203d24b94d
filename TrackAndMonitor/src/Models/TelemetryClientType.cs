/*
 * Lists telemetry client kinds with explicit codes, UNKNOWN being zero.
 */
namespace TrackAndMonitor.Models
{
    public enum TelemetryClientType
    {
        UNKNOWN = 0,
        LOCATOR = 1,
        T24x7 = 2,
        LTE = 3,
        MERAKIHOTSPOT = 4,
        TRACKANDMONITOR = 5,
    }
}
