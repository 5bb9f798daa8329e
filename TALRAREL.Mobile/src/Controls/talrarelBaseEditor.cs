using System;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Editor subclass carrying border, alignment and accessibility settings, and the HTML form of
    /// its text for rich-text use.
    /// </summary>
    class talrarelBaseEditor : Editor
    {
        /// <summary>
        /// Text style asked for on the selection: "bold", "italic" or "underline".
        /// </summary>
        public class StyleArgs : EventArgs
        {
            public string Style { get; private set; }

            public StyleArgs(string style)
            {
                Style = style;
            }
        }

        public Boolean IsRichTextEditor { get; set; }
        public Boolean IsBorderLess { get; set; }
        public String AccessibilityID { get; set; }
        public LineStyles BorderStyle { get; set; }
        public Color BorderColor { get; set; }
        public float BorderThickness { get; set; }
        public float CornerRadius { get; set; }

        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(talrarelBaseEditor), TextAlignment.Start, BindingMode.OneWay);

        public TextAlignment HorizontalTextAlignment
        {
            get { return (TextAlignment)GetValue(HorizontalTextAlignmentProperty); }
            set { SetValue(HorizontalTextAlignmentProperty, value); }
        }

        public talrarelBaseEditor()
        {

        }

        /// <summary>
        /// The text with HTML special characters encoded and each line break as &lt;br&gt;.
        /// </summary>
        public string GetHtmlText()
        {
            string text = Text ?? "";
            return WebUtility.HtmlEncode(text).Replace("\r\n", "<br>").Replace("\n", "<br>");
        }

        /// <summary>
        /// Shows the HTML as plain text: line breaks and paragraph ends become new lines, other
        /// tags are dropped and entities decoded.
        /// </summary>
        public void SetHtmlText(string htmlText)
        {
            string text = htmlText ?? "";
            text = Regex.Replace(text, @"<br\s*/?>|</p\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            Text = WebUtility.HtmlDecode(text);
        }
    }
}
