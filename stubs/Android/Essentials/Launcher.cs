// Stand-in for Xamarin.Essentials' Android implementation: opening a URI in another app, through a VIEW
// intent that the Android host receives.
using System.Threading.Tasks;
using Android.Content;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            var intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(uri));
            intent.SetFlags(ActivityFlags.NewTask);
            Platform.AppContext.StartActivity(intent);
            return Task.CompletedTask;
        }
    }
}
