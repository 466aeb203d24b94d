/*
 * Declares a generic data manager for BaseModel types. It covers item reads that can force a
 * refresh, insert, update, upsert and remove calls that return bool, and sync, pull, purge,
 * table-drop and max-age queries.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using TrackAndMonitor.Models;

namespace TrackAndMonitor.Interfaces
{
    public interface IManager<T> where T : BaseModel
    {
        string Identifier { get; }

        DateTime? LastUpdated { get; set; }

        void DropTable();
        void ClearCache();

        Task<IList<T>> GetItemsAsync(bool forceRefresh = false);

        Task<T> GetItemAsync(string id, bool forceRefresh = false);

        Task<bool> UpsertAsync(T item);
        Task<bool> InsertAsync(T item);

        Task<bool> UpdateAsync(T item);

        Task<bool> RemoveAsync(T item);

        Task<bool> PullLatestAsync();
        Task<DateTime> MaxAge();

        Task<bool> SyncAsync();

        Task PurgeAsync();
    }
}
