// Part of the phone stand-in (no Android API): a Bluetooth LE device within the phone's reach,
// e.g. a tracker. Its GATT table holds bytes; writes to it are kept and printed; it can notify,
// answer writes and reads through responders, and drop the link.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;

namespace AndroidStub
{
    public class BleDevice
    {
        internal const string ClientConfiguration = "00002902-0000-1000-8000-00805f9b34fb";

        internal sealed class Entry
        {
            public string Service;
            public string Uuid;
            public bool Notify;
            public byte[] Value;
        }

        private readonly object _lock = new object();
        private readonly List<Entry> _table = new List<Entry>();
        private readonly List<BluetoothGatt> _links = new List<BluetoothGatt>();
        private readonly List<(string Characteristic, byte[] Value)> _writes = new List<(string, byte[])>();

        internal BleDevice(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }

        public string Name { get; set; }

        /// <summary>Runs after each write the device receives, with the characteristic and the bytes.</summary>
        public Action<string, byte[]> OnWrite { get; set; }

        /// <summary>Runs before each read the device answers, with the characteristic; it may set the value read.</summary>
        public Action<string> OnRead { get; set; }

        public bool Connected
        {
            get { lock (_lock) return _links.Count > 0; }
        }

        /// <summary>Writes received, oldest first.</summary>
        public IReadOnlyList<(string Characteristic, byte[] Value)> Writes
        {
            get { lock (_lock) return _writes.ToList(); }
        }

        internal IReadOnlyList<Entry> Table
        {
            get { lock (_lock) return _table.ToList(); }
        }

        /// <summary>Adds a characteristic to a service of the GATT table (notify: it can send notifications).</summary>
        public BleDevice Characteristic(string service, string characteristic, byte[] value = null, bool notify = false)
        {
            lock (_lock)
            {
                _table.Add(new Entry { Service = Norm(service), Uuid = Norm(characteristic), Notify = notify, Value = value });
            }
            return this;
        }

        public byte[] Value(string characteristic)
        {
            lock (_lock) return Find(null, characteristic).Value;
        }

        public void SetValue(string characteristic, byte[] value)
        {
            lock (_lock) Find(null, characteristic).Value = value;
        }

        /// <summary>Sets the characteristic's value and notifies the connected phones that subscribed.</summary>
        public void Notify(string characteristic, byte[] value)
        {
            Entry entry;
            List<BluetoothGatt> links;
            lock (_lock)
            {
                entry = Find(null, characteristic);
                entry.Value = value;
                links = _links.ToList();
            }
            foreach (var link in links)
            {
                link.Notified(entry.Service, entry.Uuid, (byte[])value.Clone());
            }
        }

        /// <summary>The device ends its connections (e.g. it restarts).</summary>
        public void Disconnect() => Drop((GattStatus)19);

        internal void Drop(GattStatus status)
        {
            List<BluetoothGatt> links;
            lock (_lock) links = _links.ToList();
            foreach (var link in links)
            {
                link.Drop(status);
            }
        }

        internal void Attach(BluetoothGatt link)
        {
            lock (_lock) _links.Add(link);
        }

        internal void Detach(BluetoothGatt link)
        {
            lock (_lock) _links.Remove(link);
        }

        internal byte[] Read(string service, string characteristic)
        {
            OnRead?.Invoke(characteristic);
            lock (_lock) return (byte[])Find(service, characteristic).Value?.Clone();
        }

        internal void Store(string service, string characteristic, byte[] value)
        {
            lock (_lock)
            {
                Find(service, characteristic).Value = value;
                _writes.Add((characteristic, value));
            }
            Phone.Show($"{Address} write {characteristic} {BitConverter.ToString(value)}");
        }

        internal void Respond(string characteristic, byte[] value)
        {
            OnWrite?.Invoke(characteristic, value);
        }

        private Entry Find(string service, string characteristic)
        {
            var uuid = Norm(characteristic);
            return _table.First(e => e.Uuid == uuid && (service == null || e.Service == service));
        }

        private static string Norm(string uuid) => Guid.Parse(uuid).ToString();
    }
}
