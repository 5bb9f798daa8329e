using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// The talrarelTimePicker is the TALRAREL Mobile timepicker class that provides a
    /// selection list which appears as part of the Form.
    /// </summary>
    public class talrarelTimePicker : talrarelBaseInput
    {
        /// <summary>
        /// The time picker
        /// </summary>
        private talrarelBaseTimePicker timepicker;
        /// <summary>
        /// The caption tapped event
        /// </summary>
        private TapGestureRecognizer captionTapped;
        /// <summary>
        /// The icon drop down
        /// </summary>
        private talrarelIcon iconDropDown;
        /// <summary>
        /// Fires when picker has focus
        /// </summary>
        internal event EventHandler FocusedEventHandler;
        /// <summary>
        /// Fires when picker loses focus
        /// </summary>
        internal event EventHandler UnfocusedEventHandler;
        /// <summary>
        /// The font size property (DO NOT USE)
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(talrarelTimePicker),
            Convert.ToDouble(16), BindingMode.TwoWay, null, OnFontSizeChanged);
        /// <summary>
        /// The font family property (DO NOT USE)
        /// </summary>
        public static readonly BindableProperty FontFamilyProperty =
        BindableProperty.Create("FontFamily", typeof(string), typeof(talrarelTimePicker), Xamarin.Forms.Entry.FontFamilyProperty.DefaultValue, BindingMode.TwoWay, null, OnFontFamilyChanged);

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled
        {
            // IsEnabled is forwarded to the inner picker, so this property hides the base input's
            // own flag.
            get { return timepicker.IsEnabled; }
            set
            {
                timepicker.IsEnabled = value;
                if (iconDropDown != null)
                {
                    iconDropDown.IsEnabled = value;
                }
                // Enabling restores the theme text colour and the caption tap; disabling greys the
                // text and removes the tap so the caption cannot open the picker.
                if (value)
                {
                    if (!string.IsNullOrEmpty(talrarelStyle.Input.DefaultValues.TextColor))
                    {
                        timepicker.TextColor = Theme.GetColor(talrarelStyle.Input.DefaultValues.TextColor);
                        if (iconDropDown != null)
                            iconDropDown.IconColor = Theme.GetColor(talrarelStyle.Input.DefaultValues.TextColor);
                    }
                    // The Contains check keeps the recognizer from being added twice when
                    // IsEnabled is set true repeatedly.
                    if (captionTapped != null && !CaptionLabelLayout.GestureRecognizers.Contains(captionTapped))
                    {
                        CaptionLabelLayout.GestureRecognizers.Add(captionTapped);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(talrarelStyle.Variables.Colors.DisabledText))
                    {
                        timepicker.TextColor = Theme.GetColor(talrarelStyle.Variables.Colors.DisabledText);
                        if (iconDropDown != null)
                            iconDropDown.IconColor = Theme.GetColor(talrarelStyle.Variables.Colors.DisabledText);
                    }
                    if (captionTapped != null && CaptionLabelLayout.GestureRecognizers.Contains(captionTapped))
                    {
                        CaptionLabelLayout.GestureRecognizers.Remove(captionTapped);
                    }
                }
            }
        }
        /// <summary>
        /// Background color of the picker
        /// </summary>
        public Color BackgroundColor
        {
            get { return timepicker.BackgroundColor; }
            set { timepicker.BackgroundColor = value; }
        }
        /// <summary>
        /// Text color of the picker
        /// </summary>
        public Color TextColor
        {
            get { return timepicker.TextColor; }
            set { timepicker.TextColor = value; }
        }
        /// <summary>
        /// Currently selected time
        /// </summary>
        public TimeSpan? Time
        {
            get { return timepicker.NullableTime; }
            set
            {
                // Setting a time in code clears earlier validation messages before the value
                // changes.
                errorMessages.Clear();
                timepicker.NullableTime = value;
                // inputValue uses TimeSpan's default text, for example "14:30:00", not the display
                // Format; a null time gives an empty string.
                inputValue = timepicker.NullableTime.ToString();
            }
        }
        /// <summary>
        /// Sets the placehoder
        /// </summary>
        /// <value>The placeholder.</value>
        public string Placeholder { set { timepicker.Placeholder = value; } }
        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <value>The format.</value>
        public string Format
        {
            get { return timepicker.Format; }
            set { timepicker.Format = value; }
        }
        /// <summary>
        /// Called when [font size changed].
        /// </summary>
        /// <param name="bindable">The bindable.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        private static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelTimePicker picker = (talrarelTimePicker)bindable;
            // The static callback can run before the constructor creates the inner picker, so a
            // null picker is skipped.
            talrarelBaseTimePicker basePicker = (talrarelBaseTimePicker)picker.timepicker;
            if (newValue != null && basePicker != null)
            {
                basePicker.FontSize = (double)newValue;
            }
        }
        /// <summary>
        /// Gets or sets the size of the font.
        /// </summary>
        /// <value>The size of the font.</value>
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set
            {
                // The inner picker is set directly and again through the property-changed callback
                // when the value differs.
                timepicker.FontSize = value;
                SetValue(FontSizeProperty, value);
            }
        }
        /// <summary>
        /// Called when [font family changed].
        /// </summary>
        /// <param name="bindable">The bindable.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        private static void OnFontFamilyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelTimePicker picker = (talrarelTimePicker)bindable;
            talrarelBaseTimePicker basePicker = (talrarelBaseTimePicker)picker.timepicker;
            if (newValue != null && basePicker != null)
            {
                basePicker.FontFamily = (string)newValue;
            }
        }
        /// <summary>
        /// Gets or sets the font family
        /// </summary>
        /// <value>The font family.</value>
        public string FontFamily
        {
            get { return timepicker.FontFamily; }
            set
            {
                // The name is mapped through Util.GetFontFamily, so the getter may return a
                // different string from the one set.
                timepicker.FontFamily = Util.GetFontFamily(value);
            }
        }
        /// <summary>
        /// Gets or sets the horizontal text alignment.
        /// </summary>
        /// <value>The horizontal text alignment.</value>
        public TextAlignment HorizontalTextAlignment
        {
            get { return timepicker.HorizontalTextAlignment; }
            set { timepicker.HorizontalTextAlignment = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is border less.
        /// </summary>
        /// <value><c>true</c> if this instance is border less; otherwise, <c>false</c>.</value>
        bool isBorderLess;
        public bool IsBorderLess
        {
            get { return isBorderLess; }
            set
            {
                isBorderLess = value;
                // Borderless mode hides the drawn underline box; otherwise BorderType decides
                // whether the box is shown.
                if (value == true)
                {
                    timepicker.IsBorderLess = true;
                    boxViewInputBorder.IsVisible = false;
                }
                else
                {
                    if (BorderType == BorderTypes.Standard)
                    {
                        timepicker.IsBorderLess = false;
                        boxViewInputBorder.IsVisible = false;
                    }
                    else
                    {
                        // With a visible box the inner picker is still marked borderless, so only
                        // the drawn box shows as the border.
                        timepicker.IsBorderLess = true;
                        boxViewInputBorder.IsVisible = true;
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets the type of the border.
        /// </summary>
        /// <value>The type of the border.</value>
        BorderTypes borderType;
        public BorderTypes BorderType
        {
            get { return borderType; }
            set
            {
                borderType = value;
                // Reassigning the current value re-runs the border logic above for the new
                // BorderType.
                IsBorderLess = IsBorderLess;
            }
        }
        /// <summary>
        /// Show drop down button
        /// </summary>
        /// <value><c>true</c> if [show drop down button]; otherwise, <c>false</c>.</value>
        bool showDropDownButton = true;
        public bool ShowDropDownButton
        {
            get { return showDropDownButton; }
            set
            {
                showDropDownButton = value;
                // Init rebuilds the input row, so the drop-down icon is added or dropped at once.
                Init();
            }
        }
        /// <summary>
        /// Gets or sets the accessibility identifier.
        /// </summary>
        /// <value>The accessibility identifier.</value>
        public string AccessibilityID
        {
            get { return timepicker.AccessibilityID; }
            set { timepicker.AccessibilityID = value; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="talrarelTimePicker"/> class.
        /// </summary>
        public talrarelTimePicker()
        {
           
            // The inner picker must exist before any themed setter below, since they all forward
            // to it.
            timepicker = new talrarelBaseTimePicker();
            timepicker.Focused += Focused;
            timepicker.Unfocused += Unfocused;
            // User edits clear validation messages and copy the formatted text into inputValue
            // before the base input event is raised.
            timepicker.ValueChanged += (sender, args) =>
            {
                errorMessages.Clear();
                inputValue = timepicker.InputValue;
                RaiseEvent(sender, args, talrarelBaseInputEvents.ValueChanged);
            };
            captionTapped = new TapGestureRecognizer();
            captionTapped.Tapped += (a, c) =>
            {
                // Android opens the picker through the HasFocus binding; other platforms use
                // Focus().
                if (Device.RuntimePlatform == Device.Android)
                {
                    timepicker.HasFocus = true;
                }
                else
                {
                    timepicker.Focus();
                }
            };
            CaptionLabelLayout.GestureRecognizers.Add(captionTapped);
            // Theme values are read as strings and parsed here; a malformed value throws from the
            // constructor.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.TextColor))
                    timepicker.TextColor = Theme.GetColor(talrarelStyle.Input.DefaultValues.TextColor);
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.FontSize))
                    timepicker.FontSize = (double)float.Parse(talrarelStyle.Input.DefaultValues.FontSize);
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.BorderType))
                    BorderType = Util.GetEnum<BorderTypes>(talrarelStyle.Input.DefaultValues.BorderType);
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.Picker.ShowDropDownButton))
                    ShowDropDownButton = bool.Parse(talrarelStyle.Input.Picker.ShowDropDownButton);
                // A picker-specific caption position wins; the general input default is used only
                // when it is blank.
                if (string.IsNullOrWhiteSpace(talrarelStyle.Input.Picker.CaptionPosition))
                {
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.CaptionPosition))
                        CaptionPosition = Util.GetEnum<CaptionPositions>(talrarelStyle.Input.DefaultValues.CaptionPosition);
                }
                else
                {
                    CaptionPosition = Util.GetEnum<CaptionPositions>(talrarelStyle.Input.Picker.CaptionPosition);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.FontFamily))
                    FontFamily = Util.GetFontFamily(talrarelStyle.Input.DefaultValues.FontFamily);
            }
            // Runs even when the theme already triggered Init through ShowDropDownButton; Init
            // clears the row first, so it is rebuilt once more without duplicates.
            Init();
        }

        /// <summary>
        /// Init
        /// </summary>
        private void Init()
        {
            input.Orientation = StackOrientation.Horizontal;
            input.Spacing = 0;
            // Clearing first lets Init run many times without stacking duplicate children.
            input.Children.Clear();
            input.Children.Add(timepicker);
            input.Children[0].HorizontalOptions = LayoutOptions.FillAndExpand;
            if (ShowDropDownButton)
            {
                // A new icon is made on each run; an old icon's click handler stays attached to an
                // icon no longer in the row.
                iconDropDown = new talrarelIcon("FontAwesome.otf");
                iconDropDown.VerticalOptions = LayoutOptions.CenterAndExpand;
                iconDropDown.Icon = IconSet.md_Arrow_Drop_Down;
                iconDropDown.IconColor = Theme.GetColor(talrarelStyle.Text.Caption.TextColor);
                iconDropDown.IconBackgroundColor = Color.Transparent;
                iconDropDown.IconPadding = 0;
                iconDropDown.BackgroundColor = Color.Transparent;
                // The icon opens the picker the same platform-dependent way as a caption tap.
                iconDropDown.IconClicked += (a, c) =>
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        timepicker.HasFocus = true;
                    }
                    else
                    {
                        timepicker.Focus();
                    }
                };
                input.Children.Add(iconDropDown);
            }
        }
        /// <summary>
        /// Called when the base input gains focus.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        public virtual void Focused(object sender, FocusEventArgs e)
        {
            // Focus events are forwarded with this control, not the inner picker, as sender.
            if (FocusedEventHandler != null)
            {
                FocusedEventHandler.Invoke(this, e);
            }
        }
        /// <summary>
        /// Called when the base picker loses focus.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        public virtual void Unfocused(object sender, FocusEventArgs e)
        {
            if (UnfocusedEventHandler != null)
            {
                UnfocusedEventHandler.Invoke(this, e);
            }
        }
        /// <summary>
        /// Dismisses this instance.
        /// </summary>
        public void Dismiss()
        {
            // Passes dismissal to the inner picker's DismissPickerHandler listeners.
            timepicker.Dismiss();
        }
    }
}
