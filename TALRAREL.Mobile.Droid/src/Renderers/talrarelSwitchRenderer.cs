/*
 * Styles a talrarelBaseSwitch on Android by copying its accessibility identifier to the native
 * switch on attach and on every property change. Property changes also tint the track and thumb
 * drawables: the theme's Primary colour when toggled on, its DisabledText colour when off. Tinting
 * happens in OnElementPropertyChanged, not at attach.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelBaseSwitch), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelSwitchRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelSwitchRenderer : SwitchRenderer
    {
        #region Constructor
        public talrarelSwitchRenderer(Context context) : base(context)
        {
        }
        #endregion

        #region Overriden Methods
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Switch> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // Hard cast, so the element must be a talrarelBaseSwitch.
                talrarelBaseSwitch baseSwitch = (talrarelBaseSwitch)e.NewElement;
                if (!string.IsNullOrEmpty(baseSwitch.AccessibilityID))
                {
                    Control.ContentDescription = baseSwitch.AccessibilityID;
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Control != null)
            {
                talrarelBaseSwitch baseSwitch = (talrarelBaseSwitch)sender;
                if (!string.IsNullOrEmpty(baseSwitch.AccessibilityID))
                {
                    Control.ContentDescription = baseSwitch.AccessibilityID;
                }
            }

            // Colours are reapplied on every property change, so the tint follows the toggle state
            // whichever property changed.
            if (((Xamarin.Forms.Switch)((talrarelBaseSwitch)sender)).IsToggled)
            {
                // Multiply blends the theme colour with the drawable's own pixels, so the result
                // depends on the default drawables; a white pixel takes the primary colour
                // exactly.
                Control.TrackDrawable.SetColorFilter(Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Primary).ToAndroid(), PorterDuff.Mode.Multiply);
                Control.ThumbDrawable.SetColorFilter(Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Primary).ToAndroid(), PorterDuff.Mode.Multiply);
            }
            else
            {
                // The off state uses DisabledText for both parts, whether or not the switch is
                // enabled.
                Control.TrackDrawable.SetColorFilter(Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText).ToAndroid(), PorterDuff.Mode.Multiply);
                Control.ThumbDrawable.SetColorFilter(Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText).ToAndroid(), PorterDuff.Mode.Multiply);
            }
        }
        #endregion
    }
}
