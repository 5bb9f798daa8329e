using Xamarin.Forms.Shapes;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Models
{
    /// <summary>
    /// Data model class to hold list items for bind-able list.
    /// </summary>
    public class talrarelListItem : talrarelBaseModel
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:TALRAREL.Mobile.Models.talrarelListItem"/> is selected.
        /// </summary>
        /// <value><c>true</c> if is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected { get; set; }
    }
}
