using Xamarin.Forms;

namespace TALRAREL.Mobile.Models
{
    /// <summary>
    /// Theme info.
    /// </summary>
    public class ThemeInfo : talrarelBaseModel
    {
        /// <summary>
        /// Gets or sets the name of the color.
        /// </summary>
        /// <value>The name of the color.</value>
        public string ColorName { get; set; }

        /// <summary>
        /// Gets or sets the color value.
        /// </summary>
        /// <value>The color value.</value>
        public string ColorValue { get; set; }
    }
}
