using System.Collections.Generic;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Utils
{
    // Compares IDs of TALRAREL Base models such that the Negative IDs (Local options)
    // are sorted in the descending order.
    public class LocalItemIdComparer : IComparer<talrarelBaseModel>
    {
        /// <summary>
        /// Negative local IDs sort descending, for example -1 before -2; any other pair sorts
        /// ascending.
        /// </summary>
        public int Compare(talrarelBaseModel x, talrarelBaseModel y)
        {
            if (x.ID < 0 && y.ID < 0)
            {
                return y.ID.CompareTo(x.ID);
            }
            else
            {
                return x.ID.CompareTo(y.ID);
            }
        }
    }
}
