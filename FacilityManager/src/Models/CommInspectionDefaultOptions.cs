/*
 * Data model adding six settable boolean flags to talrarelBaseModel; the code shown here never
 * reads or enforces them.
 */
namespace FacilityManager.Models
{
    public class CommInspectionDefaultOptions : TALRAREL.Mobile.Models.talrarelBaseModel
    {
        /// <summary>
        /// Each flag starts as false until something assigns it.
        /// </summary>
        public bool cantPassIfFailedDetail { get; set; }
        public bool cantPassIfWOCreated { get; set; }
        public bool cantSetResultIfDetailUnresolved { get; set; }
        public bool failedDetailRequiresNote { get; set; }
        public bool failedDetailRequiresPhoto { get; set; }
        public bool failedDetailRequiresWO { get; set; }

    }
}
