// Stand-in for Xamarin.Essentials' DeviceInfo, DevicePlatform and AppInfo on Android, reading the phone.
using System;
using AndroidStub;

namespace Xamarin.Essentials
{
    public sealed class DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        /// <summary>The Android release as a version; a bare major number ("13") reads as 13.0.</summary>
        public static Version Version => Version.Parse(Phone.OsVersion.Contains('.') ? Phone.OsVersion : Phone.OsVersion + ".0");
    }

    public static class AppInfo
    {
        public static string PackageName => Phone.AppPackageName;

        public static string VersionString => Phone.AppVersionName;
    }
}
