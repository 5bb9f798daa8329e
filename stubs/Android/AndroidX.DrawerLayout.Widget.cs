// Stand-in for the Android host (AndroidX.DrawerLayout), namespace AndroidX.DrawerLayout.Widget: the drawer
// layout that a flyout (master-detail) renderer is built on.
using Android.Content;
using Android.Views;

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context)
        {
        }
    }
}
