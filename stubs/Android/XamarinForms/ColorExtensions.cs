// Stand-in for the Xamarin.Forms Android platform: Forms colours as Android colours.
namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            unchecked
            {
                return new global::Android.Graphics.Color((byte)(byte.MaxValue * self.R), (byte)(byte.MaxValue * self.G), (byte)(byte.MaxValue * self.B), (byte)(byte.MaxValue * self.A));
            }
        }

        public static global::Android.Graphics.Color ToAndroid(this Color self, Color defaultColor)
        {
            return self.IsDefault ? defaultColor.ToAndroid() : self.ToAndroid();
        }

        public static Color ToColor(this global::Android.Graphics.Color color)
        {
            return Color.FromUint((uint)color.ToArgb());
        }
    }
}
