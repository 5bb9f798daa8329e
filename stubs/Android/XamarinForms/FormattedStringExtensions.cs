// Stand-in for the Xamarin.Forms Android platform: formatted text as an Android spannable string. Each span's font
// travels in a FontSpan (a nested type that is not public, as on the platform).
using System.Linq;
using Android.Text;

namespace Xamarin.Forms.Platform.Android
{
    public static class FormattedStringExtensions
    {
        public static SpannableString ToAttributed(this FormattedString formattedString, Font defaultFont, Color defaultForegroundColor, global::Android.Widget.TextView view)
        {
            if (formattedString == null)
                return null;
            return new SpannableString(string.Concat(formattedString.Spans.Select(s => s.Text)));
        }

        private class FontSpan : Java.Lang.Object
        {
            public FontSpan(Font font)
            {
                Font = font;
            }

            public Font Font { get; }
        }
    }
}
