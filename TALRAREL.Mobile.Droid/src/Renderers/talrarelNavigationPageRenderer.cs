/*
 * Builds on the AppCompat navigation page renderer for talrarelNavigationPage. SetupPageTransition
 * is overridden with an empty body, so this renderer adds nothing to push or pop fragment
 * transactions. When a child of exactly the Toolbar type is added, the toolbar is kept in a field
 * and given the static talrarelNavigationPage.Elevation. This happens only if the renderer's
 * context is an Activity whose decor view holds the content FrameLayout.
 */
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using TALRAREL.Mobile.Views;
using Android.Graphics;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Views.talrarelNavigationPage), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelNavigationPageRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    /// <summary>
    /// Navigation page renderer that suppresses page transition setup and applies the shared
    /// talrarelNavigationPage elevation to the toolbar.
    /// </summary>
    public class talrarelNavigationPageRenderer : NavigationPageRenderer
    {
        public talrarelNavigationPageRenderer(Context context) : base(context)
        {

        }
        /// <summary>
        /// Holds the most recently added Toolbar child.
        /// </summary>
        private AndroidX.AppCompat.Widget.Toolbar _toolbar;
        protected override void SetupPageTransition(AndroidX.Fragment.App.FragmentTransaction transaction, bool isPush)
        {
            // large blocked removed from base implementation. need it to do push transitions that don't suck
        }

        public override void OnViewAdded(Android.Views.View child)
        {
            // The base adds its own handling first, so the toolbar is fully attached before its
            // elevation is changed here.
            base.OnViewAdded(child);

            // Exact type comparison, so a subclass of Toolbar is not matched.
            if (child.GetType() == typeof(AndroidX.AppCompat.Widget.Toolbar))
            {
                _toolbar = (AndroidX.AppCompat.Widget.Toolbar)child;

                // Without an Activity context, or if the content FrameLayout cannot be found, the
                // toolbar keeps its default elevation.
                if (Context as Activity != null)
                {
                    var frameLayout = ((Context as Activity)?.Window?.DecorView?.FindViewById<FrameLayout>(Android.Resource.Id.Content));
                    var frameLayoutActivity = ((Context as Activity))?.Window?.DecorView?.FindViewById<FrameLayout>(Android.Resource.Id.Content);

                    if (frameLayoutActivity != null)
                    {
                        if (frameLayout != null)
                        {
                            // Elevation comes from a static value on talrarelNavigationPage, so
                            // every navigation page rendered here shares it.
                            _toolbar.Elevation = (Context as Activity) != null ? talrarelNavigationPage.Elevation : 0;
                        }
                    }
                }
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }

        private void SetStatusBarColor()
        {
            if (talrarelConfigurations.ApplyTheme)
            {
                (Context as Activity)?.Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                (Context as Activity)?.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                Color color = Color.Black;
                if (!(string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.DefaultValues.StatusBarBackgroundColor)))
                {
                    color = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.StatusBarBackgroundColor).ToAndroid();
                }
                else
                {
                    color = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarBackgroundColor).ToAndroid();
                }
                (Context as Activity)?.Window?.SetStatusBarColor(color);
            }
        }
    }
}
