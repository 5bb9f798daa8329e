/*
 * Describes one user-defined field: its text, its element name, its selected, required and
 * text-box flags, and a list of choices.
 */
using System.Collections.Generic;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class UDFOption : talrarelBaseModel
    {
        #region Serialized properties

        public string UDFText { get; set; }

        public bool isSelected { get; set; }

        public bool isRequired { get; set; }

        public string UDFElement { get; set; }

        /// <summary>
        /// Ignored by SQLite; SerializedUDFListItems below is the stored string column that sits
        /// beside it.
        /// </summary>
        [SQLite.Ignore]
        public List<string> UDFListItems { get; set; }

        public string SerializedUDFListItems { get; set; }

        public bool isTextBox { get; set; }

        #endregion Serialized properties
    }
}
