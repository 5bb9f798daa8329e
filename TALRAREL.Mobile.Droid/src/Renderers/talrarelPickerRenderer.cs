/*
 * Applies talrarelBasePicker styling to the native Android picker control. On first attach, with a
 * control present, it sets the hint, gravity, text size, typeface and text colour, clears the
 * background of borderless pickers and copies the accessibility identifier. Afterwards the hint is
 * reset on every property change. Alignment, font size, font family and text colour are reapplied
 * only when their own Picker property changes. IsBorderLess is read only at attach.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using XF = Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelBasePicker), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelPickerRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    /// <summary>
    /// Picker renderer that applies placeholder, alignment, font, text colour, borderless look and
    /// accessibility identifier from talrarelBasePicker.
    /// </summary>
    public class talrarelPickerRenderer : Xamarin.Forms.Platform.Android.PickerRenderer
    {
        /// <summary>
        /// Kept for its Assets, from which SetFontFamily loads typefaces.
        /// </summary>
        private Context context;

        public talrarelPickerRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<XF.Picker> e)
        {
            base.OnElementChanged(e);

            // Setup runs once, when the first element arrives, and only if the base renderer has
            // already created the native control.
            if (e.OldElement == null && e.NewElement != null)
            {
                if (Control != null)
                {
                    SetPlaceholder(e.NewElement as talrarelBasePicker);
                    SetHorizontalTextAlignment(e.NewElement as talrarelBasePicker);
                    SetFontSize(e.NewElement as talrarelBasePicker);
                    SetFontFamily(e.NewElement as talrarelBasePicker);
                    SetTextColor(e.NewElement as talrarelBasePicker);
                    if (((talrarelBasePicker)e.NewElement).IsBorderLess)
                    {
                        // Removes the native control's default background drawable; done only at
                        // attach, so a later IsBorderLess change is not applied.
                        Control.Background = null;
                    }

                    // Hard cast, so the element must be a talrarelBasePicker.
                    talrarelBasePicker picker = (talrarelBasePicker)e.NewElement;
                    if (!string.IsNullOrEmpty(picker.AccessibilityID))
                    {
                        Control.ContentDescription = picker.AccessibilityID;
                    }
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Placeholder is not filtered by property name, so the hint is rewritten on every
            // change.
            SetPlaceholder(sender as talrarelBasePicker);
            if (e.PropertyName == XF.Picker.HorizontalTextAlignmentProperty.PropertyName)
            {
                SetHorizontalTextAlignment(sender as talrarelBasePicker);
            }
            if (e.PropertyName == XF.Picker.FontSizeProperty.PropertyName)
            {
                SetFontSize(sender as talrarelBasePicker);
            }
            if (e.PropertyName == XF.Picker.FontFamilyProperty.PropertyName)
            {
                SetFontFamily(sender as talrarelBasePicker);
            }
            if (e.PropertyName == XF.Picker.TextColorProperty.PropertyName)
            {
                SetTextColor(sender as talrarelBasePicker);
            }

            // The identifier is recopied on every change; a null or empty value leaves the
            // previous description.
            if (Control != null)
            {
                talrarelBasePicker picker = (talrarelBasePicker)sender;
                if (!string.IsNullOrEmpty(picker.AccessibilityID))
                {
                    Control.ContentDescription = picker.AccessibilityID;
                }
            }
        }

        /// <summary>
        /// The element must be a talrarelBasePicker; with a plain Picker the as-cast yields null
        /// here.
        /// </summary>
        private void SetPlaceholder(talrarelBasePicker element)
        {
            Control.Hint = element.Placeholder;
        }

        private void SetHorizontalTextAlignment(talrarelBasePicker element)
        {
            // Start maps to Left and End to Right, fixed sides rather than
            // layout-direction-relative gravity.
            if (element.HorizontalTextAlignment == XF.TextAlignment.Center)
            {
                Control.Gravity = GravityFlags.Center;
            }

            if (element.HorizontalTextAlignment == XF.TextAlignment.Start)
            {
                Control.Gravity = GravityFlags.Left;

            }

            if (element.HorizontalTextAlignment == XF.TextAlignment.End)
            {
                Control.Gravity = GravityFlags.Right;
            }
        }

        private void SetFontSize(talrarelBasePicker element)
        {
            // A non-positive size keeps the control's current text size; positive sizes are
            // applied as dip, e.g. 14 becomes 14 dip.
            if (element.FontSize > 0)
            {
                Control.SetTextSize(ComplexUnitType.Dip, (float)(element.FontSize));
            }
        }

        private void SetFontFamily(talrarelBasePicker element)
        {
            var fontFamily = element.FontFamily;

            if (!string.IsNullOrEmpty(fontFamily))
            {
                try
                {
                    // FontFamily is used as a path inside the app's Assets; if the typeface cannot
                    // be created, the control keeps its current typeface.
                    var typeface = Typeface.CreateFromAsset(context.Assets, fontFamily);
                    if (typeface != null)
                    {
                        Control.Typeface = typeface;
                    }
                }
                catch
                {

                }
            }
        }

        private void SetTextColor(talrarelBasePicker element)
        {
            if (element != null)
            {
                // Enabled pickers use the element's TextColor; disabled ones use the theme's
                // DisabledText colour, and if that is empty the colour stays as it was.
                if (element.IsEnabled)
                {
                    Control.SetTextColor(element.TextColor.ToAndroid());
                }
                else if (!string.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                {
                    Control.SetTextColor(Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText).ToAndroid());
                }
            }
        }
    }
}
