/*
 * Holds the values a line is drawn from as OneWay bindable properties, so bindings can restyle a
 * line at run time. Left unset, a line is solid, black, horizontal and 1 unit thick. The
 * AccessibilityID value is stored with the rest and has no effect on drawing here.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// A horizontal or vertical line, solid, dashed or dotted, drawn by the platform renderer.
    /// LineThickness is in device-independent units.
    /// </summary>
    public class talrarelLine : View
    {
        #region Binding Properties
        /// <summary>
        /// The property is declared as float, so its default is written as 1f; Xamarin.Forms
        /// rejects a default whose type does not match the declared property type.
        /// </summary>
        public static readonly BindableProperty LineThicknessProperty =
            BindableProperty.Create("LineThickness", typeof(float), typeof(talrarelLine), 1f, BindingMode.OneWay);

        public float LineThickness
        {
            get { return (float)GetValue(LineThicknessProperty); }
            set { SetValue(LineThicknessProperty, value); }
        }

        public static readonly BindableProperty LineColorProperty =
            BindableProperty.Create("LineColor", typeof(Color), typeof(talrarelLine), Color.Black, BindingMode.OneWay);

        public Color LineColor
        {
            get { return (Color)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        public static readonly BindableProperty LineStyleProperty =
            BindableProperty.Create("LineStyle", typeof(LineStyles), typeof(talrarelLine), LineStyles.Solid, BindingMode.OneWay);

        public LineStyles LineStyle
        {
            get { return (LineStyles)GetValue(LineStyleProperty); }
            set { SetValue(LineStyleProperty, value); }
        }

        /// <summary>
        /// LineType names both the property and its enum type; C# resolves the typeof and the cast
        /// to the enum type and the member access to the property.
        /// </summary>
        public static readonly BindableProperty LineTypeProperty =
            BindableProperty.Create("LineType", typeof(LineType), typeof(talrarelLine), LineType.Horizontal, BindingMode.OneWay);

        public LineType LineType
        {
            get { return (LineType)GetValue(LineTypeProperty); }
            set { SetValue(LineTypeProperty, value); }
        }

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public static readonly BindableProperty AccessibilityIDProperty =
            BindableProperty.Create("AccessibilityID", typeof(string), typeof(talrarelLine), "", BindingMode.OneWay);

        public string AccessibilityID
        {
            get { return (string)GetValue(AccessibilityIDProperty); }
            set { SetValue(AccessibilityIDProperty, value); }
        }
        #endregion
    }
}
