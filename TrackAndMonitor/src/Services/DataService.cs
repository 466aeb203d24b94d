using TrackAndMonitor.Interfaces;
using TrackAndMonitor.Managers;

namespace TrackAndMonitor.Services
{
    /// <summary>
    /// The app's data access; CMS values come through CMSManager.
    /// </summary>
    public class DataService : IDataService
    {
        public ICmsManager CMSManager { get; } = new CmsManager();
    }
}
