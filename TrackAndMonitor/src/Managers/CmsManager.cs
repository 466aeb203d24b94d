using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using SQLite;

using TrackAndMonitor.Exceptions;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Interfaces;
using TrackAndMonitor.Models;
using Xamarin.Essentials;

namespace TrackAndMonitor.Managers
{
    /// <summary>
    /// CMS values from the backend (GetCMSValue), cached by key in the CmsData table of the app's
    /// SQLite file; a cached value is used until it is refreshed or the cache is cleared.
    /// </summary>
    public class CmsManager : ICmsManager
    {
        private SQLiteAsyncConnection database;

        private SQLiteAsyncConnection Database
        {
            get
            {
                if (database == null)
                {
                    database = new SQLiteAsyncConnection(AppContext.OSHelperService.GetLocalFilePath("ELOTSQLite.db3"));
                    // Id is the primary key; it holds the CMS key.
                    database.CreateTableAsync<CmsData>(CreateFlags.ImplicitPK).Wait();
                }
                return database;
            }
        }

        private IRestService Rest => AppContext.DataRestService ?? RestService.Instance;

        public string Identifier => nameof(CmsData);

        public DateTime? LastUpdated { get; set; }

        public bool IsCacheValid => Database.Table<CmsData>().CountAsync().Result > 0;

        public void DropTable()
        {
            Database.DropTableAsync<CmsData>().Wait();
            database = null;
        }

        public void ClearCache()
        {
            Database.DeleteAllAsync<CmsData>().Wait();
        }

        public async Task<IList<CmsData>> GetItemsAsync(bool forceRefresh = false)
        {
            if (forceRefresh)
            {
                await PullLatestAsync();
            }
            return await Database.Table<CmsData>().ToListAsync();
        }

        /// <summary>
        /// The cached item for the key, else the backend's value, which is then cached; null when
        /// the backend has none.
        /// </summary>
        public async Task<CmsData> GetItemAsync(string id, bool forceRefresh = false)
        {
            var item = forceRefresh ? null : await Database.FindAsync<CmsData>(id);
            if (item == null)
            {
                var value = await Rest.GetCMSValue(id);
                if (value == null)
                {
                    return null;
                }
                item = new CmsData { Id = id, Key = id, Value = value, UpdatedAt = DateTime.UtcNow };
                await UpsertAsync(item);
            }
            return item;
        }

        public async Task<bool> UpsertAsync(CmsData item)
        {
            LastUpdated = DateTime.UtcNow;
            return await Database.InsertOrReplaceAsync(item) > 0;
        }

        public async Task<bool> InsertAsync(CmsData item)
        {
            return await Database.InsertAsync(item) > 0;
        }

        public async Task<bool> UpdateAsync(CmsData item)
        {
            return await Database.UpdateAsync(item) > 0;
        }

        public async Task<bool> RemoveAsync(CmsData item)
        {
            return await Database.DeleteAsync(item) > 0;
        }

        public async Task<bool> PullLatestAsync()
        {
            foreach (var item in await Database.Table<CmsData>().ToListAsync())
            {
                await GetItemAsync(item.Id, true);
            }
            return true;
        }

        /// <summary>
        /// When the oldest cached value was fetched; DateTime.MinValue for an empty cache.
        /// </summary>
        public async Task<DateTime> MaxAge()
        {
            return (await Database.Table<CmsData>().ToListAsync()).Min(item => item.UpdatedAt) ?? DateTime.MinValue;
        }

        public Task<bool> SyncAsync()
        {
            return PullLatestAsync();
        }

        public async Task PurgeAsync()
        {
            await Database.DeleteAllAsync<CmsData>();
        }

        /// <summary>
        /// Throws CmsKeyValueNotFoundException when the key has no value.
        /// </summary>
        public async Task<string> GetValue(string key)
        {
            var item = await GetItemAsync(key);
            if (item?.Value == null)
            {
                throw new CmsKeyValueNotFoundException(key);
            }
            return item.Value;
        }

        public async Task<double> GetValue(string key, double defaultValue)
        {
            return double.TryParse(await GetValue(key, (string)null), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public async Task<string> GetValue(string key, string defaultValue)
        {
            try
            {
                return await GetValue(key);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public async Task<int> GetValue(string key, int defaultValue)
        {
            return int.TryParse(await GetValue(key, (string)null), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// The keys are the app's own texts (DialogHelper shows the key when no value is found), so
        /// a key's hard-coded value is the key itself.
        /// </summary>
        public string GetHardCodedValue(string key)
        {
            return key;
        }

        public Task<string> GetNonHardCodedValue(string key)
        {
            return GetValue(key);
        }

        public Task<int> RecordCount()
        {
            return Database.Table<CmsData>().CountAsync();
        }

        public Task<bool> IsFeatureEnabled(string androidCmsKey, string iOSCmsKey)
        {
            return IsFeatureEnabled(DeviceInfo.Platform == DevicePlatform.iOS ? iOSCmsKey : androidCmsKey);
        }

        public async Task<bool> IsFeatureEnabled(string key)
        {
            return bool.TryParse(await GetValue(key, (string)null), out var enabled) && enabled;
        }

        public async Task<double> GetValueNoCache(string key, double defaultValue)
        {
            return double.TryParse(await Rest.GetCMSValue(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public async Task<bool> GetValueNoCache(string key, bool defaultValue)
        {
            return bool.TryParse(await Rest.GetCMSValue(key), out var value) ? value : defaultValue;
        }

        /// <summary>
        /// The BLE service UUIDs (comma-separated) from the CMS, else the stored filter list.
        /// </summary>
        public Task<string> GetBleUuidsServiceList()
        {
            return GetValue("BleUuidsServiceList", PersistentSettings.UuidFilterList);
        }
    }
}
