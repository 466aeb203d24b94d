// Stand-in for Android's Android.OS (Mono.Android): the build version and ParcelUuid.
using Java.Util;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidStub.Phone.SdkInt;
        }
    }

    /// <summary>An activity's saved state; the phone never restores one, so activities get null.</summary>
    public class Bundle : Java.Lang.Object
    {
    }

    public sealed class ParcelUuid : Java.Lang.Object
    {
        internal ParcelUuid(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public static ParcelUuid FromString(string uuid) => new ParcelUuid(UUID.FromString(uuid));
    }
}
