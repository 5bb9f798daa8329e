/*
 * Stores the user's sort choices as three pairs: a SortByEnum field and an ascending flag for each
 * of the WO, PM and CI lists.
 */
using TALRAREL.Mobile.Models;
using FacilityManager.Utils;

namespace FacilityManager.Models
{
    public class UserSettings : talrarelBaseModel
    {

        #region Serialized properties
        public SortByEnum WOSortBy { set; get; }
        public SortByEnum PMSortBy { set; get; }
        public SortByEnum CISortBy { set; get; }
        public bool WOSortAsc { set; get; }
        public bool PMSortAsc { set; get; }
        public bool CISortAsc { set; get; }
        #endregion Serialized properties

    }
}
