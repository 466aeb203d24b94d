// Stand-in for Android's Android.Content.PM (Mono.Android): the phone's features, the installed app's package
// (version, signing certificate, launch intent), permission results and foreground service types.
using System;
using System.Collections.Generic;
using AndroidStub;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";

        public virtual bool HasSystemFeature(string name) => AndroidStub.Phone.SystemFeatures.Contains(name);

        /// <summary>The installed app's package; another package is not found.</summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Phone.AppPackageName) throw new NameNotFoundException(packageName);
            var signature = new Signature(Phone.AppCertificate);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = Phone.AppVersionName,
                Signatures = flags.HasFlag(PackageInfoFlags.Signatures) ? new List<Signature> { signature } : null,
                SigningInfo = flags.HasFlag(PackageInfoFlags.SigningCertificates) ? new SigningInfo(signature) : null
            };
        }

        /// <summary>The app's MAIN intent (what its launcher icon opens).</summary>
        public virtual Intent GetLaunchIntentForPackage(string packageName) => new Intent("android.intent.action.MAIN") { Package = packageName };

        /// <summary>
        /// Internal here, so callers can't catch it by this type, unlike Android's public
        /// PackageManager.NameNotFoundException.
        /// </summary>
        internal class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Signatures = 0x40,
        SigningCertificates = 0x08000000
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }

        public string VersionName { get; internal set; }

        public IList<Signature> Signatures { get; internal set; }

        public SigningInfo SigningInfo { get; internal set; }
    }

    public class SigningInfo : Java.Lang.Object
    {
        private readonly Signature _signer;

        internal SigningInfo(Signature signer)
        {
            _signer = signer;
        }

        public Signature[] GetApkContentsSigners() => new[] { _signer };
    }

    /// <summary>A signing certificate (DER).</summary>
    public class Signature : Java.Lang.Object
    {
        private readonly byte[] _certificate;

        internal Signature(byte[] certificate)
        {
            _certificate = certificate;
        }

        public byte[] ToByteArray() => (byte[])_certificate.Clone();
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ForegroundService
    {
        Location = 8
    }
}
