/*
 * Holds the observed state of one Bluetooth LE tracker on Android: identity, signal strength,
 * flags, connection and firmware version, along with its BluetoothDevice and GATT handle. Setters
 * for the observable properties raise PropertyChanged through OnPropertyChanged, mostly only when
 * the value actually differs. The object also caches device and battery information and the
 * command keys for an authenticated session. Dispose closes and releases the GATT connection and
 * the device, and sets IsDisposed.
 */
namespace Jallarel
{
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using Android.App;
    using Android.Bluetooth;
    using Android.Content;

    using static Android.Bluetooth.BluetoothGatt;

    using DalroTec;
    using DalroTec.BarrisCentral.BleTypes;

    public class LXTracker : ILXTracker, INotifyPropertyChanged, ITrackerDeviceInformationChache, ITrackerDeviceAuthSessionKeyCache, IDisposable
    {
        private string _mac;
        private string _lxUid;
        private int _rssi;
        private TrackerErrorFlags _errorFlags;
        private LxBleAdvert.FlagsEnum _flags;
        private bool _connected;
        private string _version;

        public event PropertyChangedEventHandler PropertyChanged;

        public string TrackerServiceUUID { get; set; }

        public TrackerType TrackerType { get; set; }

        public OtaProfile? OtaProfile { get; set; }

        public int ReceivedAdvertismentCount { get; set; }

        public string Mac
        {
            get => _mac;
            set
            {
                // Skipping equal values keeps listeners from seeing redundant Mac notifications.
                if (_mac != value)
                {
                    _mac = value;
                    OnPropertyChanged(nameof(Mac));
                }
            }
        }

        public string Name { get; set; }

        public int BatteryLevel { get; set; }

        public string LxUid
        {
            get => _lxUid;
            set
            {
                if (_lxUid != value)
                {
                    _lxUid = value;
                    OnPropertyChanged(nameof(LxUid));
                }
            }
        }

        public int Rssi
        {
            get => _rssi;
            set
            {
                // Only negative readings are stored. A reading of 0 or any positive value is
                // dropped without notice. Unlike the other setters, there is no equality check, so
                // setting -60 twice raises two Rssi notifications.
                if (value < 0)
                {
                    _rssi = value;
                    OnPropertyChanged(nameof(Rssi));
                }
            }
        }

        public TrackerErrorFlags ErrorFlags
        {
            get => _errorFlags;
            set
            {
                if (_errorFlags != value)
                {
                    _errorFlags = value;
                    OnPropertyChanged(nameof(ErrorFlags));
                }
            }
        }

        public LxBleAdvert.FlagsEnum Flags
        {
            get => _flags;
            set
            {
                if (_flags != value)
                {
                    _flags = value;
                    OnPropertyChanged(nameof(Flags));
                }
            }
        }

        public bool Connected
        {
            get => _connected;
            set
            {
                // When a hook is set, the new value is passed to it and neither _connected nor the
                // Connected notification changes. The getter keeps returning the previous field
                // value.
                if (ConnectStateChangedHook != null)
                {
                    ConnectStateChangedHook(value);
                }
                else
                {
                    _connected = value;
                    OnPropertyChanged(nameof(Connected));
                }
            }
        }

        public string Version
        {
            // A null backing field reads as an empty string, so callers can compare or concatenate
            // without a null check.
            get => _version ?? string.Empty;
            set
            {
                if (_version != value)
                {
                    _version = value;
                    OnPropertyChanged(nameof(Version));
                }
            }
        }

        public BluetoothDevice Device { get; set; }

        public BluetoothGatt Gatt { get; set; }

        public bool Authenticated { get; set; }

        public int ButtonPresses { get; set; }

        public bool InOTAMode { get; set; }

        public string OldMacAddress { get; set; }

        public byte[] AdvertisingData { get; set; }

        /// <summary>
        /// Intercepts writes to Connected. See that setter.
        /// </summary>
        public Action<bool> ConnectStateChangedHook { get; set; }

        #region ITrackerDeviceInformationChache

        /// <summary>
        /// These are explicit interface implementations, so they can only be reached through an
        /// ITrackerDeviceInformationChache reference, not on LXTracker directly.
        /// </summary>
        DeviceInformation ITrackerDeviceInformationChache.CachedDeviceInformation { get; set; }
        BatteryInformation ITrackerDeviceInformationChache.CachedBatteryInformation { get; set; }

        #endregion ITrackerDeviceInformationChache

        #region ITrackerDeviceAuthSessionKeyCache

        public byte[] CachedCommandEncryptKey { get; private set; }

        public byte[] CachedCommandSignKey { get; private set; }

        /// <summary>
        /// Stores the given array references as they are, without copying. The private setters make
        /// this the only way to change the cached keys from outside.
        /// </summary>
        public void CacheKeys(byte[] encryptKey, byte[] signKey)
        {
            CachedCommandEncryptKey = encryptKey;
            CachedCommandSignKey = signKey;
        }

        #endregion ITrackerDeviceAuthSessionKeyCache

        #region IDisposable

        public bool IsDisposed { get; private set; }

        protected void OnPropertyChanged(string name)
        {
            // The null check avoids invoking the event when it has no subscribers.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public void Dispose()
        {
            // The flag is set before any resources are released.
            IsDisposed = true;

            if (Gatt != null)
            {
                // Close is called before Dispose. The handle is then nulled, so a second Dispose
                // call skips this block and only sets the flag again.
                Gatt.Close();
                Gatt.Dispose();
                Gatt = null;
            }

            if (Device != null)
            {
                Device.Dispose();
                Device = null;
            }
        }

        #endregion IDisposable
    }
}
