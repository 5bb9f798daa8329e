/*
 * Extends the Xamarin.Forms WebView renderer on Android so that a custom Uri property picks how
 * content is loaded. A URI ending in ".pdf" is handed to a bundled HTML PDF viewer. A URI that
 * does not start with "http" is opened as a local file with zoom enabled.
 */
[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelWebView), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelWebViewRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    using System;
    using Android.Content;
    using Android.Widget;
    using Xamarin.Forms.Platform.Android;
    using Controls = TALRAREL.Mobile.Controls;

    public class talrarelWebViewRenderer : WebViewRenderer
    {
        public talrarelWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            /* Base */
            base.OnElementChanged(e);

            /* New Element */
            if (e.NewElement != null)
            {
                /* Settings */
                var element = this.Element as Controls.talrarelWebView;
                // This assumes the element is a talrarelWebView; any other WebView would make
                // element null here.
                if (!string.IsNullOrWhiteSpace(element.Uri))
                {
                    if (element.Uri.EndsWith(".pdf"))
                    {
                        this.Control.Settings.AllowUniversalAccessFromFileURLs = true;
                        this.Control.LoadUrl(string.Format("file:///android_asset/pdfviewer/index.html?file=" + System.Net.WebUtility.UrlEncode(element.Uri)));
                    }
                    else if (!element.Uri.StartsWith("http"))
                    {
                        this.Control.Settings.AllowFileAccess = true;
                        this.Control.Settings.BuiltInZoomControls = true;
                        this.Control.Settings.LoadWithOverviewMode = true;
                        this.Control.Settings.UseWideViewPort = true;
                        this.Control.LoadUrl(Android.Net.Uri.FromFile(new Java.IO.File(element.Uri)).ToString());
                    }
                }

                // The accessibility ID is applied only when a new element arrives.
                if (Control != null && !string.IsNullOrEmpty(((Controls.talrarelWebView)e.NewElement).AccessibilityID))
                {
                    Control.ContentDescription = ((Controls.talrarelWebView)e.NewElement).AccessibilityID;
                }
            }
        }
    }
}
