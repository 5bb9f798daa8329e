using Xamarin.Forms;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Extension forms of the Util helpers, for theme values and input text.
    /// </summary>
    public static class talrarelStringExtensions
    {
        public static Color GetColor(this string colorCode)
        {
            return Util.GetColor(colorCode);
        }

        public static Shapes GetShape(this string shape)
        {
            return Util.GetShape(shape);
        }

        public static bool IsEmailValid(this string email)
        {
            return Util.IsEmailValid(email);
        }
    }
}
