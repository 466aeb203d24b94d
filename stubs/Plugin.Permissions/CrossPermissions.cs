// Stand-in for Plugin.Permissions (CrossPermissions, the permission classes, Permission, PermissionStatus):
// checks read the phone's permission state; a request shows the system dialog and answers with the phone's setting.
using System.Linq;
using System.Threading.Tasks;
using AndroidStub;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Location,
        Phone,
        Storage
    }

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

        internal PermissionStatus Request()
        {
            var status = Status;
            Phone.Show($"Permission dialog: {string.Join(", ", androidPermissions)} -> {status}");
            return status;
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
        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(new T().Status);

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => Task.FromResult(new T().Request());
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }
}
