/*
 * A frame whose only content is a centred label. Setting the bindable Text copies the value into
 * the label, and the style properties write straight through to the label or the frame. The label
 * ignores input, so a tap anywhere on the badge reaches the frame's tap recognizer, which raises
 * Clicked.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Small coloured box showing a short text such as a count; tapping it raises Clicked.
    /// </summary>
    public class talrarelBadge : talrarelFrame
    {
        #region Variables
        /// <summary>
        /// OnTextChanged reaches the label through this field and checks it for null first.
        /// </summary>
        private talrarelLabel labelText;
        #endregion

        #region Events
        public event EventHandler Clicked;
        #endregion

        #region Constructor
        public talrarelBadge(bool includeDropShadow) : base()
        {
            labelText = new talrarelLabel()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                InputTransparent = true
            };
            Content = labelText;

            HasShadow = includeDropShadow;
            if (!includeDropShadow)
            {
                // With no shadow asked for, Elevation is also set to 0 in addition to turning
                // HasShadow off.
                Elevation = 0;
            }

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (o, e) =>
            {
                // The badge itself is the sender and the tap's event args are passed along. With
                // no subscribers nothing happens.
                Clicked?.Invoke(this, e);
            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }
        #endregion

        #region Binding Properties
        /// <summary>
        /// Text is the only bindable property here with a change callback. Setting it pushes the
        /// new string into the label, while the default "" triggers no callback.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(talrarelBadge), "", BindingMode.OneWay, null, OnTextChanged);

        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = ((talrarelBadge)bindable).labelText;
            if (control != null)
            {
                control.Text = (string)newValue;
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// AccessibilityID and Tag are only stored; nothing in this class reads them.
        /// </summary>
        public static readonly BindableProperty AccessibilityIDProperty =
            BindableProperty.Create("AccessibilityID", typeof(string), typeof(talrarelBadge), "", BindingMode.OneWay);

        public string AccessibilityID
        {
            get { return (string)GetValue(AccessibilityIDProperty); }
            set { SetValue(AccessibilityIDProperty, value); }
        }

        public static readonly BindableProperty TagProperty =
            BindableProperty.Create("Tag", typeof(string), typeof(talrarelBadge), "", BindingMode.OneWay);

        public string Tag
        {
            get { return (string)GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// TextColor and FontSize are plain properties on the label, not bindable, so they cannot
        /// be set through a binding or a style on the badge.
        /// </summary>
        public Color TextColor
        {
            get { return labelText.TextColor; }
            set { labelText.TextColor = value; }
        }

        public double FontSize
        {
            get { return labelText.FontSize; }
            set { labelText.FontSize = value; }
        }

        public Color BoxColor
        {
            get { return BackgroundColor; }
            set { BackgroundColor = value; }
        }

        public double BoxBorderThickness
        {
            get { return BorderThickness; }
            // The value is narrowed to float, so for example 1.5 becomes 1.5f and very precise
            // doubles lose digits.
            set { BorderThickness = (float)value; }
        }

        /// <summary>
        /// This is the frame's padding, which sets the space between the box edge and the label.
        /// </summary>
        public Thickness BadgeTextPadding
        {
            get { return Padding; }
            set { Padding = value; }
        }
        #endregion
    }
}
