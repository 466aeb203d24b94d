/*
 * Declares asynchronous operations for a second tracker family: usage counters, IMEI, battery,
 * device information, buzzer, a forced check-in and Wi-Fi scanning. Here GetBatteryInformation
 * returns Task<int> rather than a BatteryInformation object, and SetBuzzerTune defaults its tune
 * to 1. WiFiScan comes with and without a CancellationToken, and both overloads return a list of
 * gateways.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalroTec
{
    #region INortenorBluetoothTrackerInfoService interface

    public interface INortenorBluetoothTrackerInfoService : IDisposable
    {
        Task<int> GetBuzzerPlayCount(ILXTracker tracker);

        Task<int> GetBuzzerPlayDuration(ILXTracker tracker);

        Task<int> GetTotalAwakeDuration(ILXTracker tracker);

        Task<int> GetButtonPressCount(ILXTracker tracker);

        Task<int> GetConnectionCount(ILXTracker tracker);

        Task<int> GetTotalConnectionDuration(ILXTracker tracker);

        Task<string> GetImei(ILXTracker tracker);

        bool EnableButtonPressNotify(ILXTracker tracker, bool enable);

        Task<int> GetBatteryInformation(ILXTracker tracker);

        Task<DeviceInformation> GetDeviceInformation(ILXTracker tracker);

        Task<bool> SetBuzzerTune(ILXTracker tracker, int tune = 1);

        Task<bool> ForceDeviceCheckIn(ILXTracker tracker);

        Task<System.Collections.Generic.IList<WiFiGateway>> WiFiScan(ILXTracker tracker);

        Task<System.Collections.Generic.IList<WiFiGateway>> WiFiScan(ILXTracker tracker, CancellationToken token);
    }

    #endregion
}
