/*
 * Both change handlers push every line property to the native view through SetProperties, whatever
 * property changed, and then copy a non-empty accessibility identifier onto it. The native view is
 * created once, the first time an element arrives while no control exists.
 */
using System.ComponentModel;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelLine), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelLineRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    /// <summary>
    /// Renders talrarelLine through a native talrarelLineView and pushes thickness, colour, style
    /// and type to it.
    /// </summary>
    public class talrarelLineRenderer : ViewRenderer<talrarelLine, talrarelLineView>
    {
        public talrarelLineRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<talrarelLine> e)
        {
            base.OnElementChanged(e);

            //Method called when element is changed
            if (e.NewElement == null)
                return;

            //Checking for native control
            if (Control == null)
            {
                // Created once; later element changes reuse the same native view.
                SetNativeControl(new talrarelLineView(Context));
            }

            // Must follow SetNativeControl, because SetProperties writes to Control with no null
            // check.
            SetProperties();

            if (Control != null && !string.IsNullOrEmpty(e.NewElement.AccessibilityID))
            {
                Control.ContentDescription = e.NewElement.AccessibilityID;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Every property change resends all four values and redraws, even for properties the
            // line does not use.
            SetProperties();

            if (Control != null)
            {
                talrarelLine line = (talrarelLine)sender;
                if (!string.IsNullOrEmpty(line.AccessibilityID))
                {
                    Control.ContentDescription = line.AccessibilityID;
                }
            }
        }

        private void SetProperties()
        {
            // Only LineColor needs conversion, from a Forms colour to an Android colour; the other
            // values are passed as they are.
            Control.LineThickness = Element.LineThickness;
            Control.LineColor = Element.LineColor.ToAndroid();
            Control.LineStyle = Element.LineStyle;
            Control.LineType = Element.LineType;
            // Invalidate makes the native view redraw with the values just set.
            Control.Invalidate();
        }
    }
}
