/*
 * Stores screen dimensions in static fields that read zero until assigned.
 */
using Device = Xamarin.Forms.Device;

namespace TALRAREL.Mobile.Utils
{
    static class ScreenSizeHelper
    {
        public static double ScreenWidth;
        public static double ScreenHeight;
    }
}
