/*
 * Declares location permission and service checks and a location-mode popup check.
 */
using Plugin.Permissions.Abstractions;

namespace TrackAndMonitor.Interfaces
{
    public interface ILocationService
    {
        PermissionStatus GetLocationPermissionAsync();

        bool IsLocationServicesOn();

        void CheckLocationModeToShowPopup();
    }
}
