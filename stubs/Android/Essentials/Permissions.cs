// Stand-in for Xamarin.Essentials' Android implementation: permission checks and requests, answered by the
// Android host through ContextCompat and ActivityCompat as on a phone.
using System.Linq;
using System.Threading.Tasks;
using Android;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using APermission = Android.Content.PM.Permission;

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
        private const int RequestCode = 24000;

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(new TPermission().CheckStatus());
        }

        public static async Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            var permission = new TPermission();
            if (permission.CheckStatus() == PermissionStatus.Granted)
                return PermissionStatus.Granted;
            var answer = new TaskCompletionSource<PermissionStatus>();
            System.Action<int, string[], APermission[]> handler = (code, names, results) =>
            {
                if (code == RequestCode)
                    answer.TrySetResult(results.All(r => r == APermission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied);
            };
            Platform.RequestPermissionsResult += handler;
            try
            {
                ActivityCompat.RequestPermissions(Platform.CurrentActivity, permission.AndroidPermissions, RequestCode);
                return await answer.Task;
            }
            finally
            {
                Platform.RequestPermissionsResult -= handler;
            }
        }

        public abstract class BasePermission
        {
            internal abstract string[] AndroidPermissions { get; }

            /// <summary>
            /// Unlike Xamarin.Essentials, which throws a PermissionException when a permission is
            /// not declared in the app's manifest, this stub checks only whether each permission is
            /// granted.
            /// </summary>
            internal PermissionStatus CheckStatus()
            {
                return AndroidPermissions.All(p => ContextCompat.CheckSelfPermission(Platform.AppContext, p) == APermission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
        }

        public class LocationWhenInUse : BasePermission
        {
            internal override string[] AndroidPermissions => new[] { Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation };
        }
    }
}
