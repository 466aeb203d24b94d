/*
 * Android implementation of the app's OS helper interface: it reports device state (SDK level, GPS
 * provider, Bluetooth), resolves local file paths, opens the contact picker as a Task, and starts
 * or restarts background location and BLE scanning through the BackgroundTrackingUtil singleton.
 * It also asks for exemption from battery optimization and reads the app version. Device identity
 * comes from two steps: GetDeviceSerialAsync picks a raw identifier by API level and permission,
 * and GetDeviceIMEIAsync turns it into a lowercase SHA-256 hex string. GetPackageSignature hashes
 * each signing certificate together with the package name. Most members use Application.Context,
 * while the GPS check and the battery prompt go through the current activity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TrackAndMonitor.Interfaces;
using TrackAndMonitor.Droid.Helpers;
using System.Diagnostics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using TrackAndMonitor.Helpers;
using Android.Bluetooth;
using Android.Locations;
using System.Security.Cryptography;
using Android.App;
using Xamarin.Essentials;

namespace TrackAndMonitor.Droid.Services
{
    /// <summary>
    /// Keeps no fields, so each call queries the system services again.
    /// </summary>
    public class OSHelperService : IOSHelperService
    {
        public string GetOSSDKVersion()
        {
            // Casting the enum to int gives the numeric API level, so Android 10 returns "29"; any
            // exception is tracked and the method returns "0".
            try { return ((int)(Build.VERSION.SdkInt)).ToString(); }
            catch (Exception ex) { ex.Track("GetOSSDKVersion"); return 0.ToString(); }
        }
        public bool IsLocationServicesOn()
        {
            // Needs a current activity from the CurrentActivity plugin.
            LocationManager lm = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.GetSystemService(Android.Content.Context.LocationService) as LocationManager;
            //Note that there is "fused" provider as well in the newer Google Play Services
            //versions, so, this is a simplification, but most of the time it will do.
            return lm.IsProviderEnabled(LocationManager.GpsProvider);
        }

        public bool IsBluetoothOn()
        {
            BluetoothManager manager = (BluetoothManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.BluetoothService);
            // Returns false when the manager or the adapter is null, as on a device without
            // Bluetooth, as well as when the adapter is turned off.
            if (manager != null && manager.Adapter != null && manager.Adapter.IsEnabled)
                return true;
            else
                return false;
        }

        public string GetLocalFilePath(string filename)
        {
            string docFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // The name is joined under the Personal special folder; if filename is itself an
            // absolute path, Path.Combine returns it unchanged.
            return Path.Combine(docFolder, filename);
        }

        public Task<Models.ContactModel> OpenContacts()
        {
            // Turns the picker's callback into a Task: it completes only when the callback runs,
            // and it faults if opening the picker throws at once. The callback must run at most
            // once, since a second SetResult throws InvalidOperationException.
            TaskCompletionSource<Models.ContactModel> taskCompletionSource = new TaskCompletionSource<Models.ContactModel>();
            try
            {
                DroidContactPicker.OpenContactPicker((path) =>
                {
                    taskCompletionSource.SetResult(path);
                });
            }
            catch (Exception ex)
            {
                taskCompletionSource.SetException(ex);
            }

            return taskCompletionSource.Task;
        }

        public void StartLocationService()
        {
            var context = Android.App.Application.Context;
            // Both requests use the application context, and the listeners are queued before the
            // foreground start request.
            BackgroundTrackingUtil.Instance.EnqueueLOTListeners(context);
            BackgroundTrackingUtil.Instance.EnqueueForegroundLocationUpdatesStartRequest(context);
        }

        private async Task<string> GetDeviceSerialAsync()
        {
            string deviceImei = null;
            try
            {
                // On API 26 (O) and later the Android ID is read without any permission check.
                // Earlier versions read Build.Serial only if phone permission is granted, and
                // return null otherwise.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    deviceImei = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                }
                else
                {
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync<PhonePermission>();
                    if (status == PermissionStatus.Granted)
                    {
                        // ToLowerInvariant gives the same text, and so the same hash, in every
                        // device locale.
                        deviceImei = Build.Serial.ToLowerInvariant();
                        // This log line writes the raw identifier before it is hashed.
                        Android.Util.Log.Debug(AndroidConstants.AndroidLogTag, String.Format("Android SDK Version={0}, MobileID : {1}", Build.VERSION.SdkInt, deviceImei));
                    }
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Debug(AndroidConstants.AndroidLogTag, "GetBuildSerial Exception " + ex.Message);
                // Returns whatever was assigned before the failure, which is null unless the
                // exception came after the assignment.
                return deviceImei;
            }

            return deviceImei;
        }

        public async Task<string> GetDeviceIMEIAsync()
        {
            // Stays empty when no identifier was found, so callers get "" rather than null.
            string deviceImei = String.Empty;
            string deviceImeiHashed = String.Empty;

            deviceImei = await GetDeviceSerialAsync();

            if (deviceImei.IsNotNullOrEmpty())
            {
                var buffer = System.Text.Encoding.UTF8.GetBytes(deviceImei);
                StringBuilder Sb = new StringBuilder();
                var hasher = new System.Security.Cryptography.SHA256Managed();
                // SHA-256 yields 32 bytes, and each byte becomes two lowercase hex digits, so the
                // result is always 64 characters long.
                buffer = hasher.ComputeHash(buffer);
                foreach (var b in buffer)
                    Sb.Append(b.ToString("x2"));
                deviceImeiHashed = Sb.ToString();
            }

            return deviceImeiHashed;
        }

        public void ShowBatteryExclusion()
        {
            var powermanager = (PowerManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.PowerService);
            var isIgnoring = powermanager.IsIgnoringBatteryOptimizations(Android.App.Application.Context.PackageName);
            // The prompt appears only when the app is not already exempt from battery
            // optimization.
            if (!isIgnoring)
            {
                // The flag is set before the settings screen opens.
                AppContext.IsPauseMainPageOnAppearing = true;
                var intent = new Android.Content.Intent();
                var package = Android.App.Application.Context.PackageName;
                intent.SetAction(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations);
                // The "package:" URI names the app the exemption request is for.
                intent.SetData(Android.Net.Uri.Parse("package:" + package));
                // Request code 1002 is returned with the result to the activity's
                // OnActivityResult.
                Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivityForResult(intent, 1002);
            }
        }


        public string GetCurrentAppVersion()
        {
            var context = Android.App.Application.Context;
            var pm = context.PackageManager;
            // Flags 0 asks for no extra package details; VersionName is the user-visible version
            // string.
            var info = pm.GetPackageInfo(context.PackageName, 0);
            return info.VersionName;
        }


        public string GetPackageSignature()
        {
            Android.Content.PM.PackageInfo packageInfo;
            Android.Content.PM.Signature[] signatures;
            string signature = null;
            string packageName = null;
            byte[] signatureBytes = null;

            try
            {
                // API 28 (P) and later read signers through SigningInfo; older versions copy the
                // Signatures collection into an array.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
                {
                    packageInfo = Android.App.Application.Context.PackageManager.GetPackageInfo(AppInfo.PackageName, Android.Content.PM.PackageInfoFlags.SigningCertificates);
                    signatures = packageInfo.SigningInfo.GetApkContentsSigners();
                    packageName = packageInfo.PackageName;
                }
                else
                {
                    packageInfo = Android.App.Application.Context.PackageManager.GetPackageInfo(AppInfo.PackageName, Android.Content.PM.PackageInfoFlags.Signatures);
                    signatures = new Android.Content.PM.Signature[packageInfo.Signatures.Count];
                    packageInfo.Signatures.CopyTo(signatures, 0);
                    packageName = packageInfo.PackageName;
                }

                // In Java, "SHA" resolves to SHA-1. Digest() resets the digest, so each loop pass
                // hashes only that signer's bytes, and signature ends up holding the last signer's
                // value: 20 bytes, which is 27 Base64 characters without padding.
                var md = Java.Security.MessageDigest.GetInstance("SHA"); ;
                foreach (var sig in signatures)
                {
                    var certBytes = sig.ToByteArray();
                    // Encoding.Unicode is UTF-16LE, so the name takes two bytes per character: a
                    // 700-byte certificate plus "com.x" gives a 710-byte buffer.
                    var packageBytes = System.Text.Encoding.Unicode.GetBytes(packageName);
                    signatureBytes = new byte[certBytes.Length + packageBytes.Length];
                    certBytes.CopyTo(signatureBytes, 0);//append package name to signature which the users may change
                    packageBytes.CopyTo(signatureBytes, certBytes.Length);
                    md.Update(signatureBytes);

                    signature = Android.Util.Base64.EncodeToString(md.Digest(), Android.Util.Base64Flags.NoPadding);

                    Android.Util.Log.Debug(AndroidConstants.AndroidLogTag, "Signature Base64: " + signature);
                }
                Android.Util.Log.Debug(AndroidConstants.AndroidLogTag, "Signature Base64: " + signature);


                // With no signers, signature stays null and Trim throws, so the catch below
                // returns null.
                return signature.Trim();
            }
            catch (Exception ex)
            {
                // Any failure is tracked and reported to the caller as null.
                ex.Track();
                return null;
            }
        }


        public void GetSafeAreaInsets()
        {
        }

        public void ReStartBluetoothLEScanning()
        {
            // From API 26 (O), scanning is restarted by stopping and then starting it. Older
            // versions set up the scanner before launching it.
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                BackgroundTrackingUtil.Instance.StopBLEScanForAndroidO(Android.App.Application.Context);
                BackgroundTrackingUtil.Instance.StartBLEScanForAndroidO(Android.App.Application.Context);
            }
            else
            {
                BackgroundTrackingUtil.Instance.SetUpBTScanner();
                BackgroundTrackingUtil.Instance.VerifyAndLaunchBLEScanner25(Android.App.Application.Context);
            }
        }
    }
}
