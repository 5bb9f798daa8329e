/*
 * A numeric range input built from two number entries ("from" and "to") placed side by side in the
 * base input's layout. Each entry change parses and range-checks that side, records a
 * side-specific message, then calls CompareNumbers. CompareNumbers rebuilds errorMessages, checks
 * that from is not greater than to, and writes inputValue as "from,to" or as the invalid marker.
 * Limits, fonts and enabled state are pushed to both entries through the property setters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelNumberRange : talrarelBaseInput
    {
        talrarelEntry entryFrom;
        talrarelEntry entryTo;
        bool firstValid;
        /// <summary>
        /// These track whether each side parsed and lies within the limits. Both start false, so
        /// the range counts as invalid until both sides hold acceptable numbers.
        /// </summary>
        bool secondValid;

        double firstValue;
        double secondValue;
        double fontSize;
        string fontFamily;

        /// <summary>
        /// Recomputed on every change from both sides and their order; while false inputValue
        /// holds "~INVALID~".
        /// </summary>
        bool isValid = true;
        /// <summary>
        /// Messages are kept per side so that editing one entry does not lose the other side's
        /// message. CompareNumbers copies them into errorMessages.
        /// </summary>
        List<string> fromErrorMsgList = new List<string>();
        List<string> toErrorMsgList = new List<string>();

        /// <summary>
        /// When this has a subscriber, each entry change is only forwarded to it. Parsing and
        /// validation are skipped, so isValid, the messages and inputValue stay as they were.
        /// </summary>
        internal event EventHandler valueChangedEventHandler;

        /// <summary>
        /// The getter reads entryFrom only. The setter writes both entries, which stay in step as
        /// long as they are changed through this property.
        /// </summary>
        public bool IsEnabled
        {
            get { return entryFrom.IsEnabled; }
            set
            {
                entryFrom.IsEnabled = value;
                entryTo.IsEnabled = value;
            }
        }


        public double MinValue
        {
            get { return entryFrom.MinValue; }
            set
            {
                entryFrom.MinValue = value;
                entryTo.MinValue = value;
            }
        }
        public double MaxValue
        {
            get { return entryFrom.MaxValue; }
            set
            {
                entryFrom.MaxValue = value;
                entryTo.MaxValue = value;
            }
        }
        public string TextFrom
        {
            get { return entryFrom.Text; }
            set { entryFrom.Text = value; }
        }

        public string TextTo
        {
            get { return entryTo.Text; }
            set { entryTo.Text = value; }
        }

        public string PlaceholderFrom
        {
            set { entryFrom.Placeholder = value; }
        }

        public string PlaceholderTo
        {
            set { entryTo.Placeholder = value; }
        }

        public double FontSize
        {
            get { return fontSize; }
            set
            {
                fontSize = value;
                entryFrom.FontSize = fontSize;
                entryTo.FontSize = fontSize;
            }
        }

        public string FontFamily
        {
            get { return fontFamily; }
            set
            {
                fontFamily = value;
                entryFrom.FontFamily = fontFamily;
                entryTo.FontFamily = fontFamily;
            }
        }

        public string TextFromAccessibilityID
        {
            get { return entryFrom.AccessibilityID; }
            set { entryFrom.AccessibilityID = value; }
        }
        public string TextToAccessibilityID
        {
            get { return entryTo.AccessibilityID; }
            set { entryTo.AccessibilityID = value; }
        }


        public talrarelNumberRange()
        {
            entryFrom = new talrarelEntry();
            entryFrom.InputType = talrarelEntry.talrarelInputType.Number;
            entryFrom.MinValue = MinValue;
            entryFrom.MaxValue = MaxValue;
            entryFrom.CaptionWidth = 0;
            entryFrom.ValueChanged += EntryFrom_ValueChanged;

            entryTo = new talrarelEntry();
            entryTo.InputType = talrarelEntry.talrarelInputType.Number;
            // MinValue and MaxValue read from entryFrom, so these lines copy entryFrom's current
            // limits onto entryTo.
            entryTo.MinValue = MinValue;
            entryTo.MaxValue = MaxValue;
            entryTo.CaptionWidth = 0;
            entryTo.ValueChanged += EntryTo_ValueChanged;

            input.Children.Add(entryFrom);
            input.Children.Add(entryTo);

            input.Orientation = StackOrientation.Horizontal;
            // Children[0] and Children[1] are the two entries just added. Giving both
            // FillAndExpand lets them share the row's width.
            input.Children[0].HorizontalOptions = LayoutOptions.FillAndExpand;
            input.Children[1].HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        void EntryFrom_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (valueChangedEventHandler != null)
            {
                valueChangedEventHandler.Invoke(this, e);
                return;
            }

            // Text that does not parse leaves firstValid false and, unless it is empty, records
            // a parse message, which CompareNumbers reports.
            firstValid = double.TryParse(e.NewValue, out firstValue);
            // TryParse uses the current culture and sets firstValue to 0 when parsing fails.
            if (firstValid)
            {
                // With limits 0 to 10, "12" parses but fails here. Its message replaces any
                // earlier one and the text turns red.
                firstValid = IsValueWithinRange(firstValue);
                if (!firstValid)
                {
                    isValid = false;
                    fromErrorMsgList.Clear();
                    fromErrorMsgList.Add(string.Format("First value is not within the range: {0} to {1}", MinValue, MaxValue));
                    entryFrom.TextColor = Color.Red;
                }
                else
                {
                    entryFrom.TextColor = Color.Default;
                }
            }
            else
            {
                // A parse failure drops the old message. Blank text adds no new message, so an
                // empty side makes the range invalid without any message, and the text colour is
                // left unchanged.
                fromErrorMsgList.Clear();
                if (!string.IsNullOrWhiteSpace(e.NewValue))
                    fromErrorMsgList.Add("First value is not a valid number");
            }

            CompareNumbers();
        }

        void EntryTo_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (valueChangedEventHandler != null)
            {
                valueChangedEventHandler.Invoke(this, e);
                return;
            }

            // Mirrors EntryFrom_ValueChanged for the second side, using the same limits.
            secondValid = double.TryParse(e.NewValue, out secondValue);
            if (secondValid)
            {
                secondValid = IsValueWithinRange(secondValue);
                if (!secondValid)
                {
                    isValid = false;
                    toErrorMsgList.Clear();
                    toErrorMsgList.Add(string.Format("Second value is not within the range: {0} to {1}", MinValue, MaxValue));
                    entryTo.TextColor = Color.Red;
                }
                else
                {
                    entryTo.TextColor = Color.Default;
                }
            }
            else
            {
                toErrorMsgList.Clear();
                if (!string.IsNullOrWhiteSpace(e.NewValue))
                    toErrorMsgList.Add("Second value is not a valid number");
            }

            CompareNumbers();
        }

        /// <summary>
        /// errorMessages is cleared and rebuilt on every call, so it always reflects the latest
        /// state of both sides.
        /// </summary>
        void CompareNumbers()
        {
            errorMessages.Clear();
            isValid = firstValid && secondValid;

            if (!firstValid)
            {
                foreach (var errMsg in fromErrorMsgList)
                {
                    errorMessages.Add(errMsg);
                }
            }
            else
            {
                // A side that is now valid discards its stale messages so they do not reappear
                // later.
                fromErrorMsgList.Clear();
            }

            if (!secondValid)
            {
                foreach (var errMsg in toErrorMsgList)
                {
                    errorMessages.Add(errMsg);
                }
            }
            else
            {
                toErrorMsgList.Clear();
            }

            if (firstValid && secondValid)
            {
                // Equal values pass, so 5 and 5 is accepted. For 8 and 2, this adds "First value:
                // 8 is greater than second value: 2 " and turns both entries red.
                if (firstValue > secondValue)
                {
                    isValid = false;
                    errorMessages.Add(string.Format("First value: {0} is greater than second value: {1} ", firstValue, secondValue));
                    entryFrom.TextColor = Color.Red;
                    entryTo.TextColor = Color.Red;
                }
                else
                {
                    // This replaces the Color.Default set by the change handlers with the theme's
                    // default input text colour.
                    entryFrom.TextColor = Theme.GetColor(talrarelStyle.Input.DefaultValues.TextColor);
                    entryTo.TextColor = Theme.GetColor(talrarelStyle.Input.DefaultValues.TextColor);

                    // Invariant culture keeps the decimal point a dot, so the separating comma
                    // stays unambiguous. For example, 1.5 and 10 become "1.5,10".
                    inputValue = string.Format(CultureInfo.InvariantCulture, "{0},{1}", firstValue, secondValue);
                }
            }

            // Any invalid state overwrites inputValue with the marker. For example, from "3" with
            // an empty "to" gives "~INVALID~" and no message.
            if (!isValid)
            {
                inputValue = "~INVALID~";
            }
        }

        /// <summary>
        /// Both limits are inclusive. With limits 0 to 10, both 0 and 10 pass.
        /// </summary>
        bool IsValueWithinRange(double anyValue)
        {
            if (anyValue >= MinValue && anyValue <= MaxValue)
            {
                return true;
            }

            return false;
        }

        public static readonly BindableProperty MinValueProperty = BindableProperty.Create("MinValue", typeof(int), typeof(talrarelNumberRange), 0, BindingMode.TwoWay);
        public static readonly BindableProperty MaxValueProperty = BindableProperty.Create("MaxValue", typeof(int), typeof(talrarelNumberRange), 0, BindingMode.TwoWay);
    }
}
