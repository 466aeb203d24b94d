// Part of the phone stand-in (no Android API): Bluetooth on the phone. Switch the radio, put LE
// devices (trackers) within reach, and hand adverts to the running scans.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;

namespace AndroidStub
{
    public static partial class Phone
    {
        private const string BaseUuidTail = "-0000-1000-8000-00805f9b34fb";

        private static readonly Dictionary<string, BleDevice> BleDevices = new Dictionary<string, BleDevice>(StringComparer.OrdinalIgnoreCase);

        public static bool BluetoothOn => BluetoothAdapter.Instance.IsEnabled;

        /// <summary>Switches Bluetooth; apps get the adapter's STATE_CHANGED broadcast.</summary>
        public static void SetBluetooth(bool on) => BluetoothAdapter.Instance.SetState(on);

        /// <summary>Puts a device within reach (replacing one with the same address); the phone can connect to it.</summary>
        public static BleDevice AddBleDevice(string address, string name = null)
        {
            var device = new BleDevice(address, name);
            lock (BleDevices) BleDevices[address] = device;
            return device;
        }

        public static BleDevice FindBleDevice(string address)
        {
            lock (BleDevices) return BleDevices.TryGetValue(address, out var device) ? device : null;
        }

        /// <summary>
        /// The radio hears an advert: manufacturer data (company id, low byte first, then the data)
        /// and the service UUIDs it lists.
        /// </summary>
        public static void Advertise(string address, int rssi, byte[] manufacturerData, params string[] serviceUuids)
        {
            var record = new List<byte>();
            var uuids = serviceUuids.Select(u => Guid.Parse(u).ToString()).ToList();
            var short16 = uuids.Where(u => u.StartsWith("0000") && u.EndsWith(BaseUuidTail))
                .SelectMany(u => BitConverter.GetBytes(Convert.ToUInt16(u.Substring(4, 4), 16))).ToArray();
            if (short16.Length > 0) AddStructure(record, 0x03, short16);
            foreach (var uuid in uuids.Where(u => !(u.StartsWith("0000") && u.EndsWith(BaseUuidTail))))
            {
                AddStructure(record, 0x07, Convert.FromHexString(uuid.Replace("-", "")).Reverse().ToArray());
            }
            AddStructure(record, 0xFF, manufacturerData);
            AdvertiseRecord(address, rssi, record.ToArray());
        }

        /// <summary>The radio hears an advert given as its raw scan record (length-type-data structures).</summary>
        public static void AdvertiseRecord(string address, int rssi, byte[] scanRecord)
        {
            var name = Android.Bluetooth.LE.ScanRecord.Parse(scanRecord).DeviceName ?? FindBleDevice(address)?.Name;
            BluetoothAdapter.Instance.Heard(new BluetoothDevice(address, name), rssi, scanRecord);
        }

        internal static void DropAllBleLinks(GattStatus status)
        {
            List<BleDevice> devices;
            lock (BleDevices) devices = BleDevices.Values.ToList();
            foreach (var device in devices) device.Drop(status);
        }

        private static void AddStructure(List<byte> record, byte type, byte[] data)
        {
            record.Add((byte)(data.Length + 1));
            record.Add(type);
            record.AddRange(data);
        }
    }
}
