/*
 * Registers the renderer for talrarelStackLayout so that a non-empty AccessibilityID is copied
 * onto the native view's ContentDescription, both when an element is attached and after each later
 * property change.
 */
using System.ComponentModel;
using TALRAREL.Mobile.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Context = Android.Content.Context;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelStackLayout), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelStackLayoutRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    /// <summary>
    /// Stack layout renderer whose only addition is copying AccessibilityID into the view's
    /// ContentDescription.
    /// </summary>
    public class talrarelStackLayoutRenderer : VisualElementRenderer<StackLayout>
    {
        public talrarelStackLayoutRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<StackLayout> e)
        {
            base.OnElementChanged(e);

            // On detach the new element is null, so nothing is done and the last
            // ContentDescription stays on the view.
            if (e.NewElement == null)
            {
                return;
            }

            // The hard cast needs the element to be a talrarelStackLayout; any other StackLayout
            // throws InvalidCastException.
            if (!string.IsNullOrEmpty(((talrarelStackLayout)e.NewElement).AccessibilityID))
            {
                ContentDescription = ((talrarelStackLayout)e.NewElement).AccessibilityID;
            }
        }

        /// <summary>
        /// Runs for every property change, not only AccessibilityID, so the identifier is rewritten
        /// each time any property changes.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // An empty identifier leaves any earlier ContentDescription in place; it is never
            // cleared here.
            if (!string.IsNullOrEmpty(((talrarelStackLayout)sender).AccessibilityID))
            {
                ContentDescription = ((talrarelStackLayout)sender).AccessibilityID;
            }
        }
    }
}
