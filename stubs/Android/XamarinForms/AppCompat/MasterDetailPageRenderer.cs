// Stand-in for the Xamarin.Forms Android platform (AppCompat): the renderer of a MasterDetailPage, the flyout renderer under
// its older name.
using Android.Content;

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class MasterDetailPageRenderer : FlyoutPageRenderer
    {
        public MasterDetailPageRenderer(Context context) : base(context)
        {
        }
    }
}
