/*
 * Holds the last DeviceInformation and BatteryInformation, both readable and settable.
 */
namespace DalroTec
{
    public interface ITrackerDeviceInformationChache
    {
        DeviceInformation CachedDeviceInformation { get; set; }
        BatteryInformation CachedBatteryInformation { get; set; }
        
    }
}
