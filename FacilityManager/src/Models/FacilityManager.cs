/*
 * Defines the records that the app stores in SQLite and binds to its views. Members marked
 * SQLite.Ignore are not stored as columns: they are adapters, in-memory lists or view state, and
 * they hold their defaults after a row is loaded. Labor and PMLabor map their own fields onto
 * ILaborVM, so labor screens can treat work-order and PM labor the same way. A one-to-many form is
 * kept in two shapes, OneToManyForm with columns and rows and OneToManyData as one flat record per
 * column, and two static methods convert between them. Building and Category act as searchable
 * lookup items that report selection changes for binding.
 */
using System;
using System.Linq;

namespace FacilityManager.Models
{
    /// <summary>
    /// A labor entry on a work order. ID comes from the base model. The ILaborVM members at the end
    /// read and write the same stored fields under the interface's names, so changing one side
    /// changes the other.
    /// </summary>
    public class Labor : TALRAREL.Mobile.Models.talrarelBaseModel, FacilityManager.Interfaces.ILaborVM
    {
        public long WorkOrderId { get; set; }
        public long EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public System.DateTime? ScheduledStartDateTime { get; set; }
        public System.DateTime? ScheduledFinishDateTime { get; set; }
        public System.DateTime? ActualStartDateTime { get; set; }
        public System.DateTime? ActualFinishDateTime { get; set; }
        /// <summary>
        /// Holds the hours. LaborHours reads and writes this same value.
        /// </summary>
        public double Quantity { get; set; }
        public long SkillId { get; set; }
        public string SkillName { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsCompleted { get; set; }

        /// <summary>
        /// Two labor entries with the same ID are always equal. With different IDs they are equal
        /// only when the work order, employee, all four dates, skill, quantity and both flags
        /// match. Names are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            // IsAssignableFrom accepts Labor and any subclass. Null or any other type is never
            // equal.
            if (obj != null && typeof(FacilityManager.Models.Labor).IsAssignableFrom(obj.GetType()))
            {
                // The type check above guarantees this cast succeeds.
                FacilityManager.Models.Labor x = (FacilityManager.Models.Labor)obj;

                // Equals is overridden without GetHashCode, so hash-based collections may not
                // group equal entries. Keep the two consistent if either changes.
                if (this.ID != x.ID)
                {
                    // Example: entries with ID 5 and ID 9 that share work order, employee, all
                    // four dates, skill, quantity 2.5 and both flags are equal. Change one
                    // Quantity to 3 and they differ. Nullable dates compare equal only when both
                    // are null or both hold the same value. Quantity is a double compared exactly,
                    // so 2.5 and 2.5000001 are not equal.
                    if (this.WorkOrderId != x.WorkOrderId ||
                    this.EmployeeId != x.EmployeeId ||
                        this.ScheduledStartDateTime != x.ScheduledStartDateTime ||
                        this.ScheduledFinishDateTime != x.ScheduledFinishDateTime ||
                        this.ActualStartDateTime != x.ActualStartDateTime ||
                        this.ActualFinishDateTime != x.ActualFinishDateTime ||
                    this.SkillId != x.SkillId ||
                        this.Quantity != x.Quantity ||
                    this.IsDeleted != x.IsDeleted ||
                    this.IsCompleted != x.IsCompleted)
                        return false;
                    else
                        return true;
                }
                else
                    return true;
            }
            else
                return false;
        }

        //Interface ILaborVM
        [SQLite.Ignore]
        public long LaborId { get { return this.ID; } }
        /// <summary>
        /// WorkId exposes the work order, and WorkType below is a constant WorkOrder. Together they
        /// let ILaborVM code tell a Labor apart from a PMLabor, which reports PM.
        /// </summary>
        [SQLite.Ignore]
        public long WorkId { get { return this.WorkOrderId; } }
        /// <summary>
        /// PropId and WorkDescription live only in memory. After a load they are 0 and null until
        /// something assigns them.
        /// </summary>
        [SQLite.Ignore]
        public long PropId { get; set; }
        [SQLite.Ignore]
        public string WorkDescription { get; set; }
        [SQLite.Ignore]
        public FacilityManager.Utils.PointerTypeEnum WorkType { get { return FacilityManager.Utils.PointerTypeEnum.WorkOrder; } }
        [SQLite.Ignore]
        public long LaborAssignedToId { get { return this.EmployeeId; } }
        /// <summary>
        /// Write-only. It sets SkillId and SkillName together so the pair stays matched. Assigning
        /// null does nothing and leaves the previous skill in place.
        /// </summary>
        [SQLite.Ignore]
        public FacilityManager.Models.Skill LaborSkill { set { if (value != null) { this.SkillId = value.ID; this.SkillName = value.Name; } } }
        [SQLite.Ignore]
        public string LaborSkillName { get { return this.SkillName; } }
        /// <summary>
        /// Aliases Quantity, so writing 1.5 here makes Quantity 1.5 as well.
        /// </summary>
        [SQLite.Ignore]
        public double LaborHours { get { return this.Quantity; } set { this.Quantity = value; } }
        /// <summary>
        /// The interface's start and finish map to the actual dates. The scheduled dates cannot be
        /// reached through ILaborVM.
        /// </summary>
        [SQLite.Ignore]
        public System.DateTime? LaborStartDateTime { get { return this.ActualStartDateTime; } set { this.ActualStartDateTime = value; } }
        [SQLite.Ignore]
        public System.DateTime? LaborFinishDateTime { get { return this.ActualFinishDateTime; } set { this.ActualFinishDateTime = value; } }
        /// <summary>
        /// Not stored, so it is false again whenever the entry is reloaded.
        /// </summary>
        [SQLite.Ignore]
        public bool Updated { get; set; }
    }
}

namespace FacilityManager.Models
{
    /// <summary>
    /// Its snake_case names match the OAuth 2.0 token response fields, so a JSON deserializer can
    /// fill them by name with no mapping. grant_type, username and password are the request fields
    /// of the password grant. This class has no base model and no ID.
    /// </summary>
    public class LoginResponse
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        /// <summary>
        /// In the OAuth token response this value is a number of seconds.
        /// </summary>
        public long expires_in { get; set; }
        public string refresh_token { get; set; }
        public string grant_type { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }
}

namespace FacilityManager.Models
{
    /// <summary>
    /// A material line on a work order. Only ItemDescription, Quantity and UnitPrice raise
    /// PropertyChanged, and each raises it only when the value actually changes.
    /// </summary>
    public class Material : TALRAREL.Mobile.Models.talrarelBaseModel, System.ComponentModel.INotifyPropertyChanged
    {
        public long WorkOrderId { get; set; }
        public long ItemTypeId { get; set; }
        string mItemDescription;
        public string ItemDescription
        {
            get { return mItemDescription; }
            set
            {
                // The static string.Equals compares ordinally and accepts nulls. Null to null
                // raises nothing, but null to "" raises an event.
                if (!string.Equals(mItemDescription, value))
                {
                    mItemDescription = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ItemDescription)));
                }
            }
        }
        double mQuantity;
        public double Quantity
        {
            get { return mQuantity; }
            set
            {
                // Doubles compare exactly here. NaN never equals itself, so each NaN assignment
                // raises an event again.
                if (mQuantity != value)
                {
                    mQuantity = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Quantity)));
                }
            }
        }
        decimal mUnitPrice;
        public decimal UnitPrice
        {
            get { return mUnitPrice; }
            set
            {
                if (mUnitPrice != value)
                {
                    mUnitPrice = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(UnitPrice)));
                }
            }
        }
        /// <summary>
        /// These three plain properties raise no PropertyChanged, so a bound view sees their
        /// changes only when it rebinds.
        /// </summary>
        public bool IsDeleted { get; set; }
        public System.DateTime CreatedDateUTC { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>
        /// Use this comparer with Distinct, HashSet or Dictionary to collapse material lines.
        /// Example: two lines with work order 10, item type 3 and description "Filter", at
        /// quantities 1 and 4, count as one, and Distinct keeps whichever comes first.
        /// </summary>
        public class MaterialComparer : System.Collections.Generic.IEqualityComparer<Material>
        {
            public bool Equals(Material x, Material y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                    return false;

                // Matching ignores Quantity, UnitPrice, IsDeleted and ID. Two lines for the same
                // item and description count as duplicates even with different amounts.
                return x.WorkOrderId == y.WorkOrderId
                    && x.ItemTypeId == y.ItemTypeId 
                    && x.ItemDescription == y.ItemDescription;
            }

            public int GetHashCode(Material mat)
            {
                if (ReferenceEquals(mat, null)) return 0;

                // The fields are combined with OR, so the hash only gains bits, and entries with a
                // similar mix of bits collide. It still agrees with Equals, because equal fields
                // always give equal hashes.
                return mat.WorkOrderId.GetHashCode() | mat.ItemTypeId.GetHashCode() | (mat.ItemDescription?.GetHashCode() ?? 0);
            }
        }
        /// <summary>
        /// Raised only by the three setters above.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}

namespace FacilityManager.Models
{
    /// <summary>
    /// A memo attached to a record and shown in the UI. Text, EventDescription and UDate raise
    /// PropertyChanged when their values change, and the remaining properties raise nothing.
    /// </summary>
    public class Memos : TALRAREL.Mobile.Models.talrarelBaseModel, System.ComponentModel.INotifyPropertyChanged
    {
        public int TableConstant { get; set; }
        public long ObjectRef { get; set; }
        public long EmployeeId { get; set; }
        public bool ShowOnCalendar { get; set; }

        /// <summary>
        /// The backing members are properties, not fields, so SQLite-net may treat them as columns.
        /// They are private here.
        /// </summary>
        string mText {get;set; }
        public string Text
        {
            get
            {
                return mText;
            }
            set
            {
                // Ordinal comparison. Null and "" count as different values, so switching between
                // them raises an event.
                if (!string.Equals(mText, value))
                {
                    mText = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Text)));
                }
            }
        }
        public int EventIndex { get; set; }

        string mEventDescription { get; set; }
        public string EventDescription
        {
            get
            {
                return mEventDescription;
            }
            set
            {
                // Same rule as Text: an event fires only on a real change, compared ordinally.
                if (!string.Equals(mEventDescription, value))
                {
                    mEventDescription = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(EventDescription)));
                }
            }
        }
        public long PropertyId { get; set; }
        public long UnitId { get; set; }
        public long UnitTypeId { get; set; }
        public string AgentName { get; set; }
        public string Result { get; set; }
        /// <summary>
        /// mUDate is public, and setting it directly skips PropertyChanged. Use UDate so bindings
        /// see the change.
        /// </summary>
        public System.DateTime? mUDate { get; set; }
        public System.DateTime? UDate
        {
            get
            {
                return mUDate;
            }
            set
            {
                // object.Equals compares the nullable values, so null to null raises no event.
                if (!object.Equals(mUDate, value))
                {
                    mUDate = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(UDate)));
                }
            }
        }
        public string sStatus { get; set; }

        public bool IsDeleted { get; set; }

		/// <summary>
		/// Raised only by the Text, EventDescription and UDate setters.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
	}
}

namespace FacilityManager.Models
{
    /// <summary>
    /// Pairs a person ID with a MobileStatusEnum value. It has no base model, so it carries no ID
    /// of its own.
    /// </summary>
    public class MobileStatus
    {
        public long PersonId { get; set; }
        public FacilityManager.Utils.MobileStatusEnum Status { get; set; }
    }
}

namespace FacilityManager.Models
{
    public class Note
    {
        public string Notes { get; set; }
    }
}

namespace FacilityManager.Models
{
    /// <summary>
    /// Defines one column of a one-to-many form. Rows holds that column's values in memory. Column
    /// and Order are not carried into OneToManyData, so after a round trip through GetOTMData and
    /// GetOneToManyForm both are 0.
    /// </summary>
    public class OneToManyColumn : TALRAREL.Mobile.Models.talrarelBaseModel
    {
        public FacilityManager.Utils.PointerTypeEnum TableType { get; set; }
        public string Type { get; set; }
        public string Field { get; set; }
        public string List { get; set; }
        public string TableName { get; set; }
        public int Column { get; set; }
        public int Order { get; set; }
        public int Size { get; set; }
        public bool IsRequired { get; set; }
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Not stored. GetOTMData keeps only the first row of this list in the flat record.
        /// </summary>
        [SQLite.Ignore]
        public System.Collections.Generic.List<FacilityManager.Models.OneToManyRow> Rows { get; set; }
    }
}

namespace FacilityManager.Models
{
    /// <summary>
    /// One flat record per form column. It repeats the form header (DetailId, TableId, TableType),
    /// stores the column definition under Column* names, and holds the first row's Id, Code and
    /// value as text. Code comes from the base model.
    /// </summary>
    public class OneToManyData : TALRAREL.Mobile.Models.talrarelBaseModel
    {
        public long DetailId { get; set; }
        public long TableId { get; set; }
        public FacilityManager.Utils.PointerTypeEnum TableType { get; set; }
        public string TableName { get; set; }
        public long ColumnId { get; set; }
        public int ColumnSize { get; set; }
        public string ColumnType { get; set; }
        public string ColumnName { get; set; }
        public string ColumnDescription { get; set; }
        public string ColumnListOptions { get; set; }
        public bool ColumnRequired { get; set; }
        public string Value { get; set; }
        public long RowId { get; set; }

        /// <summary>
        /// Flattens a form into one record per column. Only the first row of each column is kept,
        /// and later rows are dropped. Returns null, not an empty list, when the form or its column
        /// list is null or empty.
        /// </summary>
        public static System.Collections.Generic.List<FacilityManager.Models.OneToManyData> GetOTMData(FacilityManager.Models.OneToManyForm form)
        {
            if (form == null || form.oneToManyList == null || form.oneToManyList.Count == 0)
                return null;
            System.Collections.Generic.List<FacilityManager.Models.OneToManyData> ret = new System.Collections.Generic.List<FacilityManager.Models.OneToManyData>();
            // Each column gives exactly one record, in list order, even if it has no rows at all.
            foreach (var x in form.oneToManyList)
            {
                FacilityManager.Models.OneToManyData data = new FacilityManager.Models.OneToManyData();
                // Every record carries the form's detail, table id and table type, so
                // GetOneToManyForm can rebuild the header from the first record.
                data.DetailId = form.detailId;
                data.TableId = form.asusrddfId;
                data.TableType = form.tableType;
                data.TableName = x.TableName;
                data.ColumnId = x.ID;
                data.ColumnSize = x.Size;
                data.ColumnType = x.Type;
                data.ColumnName = x.Field;
                data.ColumnDescription = x.Description;
                data.ColumnListOptions = x.List;
                data.ColumnRequired = x.IsRequired;
                // A column with no rows keeps RowId 0, Code null and Value null. GetOneToManyForm
                // later turns that into a row with Id 0, Code "!1" and no data.
                if (x.Rows != null && x.Rows.Count > 0)
                {
                    data.RowId = x.Rows[0].Id;
                    data.Code = x.Rows[0].Code;
                    // Value stays null when the row has no data. Otherwise Data.ToString() is
                    // stored, so dates and numbers use the current culture's format.
                    if (x.Rows[0].Data != null)
                        data.Value = x.Rows[0].Data.ToString();
                }
                ret.Add(data);
            }
            return ret;
        }

        /// <summary>
        /// Rebuilds a form with one column and exactly one row per record. The header comes from
        /// the first record only, and later records are assumed to share it. Returns null for a
        /// null or empty list.
        /// </summary>
        public static FacilityManager.Models.OneToManyForm GetOneToManyForm(System.Collections.Generic.List<FacilityManager.Models.OneToManyData> otmData)
        {
            // Each record becomes its own column. Two records with the same ColumnId therefore
            // give two separate columns, not one column with two rows.
            if (otmData == null || otmData.Count == 0)
                return null;
            FacilityManager.Models.OneToManyForm ret = new FacilityManager.Models.OneToManyForm();
            ret.detailId = otmData[0].DetailId;
            ret.asusrddfId = otmData[0].TableId;
            ret.tableName = otmData[0].TableName;
            ret.tableType = otmData[0].TableType;
            // tableDescription, displayType and IsDeleted are not in the records, so the rebuilt
            // form keeps their defaults. ToString then shows, for example, "HVAC - " with no
            // description.
            ret.oneToManyList = new System.Collections.Generic.List<FacilityManager.Models.OneToManyColumn>();
            foreach (var x in otmData)
            {
                FacilityManager.Models.OneToManyColumn column = new FacilityManager.Models.OneToManyColumn();
                column.ID = x.ColumnId;
                column.Field = x.ColumnName;
                column.Type = x.ColumnType;
                column.TableName = x.TableName;
                column.Size = x.ColumnSize;
                column.IsRequired = x.ColumnRequired;
                column.List = x.ColumnListOptions;
                column.Description = x.ColumnDescription;
                // Round trip example: a column that held three rows goes out as one record and
                // comes back with a single row, the first one.
                column.Rows = new System.Collections.Generic.List<FacilityManager.Models.OneToManyRow>();
                FacilityManager.Models.OneToManyRow y = new FacilityManager.Models.OneToManyRow();
                y.Id = x.RowId;
                // A missing code is stored as "!1".
                y.Code = x.Code == null ? "!1" : x.Code;
                // Every rebuilt row is marked changed, whether or not its value differs from the
                // stored one.
                y.IsChanged = true;
                // If ColumnType does not parse as a ColumnTypes name, Data is left null and the
                // stored Value is lost.
                if (System.Enum.TryParse(x.ColumnType, out FacilityManager.Utils.ColumnTypes columnType))
                {
                    // Enum.TryParse is case-sensitive by default, so "int" fails and Data stays
                    // null. It also accepts numeric text, so "2" selects the member whose value is
                    // 2, and an undefined number falls to the default case.
                    switch (columnType)
                    {
                        case FacilityManager.Utils.ColumnTypes.DATE:
                            // An unparsable date leaves Data null instead of throwing.
                            if (DateTime.TryParse(x.Value, out DateTime dt))
                                y.Data = dt;
                            break;
                        // Example: Value "42" gives the int 42. "4.5" or "abc" throws
                        // FormatException, and the exception leaves GetOneToManyForm with no form
                        // returned.
                        case FacilityManager.Utils.ColumnTypes.INT:
                            // Convert.ToInt32 returns 0 for a null Value, but throws on text that
                            // is not a whole number or is outside the int range. NUM and MONEY
                            // below behave the same way with decimal.
                            y.Data = Convert.ToInt32(x.Value);
                            break;
                        // Convert.ToDecimal reads the current culture, as does the ToString in
                        // GetOTMData. Text written under one culture and read under another can
                        // fail or change value, for example "1,5" against "1.5".
                        case FacilityManager.Utils.ColumnTypes.NUM:
                        case FacilityManager.Utils.ColumnTypes.MONEY:
                            y.Data = Convert.ToDecimal(x.Value);
                            break;
                        default:
                            // Any other known type keeps the stored text as a string. A null Value
                            // gives null Data.
                            y.Data = x.Value;
                            break;
                    }
                }
                column.Rows.Add(y);
                // The column is added even when Data could not be set, so the column count always
                // equals the record count.
                ret.oneToManyList.Add(column);
            }
            return ret;
        }
    }
}

namespace FacilityManager.Models
{
    /// <summary>
    /// The header of a one-to-many form. Only the header fields are stored. The column list is
    /// ignored by SQLite and goes through OneToManyData.GetOTMData for storage.
    /// </summary>
    public class OneToManyForm : TALRAREL.Mobile.Models.talrarelBaseModel
    {
        [SQLite.Ignore]
        public System.Collections.Generic.List<FacilityManager.Models.OneToManyColumn> oneToManyList { get; set; }
        public long asusrddfId { get; set; }
        public FacilityManager.Utils.PointerTypeEnum tableType { get; set; }
        public long detailId { get; set; }
        public string tableName { get; set; }
        public string tableDescription { get; set; }
        public long displayType { get; set; }
        public bool IsDeleted { get; set; }

        /// <summary>
        /// A name with no description gives "HVAC - " followed by nothing. If both are blank the
        /// result is "".
        /// </summary>
        public override string ToString()
        {
            // With a blank name only the description is shown. Example: "HVAC - Filters", or just
            // "Filters".
            return (string.IsNullOrWhiteSpace(tableName) ? "" : tableName + " - ") + tableDescription;
        }
    }
}

namespace FacilityManager.Models
{
    /// <summary>
    /// One value cell in a column. After GetOneToManyForm, Data holds a DateTime, int, decimal or
    /// string according to the column type, or null. Date and IsDeleted are never set by either
    /// conversion.
    /// </summary>
    public class OneToManyRow
    {
        public long Id { get; set; }
        public System.DateTime Date { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Typed as object, so readers must check or cast to the runtime type that the column type
        /// produced.
        /// </summary>
        public object Data { get; set; }
        public bool IsChanged { get; set; }
        public bool IsDeleted { get; set; }
    }
}

namespace FacilityManager.Models
{
    /// <summary>
    /// A PM record with property, assigned employee, equipment location, dates, template and
    /// result. The lists and the recurrence ID array are ignored by SQLite, so they are null after
    /// a load until something fills them.
    /// </summary>
    public class PM : TALRAREL.Mobile.Models.talrarelBaseModel
    {
        public long PropertyId { get; set; }
        public string PropertyName { get; set; }
        public string PropertyCode { get; set; }

        public long EmployeeAssignedId { get; set; }
        public string EmployeeName { get; set; }

        public long EquipmentId { get; set; }
        public string EquipmentName { get; set; }
        public string EquipmentDescription { get; set; }
        public string EquipmentModel { get; set; }
        public string EquipmentSerial { get; set; }
        public long EquipmentBuildingId { get; set; }
        public string EquipmentBuildingCode { get; set; }
        public long EquipmentFloorId { get; set; }
        public string EquipmentFloorCode { get; set; }
        public long EquipmentUnitId { get; set; }
        public string EquipmentUnitCode { get; set; }

        public string Category { get; set; }

        public System.DateTime? ScheduledDate { get; set; }
        public System.DateTime? CompletedDate { get; set; }
        public System.DateTime? RecurrenceDate { get; set; }
        public string Notes { get; set; }
        public string TechnicianNotes { get; set; }
        public FacilityManager.Utils.ResultEnum Result { get; set; }
        public string Status { get; set; }

        public long PMTemplateId { get; set; }
        public string PMTemplateName { get; set; }

        /// <summary>
        /// Five label columns and five field columns stored as plain text with no link between them
        /// in this class.
        /// </summary>
        public string CustomLabel1 { get; set; }
        public string CustomLabel2 { get; set; }
        public string CustomLabel3 { get; set; }
        public string CustomLabel4 { get; set; }
        public string CustomLabel5 { get; set; }
        public string CustomField1 { get; set; }
        public string CustomField2 { get; set; }
        public string CustomField3 { get; set; }
        public string CustomField4 { get; set; }
        public string CustomField5 { get; set; }

        public string Footer { get; set; }

        public System.DateTime? CreatedDate { get; set; }
        /// <summary>
        /// Details and Signatures are not stored with the PM row. A loaded PM has them as null.
        /// </summary>
        [SQLite.Ignore]
        public System.Collections.Generic.List<FacilityManager.Models.PMDetail> Details { get; set; }
        [SQLite.Ignore]
        public System.Collections.Generic.List<Signature> Signatures { get; set; }

        public System.DateTime? LastModifiedDate { get; set; }
        public bool HasImages { get; set; }
        public long PrimaryPhotoId { get; set; }
        public long MaxRowVersion { get; set; }

        [SQLite.Ignore]
        public long[] PMTemplateRecurrenceIds { get; set; }

        [SQLite.Ignore]
        public System.Collections.Generic.List<Attachment> Documents { get; set; }

        [SQLite.Ignore]
        public System.Collections.Generic.List<FacilityManager.Models.PMLabor> Labors { get; set; }
        [SQLite.Ignore]
        public System.Collections.Generic.List<Attachment> UploadAttachments { get; set; }

        /// <summary>
        /// Holds the PM as JSON text, stored alongside the mapped columns.
        /// </summary>
        public string OriginalJSON { get; set; }
    }
}

namespace FacilityManager.Models
{
    /// <summary>
    /// One line of a PM, ordered by Order. It carries its own equipment copy and template and
    /// recurrence references.
    /// </summary>
    public class PMDetail : TALRAREL.Mobile.Models.talrarelBaseModel
    {
        public long PMId { get; set; }
        public FacilityManager.Utils.DetailResultEnum Result { get; set; }

        public string GroupName { get; set; }

        public long EquipmentId { get; set; }
        public string EquipmentName { get; set; }
        public string EquipmentDescription { get; set; }
        public string EquipmentModel { get; set; }
        public string EquipmentSerial { get; set; }

        public string Description { get; set; }

        public long InstructionsId { get; set; }
        public string Instructions { get; set; }

        public long CautionId { get; set; }
        public string Caution { get; set; }
        
        public string Notes { get; set; }
        public int NotesCount { get; set; }
        public int Order { get; set; }
        public long WorkOrderId { get; set; }
        public long AsusrddfId { get; set; }

        public long PMTemplateDetailId { get; set; }
        public long PMTemplateRecurrenceId { get; set; }
        public string PMTemplateRecurrenceName { get; set; }
        public string PMTemplateRecurrenceRule { get; set; }

        public long ContinueTaskPMTemplateRecurrenceId { get; set; }
        public bool ContinueTaskCreated { get; set; }

        public long FromPMDetailId { get; set; }
        public bool IsOutOfSpec { get; set; }

        public int ImageCount { get; set; }
        public int AttachmentCount { get; set; }
        public int DocumentCount { get; set; }
        [SQLite.Ignore]
        public System.Collections.Generic.List<Attachment> Attachments { get; set; }
        /// <summary>
        /// OneToManyData holds the form shape and OTMData holds the flat records.
        /// OneToManyData.GetOTMData and GetOneToManyForm convert between the two, and neither is
        /// stored with this row.
        /// </summary>
        [SQLite.Ignore]
        public FacilityManager.Models.OneToManyForm OneToManyData { get; set; }
        [SQLite.Ignore]
        public System.Collections.Generic.List<FacilityManager.Models.OneToManyData> OTMData { get; set; }

        public long ParentEquipmentId { get; set; }
        public string ParentEquipentName { get; set; }
    }
}

namespace FacilityManager.Models
{
    /// <summary>
    /// Labor on a PM, adapted to ILaborVM in the same way as Labor but with different fields:
    /// PersonId as assignee, Hours as hours and the Start/Finish dates as the labor times.
    /// </summary>
    public class PMLabor : TALRAREL.Mobile.Models.talrarelBaseModel, FacilityManager.Interfaces.ILaborVM
    {
        public long PMId { get; set; }
        public long PersonId { get; set; }
        public string PersonName { get; set; }
        /// <summary>
        /// This text is the only skill information PMLabor keeps. LaborSkill stores the name and no
        /// skill ID.
        /// </summary>
        public string RateDescription { get; set; } //Skill Name
        /// <summary>
        /// Neither rate is exposed through ILaborVM, so labor screens that work only through the
        /// interface cannot see or change them.
        /// </summary>
        public double PayRate { get; set; }
        public double ChargeRate { get; set; }
        public double Hours { get; set; }
        public System.DateTime? StartDateTime { get; set; }
        public System.DateTime? FinishDateTime { get; set; }
        public bool IsDeleted { get; set; }

        //Interface ILaborVM
        [SQLite.Ignore]
        public long LaborId { get { return this.ID; } }

        /// <summary>
        /// WorkId is the PM, and WorkType below is the constant PM. ILaborVM code uses this pair to
        /// tell PM labor from work-order labor.
        /// </summary>
        [SQLite.Ignore]
        public long WorkId { get { return this.PMId; } }

        [SQLite.Ignore]
        public long PropId { get; set; }

        [SQLite.Ignore]
        public string WorkDescription { get; set; }

        [SQLite.Ignore]
        public FacilityManager.Utils.PointerTypeEnum WorkType { get { return FacilityManager.Utils.PointerTypeEnum.PM; } }
        [SQLite.Ignore]
        public long LaborAssignedToId { get { return this.PersonId; } }

        /// <summary>
        /// Null is ignored and the previous skill name stays.
        /// </summary>
        [SQLite.Ignore]
        public Skill LaborSkill { set { if (value != null) this.RateDescription = value.Name; } }
        [SQLite.Ignore]
        public string LaborSkillName { get { return this.RateDescription; } }

        /// <summary>
        /// Aliases Hours, so writing either one changes both.
        /// </summary>
        [SQLite.Ignore]
        public double LaborHours { get { return this.Hours; } set { this.Hours = value; } }

        [SQLite.Ignore]
        public System.DateTime? LaborStartDateTime { get { return this.StartDateTime; } set { this.StartDateTime = value; } }
        [SQLite.Ignore]
        public System.DateTime? LaborFinishDateTime { get { return this.FinishDateTime; } set { this.FinishDateTime = value; } }

        /// <summary>
        /// Not stored, so it is false after a reload.
        /// </summary>
        [SQLite.Ignore]
        public bool Updated { get; set; }
    }
}

namespace FacilityManager.Models
{
    /// <summary>
    /// A PM template record. Its list of equipment IDs is stored as one '^'-joined text column, and
    /// EquipmentFromEquipmentListIds parses and caches that text.
    /// </summary>
    public class PMTemplate : TALRAREL.Mobile.Models.talrarelBaseModel
    {
        public long PropertyId { get; set; }
        public string PropertyName { get; set; }
        public string PropertyCode { get; set; }

        public string Name { get; set; }

        public long EquipmentTypeId { get; set; }
        public string EquipmentTypeName { get; set; }

        public long EquipmentTemplateId { get; set; }
        public string EquipmentTemplateName { get; set; }

        public long EquipmentId { get; set; }
        public string EquipmentName { get; set; }

        public string Category { get; set; }

        public long PositionId { get; set; }
        public string PositionName { get; set; }

        public long EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public string EmployeeCode { get; set; }

        public long PMTemplateOverrideId { get; set; }
        public bool IsInactive { get; set; }
        public System.DateTime? InactiveDate { get; set; }

        /// <summary>
        /// Cache for the parsed list. Null means the list has not been read or assigned yet.
        /// </summary>
        private System.Collections.Generic.List<long> mEquipmentFromEquipmentListIds { get; set; }
        [SQLite.Ignore]
        public System.Collections.Generic.List<long> EquipmentFromEquipmentListIds
        {
            get
            {
                // Built lazily from the serialized text on first read and then cached. Later
                // changes to EquipmentFromEquipmentListIdsSerialized are not picked up once the
                // list exists.
                if (mEquipmentFromEquipmentListIds == null)
                {
                    mEquipmentFromEquipmentListIds = new System.Collections.Generic.List<long>();
                    if (!string.IsNullOrEmpty(EquipmentFromEquipmentListIdsSerialized))
                    {
                        // Ids are joined by '^', for example "12^40^7". long.Parse throws on an
                        // empty piece, so "12^^7" or a trailing '^' fails.
                        mEquipmentFromEquipmentListIds = EquipmentFromEquipmentListIdsSerialized.Split('^').Select(long.Parse).ToList();
                    }
                }
                return mEquipmentFromEquipmentListIds;
            }
            // Assigning null clears the list but keeps the old serialized text. The next read then
            // rebuilds the list from that text.
            set
            {
                mEquipmentFromEquipmentListIds = value;
                if (mEquipmentFromEquipmentListIds != null)
                {
                    // Adding to or removing from the returned list does not update the serialized
                    // text. Only assigning a list does.
                    EquipmentFromEquipmentListIdsSerialized = string.Join("^", mEquipmentFromEquipmentListIds);
                }
            }
        }

        /// <summary>
        /// The stored form of the list. Example: assigning [12, 40, 7] writes "12^40^7". Assigning
        /// an empty list writes "", which reads back as an empty list.
        /// </summary>
        public string EquipmentFromEquipmentListIdsSerialized { get; set; }

        /// <summary>
        /// The setter is internal, so only this assembly can set it.
        /// </summary>
        public bool HasInstances { get; internal set; }

        public long MaskPMTemplateId { get; set; }

        public bool ShowSeparator { get; set; }
    }
}

namespace FacilityManager.Models
{
    /// <summary>
    /// Bundles a list of work orders with one Inspection in a single object. Both members are
    /// public fields, not properties.
    /// </summary>
    public class PostInspectionMobileModel : TALRAREL.Mobile.Models.talrarelBaseModel
    {
        public System.Collections.Generic.List<FacilityManager.Models.WorkOrder> WorkOrders;
        public Inspection CommInspection;
    }
}

namespace FacilityManager.Models
{
    /// <summary>
    /// Bundles a list of work orders with one PM, held in public fields.
    /// </summary>
    public class PostPMMobileModel : TALRAREL.Mobile.Models.talrarelBaseModel
    {
        public System.Collections.Generic.List<FacilityManager.Models.WorkOrder> WorkOrders;
        public PM PM;
    }
}

namespace FacilityManager.Models
{
    /// <summary>
    /// A building offered as a lookup item. Both its label and its placeholder are Code, and
    /// IsSelected notifies bound views when it changes.
    /// </summary>
    public class Building : TALRAREL.Mobile.Models.talrarelBaseModel, FacilityManager.Interfaces.IFMLookup, System.ComponentModel.INotifyPropertyChanged
    {
        public long PropertyId { get; set; }
        /// <summary>
        /// A second name for ID, which IFMLookup uses. It is ignored by SQLite so ID is not stored
        /// twice.
        /// </summary>
        [SQLite.Ignore]
        public long Id {
            get
            {
                return ID;
            }
            set
            {
                ID = value;
            }
        }
        [SQLite.Ignore]
        public string PlaceholderLabel
        {
            get
            {
                return this.Code;
            }
        }
        [SQLite.Ignore]
        public string LookupLabel
        {
            get
            {
                return this.Code;
            }
        }
        /// <summary>
        /// View state only. Not stored, so it is false after a load.
        /// </summary>
        private bool _isSelected;
        [SQLite.Ignore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Every search term must appear in the Code, ignoring case. An empty or null term list
        /// matches everything, and a building with no Code fails any term. The loop does not stop
        /// early; found only goes from true to false.
        /// </summary>
        public bool Filter(System.Collections.Generic.List<string> searchTerms)
        {
            if (searchTerms == null || searchTerms.Count < 1)
                return true;

            bool found = true;
            // Example: with Code "A1-B", the terms ["a1", "b"] match and ["a1", "c"] do not. An
            // empty term always matches, because IndexOf returns 0 for "". A null term throws, but
            // only when Code is not empty.
            foreach (var searchTerm in searchTerms)
            {
                if (!(!string.IsNullOrEmpty(LookupLabel) && LookupLabel.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) != -1))
                {
                    found = false;
                }
            }
            return found;
        }
    }
}

namespace FacilityManager.Models
{
    /// <summary>
    /// A category used as a lookup item, labelled by Value, with a subcategory list. Selection
    /// changes are reported for binding as in Building.
    /// </summary>
    public class Category : TALRAREL.Mobile.Models.talrarelBaseModel, FacilityManager.Interfaces.IFMLookup, System.ComponentModel.INotifyPropertyChanged
    {
        public string Value { get; set; }
        /// <summary>
        /// In memory only. After a load it is null until something fills it.
        /// </summary>
        [SQLite.Ignore]
        public System.Collections.Generic.List<string> Subcategories { get; set; }

        /// <summary>
        /// Subcategories is not stored. Only this text column persists, and nothing shown here
        /// converts between the two.
        /// </summary>
        public string SerializedSubcategories { get; set; }
        /// <summary>
        /// A second name for ID, needed by IFMLookup and not stored.
        /// </summary>
        [SQLite.Ignore]
        public long Id {
            get
            {
                return ID;
            }
            set
            {
                ID = value;
            }
        }
        //  Implementation of IFMLookup interface

        [SQLite.Ignore]
        public string PlaceholderLabel
        {
            // The placeholder and the lookup label are both Value, so a null Value shows nothing
            // and fails every search term.
            get
            {
                return Value;
            }
        }
        [SQLite.Ignore]
        public string LookupLabel
        {
            get
            {
                return Value;
            }
        }
        private bool _isSelected;
        [SQLite.Ignore]
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Same rule as Building.Filter, applied to Value. All terms must match.
        /// </summary>
        public bool Filter(System.Collections.Generic.List<string> searchTerms)
        {
            if (searchTerms == null || searchTerms.Count < 1)
                return true;

            bool found = true;
            // Example: Value "Plumbing" matches ["plum", "ING"] but not ["plum", "roof"]. A null
            // term throws only when Value is not empty.
            foreach (var searchTerm in searchTerms)
            {
                if (!(!string.IsNullOrEmpty(LookupLabel) && LookupLabel.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) != -1))
                {
                    found = false;
                }
            }
            return found;
        }
    }
}
