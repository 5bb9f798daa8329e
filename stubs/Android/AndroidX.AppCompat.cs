// Stand-in for the Android host (AndroidX.AppCompat), namespaces AndroidX.AppCompat.App and
// AndroidX.AppCompat.Widget: the support activity (an Activity) and toolbar.
using Android.Content;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public string Title { get; set; }
    }
}
