/*
 * Groups an array of Telemetry records under a version string and a correlation ID.
 */
using System;

namespace TrackAndMonitor.Models
{
    public class EventHubTelemetry
    {
        public string Version { get; set; }
        public string CorrelationId { get; set; }
        public Telemetry[] Telemetry { get; set; }
    }
}
