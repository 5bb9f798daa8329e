/*
 * Holds a status value with a Required flag and a list of reasons.
 */
using System.Collections.Generic;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class Status : talrarelBaseModel
    {
        #region Serialized properties

        public string Value { get; set; }

        public bool Required { get; set; }

        #endregion Serialized properties

        #region Non-serialized properties

        /// <summary>
        /// Ignored by SQLite; SerializedReasons below is the stored string column that sits beside
        /// it.
        /// </summary>
        [SQLite.Ignore]
        public List<string> Reasons { get; set; }

        public string SerializedReasons { get; set; }

        #endregion Non-serialized properties
    }
}
