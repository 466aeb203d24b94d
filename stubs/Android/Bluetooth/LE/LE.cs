// Stand-in for Android's Android.Bluetooth.LE (Mono.Android): the LE scanner with its filters,
// settings and callback, and scan results with their parsed scan record. Results go to the
// running scans whose filters match: to a callback on the main thread, or (API 26+) as an intent
// to the PendingIntent the scan was started with (extras: the callback type and the list of
// results, or an error code).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Bluetooth.LE
{
    public enum ScanCallbackType
    {
        AllMatches = 1
    }

    public enum ScanFailure
    {
        AlreadyStarted = 1
    }

    public enum ScanMode
    {
        Opportunistic = -1,
        LowPower = 0,
        Balanced = 1,
        LowLatency = 2
    }

    public enum ScanSettingsPhy
    {
        AllSupported = 255
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnBatchScanResults(IList<ScanResult> results) { }
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result) { }
        public virtual void OnScanFailed(ScanFailure errorCode) { }
    }

    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        public const string ExtraListScanResult = "android.bluetooth.le.extra.LIST_SCAN_RESULT";
        internal const string ExtraCallbackType = "android.bluetooth.le.extra.CALLBACK_TYPE";
        internal const string ExtraErrorCode = "android.bluetooth.le.extra.ERROR_CODE";

        private readonly List<(ScanCallback Callback, IList<ScanFilter> Filters)> _scans = new List<(ScanCallback, IList<ScanFilter>)>();
        private readonly List<(PendingIntent Intent, IList<ScanFilter> Filters)> _intentScans = new List<(PendingIntent, IList<ScanFilter>)>();

        internal BluetoothLeScanner()
        {
        }

        /// <summary>
        /// Settings are ignored in this stub: each matching advert goes to the callback as soon as
        /// it is delivered, whatever the scan mode, unlike Android, where the scan mode sets how
        /// often and how long the radio listens.
        /// </summary>
        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            lock (_scans)
            {
                if (_scans.Any(s => s.Callback == callback))
                {
                    AndroidStub.Phone.Post(() => callback.OnScanFailed(ScanFailure.AlreadyStarted));
                    return;
                }
                _scans.Add((callback, filters?.ToList() ?? new List<ScanFilter>()));
            }
        }

        /// <summary>Starts a scan whose results go to the PendingIntent; 0 (success) or, when it already
        /// runs, its PendingIntent gets the error "already started".</summary>
        public int StartScan(IList<ScanFilter> filters, ScanSettings settings, PendingIntent callbackIntent)
        {
            lock (_scans)
            {
                if (_intentScans.Any(s => s.Intent == callbackIntent))
                {
                    callbackIntent.Send(new Intent().PutExtra(ExtraErrorCode, (int)ScanFailure.AlreadyStarted));
                    return 0;
                }
                _intentScans.Add((callbackIntent, filters?.ToList() ?? new List<ScanFilter>()));
            }
            return 0;
        }

        public void StopScan(ScanCallback callback)
        {
            lock (_scans) _scans.RemoveAll(s => s.Callback == callback);
        }

        public void StopScan(PendingIntent callbackIntent)
        {
            lock (_scans) _intentScans.RemoveAll(s => s.Intent == callbackIntent);
        }

        /// <summary>Results are delivered as they come, so none wait to be flushed.</summary>
        public void FlushPendingScanResults(ScanCallback callback)
        {
        }

        internal void StopAll()
        {
            lock (_scans)
            {
                _scans.Clear();
                _intentScans.Clear();
            }
        }

        internal void Deliver(BluetoothDevice device, int rssi, ScanRecord record)
        {
            lock (_scans)
            {
                foreach (var (callback, filters) in _scans)
                {
                    if (filters.Count == 0 || filters.Any(f => f.Matches(record)))
                    {
                        var result = new ScanResult(device, record, rssi);
                        AndroidStub.Phone.Post(() => callback.OnScanResult(ScanCallbackType.AllMatches, result));
                    }
                }
                foreach (var (intent, filters) in _intentScans.Where(s => s.Filters.Count == 0 || s.Filters.Any(f => f.Matches(record))).ToList())
                {
                    var results = new List<ScanResult> { new ScanResult(device, record, rssi) };
                    intent.Send(new Intent().PutExtra(ExtraCallbackType, (int)ScanCallbackType.AllMatches).Put(ExtraListScanResult, results));
                }
            }
        }
    }

    public sealed class ScanResult : Java.Lang.Object, IParcelable
    {
        internal ScanResult(BluetoothDevice device, ScanRecord scanRecord, int rssi)
        {
            Device = device;
            ScanRecord = scanRecord;
            Rssi = rssi;
        }

        public BluetoothDevice Device { get; }

        public ScanRecord ScanRecord { get; }

        public int Rssi { get; }
    }

    public sealed class ScanRecord : Java.Lang.Object
    {
        private ScanRecord()
        {
        }

        /// <summary>Company id to data, from the manufacturer-specific structures.</summary>
        public SparseArray ManufacturerSpecificData { get; } = new SparseArray();

        /// <summary>Null when the advert lists no service UUIDs, as on Android.</summary>
        public IList<ParcelUuid> ServiceUuids { get; private set; }

        internal string DeviceName { get; private set; }

        /// <summary>Reads the length-type-data structures of an advert.</summary>
        internal static ScanRecord Parse(byte[] bytes)
        {
            var record = new ScanRecord();
            var uuids = new List<ParcelUuid>();
            for (int i = 0; i + 1 < bytes.Length && bytes[i] > 0; i += bytes[i] + 1)
            {
                var data = bytes.Skip(i + 2).Take(bytes[i] - 1).ToArray();
                // Only 16-bit and 128-bit service UUIDs, the two name types and manufacturer data
                // are read here; Android's ScanRecord parser also reads 32-bit service UUIDs,
                // flags, TX power level and service data, which this stub drops.
                switch (bytes[i + 1])
                {
                    case 0x02:
                    case 0x03:
                        for (int j = 0; j + 1 < data.Length; j += 2)
                            uuids.Add(ParcelUuid.FromString($"0000{data[j + 1]:x2}{data[j]:x2}-0000-1000-8000-00805f9b34fb"));
                        break;
                    case 0x06:
                    case 0x07:
                        for (int j = 0; j + 15 < data.Length; j += 16)
                            uuids.Add(ParcelUuid.FromString(System.Convert.ToHexString(data.Skip(j).Take(16).Reverse().ToArray())));
                        break;
                    case 0x08:
                    case 0x09:
                        record.DeviceName = Encoding.UTF8.GetString(data);
                        break;
                    case 0xFF:
                        if (data.Length >= 2)
                            record.ManufacturerSpecificData.Put(data[0] | data[1] << 8, new JavaArray(data.Skip(2).ToArray()));
                        break;
                }
            }
            record.ServiceUuids = uuids.Count > 0 ? uuids : null;
            return record;
        }
    }

    public sealed class ScanFilter : Java.Lang.Object
    {
        private ParcelUuid _serviceUuid;

        internal bool Matches(ScanRecord record)
        {
            return _serviceUuid == null || (record.ServiceUuids?.Any(u => u.Uuid.Equals(_serviceUuid.Uuid)) ?? false);
        }

        public sealed class Builder : Java.Lang.Object
        {
            private ParcelUuid _serviceUuid;

            public Builder SetServiceUuid(ParcelUuid serviceUuid)
            {
                _serviceUuid = serviceUuid;
                return this;
            }

            public ScanFilter Build() => new ScanFilter { _serviceUuid = _serviceUuid };
        }
    }

    public sealed class ScanSettings : Java.Lang.Object
    {
        internal ScanMode ScanMode { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            private ScanMode _scanMode = ScanMode.LowPower;

            public Builder SetScanMode(ScanMode scanMode)
            {
                _scanMode = scanMode;
                return this;
            }

            public ScanSettings Build() => new ScanSettings { ScanMode = _scanMode };
        }
    }
}
