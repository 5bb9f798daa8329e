/*
 * A memo type entry that adds only a string Value to its base model.
 */
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class MemoType : talrarelBaseModel
    {
        #region Serialized properties

        public string Value { get; set; }

        #endregion Serialized properties
    }
}
