/*
 * Notification payload. ToString serializes the whole object to JSON with Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace TrackAndMonitor.Models
{
    public class NotificationEvent
    {
        public string Eventid { get; set; }

        public string DeviceId { get; set; }

        public string TypeId { get; set; }

        public string ShortMessage { get; set; }

        public string Message { get; set; }

        public string Euid { get; set; }

        public string Title { get; set; }

        public NotificationType NotificationType
        {
            // Parses TypeId again on every read and casts the result to NotificationType. A null
            // or non-numeric TypeId throws, and a number with no matching member still casts.
            get { return (NotificationType)int.Parse(TypeId); }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
