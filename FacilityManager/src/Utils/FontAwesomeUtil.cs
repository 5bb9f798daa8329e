/*
 * Supplies icon glyph strings and the per-platform FontAwesome font family name needed to draw
 * them in Xamarin.Forms. The glyphs appear as icons only when a control's FontFamily is set to the
 * value GetFAPlatformFontFamily returns.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FacilityManager.Utils
{
    public class FontAwesomeUtil
    {
        /// <summary>
        /// Each constant is a single character that only the FontAwesome font draws as an icon. In
        /// other fonts it shows as an unknown character.
        /// </summary>
        public static class FAIcon
        {
            // Common
            public const String FAPaperclip = "\uF0C6";
            public const String FAPencilSquareO = "\uF044";
            public const String FAPictureO = "\uF03E";
            public const String FAPlusCircle = "\uF055";
            public const String FACheck = "\uF00C";
            public const String FAInfoCircle = "\uF05A";
            public const String FAExclamationCircle = "\uF06A";
            public const String FATimes = "\uF00D";
            public const String FAFilter = "\uF0B0";
            public const String FAEye = "\uF06E";
            public const String FASearch = "\uF002";
            public const String FAWrench = "\uF0AD";
            public const String FACircleRight = "\uF0A9";
            public const String FAEnvelope = "\uF0E0";
            public const String FALock = "\uF023";
            public const String FAUsers = "\uF0C0";
            public const String FASort = "\uF0DC";
            public const String FASortDown = "\uF160";
            public const String FASortUp = "\uF161";
            public const String FAUndo = "\uF0E2";
            public const String FARedo = "\uF01E";
            public const String FAPaintBrush = "\uF1FC";
            public const String FAText = "\uF893";
            public const String FAPalette = "\uF53F";
        }

        public static String GetFAPlatformFontFamily()
        {
            // iOS refers to the font by its family name. Android needs the asset file name, then
            // "#", then the family name. Other platforms get the iOS form.
            if (Device.RuntimePlatform == Device.iOS)
            {
                return "FontAwesome";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                return "FontAwesome.otf#FontAwesome";
            }
            return "FontAwesome";
        }
    }
}
