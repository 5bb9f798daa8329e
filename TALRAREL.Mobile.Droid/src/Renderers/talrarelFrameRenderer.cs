/*
 * Draws a talrarelFrame on Android with a GradientDrawable background that carries its background
 * colour, a solid, dashed or dotted border and its corner radius. It also copies the element's
 * elevation, shadow and accessibility identifier onto the native view. OnElementChanged stores the
 * element in the frame field on first attach and applies everything, and OnElementPropertyChanged
 * reapplies the background and elevation whatever property changed. Both OnLayout and height or
 * width changes report the element's current size through RaiseDimensionAppliedEvent.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelFrame), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelFrameRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    /// <summary>
    /// Registered for talrarelFrame by the assembly attribute above; the base FrameRenderer does
    /// the standard frame work before each override adds its own steps.
    /// </summary>
    public class talrarelFrameRenderer : FrameRenderer
    {
        #region Private Members
        /// <summary>
        /// Element stored on first attach; OnLayout and the property handler read it, so they
        /// depend on OnElementChanged having received a new element first.
        /// </summary>
        talrarelFrame frame;
        #endregion

        #region Constructor
        public talrarelFrameRenderer(Context context) : base(context)
        {
        }
        #endregion

        #region Overriden Methods
        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);
            // Setup runs only when the renderer gets its first element, not when it is moved from
            // one element to another or detached.
            if (e.OldElement == null && e.NewElement != null)
            {
                // Hard cast, so the element must be a talrarelFrame.
                frame = (talrarelFrame)e.NewElement;
                if (Element != null)
                {
                    SetCornerRadius(frame);
                }

                // With HasShadow a zero elevation becomes 10 so a shadow still shows; e.g.
                // Elevation 0 gives 10, Elevation 4 stays 4, and without HasShadow 0 stays 0.
                Elevation = frame.Elevation;
                if (frame.HasShadow)
                {
                    Elevation = frame.Elevation == 0 ? 10 : frame.Elevation;
                }
                // A null or empty identifier leaves any earlier ContentDescription in place.
                if (!string.IsNullOrEmpty(frame.AccessibilityID))
                {
                    ContentDescription = frame.AccessibilityID;
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The background is rebuilt on every property change, not only colour, border or
            // radius ones, because SetCornerRadius always creates a new drawable.
            SetCornerRadius(sender as talrarelFrame);
            talrarelFrame updatedFrame = sender as talrarelFrame;
            Elevation = updatedFrame.Elevation;
            if (updatedFrame.HasShadow)
            {
                Elevation = frame.Elevation == 0 ? 10 : frame.Elevation;
            }
            // The comparison ignores case, so the element's Height and Width property names both
            // match and listeners receive the new size.
            if (e.PropertyName.ToLower().Equals("height") || e.PropertyName.ToLower().Equals("width"))
            {
                updatedFrame.RaiseDimensionAppliedEvent(updatedFrame.Height, updatedFrame.Width);
            }
            if (!string.IsNullOrEmpty(frame.AccessibilityID))
            {
                ContentDescription = frame.AccessibilityID;
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // Reports the size after each native layout pass, so listeners also hear sizes that
            // settle without a Height or Width property change.
            frame.RaiseDimensionAppliedEvent(frame.Height, frame.Width);
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Creates a fresh GradientDrawable on each call and sets it as the view's background,
        /// replacing the one drawn before.
        /// </summary>
        private void SetCornerRadius(talrarelFrame frame)
        {
            try
            {
                GradientDrawable gradientBackground = new GradientDrawable();
                gradientBackground.SetColor(frame.BackgroundColor.ToAndroid());
                if (frame.BorderStyle == LineStyles.Dotted)
                {
                    // Border thickness is truncated to an int, so 1.8 gives 1; dotted strokes use
                    // 10 px dashes with 5 px gaps.
                    gradientBackground.SetStroke((int)frame.BorderThickness, frame.BorderColor.ToAndroid(), 10, 5);
                }
                else if (frame.BorderStyle == LineStyles.Dashed)
                {
                    // Dashed strokes use 5 px dashes with 5 px gaps.
                    gradientBackground.SetStroke((int)frame.BorderThickness, frame.BorderColor.ToAndroid(), 5, 5);
                }
                else
                {
                    gradientBackground.SetStroke((int)frame.BorderThickness, frame.BorderColor.ToAndroid());
                }
                // CornerRadius is passed as the drawable radius in pixels, unconverted.
                gradientBackground.SetCornerRadius(frame.CornerRadius);
                this.SetBackground(gradientBackground);
            }
            catch
            {

            }
        }
        #endregion
    }
}
