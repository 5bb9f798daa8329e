// Stand-in for the Xamarin.Forms Android platform: a Forms font's size in scaled pixels.
namespace Xamarin.Forms.Platform.Android
{
    public static class FontExtensions
    {
        public static float ToScaledPixel(this Font self)
        {
            if (self.IsDefault)
                return 14;
            if (self.UseNamedSize)
                return (float)Device.GetNamedSize(self.NamedSize, typeof(Label));
            return (float)self.FontSize;
        }
    }
}
