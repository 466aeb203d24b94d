/*
 * Extends the generic data manager for CmsData with key lookups that return a string or a typed
 * value given a default. It also covers cache validity, record counting, feature flags that can
 * take separate Android and iOS keys, and a BLE UUID service list.
 */
using System.Threading.Tasks;
using TrackAndMonitor.Models;

namespace TrackAndMonitor.Interfaces
{
    public interface ICmsManager : IManager<CmsData>
    {

        Task<string> GetValue(string key);

        Task<double> GetValue(string key, double defaultValue);

		Task<string> GetValue(string key, string defaultValue);

        Task<int> GetValue(string key, int defaultValue);

        string GetHardCodedValue(string key);

        Task<string> GetNonHardCodedValue(string key);

        bool IsCacheValid { get; }

        Task<int> RecordCount();

        Task<bool> IsFeatureEnabled(string androidCmsKey, string iOSCmsKey);

        Task<bool> IsFeatureEnabled(string key);
        Task<double> GetValueNoCache(string key, double defaultValue);
        Task<bool> GetValueNoCache(string key, bool defaultValue);
        Task<string> GetBleUuidsServiceList();
    }
}
