/*
 * Equipment record stored in SQLite and exchanged as JSON: location ids and codes, type, template
 * and parent links, dates, PM counters and eight user-defined text fields. Ignore-marked members
 * stay out of the table, including all child lists, while LastPulled and FullPulled are stored
 * locally but left out of JSON. It also acts as a lookup item through its labels, a
 * change-notifying IsSelected and a multi-term Filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using FacilityManager.Interfaces;
using FacilityManager.Utils;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms.Internals;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class Equipment : talrarelBaseModel, IFMLookup, INotifyPropertyChanged
    {
        /// <summary>
        /// Lowercase field names in a fixed order, one static array shared by all instances.
        /// </summary>
        public static string[] HeaderFields = {"id", "propertyid", "propertyname", "buildingid", "floorid", "unitid",
            "locationid", "equipmenttypeid", "equipmenttypename", "equipmenttemplateid", "name", "description",
            "startdate", "serial", "make", "model", "purchasedate", "installeddate", "parentequipmentid", "assetid",
            "istemplate", "islist", "createddate", "lastmodifieddate", "location", "lastservicedate", "overduepmcount",
            "incompletepmcount", "failurepmcount", "outofspeccount", "isinactive", "inactivedate", "barcode"};

        /// <summary>
        /// Fixed 14-day span, static and read-only.
        /// </summary>
        public static readonly TimeSpan STALE_TIME = TimeSpan.FromDays(14);

        public Equipment()
        {
            
        }

        /// <summary>
        /// Reads and writes the base ID; Ignore keeps the same value from becoming a second column.
        /// </summary>
        [Ignore]
        public long Id { get { return ID; } set { ID = value; } }
        public long PropertyId { get; set; }
        public string PropertyName { get; set; }
        public string PropertyCode { get; set; }

        public long BuildingId { get; set; }
        public string BuildingCode { get; set; }

        public long FloorId { get; set; }
        public string FloorCode { get; set; }

        public long UnitId { get; set; }
        public string UnitCode { get; set; }

        public long LocationId { get; set; }
        public string LocationCode { get; set; }

        public long EquipmentTypeId { get; set; }
        public string EquipmentTypeName { get; set; }

        public long EquipmentSystemId { get; set; }
        public string EquipmentSystemName { get; set; }

        public long EquipmentTemplateId { get; set; }
        public string EquipmentTemplateName { get; set; }

        public long EquipmentTemplatePropertyId { get; set; }

        /// <summary>
        /// Templates show their template name, other equipment its own Name.
        /// </summary>
        [Ignore]
        public string PlaceholderLabel => IsTemplate ? EquipmentTemplateName : Name;

        [Ignore]
        public string LookupLabel
        {
            // Template name first, then plain Name when ParentEquipmentId is 0, otherwise Name
            // with the parent's name; "Pump 2" under "Boiler A" gives "Pump 2 (Boiler A)".
            get
            {
                if (IsTemplate)
                {
                    return EquipmentTemplateName;
                }

                if (ParentEquipmentId == 0)
                {
                    return Name;
                }

                return $"{Name} ({ParentEquipmentName})";
            }
        }

        public string Name { get; set; }
        public string Notes { get; set; }

        public DateTime? StartDate { get; set; }
        public DateTime? PurchaseDate { get; set; }
        public DateTime? InstalledDate { get; set; }
        public DateTime? ReplacementDate { get; set; }
        public decimal ReplacementCost { get; set; }

        public decimal Life { get; set; }
        public string RemainingLife { get; set; }

        public long PositionIdOverride { get; set; }
        public string PositionNameOverride { get; set; }

        public long EmployeeIdOverride { get; set; }
        public string EmployeeCodeOverride { get; set; }

        public string Serial { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }

        public long ParentEquipmentId { get; set; }
        public string ParentEquipmentName { get; set; }

        public long AssetId { get; set; }

        public bool IsTemplate { get; set; }
        public bool IsList { get; set; }

        public bool IsInactive { get; set; }
        public DateTime? InactiveDate { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        /// <summary>
        /// These child lists are not table columns and have no initializer, so they stay null until
        /// assigned.
        /// </summary>
        [Ignore]
        public List<Equipment> Components { get; set; }
        [Ignore]
        public List<EquipmentListXref> EquipmentListXrefs { get; set; }
        [Ignore]
        public List<EquipmentWorkHistoryItem> TaskHistory { get; set; }
        [Ignore]
        public List<EquipmentWorkHistoryItem> InspectionHistory { get; set; }
        [Ignore]
        public List<EquipmentWorkHistoryItem> WorkOrderHistory { get; set; }
        [Ignore]
        public List<Warranty> Warranties { get; set; }
        [Ignore]
        public List<PMTemplate> PMTemplates { get; set; }
        [Ignore]
        public List<PMTemplate> EquipmentListPMTemplates { get; set; }
        [Ignore]
        public List<Attachment> Attachments { get; set; }
        [Ignore]
        public List<string> UserDefinedFields { get; set; }

        public DateTime? LastServiceDate { get; set; }
        public int OverduePMCount { get; set; }
        public int IncompletePMCount { get; set; }
        public int FailurePMCount { get; set; }
        public int OutOfSpecCount { get; set; }
        public bool HasCharts { get; set; }
        public long PrimaryPhotoId { get; set; }

        public string UDF1 { get; set; }
        public string UDF2 { get; set; }
        public string UDF3 { get; set; }
        public string UDF4 { get; set; }
        public string UDF5 { get; set; }
        public string UDF6 { get; set; }
        public string UDF7 { get; set; }
        public string UDF8 { get; set; }

        public string Barcode { get; set; }

        /// <summary>
        /// Without Ignore these two are still SQLite columns; JsonIgnore only keeps them out of
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public DateTime LastPulled { get; set; }
        [JsonIgnore]
        public bool FullPulled { get; set; }

        private bool _isSelected;

        [Ignore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Notifies only on a real change; assigning the current value raises nothing.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Each term must occur, ignoring case, in LookupLabel, EquipmentTypeName or Description,
        /// and a null or empty field never matches. Terms "pump" and "boiler" against "Pump 2
        /// (Boiler A)" give true; adding "chiller", found nowhere, gives false. Null or no terms
        /// return true.
        /// </summary>
        public bool Filter(List<string> searchTerms)
        {
            if (searchTerms == null || searchTerms.Count < 1)
            {
                return true;
            }

            var allMatch = true;
            foreach (var term in searchTerms)
            {
                if ((string.IsNullOrEmpty(this.LookupLabel) || LookupLabel?.IndexOf(term, StringComparison.OrdinalIgnoreCase) == -1) 
                    && (string.IsNullOrEmpty(this.EquipmentTypeName) || EquipmentTypeName?.IndexOf(term, StringComparison.OrdinalIgnoreCase) == -1)
                    && (string.IsNullOrEmpty(this.Description) || Description?.IndexOf(term, StringComparison.OrdinalIgnoreCase) == -1))
                {
                    allMatch = false;
                }
            }
            return allMatch;
        }
    }

    /// <summary>
    /// Link between an equipment list and one equipment item, carrying the item's name, parent,
    /// type, serial, make and model beside the ids, plus an IsDeleted flag.
    /// </summary>
    public class EquipmentListXref : talrarelBaseModel
    { 
        public long EquipmentListId { get; set; }
        public string EquipmentListName { get; set; }
        public long EquipmentId { get; set; }
        public string EquipmentName { get; set; }
        public long ParentEquipmentId { get; set; }
        public string ParentEquipmentName { get; set; }
        public string EquipmentTypeName { get; set; }
        public string Serial { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public bool IsDeleted { get; set; }
    }
}
