/*
 * Hosts a native sign-in view inside a Xamarin.Forms element on Android, connecting the two in
 * both directions. The element's authorize, show-progress and hide-progress events drive the
 * native view. The native view's Completed and Error events are reported back through the
 * element's OnCompleted, OnCancelled and OnError methods. Authorize copies the element's URLs and
 * remember-me setting onto the native view before calling Initialize, so those element properties
 * must be set before it runs.
 */
[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelCaldanexOneViewer), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelCaldanexOneViewerRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    using TALRAREL.Mobile.Controls;
    using Xamarin.Forms;
    using Android.OS;
    using Android.Content;
    using Android.App;
    using Android.Widget;
    using View = Android.Views.View;
    using Xamarin.Forms.Platform.Android;
    using Android.Media;
    using Android.Graphics;
    using System;
    using TALRAREL.Mobile.Droid.Utils;

    internal class talrarelCaldanexOneViewerRenderer : ViewRenderer<talrarelCaldanexOneViewer, talrarelCaldanexOneView>
    {
        private talrarelCaldanexOneView viewCaldanexOne;
        private talrarelCaldanexOneViewer viewerCaldanexOne;
        Context context;

        public talrarelCaldanexOneViewerRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<talrarelCaldanexOneViewer> e)
        {
            base.OnElementChanged(e);

            // Setup runs only while no native control exists, so the element events are subscribed
            // and the native view is created once per renderer; a later element change does not
            // rewire them to the new element.
            if (Control == null)
            {
                e.NewElement.AuthorizeEvent += Authorize;
                e.NewElement.ShowProgressEvent += ShowProgress;
                e.NewElement.HideProgressEvent += HideProgress;
                viewerCaldanexOne = e.NewElement;
                if (viewCaldanexOne == null)
                {
                    viewCaldanexOne = new talrarelCaldanexOneView(context);
                    viewCaldanexOne.Completed += ViewCaldanexOne_Completed;
                    viewCaldanexOne.Error += ViewCaldanexOne_Error;
                    base.SetNativeControl(viewCaldanexOne);
                }
                // When the element already asks for authorization at creation time, authorization
                // starts at once instead of waiting for AuthorizeEvent.
                if (viewerCaldanexOne.DoAuthorize)
                    Authorize(this, e);
            }
        }

        void Authorize(object sender, EventArgs e)
        {
            if (viewCaldanexOne != null)
            {
                // new Uri throws if Url or RedirectUrl is null or not an absolute URI, so both
                // must be set on the element before authorization starts.
                viewCaldanexOne.Uri = new Uri(viewerCaldanexOne.Url);
                viewCaldanexOne.RedirectUri = new Uri(viewerCaldanexOne.RedirectUrl);
                viewCaldanexOne.IsRememberMeVisible = viewerCaldanexOne.IsRememberMeVisible;
                viewCaldanexOne.Initialize();
            }
        }

        void ShowProgress(object sender, EventArgs e)
        {
            if (viewCaldanexOne != null)
                viewCaldanexOne.ShowProgress();
        }

        void HideProgress(object sender, EventArgs e)
        {
            if (viewCaldanexOne != null)
                viewCaldanexOne.HideProgress();
        }

        void ViewCaldanexOne_Error(object sender, AuthenticatorErrorEventArgs e)
        {
            viewerCaldanexOne.OnError(e.Message);
        }

        void ViewCaldanexOne_Completed(object sender, AuthenticatorCompletedEventArgs e)
        {
            // An authenticated result passes the returned properties and the native view's
            // RememberMe choice up to the element, a cancelled one reports cancellation, and a
            // result that is neither raises nothing.
            if (e.IsAuthenticated)
                viewerCaldanexOne.OnCompleted(e.Properties, viewCaldanexOne.RememberMe);
            else if (e.IsCancelled)
                viewerCaldanexOne.OnCancelled();
        }
    }
}
