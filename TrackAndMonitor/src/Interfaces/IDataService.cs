/*
 * Exposes the CMS manager through a single data-service property.
 */
namespace TrackAndMonitor.Interfaces
{
    public interface IDataService
    {
        ICmsManager CMSManager { get; }
    }
}
