/*
 * Builds a checkbox or radio button from a single icon control inside the base input's layout.
 * Tapping the icon or the caption label goes through OnToggled, which flips IsChecked, updates
 * inputValue to "True" or "False" and raises both the base ValueChanged event and Toggled. The
 * drawn icon comes from private fields for the icons, the colors and the checked state. The Icon,
 * Color and type setters, and the bindable callbacks, store a new value in those fields and then
 * reassign IsChecked to its current value. That reassignment repaints the icon for the current
 * state. The constructor wires the taps, picks the checkbox icons, sets the state unchecked and
 * then applies the theme.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Xamarin.Forms;

using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelCheckBox : talrarelBaseInput
    {
        /// <summary>
        /// Selects which built-in icon pair the CheckBoxType setter assigns and which theme section
        /// ApplyTheme reads.
        /// </summary>
        public enum CheckBoxTypes
        {
            CheckBox,
            RadioButton
        }

        /// <summary>
        /// The only visual for the state; its Icon and IconColor are rewritten on every repaint.
        /// </summary>
        private talrarelIcon checkBoxControl;
        /// <summary>
        /// Kept as a field so IsEnabled can remove and re-add this same recognizer instance.
        /// </summary>
        private TapGestureRecognizer captionTapped;

        /// <summary>
        /// Raised only from OnToggled, so setting IsChecked in code does not raise it.
        /// </summary>
        internal event EventHandler<ValueChangedEventArgs> Toggled;

        /// <summary>
        /// These fields hold the icons actually drawn. The IconChecked and IconUnchecked getters
        /// read the bindable store, which the CheckBoxType setter does not update.
        /// </summary>
        private IconSet iconChecked = IconSet.md_Check_Box;
        private IconSet iconUnchecked = IconSet.md_Check_Box_Outline_Blank;

        /// <summary>
        /// Color.Default until a color is assigned by a setter, a binding or the theme.
        /// </summary>
        private Color colorChecked = Color.Default;
        private Color colorUnchecked = Color.Default;

        #region Constructors

        public talrarelCheckBox()
        {
            // The Black IconColor lasts only until IsChecked = false below repaints with
            // colorUnchecked.
            checkBoxControl = new talrarelIcon("FontAwesome.otf")
            {
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                IconColor = Color.Black
            };
            // Icon clicks and caption taps share one path, and both pass this control as sender.
            checkBoxControl.IconClicked += (object o, EventArgs e) => OnToggled(this, e);

            captionTapped = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };
            captionTapped.Tapped += (object o, EventArgs e) => OnToggled(this, e);
            labelCaption.GestureRecognizers.Add(captionTapped);

            // The type setter loads the checkbox icon pair before the state is set, so the first
            // repaint uses those icons.
            CheckBoxType = CheckBoxTypes.CheckBox;
            // The setter paints the unchecked icon itself, without relying on a property-changed
            // callback.
            IsChecked = false;
            inputValue = IsChecked.ToString();

            // Places the icon in the base class's input layout, next to the caption label.
            input.Children.Add(checkBoxControl);
            HorizontalOptions = LayoutOptions.Start;
            // Runs last so non-blank theme values override the defaults set above.
            ApplyTheme();
        }

        #endregion Constructors

        #region Bindable Properties

        /// <summary>
        /// Each callback repaints when a value arrives through a binding or SetValue instead of the
        /// CLR setter; Size defaults to 16.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create("IsChecked", typeof(Boolean), typeof(talrarelCheckBox), false, BindingMode.TwoWay, null, OnIsCheckedChanged);
        public static readonly BindableProperty SizeProperty = BindableProperty.Create("Size", typeof(Double), typeof(talrarelCheckBox), Convert.ToDouble(16), BindingMode.TwoWay, null, OnSizeChanged);
        public static readonly BindableProperty IconCheckedProperty = BindableProperty.Create("IconChecked", typeof(IconSet), typeof(talrarelCheckBox), IconSet.md_Check_Box, BindingMode.TwoWay, null, OnIconCheckedChanged);
        public static readonly BindableProperty IconUncheckedProperty = BindableProperty.Create("IconUnchecked", typeof(IconSet), typeof(talrarelCheckBox), IconSet.md_Check_Box_Outline_Blank, BindingMode.TwoWay, null, OnIconUncheckedChanged);
        public static readonly BindableProperty ColorCheckedProperty = BindableProperty.Create("ColorChecked", typeof(Color), typeof(talrarelCheckBox), Color.Default, BindingMode.TwoWay, null, OnColorCheckedChanged);
        public static readonly BindableProperty ColorUncheckedProperty = BindableProperty.Create("ColorUnchecked", typeof(Color), typeof(talrarelCheckBox), Color.Default, BindingMode.TwoWay, null, OnColorUncheckedChanged);
        /// <summary>
        /// Free-form string with no callback; it never affects drawing.
        /// </summary>
        public static readonly BindableProperty TagProperty = BindableProperty.Create("Tag", typeof(String), typeof(talrarelCheckBox), "", BindingMode.TwoWay, null, null);

        #endregion Bindable Properties

        #region Event Handlers

        /// <summary>
        /// Flips the state and reports both sides as text, e.g. from checked, oValue is "True", the
        /// state becomes unchecked and nValue is "False". The base event is raised before Toggled.
        /// The method is virtual and internal, so a subclass in this assembly can change toggling.
        /// </summary>
        internal virtual void OnToggled(object sender, EventArgs e)
        {
            ValueChangedEventArgs args = new ValueChangedEventArgs();
            args.oValue = IsChecked.ToString();
            IsChecked = !IsChecked;
            inputValue = IsChecked.ToString();
            args.nValue = IsChecked.ToString();
            RaiseEvent(sender, args, talrarelBaseInputEvents.ValueChanged);
            if (Toggled != null)
                Toggled(this, args);
        }

        #endregion Event Handlers

        #region Event Callbacks

        /// <summary>
        /// Keeps the private mirror equal to the bindable value and repaints, which the CLR setter
        /// also does.
        /// </summary>
        private static void OnIsCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelCheckBox checkbox = (talrarelCheckBox)bindable;
            if (newValue != null && checkbox != null)
            {
                checkbox.isChecked = (bool)newValue;
                checkbox.inputValue = checkbox.isChecked.ToString();
                if (checkbox.isChecked)
                {
                    checkbox.checkBoxControl.Icon = checkbox.iconChecked;
                    checkbox.checkBoxControl.IconColor = checkbox.colorChecked;
                }
                else
                {
                    checkbox.checkBoxControl.Icon = checkbox.iconUnchecked;
                    checkbox.checkBoxControl.IconColor = checkbox.colorUnchecked;
                }
            }
        }

        /// <summary>
        /// Sends a bound size straight to the icon.
        /// </summary>
        private static void OnSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelIcon icon = ((talrarelCheckBox)bindable).checkBoxControl;
            if (newValue != null && icon != null)
            {
                icon.IconSize = (double)newValue;
            }
        }

        /// <summary>
        /// Stores the new icon, then reassigns IsChecked to repaint with the current state; the
        /// same pattern is used by the three callbacks below.
        /// </summary>
        private static void OnIconCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelCheckBox checkbox = (talrarelCheckBox)bindable;
            if (newValue != null && checkbox != null)
            {
                checkbox.iconChecked = (IconSet)newValue;
                checkbox.IsChecked = checkbox.isChecked;
            }
        }

        private static void OnIconUncheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelCheckBox checkbox = (talrarelCheckBox)bindable;
            if (newValue != null && checkbox != null)
            {
                checkbox.iconUnchecked = (IconSet)newValue;
                checkbox.IsChecked = checkbox.isChecked;
            }
        }

        private static void OnColorCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelCheckBox checkbox = (talrarelCheckBox)bindable;
            if (newValue != null && checkbox != null)
            {
                checkbox.colorChecked = (Color)newValue;
                checkbox.IsChecked = checkbox.isChecked;
            }
        }

        private static void OnColorUncheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelCheckBox checkbox = (talrarelCheckBox)bindable;
            if (newValue != null && checkbox != null)
            {
                checkbox.colorUnchecked = (Color)newValue;
                checkbox.IsChecked = checkbox.isChecked;
            }
        }

        #endregion Event Callbacks

        #region Public Properties

        /// <summary>
        /// Reads and writes the icon control's IsEnabled, not this view's inherited one. Disabling
        /// removes the caption recognizer so caption taps stop reaching OnToggled. The Contains
        /// checks keep repeated sets from adding it twice or removing a missing one.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return checkBoxControl.IsEnabled;
            }
            set
            {
                checkBoxControl.IsEnabled = value;
                if (value)
                {
                    if (captionTapped != null)
                    {
                        if (!labelCaption.GestureRecognizers.Contains(captionTapped))
                            labelCaption.GestureRecognizers.Add(captionTapped);
                    }
                }
                else
                {
                    if (captionTapped != null)
                    {
                        if (labelCaption.GestureRecognizers.Contains(captionTapped))
                            labelCaption.GestureRecognizers.Remove(captionTapped);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of the bindable value, read by every repaint path.
        /// </summary>
        private bool isChecked;

        /// <summary>
        /// Paints before SetValue, so the icon is updated even when the stored value does not
        /// change; a following callback repaints with the same result.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }
            set
            {
                isChecked = value;
                inputValue = isChecked.ToString();
                if (isChecked)
                {
                    checkBoxControl.Icon = iconChecked;
                    checkBoxControl.IconColor = colorChecked;
                }
                else
                {
                    checkBoxControl.Icon = iconUnchecked;
                    checkBoxControl.IconColor = colorUnchecked;
                }
                SetValue(IsCheckedProperty, value);
            }
        }

        /// <summary>
        /// Sets the icon size directly and also stores the value for bindings.
        /// </summary>
        public double Size
        {
            get
            {
                return (double)GetValue(SizeProperty);
            }
            set
            {
                checkBoxControl.IconSize = value;
                SetValue(SizeProperty, value);
            }
        }

        /// <summary>
        /// Like the other icon and color setters, it updates the drawn field and repaints before
        /// storing the value for bindings.
        /// </summary>
        public IconSet IconChecked
        {
            get
            {
                return (IconSet)GetValue(IconCheckedProperty);
            }
            set
            {
                iconChecked = value;
                IsChecked = isChecked;
                SetValue(IconCheckedProperty, value);
            }
        }

        public IconSet IconUnchecked
        {
            get
            {
                return (IconSet)GetValue(IconUncheckedProperty);
            }
            set
            {
                iconUnchecked = value;
                IsChecked = isChecked;
                SetValue(IconUncheckedProperty, value);
            }
        }

        public Color ColorChecked
        {
            get
            {
                return (Color)GetValue(ColorCheckedProperty);
            }
            set
            {
                colorChecked = value;
                IsChecked = isChecked;
                SetValue(ColorCheckedProperty, value);
            }
        }

        public Color ColorUnchecked
        {
            get
            {
                return (Color)GetValue(ColorUncheckedProperty);
            }
            set
            {
                colorUnchecked = value;
                IsChecked = isChecked;
                SetValue(ColorUncheckedProperty, value);
            }
        }

        private CheckBoxTypes checkBoxType;
        /// <summary>
        /// A plain property, not bindable. Switching type replaces both icons with the built-in
        /// pair, so custom icons set earlier are lost. Set the type first, then any custom icons.
        /// </summary>
        public CheckBoxTypes CheckBoxType
        {
            get
            {
                return checkBoxType;
            }
            set
            {
                checkBoxType = value;
                switch (checkBoxType)
                {
                    case CheckBoxTypes.CheckBox:
                        iconChecked = IconSet.md_Check_Box;
                        iconUnchecked = IconSet.md_Check_Box_Outline_Blank;
                        break;
                    case CheckBoxTypes.RadioButton:
                        iconChecked = IconSet.md_Radio_Button_Checked;
                        iconUnchecked = IconSet.md_Radio_Button_Unchecked;
                        break;
                }
                // Repaints so the new icon pair shows at once.
                IsChecked = isChecked;
            }
        }

        public string Tag
        {
            get
            {
                return (string)GetValue(TagProperty);
            }
            set
            {
                SetValue(TagProperty, value);
            }
        }

        /// <summary>
        /// Forwarded to the icon control, since that is the element users tap.
        /// </summary>
        public string AccessibilityID { get { return checkBoxControl.AccessibilityID; } set { checkBoxControl.AccessibilityID = value; } }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Applies the global theme only when talrarelConfigurations.ApplyTheme is set, and only
        /// for values that are non-blank. Only the constructor calls this, so a later change to
        /// CheckBoxType is not re-themed.
        /// </summary>
        private void ApplyTheme()
        {
            // Icons and colors go through the public setters, so each assignment repaints at once.
            // A blank theme value leaves the current default in place.
            if (talrarelConfigurations.ApplyTheme)
            {
                switch (checkBoxType)
                {
                    case CheckBoxTypes.CheckBox:
                        if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.CheckBoxValues.IconUnchecked))
                            IconUnchecked = Util.GetEnum<IconSet>(Theme.talrarelStyle.CheckBox.CheckBoxValues.IconUnchecked);

                        if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.CheckBoxValues.IconChecked))
                            IconChecked = Util.GetEnum<IconSet>(Theme.talrarelStyle.CheckBox.CheckBoxValues.IconChecked);

                        // Double.Parse uses the invariant culture and throws on text it cannot
                        // parse, so a malformed theme Size would fail construction.
                        if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.CheckBoxValues.Size))
                            Size = Double.Parse(Theme.talrarelStyle.CheckBox.CheckBoxValues.Size, CultureInfo.InvariantCulture);

                        if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.CheckBoxValues.ColorChecked))
                            ColorChecked = Theme.GetColor(Theme.talrarelStyle.CheckBox.CheckBoxValues.ColorChecked);

                        if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.CheckBoxValues.ColorUnchecked))
                            ColorUnchecked = Theme.GetColor(Theme.talrarelStyle.CheckBox.CheckBoxValues.ColorUnchecked);

                        break;
                    // Same steps as the checkbox branch, read from the theme's radio button
                    // section.
                    case CheckBoxTypes.RadioButton:
                        if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.RadioButtonValues.IconUnchecked))
                            IconUnchecked = Util.GetEnum<IconSet>(Theme.talrarelStyle.CheckBox.RadioButtonValues.IconUnchecked);

                        if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.RadioButtonValues.IconChecked))
                            IconChecked = Util.GetEnum<IconSet>(Theme.talrarelStyle.CheckBox.RadioButtonValues.IconChecked);

                        if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.RadioButtonValues.Size))
                            Size = Double.Parse(Theme.talrarelStyle.CheckBox.RadioButtonValues.Size, CultureInfo.InvariantCulture);

                        if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.RadioButtonValues.ColorChecked))
                            ColorChecked = Theme.GetColor(Theme.talrarelStyle.CheckBox.RadioButtonValues.ColorChecked);

                        if (!String.IsNullOrWhiteSpace(Theme.talrarelStyle.CheckBox.RadioButtonValues.ColorUnchecked))
                            ColorUnchecked = Theme.GetColor(Theme.talrarelStyle.CheckBox.RadioButtonValues.ColorUnchecked);
                        break;
                }
            }
        }
        #endregion Private Methods
    }
}
