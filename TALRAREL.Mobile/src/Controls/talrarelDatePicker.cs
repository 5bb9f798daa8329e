/*
 * A date input control that puts a talrarelBaseDatePicker into the inherited horizontal input row,
 * optionally followed by a drop-down arrow icon, and forwards nearly every property to that inner
 * picker. The constructor wires the picker's focus and value events outward and registers a
 * caption tap that focuses the picker. When theming is on, it applies theme defaults, and it ends
 * by calling Init to lay out the row. A value change clears errorMessages and copies the picker's
 * value into inputValue before ValueChanged is raised. The border look depends on both
 * IsBorderLess and BorderType, so changing BorderType re-applies IsBorderLess.
 */
using System;

using Xamarin.Forms;

using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

// ReSharper disable once CheckNamespace
namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Wraps a talrarelBaseDatePicker in the base input's layout. Most properties read and write
    /// straight through to that inner picker rather than to this view.
    /// </summary>
    public class talrarelDatePicker : talrarelBaseInput
    {
        #region Private Variables
        /// <summary>
        /// The inner picker is created once in the constructor and is re-added to the cleared row
        /// each time Init runs.
        /// </summary>
        private talrarelBaseDatePicker datePicker;
        /// <summary>
        /// Kept as a field so IsEnabled can remove this exact recognizer on disable and add it back
        /// on enable.
        /// </summary>
        private TapGestureRecognizer captionTapped;
        /// <summary>
        /// Null until Init runs with ShowDropDownButton true; each such run creates a new icon
        /// instance.
        /// </summary>
        private talrarelIcon iconDropDown;
        /// <summary>
        /// Starts true, so the constructor's Init adds the arrow unless the theme turned it off
        /// first.
        /// </summary>
        private bool showDropDownButton = true;
        private BorderTypes borderType;
        #endregion

        #region Internal Events
        /// <summary>
        /// Re-raised by Focused and Unfocused with this wrapper as sender, not the inner picker.
        /// </summary>
        internal event EventHandler FocusedEventHandler;
        internal event EventHandler UnfocusedEventHandler;
        #endregion

        #region Public Properties
        /// <summary>
        /// Reads the inner picker's state, not the base view's. Setting it also recolors the text
        /// and icon. A colour is changed only when its theme string is non-empty; otherwise the
        /// current colour stays.
        /// </summary>
        public new bool IsEnabled
        {
            get => datePicker.IsEnabled;
            set
            {
                datePicker.IsEnabled = value;

                if (iconDropDown != null)
                {
                    iconDropDown.IsEnabled = value;
                }

                if (value)
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                    {
                        datePicker.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                        if (iconDropDown != null)
                        {
                            iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                        }
                    }

                    // The Contains check keeps repeated enable calls from stacking a second copy
                    // of the tap recognizer.
                    if (captionTapped != null && !CaptionLabelLayout.GestureRecognizers.Contains(captionTapped))
                    {
                        CaptionLabelLayout.GestureRecognizers.Add(captionTapped);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                    {
                        datePicker.TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                        if (iconDropDown != null)
                        {
                            iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                        }
                    }

                    // Removing the tap on disable stops a caption tap from opening a disabled
                    // picker.
                    if (captionTapped != null && CaptionLabelLayout.GestureRecognizers.Contains(captionTapped))
                    {
                        CaptionLabelLayout.GestureRecognizers.Remove(captionTapped);
                    }
                }
            }
        }

        public new Color BackgroundColor
        {
            get => datePicker.BackgroundColor;
            set => datePicker.BackgroundColor = value;
        }

        public Color TextColor
        {
            get => datePicker.TextColor;
            set => datePicker.TextColor = value; 
        }

        public DateTime MaximumDate
        {
            get => datePicker.MaximumDate;
            set => datePicker.MaximumDate = value;
        }

        public DateTime MinimumDate
        {
            get => datePicker.MinimumDate;
            set => datePicker.MinimumDate = value;
        }

        /// <summary>
        /// A non-null value is written to Date and then to NullableDate. Null skips the Date write
        /// and only sets NullableDate. Either way, earlier errors are cleared.
        /// </summary>
        public DateTime? Date
        {
            get => datePicker.NullableDate;
            set
            {
                if (value.HasValue)
                {
                    datePicker.Date = value.Value;
                }

                datePicker.NullableDate = value;
                errorMessages.Clear();
                // Nullable ToString gives an empty string for null. Otherwise it gives the
                // DateTime's default culture format, not the Format property.
                inputValue = datePicker.NullableDate.ToString();
            }
        }

        /// <summary>
        /// Write-only; there is no getter to read the placeholder back.
        /// </summary>
        public string Placeholder
        {
            set => datePicker.Placeholder = value;
        }

        public string Format
        {
            get => datePicker.Format;
            set => datePicker.Format = value;
        }

        #region Font
        /// <summary>
        /// Hides the base FontSize property with a default of 16. Its change callback pushes each
        /// new value to the inner picker.
        /// </summary>
        public new static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(talrarelDatePicker), Convert.ToDouble(16), propertyChanged: OnFontSizeChanged);

        private static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The callback is registered only for this type, so the as-cast yields the control.
            // The null check covers the inner picker not being set yet.
            talrarelBaseDatePicker picker = (bindable as talrarelDatePicker).datePicker;

            if (newValue != null && picker != null)
            {
                picker.FontSize = (double)newValue;
            }
        }

        public new double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            // The setter writes the picker directly and then stores the value, so the change
            // callback writes it a second time. The getter reads the bindable store, so a size
            // written straight to the picker, as the constructor's theme step does, is not
            // reported here.
            set
            {
                datePicker.FontSize = value;
                base.SetValue(FontSizeProperty, value);
            }
        }

        public new static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(talrarelDatePicker), Entry.FontFamilyProperty.DefaultValue, propertyChanged: OnFontFamilyChanged);

        private static void OnFontFamilyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelBaseDatePicker picker = (bindable as talrarelDatePicker).datePicker;

            if (newValue != null && picker != null)
            {
                picker.FontFamily = (string)newValue;
            }
        }

        /// <summary>
        /// Both accessors bypass FontFamilyProperty and go to the picker. The setter maps the name
        /// through Util.GetFontFamily, while the property callback assigns the raw string.
        /// </summary>
        public new string FontFamily
        {
            get => datePicker.FontFamily;
            set => datePicker.FontFamily = Util.GetFontFamily(value);
        }
        #endregion

        public TextAlignment HorizontalTextAlignment
        {
            get => datePicker.HorizontalTextAlignment;
            set => datePicker.HorizontalTextAlignment = value;
        }

        /// <summary>
        /// Reports true only when the picker is borderless and the inherited border box is hidden.
        /// False with Standard keeps the picker's own border. False with any other type makes the
        /// picker borderless and shows the box.
        /// </summary>
        public new bool IsBorderLess
        {
            get => datePicker.IsBorderLess && !boxViewInputBorder.IsVisible;
            set
            {
                if (value)  // Set to BorderLess
                {
                    datePicker.IsBorderLess = true;
                    boxViewInputBorder.IsVisible = false;
                }
                else    // Not a BorderLess
                {
                    if (BorderType == BorderTypes.Standard)  // Keep the picker's own border when no BorderType has been assigned
                    {
                        datePicker.IsBorderLess = false;
                        boxViewInputBorder.IsVisible = false;
                    }
                    else    // Set to TextField or UnderLine
                    {
                        datePicker.IsBorderLess = true;
                        boxViewInputBorder.IsVisible = true;
                    }
                }
            }
        }

        public BorderTypes BorderType
        {
            get => borderType;
            set
            {
                borderType = value;
                // Re-running the setter with the current getter value re-applies the border for
                // the new type. Example: not borderless with Standard, then set UnderLine. The
                // getter returns false, so the else branch makes the picker borderless and shows
                // the box. Switching back to Standard, the getter again returns false because the
                // box is visible, so the picker's border returns and the box hides.
                IsBorderLess = IsBorderLess;
            }
        }

        public bool ShowDropDownButton
        {
            get => showDropDownButton;
            set
            {
                // Every assignment rebuilds the row through Init, even when the value did not
                // change.
                showDropDownButton = value; 
                Init();
            }
        }

        public bool HideClearButton
        {
            get => datePicker.HideClearButton;
            set => datePicker.HideClearButton = value;
        }

        public new string AccessibilityID
        {
            get => datePicker.AccessibilityID;
            set => datePicker.AccessibilityID = value;
        }
        #endregion

        #region Life Cycle
        public talrarelDatePicker()
        {
            datePicker = new talrarelBaseDatePicker();
            datePicker.Focused += Focused;
            datePicker.Unfocused += Unfocused;
            // inputValue is updated before RaiseEvent, so ValueChanged handlers already see the
            // new value and no stale errors.
            datePicker.ValueChanged += (sender, args) =>
            {
                // Set Error Messages
                errorMessages.Clear();
                inputValue = datePicker.InputValue;
                
                // Fire event OnValueChanged
                RaiseEvent(sender, args, talrarelBaseInputEvents.ValueChanged);
            };

            captionTapped = new TapGestureRecognizer();
            captionTapped.Tapped += (a, c) =>
            {
                // Android opens the picker by setting HasFocus; other platforms call Focus(). The
                // icon tap in Init uses the same split.
                if (Device.RuntimePlatform == Device.Android)
                {
                    datePicker.HasFocus = true;
                }
                else
                {
                    datePicker.Focus();
                }
            };

            CaptionLabelLayout.GestureRecognizers.Add(captionTapped);
            // Theme values are strings and are parsed only when ApplyTheme is set. float.Parse and
            // bool.Parse throw on malformed text, and float.Parse uses the current culture.
            if (talrarelConfigurations.ApplyTheme)
            {
                #region Set theme settings
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.TextColor)) datePicker.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.FontSize)) datePicker.FontSize = float.Parse(Theme.talrarelStyle.Input.DefaultValues.FontSize);

                // Assigning BorderType here also runs IsBorderLess, so the border box matches the
                // theme before Init.
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.BorderType)) BorderType = Util.GetEnum<BorderTypes>(Theme.talrarelStyle.Input.DefaultValues.BorderType);

                // The ShowDropDownButton setter calls Init, and Init runs again at the end, so the
                // row is built twice when the theme sets this.
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.Picker.ShowDropDownButton)) ShowDropDownButton = bool.Parse(Theme.talrarelStyle.Input.Picker.ShowDropDownButton);

                // A picker-specific alignment wins. The shared input default is used only when the
                // picker setting is blank; the caption position below follows the same rule.
                if (string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.Picker.HorizontalTextAlignment))
                {
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.HorizontalTextAlignment)) HorizontalTextAlignment = Util.GetEnum<TextAlignment>(Theme.talrarelStyle.Input.DefaultValues.HorizontalTextAlignment);
                }
                else
                {
                    HorizontalTextAlignment = Util.GetEnum<TextAlignment>(Theme.talrarelStyle.Input.Picker.HorizontalTextAlignment);
                }

                if (string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.Picker.CaptionPosition))
                {
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.CaptionPosition)) CaptionPosition = Util.GetEnum<CaptionPositions>(Theme.talrarelStyle.Input.DefaultValues.CaptionPosition);
                }
                else
                {
                    CaptionPosition = Util.GetEnum<CaptionPositions>(Theme.talrarelStyle.Input.Picker.CaptionPosition);
                }

                // The FontFamily setter applies GetFontFamily again to the already-mapped name.
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.FontFamily)) FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Input.DefaultValues.FontFamily);
                #endregion
            }

            // Runs last so the row reflects any ShowDropDownButton value the theme set.
            Init();
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Clears and refills the row, so repeated calls never duplicate the picker. The picker
        /// always sits at index 0 and takes the spare width, with the icon after it.
        /// </summary>
        private void Init()
        {
            input.Orientation = StackOrientation.Horizontal;
            input.Spacing = 0;

            input.Children.Clear();
            input.Children.Add(datePicker);
            input.Children[0].HorizontalOptions = LayoutOptions.FillAndExpand;

            if (ShowDropDownButton)
            {
                iconDropDown = new talrarelIcon("FontAwesome.otf")
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Icon = IconSet.md_Arrow_Drop_Down
                };
                // The icon starts in the caption text colour. Only an IsEnabled assignment later
                // switches it to the input or disabled text colour.
                iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Text.Caption.TextColor);
                iconDropDown.IconBackgroundColor = Color.Transparent;
                iconDropDown.IconPadding = new Thickness(0);
                iconDropDown.BackgroundColor = Color.Transparent;
                iconDropDown.IconClicked += (a, c) =>
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        datePicker.HasFocus = true;
                    }
                    else
                    {
                        datePicker.Focus();
                    }
                };
                input.Children.Add(iconDropDown);
            }
        }

        /// <summary>
        /// Virtual so subclasses can intercept focus. The base version only re-raises the internal
        /// event.
        /// </summary>
        public virtual void Focused(object sender, FocusEventArgs e)
        {
            FocusedEventHandler?.Invoke(this, e);
        }

        public virtual void Unfocused(object sender, FocusEventArgs e)
        {
            UnfocusedEventHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Delegates to the inner picker.
        /// </summary>
        public void Dismiss()
        {
            datePicker.Dismiss();
        }
        #endregion
    }
}
