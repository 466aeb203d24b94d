/*
 * Declares zone geofence upkeep: updating from zones, removing by id, restoring, purging all, and
 * moving a dynamic geofence by position and speed.
 */
using System.Collections.Generic;
using TrackAndMonitor.Models;

namespace TrackAndMonitor.Interfaces
{
    public interface IZoneGeofenceService
    {
        void UpdateZoneGeofences(IEnumerable<Zone> zones);

        void RemoveZoneGeofences(IEnumerable<string> zoneIds);

        void RestoreGeoFences();

        void PurgeAllZoneGeofences();

		void UpdateDynamicGeofence(double latitude, double longitude, double speed);
    }
}
