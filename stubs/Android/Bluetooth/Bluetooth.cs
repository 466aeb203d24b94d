// Stand-in for Android's Android.Bluetooth (Mono.Android): the manager, the adapter (on/off,
// STATE_CHANGED broadcast, legacy LE scan), remote devices and the enums the SDK uses.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Bluetooth.LE;
using Android.Content;
using AndroidStub;

namespace Android.Bluetooth
{
    public enum State
    {
        Off = 10,
        On = 12
    }

    public enum GattStatus
    {
        Success = 0
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connected = 2
    }

    [Flags]
    public enum GattProperty
    {
        Notify = 0x10
    }

    public enum GattWriteType
    {
        NoResponse = 1,
        Default = 2
    }

    public enum GattConnectionPriority
    {
        Balanced = 0,
        High = 1,
        LowPower = 2
    }

    public enum BluetoothTransports
    {
        Le = 2
    }

    public sealed class BluetoothManager : Java.Lang.Object
    {
        internal static readonly BluetoothManager Instance = new BluetoothManager();

        public BluetoothAdapter Adapter => BluetoothAdapter.Instance;
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        public interface ILeScanCallback
        {
            void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
        }

        internal static readonly BluetoothAdapter Instance = new BluetoothAdapter();

        private readonly BluetoothLeScanner _scanner = new BluetoothLeScanner();
        private readonly List<ILeScanCallback> _leScans = new List<ILeScanCallback>();

        private BluetoothAdapter()
        {
        }

        public State State { get; private set; } = State.On;

        public bool IsEnabled => State == State.On;

        /// <summary>Null while Bluetooth is off, as on Android.</summary>
        public BluetoothLeScanner BluetoothLeScanner => IsEnabled ? _scanner : null;

        public bool StartLeScan(ILeScanCallback callback)
        {
            lock (_leScans)
            {
                if (!IsEnabled) return false;
                if (!_leScans.Contains(callback)) _leScans.Add(callback);
                return true;
            }
        }

        public void StopLeScan(ILeScanCallback callback)
        {
            lock (_leScans) _leScans.Remove(callback);
        }

        /// <summary>Switching off ends the scans and drops the connections; either way the change is broadcast.</summary>
        internal void SetState(bool on)
        {
            // The state jumps straight between on and off with one broadcast that has no previous
            // state. Android passes through TURNING_ON or TURNING_OFF and broadcasts each step
            // with EXTRA_PREVIOUS_STATE.
            var state = on ? State.On : State.Off;
            lock (_leScans)
            {
                if (State == state) return;
                State = state;
                if (!on)
                {
                    _leScans.Clear();
                    _scanner.StopAll();
                }
            }
            if (!on) Phone.DropAllBleLinks((GattStatus)22);
            Application.Context.SendBroadcast(new Intent(ActionStateChanged).PutExtra(ExtraState, (int)state));
        }

        /// <summary>An advert the radio picked up, handed to the running scans.</summary>
        internal void Heard(BluetoothDevice device, int rssi, byte[] scanRecord)
        {
            lock (_leScans)
            {
                if (!IsEnabled) return;
                _scanner.Deliver(device, rssi, ScanRecord.Parse(scanRecord));
                foreach (var callback in _leScans)
                {
                    Phone.Post(() => callback.OnLeScan(device, rssi, scanRecord));
                }
            }
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }

        public string Name { get; }

        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            return ConnectGatt(context, autoConnect, callback, BluetoothTransports.Le, ScanSettingsPhy.AllSupported);
        }

        /// <summary>
        /// The context, autoConnect, transport and phy are ignored in this stub, and each call
        /// tries a direct connection that gives up after a time. With autoConnect true, Android
        /// waits for the device instead.
        /// </summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback, BluetoothTransports transport, ScanSettingsPhy phy)
        {
            var gatt = new BluetoothGatt(Address, callback);
            gatt.Connect();
            return gatt;
        }
    }
}
