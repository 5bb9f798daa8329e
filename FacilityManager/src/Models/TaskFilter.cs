using System;
using System.Collections.Generic;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    /// <summary>
    /// Saved task search: created-date range and properties. Description is the filter's key.
    /// </summary>
    public class TaskFilter : talrarelBaseModel
    {
        #region Serialized properties

        public DateTime? FromDate { get; set; }

        public DateTime? ToDate { get; set; }

        /// <summary>
        /// Stored form of PropIds: the ids joined with '^'.
        /// </summary>
        public string PropIdsDeliminatedString { get; set; }

        #endregion Serialized properties

        #region Non-serialized properties

        [SQLite.Ignore]
        public List<long> PropIds { get; set; }

        #endregion Non-serialized properties
    }
}
