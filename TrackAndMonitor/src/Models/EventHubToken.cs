/*
 * Holds an authorization token with an event hub URL, an expiry timestamp, a source ID and an app
 * name.
 */
namespace TrackAndMonitor.Models
{
    public class EventHubToken
    {
        public string AuthorizationToken { get; set; }

        public string EventHubUrl { get; set; }

        public long ExpiryTimestamp { get; set; }

        public int SourceId { get; set; }

        public string AppName { get; set; }
    }
}
