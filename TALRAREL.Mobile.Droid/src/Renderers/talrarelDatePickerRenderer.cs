/*
 * Renders the date picker as a read-only EditText that shows the date as formatted text, or the
 * placeholder when there is no date. A DatePickerDialog opens on click, on native focus, or when
 * the element's HasFocus turns true. Done writes the picked date through SetDate and then reports
 * the old and new text with AssignValue. Clear shows the placeholder and reports an empty new
 * value. SetDate fills sOldDate and sNewDate, and the Done and Clear buttons read them, so SetDate
 * has to run before each AssignValue.
 */
using System;
using System.ComponentModel;

using Android.App;
using Android.Text;
using Android.Graphics;
using Android.Views;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Controls;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelBaseDatePicker), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelDatePickerRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelDatePickerRenderer : DatePickerRenderer
    {
        /// <summary>
        /// The dialog from the latest ShowDatePicker call. The date-set callback and Dispose set it
        /// back to null, and OnDismiss uses it to close an open dialog.
        /// </summary>
        DatePickerDialog dialogDatePicker;

        Android.Content.Context context;
        /// <summary>
        /// The shown text before the last change. It is "" when the text was empty, whitespace or
        /// the placeholder.
        /// </summary>
        string sOldDate = "";
        /// <summary>
        /// The text for the last date written by SetDate. Clear sets it to "".
        /// </summary>
        string sNewDate = "";

        public talrarelDatePickerRenderer(Android.Content.Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);

            talrarelBaseDatePicker element = this.Element as talrarelBaseDatePicker;

            // Replaces the base renderer's native control with a plain EditText, so this renderer
            // formats and shows the date text itself.
            SetNativeControl(new Android.Widget.EditText(context));

            // Nothing more is set up when the renderer is being detached and there is no new
            // element.
            if (Control == null || e.NewElement == null)
            {
                return;
            }

            Control.Click += OnPickerClick;
            Control.Text = element.Date.ToString(element.Format);

            // With no key listener the keyboard cannot edit the text, so it changes only through
            // the dialog or the setters below.
            Control.KeyListener = null;
            Control.FocusChange += OnPickerFocusChange;
            Control.Enabled = element.IsEnabled;

            if (element != null)
            {
                SetFontSize(element);
                SetHorizontalTextAlignment(element);
                SetNullableText(element);
                SetPlaceholder(element);
                SetPlaceholderTextColor(element);
                SetTextColor(element);
                SetFontFamily(element);

                // Removing the background drops the EditText's default drawn border.
                if (((talrarelBaseDatePicker)e.NewElement).IsBorderLess)
                {
                    Control.Background = null;
                }

                (element).DismissPickerHandler += (s, e1) => OnDismiss();
            }

            if (Control != null && !string.IsNullOrEmpty(((talrarelBaseDatePicker)e.NewElement).AccessibilityID))
            {
                Control.ContentDescription = ((talrarelBaseDatePicker)e.NewElement).AccessibilityID;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            talrarelBaseDatePicker element = this.Element as talrarelBaseDatePicker;

            // A new date or format re-renders the text through SetDate, which also updates
            // sOldDate and sNewDate.
            if (e.PropertyName == DatePicker.DateProperty.PropertyName ||
                e.PropertyName == DatePicker.FormatProperty.PropertyName)
            {
                SetDate(element.Date);
            }
            if (e.PropertyName == talrarelBaseDatePicker.FontSizeProperty.PropertyName)
            {
                SetFontSize(element);
            }
            if (e.PropertyName == "HorizontalTextAlignment")
            {
                SetHorizontalTextAlignment(element);
            }
            if (e.PropertyName == talrarelBaseDatePicker.NullableDateProperty.PropertyName)
            {
                SetNullableText(element);
            }
            if (e.PropertyName == talrarelBaseDatePicker.PlaceholderProperty.PropertyName)
            {
                SetPlaceholder(element);
            }
            if (e.PropertyName == talrarelBaseDatePicker.PlaceholderTextColorProperty.PropertyName)
            {
                SetPlaceholderTextColor(element);
            }
            if (e.PropertyName == talrarelBaseDatePicker.FontFamilyProperty.PropertyName)
            {
                SetFontFamily(element);
            }
            if (e.PropertyName == talrarelBaseDatePicker.TextColorProperty.PropertyName)
            {
                SetTextColor(element);
            }
            // Shared code can open the picker by setting HasFocus to true. Setting it to false
            // does not close the dialog.
            if (e.PropertyName == "HasFocus" && element.HasFocus)
            {
                ShowDatePicker();
            }
            // set accessibility id if present
            if (Control != null && !string.IsNullOrEmpty(((talrarelBaseDatePicker)sender).AccessibilityID))
            {
                Control.ContentDescription = ((talrarelBaseDatePicker)sender).AccessibilityID;
            }
        }

        void OnPickerClick(object sender, EventArgs e)
        {
            ShowDatePicker();                        
        }

        /// <summary>
        /// Builds a new dialog every time, starting at the element's current Date.
        /// </summary>
        void ShowDatePicker()
        {
            talrarelBaseDatePicker element = (talrarelBaseDatePicker)this.Element;
            var showDate = element.Date;

            // Android's date picker counts months from 0 while DateTime counts from 1, so March
            // (Month 3) is passed as 2.
            CreateDatePickerDialog(showDate.Year, showDate.Month - 1, showDate.Day);
            dialogDatePicker.Show();
        }

        void CreateDatePickerDialog(int year, int month, int day)
        {
            talrarelBaseDatePicker element = this.Element as talrarelBaseDatePicker;
            // The date-set callback gives up focus on both the element and the native control,
            // then drops the dialog reference.
            dialogDatePicker = new DatePickerDialog(Context, (o, e) =>
            {
                ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedProperty, false);
                Control.ClearFocus();

                dialogDatePicker = null;
            }, year, month, day);


            // Minimum and maximum dates are written in this yyyy-MM-dd pattern and parsed back
            // into Java dates. Their Time, in milliseconds, bounds the picker. The parser uses the
            // device's default time zone, so each bound is that day's midnight local time.
            var format = new Java.Text.SimpleDateFormat("yyyy-MM-dd");

            // set maximum and minimum date
            var minDate = format.Parse(element.MinimumDate.ToString("yyyy-MM-dd"));
            var maxDate = format.Parse(element.MaximumDate.ToString("yyyy-MM-dd"));
            dialogDatePicker.DatePicker.MinDate = minDate.Time;
            dialogDatePicker.DatePicker.MaxDate = maxDate.Time;

            // set buttons
            dialogDatePicker.SetButton("Done", (sender, e) =>
            {
                // set selected date
                SetDate(dialogDatePicker.DatePicker.DateTime);
                // SetDate has just filled sOldDate and sNewDate. If the picked date gives the text
                // already shown, sOldDate keeps its earlier value.
                element.AssignValue(sOldDate, sNewDate);

                // Clearing HasFocus lets a later change back to true open the picker again.
                if (element != null && element.HasFocus)
                {
                    element.HasFocus = false;
                }
            });
            // Cancel leaves the date and text unchanged and only resets HasFocus.
            dialogDatePicker.SetButton2("Cancel", (sender, e) =>
            {
                if (element != null && element.HasFocus)
                {
                    element.HasFocus = false;
                }
            });

            // set clear button action if clear button visible
            if (element.HideClearButton == false)
            {
                // Clear puts the placeholder in the text and reports the previous text as old and
                // "" as new. element.Date itself is not changed.
                dialogDatePicker.SetButton3("Clear", (sender, e) =>
                {
                    sOldDate = Control.Text;
                    if (Control.Text == element.Placeholder)
                    {
                        sOldDate = "";
                    }
                    Control.Text = element.Placeholder;

                    sNewDate = "";
                    element.AssignValue(sOldDate, sNewDate);

                    if (element != null && element.HasFocus)
                    {
                        element.HasFocus = false;
                    }
                });
            }
        }

        /// <summary>
        /// Runs when the element raises DismissPickerHandler and closes the dialog if one is open.
        /// </summary>
        void OnDismiss()
        {
            if (Control != null && dialogDatePicker != null)
            {
                dialogDatePicker.Dismiss();
            }
        }

        /// <summary>
        /// Detaches the click and focus handlers and releases any open dialog before the base
        /// renderer disposes the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            if (Control != null)
            {
                Control.Click -= OnPickerClick;
                Control.FocusChange -= OnPickerFocusChange;

                if (dialogDatePicker != null)
                {
                    dialogDatePicker.Hide();
                    dialogDatePicker.Dispose();
                    dialogDatePicker = null;
                }
            }

            base.Dispose(disposing);
        }

        //--------------------
        // HELPER
        //--------------------
        void SetDate(DateTime date)
        {
            // Example: with Format "dd/MM" and the placeholder shown, picking 5 June gives
            // sNewDate "05/06" and sOldDate "". The text is set before element.Date, so the
            // DateProperty change that follows runs SetDate again. That second run finds the text
            // already equal, which stops the loop.
            talrarelBaseDatePicker element = (talrarelBaseDatePicker)this.Element;

            sNewDate = date.ToString(element.Format);

            if (Control.Text != sNewDate)
            {
                sOldDate = String.IsNullOrWhiteSpace(Control.Text) ? "" : Control.Text;
                if (Control.Text == element.Placeholder)
                {
                    sOldDate = "";
                }
                Control.Text = sNewDate;
                element.Date = date;
            }
        }

        void OnPickerFocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                this.ShowDatePicker();
            }
        }

        /// <summary>
        /// TextSize is taken in scaled pixels (sp). A size of zero or below keeps the control's
        /// default size.
        /// </summary>
        void SetFontSize(talrarelBaseDatePicker element)
        {
            if (element != null && element.FontSize > 0)
            {
                Control.TextSize = (float)element.FontSize;
            }
        }

        /// <summary>
        /// Only the horizontal gravity flag is set, which replaces any vertical gravity the control
        /// had.
        /// </summary>
        void SetHorizontalTextAlignment(talrarelBaseDatePicker element)
        {
            if (element != null)
            {
                switch (element.HorizontalTextAlignment)
                {
                    case Xamarin.Forms.TextAlignment.Center:
                        Control.Gravity = GravityFlags.CenterHorizontal;
                        break;
                    case Xamarin.Forms.TextAlignment.End:
                        Control.Gravity = GravityFlags.End;
                        break;
                    case Xamarin.Forms.TextAlignment.Start:
                        Control.Gravity = GravityFlags.Start;
                        break;
                }
            }
        }

        /// <summary>
        /// With no NullableDate the placeholder becomes the real text, not just the hint. SetDate
        /// and Clear both compare against this text.
        /// </summary>
        void SetNullableText(talrarelBaseDatePicker element)
        {
            if (element != null)
            {
                if (!element.NullableDate.HasValue)
                {
                    Control.Text = element.Placeholder;
                }
                else
                {
                    Control.Text = element.Date.ToString(Element.Format);
                }
            }
        }

        void SetPlaceholder(talrarelBaseDatePicker element)
        {
            if (element != null)
            {
                // The placeholder is also set as the hint, so it shows whenever the text is empty.
                Control.Hint = element.Placeholder;
            }
        }

        void SetPlaceholderTextColor(talrarelBaseDatePicker element)
        {
            // Color.Default leaves Android's own hint color in place.
            if (element != null && element.PlaceholderTextColor != Xamarin.Forms.Color.Default)
            {
                Control.SetHintTextColor(element.PlaceholderTextColor.ToAndroid());
            }
        }

        /// <summary>
        /// FontFamily is read as a path inside the app's assets. If loading fails, the exception is
        /// swallowed and the current typeface stays.
        /// </summary>
        void SetFontFamily(talrarelBaseDatePicker element)
        {            
            var sFontFamily = element.FontFamily;
            if (!string.IsNullOrEmpty(sFontFamily))
            {
                try
                {
                    Typeface oFont = Android.Graphics.Typeface.CreateFromAsset(context.Assets, sFontFamily);
                    if (oFont != null)
                    {
                        Control.Typeface = oFont;
                    }
                } catch {}
            }
        }

        /// <summary>
        /// A disabled picker takes the theme's DisabledText color. If the theme has no value for
        /// it, the current color stays.
        /// </summary>
        void SetTextColor(talrarelBaseDatePicker element)
        {
            if (element != null)
            {
                if (element.IsEnabled)
                {
                    Control.SetTextColor(element.TextColor.ToAndroid());
                }
                else
                {
                    if (!string.IsNullOrEmpty(talrarelStyle.Variables.Colors.DisabledText))
                    {
                        Control.SetTextColor(Theme.GetColor(talrarelStyle.Variables.Colors.DisabledText).ToAndroid());
                    }
                }
            }
        }
    }
}
