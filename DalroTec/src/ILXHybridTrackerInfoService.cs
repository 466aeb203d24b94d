/*
 * Adds, on top of the Bluetooth tracker calls, the operations of a tracker that can also scan
 * Wi-Fi: scans, mode, arming and pause control, home Wi-Fi, safe-zone and safe-device lists,
 * location history, Wi-Fi module programming and cloud endpoint settings. Most settings come as
 * Get and Set pairs, where the setter returns a bool for its outcome. State can be pulled with
 * GetTrackerState, or followed through HybridTackerStateChanged after
 * EnableHybridTackerStateNotify is turned on.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DalroTec
{
    /// <summary>
    /// Inherits every member of ILXBluetoothTrackerInfoService, so an instance can be passed
    /// wherever that interface is expected.
    /// </summary>
    public interface ILXHybridTrackerInfoService : ILXBluetoothTrackerInfoService,IDisposable
    {
        Task<IList<WiFiGateway>> WiFiScan(ILXTracker tracker);

        /// <summary>
        /// SafeScan and HomeScan share the SafeScanResult type, whose values are None, Eltera,
        /// Zone and Home.
        /// </summary>
        Task<SafeScanResult> SafeScan(ILXTracker tracker);
        Task<SafeScanResult> HomeScan(ILXTracker tracker);

        /// <summary>
        /// Takes a HybridTrackerAction value and returns a bool for the outcome.
        /// </summary>
        Task<bool> SetTrackerAction(ILXTracker tracker, HybridTrackerAction action);

        /// <summary>
        /// The hash is passed as raw bytes; an MD5 digest is 16 bytes long.
        /// </summary>
        Task<bool> PerformLostModeFactoryReset(ILXTracker tracker, byte[] jwtTokenMd5Hash);

        Task<HybridTrackerState> GetTrackerState(ILXTracker tracker);

        /// <summary>
        /// Returns a bool directly rather than a Task, unlike the other tracker calls here.
        /// </summary>
        bool EnableHybridTackerStateNotify(ILXTracker tracker, bool enable);
        /// <summary>
        /// Handlers receive each HybridTrackerState as the only Action argument, with no sender.
        /// </summary>
        event Action<HybridTrackerState> HybridTackerStateChanged;

        Task<TrackerMode> GetMode(ILXTracker tracker);

        Task<bool> SetMode(ILXTracker tracker, TrackerMode mode);

        Task<bool> GetArmed(ILXTracker tracker);

        Task<bool> SetArmed(ILXTracker tracker, bool armed);

        Task<bool> GetConfigured(ILXTracker tracker);

        Task<bool> SetConfigured(ILXTracker tracker, bool configured);

        Task<bool> Pause(ILXTracker tracker);

        Task<bool> Unpause(ILXTracker tracker);

        Task<string> GetHomeWiFiSSID(ILXTracker tracker);

        Task<bool> SetHomeWiFi(ILXTracker tracker, string SSID, string password);

        Task<bool> ValidateHomeWiFi(ILXTracker tracker);

        Task<bool> SetHomeWiFiToken(ILXTracker tracker, string token);

        Task<bool> SetJWTToken(ILXTracker tracker, string token);

        /// <summary>
        /// GetJWTToked returns JWTTokenDetails, not the plain string that SetJWTToken takes.
        /// </summary>
        Task<JWTTokenDetails> GetJWTToked(ILXTracker tracker);

        Task<bool> RunDailyCheckin(ILXTracker tracker);

        Task<IList<string>> GetSafeZones(ILXTracker tracker);

        /// <summary>
        /// Safe zones are keyed by a BSSID string here; GetSafeZones returns them as an
        /// IList&lt;string&gt;.
        /// </summary>
        Task<bool> AddSafeZone(ILXTracker tracker, string BSSID);

        Task<bool> RemoveSafeZone(ILXTracker tracker, string BSSID);

        Task<bool> ClearSafeZone(ILXTracker tracker);

        /// <summary>
        /// The pause duration is whole seconds as an int, as is the passive scan period below.
        /// </summary>
        Task<int> GetPauseDurationInSeconds(ILXTracker tracker);

        Task<bool> SetPauseDurationInSeconds(ILXTracker tracker, int duration);

        Task<int> GetPassiveScanPeriodInSeconds(ILXTracker tracker);
        
        Task<bool> SetPassiveScanPeriodInSeconds(ILXTracker tracker, int duration);

        Task<bool> AddSafeDevice(ILXTracker tracker, SafeDevice device);

        Task<IList<SafeDevice>> GetSafeDevices(ILXTracker tracker);

        Task<IList<WiFiLocation>> GetLocationHistory(ILXTracker tracker);

        Task<bool> ClearLocationhistory(ILXTracker tracker);

        /// <summary>
        /// Voltages come back as int here, whereas the enterprise service reads battery and rail
        /// volts as double.
        /// </summary>
        Task<int> GetBatteryVoltage(ILXTracker tracker);

        Task<int> GetRailVoltage(ILXTracker tracker);

        Task<ChargeState> GetChargeStatus(ILXTracker tracker);

        

        /// <summary>
        /// Returns a bool here, whereas the enterprise service's self-test returns an int.
        /// </summary>
        Task<bool> AccelerometerSelfTest(ILXTracker tracker);

        Task<string> GetESPVersion(ILXTracker tracker);

        Task<string> GetESPMacAddress(ILXTracker tracker);
        Task<bool> WiFiProgramStart(ILXTracker tracker);

        Task<bool> WiFiProgramReset(ILXTracker tracker);

        Task<bool> PerformESPOta(ILXTracker tracker);

        Task<bool> PerformBackupOTA(ILXTracker tracker);


        /// <summary>
        /// The hostname and each endpoint path below are read and written as plain strings, and
        /// each setter returns a bool for its outcome.
        /// </summary>
        Task<string> GetCloudEndpointHostname(ILXTracker tracker);
        Task<bool> SetCloudEndpointHostname(ILXTracker tracker, string hostname);

        Task<string> GetDailyEndpointPath(ILXTracker tracker);
        Task<bool> SetDailyEndpointPath(ILXTracker tracker, string endpointPath);

        Task<string> GetFirmwareOtaCheckEndpointPath(ILXTracker tracker);
        Task<bool> SetFirmwareOtaCheckEndpointPath(ILXTracker tracker, string endpointPath);

        Task<string> GetBulkUploadCheckEndpointPath(ILXTracker tracker);
        Task<bool> SetBulkUploadCheckEndpointPath(ILXTracker tracker, string endpointPath);

        Task<string> GetTokenRefreshEndpointPath(ILXTracker tracker);
        Task<bool> SetTokenRefreshEndpointPath(ILXTracker tracker, string endpointPath);
    }
}
