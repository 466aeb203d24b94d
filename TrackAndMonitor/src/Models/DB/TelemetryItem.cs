/*
 * SQLite row storing a data string with an address hash, a UTC timestamp and a minute-set number,
 * keyed by an auto-incremented ID.
 */
using SQLite;
using System;

namespace TrackAndMonitor.Models.DB
{
    public class TelemetryItem
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string Data { get; set; }
        public string AddressHash { get; set; }
        public DateTime UtcTimeStamp { get; set; }

        public int MinuteSet { get; set; }
    }
}
