// Stand-in for Android's Android.OS (Mono.Android): the build (version, maker, serial), Bundle, ParcelUuid,
// the parcelable and binder interfaces, and the main looper's Handler (delays on the phone's clock).
using System;
using AndroidStub;
using Java.Util;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        M = 23,
        NMr1 = 25,
        O = 26,
        P = 28
    }

    public static class Build
    {
        public static string Manufacturer => Phone.Manufacturer;

        public static string Serial => Phone.Serial;

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidStub.Phone.SdkInt;
        }

        public static class VersionCodes
        {
            public const int Kitkat = 19;
            public const int P = 28;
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

    /// <summary>What an intent can carry as an extra.</summary>
    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    public sealed class Looper : Java.Lang.Object
    {
        private Looper()
        {
        }

        public static Looper MainLooper { get; } = new Looper();
    }

    /// <summary>Posts to the main thread; a delay runs on the phone's clock.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper)
        {
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Phone.At(Phone.Now.AddMilliseconds(delayMillis), new object(), () => Phone.Post(action));
            return true;
        }
    }
}
