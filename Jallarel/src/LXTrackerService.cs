/*
 * Discovers, tracks and talks to Bluetooth LE trackers on Android. Scan results come in through
 * either the API 21+ ScanCallbackHandler or the legacy LeScanCallbackForSDKUnderLollipop, and each
 * is reduced to a byte array plus the advertised service UUIDs. DeviceFound then creates or
 * updates LXTracker entries in the locked _trackersFound list and raises DidFindTracker or
 * DidUpdateTracker. ConnectToTracker pauses scanning, opens a GATT link through the one shared
 * BluetoothGattCallbackHandler and resumes scanning; that handler discovers services, requests a
 * larger MTU and raises the connect, disconnect, read and write events. Notification setup blocks
 * on WriteDescriptEvent until OnDescriptorWrite sets it, while a BroadcastReceiver keeps State in
 * step with the adapter turning on and off.
 */
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using DalroTec;
using DalroTec.BarrisCentral.BleTypes;
using Java.Nio;
using Java.Util;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Jallarel
{
    /// <summary>
    /// One instance owns the adapter handles, the receiver registration and the tracker list.
    /// Dispose is the only place the receiver is unregistered and the trackers are released.
    /// </summary>
    public class LXTrackerService : ILXTrackerServiceWithDelegate, IDisposable
    {
        /// <summary>
        /// Payload size for one write: the MTU minus the 3-byte ATT header. It starts at 20, which
        /// matches the default 23-byte MTU, and becomes 182 once OnMtuChanged reports 185. There is
        /// one value for all trackers, so it reflects the latest MTU change on any link.
        /// </summary>
        public int MaxCharacteristicWriteLength { get; private set; } = 20;

        /// <summary>
        /// Maps adapter state broadcasts onto State. It holds the service through a weak reference,
        /// so the registered receiver does not keep the service alive.
        /// </summary>
        private class BluetoothStateReceiver : BroadcastReceiver
        {
            private WeakReference<LXTrackerService> _service;

            public BluetoothStateReceiver(LXTrackerService service)
            {
                _service = new WeakReference<LXTrackerService>(service);
            }

            public override void OnReceive(Context context, Intent intent)
            {
                String action = intent.Action;
                if (action == BluetoothAdapter.ActionStateChanged && _service.TryGetTarget(out var serv))
                {
                    // A missing extra yields int.MinValue. That value, and intermediate states
                    // such as turning on or turning off, fall through the switch and leave State
                    // unchanged.
                    var state = (State)intent.GetIntExtra(BluetoothAdapter.ExtraState, int.MinValue);
                    switch (state)
                    {
                        case Android.Bluetooth.State.On:
                            serv.State = AppBluetoothState.LXBluetoothTrackerStatePoweredOn;
                            break;
                        case Android.Bluetooth.State.Off:
                            serv.State = AppBluetoothState.LXBluetoothTrackerStatePoweredOff;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// API 21+ scan callback. Each result is forwarded to DeviceFound(ScanResult) as long as
        /// the service is still alive.
        /// </summary>
        private class ScanCallbackHandler : ScanCallback
        {
            private WeakReference<LXTrackerService> _service;

            public ScanCallbackHandler(LXTrackerService service)
            {
                _service = new WeakReference<LXTrackerService>(service);
            }

            public override void OnBatchScanResults(IList<ScanResult> results)
            {
                base.OnBatchScanResults(results);
                for (int i = 0; i < results.Count; i++)
                {
                    // The weak reference is checked once per result, so a service collected
                    // partway through a batch gets none of the remaining results.
                    if (_service.TryGetTarget(out var serv))
                    {
                        serv.DeviceFound(results[i]);
                    }
                }
            }

            public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
            {
                base.OnScanResult(callbackType, result);
                if (_service.TryGetTarget(out var serv))
                {
                    serv.DeviceFound(result);
                }
            }

            /// <summary>
            /// Scan failures only reach the base class; neither the service nor State hears of
            /// them.
            /// </summary>
            public override void OnScanFailed(ScanFailure errorCode)
            {
                base.OnScanFailed(errorCode);
            }

            protected override void Dispose(bool disposing)
            {
                _service = null;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// One instance serves every connection made in ConnectToTracker. Each callback therefore
        /// finds its tracker by matching the BluetoothGatt through FindTrackerWithGatt.
        /// </summary>
        private class BluetoothGattCallbackHandler : BluetoothGattCallback
        {
            private WeakReference<LXTrackerService> _service;
            /// <summary>
            /// Completed by OnMtuChanged to end the wait in OnServicesDiscovered. Because it is a
            /// single field on the shared handler, it holds only the most recent MTU request.
            /// </summary>
            private TaskCompletionSource<int> _setMtuTaskCompletionSource;

            public BluetoothGattCallbackHandler(LXTrackerService service)
            {
                _service = new WeakReference<LXTrackerService>(service);
            }

            public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, ProfileState newState)
            {
                if (_service.TryGetTarget(out var serv))
                {
                    if (newState == ProfileState.Connected)
                    {
                        // Connected is not set here. A tracker becomes Connected only after
                        // discovery succeeds in OnServicesDiscovered.
                        gatt.DiscoverServices();
                    }
                    else if (newState == ProfileState.Disconnected)
                    {
                        var tracker = serv.FindTrackerWithGatt(gatt);
                        if (tracker != null)
                        {
                            // Closing releases the client. Clearing Gatt makes the next
                            // ConnectToTracker open a fresh ConnectGatt instead of reusing this
                            // one.
                            gatt.Close();
                            tracker.Gatt = null;
                            tracker.Connected = false;

                            // Subscribers run on a pool thread, not on the callback thread.
                            Task.Run(() =>
                            {
                                serv.DidDisconnectFromTracker.Invoke(serv, tracker);
                            });
                        }
                    }
                }
                return;
            }

            public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
            {
                // A failed discovery leaves the tracker not Connected and raises no event.
                if (status != GattStatus.Success) return;

                if (_service.TryGetTarget(out var serv))
                {
                    var tracker = serv.FindTrackerWithGatt(gatt);
                    if (tracker != null)
                    {
                        // A link that exposes no services is dropped. The Disconnected callback
                        // that follows does the cleanup.
                        if (gatt.Services.Count() == 0)
                        {
                            gatt.Disconnect();
                            return;
                        }

                        tracker.Connected = true;
                        tracker.Gatt = gatt;

                        var zangorDfuServiceUuid = UUID.FromString(serv.ConstantsConfig.ZANGOR_DFU_SERVICE_UUID);
                        // If the configured DFU service is present, the tracker gets
                        // ZangorDfuProfile; any other service set gets RealtekDfuProfile.
                        tracker.OtaProfile = gatt.Services.Any(s => s.Uuid.Equals(zangorDfuServiceUuid)) ? OtaProfile.ZangorDfuProfile : OtaProfile.RealtekDfuProfile;

                        _setMtuTaskCompletionSource = new TaskCompletionSource<int>();
                        gatt.RequestMtu(185);

                        // The connect event waits for whichever comes first, the MTU callback or
                        // one second. DidConnectToTracker therefore fires even when the MTU
                        // request goes unanswered, and in that case MaxCharacteristicWriteLength
                        // keeps its previous value.
                        var completedTask = Task.WhenAny(_setMtuTaskCompletionSource.Task, Task.Delay(TimeSpan.FromSeconds(1)));
                        completedTask.ContinueWith((_) =>
                        {
                            serv.DidConnectToTracker.Invoke(serv, tracker);
                        });
                    }
                }
                return;
            }

            public override void OnMtuChanged(BluetoothGatt gatt, int mtu, [GeneratedEnum] GattStatus status)
            {
                if (_service.TryGetTarget(out var serv))
                {
                    if (serv != null)
                    {
                        // A granted MTU of 185 gives 182 bytes per write.
                        serv.MaxCharacteristicWriteLength = mtu - 3;
                        // TrySetResult tolerates a repeated callback, or one that arrives after
                        // the one-second wait has already ended.
                        _setMtuTaskCompletionSource?.TrySetResult(mtu);
                    }
                }
                base.OnMtuChanged(gatt, mtu, status);
            }

            public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
            {
                if (_service.TryGetTarget(out var serv))
                {
                    var tracker = serv.FindTrackerWithGatt(gatt);
                    if (tracker != null)
                    {
                        // Notifications raise the same DidReadValueFromTracker event as explicit
                        // reads, so subscribers cannot tell the two apart by the event alone.
                        var bytes = characteristic.GetValue();
                        var uuid = characteristic.Uuid.ToString();
                        Task.Run(() =>
                        {
                            serv.DidReadValueFromTracker.Invoke(uuid, bytes);
                        });
                    }
                }
            }

            public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
            {
                // A failed write raises nothing, so a caller waiting on DidWriteValueFromTracker
                // gets no signal for it.
                if (status == GattStatus.Success)
                {
                    if (_service.TryGetTarget(out var serv))
                    {
                        var tracker = serv.FindTrackerWithGatt(gatt);
                        if (tracker != null)
                        {
                            var bytes = characteristic.GetValue();
                            var uuid = characteristic.Uuid.ToString();
                            Task.Run(() =>
                            {
                                serv.DidWriteValueFromTracker.Invoke(uuid, bytes);
                            });
                        }
                    }
                }
            }

            public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
            {
                // Completes a ReadData request. The value goes out through DidReadValueFromTracker
                // on a pool thread.
                if (_service.TryGetTarget(out var serv))
                {
                    var tracker = serv.FindTrackerWithGatt(gatt);
                    if (tracker != null)
                    {
                        var bytes = characteristic.GetValue();
                        var uuid = characteristic.Uuid.ToString();
                        Task.Run(() =>
                        {
                            serv.DidReadValueFromTracker.Invoke(uuid, bytes);
                        });
                    }
                }
            }

            public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
            {
                // Releases the WaitOne in EnableNotification whatever the status. The null check
                // covers the case where the event was cleared after a failed setup.
                if (_service.TryGetTarget(out var serv) && serv.WriteDescriptEvent != null)
                {
                    serv.WriteDescriptEvent.Set();
                }
            }

            protected override void Dispose(bool disposing)
            {
                _service = null;

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Scan path for versions below API 21. The legacy callback has no service filter, so
        /// filtering happens here by parsing the raw scan record.
        /// </summary>
        private class LeScanCallbackForSDKUnderLollipop : Java.Lang.Object, BluetoothAdapter.ILeScanCallback
        {
            private WeakReference<LXTrackerService> _service;

            public LeScanCallbackForSDKUnderLollipop(LXTrackerService service)
            {
                _service = new WeakReference<LXTrackerService>(service);
            }

            public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
            {
                if (_service.TryGetTarget(out var serv))
                {
                    // Devices without a name are dropped before any parsing.
                    if (device.Name == null)
                    {
                        return;
                    }

                    IEnumerable<string> scannedUUIDs = serv.ParseUUIDs(scanRecord).Select(o => o.ToUpper());

                    if (serv.MatchesScanFilter(scannedUUIDs))
                    {
                        // The first copy needs at least 28 bytes of scanRecord, and the fallback
                        // copy needs at least 31.
                        byte[] advBytes = new byte[26];
                        Array.Copy(scanRecord, 2, advBytes, 0, 26);
                        if (advBytes[0] != 0xFF)
                        {
                            advBytes = new byte[8];
                            Array.Copy(scanRecord, 23, advBytes, 0, 8);
                        }
                        // The strings from ParseUUIDs are turned back into UUIDs, so DeviceFound
                        // compares them the same way it compares API 21+ results.
                        serv.DeviceFound(device, rssi, advBytes, scannedUUIDs.Select(uuidString => UUID.FromString(uuidString)).ToArray());
                    }
                }
                return;
            }

            protected override void Dispose(bool disposing)
            {
                _service = null;

                base.Dispose(disposing);
            }
        }

        #region const
        /// <summary>
        /// Request code passed to StartActivityForResult in CheckPermission.
        /// </summary>
        private const int REQUEST_ENABLE_BT = 1;
        #endregion

        #region var
        /// <summary>
        /// Raised by the State setter on every assignment, even when the value does not change.
        /// </summary>
        public Action BluetoothStateChanged { get; set; }

        private BluetoothAdapter _bluetoothAdapter;
        private BluetoothLeScanner _bluetoothLeScanner;
        private BluetoothManager _bluetoothManager;
        /// <summary>
        /// Created once and reused, so StopScan can pass the same instance the scan was started
        /// with.
        /// </summary>
        private ScanCallback _scanCallback;
        /// <summary>
        /// Also created once, for the same reason: StopLeScan must receive the instance that
        /// StartLeScan was given.
        /// </summary>
        private BluetoothAdapter.ILeScanCallback _oldCallback;

        private Context _context;
        private BluetoothStateReceiver _receiver;

        public AppBluetoothState State
        {
            get { return _state; }
            set
            {
                _state = value;
                BluetoothStateChanged?.Invoke();
            }
        }
        private AppBluetoothState _state;

        /// <summary>
        /// Replaced only when StartScan gets a non-null argument. BuildScanSettings reads the scan
        /// mode from it and ConnectToTracker reads the connection priority.
        /// </summary>
        private AndroidConnectionSettings _connectionSettings = new AndroidConnectionSettings();

        /// <summary>
        /// Guarded by locking on the list itself. Dispose sets it to null.
        /// </summary>
        private List<LXTracker> _trackersFound;

        public ILXTrackerConstants ConstantsConfig { get;set; }
        
        /// <summary>
        /// Returns a snapshot copy taken under the lock, so callers can enumerate it while scanning
        /// adds trackers. It returns null after Dispose.
        /// </summary>
        public List<ILXTracker> TrackersFound
        {
            get
            {
                if (_trackersFound == null)
                {
                    return null;
                }
                lock (_trackersFound) return _trackersFound.Cast<ILXTracker>().ToList();
            }
        }
        private BluetoothGattCallbackHandler _gattCallBack;
        #endregion

        #region Event
        /// <summary>
        /// DidFindTracker and DidUpdateTracker are raised synchronously from the scan callback. The
        /// connect, disconnect, read and write events are raised on pool threads.
        /// </summary>
        public event EventHandler<ILXTracker> DidConnectToTracker;
        public event EventHandler<ILXTracker> DidDisconnectFromTracker;
        public event EventHandler<ILXTracker> DidFindTracker;
        public event EventHandler<ILXTracker> DidUpdateTracker;
        public event Action<string, byte[]> DidReadValueFromTracker;
        public event Action<string, byte[]> DidWriteValueFromTracker;
        /// <summary>
        /// Called from DeviceFound when an already known tracker advertises a changed button count.
        /// </summary>
        public Action<ILXTracker> ButtonPressUpdateFromAdv { get; set; }
        #endregion

        // For WriteCharacteristic
        public AutoResetEvent WriteDataEvent;
        // For WriteDescriptor
        public AutoResetEvent WriteDescriptEvent;

        public Authentication AuthHelper { get; private set; }

        #region init
        /// <summary>
        /// State starts as Unknown and moves to PoweredOn only if the adapter is already on;
        /// otherwise it waits for the receiver. On a device without Bluetooth, _bluetoothAdapter
        /// stays null, which StartScan checks for.
        /// </summary>
        public LXTrackerService()
        {
            State = AppBluetoothState.LXBluetoothTrackerStateUnknown;

            _bluetoothManager = (BluetoothManager)Application.Context.GetSystemService(Context.BluetoothService);

            _context = Application.Context;

            _bluetoothAdapter = _bluetoothManager.Adapter;
            if (_bluetoothAdapter != null && _bluetoothAdapter.State == Android.Bluetooth.State.On)
            {
                State = AppBluetoothState.LXBluetoothTrackerStatePoweredOn;
            }

            var filter = new IntentFilter(BluetoothAdapter.ActionStateChanged);

            _receiver = new BluetoothStateReceiver(this);
            // This registration lasts until Dispose unregisters it.
            _context.RegisterReceiver(_receiver, filter);

            AuthHelper = new Authentication();
            AuthHelper.AES256 = new AES256Helper();

            _trackersFound = new List<LXTracker>();
        }
        #endregion

        /// <summary>
        /// Returns true whenever the device has BLE, even if Bluetooth is off. In that case it only
        /// launches the system enable request and does not wait for the answer. Any exception, such
        /// as a missing adapter or no current activity, yields false.
        /// </summary>
        public bool CheckPermission()
        {
            try
            {
                if (_context.PackageManager.HasSystemFeature(PackageManager.FeatureBluetoothLe))
                {
                    // Ensures Bluetooth is available on the device and it is enabled. If not,
                    // displays a dialog requesting user permission to enable Bluetooth.
                    if (!_bluetoothAdapter.IsEnabled)
                    {
                        Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);

                        var activity = CrossCurrentActivity.Current.Activity;

                        activity.StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing if there is no adapter or the adapter is not on; State is then left
        /// unchanged. A null setting keeps the settings from the previous call.
        /// </summary>
        public void StartScan(AndroidConnectionSettings setting = null)
        {
            if (_bluetoothAdapter == null)
            {
                return;
            }

            if (setting != null)
            {
                _connectionSettings = setting;
            }

            if (_bluetoothAdapter.State == Android.Bluetooth.State.On)
            {
                // API 21+ uses the filtered LE scanner. Older versions use the legacy scan, which
                // is filtered inside LeScanCallbackForSDKUnderLollipop.
                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    _bluetoothLeScanner = _bluetoothAdapter.BluetoothLeScanner;

                    if (_scanCallback == null)
                    {
                        _scanCallback = new ScanCallbackHandler(this);
                    }

                    _bluetoothLeScanner.StartScan(BuildScanFilters(),
                                                  BuildScanSettings(),
                                                  _scanCallback);
                }
                else
                {
                    if (_oldCallback == null)
                    {
                        _oldCallback = new LeScanCallbackForSDKUnderLollipop(this);
                    }
                    _bluetoothAdapter.StartLeScan(_oldCallback);
                }

                State = AppBluetoothState.LXBluetoothTrackerStateScanning;
            }
        }

        /// <summary>
        /// Stops whichever scan API was used and can optionally dispose and forget every tracker.
        /// It then blocks the caller for 500 ms and sets State to PoweredOn, whether or not a scan
        /// was running.
        /// </summary>
        public void StopScan(bool cleanAllFoundTrackers = false)
        {
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                if (_scanCallback != null)
                {
                    _bluetoothLeScanner.StopScan(_scanCallback);
                }
            }
            else
            {
                if (_oldCallback != null)
                {
                    _bluetoothAdapter.StopLeScan(_oldCallback);
                }
            }

            if (cleanAllFoundTrackers)
            {
                if (_trackersFound != null && _trackersFound.Count > 0)
                {
                    foreach (LXTracker tracker in _trackersFound)
                    {
                        tracker.Dispose();
                    }
                }
                _trackersFound.Clear();
            }

            Thread.Sleep(500);

            State = AppBluetoothState.LXBluetoothTrackerStatePoweredOn;
        }

        #region Get tracker info
        /// <summary>
        /// Linear search under the list lock. Mac uses exact string equality, so letter case
        /// matters.
        /// </summary>
        public LXTracker FindTrackerWithMac(string mac)
        {
            lock (_trackersFound) return _trackersFound.FirstOrDefault(o => o.Mac == mac);
        }

        /// <summary>
        /// Matches by reference against the BluetoothGatt stored by ConnectToTracker or
        /// OnServicesDiscovered.
        /// </summary>
        public LXTracker FindTrackerWithGatt(BluetoothGatt gatt)
        {
            lock (_trackersFound) return _trackersFound.FirstOrDefault(o => o.Gatt == gatt);
        }
        #endregion

        #region Connect
        // Connect
        public bool ConnectToTracker(ILXTracker tracker)
        {
            // A true result means a connection attempt has started, not that the link is up;
            // Connected and DidConnectToTracker follow from the callbacks. A tracker that is
            // already connected, or that has no Device, returns false. Both success paths block
            // for about 1.5 s: 500 ms inside StopScan plus two explicit 500 ms sleeps.
            Log.Debug(
                "Tag ringing",
                $"SDK - Start connection - {DateTime.Now.Minute}:{DateTime.Now.Second}:{DateTime.Now.Millisecond}"
            );

            if (!tracker.Connected)
            {
                // For a tracker that is not connected, the argument must be an LXTracker or this
                // cast throws.
                var lxTracker = (LXTracker)tracker;
                if (lxTracker.Device == null)
                {
                    return false;
                }

                //stop scanning before attempt a connection
                StopScan();
                Thread.Sleep(500);

                // An existing Gatt is reconnected with Connect instead of opening a new client.
                if (lxTracker.Gatt != null)
                {
                    bool result = lxTracker.Gatt.Connect();

                    Thread.Sleep(500);
                    //resume the scanning
                    StartScan();

                    return result;
                }

                BluetoothGatt gatt = null;

                if (_gattCallBack == null)
                {
                    _gattCallBack = new BluetoothGattCallbackHandler(this);
                }

                // API 26+ forces the LE transport. autoConnect is false, so this is a direct
                // connection attempt.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    gatt = lxTracker.Device.ConnectGatt(_context, false, _gattCallBack, BluetoothTransports.Le, ScanSettingsPhy.AllSupported);
                }
                else
                {
                    gatt = lxTracker.Device.ConnectGatt(_context, false, _gattCallBack);
                }

                if (gatt == null)
                {
                    StartScan();
                    return false;
                }

                // A failed Connect closes the new client so it is not left open. Scanning resumes
                // on every failure path.
                if (!gatt.Connect())
                {
                    gatt.Close();
                    StartScan();
                    return false;
                }

                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    // OTA mode always requests high priority. Otherwise the configured priority is
                    // used, and an unrecognised value requests none.
                    if (tracker.InOTAMode)
                    {
                        gatt.RequestConnectionPriority(GattConnectionPriority.High);
                    }
                    else
                    {
                        switch (_connectionSettings.ConnectionPriority)
                        {
                            case AndroidConnectionPriority.Balanced:
                                gatt.RequestConnectionPriority(GattConnectionPriority.Balanced);
                                break;
                            case AndroidConnectionPriority.High:
                                gatt.RequestConnectionPriority(GattConnectionPriority.High);
                                break;
                            case AndroidConnectionPriority.LowPower:
                                gatt.RequestConnectionPriority(GattConnectionPriority.LowPower);
                                break;
                        }
                    }
                }

                // Stored so that FindTrackerWithGatt can route this link's callbacks to the
                // tracker.
                lxTracker.Gatt = gatt;

                //resume the scanning
                Thread.Sleep(500);
                StartScan();

                return true;
            }
            return false;
        }

        // Disconnect
        public bool DisconnectTracker(ILXTracker tracker)
        {
            // For a connected tracker this only requests the disconnect and returns true;
            // OnConnectionStateChange then clears Gatt and Connected. For a tracker that is not
            // connected, any leftover client from an unfinished attempt is closed and dropped at
            // once, and the method returns false.
            var lxTracker = (LXTracker)tracker;
            if (tracker.Connected)
            {
                lxTracker.Gatt?.Disconnect();
                return true;
            }
            else
            {
                BluetoothGatt gatt = lxTracker.Gatt;
                if (gatt != null)
                {
                    gatt.Close();

                    gatt.Dispose();
                    lxTracker.Gatt = null;
                }
                return false;
            }
        }
        #endregion

        #region Read & Write for characteristic
        /// <summary>
        /// Returns null when either the service or the characteristic is missing. UUIDs are
        /// compared as parsed values, so string case does not matter.
        /// </summary>
        BluetoothGattCharacteristic FindTargetCharacteristic(BluetoothGatt gatt, string svcUUID, string cbcUUID)
        {
            var targetSvc = gatt.Services.FirstOrDefault(o => o.Uuid.Equals(UUID.FromString(svcUUID)));

            if (targetSvc == null)
            {
                return null;
            }

            return targetSvc.Characteristics.FirstOrDefault(o => o.Uuid.Equals(UUID.FromString(cbcUUID)));
        }

        // Read value of characteristic
        public bool ReadData(ILXTracker tracker, string svcUUID, string cbcUUID)
        {
            // Returns only whether the read was queued. The value arrives later through
            // OnCharacteristicRead and DidReadValueFromTracker.
            var lxTracker = (LXTracker)tracker;
            if (!lxTracker.Connected)
            {
                return false;
            }

            BluetoothGattCharacteristic targetCharacteristic = FindTargetCharacteristic(lxTracker.Gatt, svcUUID, cbcUUID);

            if (targetCharacteristic == null)
            {
                return false;
            }

            return lxTracker.Gatt.ReadCharacteristic(targetCharacteristic);
        }

        // Write value of characteristic
        public bool WriteData(ILXTracker tracker, byte[] data, string svcUUID, string cbcUUID, bool withResponse = false)
        {
            // The default write type is NoResponse. The data is written whole; nothing here splits
            // it by MaxCharacteristicWriteLength. Success only means the write was queued;
            // completion is reported by DidWriteValueFromTracker from OnCharacteristicWrite.
            var lxTracker = (LXTracker)tracker;
            if (!lxTracker.Connected)
            {
                return false;
            }

            BluetoothGattCharacteristic targetCharacteristic = FindTargetCharacteristic(lxTracker.Gatt, svcUUID, cbcUUID);

            if (targetCharacteristic == null)
            {
                return false;
            }

            if (!targetCharacteristic.SetValue(data))
            {
                return false;
            }

            targetCharacteristic.WriteType = withResponse ? GattWriteType.Default : GattWriteType.NoResponse;

            return lxTracker.Gatt.WriteCharacteristic(targetCharacteristic);
        }

        // According to BLE document we need to enable notification for changing value, for indicat = 1, or disable for indicat = 0
        public bool EnableNotification(ILXTracker tracker, string svcUUID, string cbcUUID, bool enable)
        {
            var lxTracker = (LXTracker)tracker;
            if (!lxTracker.Connected)
            {
                return false;
            }

            BluetoothGattCharacteristic targetCharacteristic = FindTargetCharacteristic(lxTracker.Gatt, svcUUID, cbcUUID);

            if (targetCharacteristic == null)
            {
                return false;
            }

            // Every false result from the helper comes after it has created WriteDescriptEvent, so
            // the event exists here. Clearing it makes a late OnDescriptorWrite skip Set.
            var result = EnableNotification(lxTracker, targetCharacteristic, enable);
            if (!result)
            {
                WriteDescriptEvent.Dispose();
                WriteDescriptEvent = null;
            }

            return result;
        }

        /// <summary>
        /// Blocks until the descriptor write callback arrives or the timeout ends. Characteristics
        /// without the Notify property return true at once, including ones that only support
        /// indications.
        /// </summary>
        bool EnableNotification(LXTracker tracker, BluetoothGattCharacteristic cbc, bool enable)
        {
            if ((cbc.Properties & GattProperty.Notify) == 0)
            {
                return true;
            }
            // The standard Client Characteristic Configuration descriptor.
            var desc = cbc.GetDescriptor(UUID.FromString("00002902-0000-1000-8000-00805f9b34fb"));
            // Skips the write when the cached descriptor value already matches. Comparing only the
            // first byte is enough, because the enable and disable values differ in that byte.
            if (enable && desc.GetValue() != null && desc.GetValue()[0] == BluetoothGattDescriptor.EnableNotificationValue.ToArray<byte>()[0])
            {
                return true;
            }
            if (!enable && desc.GetValue() != null && desc.GetValue()[0] == BluetoothGattDescriptor.DisableNotificationValue.ToArray<byte>()[0])
            {
                return true;
            }
            // Both the local notification routing and the remote descriptor write are needed.
            // result is ANDed across the steps, so a failure in any one gives false.
            var result = tracker.Gatt.SetCharacteristicNotification(cbc, enable);
            if (enable)
            {
                result &= desc.SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray<byte>());
            }
            else
            {
                result &= desc.SetValue(BluetoothGattDescriptor.DisableNotificationValue.ToArray<byte>());
            }

            WriteDescriptEvent = new AutoResetEvent(false);
            // No callback comes for a write that did not start or a link that drops first, so
            // the wait ends at the info timeout.
            var timeout = ConstantsConfig.InfoAPITimeOutInSeconds;
            // The && short-circuits, so a refused WriteDescriptor means no wait. A timeout setting
            // of -1 waits forever and 5 waits 5000 ms; a WaitOne that times out makes the result
            // false.
            result &= tracker.Gatt.WriteDescriptor(desc) && WriteDescriptEvent.WaitOne(timeout == -1 ? Timeout.Infinite : timeout * 1000);

            return result;
        }
        #endregion

        #region others
        /// <summary>
        /// Disposes every tracker and the shared GATT callback, drops the list and unregisters the
        /// state receiver. After this, TrackersFound returns null.
        /// </summary>
        public void Dispose()
        {
            if (_trackersFound != null && _trackersFound.Count > 0)
            {
                foreach (LXTracker tracker in _trackersFound)
                {
                    tracker.Dispose();
                }
            }

            _gattCallBack?.Dispose();
            _gattCallBack = null;
            _trackersFound = null;
            if (_receiver != null) _context.UnregisterReceiver(_receiver);
            _receiver = null;
        }
        #endregion
        #region BLE helper
        /// <summary>
        /// Walks advertising structures, each laid out as a length byte, a type byte and length
        /// minus one data bytes. It collects service UUIDs from the 16-bit and 128-bit list types
        /// and skips every other type. A length of zero ends the walk.
        /// </summary>
        List<String> ParseUUIDs(byte[] advertisedData)
        {
            var uuids = new List<String>();

            int offset = 0;
            while (offset < (advertisedData.Length - 2))
            {
                int len = advertisedData[offset++];
                if (len == 0)
                    break;

                int type = advertisedData[offset++];
                switch (type)
                {
                    case 0x02: // Partial list of 16 - bit UUIDs
                    case 0x03: // Complete list of 16 - bit UUIDs
                        // len counts the type byte, so len > 1 means data remains, and each pass
                        // takes two little-endian bytes. With len 5, the bytes 0x34 0x12 0x78 0x56
                        // give 00001234-… and 00005678-…, and len ends at 1.
                        while (len > 1 && offset + 1 < advertisedData.Length)
                        {
                            int uuid16 = advertisedData[offset++];
                            uuid16 += (advertisedData[offset++] << 8);
                            len -= 2;
                            // Short UUIDs are expanded onto the Bluetooth base UUID. X4 makes this
                            // hex part uppercase while 128-bit UUIDs come out lowercase, which is
                            // why callers uppercase the whole list.
                            uuids.Add("0000" + uuid16.ToString("X4") + "-0000-1000-8000-00805f9b34fb");
                        }
                        break;
                    case 0x06:// Partial list of 128 - bit UUIDs
                    case 0x07:// Complete list of 128 - bit UUIDs

                        // Loop through the advertised 128-bit UUID's.
                        while (len >= 16)
                        {
                            try
                            {
                                // Wrap the advertised bits and order them.
                                ByteBuffer buffer = ByteBuffer.Wrap(advertisedData, offset++, 16).Order(Java.Nio.ByteOrder.LittleEndian);
                                long mostSignificantBit = buffer.Long;
                                long leastSignificantBit = buffer.Long;

                                uuids.Add(new UUID(leastSignificantBit,
                                                   mostSignificantBit).ToString());
                            }
                            catch (Java.Lang.IndexOutOfBoundsException)
                            {
                                // Defensive programming.
                            }
                            finally
                            {
                                // Move the offset to read the next uuid.
                                offset += 15;
                                // The offset++ in the Wrap call plus 15 here moves 16 bytes per
                                // UUID, even when the read threw.
                                len -= 16;
                            }
                        }
                        break;
                    default:
                        // Skips this structure's data. It uses len - 1 because the type byte has
                        // already been consumed.
                        offset += (len - 1);
                        break;
                }
            }
            return uuids;
        }

        /// <summary>
        /// An empty list never matches. Both sides are uppercased, so the comparison ignores case,
        /// and a single UUID shared with the configured list is enough.
        /// </summary>
        private bool MatchesScanFilter(IEnumerable<string> uuids)
        {
            if (uuids.Count() == 0)
            {
                return false;
            }

            return ConstantsConfig.ELTERA_LOT_UUID.Select(o => o.ToUpper()).Intersect(uuids).Count() > 0;
        }

        /// <summary>
        /// Shared by both scan paths; for API 21+ results, advBytes starts with the 2-byte
        /// manufacturer key. Adverts that LxBleAdvert recognises create or update a tracker keyed
        /// by the advert's BLE address. Otherwise only OTA-mode manufacturing info creates or
        /// updates a tracker, keyed by the device address, and anything else is dropped.
        /// </summary>
        private void DeviceFound(BluetoothDevice device, int rssi, byte[] advBytes, IEnumerable<UUID> services)
        {
            if (LxBleAdvert.TryBuild(advBytes, out var advert))
            {
                var tempTrackerServiceUuid = UUID.FromString(ConstantsConfig.ELTERA_LOT_UUID_LX_0);
                var nortenorServiceUUID = UUID.FromString(ConstantsConfig.ELTERA_LOT_UUID_NORTENOR.ToLowerInvariant());

                var serviceUUID = string.Empty;
                // A NORTENOR service takes precedence. Otherwise LX_0 is used if it is advertised,
                // and LX_2 in every other case.
                if (services.Any(uuid => uuid.Equals(nortenorServiceUUID)))
                {
                    serviceUUID = ConstantsConfig.CATM1_NORTENOR_SVC_UUID;
                }
                else
                {
                    serviceUUID = services.Any(uuid => uuid.Equals(tempTrackerServiceUuid)) ? ConstantsConfig.ELTERA_LOT_UUID_LX_0 : ConstantsConfig.ELTERA_LOT_UUID_LX_2;
                }

                var trackerFound = FindTrackerWithMac(advert.BleAddress);
                var firstDiscovered = trackerFound == null;

                if (firstDiscovered)
                {                    
                    trackerFound = new LXTracker
                    {
                        Mac = advert.BleAddress,
                        Name = device.Name,
                        Device = device,
                        TrackerType = TrackerType.Unknown
                    };
                }

                // Captured before the advert overwrites it, so a change can be detected below.
                var previousButtonPressCount = trackerFound.ButtonPresses;

                trackerFound.Mac = advert.BleAddress;
                trackerFound.TrackerServiceUUID = serviceUUID;
                trackerFound.BatteryLevel = (int)advert.BatteryLevel;
                trackerFound.Rssi = rssi;
                trackerFound.AdvertisingData = advBytes.ToArray();

                if (advert is LegacyLoTAdvert lot)
                {
                    trackerFound.ButtonPresses = lot.ButtonPressCount;
                    // A null LegacyFlags keeps the current flags.
                    trackerFound.ErrorFlags = (TrackerErrorFlags)(lot.LegacyFlags ?? (byte)trackerFound.ErrorFlags);
                    trackerFound.TrackerType = (TrackerType)(byte)lot.DeviceType;                    
                }
                else if (advert is DiscoveryAdvert discovery)
                {
                    trackerFound.TrackerType = (TrackerType)(byte)discovery.DeviceType;
                    trackerFound.ButtonPresses = discovery.UserEventCount;

                    if (discovery.Flags.HasValue)
                    {                        
                        trackerFound.Flags = discovery.Flags.Value;
                    }

                    // Set additional properties only found on discovery adverts
                    if (!string.IsNullOrWhiteSpace(discovery.LX_UID))
                    {                        
                        trackerFound.LxUid = discovery.LX_UID;
                    }

                    if (!string.IsNullOrWhiteSpace(discovery.Version))
                    {
                        trackerFound.Version = discovery.Version;
                    }
                }
                
                // A first sighting never counts as a press. For example, a known tracker at 3 that
                // now advertises 4 fires ButtonPressUpdateFromAdv, but one seen for the first time
                // at 4 does not. Any change counts, including a lower value.
                var isButtonPress = !firstDiscovered && (previousButtonPressCount != trackerFound.ButtonPresses);

                if (isButtonPress)
                {
                    ButtonPressUpdateFromAdv?.Invoke(trackerFound);
                }

                trackerFound.ReceivedAdvertismentCount += 1;

                // A new tracker is added to the list only once, under the lock. DidFindTracker and
                // DidUpdateTracker are invoked directly on the scan callback thread.
                if (firstDiscovered)
                {
                    lock (_trackersFound) _trackersFound.Add(trackerFound);

                    DidFindTracker(this, trackerFound);
                }
                else
                {
                    DidUpdateTracker(this, trackerFound);
                }
            }
            else
            {
                var manufacturingInfo = ManufacturingInfo.Generate(advBytes);

                // Unrecognised adverts are kept only when they report OTA mode; all others are
                // ignored.
                if (manufacturingInfo != null && manufacturingInfo.IsOTAMode)
                {
                    var tempTrackerServiceUuid = UUID.FromString(ConstantsConfig.ELTERA_LOT_UUID[0]);
                    // ELTERA_LOT_UUID needs at least three entries, because entry 2 is the
                    // fallback.
                    var serviceUUID = services.Any(uuid => uuid.Equals(tempTrackerServiceUuid)) ? ConstantsConfig.ELTERA_LOT_UUID[0] : ConstantsConfig.ELTERA_LOT_UUID[2];

                    // OTA trackers are keyed by the device address, not by a field from the
                    // advert.
                    var trackerFound = FindTrackerWithMac(device.Address);
                    if (trackerFound == null)
                    {
                        trackerFound = new LXTracker
                        {
                            TrackerServiceUUID = serviceUUID,
                            Mac = device.Address,
                            OldMacAddress = manufacturingInfo.OldMacAddress,
                            InOTAMode = true,
                            Device = device,
                            ReceivedAdvertismentCount = 1,
                            Rssi = rssi,
                            ErrorFlags = TrackerErrorFlags.None
                        };

                        lock (_trackersFound) _trackersFound.Add(trackerFound);

                        DidFindTracker(this, trackerFound);
                    }
                    else
                    {
                        trackerFound.TrackerServiceUUID = serviceUUID;
                        trackerFound.Rssi = rssi;
                        trackerFound.ErrorFlags = TrackerErrorFlags.None;
                        trackerFound.ReceivedAdvertismentCount += 1;

                        DidUpdateTracker(this, trackerFound);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the byte array DeviceFound expects from the first manufacturer entry only: the
        /// 16-bit key as two bytes in BitConverter order, followed by the payload. A key of 0x1234
        /// with a 10-byte payload gives 12 bytes starting 0x34 0x12 on a little-endian device.
        /// Results without manufacturer data are dropped.
        /// </summary>
        private void DeviceFound(ScanResult result)
        {
            var device = result.Device;
            var record = result.ScanRecord;
            var manufacturerDataList = record.ManufacturerSpecificData;
            var rssi = result.Rssi;

            if (manufacturerDataList.Size() < 1)
            {
                return;
            }

            var data = new byte[manufacturerDataList.ValueAt(0).ToArray<byte>().Length + 2];
            byte[] arr = BitConverter.GetBytes((ushort)manufacturerDataList.KeyAt(0)).Take(2).ToArray();
            Array.Copy(arr, data, 2);
            Array.Copy(manufacturerDataList.ValueAt(0).ToArray<byte>(), 0, data, 2, manufacturerDataList.ValueAt(0).ToArray<byte>().Length);

            DeviceFound(device, rssi, data, record.ServiceUuids.Select(parcelUuid => parcelUuid.Uuid).ToArray());
        }

        /// <summary>
        /// Builds one filter per configured UUID, and a scan result that matches any of them is
        /// reported. The builder is reused, and each Build captures the UUID set just before the
        /// call.
        /// </summary>
        private List<ScanFilter> BuildScanFilters()
        {
            List<ScanFilter> scanFilters = new List<ScanFilter>();

            ScanFilter.Builder scanFilterBuilder = new ScanFilter.Builder();

            var elteraLotUuids = ConstantsConfig.ELTERA_LOT_UUID.Select(o => ParcelUuid.FromString(o));
            foreach (var o in elteraLotUuids)
            {
                scanFilterBuilder.SetServiceUuid(o);
                scanFilters.Add(scanFilterBuilder.Build());
            }

            return scanFilters;
        }

        /// <summary>
        /// Maps the configured scan mode. An unrecognised value leaves the builder's default mode
        /// in place.
        /// </summary>
        private ScanSettings BuildScanSettings()
        {
            ScanSettings.Builder scanSettingBuilder = new ScanSettings.Builder();

            var mode = _connectionSettings.ScanMode;
            switch (mode)
            {
                case AndroidScanMode.Opportunistic:
                    scanSettingBuilder.SetScanMode(Android.Bluetooth.LE.ScanMode.Opportunistic);
                    break;
                case AndroidScanMode.LowPower:
                    scanSettingBuilder.SetScanMode(Android.Bluetooth.LE.ScanMode.LowPower);
                    break;
                case AndroidScanMode.Balanced:
                    scanSettingBuilder.SetScanMode(Android.Bluetooth.LE.ScanMode.Balanced);
                    break;
                case AndroidScanMode.LowLatency:
                    scanSettingBuilder.SetScanMode(Android.Bluetooth.LE.ScanMode.LowLatency);
                    break;
            }

            return scanSettingBuilder.Build();
        }
        #endregion
    }
}
