// Stand-in for the Android host (Xamarin.Essentials' Android part), namespace Xamarin.Essentials: Platform,
// which the netstandard Xamarin.Essentials assembly lacks. It keeps the activity it is given; no Essentials
// request of its own waits for permission results here, so those are taken and dropped.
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

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }
    }
}
