// Stand-in for what the phone runs and keeps: its Android release, maker and serial number, the installed
// app's package name, version and signing certificate, and the app's private data folder.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace AndroidStub
{
    public static partial class Phone
    {
        /// <summary>The Android release of the API level SdkInt, as Build.VERSION.Release gives it (e.g. "13").</summary>
        public static string OsVersion => SdkInt >= 32 ? $"{SdkInt - 20}" : SdkInt >= 29 ? $"{SdkInt - 19}"
            : new[] { "5.0", "5.1", "6.0", "7.0", "7.1", "8.0", "8.1", "9" }[Math.Clamp(SdkInt, 21, 28) - 21];

        public static string Manufacturer { get; set; } = "Google";

        /// <summary>The hardware serial number (Build.Serial).</summary>
        public static string Serial { get; set; } = Convert.ToHexString(RandomNumberGenerator.GetBytes(6));

        public static string AppPackageName { get; set; } = "trackandmonitor.droid";

        /// <summary>The installed app's version name.</summary>
        public static string AppVersionName { get; set; } = "1.0";

        /// <summary>The certificate the installed app is signed with (DER); by default a self-signed debug certificate.</summary>
        public static byte[] AppCertificate { get; set; } = new CertificateRequest("CN=Android Debug", ECDsa.Create(), HashAlgorithmName.SHA256)
            .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddYears(30)).RawData;

        /// <summary>The app's private data folder: $PHONE_DATA_DIR, else a "phone" folder in the user's local data.</summary>
        public static string DataDir { get; set; } = Environment.GetEnvironmentVariable("PHONE_DATA_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "phone");
    }
}
