using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Wraps the platform TimePicker so that an empty value can be held in NullableTime while the
    /// base Time keeps its last non-null value.
    /// </summary>
    internal class talrarelBaseTimePicker : TimePicker
    {       
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        public event EventHandler DismissPickerHandler;
        /// <summary>
        /// Gets or sets the horizontal text alignment.
        /// </summary>
        /// <value>The horizontal text alignment.</value>
        public TextAlignment HorizontalTextAlignment { get; set; }
        /// <summary>
        /// Gets or sets the value of the input.
        /// </summary>
        /// <value>The value of the input.</value>
        public string InputValue { get; set; }
        /// <summary>
        /// Gets or sets the accessibility I.
        /// </summary>
        /// <value>The accessibility I.</value>
        public string AccessibilityID { get; set; }
        /// <summary>
        /// Registered with talrarelBaseDatePicker as its declaring type, so this property's owner
        /// differs from the class it is used on.
        /// </summary>
        private static readonly BindableProperty HasFocusedProperty =
            BindableProperty.Create("HasFocus", typeof(bool), typeof(talrarelBaseDatePicker), false, BindingMode.TwoWay);
        /// <value><c>true</c> if this instance has focus; otherwise, <c>false</c>.</value>
        internal bool HasFocus
        {
            get { return (bool)GetValue(HasFocusedProperty); }
            set { SetValue(HasFocusedProperty, value); }
        }
        public static readonly BindableProperty NullableTimeProperty =
            BindableProperty.Create("NullableTime", typeof(TimeSpan?),
                typeof(talrarelBaseTimePicker), null, BindingMode.TwoWay);
        /// <summary>
        /// Gets or sets the time of the nullable.
        /// </summary>
        /// <value>The time of the nullable.</value>
        public TimeSpan? NullableTime
        {
            get { return (TimeSpan?)GetValue(NullableTimeProperty); }
            set 
            {
                // Only a changed value is stored and copied to Time, so setting the same value
                // raises no property change.
                if (value != NullableTime)
                {
                    SetValue(NullableTimeProperty, value);
                    // Time is updated only when the new value is non-null; setting null leaves
                    // Time showing the previous time.
                    UpdateTime();
                }
            }
        }
        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create("Placeholder", typeof(string), typeof(talrarelBaseTimePicker), string.Empty);

        /// <summary>
        /// Gets or sets the placeholder.
        /// </summary>
        /// <value>The placeholder.</value>
        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }
        public static readonly BindableProperty PlaceholderTextColorProperty =
            BindableProperty.Create("PlaceholderTextColor", typeof(Color), typeof(talrarelBaseTimePicker), Color.Default);

        /// <summary>
        /// Gets or sets the color of the placeholder text.
        /// </summary>
        /// <value>The color of the placeholder text.</value>
        public Color PlaceholderTextColor
        {
            get { return (Color)GetValue(PlaceholderTextColorProperty); }
            set { SetValue(PlaceholderTextColorProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is border less.
        /// </summary>
        /// <value><c>true</c> if this instance is border less; otherwise, <c>false</c>.</value>
        public bool IsBorderLess { get; set; }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Reapplies NullableTime to Time after a new binding context, since a bound value may
            // arrive without going through the setter.
            UpdateTime();
        }
        /// <summary>
        /// Updates the time.
        /// </summary>
        private void UpdateTime()
        {
            // A null value leaves Time untouched, because TimeSpan cannot hold an empty value.
            if (NullableTime.HasValue)
            {
                Time = NullableTime.Value;                  
            }
            
        }
        /// <summary>
        /// Raises the value changed event.
        /// </summary>
        /// <param name="e">The <see cref="ValueChangedEventArgs"/> instance containing the event data.</param>
        internal void OnValueChanged(ValueChangedEventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Assigns the value.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        internal void AssignValue(string OldValue, string NewValue)
        {
            if (string.IsNullOrWhiteSpace(NewValue))
            {
                NullableTime = null;
                InputValue = "";
            }
            else
            {
                // The stored value comes from Time, not from NewValue, so the text is used only to
                // tell empty from non-empty.
                NullableTime = Time;
                // InputValue is the time rendered with the picker's Format, for example "14:30"
                // for a format of "HH:mm".
                InputValue = DateTime.Today.Add(Time).ToString(Format);
            }
            // Listeners get the raw text pair after NullableTime and InputValue are already
            // updated.
            OnValueChanged(new ValueChangedEventArgs() { oValue = OldValue, nValue = NewValue });
        }
        /// <summary>
        /// Dismisses this instance.
        /// </summary>
        public void Dismiss()
        {
            // Raised with null event data; only listeners on DismissPickerHandler act on it.
            DismissPickerHandler?.Invoke(this, null);
        }
    }
}
