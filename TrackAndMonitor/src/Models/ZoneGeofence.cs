/*
 * SQLite row storing a zone's string ID, centre coordinates, radius and UTC timestamp. It is keyed
 * by an auto-incremented integer that is separate from ZoneGeofenceID.
 */
using SQLite;
using System;

namespace TrackAndMonitor.Models
{
    public class ZoneGeofence
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string ZoneGeofenceID { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Radius { get; set; }

        public DateTime UtcTimeStamp { get; set; }
    }
}
