/*
 * Wraps the CrossJallarel tracker service to scan for Bluetooth trackers and keep an
 * observedTrackers list of each tracker with the UTC time it was last seen. The service's find and
 * update events add or refresh entries, and a background loop drops stale ones every second. The
 * event handlers and the loop run on different threads and share the list under lock(this).
 * Starting a scan first builds a UUID filter from preferences and checks location and Bluetooth
 * availability. The _isScanRestarting and isBLEScanRunning flags stop RestartScanning, Bluetooth
 * state changes and EnableBluetoothAndStartScanning from starting overlapping scans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jallarel;
using DalroTec;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Interfaces;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace TrackAndMonitor.Managers.Bluetooth
{
    public class BluetoothManager : IBluetoothManager
    {
        #region Constants, AndroidConnectionSettings

        internal ILXTrackerBasicService trackerService;
        private ILXHybridTrackerInfoService trackerInfoService;
        private ILXTrackerOTAService _otaService;
        private const string LX_TOKEN_NOT_SET = "Not Set";
        private const string LX_TOKEN_ERROR = "Error";
        /// <summary>
        /// Set for the whole stop, delay and start sequence of RestartScanning, so that other paths
        /// do not start a scan in between.
        /// </summary>
        private bool _isScanRestarting = false;

        private ILXTrackerConstants LXConstants;

        #endregion

        private DateTime lastEventHubApiCall;
        private CancellationTokenSource workerCancellationSource;
        private bool isTrackerEventsWired;
        private bool hasFilterList;
        /// <summary>
        /// Set only by StartScanning and cleared by StopScanning; AutoScan starts the service
        /// without touching it.
        /// </summary>
        private bool isBLEScanRunning;


        public List<LotTracker> ObservedTrackers => observedTrackers;

        public event EventHandler<ILXTracker> OnTrackerButtonPressed;


        /// <summary>
        /// Shared between event handlers running on the thread pool and the pruning loop; every
        /// method here takes lock(this) around it, but callers of ObservedTrackers read it without
        /// the lock.
        /// </summary>
        internal List<LotTracker> observedTrackers = new List<LotTracker>();

        public BluetoothManager()
        {
            workerCancellationSource = new CancellationTokenSource();

            // On a new instance both fields are still null, so this branch always takes the
            // service and its info service from CrossJallarel.Current.
            if (trackerService == null || trackerInfoService == null)
            {
                trackerService = CrossJallarel.Current;
                trackerInfoService = trackerService.HybridTrackerInfoService;
            }

            if (_otaService == null)
            {
                _otaService = CrossJallarel.Current.OTAService;
            }

            WireTrackerEvents();
        }

        #region Basic Tracker Methods

        public void WireTrackerEvents()
        {
            if (!isTrackerEventsWired)
            {
                trackerService.FindTracker += OnUpdatedTracker;
                trackerService.UpdatedTracker += OnUpdatedTracker;
                trackerService.ButtonPressedFromTracker += OnButtonPressedFromTracker;
                trackerService.BluetoothStateChanged += OnBluetoothStateChanged;

                // The worker is started without awaiting it. Its first pass runs up to Task.Delay
                // and returns here, and the loop condition is checked only after the one-second
                // delay. By then, isTrackerEventsWired has been set true on the next line, so the
                // loop keeps running until UnWireTrackerEvents or cancellation.
                ObserveredTrackerWorker(workerCancellationSource.Token);
                isTrackerEventsWired = true;
            }
        }
        public void UnWireTrackerEvents()
        {
            trackerService.FindTracker -= OnUpdatedTracker;
            trackerService.UpdatedTracker -= OnUpdatedTracker;
            trackerService.ButtonPressedFromTracker -= OnButtonPressedFromTracker;
            trackerService.BluetoothStateChanged -= OnBluetoothStateChanged;
            isTrackerEventsWired = false;
        }

        /// <summary>
        /// Runs the list update on the thread pool so the SDK's event thread is not blocked waiting
        /// for the lock.
        /// </summary>
        private async void OnUpdatedTracker(ILXTracker obj)
        {
            await Task.Run(() =>
            {
                lock (this)
                {
                    // Entries are matched by Mac. An existing entry keeps its original Tracker
                    // object and only gets a new LastObserved. If that object is disposed, the
                    // entry is removed and obj is not added, so obj is added only when it is
                    // reported again.
                    if (observedTrackers.Any(o => o.Tracker.Mac == obj.Mac))
                    {
                        var dev = observedTrackers.First(o => o.Tracker.Mac == obj.Mac);
                        if (dev.Tracker.IsDisposed)
                        {
                            observedTrackers.Remove(dev);
                        }
                        else
                        {
                            dev.LastObserved = DateTime.UtcNow;
                        }
                    }
                    else
                    {
                        observedTrackers.Add(
                            new LotTracker() {Tracker = obj, LastObserved = DateTime.UtcNow});
                    }
                }
            });
        }

        private async void OnBluetoothStateChanged(AppBluetoothState state)
        {
            // Bluetooth state changes are ignored entirely unless the app is in the native
            // foreground.
            if (!AppContext.IsNativeFG)
            {
                return;
            }

            // Both the OS check and the reported state must say off before scanning stops and
            // "BluetoothOff" is broadcast.
            if (!isBluetoothOn() && state == AppBluetoothState.LXBluetoothTrackerStatePoweredOff)
            {
                StopScanning();
                Xamarin.Forms.MessagingCenter.Send("BluetoothOff", "BluetoothOff");
            }

            // A scan starts only when both sources say on, no restart is in progress and this
            // manager is not already scanning; this keeps repeated power-on events from starting a
            // second scan.
            if (state == AppBluetoothState.LXBluetoothTrackerStatePoweredOn
                && isBluetoothOn()
                && !_isScanRestarting && !isBLEScanRunning)
            {
                await StartScanning();
                //Fix for Android , Ble Beacon not working after Turning Bluetooth Off and On
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    AppContext.OSHelperService.ReStartBluetoothLEScanning();
                }
            }
        }

        ~BluetoothManager()
        {
            workerCancellationSource.Cancel();
        }

        private void OnButtonPressedFromTracker(ILXTracker tracker)
        {
            OnTrackerButtonPressed?.Invoke(this, tracker);
        }

        /// <summary>
        /// Each pass removes entries not seen for more than 30 seconds, or more than 60 seconds if
        /// the tracker is connected. For example, an entry last seen 45 seconds ago is kept if
        /// connected and removed otherwise. Exceptions are tracked and the loop continues.
        /// </summary>
        private async Task ObserveredTrackerWorker(CancellationToken token)
        {
            do
            {
                try
                {
                    lock (this)
                    {
                        observedTrackers.RemoveAll(o =>
                                                   {
                                                       var timeToKill = 30;
                                                       if (o.Tracker != null && o.Tracker.Connected)
                                                       {
                                                           //Tracker is connected to App. give it's 60 seconds to get Disconnected.
                                                           timeToKill = 60;
                                                       }

                                                       return DateTime.UtcNow.Subtract(o.LastObserved)
                                                                      .TotalSeconds > timeToKill;
                                                   });
                    }

                    await Task.Delay(1000);
                }
                catch (Exception e)
                {
                    e.Track();
                }
            } while (!token.IsCancellationRequested && isTrackerEventsWired);
        }

        public async Task<HybridTrackerState> GetDeviceState(ILXTracker tracker)
        {
            return await trackerInfoService.GetTrackerState(tracker);
        }

        public bool EnableHybridTackerStateNotify(ILXTracker tracker, bool canEnable)
        {
            return trackerInfoService.EnableHybridTackerStateNotify(tracker, canEnable);
        }

        /// <summary>
        /// Searches the SDK's TrackersFound collection by Mac, not observedTrackers, so pruning
        /// does not affect it.
        /// </summary>
        public ILXTracker FindDevice(string mac)
        {
            return trackerService.TrackersFound.FirstOrDefault(t => t.Mac == mac);
        }

        public ILXTracker FindDevice(ILXTracker tracker)
        {
            return trackerService.TrackersFound.FirstOrDefault(t => t.Mac == tracker.Mac);
        }

        public ILXTracker GetDevice(string macAddress)
        {
            // Returns a tracker only while the service reports Scanning. Otherwise the result is
            // null, even for a MAC still held in observedTrackers; a disposed tracker also gives
            // null.
            if (trackerService.State == AppBluetoothState.LXBluetoothTrackerStateScanning)
            {
                lock (this)
                {
                    var dev = observedTrackers.FirstOrDefault(o => o.Tracker.Mac == macAddress);
                    if (dev != null && !dev.Tracker.IsDisposed)
                    {
                        return dev.Tracker;
                    }

                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// A null tracker returns false without calling the authentication service.
        /// </summary>
        private async Task<bool> AuthSend(ILXTracker detectedTracker)
        {            
            if (detectedTracker != null)
            {
                return await trackerInfoService.AuthenticateTracker(detectedTracker);
            }

            return false;
        }

        public async Task<SafeScanResult> SafeScan(ILXTracker connectedTracker)
        {

            return await trackerInfoService.SafeScan(connectedTracker);
        }

        public Action<string> LogOutput { get; set; }

        #endregion

        #region Custom Methods

        /// <summary>
        /// Supplies the UUID list through LXTrackerConstants and replaces the base timeouts with
        /// 120 and 60 seconds.
        /// </summary>
        public class ElteraTrackerConstants : LXTrackerConstants
        {

            public ElteraTrackerConstants(IList<string> uuidList) : base(uuidList)
            {
            }

            public override int InfoAPITimeOutInSeconds => 120;

            public override int ConnectionTimeOutInSeconds => 60;
        }

        /// <summary>
        /// Uses the same 120 and 60 second timeouts on top of the default constants, with no UUID
        /// list of its own.
        /// </summary>
        public class ElteraOTAModeConstants : LXTrackerDefaultConstants
        {
            public override int InfoAPITimeOutInSeconds => 120;

            public override int ConnectionTimeOutInSeconds => 60;
        }

        /// <summary>
        /// action runs in both branches, even when StartScanning returned early without scanning,
        /// for example with Bluetooth or location off.
        /// </summary>
        public async Task EnableBluetoothAndStartScanning(Action action = null, Action cancelAction = null)
        {
            if (CrossJallarel.Current.State != AppBluetoothState.LXBluetoothTrackerStateScanning)
            {
                await AskPermissionToEnableBLE(action, cancelAction);
                if (!_isScanRestarting)
                {
                    await StartScanning();
                }

                action?.Invoke();
                action = null; //After Accept we should not fire Cancel Action ever again
                cancelAction = null;
            }
            else
            {
                action?.Invoke();
                action = null; //After Accept we should not fire Cancel Action ever again
                cancelAction = null;
            }
        }

        public async Task StartScanning()
        {
            // The filter is rebuilt and set on the service before the allowed check, so the
            // service's constants update even when no scan starts.
            hasFilterList = await SetBluetoothFilter();

            lastEventHubApiCall = DateTime.UtcNow;
            // IsScanAllowed requires the service state to be exactly PoweredOn. A call made while
            // the service already reports Scanning therefore returns here, leaving the list and
            // the running scan untouched.
            if (!IsScanAllowed() || !hasFilterList)
            {
                return;
            }

            ClearObservedTrackers();
            trackerService.StartScan();
            isBLEScanRunning = true;
        }

        public void AutoScan()
        {
            if (!isBluetoothOn() || trackerService.State != AppBluetoothState.LXBluetoothTrackerStatePoweredOn)
            {
                return;
            }

            // Unlike StartScanning, this skips the filter, location check and list clearing, and
            // does not set isBLEScanRunning.
            trackerService.StartScan();
        }

        public void StopScanning()
        {
            trackerService.StopScan();
            isBLEScanRunning = false;
            ClearObservedTrackers();
        }

        public async Task RestartScanning()
        {
            // The 2-second gap gives the stop time to take effect. The list is cleared again after
            // it because OnUpdatedTracker tasks that were already queued may have re-added entries
            // during the delay.
            _isScanRestarting = true;
            StopScanning();
            //Small delay before restarting
            await Task.Delay(2000);
            ClearObservedTrackers();
            await StartScanning();
            _isScanRestarting = false;
        }

        public bool isBluetoothOn()
        {
            return AppContext.OSHelperService.IsBluetoothOn();
        }

        public bool IsScanning()
        {
            // Reads the SDK's own state rather than isBLEScanRunning, so it also reflects scans
            // started by AutoScan.
            return CrossJallarel.Current != null && CrossJallarel.Current.State == AppBluetoothState.LXBluetoothTrackerStateScanning;
        }

        private async Task<bool> SetBluetoothFilter()
        {
            try
            {
                var elteraUuidListString = AppContext.ELotPreferences.UuidFilterList;

                if (elteraUuidListString.IsNullOrEmpty())
                {
                    return false;
                }

                // The comma-separated preference is split and then reversed, e.g. "A,B,C" becomes
                // ["C","B","A"]. Split always yields at least one element, so any non-empty
                // preference passes the count check, even a single UUID such as "A".
                List<string> elteraUuidList = elteraUuidListString.Split(',').ToList();
                elteraUuidList.Reverse();

                if (elteraUuidList != null && elteraUuidList.Count() >= 1)
                {
                    LXConstants = new ElteraTrackerConstants(elteraUuidList);
                    if (trackerService != null)
                    {
                        trackerService.ConstantsConfig = LXConstants;
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                e.Track();
                return false;
            }
            
            return false;
        }

        private bool IsScanAllowed()
        {
            // Both geolocation checks come from Plugin.Geolocator, and both must pass before the
            // Bluetooth checks.
            if (!Plugin.Geolocator.CrossGeolocator.Current.IsGeolocationAvailable ||
                !Plugin.Geolocator.CrossGeolocator.Current.IsGeolocationEnabled)
            {
                return false;
            }

            if (!isBluetoothOn() || trackerService.State != AppBluetoothState.LXBluetoothTrackerStatePoweredOn)
            {
                return false;
            }

            return true;
        }

        public void ClearObservedTrackers()
        {
            lock (this)
            {
                observedTrackers.Clear();
            }
        }

        public async Task AskPermissionToEnableBLE(Action action = null, Action cancelAction = null)
        {
            // Only on Android, and only while Bluetooth is off, does this ask the service to check
            // permission; on any other platform it does nothing.
            if (!isBluetoothOn() && AppContext.OSType == Models.MobileOSType.ANDROID)
            {
                trackerService.CheckPermission();
            }
        }
        #endregion

        #region LotTracker
        /// <summary>
        /// Pairs a tracker with its last UTC sighting, the only time the pruning loop compares
        /// against.
        /// </summary>
        public class LotTracker
        {
            public ILXTracker Tracker { get; set; }
            public DateTime LastObserved { get; set; }
        }

        #endregion
    }
}
