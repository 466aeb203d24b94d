/*
 * Combines into one older interface the calls for scanning, connection, authentication, buzzer and
 * counters, tokens, firmware update, mode and Wi-Fi. The Obsolete attribute passes true for its
 * error flag, so any code that names this interface fails to compile.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;


namespace DalroTec
{
    [Obsolete("No used any more, replaced by ILXTrackerBasicService", true)]
    public interface ILXTrackerService:IDisposable
    {
        void StartScan();

        void StopScan(bool cleanAllFoundTrackers = false);

        /// <summary>
        /// Callbacks here are settable Action properties, not events, so assigning one replaces any
        /// delegate set before unless the caller combines them.
        /// </summary>
        Action<ILXTracker> FindTracker { get; set; }

        Action<ILXTracker> UpdatedTracker { get; set; }

        Action<string> LogOutput { get; set; }

        bool CheckPermission();

        AppBluetoothState State { get; }


        Task<bool> ConnectToTracker(ILXTracker tracker);

        [Obsolete("use DisconnectFromTracker instead")]
        Task<bool> DisConnectToTracker(ILXTracker tracker);

        Task<bool> DisconnectFromTracker(ILXTracker tracker);

        Task<bool> AuthenticateTracker(ILXTracker tracker);

        bool AutoConnect { get; set; }
        bool AutoAuthentication { get; set; }

        IList<ILXTracker> TrackersFound { get;}

        

        Task<int> GetButtonPressCount(ILXTracker tracker);

        Task<int> GetBuzzerTune(ILXTracker tracker);

        Task<bool> SetBuzzerTune(ILXTracker tracker, int tune);

        Task<int> GetBuzzerPeriod(ILXTracker tracker);

        Task<bool> SetBuzzerPeriod(ILXTracker tracker, int period);

        Task<bool> SetPlayBuzzer(ILXTracker tracker, int tune, int period);

        Task<int> GetBuzzerPlayCount(ILXTracker tracker);

        Task<int> GetBuzzerPlayDuration(ILXTracker tracker);

        Task<int> GetTotalAwakeDuration(ILXTracker tracker);

        Task<int> GetConnectionCount(ILXTracker tracker);

        Task<int> GetTotalConnectionDuration(ILXTracker tracker);

        /// <summary>
        /// Returns a string, the same type that the token parameters of GoToOTAMode,
        /// PerformFactoryReset and GotoShippingMode take.
        /// </summary>
        Task<string> GetAuthenticatedToken(ILXTracker tracker);

        Task<bool> GoToOTAMode(ILXTracker tracker,string token);

        Task<bool> PerformFactoryReset(ILXTracker tracker, string token);

        Task<bool> GotoShippingMode(ILXTracker tracker, string token);


        /// <summary>
        /// These update methods share names with the LXTrackerOTASteps members, which list
        /// LoadFirmwareFile, GetImageInfo, StartDFU, ReceiveFWImage, ValidateFW and
        /// ActiveImageAndReset in that order.
        /// </summary>
        FirmwareFileInfo LoadFirmwareFile(Stream fileStream);

        Task<int> StartDFU(ILXTracker tracker, int offSet,int signature,int imageVersion,int CRC16,int imageLength,int reserved);

        Task<int> ValidateFW(ILXTracker tracker, int signature);

        /// <summary>
        /// progress is an Action&lt;int,int&gt;, the same shape as OnSendingImageProgress in
        /// ILXTrackerOTAService.
        /// </summary>
        Task<int> ReceiveFWImage(ILXTracker tracker, int signature,int imageLength,byte []rawData, Action<int,int>progress);

        bool ActiveImageAndReset(ILXTracker tracker);

        bool ResetSystem(ILXTracker tracker);

        Task<ImageInfo> GetImageInfo(ILXTracker tracker, int signature);

        /// <summary>
        /// Each notify setter takes an enable flag and an Action&lt;int&gt; that receives an int
        /// value.
        /// </summary>
        bool SetButtonPressNotifyCallBack(ILXTracker tracker, bool enable, Action<int> callBack);

        bool SetBuzzerTuneNotifyCallBack(ILXTracker tracker, bool enable, Action<int> callBack);

        Task<TrackerMode> GetMode(ILXTracker tracker);

        Task<bool> SetMode(ILXTracker tracker, TrackerMode mode);


        Task<bool> GetArmed(ILXTracker tracker);

        Task<bool> SetArmed(ILXTracker tracker, bool armed);


        /// <summary>
        /// Safe zones here are WiFiGateway objects, whereas the hybrid service keys them by a BSSID
        /// string.
        /// </summary>
        Task<List<WiFiGateway>> GetSafeZones(ILXTracker tracker);

        Task<bool> AddSafeZone(ILXTracker tracker, WiFiGateway zone);

        Task<List<SafeDevice>> GetSafeDevices(ILXTracker tracker);

        Task<bool> AddSafeDevice(ILXTracker tracker, SafeDevice device);

        Task<bool> GetConfigured(ILXTracker tracker);

        Task<bool> SetConfigured(ILXTracker tracker,bool configured);

        Task<WiFiGateway> GetHomeWiFi(ILXTracker tracker);

        Task<bool> SetHomeWiFi(ILXTracker tracker, HomeWiFi homeWiFi);

        Task<List<WiFiGateway>> WiFiScan(ILXTracker tracker);

        Task<bool> Pause(ILXTracker tracker);

        Task<List<WiFiLocation>> GetLocationHistory(ILXTracker tracker);

        Task<bool> ClearLocationhistory(ILXTracker tracker);
    }
}
