/*
 * Records one sync result for an object, identified by ObjectId and an ObjectType enum, with a
 * success flag, a Seen flag, a message and a timestamp.
 */
using System;
using TALRAREL.Mobile.Models;
using FacilityManager.Utils;
using Newtonsoft.Json;

namespace FacilityManager.Models
{
    public class SyncLog : talrarelBaseModel
    {
        #region Serialized properties
        public bool WasSuccess { get; set; }

        public bool Seen { get; set; }

        public long ObjectId { get; set; }

        public string Message { get; set; }

        public DateTime TimeStamp { get; set; }

        public LogTypeEnum ObjectType { get; set; }

        #endregion Serialized properties
    }
}
