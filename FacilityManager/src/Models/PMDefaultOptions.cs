/*
 * Holds six boolean PM options, stored as plain columns on the base model. The class has no logic
 * of its own and enforces none of them itself.
 */
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class PMDefaultOptions : talrarelBaseModel
    {
        #region Serialized

        public bool cantPassIfFailedDetail { get; set; }
        public bool cantPassIfWOCreated { get; set; }
        public bool cantSetResultIfDetailUnresolved { get; set; }
        public bool failedDetailRequiresNote { get; set; }
        public bool failedDetailRequiresPhoto { get; set; }
        public bool failedDetailRequiresWO { get; set; }

        #endregion
    }
}
