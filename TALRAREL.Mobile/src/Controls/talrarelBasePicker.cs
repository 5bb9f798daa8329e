/*
 * Subclasses Xamarin.Forms Picker, adding placeholder, text alignment, borderless and
 * accessibility-ID properties that this class stores but never reads.
 */
using Xamarin.Forms;
using static TALRAREL.Mobile.Utils.Util;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelBasePicker:Picker
    {
        public string Placeholder { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public bool IsBorderLess { get; set; }
        public string AccessibilityID { get; set; }
        public talrarelBasePicker() {
        }
    }
}
