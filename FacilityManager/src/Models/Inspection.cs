/*
 * Inspection record stored in SQLite: template, property, building, unit and tenant links,
 * assigned employee or vendor, dates, notes, result and status. Child collections such as details,
 * signatures, documents, labor and attachments to upload are Ignore-marked, so they are kept only
 * in memory alongside the row. The raw JSON form is kept in OriginalJSON.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Utils;
using SQLite;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class Inspection : talrarelBaseModel
    {

        public Inspection()
        {
        }

        public long CommInspectionTemplateId { get; set; }
        public string CommInspectionTemplateName { get; set; }

        public long PropertyId { get; set; }
        public string PropertyName { get; set; }
        public string PropertyCode { get; set; }

        public long BuildingId { get; set; }
        public string BuildingCode { get; set; }

        public long UnitId { get; set; }
        public string UnitCode { get; set; }

        public long TenantId { get; set; }
        public string TenantName { get; set; }

        public string Category { get; set; }

        public long EmployeeAssignedId { get; set; }
        public string EmployeeName { get; set; }

        public long VendorAssignedId { get; set; }
        public string VendorName { get; set; }

        public DateTime? RecurrenceDate { get; set; }
        public DateTime? ScheduledDate { get; set; }
        public DateTime? CompletedDate { get; set; }
        public string Notes { get; set; }
        public string TechnicianNotes { get; set; }
        /// <summary>
        /// Non-nullable here, unlike the nullable Result on EquipmentWorkHistoryItem, so an unset
        /// value reads as the enum's default.
        /// </summary>
        public ResultEnum Result { get; set; }
        public string Status { get; set; }

        public bool HasImages { get; set; }

        public long MaxRowVersion { get; set; }

        public DateTime? CreatedDate { get; set; }
        public DateTime? LastModifiedDate { get; set; }

        //Items Child Lists
        ////////////////////
        [Ignore]
        public List<InspectionDetail> Details { get; set; }

        /// <summary>
        /// Ignore-marked like the other child lists, so it is not a column and stays null until
        /// assigned.
        /// </summary>
        [Ignore]
        public List<Signature> Signatures { get; set; }

        [Ignore]
        public List<Attachment> Documents { get; set; }

        [Ignore]
        public List<InspectionLabor> Labors { get; set; }

        //Used To Upload NEW Images
        [Ignore]
        public List<Attachment> UploadAttachments { get; set; }

        public string OriginalJSON { get; set; }

        /// <summary>
        /// The list is kept out of the table; SignatureSetupJSON beside it is a plain string
        /// property.
        /// </summary>
        [Ignore]
        public List<SignatureSetup> SignatureSetup { get; set; }
        [SkipProperty]
        public string SignatureSetupJSON { get; set; }
    }
}
