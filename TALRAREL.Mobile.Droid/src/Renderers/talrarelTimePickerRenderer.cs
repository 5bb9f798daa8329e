/*
 * Replaces the Android time picker rendering with a tappable text field that opens a 12-hour
 * TimePickerDialog and shows either the placeholder or a formatted time such as "2:05 PM".
 * OnElementChanged applies every style setter once, and OnElementPropertyChanged reapplies only
 * the setter for the property that changed. The dialog's time-set callback writes the chosen time
 * back to the element's NullableTime, Time and InputValue. It then reports the old and new display
 * text through AssignValue. FormatSelectedTime leaves its result in shared fields that its callers
 * read right after calling it.
 */
[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelBaseTimePicker), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelTimePickerRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    using System;
    using TALRAREL.Mobile.Controls;
    using Xamarin.Forms;
    using Android.OS;
    using Android.Content;
    using Android.App;
    using Android.Widget;
    using View = Android.Views.View;
    using Xamarin.Forms.Platform.Android;
    using Android.Media;
    using Android.Graphics;
    using System.ComponentModel;
    using TimePicker = Controls.talrarelBaseTimePicker;
    using TALRAREL.Mobile.Utils;
    using static TALRAREL.Mobile.Utils.Theme;

    public class talrarelTimePickerRenderer : Xamarin.Forms.Platform.Android.TimePickerRenderer
    {
        /// <summary>
        /// A new dialog is stored here on every ShowTimePicker call; OnDismiss closes whichever
        /// dialog was created last.
        /// </summary>
        Android.App.TimePickerDialog dialogTimePicker;
        /// <summary>
        /// Display text before and after a selection, both passed to AssignValue; a blank previous
        /// text becomes "".
        /// </summary>
        string sOldTime = "";
        string sNewTime = "";

        /// <summary>
        /// Output fields of FormatSelectedTime, read by the caller immediately after each call
        /// rather than returned.
        /// </summary>
        string selectedTime, selectedHours, selectedMinutes;
        Android.Content.Context context;

        public talrarelTimePickerRenderer(Android.Content.Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.TimePicker> e)
        {
            base.OnElementChanged(e);

            var element = this.Element as TimePicker;

            // Nothing is wired when there is no native control or the element is being removed.
            if (this.Control == null || e.NewElement == null)
            {
                return;
            }

            // Tapping the field opens the dialog; a HasFocus change opens it as well.
            this.Control.Click += OnPickerClick;

            if (element != null)
            {
                SetFontSize(element);
                SetHorizontalTextAlignment(element);
                SetNullableText(element);
                SetPlaceholder(element);
                SetPlaceholderTextColor(element);
                SetTextColor(element);
                SetFontFamily(element);
                // A borderless element drops the Android background, which removes the default
                // underline.
                if (element.IsBorderLess)
                {
                    Control.Background = null;
                }

                // Lets the element close an open dialog from outside through DismissPickerHandler.
                element.DismissPickerHandler += (sender, e1) => OnDismiss();
                if (Control != null && !string.IsNullOrEmpty(((TimePicker)e.NewElement).AccessibilityID))
                {
                    Control.ContentDescription = ((TimePicker)e.NewElement).AccessibilityID;
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var element = this.Element as TimePicker;

            if (e.PropertyName == "FontSize")
            {
                SetFontSize(element);
            }

            if (e.PropertyName == "HorizontalTextAlignment")
            {
                SetHorizontalTextAlignment(element);
            }
            if (e.PropertyName == "NullableTime" || e.PropertyName == "Time")
            {
                SetNullableText(element);
            }
            if (e.PropertyName == "Placeholder")
            {
                SetPlaceholder(element);
            }
            if (e.PropertyName == "PlaceholderTextColor")
            {
                SetPlaceholderTextColor(element);
            }
            if (e.PropertyName == "FontFamily")
            {
                SetFontFamily(element);
            }
            if (e.PropertyName == "TextColor")
            {
                SetTextColor(element);
            }
            // Only gaining focus opens the dialog; losing focus does nothing here.
            if (e.PropertyName == "HasFocus")
            {
                if (element.HasFocus)
                    ShowTimePicker();
            }
            // The accessibility ID is reapplied on every property change, not only when it
            // changes.
            if (Control != null && !string.IsNullOrEmpty(((TimePicker)sender).AccessibilityID))
            {
                Control.ContentDescription = ((TimePicker)sender).AccessibilityID;
            }
        }

        private void OnPickerClick(object sender, EventArgs e)
        {
            ShowTimePicker();
        }

        private void ShowTimePicker()
        {
            // The dialog is rebuilt each time so that it opens on the element's current Time
            // value.
            CreateTimePickerDialog();
            dialogTimePicker.Show();
        }

        private void CreateTimePickerDialog()
        {
            var picker = (TimePicker)Element;
            // The last constructor argument false makes the dialog use 12-hour mode, matching the
            // AM/PM text that FormatSelectedTime produces.
            dialogTimePicker = new TimePickerDialog(this.Context, (object o, TimePickerDialog.TimeSetEventArgs oe) =>
            {
                // The old text is captured before Control.Text is overwritten below, so
                // AssignValue can compare the two.
                sOldTime = (string.IsNullOrWhiteSpace(Control.Text)) ? "" : Control.Text;
                // Both time properties get the same value with seconds zeroed; InputValue then
                // holds the TimeSpan text, for example 14:30 becomes "14:30:00".
                picker.NullableTime = new TimeSpan(oe.HourOfDay, oe.Minute, 0);
                picker.Time = new TimeSpan(oe.HourOfDay, oe.Minute, 0);
                picker.InputValue = picker.Time.ToString();
                FormatSelectedTime(oe.HourOfDay, oe.Minute);
                Control.Text = selectedTime;
                sNewTime = Control.Text;
                // On a first pick from an empty field this receives "" and, for 14:30, "2:30 PM".
                picker.AssignValue(sOldTime, sNewTime);
                // The dismiss handler is attached only after a time has been set, so
                // Element.Unfocus runs when a dialog that produced a selection closes.
                dialogTimePicker.DismissEvent += Dialog_DismissEvent;
            }, picker.Time.Hours, picker.Time.Minutes, false);
        }
        void OnDismissRequested(object sender, EventArgs e)
        {
            OnDismiss();
        }
        void OnDismiss()
        {
            // Safe to call before any dialog exists or after the control is gone; it then does
            // nothing.
            if (Control != null && dialogTimePicker != null)
                dialogTimePicker.Dismiss();
        }
        void Dialog_DismissEvent(object sender, EventArgs e)
        {
            Element.Unfocus();
        }

        /// <summary>
        /// Converts 24-hour values to 12-hour text, for example (0, 5) gives "12:05 AM", (12, 0)
        /// gives "12:00 PM" and (23, 45) gives "11:45 PM".
        /// </summary>
        private void FormatSelectedTime(int hours, int mins)
        {
            string sAMPM = "";
            selectedHours = "0";
            selectedMinutes = "0";
            // Hours 13 to 23 lose 12 and become PM, 0 becomes 12 AM, 12 stays 12 PM, and 1 to 11
            // stay as they are with AM.
            if (hours > 12)
            {
                selectedHours = (hours - 12).ToString();
                sAMPM = "PM";
            }
            else
            if (hours == 0)
            {
                selectedHours = (hours + 12).ToString();
                sAMPM = "AM";
            }
            else
            if (hours == 12)
            {
                sAMPM = "PM";
                selectedHours = hours.ToString();
            }
            else
            {
                sAMPM = "AM";
                selectedHours = hours.ToString();
            }
            // Minutes below 10 get a leading zero, so 7 becomes "07"; hours are never padded.
            if (mins < 10)
            {
                selectedMinutes = "0" + mins.ToString();
            }
            else
                selectedMinutes = mins.ToString();

            selectedTime = selectedHours + ":" + selectedMinutes + " " + sAMPM;
        }
        void SetFontSize(TimePicker element)
        {
            if (element != null)
            {
                // A font size of zero or less keeps the native default size.
                if (element.FontSize > 0)
                {
                    Control.TextSize = (float)element.FontSize;
                }
            }
        }
        void SetHorizontalTextAlignment(TimePicker element)
        {
            if (element != null)
            {
                switch (element.HorizontalTextAlignment)
                {
                    case Xamarin.Forms.TextAlignment.Start:
                        Control.Gravity = Android.Views.GravityFlags.Start;
                        break;
                    case Xamarin.Forms.TextAlignment.Center:
                        Control.Gravity = Android.Views.GravityFlags.CenterHorizontal;
                        break;
                    case Xamarin.Forms.TextAlignment.End:
                        Control.Gravity = Android.Views.GravityFlags.End;
                        break;
                }
            }
        }
        void SetNullableText(TimePicker element)
        {
            if (element != null)
            {
                // A null NullableTime shows the placeholder as the actual text, not only as the
                // hint, so the field looks empty until a time is chosen.
                if (element.NullableTime == null)
                {
                    Control.Text = element.Placeholder;
                }
                else
                {
                    // The text is always computed from the element's current Time value.
                    FormatSelectedTime(element.Time.Hours, element.Time.Minutes);
                    Control.Text = selectedTime;
                }
            }
        }
        void SetPlaceholder(TimePicker element)
        {
            if (element != null)
            {
                Control.Hint = element.Placeholder;
            }
        }

        void SetPlaceholderTextColor(TimePicker element)
        {
            if (element != null)
            {
                // A Default colour leaves the native hint colour unchanged.
                if (element.PlaceholderTextColor != Xamarin.Forms.Color.Default)
                {
                    Control.SetHintTextColor(element.PlaceholderTextColor.ToAndroid());
                }
            }
        }

        void SetFontFamily(TimePicker element)
        {
            // The font family is used as a path into the app's assets; if loading fails the
            // exception is swallowed and the current typeface stays.
            var fontFamily = element.FontFamily;

            if (!string.IsNullOrEmpty(fontFamily))
            {
                try
                {
                    var font = Typeface.CreateFromAsset(context.Assets, fontFamily);
                    if (font != null)
                    {
                        Control.Typeface = font;
                    }
                }
                catch
                { }
            }
        }

        void SetTextColor(TimePicker element)
        {
            if (element != null)
            {
                // A disabled element uses the theme's DisabledText colour when that entry is
                // non-empty; otherwise the previous text colour is kept.
                if (element.IsEnabled)
                {
                    Control.SetTextColor(element.TextColor.ToAndroid());
                }
                else
                {
                    if (!string.IsNullOrEmpty(talrarelStyle.Variables.Colors.DisabledText))
                        Control.SetTextColor(Theme.GetColor(talrarelStyle.Variables.Colors.DisabledText).ToAndroid());
                }
            }
        }
    }
}
