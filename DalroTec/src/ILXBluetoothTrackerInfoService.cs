/*
 * Declares the tracker operations available over Bluetooth, each taking the target tracker:
 * counters, buzzer settings, device, battery and firmware details, and error flags. Most calls are
 * asynchronous Tasks, while the notify setters return bool synchronously. Factory reset, shipping
 * mode and regulatory testing each come in two overloads, one taking a token string and one that a
 * comment marks as needing no authentication. The service is disposable.
 */
using System;
using System.Threading.Tasks;

namespace DalroTec
{
    #region ILXBluetoothTrackerInfoService interface

    public interface ILXBluetoothTrackerInfoService : IDisposable
    {
        Task<bool> AuthenticateTracker(ILXTracker tracker);

        Task<int> GetButtonPressCount(ILXTracker tracker);

        Task<int> GetBuzzerTune(ILXTracker tracker);

        Task<bool> SetBuzzerTune(ILXTracker tracker, int tune);

        Task<int> GetBuzzerPeriod(ILXTracker tracker);

        Task<bool> SetBuzzerPeriod(ILXTracker tracker, int period);

        /// <summary>
        /// Sets both the tune and the period in a single call, whereas SetBuzzerTune and
        /// SetBuzzerPeriod each change one of them.
        /// </summary>
        Task<bool> SetPlayBuzzer(ILXTracker tracker, int tune, int period);

        Task<int> GetBuzzerPlayCount(ILXTracker tracker);

        Task<int> GetBuzzerPlayDuration(ILXTracker tracker);

        Task<int> GetTotalAwakeDuration(ILXTracker tracker);

        Task<int> GetConnectionCount(ILXTracker tracker);

        Task<int> GetTotalConnectionDuration(ILXTracker tracker);

        Task<string> GetAuthenticatedToken(ILXTracker tracker);

        Task<bool> GoToOTAMode(ILXTracker tracker, string token);

        Task<bool> PerformFactoryReset(ILXTracker tracker, string token);

        Task<bool> GotoShippingMode(ILXTracker tracker, string token);

        Task<bool> StartRegulatoryTesting(ILXTracker tracker, string token, int duration, RegulatoryTestingChannel channel);

        // authentication not required

        Task<bool> PerformFactoryReset(ILXTracker tracker);

        Task<bool> GotoShippingMode(ILXTracker tracker);

        Task<bool> StartRegulatoryTesting(ILXTracker tracker, int duration, RegulatoryTestingChannel channel);

        /// <summary>
        /// Returns bool directly instead of a Task, so the result is known as soon as the call
        /// returns.
        /// </summary>
        bool EnableButtonPressNotify(ILXTracker tracker, bool enable);

        /// <summary>
        /// Marked Obsolete with error set to true, so any call to it fails to compile.
        /// </summary>
        [Obsolete("Call EnableButtonPressNotify instead of this.", true)]
        bool SetButtonPressNotifyCallBack(ILXTracker tracker, bool enable, Action<int> callBack);

        /// <summary>
        /// The callback receives an int each time it is invoked while the notification is enabled.
        /// </summary>
        bool SetBuzzerTuneNotifyCallBack(ILXTracker tracker, bool enable, Action<int> callBack);

        Task<DeviceInformation> GetDeviceInformation(ILXTracker tracker);

        Task<BatteryInformation> GetBatteryInformation(ILXTracker tracker);

        Task<string> GetFirmwareRevision(ILXTracker tracker);

        Task<short> GetPatchVersion(ILXTracker tracker);

        Task<TrackerErrorFlags> GetErrorFlags(ILXTracker tracker);

        Task<bool> ClearErrorFlags(ILXTracker tracker);
    }

    #endregion
}
