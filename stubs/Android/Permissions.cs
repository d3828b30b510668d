// Stand-in for MAUI Essentials' Android Permissions (net10.0's has no RequiredPermissions to override): runtime
// permissions are asked for and the person at the host allows them.
namespace Microsoft.Maui.ApplicationModel
{
    public static class Permissions
    {
        static readonly HashSet<string> granted = new();

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();
        }

        public class BasePlatformPermission : BasePermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => [];

            /// <summary>Granted once every runtime permission it needs has been granted; install-time ones are.</summary>
            public override Task<PermissionStatus> CheckStatusAsync()
            {
                lock (granted)
                    return Task.FromResult(RequiredPermissions.All(p => !p.isRuntime || granted.Contains(p.androidPermission))
                        ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public override Task<PermissionStatus> RequestAsync()
            {
                lock (granted)
                    foreach (var (permission, _) in RequiredPermissions) granted.Add(permission);
                return CheckStatusAsync();
            }
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                [(Android.Manifest.Permission.AccessCoarseLocation, true), (Android.Manifest.Permission.AccessFineLocation, true)];
        }
    }
}
