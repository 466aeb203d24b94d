/*
 * Static permission checks that read the current status from CrossPermissions without requesting
 * anything. The location checks only report status, while the phone-state check on Android also
 * sets the shared AppContext.bCanSendTelemetry flag.
 */
using System;
using System.Threading.Tasks;

using Plugin.Permissions.Abstractions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Plugin.Permissions;
using Xamarin.Forms;

using TrackAndMonitor.Helpers;
using Xamarin.Essentials;
using System.Runtime;
using TrackAndMonitor.Models;

namespace TrackAndMonitor.Managers
{
    public static class LocationServiceManager
    {
        public static async Task<bool> IsLocationPermissionGranted()
        {
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
            PermissionStatus statusLocationWhenInUse = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationWhenInUsePermission>();
            // A grant of either full location or when-in-use location counts; any other status for
            // both returns false.
            if (status == PermissionStatus.Granted || statusLocationWhenInUse == PermissionStatus.Granted)
            {
                // already granted.
                return true;
            }
            return false;
        }

        public static async Task<PermissionResult> CheckAppLocationPermission()
        {
            // Only LocationPermission is checked, so a when-in-use grant alone yields DECLINED
            // here, unlike IsLocationPermissionGranted.
            var status = PermissionResult.DECLINED;

            //Granted
            if (await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>() == PermissionStatus.Granted)
            {
                status = PermissionResult.GRANTED;
            }
            else
            {
                status = PermissionResult.DECLINED;
            }
            return status;
        }

        public static async Task<PermissionResult> CheckAppPhoneStatePermission()
        {
            var status = PermissionResult.DECLINED;

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                // The phone permission is checked only below Android SDK 26; from 26 up the flag
                // is set and GRANTED returned without a check. int.Parse throws if the reported
                // version is not an integer.
                if (int.Parse(AppContext.OSHelperService.GetOSSDKVersion()) < 26)
                {
                    //Granted
                    if (await CrossPermissions.Current.CheckPermissionStatusAsync<PhonePermission>() == PermissionStatus.Granted)
                    {
                        AppContext.bCanSendTelemetry = true;
                        status = PermissionResult.GRANTED;
                    }
                    else
                    {
                        AppContext.bCanSendTelemetry = false;
                        status = PermissionResult.DECLINED;
                    }
                }
                else
                {
                	AppContext.bCanSendTelemetry = true;
                    status = PermissionResult.GRANTED;
                }
            }
            else
            {
                // Non-Android platforms get GRANTED and leave bCanSendTelemetry unchanged.
                status = PermissionResult.GRANTED;
            }
            return status;
        }

     }
}
