// Stand-in for Xamarin.Essentials Permissions: the stand-in device grants every permission it is
// asked for; also the exception types callers catch.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().ShouldShowRationale();

        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

            public virtual Task<PermissionStatus> RequestAsync()
            {
                DeviceStandIn.Record("Permissions.Request", GetType().Name + " granted");
                return Task.FromResult(PermissionStatus.Granted);
            }

            /// <summary>
            /// ShouldShowRationale is always false here, while on Android Xamarin.Essentials asks
            /// the system whether to explain a request the user denied before.
            /// </summary>
            public virtual bool ShouldShowRationale() => false;
        }

        public class Camera : BasePermission
        {
        }

        public class Flashlight : BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public class StorageRead : BasePermission
        {
        }

        public class StorageWrite : BasePermission
        {
        }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException()
        {
        }

        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }
}
