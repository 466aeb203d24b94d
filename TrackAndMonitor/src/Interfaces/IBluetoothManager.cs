/*
 * Declares Bluetooth scanning and tracker handling: starting, stopping and restarting scans,
 * checking a connected tracker with SafeScan, listing observed trackers and looking one up by MAC
 * address. It also raises an event when a tracker's button is pressed, and sends log lines to the
 * LogOutput callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TrackAndMonitor.Managers.Bluetooth;
using DalroTec;

namespace TrackAndMonitor.Interfaces
{
    public interface IBluetoothManager
    {
        Task StartScanning();

        void AutoScan();

        void StopScanning();

        Task RestartScanning();

        Task<SafeScanResult> SafeScan(ILXTracker connectedTracker);

        void ClearObservedTrackers();

        Action<string> LogOutput { get; set; }

        bool IsScanning();

        bool isBluetoothOn();

        event EventHandler<ILXTracker> OnTrackerButtonPressed;

        void WireTrackerEvents();

        void UnWireTrackerEvents();

        List<BluetoothManager.LotTracker> ObservedTrackers { get; }

        ILXTracker GetDevice(string macAddress);

        Task AskPermissionToEnableBLE(Action action = null, Action cancelAction = null);
    }
}
