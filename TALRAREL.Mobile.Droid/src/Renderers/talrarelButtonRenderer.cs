/*
 * Android button renderer that mirrors the button's AccessibilityID into the native button's
 * ContentDescription. It does this once when the renderer first gets an element, and again on each
 * property change.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using AndroidX.AppCompat.Widget;
using TALRAREL.Mobile.Controls;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelButton), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelButtonRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelButtonRenderer : ButtonRenderer
    {
        public talrarelButtonRenderer (Context context) : base(context)
        {

        }
        
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            // This branch runs only when there was no previous element. If the renderer is moved
            // to a different element, the description is not set here and waits for the next
            // property change.
            if (e.OldElement == null)
            {
                if (e.NewElement != null)
                {
                    // Control is read after the base call, and an empty or null ID leaves the
                    // native description untouched.
                    if (Control != null && !string.IsNullOrEmpty(((talrarelButton)e.NewElement).AccessibilityID))
                    {
                        Control.ContentDescription = ((talrarelButton)e.NewElement).AccessibilityID;
                    }
                }
            } 
        }

        /// <summary>
        /// The sender is cast directly to talrarelButton, so this renderer only works for that
        /// control. An empty ID keeps the previous description.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // This runs for every property name, not just AccessibilityID. Any change to the
            // button, such as its text, rewrites the same description.
            if (Control != null && !string.IsNullOrEmpty(((talrarelButton)sender).AccessibilityID))
            {
                Control.ContentDescription = ((talrarelButton)sender).AccessibilityID;
            }
        }
    }
}
