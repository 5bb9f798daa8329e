// Stand-in for the Android host (AndroidX.Core), namespace AndroidX.Core.Content: permission checks against
// what the user allowed (AndroidHost), and the file provider, whose URIs are
// "content://<authority>/root/<absolute path>" and read back through the ContentResolver.
using Android.Content;
using Android.Content.PM;
using Android.Host;

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        protected ContextCompat()
        {
        }

        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return AndroidHost.IsPermissionGranted(permission) ? Permission.Granted : Permission.Denied;
        }
    }

    public sealed class PermissionChecker : Java.Lang.Object
    {
        public const int PermissionGranted = 0;
        public const int PermissionDenied = -1;

        private PermissionChecker()
        {
        }

        public static int CheckSelfPermission(Context context, string permission)
        {
            return AndroidHost.IsPermissionGranted(permission) ? PermissionGranted : PermissionDenied;
        }
    }

    public class FileProvider : Java.Lang.Object
    {
        internal const string RootPath = "/root";

        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            return Android.Net.Uri.Parse("content://" + authority + RootPath + Android.Net.Uri.Encode(file.AbsolutePath, "/"));
        }
    }
}
