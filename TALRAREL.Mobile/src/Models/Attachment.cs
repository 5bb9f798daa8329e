using System;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Models
{
    /// <summary>
    /// Attachments.
    /// </summary>
    public class Attachment : talrarelBaseModel
    {
        /// <summary>
        /// Gets or sets the type of the object.
        /// </summary>
        /// <value>The type of the object.</value>
        public int ObjectType { get; set; }
        /// <summary>
        /// Gets or sets the record identifier.
        /// </summary>
        /// <value>The record identifier.</value>
        public long RecordId { get; set; }
        /// <summary>
        /// Gets or sets the attached on.
        /// </summary>
        /// <value>The attached on.</value>
        public DateTime AttachedOn { get; set; }
        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>The file path.</value>
        public string FilePath { get; set; }
        /// <summary>
        /// Gets or sets the type of the attachment.
        /// </summary>
        /// <value>The type of the attachment.</value>
        public string AttachmentType { get; set; }
    }
}
