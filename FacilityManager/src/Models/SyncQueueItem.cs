/*
 * One queued sync entry that names an object by id and pointer type, with a new-item flag, an
 * error count and the last and next attempt times.
 */
using FacilityManager.Utils;
using System;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class SyncQueueItem : talrarelBaseModel
    {
        #region Serialized properties
        public bool NewItem { set; get; }

        public int ErrorCount { get; set; }

        public long ObjectId{ get; set; }

        public PointerTypeEnum ObjectType { get; set; }

        public DateTime LastAttempt { get; set; }

        public DateTime NextAttempt { get; set; }

        #endregion Serialized properties
    }
}
