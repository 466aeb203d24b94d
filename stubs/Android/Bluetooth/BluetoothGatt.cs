// Stand-in for Android's Android.Bluetooth GATT client (Mono.Android): BluetoothGatt, its
// services, characteristics and descriptors, and BluetoothGattCallback. The connection reaches
// the phone's stand-in for the remote device (AndroidStub.BleDevice); callbacks arrive in order
// on a binder thread of their own.
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidStub;
using Java.Util;

namespace Android.Bluetooth
{
    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }
        public virtual void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status) { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
    }

    public sealed class BluetoothGatt : Java.Lang.Object
    {
        /// <summary>How long a link takes to come up with a device in reach, and service discovery on it.</summary>
        private static readonly TimeSpan ConnectTime = TimeSpan.FromMilliseconds(300);
        private static readonly TimeSpan DiscoveryTime = TimeSpan.FromMilliseconds(400);
        /// <summary>Android gives up on a device that does not answer after this long (status 133).</summary>
        private static readonly TimeSpan ConnectGiveUp = TimeSpan.FromSeconds(30);

        private readonly object _lock = new object();
        private readonly string _address;
        private readonly BluetoothGattCallback _callback;
        private readonly SerialQueue _binder = new SerialQueue();
        private readonly List<BluetoothGattService> _services = new List<BluetoothGattService>();
        private readonly HashSet<BluetoothGattCharacteristic> _notifying = new HashSet<BluetoothGattCharacteristic>();
        private readonly HashSet<BluetoothGattCharacteristic> _subscribed = new HashSet<BluetoothGattCharacteristic>();
        private BleDevice _remote;
        private bool _connecting;
        private bool _closed;
        private int _attempt;

        internal BluetoothGatt(string address, BluetoothGattCallback callback)
        {
            _address = address;
            _callback = callback;
        }

        private bool Connected => _remote != null;

        public IList<BluetoothGattService> Services
        {
            get { lock (_lock) return _services.ToList(); }
        }

        public bool Connect()
        {
            int attempt;
            lock (_lock)
            {
                if (_closed) return false;
                if (Connected || _connecting) return true;
                _connecting = true;
                attempt = ++_attempt;
            }
            _binder.PostDelayed(() =>
            {
                var remote = BluetoothAdapter.Instance.IsEnabled ? Phone.FindBleDevice(_address) : null;
                lock (_lock)
                {
                    if (!_connecting || attempt != _attempt) return;
                    if (remote == null)
                    {
                        _binder.PostDelayed(() => GiveUp(attempt), ConnectGiveUp);
                        return;
                    }
                    _connecting = false;
                    _remote = remote;
                    remote.Attach(this);
                }
                _callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
            }, ConnectTime);
            return true;
        }

        private void GiveUp(int attempt)
        {
            lock (_lock)
            {
                if (!_connecting || attempt != _attempt) return;
                _connecting = false;
            }
            _callback.OnConnectionStateChange(this, (GattStatus)133, ProfileState.Disconnected);
        }

        public void Disconnect()
        {
            lock (_lock)
            {
                if (_closed || (!Connected && !_connecting)) return;
            }
            Drop(GattStatus.Success);
        }

        /// <summary>The link ends (asked for, by the device, or Bluetooth off): the app is told.</summary>
        internal void Drop(GattStatus status)
        {
            lock (_lock)
            {
                if (!Connected && !_connecting) return;
                _connecting = false;
                _remote?.Detach(this);
                _remote = null;
                if (_closed) return;
            }
            _binder.Post(() => _callback.OnConnectionStateChange(this, status, ProfileState.Disconnected));
        }

        public void Close()
        {
            lock (_lock)
            {
                _closed = true;
            }
            Drop(GattStatus.Success);
        }

        public bool DiscoverServices()
        {
            return Run(DiscoveryTime, remote =>
            {
                lock (_lock)
                {
                    _services.Clear();
                    _services.AddRange(remote.Table.GroupBy(c => c.Service).Select(g => new BluetoothGattService(g.Key, g)));
                }
                _callback.OnServicesDiscovered(this, GattStatus.Success);
            });
        }

        /// <summary>
        /// The device in this stub accepts any MTU up to 517. On Android the result also depends on
        /// the remote device's limit.
        /// </summary>
        public bool RequestMtu(int mtu)
        {
            return Run(_ => _callback.OnMtuChanged(this, Math.Min(mtu, 517), GattStatus.Success));
        }

        /// <summary>
        /// The priority is ignored here, and the link's timing never changes. The call gives true
        /// whenever the link is not closed, even with no connection.
        /// </summary>
        public bool RequestConnectionPriority(GattConnectionPriority connectionPriority)
        {
            lock (_lock) return !_closed;
        }

        /// <summary>
        /// The characteristic's properties are not checked in this stub. Android returns false for
        /// a characteristic without the read property.
        /// </summary>
        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            return Run(remote =>
            {
                characteristic.Value = remote.Read(characteristic.Service.Uuid.ToString(), characteristic.Uuid.ToString());
                _callback.OnCharacteristicRead(this, characteristic, GattStatus.Success);
            });
        }

        /// <summary>
        /// No write property is checked in this stub, and WriteType makes no difference. Android
        /// returns false when the characteristic has neither write property.
        /// </summary>
        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            var data = (byte[])characteristic.GetValue()?.Clone() ?? new byte[0];
            var service = characteristic.Service.Uuid.ToString();
            var uuid = characteristic.Uuid.ToString();
            return Run(remote =>
            {
                remote.Store(service, uuid, data);
                _callback.OnCharacteristicWrite(this, characteristic, GattStatus.Success);
                remote.Respond(uuid, data);
            });
        }

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            lock (_lock)
            {
                if (_closed) return false;
                if (enable) _notifying.Add(characteristic); else _notifying.Remove(characteristic);
                return true;
            }
        }

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            var data = (byte[])descriptor.GetValue()?.Clone() ?? new byte[0];
            return Run(_ =>
            {
                if (descriptor.Uuid.ToString() == BleDevice.ClientConfiguration)
                {
                    // The device keeps the subscription this link wrote (CCCD).
                    lock (_lock)
                    {
                        if (data.Length > 0 && data[0] != 0) _subscribed.Add(descriptor.Characteristic);
                        else _subscribed.Remove(descriptor.Characteristic);
                    }
                }
                _callback.OnDescriptorWrite(this, descriptor, GattStatus.Success);
            });
        }

        /// <summary>The device sent a notification: it reaches the app if both sides subscribed.</summary>
        internal void Notified(string service, string uuid, byte[] value)
        {
            lock (_lock)
            {
                var characteristic = _services.Where(s => s.Uuid.ToString() == service)
                    .SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Uuid.ToString() == uuid);
                if (characteristic == null || !_notifying.Contains(characteristic) || !_subscribed.Contains(characteristic)) return;
                _binder.Post(() =>
                {
                    characteristic.Value = value;
                    _callback.OnCharacteristicChanged(this, characteristic);
                });
            }
        }

        /// <summary>Queues a GATT operation on the link; false when there is no link.</summary>
        private bool Run(Action<BleDevice> operation) => Run(TimeSpan.Zero, operation);

        /// <summary>
        /// Operations queue behind each other on the binder thread in this stub. Android runs one
        /// GATT operation at a time and refuses a new one, with false or a busy error, while
        /// another is pending.
        /// </summary>
        private bool Run(TimeSpan time, Action<BleDevice> operation)
        {
            lock (_lock)
            {
                if (_closed || !Connected) return false;
            }
            _binder.PostDelayed(() =>
            {
                BleDevice remote;
                lock (_lock) remote = _remote;
                if (remote != null) operation(remote);
            }, time);
            return true;
        }
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(string uuid, IEnumerable<BleDevice.Entry> characteristics)
        {
            Uuid = UUID.FromString(uuid);
            Characteristics = characteristics.Select(c => new BluetoothGattCharacteristic(this, c)).ToList();
        }

        public UUID Uuid { get; }

        public IList<BluetoothGattCharacteristic> Characteristics { get; }
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        private readonly List<BluetoothGattDescriptor> _descriptors = new List<BluetoothGattDescriptor>();

        internal BluetoothGattCharacteristic(BluetoothGattService service, BleDevice.Entry entry)
        {
            Service = service;
            Uuid = UUID.FromString(entry.Uuid);
            Properties = entry.Notify ? GattProperty.Notify : 0;
            // Only a notifying characteristic gets a descriptor, and only the client configuration
            // one. Android lists every descriptor the device declares.
            if (entry.Notify) _descriptors.Add(new BluetoothGattDescriptor(this, BleDevice.ClientConfiguration));
        }

        internal BluetoothGattService Service { get; }

        internal byte[] Value { get; set; }

        public UUID Uuid { get; }

        public GattProperty Properties { get; }

        public GattWriteType WriteType { get; set; } = GattWriteType.Default;

        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => _descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));

        public byte[] GetValue() => Value;

        public bool SetValue(byte[] value)
        {
            Value = value;
            return true;
        }
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        public static IList<byte> EnableNotificationValue { get; } = Array.AsReadOnly(new byte[] { 0x01, 0x00 });
        public static IList<byte> DisableNotificationValue { get; } = Array.AsReadOnly(new byte[] { 0x00, 0x00 });

        private byte[] _value;

        internal BluetoothGattDescriptor(BluetoothGattCharacteristic characteristic, string uuid)
        {
            Characteristic = characteristic;
            Uuid = UUID.FromString(uuid);
        }

        internal BluetoothGattCharacteristic Characteristic { get; }

        public UUID Uuid { get; }

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            _value = value;
            return true;
        }
    }
}
