// Stand-in for the Android host (Xamarin.Essentials' Android part), namespace Xamarin.Essentials: Platform,
// which the netstandard Xamarin.Essentials assembly lacks. It keeps the activity it is given and hands the
// permission results on to the Essentials requests that wait for them (Essentials/Permissions.cs).
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        private static Activity currentActivity;

        public static Activity CurrentActivity => currentActivity;

        public static Context AppContext => Application.Context;

        public static void Init(Application application)
        {
        }

        public static void Init(Activity activity, Bundle bundle)
        {
            currentActivity = activity;
        }

        public static event System.Action<int, string[], Permission[]> RequestPermissionsResult;

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
            RequestPermissionsResult?.Invoke(requestCode, permissions, grantResults);
        }
    }
}
