/*
 * Declares calls that open the phone's location, Bluetooth, app, general and battery settings.
 */
namespace TrackAndMonitor.Interfaces
{
    public interface IPhoneSettings
    {
        void OpenLocationSettings();

        void OpenBluetoothSettings();

        void OpenAppSettings();

        void OpenGeneralSettings();

        void OpenBatterySettings();
    }
}
