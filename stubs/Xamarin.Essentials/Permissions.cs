// Replaces Xamarin.Essentials (NuGet; its netstandard build only throws): Permissions, PermissionStatus and the
// permission exceptions, answered by DeviceStandIn.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        internal static async Task EnsureGrantedAsync<TPermission>() where TPermission : BasePermission, new()
        {
            // This stub requests right away, without checking the status first, unlike
            // Xamarin.Essentials, which requests only when the permission is not yet granted.
            var status = await RequestAsync<TPermission>();
            if (status != PermissionStatus.Granted)
                throw new PermissionException($"{typeof(TPermission).Name} permission was not granted: {status}");
        }

        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync()
                => Task.FromResult(DeviceStandIn.CheckPermission(GetType().Name));

            public virtual Task<PermissionStatus> RequestAsync()
                => Task.FromResult(DeviceStandIn.RequestPermission(GetType().Name));
        }

        public class Camera : BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public class LocationAlways : BasePermission
        {
        }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message)
            : base(message)
        {
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message)
            : base(message)
        {
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message)
            : base(message)
        {
        }
    }
}
