/*
 * Links a skill to a property by id and holds a pay amount override and a bill amount override for
 * that pair.
 */
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class SkillPropertyXref : talrarelBaseModel
    {
        #region Serialized properties

        public long SkillId { get; set; }

        public long PropertyId { get; set; }

        public double PayAmountOverride { get; set; }

        public double BillAmountOverride { get; set; }

        #endregion Serialized properties
    }
}
