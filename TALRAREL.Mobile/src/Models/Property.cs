using SQLite;

namespace TALRAREL.Mobile.Models
{
    /// <summary>
    /// Property.
    /// </summary>
    public class Property : talrarelBaseModel
    {
        /// <summary>
        /// Gets or sets the property identifier.
        /// </summary>
        /// <value>The property identifier.</value>
        [Ignore]
        public long PropertyId
        {
            // Aliases hMy; marked Ignore so it adds no column.
            get { return this.hMy; }
            set { hMy = value; }
        }

        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        /// <value>The name of the property.</value>
        [Ignore]
        public string PropertyName
        {
            // Aliases Description; marked Ignore so it adds no column.
            get { return this.Description;}
            set { Description = value; }
        }
    }
}
