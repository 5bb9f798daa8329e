/*
 * One entry in an equipment item's task, inspection or work order history, identified by ObjectId
 * and ObjectType, with dates, status and result.
 */
using System;
using FacilityManager.Utils;
using SQLite;
using TALRAREL.Mobile.Models;
using Newtonsoft.Json;

namespace FacilityManager.Models
{
    public class EquipmentWorkHistoryItem : talrarelBaseModel
    {
        /// <summary>
        /// The JSON field "Id" fills ObjectId, not the base ID.
        /// </summary>
        [JsonProperty("Id")]
        public long ObjectId { get; set; }
        public PointerTypeEnum ObjectType { get; set; }
        public long EquipmentId { get; set; }
        public DateTime? ScheduledDate { get; set; }
        public DateTime? CompletedDate { get; set; }

        [Ignore]
        public bool IsCompleted => CompletedDate != null;

        [Ignore]
        public bool HideSeparator { get; set; }

        public string Status { get; set; }
        public string Category { get; set; }

        /// <summary>
        /// Write-only aliases: this one sets CompletedDate, while BriefDescription, EquipmentName
        /// and CommInspectionTemplateName all set Description, so whichever is assigned last wins.
        /// </summary>
        [Ignore]
        public DateTime? WorkCompletedDate { set => CompletedDate = value; }

        [Ignore]
        public string BriefDescription { set => Description = value; }
        public string Priority { get; set; }

        [Ignore]
        public string EquipmentName { set => Description = value; }

        [Ignore]
        public string CommInspectionTemplateName { set => Description = value; }

        public ResultEnum? Result { get; set; }
    }
}
