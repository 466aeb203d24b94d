// Part of the phone stand-in (no Android API): the Android version and the hardware features.
using System.Collections.Generic;

namespace AndroidStub
{
    public static partial class Phone
    {
        /// <summary>The Android API level (Build.VERSION.SdkInt).</summary>
        public static int SdkInt { get; set; } = 33;

        /// <summary>Hardware features the phone has (PackageManager.HasSystemFeature).</summary>
        public static readonly HashSet<string> SystemFeatures = new HashSet<string> { "android.hardware.bluetooth_le" };
    }
}
