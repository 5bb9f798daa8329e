/*
 * Extends the Xamarin.Forms DatePicker with a nullable date, placeholder settings and a text copy
 * of the chosen value, formatted as month/day/year by default. Callers pass the old and new text
 * to AssignValue, which clears or fills NullableDate and InputValue from the picker's own Date and
 * then raises ValueChanged. Dismiss raises DismissPickerHandler to tell subscribers the picker
 * should close.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TALRAREL.Mobile.Controls
{
    #region Class Internal

    internal class talrarelBaseDatePicker : DatePicker
    {
        #region Constructors

        public talrarelBaseDatePicker()
        {
            // Format sets the picker's display pattern and is also the pattern AssignValue uses to
            // build InputValue, so changing it changes both.
            Format = "MM/dd/yyyy";
        }
        #endregion Constructors

        public TextAlignment HorizontalTextAlignment { get; set; }

        /// <summary>
        /// Set here only by AssignValue: an empty string after a clear, otherwise the formatted
        /// Date.
        /// </summary>
        public string InputValue { get; set; }

        #region Events
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        /// <summary>
        /// Dismiss raises this with null event arguments, so handlers must not read them.
        /// </summary>
        public event EventHandler DismissPickerHandler;
        #endregion

        #region Properties

        /// <summary>
        /// Two-way bindable focus flag that defaults to false; the field is private, so only this
        /// class can reach it.
        /// </summary>
        private static readonly BindableProperty HasFocusedProperty = BindableProperty.Create("HasFocus", typeof(bool), typeof(talrarelBaseDatePicker), false, BindingMode.TwoWay);

        internal bool HasFocus
        {
            get
            {
                return (bool)GetValue(HasFocusedProperty);
            }
            set
            {
                SetValue(HasFocusedProperty, value);
            }
        }

        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create("NullableDate", typeof(DateTime?), typeof(talrarelBaseDatePicker), default(DateTime?), BindingMode.TwoWay);

        /// <summary>
        /// Null means no date chosen, while the inherited Date stays non-nullable and still holds a
        /// value.
        /// </summary>
        public DateTime? NullableDate
        {
            get
            {
                return (DateTime?)GetValue(NullableDateProperty);
            }
            set
            {
                // Skips SetValue when the value is unchanged.
                if (value != NullableDate)
                {
                    SetValue(NullableDateProperty, value);
                }
            }
        }

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(talrarelBaseDatePicker), string.Empty, BindingMode.OneWay);
        public string Placeholder
        {
            get
            {
                return (string)GetValue(PlaceholderProperty);
            }
            set
            {
                SetValue(PlaceholderProperty, value);
            }
        }

        public static readonly BindableProperty PlaceholderTextColorProperty = BindableProperty.Create("PlaceholderTextColor", typeof(Color), typeof(talrarelBaseDatePicker), Color.Default, BindingMode.OneWay);
        public Color PlaceholderTextColor
        {
            get
            {
                return (Color)GetValue(PlaceholderTextColorProperty);
            }
            set
            {
                SetValue(PlaceholderTextColorProperty, value);
            }
        }

        public bool IsBorderLess { get; set; }
        public bool HideClearButton { get; set; }
        #endregion Properties

        public string AccessibilityID { get; set; }
        #region Internal Methods

        internal void OnValueChanged(ValueChangedEventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Only whether NewValue is blank matters; its text is never parsed. For a blank NewValue
        /// the date is cleared; for any other NewValue the current Date is copied and formatted,
        /// e.g. with the default Format, InputValue gets a two-digit month, two-digit day and
        /// four-digit year.
        /// </summary>
        internal void AssignValue(string OldValue, string NewValue)
        {
            if (string.IsNullOrWhiteSpace(NewValue))
            {
                NullableDate = null;
                InputValue = "";
            }
            else
            {
                NullableDate = Date;
                InputValue = Date.ToString(Format);
            }
            // Raised in both branches with the caller's strings, not with the formatted date.
            OnValueChanged(new ValueChangedEventArgs { oValue = OldValue, nValue = NewValue });
        }

        #endregion Internal Methods

        public void Dismiss()
        {
            DismissPickerHandler?.Invoke(this, null);
        }
    }
    #endregion Class Internal
}
