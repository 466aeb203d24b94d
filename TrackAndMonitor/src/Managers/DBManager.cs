/*
 * Stores telemetry, location-query, geofence and temporary telemetry rows in one SQLite database
 * through a single async connection opened in the constructor. Telemetry rows are saved one by
 * one, read back newest-first in batches, and thinned to one row per address hash and minute set.
 * They are deleted after they are sent or when the table grows past a limit. Reading temporary
 * telemetry also deletes it. Geofence zones are upserted by zone id and removed by id or all at
 * once. Several methods swallow exceptions and return partial counts instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SQLite;

using TrackAndMonitor.Models;
using TrackAndMonitor.Models.DB;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Interfaces;

namespace TrackAndMonitor.Managers
{
    public class DBManager : IDBManager
    {
        readonly SQLiteAsyncConnection database;

        public DBManager(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            // Each Wait blocks the constructor until its table exists, so no query can run against
            // a missing table; a failure surfaces here wrapped in an AggregateException.
            database.CreateTableAsync<TelemetryItem>().Wait();
            database.CreateTableAsync<DeviceLocationQueryItem>().Wait();
            database.CreateTableAsync<ZoneGeofence>().Wait();
            database.CreateTableAsync<TelemetryTemp>().Wait();
        }

        #region TELEMETRY Related
        public Task<int> GetTelemetryItemCountByTimeAsync(string addressHash, DateTime timeStamp)
        {
            // The look-back window is a fixed 60 seconds in native foreground mode and otherwise
            // the scan buffer preference; with a 300-second buffer, only rows stamped in the last
            // five minutes are counted.
            double bufferSeconds = AppContext.IsNativeFG == true ? 60 : AppContext.ELotPreferences.BLEScanBufferTimeInSeconds;
            DateTime incomingBufferTime = DateTime.UtcNow.AddSeconds(-bufferSeconds);

            // The window is measured back from the current UTC time, and AddressHash must match
            // exactly, so an address has to produce the same stored string every time.
            return database.Table<TelemetryItem>().Where(item => item.AddressHash.Equals(addressHash) && item.UtcTimeStamp > incomingBufferTime).CountAsync();
        }

        public Task<List<TelemetryItem>> GetLatestTelemetryItemsByCount(int count)
        {
            // Descending ID puts the most recently inserted rows first; a table smaller than count
            // returns all its rows.
            return database.Table<TelemetryItem>().OrderByDescending(item => item.ID).Take(count).ToListAsync();
        }

        public List<TelemetryItem> GetLatestFilteredTelemetryItemsByCount(List<TelemetryItem> telemetryItems)
        {
            // Keeps one row per address hash and minute set. Last takes the final row of each
            // group in input order, which for a batch from GetLatestTelemetryItemsByCount is the
            // one with the lowest ID. Groups come out sorted by address hash.
            var filteredTelemetryItems =
            telemetryItems.GroupBy(r => new { r.AddressHash, r.MinuteSet })
                                 .OrderBy(g => g.Key.AddressHash)
                                 .Select(g => g.ToList().Last())
                                 .ToList();

            return filteredTelemetryItems;
        }

        public async Task<int> PurgeOldTelemetryItemsByCount(int count)
        {
            // Example: with count 1000 and 1200 rows, Take gets 250, so the 250 lowest IDs are
            // deleted and 950 rows remain, 50 below the limit.
            int currentTelementryCount = await database.Table<TelemetryItem>().CountAsync();
            // If the table holds fewer than count minus 50 rows, Take gets zero and nothing is
            // deleted.
            var oldItems = await database.Table<TelemetryItem>().OrderBy(item => item.ID).Take(Math.Max(0, (currentTelementryCount + 50) - count)).ToListAsync();
            return await DeleteItemsAsync(oldItems);
        }

        public Task<List<TelemetryItem>> GetTelemetryItemsAsync()
        {
            return database.Table<TelemetryItem>().ToListAsync();
        }


        public async Task<List<DeviceLocationQueryItem>> GetDeviceLocationQueryItems()
        {
            return await database.Table<DeviceLocationQueryItem>().ToListAsync();
        }

        public async Task<int> GetTelemetryCount()
        {
            return await database.Table<TelemetryItem>().CountAsync();
        }

        /// <summary>
        /// Deletes row by row; the first exception ends the loop silently, and the result is the
        /// number of rows deleted before it.
        /// </summary>
        public async Task<int> DeleteItemsAsync(List<TelemetryItem> items)
        {
            int cnt = 0;
            try
            {
                foreach (var item in items)
                {
                    int ret = await database.DeleteAsync(item);
                    cnt = cnt + ret;
                }
            }
            catch (Exception ) { }
            return cnt;
        }

        public async Task<int> DeleteItemAsync(TelemetryItem item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<int> SaveItemAsync(TelemetryItem item)
        {
            int res = 0;
            try
            {
                // ID zero marks a row not yet stored, so it is inserted; any other ID updates the
                // stored row. On an exception the error is tracked and 0 is returned.
                if (item.ID != 0)
                {
                    res = await database.UpdateAsync(item);
                }
                else
                {
                    res = await database.InsertAsync(item);
                }

            }
            catch (Exception ex)
            {
                ex.Track("########DBManager SaveItemAsync Exception #########");
            }

            return res;
        }
        /// <summary>
        /// Loads the whole table, then deletes through DeleteItemsAsync, so an error partway leaves
        /// the remaining rows stored.
        /// </summary>
        public async Task PurgeTelementry()
        {
            var items = await GetTelemetryItemsAsync();
            await DeleteItemsAsync(items);
        }

        #endregion

        #region DeviceLocationQueryItem
        public async Task<int> InsertDeviceLocationQueryItem(DeviceLocationQueryItem item)
        {
            int res = 0;
            try
            {
                if (item.ID != 0)
                {
                    res = await database.UpdateAsync(item);
                }
                else
                {
                    res = await database.InsertAsync(item);
                }
            }
            catch (Exception ex)
            {
                ex.Track();
            }
            return res;
        }

        public async Task PurgeDeviceLocationQueryItems()
        {
            var items = await GetDeviceLocationQueryItems();
            // Exceptions here are not caught and reach the caller, leaving later rows undeleted.
            foreach (var item in items)
            {
                await database.DeleteAsync(item);
            }
        }
        #endregion

        #region Temp Telemetry 
        public async Task SaveTempTelemetryAsync(Telemetry telemetry)
        {
            // Only the fields passed to the TelemetryTemp constructor are kept;
            // GetTempTelemetryListAsync copies the same set back.
            await database.InsertAsync(new TelemetryTemp(
                telemetry.AdvertisingData,
                telemetry.RSSI,
                telemetry.Macaddress,
                telemetry.BatteryLevel,
                telemetry.SignalDateTime,
                telemetry.MobileSpeedAtTelemetryEvent,
                telemetry.AppVersion,
                telemetry.TelemetryClient,
                telemetry.MobileLastRecordedMotionActivity,
                telemetry.MobileOS));
        }

        public async Task<List<Telemetry>> GetTempTelemetryListAsync()
        {
            List<Telemetry> returnList = new List<Telemetry>();
            var tempItemList = await database.Table<TelemetryTemp>().ToListAsync();

            // Rows are deleted only after all are copied; an empty table returns an empty list.
            // DeleteAllAsync swallows errors, so rows it fails to delete come back again on the
            // next call.
            if (tempItemList.Count > 0)
            {
                foreach (var item in tempItemList)
                {
                    Telemetry tmpTelemtry = new Telemetry();

                    tmpTelemtry.AdvertisingData = item.AdvertisingData;
                    tmpTelemtry.RSSI = item.RSSI;
                    tmpTelemtry.Macaddress = item.Macaddress;
                    tmpTelemtry.BatteryLevel = item.BatteryLevel;
                    tmpTelemtry.SignalDateTime = item.SignalDateTime;
                    tmpTelemtry.MobileSpeedAtTelemetryEvent = item.MobileSpeedAtTelemetryEvent;
                    tmpTelemtry.AppVersion = item.AppVersion;
                    tmpTelemtry.TelemetryClient = item.TelemetryClient;
                    tmpTelemtry.MobileOS = item.MobileOS;
                    tmpTelemtry.MobileLastRecordedMotionActivity = item.MobileLastRecordedMotionActivity;
                    returnList.Add(tmpTelemtry);
                }
                await DeleteAllAsync(tempItemList);
            }
            return returnList;
        }

        public async Task PurgeTempTelemetryAsync()
        {
            List<TelemetryTemp> tempTelemetryItemsList = await database.Table<TelemetryTemp>().ToListAsync();
            await DeleteAllAsync(tempTelemetryItemsList);
        }

        /// <summary>
        /// Works for any mapped row type. Null or empty input returns at once; an exception stops
        /// the remaining deletes and is swallowed.
        /// </summary>
        public async Task DeleteAllAsync<T>(List<T> items)
        {
            try
            {
                if (items == null || !items.Any()) { return; }
                foreach (var item in items)
                {
                    await database.DeleteAsync(item);
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region GEO FENCE (ZONES)
        public async Task InsertGeoFencedZone(Zone zone)
        {
            // Upsert keyed on ZoneGeofenceID: a new id inserts, an existing id has its position,
            // radius and timestamp overwritten. zone.UpdatedAt must have a value, since reading
            // Value on an empty nullable throws InvalidOperationException.
            var item = await database.Table<ZoneGeofence>().Where(z => z.ZoneGeofenceID.Equals(zone.ZoneId)).FirstOrDefaultAsync();
            if (item == null)
            {
                var zoneGeoFence = new ZoneGeofence
                {
                    ZoneGeofenceID = zone.ZoneId,
                    Latitude = zone.Latitude,
                    Longitude = zone.Longitude,
                    Radius = zone.Radius,
                    UtcTimeStamp = zone.UpdatedAt.Value
                };

                await database.InsertAsync(zoneGeoFence);
            }
            else
            {
                item.Latitude = zone.Latitude;
                item.Longitude = zone.Longitude;
                item.Radius = zone.Radius;
                item.UtcTimeStamp = zone.UpdatedAt.Value;
                await database.UpdateAsync(item);
            }
        }

        public async Task InsertGeoFencedZones(IEnumerable<Zone> zones)
        {
            foreach (var zone in zones)
            {
                await InsertGeoFencedZone(zone);
            }
        }

        public async Task RemoveGeoFencedZones(IEnumerable<string> zoneIds)
        {
            // Stored zones are loaded once and each requested id is looked up in that list; ids
            // with no stored zone are skipped.
            var geoFences = await GetGeoFencedZonesAsync();

            foreach (var id in zoneIds)
            {
                var removedZone = geoFences.FirstOrDefault(x => x.ZoneGeofenceID == id);
                if (removedZone != null)
                {
                    await database.DeleteAsync(removedZone);
                }
            }
        }

        public async Task RemoveAllGeoFencedZones()
        {
            var existingGeoFences = await GetGeoFencedZonesAsync();
            foreach (var item in existingGeoFences)
            {
                await database.DeleteAsync(item);
            }
        }
        public async Task<IList<ZoneGeofence>> GetGeoFencedZonesAsync()
        {
            return await database.Table<ZoneGeofence>().ToListAsync();
        }
        #endregion
    }
}
