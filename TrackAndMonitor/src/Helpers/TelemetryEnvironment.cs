/*
 * Names telemetry environments, with NONE as zero and CUSTOM_URL last.
 */
namespace TrackAndMonitor.Helpers
{
    public enum TelemetryEnvironment
    {
        NONE = 0,
        CI3 = 1,
        CI4 = 2,
        CSIT = 3,
        PROD = 4,
        CUSTOM_URL = 5
    }
}
