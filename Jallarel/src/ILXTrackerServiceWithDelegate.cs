/*
 * Declares the native Bluetooth layer the SDK drives. The OTA adapter treats a false return from
 * WriteData or EnableNotification as failure and waits for the outcome on DidReadValueFromTracker
 * or DidWriteValueFromTracker.
 */
using System;
using System.Collections.Generic;
using DalroTec;

namespace Jallarel
{
    /// <summary>
    /// The native Bluetooth side of the SDK: scanning, connecting, reading, writing and
    /// notifications, with the results reported through the events and delegates below.
    /// </summary>
    public interface ILXTrackerServiceWithDelegate : IDisposable
    {
        ILXTrackerConstants ConstantsConfig { get; set; }

        AppBluetoothState State { get; }

        /// <summary>
        /// The OTA adapter uses this as the size of each image chunk it writes.
        /// </summary>
        int MaxCharacteristicWriteLength { get; }

        List<ILXTracker> TrackersFound { get; }

        Authentication AuthHelper { get; }

        Action BluetoothStateChanged { get; set; }

        Action<ILXTracker> ButtonPressUpdateFromAdv { get; set; }

        event EventHandler<ILXTracker> DidConnectToTracker;
        event EventHandler<ILXTracker> DidDisconnectFromTracker;
        event EventHandler<ILXTracker> DidFindTracker;
        event EventHandler<ILXTracker> DidUpdateTracker;
        /// <summary>
        /// The string is a characteristic UUID; the OTA adapter compares it with Guid.Parse, so
        /// letter case does not matter.
        /// </summary>
        event Action<string, byte[]> DidReadValueFromTracker;
        event Action<string, byte[]> DidWriteValueFromTracker;

        bool CheckPermission();

        void StartScan(AndroidConnectionSettings setting = null);

        void StopScan(bool cleanAllFoundTrackers = false);

        bool ConnectToTracker(ILXTracker tracker);

        bool DisconnectTracker(ILXTracker tracker);

        bool ReadData(ILXTracker tracker, string svcUUID, string cbcUUID);

        bool WriteData(ILXTracker tracker, byte[] data, string svcUUID, string cbcUUID, bool withResponse = false);

        bool EnableNotification(ILXTracker tracker, string svcUUID, string cbcUUID, bool enable);
    }
}
