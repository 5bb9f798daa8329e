/*
 * Styles the standard entry control for talrarelBaseEntry elements. On first attach it removes the
 * border when asked, applies font size in dip, an asset font, a text color that depends on enabled
 * state, and an accessibility description. After that, property changes re-apply only the text
 * color and the accessibility description.
 */
using System.ComponentModel;

using Android.Graphics;
using Android.Views;
using Android.Text;
using Android.Views.InputMethods;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Controls;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelBaseEntry), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelEntryRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Kept so the font setter can reach the app's assets.
        /// </summary>
        Android.Content.Context context;

        public talrarelEntryRenderer(Android.Content.Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Styling runs only when the first element is attached. A later element given to the
            // same renderer keeps the earlier setup.
            if (e.OldElement == null && e.NewElement != null && Control != null)
            {
                if (((talrarelBaseEntry)e.NewElement).IsBorderLess)
                {
                    // Removing the background drops the EditText's default drawn border.
                    Control.Background = null;
                }

                SetFontSize((talrarelBaseEntry)e.NewElement);
                SetFontFamily((talrarelBaseEntry)e.NewElement);
                SetTextColor((talrarelBaseEntry)e.NewElement);

                // set accessibility id if present
                if (!string.IsNullOrEmpty(((talrarelBaseEntry)e.NewElement).AccessibilityID))
                {
                    Control.ContentDescription = ((talrarelBaseEntry)e.NewElement).AccessibilityID;
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only TextColor is watched here. Size, font and border stay as set on first attach.
            if (e.PropertyName == talrarelBaseEntry.TextColorProperty.PropertyName)
            {
                SetTextColor(sender as talrarelBaseEntry);
            }
            // set accessibility id if present
            if (Control != null && !string.IsNullOrEmpty(((talrarelBaseEntry)sender).AccessibilityID))
            {
                // The accessibility description is set again on every property change, whichever
                // property changed.
                Control.ContentDescription = ((talrarelBaseEntry)sender).AccessibilityID;
            }
        }

        /// <summary>
        /// Sizes are in density-independent pixels, so 16 means 16 dp and does not follow the
        /// user's font scale. A size of zero or below keeps the default.
        /// </summary>
        void SetFontSize(talrarelBaseEntry element)
        {
            if (element.FontSize > 0)
            {
                Control.SetTextSize(Android.Util.ComplexUnitType.Dip, (float)element.FontSize);
            }
        }

        /// <summary>
        /// FontFamily is an asset path. A font that fails to load is ignored and the current
        /// typeface stays.
        /// </summary>
        void SetFontFamily(talrarelBaseEntry element)
        {
            var sFontFamily = element.FontFamily;
            if (!string.IsNullOrEmpty(sFontFamily))
            {
                try
                {
                    Typeface oFont = Android.Graphics.Typeface.CreateFromAsset(context.Assets, sFontFamily);
                    if (oFont != null)
                    {
                        Control.Typeface = oFont;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// When enabled the element's TextColor is used. When disabled the theme's DisabledText
        /// color is used, and if the theme defines none the color is left unchanged.
        /// </summary>
        void SetTextColor(talrarelBaseEntry element)
        {
            if (element != null)
            {
                if (element.IsEnabled)
                {
                    Control.SetTextColor(element.TextColor.ToAndroid());
                }
                else
                {
                    if (!string.IsNullOrEmpty(talrarelStyle.Variables.Colors.DisabledText))
                    {
                        Control.SetTextColor(Theme.GetColor(talrarelStyle.Variables.Colors.DisabledText).ToAndroid());
                    }
                }
            }
        }
    }
}
