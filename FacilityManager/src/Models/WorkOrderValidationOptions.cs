/*
 * Holds eight boolean flags, one for each work order field such as priority, tech notes or actual
 * labor times, each marking that field as required. The class only stores these flags and enforces
 * none of them itself.
 */
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class WorkOrderValidationOptions : talrarelBaseModel
    {
        #region Serialized properties

        public bool PriorityRequired { get; set; }

        public bool TechNotesRequired { get; set; }

        public bool BriefDescriptionRequired { get; set; }

        public bool CategoryRequired { get; set; }

        public bool SubcategoryRequired { get; set; }

        public bool ProblemDescriptionRequired { get; set; }

        public bool AccessNotesRequired { get; set; }

        public bool ActualLaborTimesRequired { get; set; }

        #endregion Serialized properties
    }
}
