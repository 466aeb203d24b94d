// Part of the phone stand-in (no Android API): the Android version and the hardware features.
using System.Collections.Generic;

namespace AndroidStub
{
    public static partial class Phone
    {
        /// <summary>The Android API level (Build.VERSION.SdkInt): $PHONE_SDK_INT, else 33.</summary>
        public static int SdkInt { get; set; } = int.TryParse(System.Environment.GetEnvironmentVariable("PHONE_SDK_INT"), out var sdk) ? sdk : 33;

        /// <summary>Hardware features the phone has (PackageManager.HasSystemFeature).</summary>
        public static readonly HashSet<string> SystemFeatures = new HashSet<string> { "android.hardware.bluetooth_le" };
    }
}
