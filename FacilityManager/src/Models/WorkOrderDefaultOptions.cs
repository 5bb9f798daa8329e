/*
 * Holds the work order defaults: two role ids stored as long values and two flags, kept as plain
 * columns with no logic.
 */
using TALRAREL.Mobile.Models;
namespace FacilityManager.Models
{
    public class WorkOrderDefaultOptions : talrarelBaseModel
    {
        #region Serialized properties

        public long CommercialLeaseRole { get; set; }

        public long PropertyRole { get; set; }

        public bool DisableStatusAutoChangeToScheduled { get; set; }

        public bool SetOkToEnter { get; set; }

        #endregion Serialized properties
    }
}
