// Replaces Plugin.Permissions (NuGet, not served): CrossPermissions.Current and the permission classes the app asks
// for; statuses come from the device state (Xamarin.Essentials.DeviceStandIn). The Android-side
// PermissionsImplementation.OnRequestPermissionsResult lives with the Android stand-in.
using System;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using DeviceStandIn = Xamarin.Essentials.DeviceStandIn;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    /// <summary>
    /// This stub lists only these values, while the plugin's Permission also has Calendar,
    /// Contacts, Storage and others.
    /// </summary>
    public enum Permission
    {
        Unknown,
        Camera,
        Location,
        LocationAlways,
        LocationWhenInUse,
        Phone
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();

        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        static readonly Lazy<IPermissions> implementation = new Lazy<IPermissions>(() => new DevicePermissions());

        public static IPermissions Current => implementation.Value;
    }

    sealed class DevicePermissions : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
            => new T().CheckPermissionStatusAsync();

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
            => new T().RequestPermissionAsync();
    }

    public abstract class BasePermission
    {
        readonly Permission permission;

        protected BasePermission(Permission permission) => this.permission = permission;

        public virtual Task<PermissionStatus> CheckPermissionStatusAsync()
            => Task.FromResult(Convert(DeviceStandIn.CheckPermission(permission.ToString())));

        public virtual Task<PermissionStatus> RequestPermissionAsync()
            => Task.FromResult(Convert(DeviceStandIn.RequestPermission(permission.ToString())));

        static PermissionStatus Convert(Xamarin.Essentials.PermissionStatus status)
            => (PermissionStatus)Enum.Parse(typeof(PermissionStatus), status.ToString());
    }

    public class LocationAlwaysPermission : BasePermission
    {
        public LocationAlwaysPermission()
            : base(Permission.LocationAlways)
        {
        }
    }

    public class LocationWhenInUsePermission : BasePermission
    {
        public LocationWhenInUsePermission()
            : base(Permission.LocationWhenInUse)
        {
        }
    }

    public class PhonePermission : BasePermission
    {
        public PhonePermission()
            : base(Permission.Phone)
        {
        }
    }
}
