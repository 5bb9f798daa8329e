/*
 * A date-range input that places two talrarelDatePicker instances in the inherited horizontal row,
 * each with CaptionWidth 0 so only the range's own caption shows. Setters for shared settings
 * write dateFrom first and then copy dateFrom's resulting value into dateTo, so any adjustment the
 * first picker applies carries over. Getters read dateFrom, except MaximumDate, which reads
 * dateTo. A value change in either picker reruns ValidateDate, which rebuilds errorMessages and
 * sets inputValue to a marker or to empty.
 */
using System;

using Xamarin.Forms;

using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Two talrarelDatePicker controls side by side. Shared settings are written to dateFrom and
    /// then copied from dateFrom to dateTo, so both halves always match.
    /// </summary>
    public class talrarelDateRange : talrarelBaseInput
    {
        #region Private Variables
        /// <summary>
        /// The start-of-range picker; shared getters read from it.
        /// </summary>
        private talrarelDatePicker dateFrom;
        private talrarelDatePicker dateTo;
        #endregion

        #region Public Properties
        public new bool IsEnabled
        {
            get => dateFrom.IsEnabled;
            set
            {
                dateFrom.IsEnabled = value;
                dateTo.IsEnabled = dateFrom.IsEnabled;
            }
        }

        public new Color BackgroundColor
        {
            get => dateFrom.BackgroundColor;
            set
            {
                dateFrom.BackgroundColor = value;
                dateTo.BackgroundColor = dateFrom.BackgroundColor;
            }
        }

        public Color TextColor
        {
            get => dateFrom.TextColor;
            set
            {
                dateFrom.TextColor = value;
                dateTo.TextColor = dateFrom.TextColor;
            }
        }

        public string Format
        {
            get => dateFrom.Format;
            set
            {
                dateFrom.Format = value;
                dateTo.Format = dateFrom.Format;
            }
        }

        #region Font
        /// <summary>
        /// The change callback pushes the size to both pickers. The setter also writes both before
        /// storing it, so each picker is set twice; the getter reads dateFrom, not the store.
        /// </summary>
        public new static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(talrarelDateRange), Convert.ToDouble(16), propertyChanged: OnFontSizeChanged);

        private static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelDatePicker dateFromPicker = (bindable as talrarelDateRange).dateFrom;
            talrarelDatePicker dateToPicker = (bindable as talrarelDateRange).dateTo;
            
            if (newValue != null && dateFromPicker != null)
            {
                dateFromPicker.FontSize = (double)newValue;
            }

            if (newValue != null && dateToPicker != null)
            {
                dateToPicker.FontSize = (double)newValue;
            }
        }

        public new double FontSize
        {
            get => dateFrom.FontSize;
            set
            {
                dateFrom.FontSize = value;
                dateTo.FontSize = value;
                base.SetValue(FontSizeProperty, value);
            }
        }

        /// <summary>
        /// Values reach each picker's FontFamily setter, where Util.GetFontFamily is applied.
        /// </summary>
        public new static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(talrarelDateRange), Entry.FontFamilyProperty.DefaultValue, propertyChanged: OnFontFamilyChanged);

        private static void OnFontFamilyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            talrarelDatePicker dateFromPicker = (bindable as talrarelDateRange).dateFrom;
            talrarelDatePicker dateToPicker = (bindable as talrarelDateRange).dateTo;
            
            if (newValue != null && dateFromPicker != null)
            {
                dateFromPicker.FontFamily = (string)newValue;
            }

            if (newValue != null && dateToPicker != null)
            {
                dateToPicker.FontFamily = (string)newValue;
            }
        }
        
        public new string FontFamily
        {
            get => dateFrom.FontFamily;
            set
            {
                dateFrom.FontFamily = value;
                dateTo.FontFamily = value;
                base.SetValue(FontFamilyProperty, value);
            }
        }
        #endregion

        public TextAlignment HorizontalTextAlignment
        {
            get => dateFrom.HorizontalTextAlignment;
            set
            {
                dateFrom.HorizontalTextAlignment = value;
                dateTo.HorizontalTextAlignment = dateFrom.HorizontalTextAlignment;
            }
        }

        /// <summary>
        /// The getter reads dateTo while the setter writes both. The two agree only as long as the
        /// pickers are not set separately.
        /// </summary>
        public DateTime MaximumDate
        {
            get => dateTo.MaximumDate;
            set
            {
                dateFrom.MaximumDate = value;
                dateTo.MaximumDate = dateFrom.MaximumDate;
            }
        }

        public DateTime MinimumDate
        {
            get => dateFrom.MinimumDate;
            set
            {
                dateFrom.MinimumDate = value;
                dateTo.MinimumDate = dateFrom.MinimumDate;
            }
        }

        /// <summary>
        /// Writes through the picker's Date setter, which clears that picker's own errors and
        /// inputValue but not this range's.
        /// </summary>
        public DateTime? DateFrom
        {
            get => dateFrom.Date;
            set => dateFrom.Date = value;
        }

        public DateTime? DateTo
        {
            get => dateTo.Date;
            set => dateTo.Date = value;
        }

        public new bool IsBorderLess
        {
            get => dateFrom.IsBorderLess;
            set
            {
                dateFrom.IsBorderLess = value;
                dateTo.IsBorderLess = dateFrom.IsBorderLess;
            }
        }

        public BorderTypes BorderType
        {
            get => dateFrom.BorderType;
            set
            {
                dateFrom.BorderType = value;
                dateTo.BorderType = dateFrom.BorderType;
            }
        }

        public bool ShowDropDownButton
        {
            get => dateFrom.ShowDropDownButton;
            set
            {
                dateFrom.ShowDropDownButton = value;
                dateTo.ShowDropDownButton = dateFrom.ShowDropDownButton;
            }
        }

        /// <summary>
        /// Each half keeps its own accessibility id, unlike the shared settings.
        /// </summary>
        public string DateFromAccessibilityID
        {
            get => dateFrom.AccessibilityID;
            set => dateFrom.AccessibilityID = value;
        }

        public string DateToAccessibilityID
        {
            get => dateTo.AccessibilityID;
            set => dateTo.AccessibilityID = value;
        }
        #endregion
        
        #region Life Cycle
        public talrarelDateRange()
        {
            // CaptionWidth 0 hides each inner picker's caption space.
            dateFrom = new talrarelDatePicker { CaptionWidth = 0 };
            // Either picker's change revalidates the whole range, so errors reflect both values
            // after every edit.
            dateFrom.ValueChanged += (sender, args) =>
            {
                ValidateDate();
            };
            dateTo = new talrarelDatePicker { CaptionWidth = 0 };
            dateTo.ValueChanged += (sender, args) =>
            {
                ValidateDate();
            };

            input.Children.Add(dateFrom);
            input.Children.Add(dateTo);

            input.Orientation = StackOrientation.Horizontal;
            input.Children[0].HorizontalOptions = LayoutOptions.FillAndExpand;
            input.Children[1].HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        /// <summary>
        /// Rebuilds the error list from scratch on each call, so fixed problems disappear.
        /// </summary>
        private void ValidateDate()
        {
            errorMessages.Clear();

            bool isValid = true;
            DateTime fromDate;
            DateTime toDate;
            int result;

            // A null date becomes an empty string and fails to parse. A set date round-trips
            // through its current-culture text.
            bool isFromDate = DateTime.TryParse(Convert.ToString(dateFrom.Date), out fromDate);
            bool isToDate = DateTime.TryParse(Convert.ToString(dateTo.Date), out toDate);

            // A missing start date is reported first; a missing end date is reported only when the
            // start parsed.
            if (!isFromDate)
            {
                isValid = false;
                errorMessages.Add("Please select a from date.");
            }
            else if (!isToDate)
            {
                isValid = false;
                errorMessages.Add("Please select a to date.");
            }

            // Compare runs even after a failed parse, where the out value is DateTime.MinValue.
            // The result counts only when both dates parsed. Example: from 10 March and to 5 March
            // gives a positive result and adds the error. Equal dates give 0 and pass.
            result = DateTime.Compare(fromDate, toDate);
            if (isFromDate && isToDate && result > 0)
            {
                isValid = false;
                errorMessages.Add("From date cannot be greater than To date.");
            }

            // inputValue is marked for an invalid range; a valid range clears that mark.
            if (!isValid)
            {
                inputValue = "~INVALID~";
            }
            else
            {
                inputValue = string.Empty;
            }
        }
        #endregion
    }
}
