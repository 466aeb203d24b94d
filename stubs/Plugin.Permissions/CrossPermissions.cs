// Stand-in for Plugin.Permissions (CrossPermissions, the permission classes, Permission, PermissionStatus):
// checks read the phone's permission state; a request asks the current activity for the permissions (the phone's
// system dialog), and the activity hands the result back through OnRequestPermissionsResult.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AndroidStub;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// Only four of Plugin.Permissions' permission kinds are defined here, so a permission the
    /// library names but this enum lacks cannot be checked or requested.
    /// </summary>
    public enum Permission
    {
        Camera,
        Location,
        Phone,
        Storage
    }

    /// <summary>
    /// Only Denied and Granted exist here; Plugin.Permissions also has Disabled, Restricted and
    /// Unknown, so a check or request here never reports those.
    /// </summary>
    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
        readonly string[] androidPermissions;

        protected BasePermission(params string[] androidPermissions) => this.androidPermissions = androidPermissions;

        internal PermissionStatus Status => androidPermissions.All(Phone.IsGranted) ? PermissionStatus.Granted : PermissionStatus.Denied;

        internal Task<PermissionStatus> Request()
        {
            var result = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
            int requestCode;
            lock (PermissionsImplementation.Pending)
            {
                requestCode = PermissionsImplementation.Pending.Count == 0 ? 1 : PermissionsImplementation.Pending.Keys.Max() + 1;
                PermissionsImplementation.Pending[requestCode] = result;
            }
            Phone.RequestPermissions(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, androidPermissions, requestCode);
            return result.Task;
        }
    }

    public class CameraPermission : BasePermission
    {
        public CameraPermission() : base("android.permission.CAMERA") { }
    }

    public class LocationPermission : BasePermission
    {
        public LocationPermission() : base("android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION") { }
    }

    public class LocationWhenInUsePermission : BasePermission
    {
        public LocationWhenInUsePermission() : base("android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION") { }
    }

    public class PhonePermission : BasePermission
    {
        public PhonePermission() : base("android.permission.READ_PHONE_STATE") { }
    }

    public class StoragePermission : BasePermission
    {
        public StoragePermission() : base("android.permission.READ_EXTERNAL_STORAGE", "android.permission.WRITE_EXTERNAL_STORAGE") { }
    }

    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(new T().Status);

        internal static readonly Dictionary<int, TaskCompletionSource<PermissionStatus>> Pending = new Dictionary<int, TaskCompletionSource<PermissionStatus>>();

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => new T().Request();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            TaskCompletionSource<PermissionStatus> result;
            lock (Pending)
            {
                if (!Pending.Remove(requestCode, out result))
                    return;
            }
            result.SetResult(grantResults.All(g => g == Android.Content.PM.Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }
}
