// Stand-in for the phone's power state, which the Android and Essentials stand-ins read: the battery saver
// (power save mode), the app's exemption from battery optimisation, doze (device idle) and the screen.
using System;
using System.IO;

namespace AndroidStub
{
    public static partial class Phone
    {
        public static bool PowerSaveMode { get; private set; }

        /// <summary>The user exempted the app from battery optimisation; the phone keeps it for the app's next starts.</summary>
        public static bool IgnoringBatteryOptimizations
        {
            get => File.Exists(BatteryExemptionFile);
            set
            {
                Directory.CreateDirectory(DataDir);
                if (value) File.WriteAllText(BatteryExemptionFile, "");
                else File.Delete(BatteryExemptionFile);
            }
        }

        private static string BatteryExemptionFile => Path.Combine(DataDir, "ignoring_battery_optimizations");

        /// <summary>The phone dozes (device idle mode).</summary>
        public static bool DeviceIdle { get; set; }

        public static bool ScreenOn { get; set; } = true;

        /// <summary>Raised when the battery saver is turned on or off.</summary>
        public static event Action PowerSaveModeChanged;

        public static void SetPowerSaveMode(bool on)
        {
            if (PowerSaveMode == on)
            {
                return;
            }
            PowerSaveMode = on;
            PowerSaveModeChanged?.Invoke();
        }
    }
}
