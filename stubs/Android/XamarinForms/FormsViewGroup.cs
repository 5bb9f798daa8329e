// Stand-in for the Xamarin.Forms Android platform (FormsViewGroup.dll): the Android view group every
// renderer is.
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsViewGroup : global::Android.Views.ViewGroup
    {
        public FormsViewGroup(Context context) : base(context)
        {
        }
    }
}
