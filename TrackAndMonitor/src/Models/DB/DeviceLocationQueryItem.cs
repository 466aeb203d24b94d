/*
 * SQLite row holding one query ID string, keyed by an auto-incremented integer.
 */
using SQLite;

namespace TrackAndMonitor.Models.DB
{
    public class DeviceLocationQueryItem
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string QueryID { get; set; }
    }
}
