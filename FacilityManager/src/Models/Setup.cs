/*
 * Holds the setup data for a device. The server version, pull and ping times and option flags are
 * stored as columns. The lookup lists, option objects, forms and running clocks travel as
 * properties that SQLite ignores. RunningClocks is paired with the stored string
 * SavedRunningClocks, and ConnectVersion parses ServerVersion on demand.
 */
using FacilityManager.Interfaces;
using System;
using System.Collections.Generic;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class Setup : talrarelBaseModel
    {
        #region Serialized properties

        public string ServerVersion { get; set; }

        /// <summary>
        /// System.Version parses this anew on every read: "5.3.1" gives major 5, minor 3 and build
        /// 1. A null ServerVersion throws ArgumentNullException, and a string without at least
        /// major.minor, or with non-numeric parts, also throws.
        /// </summary>
        [SQLite.Ignore]
        public Version ConnectVersion { get { return new Version(ServerVersion); } }

        public DateTime? DatePulled { get; set; }

        public DateTime? LastServerPing { get; set; }

        public bool EnableMobileUserStatusUpdate { get; set; }

        #endregion Serialized properties

        #region Non-serialized properties

        [SQLite.Ignore]
        public List<Property> PropertyList { get; set; }

        [SQLite.Ignore]
        public List<Building> BuildingList { get; set; }

        [SQLite.Ignore]
        public List<Floor> FloorList { get; set; }

        [SQLite.Ignore]
        public List<Unit> UnitList { get; set; }

        [SQLite.Ignore]
        public List<Tenant> TenantList { get; set; }

        [SQLite.Ignore]
        public List<Status> StatusList { get; set; }

        [SQLite.Ignore]
        public List<Category> CategoryList { get; set; }

        [SQLite.Ignore]
        public List<Priority> PriorityList { get; set; }

        [SQLite.Ignore]
        public List<Skill> SkillList { get; set; }

        [SQLite.Ignore]
        public List<ItemTypeGroupByProperty> VisibleItemTypesByPropertyList { get; set; }

        [SQLite.Ignore]
        public WorkOrderValidationOptions WOValidationOptions { get; set; }

        [SQLite.Ignore]
        public List<OneToManyForm> PMFormList { get; set; }

        [SQLite.Ignore]
        public List<OneToManyForm> InspectionFormList { get; set; }

        [SQLite.Ignore]
        public WorkOrderDefaultOptions WODefaultOptions { get; set; }

        [SQLite.Ignore]
        public PMDefaultOptions PMDefaultOptions { get; set; }

        [SQLite.Ignore]
        public CommInspectionDefaultOptions CIDefaultOptions { get; set; }
        [SQLite.Ignore]
        public MobileDefaultOptions MobileDefaultOptions { set; get; }

        [SQLite.Ignore]
        public List<MemoType> MemoTypes { get; set; }

        [SQLite.Ignore]
        public List<UDFOption> EquipmentUDFSetup { get; set; }

        /// <summary>
        /// This sits among the ignored properties but has no SQLite.Ignore, so it is stored as a
        /// column.
        /// </summary>
        public bool WorkloadIncludeIncompletePMCI { get; set; }

        
        /// <summary>
        /// Interface-typed and ignored by SQLite; SavedRunningClocks below is the stored string
        /// column that sits beside it.
        /// </summary>
        [SQLite.Ignore]
        public List<ILaborVM> RunningClocks { get; set; }

        public string SavedRunningClocks { get; set; }
        #endregion Non-serialized properties
    }
}
