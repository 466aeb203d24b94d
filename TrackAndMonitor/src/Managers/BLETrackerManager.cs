/*
 * Wraps the shared tracker service from CrossJallarel.Current: the constructor caches it and hooks
 * four of its events, and callers start and stop scans through it. Starting or stopping a scan
 * clears ObservedTrackers whenever that list exists. The Bluetooth state handler keeps a flag
 * across events so that a scan is started again after the adapter goes off and comes back on.
 * IsScanning reads the state of the shared service.
 */
using Jallarel;
using DalroTec;
using System.Collections.Generic;
using TrackAndMonitor.Models;

namespace TrackAndMonitor.Managers
{
    /// <summary>
    /// Subscribes to the shared Jallarel tracker service and manages scanning.
    /// </summary>
    public class BLETrackerManager
    {
        /// <summary>
        /// Cached from CrossJallarel.Current at construction. StartScanning, StopScanning and the
        /// Bluetooth handler all go through this reference.
        /// </summary>
        private ILXTrackerBasicService _trackerService;
        public List<LotTracker> ObservedTrackers { get; private set; }

        /// <summary>
        /// Starts false. It is set by a PoweredOff event and read by the next PoweredOn event, so a
        /// PoweredOn event alone, with no earlier Off, starts nothing.
        /// </summary>
        private bool _bluetoothWasOff;


        public BLETrackerManager()
        {
            if (_trackerService == null)
            {
                _trackerService = CrossJallarel.Current;

                // FindTracker and UpdatedTracker share one handler, so found and updated trackers
                // take the same path.
                _trackerService.FindTracker += OnUpdatedTracker;
                _trackerService.UpdatedTracker += OnUpdatedTracker;
                _trackerService.ButtonPressedFromTracker += OnButtonPressedFromTracker;
                _trackerService.BluetoothStateChanged += OnBluetoothStateChanged;
            }
        }

        public void StartScanning()
        {
            // The list is emptied before the scan starts, so entries from an earlier scan do not
            // carry over. A null list is skipped.
            if (ObservedTrackers != null)
            {
                ObservedTrackers.Clear();
            }

            _trackerService.StartScan(null);
        }

        public void StopScanning()
        {
            // The scan is stopped first and the list is emptied after it.
            _trackerService.StopScan(true);

            if (ObservedTrackers != null)
            {
                ObservedTrackers.Clear();
            }
        }

        public bool IsScanning()
        {
            // Reads the shared service directly, not the cached field. With no service the result
            // is false.
            if (CrossJallarel.Current == null)
            {
                return false;
            }

            return CrossJallarel.Current.State == AppBluetoothState.LXBluetoothTrackerStatePoweredOn;
        }

        private void OnButtonPressedFromTracker(ILXTracker obj)
        {
        }

        private void OnBluetoothStateChanged(AppBluetoothState state)
        {
            // A scan is restarted when Bluetooth is back on after Off. A stopped scan also reports
            // PoweredOn, so a start that finds the adapter still off is tried again at the next one.
            if(state == AppBluetoothState.LXBluetoothTrackerStatePoweredOff)
            {
                _bluetoothWasOff = true;
            }
            else if (state == AppBluetoothState.LXBluetoothTrackerStatePoweredOn && _bluetoothWasOff)
            {
                StartScanning();
                // Any state other than Scanning, not only PoweredOff, keeps the flag set for
                // another try.
                _bluetoothWasOff = _trackerService.State != AppBluetoothState.LXBluetoothTrackerStateScanning;
            }
        }

        private async void OnUpdatedTracker(ILXTracker obj)
        {
        }

    }
}
