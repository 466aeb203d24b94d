// Stand-in for Xamarin.Essentials' Permissions (the checks called), reading the phone's permission state.
using System.Linq;
using System.Threading.Tasks;
using AndroidStub;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only Denied and Granted exist here; the Essentials enum also has Unknown, Disabled and
    /// Restricted.
    /// </summary>
    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public abstract class BasePermission
        {
            readonly string[] androidPermissions;

            protected BasePermission(params string[] androidPermissions) => this.androidPermissions = androidPermissions;

            internal Task<PermissionStatus> CheckStatusAsync()
                => Task.FromResult(androidPermissions.All(Phone.IsGranted) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public class LocationAlways : BasePermission
        {
            public LocationAlways() : base("android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION",
                "android.permission.ACCESS_BACKGROUND_LOCATION")
            {
            }
        }
    }
}
