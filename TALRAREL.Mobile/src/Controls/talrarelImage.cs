/*
 * Extends Image with a Clicked event, fed by a tap recognizer, and with bindable properties for
 * shape, fill, border, corner radius and two free text values. The class only stores the shape and
 * colour values; it draws nothing itself, so whatever renders the image has to read them for them
 * to show.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Image that can be clipped to a shape, filled behind with a colour, bordered, and tapped.
    /// </summary>
    public class talrarelImage : Image
    {
        #region Events
        public event EventHandler Clicked;
        #endregion

        #region Constructor
        public talrarelImage() : base()
        {
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // The tap's event args are forwarded as they are, with the image as the sender.
            tapGestureRecognizer.Tapped += (o, e) =>
            {
                Clicked?.Invoke(this, e);
            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }
        #endregion

        #region Binding Properties
        /// <summary>
        /// Every bindable property here is OneWay, so a binding updates the image from its source,
        /// but values set on the image never flow back to the source.
        /// </summary>
        public static readonly BindableProperty ShapeProperty =
            BindableProperty.Create("Shape", typeof(Shapes), typeof(talrarelImage), Shapes.Default, BindingMode.OneWay);

        public Shapes Shape
        {
            get { return (Shapes)GetValue(ShapeProperty); }
            set { SetValue(ShapeProperty, value); }
        }

        /// <summary>
        /// FillColor and BorderColor start Transparent, and BorderThickness and CornerRadius start
        /// at 0, so an image with none of them set carries no visible fill or border values.
        /// </summary>
        public static readonly BindableProperty FillColorProperty =
            BindableProperty.Create("FillColor", typeof(Color), typeof(talrarelImage), Color.Transparent, BindingMode.OneWay);

        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); }
        }

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create("BorderColor", typeof(Color), typeof(talrarelImage), Color.Transparent, BindingMode.OneWay);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        /// <summary>
        /// BorderThickness and CornerRadius are declared as float, so their defaults are written as
        /// 0f; Xamarin.Forms rejects a default whose type does not match the declared property
        /// type.
        /// </summary>
        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create("BorderThickness", typeof(float), typeof(talrarelImage), 0f, BindingMode.OneWay);

        public float BorderThickness
        {
            get { return (float)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create("CornerRadius", typeof(float), typeof(talrarelImage), 0f, BindingMode.OneWay);

        public float CornerRadius
        {
            get { return (float)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// AccessibilityID and Tag start as an empty string, not null, so they can be read without
        /// a null check unless someone sets null.
        /// </summary>
        public static readonly BindableProperty AccessibilityIDProperty =
            BindableProperty.Create("AccessibilityID", typeof(string), typeof(talrarelImage), "", BindingMode.OneWay);

        public string AccessibilityID
        {
            get { return (string)GetValue(AccessibilityIDProperty); }
            set { SetValue(AccessibilityIDProperty, value); }
        }

        public static readonly BindableProperty TagProperty =
            BindableProperty.Create("Tag", typeof(string), typeof(talrarelImage), "", BindingMode.OneWay);

        public string Tag
        {
            get { return (string)GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }
        #endregion
    }
}
