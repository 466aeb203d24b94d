/*
 * Acts as the entry point for working with trackers. StartScan and StopScan drive discovery,
 * FindTracker and UpdatedTracker report trackers, and TrackersFound lists them. ConnectToTracker
 * and DisconnectFromTracker manage links, while the per-kind info services and OTAService are
 * exposed as properties. Bluetooth availability is read from State and followed through
 * BluetoothStateChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace DalroTec
{
    public interface ILXTrackerBasicService : IDisposable
    {
        ILXTrackerConstants ConstantsConfig { get; set; }
       

        void StartScan(AndroidConnectionSettings setting = null);

        /// <summary>
        /// cleanAllFoundTrackers defaults to false, so a plain StopScan() call passes false.
        /// </summary>
        void StopScan(bool cleanAllFoundTrackers = false);

        event Action<ILXTracker> FindTracker;
         
        event Action<ILXTracker> UpdatedTracker;

        event Action<string> LogOutput;

        event Action<ILXTracker> ButtonPressedFromTracker;

        bool CheckPermission();

        AppBluetoothState State { get; }

        event Action<AppBluetoothState> BluetoothStateChanged;

        Task<bool> ConnectToTracker(ILXTracker tracker);

        /// <summary>
        /// This overload takes a CancellationToken, so the caller can cancel a pending connect.
        /// </summary>
        Task<bool> ConnectToTracker(ILXTracker tracker, CancellationToken token);

        /// <summary>
        /// Marked Obsolete without the error flag, so callers still compile but get a warning.
        /// </summary>
        [Obsolete("use DisconnectFromTracker instead")]
        Task<bool> DisConnectToTracker(ILXTracker tracker);

        Task<bool> DisconnectFromTracker(ILXTracker tracker);

        IList<ILXTracker> TrackersFound { get; }

        ILXBluetoothTrackerInfoService BluetoothTrackerInfoService { get; }

        ILXHybridTrackerInfoService HybridTrackerInfoService { get; }

        ILXEnterpriseTrackerInfoService EnterpriseTrackerInfoService { get; }

        INortenorBluetoothTrackerInfoService NortenorBluetoothTrackerInfoService { get; }

        ILXTrackerOTAService OTAService { get; }

        bool NotifyFoundOTADevices { get; set; }

        void SetLogAdpter(ILogAdpter adpter);
    }
}
