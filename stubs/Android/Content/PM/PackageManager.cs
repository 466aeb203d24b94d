// Stand-in for Android's Android.Content.PM.PackageManager (Mono.Android): the phone's features.
namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";

        public virtual bool HasSystemFeature(string name) => AndroidStub.Phone.SystemFeatures.Contains(name);
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}
