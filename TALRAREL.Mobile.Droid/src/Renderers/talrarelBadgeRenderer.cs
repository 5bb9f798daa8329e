/*
 * Android renderer for the badge control. It copies the badge's AccessibilityID into the native
 * view's ContentDescription when an element is attached and again on every property change. It
 * also copies a positive Elevation onto the renderer view. An empty or null ID leaves the current
 * description unchanged.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Runtime;
using TALRAREL.Mobile.Controls;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelBadge), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelBadgeRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelBadgeRenderer : ViewRenderer
    {
        public talrarelBadgeRenderer(Context context) : base(context)
        {
        }
        
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            // Control is checked after the base call. For a plain ViewRenderer it can still be
            // null, and then no description is set. The cast is direct, so this renderer fits only
            // talrarelBadge elements.
            if (Control != null && !string.IsNullOrEmpty(((talrarelBadge)e.NewElement).AccessibilityID))
            {
                Control.ContentDescription = ((talrarelBadge)e.NewElement).AccessibilityID;
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // A direct cast throws for any other type rather than giving null, so the null check
            // below catches only a null sender.
            var talrarelBadge = (TALRAREL.Mobile.Controls.talrarelBadge)sender;

            if (talrarelBadge != null)
            {
                // Only a positive elevation is applied. Zero or a negative value leaves the
                // renderer's Elevation at whatever it was last set to.
                if (talrarelBadge.Elevation > 0)
                {
                    float elevation = talrarelBadge.Elevation;
                    Elevation = elevation;
                }

                if (Control != null && !string.IsNullOrEmpty(talrarelBadge.AccessibilityID))
                {
                    Control.ContentDescription = talrarelBadge.AccessibilityID;
                }
            }
        }
    }
}
