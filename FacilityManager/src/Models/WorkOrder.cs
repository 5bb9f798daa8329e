/*
 * Describes a work order as a flat record of scalar fields, grouped by the tabs they feed, along
 * with attached collections and objects. Labor, materials, vendor proposals, equipment,
 * attachments, signature, memos and entity information carry SQLite.Ignore, so they are not stored
 * in the work order's row. SkipProperty marks a further set of members, including the notes count,
 * last update date and MaxRowVersion. Codes and names for the property, unit, tenant and vendor
 * are kept beside their numeric ids.
 */
using System;
using System.Collections.Generic;
using TALRAREL.Mobile.Models;
using FacilityManager.Utils;
using Xamarin.Essentials;
using SQLite;

namespace FacilityManager.Models
{
    public class WorkOrder : talrarelBaseModel
    {
        #region WorkOrderOnTheCloud Data

        #region TAB: Information

        public Int64 PropertyId { get; set; }

        public string PropertyCode { get; set; }
        public string PropertyName { get; set; }

        public Int64 UnitId { get; set; }

        public string UnitCode { get; set; }

        public Int64 TenantId { get; set; }

        public string TenantName { get; set; }
        public string TenantNotes { get; set; }

        public Int64 VendorId { get; set; }
        public string VendorName { get; set; }

        /// <summary>
        /// Status, Reason, Priority, Category and Subcategory are plain strings, so no enum limits
        /// their values, unlike VendorProposal.Status.
        /// </summary>
        public string Status { get; set; }
        public string Reason { get; set; }
        public string Priority { get; set; }
        public string Category { get; set; }
        public string Subcategory { get; set; }

        public string BriefDescription { get; set; }
        public string ProblemDescription { get; set; }
        public string TechnicianNotes { get; set; }
        /// <summary>
        /// Marked SkipProperty, unlike the TechnicianNotes text it sits beside.
        /// </summary>
        [SkipProperty]
        public int TechnicianNotesCount { get; set; }

        public string AccessNotes { get; set; }
        public DateTime? DueDate { get; set; }
        public bool OKToEnter { get; set; }
        public bool TenantResponsible { get; set; }

        public string AssetCode { get; set; }
        public string AssetName { get; set; }
        public Int64 BuildingId { get; set; }
        public string BuildingCode { get; set; }
        public Int64 FloorId { get; set; }
        public string FloorCode { get; set; }
        public Int64 LocationId { get; set; }
        public string LocationCode { get; set; }
        public string LocationDescription { get; set; }

        #endregion
        #region TAB: Caller

        public string CallerName { get; set; }
        public string CallerPhone { get; set; }
        public string CallerEmail { get; set; }

        public string WOOriginCode { get; set; }
        public string WOOriginDesc { get; set; }
        public string RequestedBy { get; set; }

        #endregion
        #region TAB: Cost

        public int ImageCount { get; set; }
        public int AttachmentCount { get; set; }
        public decimal TotalPayable { get; set; }
        public decimal TotalCharge { get; set; }
        public decimal Cost { get; set; }
        public DateTime? CallDate { get; set; }
        public DateTime? ScheduledDate { get; set; }
        public DateTime? WorkCompletedDate { get; set; }
        [SkipProperty]
        public DateTime? LastUpdateDate { get; set; }

        /// <summary>
        /// The list is excluded from the table, while the seven UserDefined columns below are
        /// stored one by one, and nothing here copies between them.
        /// </summary>
        [Ignore]
        public List<string> UserDefinedFields { get; set; }

        public string UserDefined1 { get; set; }
        public string UserDefined2 { get; set; }
        public string UserDefined3 { get; set; }
        public string UserDefined4 { get; set; }
        public string UserDefined5 { get; set; }
        public string UserDefined6 { get; set; }
        public string UserDefined7 { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }

        #endregion

        #endregion

        #region TABLE: WOEntityInformation

        /// <summary>
        /// A single related object, kept out of the table like the collections below.
        /// </summary>
        [SQLite.Ignore]
        public EntityInfo EntityInformation { get; set; }

        #endregion
        #region WorkOrderOnTheCloud Associated Collections

        [SQLite.Ignore]
        public List<Labor> Labors { get; set; }

        [SQLite.Ignore]
        public List<Material> Materials { get; set; }

        [SQLite.Ignore]
        public List<VendorProposal> VendorProposals { get; set; }

        [SQLite.Ignore]
        public List<EquipmentWOXref> EquipmentList { get; set; }

        /// <summary>
        /// Attachments carries both SQLite.Ignore and SkipProperty, whereas UploadAttachments
        /// carries only SQLite.Ignore.
        /// </summary>
        [SQLite.Ignore]
        [SkipProperty]
        public List<Attachment> Attachments { get; set; }

        [SQLite.Ignore]
        public List<Attachment> UploadAttachments { get; set; }

        [SQLite.Ignore]
        public Signature Signature { get; set; }

        [SQLite.Ignore]
        public List<Memos> Memos { get; set; }

        #endregion

        #region Adjust Cost

        public bool MyWorkCompleted { get; set; }

        public bool DisableReopen { get; set; }
        #endregion

        public string OriginalJSON { get; set; }
        public Int64 PMDetailSourceId { get; set; }  //Only for PM
        public Int64 CommInspectionDetailSourceId { get; set; }  // Only for Common Tools

        //To be used when local DB Id is zero and we need to match the record
        [SkipProperty]
        public Int64 MaxRowVersion { get; set; }

        public string GUID { get; set; }

        /// <summary>
        /// No member is initialised here, so every list and object reference stays null until it is
        /// assigned.
        /// </summary>
        public WorkOrder() { }

    }
}
