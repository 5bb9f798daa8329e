/*
 * Wraps a platform text entry in a themed input control that adds a caption, an optional separate
 * border and per-type validation. Most public properties forward straight to the inner
 * talrarelBaseEntry. Text, TextColor, FontFamily and FontSize also keep bindable properties in
 * step, so both bindings and direct sets reach the entry. Choosing InputType picks the keyboard
 * and builds the textFormat string that the text-changed handler later applies. Each text change
 * runs through Changed, which checks the text against InputType, MinValue/MaxValue, DecimalPlaces
 * and MaxLength, refills the error list and raises ValueChanged. DecimalPlaces must be set before
 * InputType, because the format is built only when InputType is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using TALRAREL.Mobile.Interfaces;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Builds on talrarelBaseInput by putting the entry and a trailing icon into its input row.
    /// </summary>
    public class talrarelEntry : talrarelBaseInput
    {
        /// <summary>
        /// Chooses the keyboard in InputType and the checks in Changed; Text, PlainText and Url
        /// only change the keyboard and get no content check beyond MaxLength.
        /// </summary>
        public enum talrarelInputType
        {
            Text,
            Number,
            Currency,
            Email,
            Telephone,
            PlainText,
            Url
        }
        /// <summary>
        /// Inner entry that every forwarding property reads and writes; the bindable-property
        /// callbacks check it for null before using it.
        /// </summary>
        readonly talrarelBaseEntry entry;
        /// <summary>
        /// Two-way bindable text that defaults to empty; its change callback copies non-null values
        /// into the inner entry, so a null value leaves the entry's text as it was.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(talrarelEntry), "", BindingMode.TwoWay, null, OnTextChanged);

        static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (talrarelEntry)bindable;
            var entryInternal = control.entry;
            if (newValue != null && entryInternal != null)
            {
                entryInternal.Text = (string)newValue;
            }
        }
        /// <summary>
        /// The getter reads the bindable value, not the entry; the setter writes the entry first
        /// and then the property, whose callback writes the same string to the entry again.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                entry.Text = value;
                SetValue(TextProperty, value);
            }
        }

        public string Placeholder
        {
            get { return entry.Placeholder; }
            set
            {
                entry.Placeholder = value;
            }
        }

        public bool IsPassword
        {
            get { return entry.IsPassword; }
            set { entry.IsPassword = value; }
        }
        public bool IsSpellCheckEnabled
        {
            get { return entry.IsSpellCheckEnabled; }
            set { entry.IsSpellCheckEnabled = value; }
        }
        public bool IsTextPredictionEnabled
        {
            get { return entry.IsTextPredictionEnabled; }
            set { entry.IsTextPredictionEnabled = value; }
        }
        /// <summary>
        /// The getter reports only the inner entry. Enabling restores the themed default text color
        /// and re-attaches the caption tap recognizer; disabling switches to the themed disabled
        /// color and detaches it, so tapping the caption no longer focuses a disabled entry. The
        /// Contains checks keep the recognizer from being added twice or removed when it is absent.
        /// Each color change is skipped when its theme string is empty.
        /// </summary>
        public bool IsEnabled
        {
            get { return entry.IsEnabled; }
            set
            {
                entry.IsEnabled = value;
                if (value)
                {
                    if (string.IsNullOrEmpty(talrarelStyle.Input.DefaultValues.TextColor) == false)
                        TextColor = GetColor(talrarelStyle.Input.DefaultValues.TextColor);
                    if (captionTapped != null && CaptionLabelLayout.GestureRecognizers.Contains(captionTapped) == false)
                        CaptionLabelLayout.GestureRecognizers.Add(captionTapped);
                }
                else
                {
                    if (string.IsNullOrEmpty(talrarelStyle.Variables.Colors.DisabledText) == false)
                        TextColor = GetColor(talrarelStyle.Variables.Colors.DisabledText);
                    if (captionTapped != null && CaptionLabelLayout.GestureRecognizers.Contains(captionTapped) == true)
                        CaptionLabelLayout.GestureRecognizers.Remove(captionTapped);

                }
            }
        }
      
        /// <summary>
        /// Count of allowed fractional digits; 0 forbids any '.' or ',' in Number and Currency
        /// input. Setting InputType to Number or Currency replaces a value of 0 or less with the
        /// theme's DecimalPlaces when that is positive.
        /// </summary>
        short decimalPlaces;
        public short DecimalPlaces
        {
            get { return decimalPlaces; }
            set { decimalPlaces = value; }
        }

        /// <summary>
        /// Two-way bindable color kept in step with the entry through OnTextColorChanged; the
        /// getter below reads the entry rather than this property.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(talrarelEntry), Color.Default, BindingMode.TwoWay, null, OnTextColorChanged);

        static void OnTextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (talrarelEntry)bindable;
            var entryInternal = control.entry;
            if (newValue != null && entryInternal != null)
            {
                entryInternal.TextColor = (Color)newValue;
            }
        }
        public Color TextColor
        {
            get { return entry.TextColor; }
            set
            {
                entry.TextColor = value;
                SetValue(TextColorProperty, value);
            }
        }
        public Color PlaceHolderColor
        {
            get { return entry.PlaceholderColor; }
            set
            {
                entry.PlaceholderColor = value;
            }
        }

        /// <summary>
        /// Defaults to the stock Entry's font-family default.
        /// </summary>
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(talrarelEntry), Entry.FontFamilyProperty.DefaultValue, BindingMode.TwoWay, null, OnFontFamilyChanged);

        static void OnFontFamilyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (talrarelEntry)bindable;
            var entryInternal = control.entry;
            if (newValue != null && entryInternal != null)
            {
                entryInternal.FontFamily = (string)newValue;
            }
        }
        public string FontFamily
        {
            get
            {
                return entry.FontFamily;
            }
            set
            {
                // The supplied name is first mapped through Util.GetFontFamily; the mapped name,
                // not the raw one, is what the entry and the bindable property hold.
                string sValue = Utils.Util.GetFontFamily(value);
                entry.FontFamily = sValue;
                SetValue(FontFamilyProperty, sValue);
            }
        }

        /// <summary>
        /// Bindable font size with a default of 16; changes reach the entry through
        /// OnFontSizeChanged.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(talrarelEntry), Convert.ToDouble(16), BindingMode.TwoWay, null, OnFontSizeChanged);

        static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (talrarelEntry)bindable;
            var entryInternal = control.entry;
            if (newValue != null && entryInternal != null)
            {
                entryInternal.FontSize = (double)newValue;
            }
        }
        public double FontSize
        {
            get
            {
                return entry.FontSize;
            }
            set
            {
                entry.FontSize = value;
                SetValue(FontSizeProperty, value);
            }
        }
        talrarelInputType inputType;
        /// <summary>
        /// Setting this applies the keyboard at once and, for Number, Currency and Telephone,
        /// rebuilds textFormat; the other types leave textFormat as it was.
        /// </summary>
        public talrarelInputType InputType
        {
            get { return inputType; }
            set
            {
                inputType = value;
                switch (inputType)
                {
                    // Builds a composite format from the theme's number pattern, or '#' when there
                    // is none. Example: with no theme pattern, theme DecimalPlaces 2 and
                    // DecimalPlaces left at 0, decimalPlaces becomes 2 and textFormat "{0:#.##}";
                    // with DecimalPlaces set to 3 beforehand it stays 3 and gives "{0:#.###}".
                    case talrarelInputType.Number:
                        entry.Keyboard = Keyboard.Numeric;
                        string sFormat = "";
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Variables.Format.Number))
                        {
                            sFormat = Theme.talrarelStyle.Variables.Format.Number;
                        }
                        else
                        {
                            sFormat = "#";
                        }
                        if (Theme.talrarelStyle.Variables.Format.DecimalPlaces > 0)
                        {
                            if (decimalPlaces <= 0)
                            {
                                decimalPlaces = Theme.talrarelStyle.Variables.Format.DecimalPlaces;
                            }
                        }
                        if (decimalPlaces > 0)
                        {
                            textFormat = "{0:" + sFormat + "." + (new string('#', decimalPlaces)) + "}";
                        }
                        else
                        {
                            textFormat = "{0:" + sFormat + "}";
                        }
                        break;
                    // Same steps as Number, but the base pattern comes from the theme's Currency
                    // format.
                    case talrarelInputType.Currency:
                        entry.Keyboard = Keyboard.Numeric;
                        sFormat = "";
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Variables.Format.Currency))
                        {
                            sFormat = Theme.talrarelStyle.Variables.Format.Currency;
                        }
                        else
                        {
                            sFormat = "#";
                        }
                        if (Theme.talrarelStyle.Variables.Format.DecimalPlaces > 0)
                        {
                            if (decimalPlaces <= 0)
                            {
                                decimalPlaces = Theme.talrarelStyle.Variables.Format.DecimalPlaces;
                            }
                        }
                        if (decimalPlaces > 0)
                        {
                            textFormat = "{0:" + sFormat + "." + (new string('#', decimalPlaces)) + "}";
                        }
                        else
                        {
                            textFormat = "{0:" + sFormat + "}";
                        }
                        break;

                    case talrarelInputType.Email:
                        entry.Keyboard = Keyboard.Email;
                        break;
                    // Uses the theme's PhoneNumber pattern when it is set, otherwise "{0:(###)
                    // ###-####}".
                    case talrarelInputType.Telephone:
                        entry.Keyboard = Keyboard.Telephone;
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Variables.Format.PhoneNumber))
                        {
                            textFormat = "{0:" + Theme.talrarelStyle.Variables.Format.PhoneNumber;
                        }
                        else
                        {
                            textFormat = "{0:(###) ###-####}";
                        }
                        break;
                    case talrarelInputType.Text:
                        entry.Keyboard = Keyboard.Default;
                        break;
                    case talrarelInputType.PlainText:
                        entry.Keyboard = Keyboard.Plain;
                        break;
                    case talrarelInputType.Url:
                        entry.Keyboard = Keyboard.Url;
                        break;
                }
            }
        }


        public TextAlignment HorizontalTextAlignment
        {
            get { return entry.HorizontalTextAlignment; }
            set
            {
                entry.HorizontalTextAlignment = value;
            }
        }
        /// <summary>
        /// Range checking runs only when MinValue or MaxValue is not zero; with both at 0 every
        /// parsed number passes.
        /// </summary>
        public double MinValue { get; set; }
        /// <summary>
        /// Both bounds are inclusive and are applied together once either one is non-zero, so
        /// MaxValue must be set whenever MinValue is; for example, MinValue 5 with MaxValue 0
        /// rejects every number.
        /// </summary>
        public double MaxValue { get; set; }
        /// <summary>
        /// Checked in Changed for every input type; a value of 0 or less turns the length check
        /// off.
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// Setting true removes every border: the entry draws none and the separate box border is
        /// hidden. Setting false decides by BorderType: Standard uses the entry's own border, and
        /// any other type makes the entry borderless and shows the box border instead.
        /// </summary>
        public Boolean IsBorderLess
        {
            set
            {
                if(value)
                {
                    entry.IsBorderLess = true;
                    boxViewInputBorder.IsVisible = false;
                }
                else
                {
                    if(BorderType == BorderTypes.Standard)
                    {
                        entry.IsBorderLess = false;
                        boxViewInputBorder.IsVisible = false;
                    }
                    else
                    {
                        entry.IsBorderLess = true;
                        boxViewInputBorder.IsVisible = true;
                    }

                }
            }
            // Reports true only in the fully borderless state, so the separate-border state (entry
            // borderless, box visible) reads as false.
            get { return entry.IsBorderLess && !boxViewInputBorder.IsVisible; }
        }
        public Utils.BorderTypes BorderType
        {
            set
            {
                borderType = value;
                // Re-runs the IsBorderLess setter with its current state so the new border type
                // takes effect. A bordered control switches between the entry's own border
                // (Standard) and the box border, while a borderless one stays borderless.
                IsBorderLess = IsBorderLess;
            }
            get { return borderType; }
        }

        public string AccessibilityID
        {
            get { return entry.AccessibilityID; }
            set { entry.AccessibilityID = value; }
        }
        BorderTypes borderType;

        /// <summary>
        /// Kept in a field so IsEnabled can detach and re-attach the same recognizer.
        /// </summary>
        TapGestureRecognizer captionTapped;

        talrarelIcon iconDropDown;

        /// <summary>
        /// Composite format applied to valid Number, Currency and Telephone text in Changed; it
        /// stays empty until InputType sets it.
        /// </summary>
        string textFormat = "";
        public event EventHandler Completed;
        /// <summary>
        /// Creates the entry first, because the theme-driven BorderType and HorizontalTextAlignment
        /// below write through to it. The entry's focus events are re-raised as base-input events,
        /// and Completed is routed through OnCompleted.
        /// </summary>
        public talrarelEntry()
        {
            //Set Entry

            entry = new talrarelBaseEntry();

            entry.VerticalOptions = LayoutOptions.Center;
            entry.Focused += (o, e) =>
            {
                RaiseEvent(o, e, talrarelBaseInputEvents.Focused);
            };
            entry.Unfocused += (o, e) =>
            {
                RaiseEvent(o, e, talrarelBaseInputEvents.Unfocused);
            };
            entry.TextChanged += Changed;
            entry.Completed += (o, e) =>
            {
                OnCompleted(this, e);
            };
            input.Orientation = StackOrientation.Vertical;

            // Theme defaults apply only when theming is on and the value is not blank;
            // Util.GetEnum turns the strings into enum values.
            if(talrarelConfigurations.ApplyTheme)
            {
                if (string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.BorderType) == false)
                {
                    BorderType = Utils.Util.GetEnum<BorderTypes>(talrarelStyle.Input.DefaultValues.BorderType);
                }
                if (string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.HorizontalTextAlignment) == false)
                {
                    HorizontalTextAlignment = Utils.Util.GetEnum<TextAlignment>(talrarelStyle.Input.DefaultValues.HorizontalTextAlignment);
                }
            }



            //Entry

            entry.IsEnabled = !RenderAsReadOnly;

            input.Children.Add(entry);
            // Lets the entry, the first child added, take the width the icon leaves over.
            input.Children[0].HorizontalOptions = LayoutOptions.FillAndExpand;

            // The drop-down icon is fully transparent, so it reserves space at the end of the row
            // without being seen.
            iconDropDown = new talrarelIcon("FontAwesome.otf")
            {
                Icon = IconSet.md_Arrow_Drop_Down,
                IconColor = Color.Transparent,
                IconBackgroundColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                IconPadding = 0,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            input.Children.Add(iconDropDown);

            //Caption
            captionTapped = new TapGestureRecognizer();
            // Tapping the caption moves focus to the entry.
            captionTapped.Tapped += (a, c) =>
            {
                entry.Focus();
            };
            CaptionLabelLayout.GestureRecognizers.Add(captionTapped);
        }

        /// <summary>
        /// On Android the keyboard is dismissed through the registered
        /// IForceKeyboardDismissalService before Completed is raised. The event's sender is this
        /// control, not the inner entry.
        /// </summary>
        internal virtual void OnCompleted(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
            }
            if (Completed != null)
                Completed(this, e);
        }
        /// <summary>
        /// Handles every text change in the inner entry. Null old or new text becomes empty in the
        /// ValueChanged args, and the error list is cleared so it describes only the current text.
        /// The raw text is copied to inputValue and Text first. If any check fails, inputValue is
        /// replaced by the marker "~INVALID~" while Text keeps what was typed. ValueChanged is
        /// raised last, whatever the outcome.
        /// </summary>
        void Changed(object sender, TextChangedEventArgs e)
        {
            ValueChangedEventArgs evargs = new ValueChangedEventArgs();
            evargs.oValue = e.OldTextValue == null ? "" : e.OldTextValue;
            evargs.nValue = e.NewTextValue == null ? "" : e.NewTextValue;
            errorMessages.Clear();
            bool IsValid = true;
            this.inputValue = entry.Text;
            this.Text = entry.Text;
            switch (this.InputType)
            {
                case talrarelInputType.Number:
                case talrarelInputType.Currency:
                    // Blank input skips all numeric checks.
                    if (string.IsNullOrWhiteSpace(e.NewTextValue) == false)
                    {
                        Double ares;
                        IsValid = Double.TryParse(e.NewTextValue, out ares);
                        if (IsValid)
                        {
                            //Validate MinMax
                            if (MinValue != 0 || MaxValue != 0)
                            {
                                // A value outside [MinValue, MaxValue] adds the range message, and
                                // the break leaves the whole switch, skipping the decimal checks
                                // and formatting; the MaxLength check after the switch still runs.
                                // Example: with range 0-100, "150" fails with "<Caption>: valid
                                // range is 0 - 100".
                                if (ares < MinValue || ares > MaxValue)
                                {
                                    IsValid = false;
                                    errorMessages.Add(this.Caption + ": valid range is " + this.MinValue.ToString() + " - " + this.MaxValue.ToString());
                                    break;
                                }
                            }
                        }
                        // With no decimals allowed, any '.' or ',' fails; for example, "12.5" adds
                        // "<Caption> cannot have decimals."
                        if (decimalPlaces == 0)
                        {
                            IsValid = !e.NewTextValue.Contains(".") && !e.NewTextValue.Contains(",");
                            if (!IsValid)
                            {
                                errorMessages.Add(this.Caption + " cannot have decimals.");
                            }
                        }
                        else
                        {
                            string sValidate = e.NewTextValue;

                            // A lone separator ("." or ",") adds the invalid-number message and
                            // leaves the switch.
                            if ((sValidate.Contains(".") && sValidate.IndexOf(".") == 0) || (sValidate.Contains(",") && sValidate.IndexOf(",") == 0))
                            {
                                //to handle '.' or ','
                                if (sValidate.Length == 1)
                                {
                                    errorMessages.Add(this.Caption + " has invalid Number");
                                    break;
                                }
                            }
                            // Pads partial input so the decimal check sees a complete number:
                            // "230." becomes "230.0" and ".39" becomes "0.39". Only sValidate
                            // changes; the entry keeps the typed text.
                            if ((sValidate.Contains(".") && sValidate.LastIndexOf(".") == sValidate.Length - 1) || (sValidate.Contains(",") && sValidate.LastIndexOf(",") == sValidate.Length - 1))
                            {
                                //to handle 230.'
                                sValidate = sValidate + "0";
                            }
                            else if (sValidate.IndexOf(".") == 0 || sValidate.IndexOf(",") == 0)
                            {
                                //to handle '.39'
                                if (sValidate.Length > 1)
                                {
                                    sValidate = "0" + sValidate;
                                }
                            }
                            // Util.IsDecimalNumberValid gets the allowed digit count as a string;
                            // a failure adds the "cannot have more than N decimals" message.
                            IsValid = (Util.IsDecimalNumberValid(sValidate, decimalPlaces.ToString()));
                            if (!IsValid)
                            {
                                errorMessages.Add(this.Caption + " cannot have more than " + decimalPlaces.ToString() + " decimals.");
                            }
                        }
                        if (IsValid)
                        {
                            // Valid numeric text is rewritten through textFormat. When the result
                            // differs, writing entry.Text raises TextChanged, so this handler runs
                            // again on the rewritten text.
                            entry.Text = string.Format(textFormat, entry.Text);
                        }
                    }
                    break;
                case talrarelInputType.Email:
                    if (string.IsNullOrWhiteSpace(e.NewTextValue) == false)
                    {
                        // Non-blank text must pass Util.IsEmailValid; a blank email adds no error.
                        if(Util.IsEmailValid(e.NewTextValue) == false)
                        {
                            IsValid = false;
                            errorMessages.Add(this.Caption + " has invalid email id.");
                        }
                    }
                    break;
                case talrarelInputType.Telephone:
                    if (string.IsNullOrWhiteSpace(e.NewTextValue) == false)
                    {
                        // Rejected outright when a '+' appears anywhere but first, or when the
                        // length is 6 or less or over 20; otherwise Util.IsPhoneValid decides.
                        // Example: "555-1234" (8 characters, no '+') goes to IsPhoneValid, while
                        // "12345" fails on length.
                        IsValid = ((e.NewTextValue.IndexOf('+') > 0) || (e.NewTextValue.Length <= 6) || (e.NewTextValue.Length > 20)) ? false : Util.IsPhoneValid(e.NewTextValue);
                        if (IsValid)
                        {
                            entry.Text = string.Format(textFormat, entry.Text);
                        }
                        else
                        {
                            errorMessages.Add(this.Caption + " has invalid phone number.");
                        }
                    }
                    break;
            }
            // Applies to every input type and counts the raw typed text; for example, MaxLength 5
            // with "123456" fails.
            if (MaxLength > 0)
                if (inputValue != null && inputValue.Length > MaxLength)
                {
                    IsValid = false;
                    errorMessages.Add(this.Caption + " cannot have more than " + MaxLength.ToString() + " characters.");
                }
            if (!IsValid)
            {
                inputValue = "~INVALID~";
            }
            // Raised with the inner entry as sender, after inputValue and the error list are
            // final, so handlers see the outcome of this change.
            RaiseEvent(sender, evargs, talrarelBaseInputEvents.ValueChanged);
        }
    }
}
