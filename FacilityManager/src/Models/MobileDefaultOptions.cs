/*
 * Carries the mobile default settings: two flags and a decimal LaborHour stored as columns, plus a
 * list of UDF options.
 */
using System.Collections.Generic;
using TALRAREL.Mobile.Models;
using SQLite;
namespace FacilityManager.Models
{
    public class MobileDefaultOptions : talrarelBaseModel
    {
        #region Serialized properties

        public bool SeparateWOLabors { get; set; }
        public bool DisableEditDescription { get; set; }
        public decimal LaborHour { get; set; }

        #endregion
        #region Non-serialized
        /// <summary>
        /// Excluded from the SQLite table, so this list is not saved with the row.
        /// </summary>
        [Ignore]
        public List<UDFOption> UDFOptions { get; set; }

        #endregion
    }
}
