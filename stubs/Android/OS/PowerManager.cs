// Stand-in for Android's Android.OS.PowerManager (Mono.Android): battery saver, doze, screen and the app's
// battery-optimisation exemption, read from the phone; wake locks held until released or timed out.
using AndroidStub;

namespace Android.OS
{
    [System.Flags]
    public enum WakeLockFlags
    {
        Partial = 0x1,
        Full = 0x1a,
        AcquireCausesWakeup = 0x10000000,
        OnAfterRelease = 0x20000000
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        public const string ActionDeviceIdleModeChanged = "android.os.action.DEVICE_IDLE_MODE_CHANGED";

        public const string ActionPowerSaveModeChanged = "android.os.action.POWER_SAVE_MODE_CHANGED";

        internal static readonly PowerManager Instance = new PowerManager();

        private PowerManager()
        {
        }

        public bool IsPowerSaveMode => Phone.PowerSaveMode;

        public bool IsDeviceIdleMode => Phone.DeviceIdle;

        public bool IsInteractive => Phone.ScreenOn;

        public bool IsIgnoringBatteryOptimizations(string packageName)
            => packageName == Phone.AppPackageName && Phone.IgnoringBatteryOptimizations;

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public sealed class WakeLock : Java.Lang.Object
        {
            internal WakeLock()
            {
            }

            public bool IsHeld { get; private set; }

            /// <summary>Held until released, or for timeout milliseconds of the phone's clock.</summary>
            public void Acquire(long timeout)
            {
                IsHeld = true;
                Phone.CancelTimer(this);
                Phone.At(Phone.Now.AddMilliseconds(timeout), this, () => IsHeld = false);
            }

            public void Release()
            {
                Phone.CancelTimer(this);
                IsHeld = false;
            }
        }
    }
}
