/*
 * Same pattern as the FontAwesome helper, but for the Material Icons font: glyph constants plus
 * the font family name each platform needs.
 */
using System;
using Xamarin.Forms;

namespace FacilityManager.Utils
{
    public class MaterialIconsUtil
    {
        public static class MIIcon
        {
            // Common
            public const String MIMoreVert = "\uE5D4";
            public const String MIChevronLeft = "\uE5CB";
            public const String MIChevronRight = "\uE5CC";
            public const String MIGroup = "\uE7EF";
        }

        public static String GetMIPlatformFontFamily()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                return "MaterialIcons-Regular";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                // Android takes the asset file name, "#" and the family name with a space. iOS and
                // other platforms use the plain name.
                return "MaterialIcons-Regular.ttf#Material Icons";
            }
            return "MaterialIcons-Regular";
        }
    }
}
