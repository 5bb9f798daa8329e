// Stand-in for the Xamarin.Forms Android platform (AppCompat): the renderer of a NavigationPage, with its toolbar. The pages it
// shows and their appearing are the platform's (PlatformNavigation), which follows the page's navigation.
using Android.Content;
using AndroidX.Fragment.App;

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        private AndroidX.AppCompat.Widget.Toolbar toolbar;

        public NavigationPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && toolbar == null)
            {
                toolbar = new AndroidX.AppCompat.Widget.Toolbar(Context);
                AddView(toolbar);
            }
            UpdateTitle();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == NavigationPage.CurrentPageProperty.PropertyName)
                UpdateTitle();
        }

        /// <summary>
        /// Sets the fragment transition of a push or pop; there are no fragments here to animate.
        /// </summary>
        protected virtual void SetupPageTransition(FragmentTransaction transaction, bool isPush)
        {
        }

        private void UpdateTitle()
        {
            if (toolbar != null && Element != null)
                toolbar.Title = Element.CurrentPage?.Title;
        }
    }
}
