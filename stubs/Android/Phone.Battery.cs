// Stand-in for the phone's battery saver (power save mode), which the Android and Essentials stand-ins read.
using System;

namespace AndroidStub
{
    public static partial class Phone
    {
        public static bool PowerSaveMode { get; private set; }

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
