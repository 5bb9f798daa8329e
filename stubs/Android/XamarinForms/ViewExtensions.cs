// Stand-in for the Xamarin.Forms Android platform: helpers on Android views.
using Android.Views;

namespace Xamarin.Forms.Platform.Android
{
    public static class ViewExtensions
    {
        public static void RemoveFromParent(this global::Android.Views.View view)
        {
            if (view?.Parent is ViewGroup parent)
                parent.RemoveView(view);
        }
    }
}
