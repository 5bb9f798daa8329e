using System.Collections.Generic;
using SQLite;
using TALRAREL.Mobile.Models;
using FacilityManager.Utils;

namespace FacilityManager.Models
{
    /// <summary>
    /// One checklist line of an inspection, linked to its parent by CommInspectionId.
    /// </summary>
    public class InspectionDetail : talrarelBaseModel
    {
        public InspectionDetail()
        {
        }

        public long CommInspectionId { get; set; }
        public DetailResultEnum Result { get; set; }

        public string GroupName { get; set; }

        public long BuildingId { get; set; }
        public string BuildingCode { get; set; }

        public long FloorId { get; set; }
        public string FloorCode { get; set; }

        public long UnitId { get; set; }
        public string UnitCode { get; set; }

        /// <summary>
        /// Parent and equipment each carry their own building, floor and unit ids, separate from
        /// the detail's own location.
        /// </summary>
        public long ParentEquipmentId { get; set; }
        public string ParentEquipmentName { get; set; }
        public long ParentEquipmentBuildingId { get; set; }
        public long ParentEquipmentFloorId { get; set; }
        public long ParentEquipmentUnitId { get; set; }

        public long EquipmentId { get; set; }
        public string EquipmentName { get; set; }
        public string EquipmentDescription { get; set; }
        public string EquipmentModel { get; set; }
        public string EquipmentSerial { get; set; }
        public long EquipmentBuildingId { get; set; }
        public long EquipmentFloorId { get; set; }
        public long EquipmentUnitId { get; set; }

        public string Description { get; set; }
        public long InstructionsId { get; set; }
        public string Instructions { get; set; }
        public long CautionId { get; set; }
        public string Caution { get; set; }
        public string Notes { get; set; }
        public int NotesCount { get; set; }
        /// <summary>
        /// Position of the line within the inspection.
        /// </summary>
        public int Order { get; set; }
        public long WorkOrderId { get; set; } // This would be the ID of the NEW WO created from THIS comminspdetail record, if present...

        public long AsusrddfId { get; set; } // the unit id of the inspection/workorder
        /// <summary>
        /// Template line this detail came from.
        /// </summary>
        public long CommInspectionTemplateDetailId { get; set; }
        public bool AdHocTaskDone { get; set; }
        public bool ContinueTaskCreated { get; set; }
        public long FromCommInspectionDetailId { get; set; } // this will be the ID of the Comm Insp Detail record that this WAS continued from...
        public long PrimaryPhotoId { get; set; }
        /// <summary>
        /// Photo data held as base64 text beside its id.
        /// </summary>
        public string PrimaryPhotoBase64Data { get; set; }
        public int ImageCount { get; set; }
        public int AttachmentCount { get; set; }
        public int DocumentCount { get; set; }

        // Used to hold temp images added locally but have not been uploaded yet...
        [Ignore]
        public List<Attachment> Attachments { get; set; }

        // used only to hold temp data otm data.
        [Ignore]
        public OneToManyForm OneToManyData { get; set; }

        /// <summary>
        /// Typed list of one-to-many rows, apart from the form held in OneToManyData.
        /// </summary>
        [Ignore]
        public List<OneToManyData> OTMData { get; set; }
    }
}
