// Stand-in for SkiaSharp.Views.Forms' colour conversions, not served by any registry.
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public static class SKFormsExtensions
    {
        public static Color ToFormsColor(this SKColor color)
        {
            return Color.FromRgba(color.Red, color.Green, color.Blue, color.Alpha);
        }
    }
}
