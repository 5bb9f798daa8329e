/*
 * Keeps a local SQLite copy of the server's setup data and reads it back for the app. PullSetup
 * downloads one Setup object from the web service and, inside one transaction, empties the setup
 * tables and writes the object and its lists out through the Store methods. Those methods flatten
 * lists into '^'-joined strings, JSON text or extra columns, and the Get methods undo that when
 * reading, often adding a blank first entry or falling back to a default object.
 * ShouldPullNewSetup decides when a pull is due by comparing the stored server version with a
 * constant. Running work clocks live as '^'-joined JSON inside the single Setup row: GetSetupBase
 * rebuilds them on every read, and SetClockOpen and SetClockClosed rewrite that row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using FacilityManager.Interfaces;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.WebAPI;
using Newtonsoft.Json;
using Plugin.Connectivity;
using SQLite;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;
using Property = FacilityManager.Models.Property;
using UserSettings = FacilityManager.Models.UserSettings;

namespace FacilityManager.DAL
{
    public class SetupDAL : talrarelBaseDAL
    {
        /// <summary>
        /// Minimum server version number that the app's data access layer will need in order to function properly
        /// </summary>
        private const string ServerVersion = "7.3.0";

        #region Constructors
        /// <summary>
        /// Registers every table this class reads or writes, so each entity type used by PullSetup
        /// and the Get methods must appear here. UserSettings is created here but PullSetup never
        /// clears it, so user settings survive a fresh setup pull.
        /// </summary>
        protected override void CreateTables()
        {
            base.CreateTable<Setup>(CreateFlags.None);
            base.CreateTable<Property>(CreateFlags.None);
            base.CreateTable<Building>(CreateFlags.None);
            base.CreateTable<Floor>(CreateFlags.None);
            base.CreateTable<Unit>(CreateFlags.None);
            base.CreateTable<Status>(CreateFlags.None);
            base.CreateTable<Category>(CreateFlags.None);
            base.CreateTable<Priority>(CreateFlags.None);
            base.CreateTable<OneToManyForm>(CreateFlags.None);
            base.CreateTable<OneToManyColumn>(CreateFlags.None);
            base.CreateTable<Tenant>(CreateFlags.None);
            base.CreateTable<LeaseInfo>(CreateFlags.None);
            base.CreateTable<WorkOrderValidationOptions>(CreateFlags.None);
            base.CreateTable<Skill>(CreateFlags.None);
            base.CreateTable<SkillPropertyXref>(CreateFlags.None);
            base.CreateTable<ItemTypeGroupByProperty>(CreateFlags.None);
            base.CreateTable<WorkOrderDefaultOptions>(CreateFlags.None);
            base.CreateTable<MobileDefaultOptions>(CreateFlags.None);
            base.CreateTable<UDFOption>(CreateFlags.None);
            base.CreateTable<PMDefaultOptions>(CreateFlags.None);
            base.CreateTable<CommInspectionDefaultOptions>(CreateFlags.None);
            base.CreateTable<UserSettings>(CreateFlags.None);
            base.CreateTable<MemoType>(CreateFlags.None);
        }
        #endregion Constructors

        #region Setup Base
        public bool SetupExists()
        {
            // A row counts as existing only if the Setup table has at least one row; its contents
            // are not checked.
            Setup setup = GetSetupBase();
            return setup != null;
        }
        /// <summary>
        /// This function reads the data in from the <see cref="Setup"/> SQLite table and the 
        /// <see cref="SetupDAL.ServerVersion"/>  constant and will determine if the tables need to be
        ///  wiped and new setup data needs to be pulled.
        /// </summary>
        /// <returns>True if the local setup data needs to be wiped and the current server information
        ///  needs to be pulled in. False otherwise.</returns>
        public bool ShouldPullNewSetup()
        {
            // The match is an exact string comparison with the constant, so a stored "7.3.1",
            // "7.3" or a blank value all force a pull just as a missing row does. GetSetupBase
            // runs again inside SetupExists, so the table is read twice, and any saved clocks are
            // parsed twice.
            Setup setup = GetSetupBase();

            //If there is no row in the setup table, then new data should be pulled in
            if (!SetupExists())
                return true;
            else if (String.IsNullOrWhiteSpace(setup.ServerVersion)
                || !ServerVersion.Equals(setup.ServerVersion))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a response that is either successful with the stored Setup in Item, flagged
        /// AuthenticationRequired, or carrying an error message for no connection, a failed request
        /// or an exception. The local tables change only on the success path, and then inside one
        /// transaction.
        /// </summary>
        public async Task<DALResponse<Setup>> PullSetup()
        {
            DALResponse<Setup> setupResponse = new DALResponse<Setup>();
            IActivityIndicatorDialog activityIndicator = null;
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // The indicator is shown only when a connection exists, so the finally block
                    // checks it for null before hiding it.
                    activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
                    activityIndicator.ShowActivityIndicatorDialog(Locale.load_getSetup);

                    SetupService setupService = new SetupService();
                    talrarelWebResponse<Setup> webResponse = await setupService.SendWebRequestAsync();

                    // A 401 returns at once without touching the database; the finally block still
                    // hides the indicator.
                    if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        setupResponse.AuthenticationRequired = true;
                        return setupResponse;
                    }

                    if (webResponse.IsSuccess)
                    {
                        Setup setup = webResponse.Response;
                        // The pull time is stamped locally on the downloaded object before it is
                        // stored.
                        setup.DatePulled = DateTime.Now;

                        // Every delete and insert below runs in one transaction, so a failure in
                        // any Store call leads to Rollback in the catch block and leaves the
                        // previous setup data in place.
                        BeginTransaction();
                        //Delete all the rows from the Setup tables
                        DeleteAll<Property>();
                        // UserSettings is not in this list, so it is kept. The Setup row is
                        // replaced by the downloaded one, so locally saved running clocks are
                        // replaced by whatever the downloaded object carries.
                        DeleteAll<Building>();
                        DeleteAll<Floor>();
                        DeleteAll<Unit>();
                        DeleteAll<Status>();
                        DeleteAll<Category>();
                        DeleteAll<Priority>();
                        DeleteAll<OneToManyForm>();
                        DeleteAll<OneToManyColumn>();
                        DeleteAll<Tenant>();
                        DeleteAll<LeaseInfo>();
                        DeleteAll<WorkOrderValidationOptions>();
                        DeleteAll<ItemTypeGroupByProperty>();
                        DeleteAll<Skill>();
                        DeleteAll<SkillPropertyXref>();
                        DeleteAll<UDFOption>();
                        DeleteAll<WorkOrderDefaultOptions>();
                        DeleteAll<MobileDefaultOptions>();
                        DeleteAll<CommInspectionDefaultOptions>();
                        DeleteAll<PMDefaultOptions>();
                        DeleteAll<MemoType>();
                        DeleteAll<Setup>();
                        //Insert information from setup into all the associated tables

                        InsertOrReplace(setup);
                        // Several Store methods below have no null guard (for example
                        // StoreCategories and StoreItemTypeByPropertyGroups), so a missing list
                        // from the server throws here and rolls back the whole pull.
                        StoreWorkOrderValidationOptions(setup.WOValidationOptions);
                        StoreSkills(setup.SkillList);
                        StoreItemTypeByPropertyGroups(setup.VisibleItemTypesByPropertyList);
                        StoreProperties(setup.PropertyList);
                        StoreBuildings(setup.BuildingList);
                        StoreFloors(setup.FloorList);
                        StoreUnits(setup.UnitList);
                        StoreStatuses(setup.StatusList);
                        StoreCategories(setup.CategoryList);
                        StorePriorities(setup.PriorityList);
                        // PM forms and inspection forms share the OneToManyForm table; GetPMForms
                        // and GetInspectionForms later tell them apart by tableType.
                        StoreOneToManyForms(setup.PMFormList);
                        StoreOneToManyForms(setup.InspectionFormList);
                        StoreTenants(setup.TenantList);
                        StoreWorkOrderDefaultOptions(setup.WODefaultOptions);
                        StoreMobileDefaultOptions(setup.MobileDefaultOptions);
                        StoreCommInspectionDefaultOptions(setup.CIDefaultOptions);
                        StorePMDefaultOptions(setup.PMDefaultOptions);
                        StoreMemoTypes(setup.MemoTypes);
                        // Commit is reached only after every Store call has succeeded.
                        Commit();

                        setupResponse.Success = true;
                        setupResponse.Item = setup;
                    }
                    else
                    {
                        setupResponse.ErrorMessage = webResponse.ErrorMessage;
                    }
                }
                else
                {
                    setupResponse.ErrorMessage = Locale.err_noConn;
                }
            }
            catch (Exception ex)
            {
                // Rollback is attempted only when the failure happened after BeginTransaction;
                // errors from the connectivity check or the web call just set the message.
                if (IsInTransaction)
                    Rollback();
                setupResponse.ErrorMessage = ex.Message;
            }
            finally
            {
                // Runs on every path, including offline and 401, after the connectivity check has
                // been used.
                CrossConnectivity.Dispose();
                if (activityIndicator != null)
                    activityIndicator.HideActivityIndicatorDialog();
            }

            return setupResponse;
        }

        /// <summary>
        /// Load the base setup object from the local database
        /// </summary>
        /// <returns>base Setup object</returns>
        public Setup GetSetupBase()
        {
            // Reads the first row only; the class treats Setup as a single-row table.
            Setup setup = Table<Setup>().FirstOrDefault();

            //Check if we have any clocks saved in the database for the currently logged in user
            if (setup != null && !String.IsNullOrEmpty(setup.SavedRunningClocks))
            {
                //Take all the saved clocks and create objects from them
                string[] clockList = setup.SavedRunningClocks.Split(new char[] { '^' }).Where(s => !String.IsNullOrEmpty(s)).ToArray();
                // The list is rebuilt from SavedRunningClocks on every call, so each caller gets
                // its own objects, and changes to RunningClocks persist only if the setup is
                // written back as SetClockOpen does.
                setup.RunningClocks = new List<ILaborVM>();
                for (int i = 0; i < clockList.Count(); i++)
                {
                    // Each saved clock is JSON for one of three labor types. It is parsed as Labor
                    // first, and a WorkId of 0 means the wrong type was guessed, so it moves on to
                    // InspectionLabor and then PMLabor.
                    try
                    {
                        //The saved clock could be for a work order, inspection, or pm so
                        //we will need to try and deserialize it to all 3
                        ILaborVM clock = JsonConvert.DeserializeObject<Labor>(clockList[i]);
                        // If a fragment deserializes to null, reading WorkId here throws and the
                        // empty catch skips that entry; any other unparseable fragment is dropped
                        // the same way without an error.
                        if (clock.WorkId == 0)
                        {
                            //This is not the right type so try again
                            clock = JsonConvert.DeserializeObject<InspectionLabor>(clockList[i]);
                        }

                        if (clock.WorkId == 0)
                        {
                            //This is not the right type so try again
                            clock = JsonConvert.DeserializeObject<PMLabor>(clockList[i]);
                        }

                        if (clock == null)
                            continue;

                        setup.RunningClocks.Add(clock);
                    }
                    catch(Exception)
                    {
                    }
                }
            }

            return setup;
        }

        /// <summary>
        /// Writes the Equipment UDF definitions alongside the Setup row. Element names change in
        /// place, so a name such as "Color" becomes "EquipmentUDFColor", and calling this twice on
        /// the same object adds the prefix twice.
        /// </summary>
        public void InsertOrReplace(Setup setup)
        {
            //Take all of the Equipment UDF options and update them to have the prefix 'EquipmentUDF'
            //so they don't conflict with Work Order or Unit UDFs
            if (setup.EquipmentUDFSetup != null)
            {
                for(int i = 0; i < setup.EquipmentUDFSetup.Count(); i++)
                {
                    setup.EquipmentUDFSetup[i].UDFElement = "EquipmentUDF" + setup.EquipmentUDFSetup[i].UDFElement;
                }

                InsertAll(setup.EquipmentUDFSetup, true);
            }

            // The cast selects the base class overload for the Setup row itself; without it this
            // call would resolve back to this method.
            InsertOrReplace((talrarelBaseModel)setup);
        }

        /// <summary>
        /// Item types are stored per group as JSON in SerializedItemTypes by
        /// StoreItemTypeByPropertyGroups and parsed back here. Any failure, such as invalid JSON in
        /// one row, returns an empty list rather than a partial one.
        /// </summary>
        public List<ItemTypeGroupByProperty> GetVisibleItemTypeGroupsByProperties()
        {
            List<ItemTypeGroupByProperty> itemTypeGroups = new List<ItemTypeGroupByProperty>();
            try
            {
                itemTypeGroups = Table<ItemTypeGroupByProperty>().ToList();

                foreach (var group in itemTypeGroups)
                {
                    group.ItemTypes = JsonConvert.DeserializeObject<List<ItemType>>(group.SerializedItemTypes);
                }
            }
            catch (Exception ex)
            {
                itemTypeGroups = new List<ItemTypeGroupByProperty>();
            }
            return itemTypeGroups;
        }

        /// <summary>
        /// Returns all skills with their property links attached, filtered to one property when
        /// propId is non-zero. Skills without links count as valid for every property. Example:
        /// skill A is linked to properties 5 and 7 and skill B has no links; propId 7 gives A and
        /// B, and propId 9 gives only B.
        /// </summary>
        public List<Skill> GetSkills(long propId = 0)
        {
            List<Skill> skills = Table<Skill>().ToList();
            // A shallow copy of the list taken before the join, so a failure can fall back to the
            // unfiltered skills. The Skill objects themselves are shared, so any Properties
            // already set stay on them.
            var backup = new List<Skill>(skills);
            var xrefTable = Table<SkillPropertyXref>();
            try
            {
                // When the link table is empty, no filtering happens even if propId is set; every
                // skill gets an empty Properties list.
                if (xrefTable.Count() > 0)
                {
                    skills = skills.GroupJoin(xrefTable, rSkill => rSkill.ID, xref => xref.SkillId, (rSkill, xRefs) =>
                    {
                        rSkill.Properties = xRefs.ToList();
                        return rSkill;
                    }).ToList();
                    if (propId != 0)
                        skills = skills.Where(s => s.Properties == null || s.Properties.Count == 0 || s.Properties.Any(x => x.PropertyId == propId)).ToList();
                }
                else
                {
                    skills.ForEach(s => s.Properties = new List<SkillPropertyXref>());
                }
            }
            catch (Exception ex)
            {
                skills = backup;
            }
            finally
            {
                // Runs on both the success and the failure path, so the result always starts with
                // a blank skill whose ID is 0, and its count is one more than the number of
                // matching skills.
                skills.Insert(0, new Skill() { ID = 0, Name = "", PayAmount = 0, BillAmount = 0, Properties = new List<SkillPropertyXref>() });
            }
            return skills;
        }

        /// <summary>
        /// Unlike the other option getters, this returns null when no row exists instead of a new
        /// default object.
        /// </summary>
        public WorkOrderValidationOptions GetWorkOrderValidationOptions()
        {
            var woValOptions = Table<WorkOrderValidationOptions>()?.ToList();
            return woValOptions.FirstOrDefault();
        }

        /// <summary>
        /// Like the mobile, inspection and PM getters below, this never returns null; a missing row
        /// yields a freshly built object that has not been saved.
        /// </summary>
        public WorkOrderDefaultOptions GetWorkOrderDefaultOptions()
        {
            WorkOrderDefaultOptions defaultOptions = Table<WorkOrderDefaultOptions>().FirstOrDefault();

            //Even if there are no saved default options, return a default object
            if (defaultOptions == null)
                defaultOptions = new WorkOrderDefaultOptions();

            return defaultOptions;
        }

        public MobileDefaultOptions GetMobileDefaultOptions()
        {
            MobileDefaultOptions defaultOptions = Table<MobileDefaultOptions>().FirstOrDefault();

            //Even if there are no saved default options, return a default object
            if (defaultOptions == null)
                defaultOptions = new MobileDefaultOptions();

            // Only UDF rows whose element name contains "Mobile" belong to these options. Their
            // allowed values were joined with '^' by StoreMobileDefaultOptions and are split back
            // into a list here; rows with no serialized values keep a null UDFListItems.
            List<UDFOption> udfOptions = Table<UDFOption>().Where(udf => udf.UDFElement.Contains("Mobile"))?.ToList();
            if (udfOptions != null)
            {
                //Each of the options's list of possible values is a string of delimited values,
                //now it needs to be broken up into a real list so they can be shown in the pickers
                foreach (var option in udfOptions)
                {
                    if (option.SerializedUDFListItems != null)
                    {
                        option.UDFListItems = option.SerializedUDFListItems?.Split(new char[] { '^' }).ToList();
                    }
                }
            }
            else
                udfOptions = new List<UDFOption>();

            // UDFOptions is always set, even if to an empty list, so callers can enumerate it
            // without a null check.
            defaultOptions.UDFOptions = udfOptions;
            return defaultOptions;
        }

        public CommInspectionDefaultOptions GetCommInspectionDefaultOptions()
        {
            CommInspectionDefaultOptions defaultOptions = Table<CommInspectionDefaultOptions>().FirstOrDefault();

            //Even if there are no saved default options, return a default object
            if (defaultOptions == null)
                defaultOptions = new CommInspectionDefaultOptions();

            return defaultOptions;
        }

        public PMDefaultOptions GetPMDefaultOptions()
        {
            PMDefaultOptions defaultOptions = Table<PMDefaultOptions>().FirstOrDefault();

            //Even if there are no saved default options, return a default object
            if (defaultOptions == null)
                defaultOptions = new PMDefaultOptions();

            return defaultOptions;
        }

        public List<Property> GetProperties()
        {
            return Table<Property>().ToList();
        }

        /// <summary>
        /// Returns null both when the table is empty and when no property has that ID.
        /// </summary>
        public Property GetProperty(long id)
        {
            Property property = null;
            var props = Table<Property>();
            if (props != null && props.Count() > 0)
            {
                property = props.FirstOrDefault(p => p.ID == id);
            }
            return property;
        }

        /// <summary>
        /// The nested Address object is copied into flat columns on each property before storing,
        /// because the table holds those separate fields. Properties with a null Address keep
        /// whatever flat values they already carry.
        /// </summary>
        public void StoreProperties(List<Property> properties)
        {
            if (properties == null || properties.Count == 0)
                return;

            //Manually flatten out the address portion of the property into its separate fields
            foreach (var p in properties)
            {
                if (p.Address != null)
                {
                    p.Address1 = p.Address.Address1;
                    p.Address2 = p.Address.Address2;
                    p.Address3 = p.Address.Address3;
                    p.Address4 = p.Address.Address4;
                    p.City = p.Address.City;
                    p.State = p.Address.State;
                    p.ZipCode = p.Address.ZipCode;
                    p.Country = p.Address.Country;
                }
            }

            //Insert all of the properties into the database
            InsertOrReplaceAll(properties);
        }

        public List<Building> GetBuildings()
        {
            return Table<Building>().ToList();
        }

        public void StoreBuildings(List<Building> buildings)
        {
            if (buildings == null || buildings.Count == 0)
                return;

            //Insert all of the buildings into the database
            InsertOrReplaceAll(buildings);
        }

        public List<Floor> GetFloors()
        {
            return Table<Floor>().ToList();
        }

        public void StoreFloors(List<Floor> floors)
        {
            if (floors == null || floors.Count == 0)
                return;

            //Insert all of the floors into the database
            InsertOrReplaceAll(floors);
        }

        public List<Unit> GetUnits()
        {
            return Table<Unit>().ToList();
        }

        /// <summary>
        /// Filters in the query, so only that property's units are loaded.
        /// </summary>
        public List<Unit> GetUnits(long propertyId)
        {
            return Table<Unit>().Where(u => u.PropertyId == propertyId).ToList();
        }

        public void StoreUnits(List<Unit> units)
        {
            if (units == null || units.Count == 0)
                return;

            //Insert all of the units into the database
            InsertOrReplaceAll(units);
        }

        /// <summary>
        /// Each status's reasons come back from the '^'-joined column with a blank first entry. A
        /// status stored with no reasons yields ["", ""], because splitting an empty string gives
        /// one empty item. A null SerializedReasons on any row throws, and the whole result becomes
        /// an empty list.
        /// </summary>
        public List<Status> GetStatuses()
        {
            List<Status> status = new List<Status>();
            try
            {
                status = Table<Status>().ToList();
                foreach (Status s in status)
                {
                    s.Reasons = s.SerializedReasons.Split(new char[] { '^' }).ToList();
                    s.Reasons.Insert(0, "");
                }
            }
            catch (Exception ex)
            {
                status = new List<Status>();
            }

            return status;
        }

        /// <summary>
        /// Joins each status's Reasons with '^' for storage, so GetStatuses can split them again; a
        /// null Reasons list makes string.Join throw.
        /// </summary>
        public void StoreStatuses(List<Status> statuses)
        {
            if (statuses == null || statuses.Count == 0)
                return;

            foreach (Status status in statuses)
            {
                status.SerializedReasons = string.Join("^", status.Reasons);
            }

            //Insert all of the statuses into the database
            InsertAll(statuses, true);
        }

        /// <summary>
        /// Subcategories are split back from the '^'-joined column; any failure, such as a null
        /// serialized value, returns an empty list.
        /// </summary>
        public List<Category> GetCategories()
        {
            List<Category> cats;
            try
            {
                cats = Table<Category>().ToList();
                foreach (Category c in cats)
                {
                    c.Subcategories = c.SerializedSubcategories.Split(new char[] { '^' }).ToList();
                }
            }
            catch (Exception ex)
            {
                cats = new List<Category>();
            }

            return cats;
        }

        /// <summary>
        /// There is no null or empty guard here; a null list throws on the foreach, and a category
        /// with null Subcategories throws in string.Join.
        /// </summary>
        public void StoreCategories(List<Category> categories)
        {
            foreach (var c in categories)
            {
                c.SerializedSubcategories = string.Join("^", c.Subcategories);
            }

            //Insert all of the categories into the database
            InsertAll(categories, true);
        }

        /// <summary>
        /// The property link rows nested in each skill are stored in their own table first, then
        /// the skills. GetSkills rejoins them by SkillId. A skill whose Properties is null makes
        /// SelectMany throw.
        /// </summary>
        public void StoreSkills(List<Skill> skills)
        {
            if (skills == null || skills.Count == 0)
                return;

            InsertOrReplaceAll(skills.SelectMany(s => s.Properties));

            //Insert all of the skills into the database
            InsertOrReplaceAll(skills);
        }

        /// <summary>
        /// Each group's item types are stored as JSON text in one column, to be parsed again by
        /// GetVisibleItemTypeGroupsByProperties; a null groups list throws.
        /// </summary>
        public void StoreItemTypeByPropertyGroups(List<ItemTypeGroupByProperty> groups)
        {
            foreach (var group in groups)
            {
                group.SerializedItemTypes = JsonConvert.SerializeObject(group.ItemTypes);
            }

            InsertOrReplaceAll(groups);
        }

        public void StoreWorkOrderValidationOptions(WorkOrderValidationOptions options)
        {
            InsertOrReplace(options);
        }

        public void StoreWorkOrderDefaultOptions(WorkOrderDefaultOptions DefaultOptions)
        {
            if(DefaultOptions == null)
                return;

            InsertOrReplace(DefaultOptions);
        }

        /// <summary>
        /// Stores the UDF option rows in the UDFOption table and the options object in its own
        /// table. GetMobileDefaultOptions later reattaches the UDFs by the "Mobile" name filter,
        /// not by a key.
        /// </summary>
        public void StoreMobileDefaultOptions(MobileDefaultOptions DefaultOptions)
        {
            if (DefaultOptions == null)
                return;

            var udfOptionsToSave = new List<UDFOption>();

            if (DefaultOptions.UDFOptions != null && DefaultOptions.UDFOptions.Count > 0)
            {
                foreach (var udfOption in DefaultOptions.UDFOptions)
                {
                    //Convert the list of acceptable UDF entries in the UDF Option to a string with a 
                    //delimiting character to store it in the table
                    if (udfOption.UDFListItems != null && udfOption.UDFListItems.Count > 0)
                    {
                        udfOption.SerializedUDFListItems = String.Join("^", udfOption.UDFListItems);
                    }

                    udfOptionsToSave.Add(udfOption);
                }
            }

            //Store the updated UDF Options
            InsertAll(udfOptionsToSave, true);

            //Save off the Mobile Default Options
            InsertOrReplace(DefaultOptions);
        }

        public void StoreCommInspectionDefaultOptions(CommInspectionDefaultOptions DefaultOptions)
        {
            if (DefaultOptions == null)
                return;

            InsertOrReplace(DefaultOptions);
        }

        public void StorePMDefaultOptions(PMDefaultOptions DefaultOptions)
        {
            if (DefaultOptions == null)
                return;

            InsertOrReplace(DefaultOptions);
        }

        /// <summary>
        /// An empty or null list stores nothing, and since PullSetup has already cleared the table,
        /// the table stays empty.
        /// </summary>
        public void StoreMemoTypes(List<MemoType> types)
        {
            if (types == null || types.Count == 0)
                return;

            //Insert all of the memo types into the database
            InsertAll(types, true);
        }

        /// <summary>
        /// Any error reading the table yields an empty list instead of an exception.
        /// </summary>
        public List<Priority> GetPriorities()
        {
            try
            {
                return Table<Priority>().ToList();
            }
            catch (Exception ex)
            {
                return new List<Priority>();
            }


        }

        public void StorePriorities(List<Priority> priorities)
        {
            if (priorities == null || priorities.Count == 0)
                return;

            //Insert all of the priorities into the database
            InsertAll(priorities, true);
        }

        /// <summary>
        /// Returns only forms of type PMDetail, each with its column rows matched by table name,
        /// behind a blank entry with ID 0. On any failure the result is just that blank entry, so
        /// the list never comes back empty.
        /// </summary>
        public List<OneToManyForm> GetPMForms()
        {
            List<OneToManyForm> pmForms = new List<OneToManyForm>();

            try
            {
                pmForms = Table<OneToManyForm>().Where(f => f.tableType == PointerTypeEnum.PMDetail)?.ToList();

                // All column rows are loaded once and filtered in memory for each form.
                var oneToManyCols = Table<OneToManyColumn>().ToList();

                foreach (var form in pmForms)
                {
                    //Loop through the One To Many sets and attach the list of value and column pairs to the object
                    form.oneToManyList = oneToManyCols.Where(c => c.TableName.Equals(form.tableName)).ToList();
                }

                pmForms.Insert(0, new OneToManyForm() { ID = 0, tableName = "", tableDescription = "" });

            }
            catch (Exception ex)
            {
                pmForms = new List<OneToManyForm>();
                pmForms.Insert(0, new OneToManyForm() { ID = 0, tableName = "", tableDescription = "" });
            }

            return pmForms;
        }

        /// <summary>
        /// Same shape as GetPMForms but for the CommInspectionDetail type: a blank entry with ID 0
        /// always comes first, and it is the only entry if anything fails.
        /// </summary>
        public List<OneToManyForm> GetInspectionForms()
        {
            List<OneToManyForm> inspectionForms = new List<OneToManyForm>();

            try
            {
                inspectionForms = Table<OneToManyForm>().Where(f => f.tableType == PointerTypeEnum.CommInspectionDetail)?.ToList();

                // Not materialized here, so the column table is queried again for each form in the
                // loop below.
                var oneToManyCols = Table<OneToManyColumn>();

                if (inspectionForms != null && inspectionForms.Count > 0)
                {
                    foreach (var form in inspectionForms)
                    {
                        //Loop through the One To Many sets and attach the list of value and column pairs to the object
                        form.oneToManyList = oneToManyCols.Where(c => c.TableName.Equals(form.tableName)).ToList();
                    }
                }

                inspectionForms.Insert(0, new OneToManyForm() { ID = 0, tableName = "", tableDescription = "" });

            }
            catch (Exception ex)
            {
                inspectionForms = new List<OneToManyForm>();
                inspectionForms.Insert(0, new OneToManyForm() { ID = 0, tableName = "", tableDescription = "" });
            }

            return inspectionForms;
        }

        /// <summary>
        /// Stores the forms first and then each form's column rows; OneToManyColumn rows are later
        /// tied back to forms by TableName, not by a key.
        /// </summary>
        public void StoreOneToManyForms(List<OneToManyForm> forms)
        {
            if (forms == null || forms.Count == 0)
                return;

            InsertAll(forms, true);
            foreach (var f in forms)
            {
                InsertAll(f.oneToManyList, true);
            }
        }

        /// <summary>
        /// Attaches each tenant's lease rows by TenantId. Tenants with no leases keep
        /// LeaseInformation as loaded from the table rather than getting an empty list.
        /// </summary>
        public List<Tenant> GetTenants()
        {
            var tenants = Table<Tenant>().ToList();
            var leases = Table<LeaseInfo>().ToList();
       
            return tenants.GroupJoin(leases, tenant => tenant.ID, lease => lease.TenantId, (tenant, leaseGroup) =>
            {
                if (leaseGroup.Count() > 0)
                    tenant.LeaseInformation = leaseGroup.ToList();
                return tenant;
            }).ToList();
        }

        public List<Tenant> GetTenants(long propertyId)
        {
            // IDs of zero or below are treated as no property and return an empty list without a
            // query.
            if (propertyId <= 0)
                return new List<Tenant>();

            var tenants = Table<Tenant>().Where(t => t.PropertyId == propertyId).ToList();
            // All lease rows are loaded, not just this property's, and the join narrows them to
            // the selected tenants.
            var leases = Table<LeaseInfo>().ToList();

            tenants = tenants.GroupJoin(leases, tenant => tenant.ID, lease => lease.TenantId, (tenant, leaseGroup) =>
            {
                if (leaseGroup.Count() > 0)
                    tenant.LeaseInformation = leaseGroup.ToList();
                return tenant;
            }).ToList();

            return tenants;
        }

        /// <summary>
        /// Finds the tenant through the first lease row that references the unit. It returns null
        /// when no lease names that unit; when several leases do, only the first one found is used.
        /// </summary>
        public Tenant GetTenant(long unitId)
        {
            //Grab the lease information that references this unit
            var lease = Table<LeaseInfo>().Where(l => l.UnitId == unitId).FirstOrDefault();

            if (lease == null)
                return null;

            return Load<Tenant>(lease.TenantId);
        }

        public void StoreTenants(List<Tenant> tenants)
        {
            if (tenants == null || tenants.Count == 0)
                return;

            // Tenants are stored before their leases. Each lease then gets its TenantId from the
            // owning tenant, so the join in GetTenants matches even if the server left that field
            // unset.
            InsertOrReplaceAll(tenants);
            foreach (Tenant tenant in tenants)
            {
                if (tenant.LeaseInformation != null && tenant.LeaseInformation.Count > 0)
                {
                    foreach (var l in tenant.LeaseInformation)
                        l.TenantId = tenant.ID;
                    InsertAll(tenant.LeaseInformation, true);
                }
            }
        }

        public void UpdateUserSettings(UserSettings setting)
        {
            Save(setting, true);
        }

        /// <summary>
        /// Returns the stored settings or, when none are saved, a new unsaved object that sorts
        /// work orders, PMs and inspections by ID in ascending order.
        /// </summary>
        public UserSettings GetUserSettings()
        {
            UserSettings setting = Table<UserSettings>().FirstOrDefault();

            //By default, sort every type by ID in ascending order
            if (setting == null)
            {
                setting = new UserSettings()
                {
                    WOSortBy = SortByEnum.Id,
                    WOSortAsc = true,
                    PMSortBy = SortByEnum.Id,
                    PMSortAsc = true,
                    CISortBy = SortByEnum.Id,
                    CISortAsc = true
                };
            }
            return setting;
        }

        /// <summary>
        /// Returns null when the table is empty or no building has the ID. The same pattern is used
        /// for floors and units below.
        /// </summary>
        public string GetCodeForBuilding(long buildingId)
        {
            string code = null;
            var buildings = Table<Building>();
            if (buildings != null && buildings.Count() > 0)
            {
                var building = buildings.Where(b => b.ID == buildingId).FirstOrDefault();
                if (building != null)
                {
                    code = building.Code;
                }
            }
            return code;
        }

        public string GetCodeForFloor(long floorId)
        {
            string code = null;
            var floors = Table<Floor>();
            if (floors != null && floors.Count() > 0)
            {
                var floor = floors.Where(f => f.ID == floorId).FirstOrDefault();
                if (floor != null)
                {
                    code = floor.Code;
                }
            }
            return code;
        }

        public string GetCodeForUnit(long unitId)
        {
            string code = null;
            var units = Table<Unit>();
            if (units != null && units.Count() > 0)
            {
                var unit = units.Where(u => u.ID == unitId).FirstOrDefault();
                if (unit != null)
                {
                    code = unit.Code;
                }
            }
            return code;
        }

        public List<MemoType> GetMemoTypes()
        {
            return Table<MemoType>().ToList();
        }

        #endregion Setup Base

        #region Running Clocks
        /// <summary>
        /// Builds a confirmation message listing open clocks, one line per work type, for example
        /// "Work Orders: 12, 15" followed by a line with a single PM ID. It returns an empty string
        /// when no clocks are saved.
        /// </summary>
        public string GetRunningClocks()
        {
            Setup setup = GetSetupBase();
            if (setup != null && setup.RunningClocks != null && setup.RunningClocks.Count() > 0)
            {
                // Clocks whose WorkType is not one of the three handled below add no text to the
                // message, but they still count toward the singular or plural choice.
                var groupRunningClocks = setup.RunningClocks.GroupBy(l => l.WorkType);
                string runningClocks = string.Empty;
                foreach (var group in groupRunningClocks)
                {
                    if (!String.IsNullOrEmpty(runningClocks))
                        runningClocks += "\n";
                    if (group.Key == PointerTypeEnum.WorkOrder)
                    {
                        if (group.Count() > 1)
                            runningClocks += String.Format("{0}: {1}", Locale.wosFull, String.Join(", ", group.Select(l => l.WorkId)));
                        else
                            runningClocks += String.Format("{0}: {1}", Locale.woFull, group.First().WorkId);
                    }
                    else if (group.Key == PointerTypeEnum.PM)
                    {
                        if (group.Count() > 1)
                            runningClocks += String.Format("{0}: {1}", Locale.pms, String.Join(", ", group.Select(l => l.WorkId)));
                        else
                            runningClocks += String.Format("{0}: {1}", Locale.pm, group.First().WorkId);
                    }
                    else if (group.Key == PointerTypeEnum.CommInspection)
                    {
                        if (group.Count() > 1)
                            runningClocks += String.Format("{0}: {1}", Locale.inspections, String.Join(", ", group.Select(l => l.WorkId)));
                        else
                            runningClocks += String.Format("{0}: {1}", Locale.inspection, group.First().WorkId);
                    }
                }

                // The choice uses the total number of clocks across all types, so one work order
                // plus one PM picks the plural text. The format string receives a newline as {0}
                // and the built list as {1}.
                if (setup.RunningClocks.Count > 1)
                    runningClocks = String.Format(Locale.confirm_runningClockPlural, "\n", runningClocks);
                else
                    runningClocks = String.Format(Locale.confirm_runningClockSingular, "\n", runningClocks);

                return runningClocks;
            }

            return string.Empty;
        }

        /// <summary>
        /// Appends the clock and rewrites the whole list as '^'-joined JSON in the Setup row.
        /// Nothing is saved if no Setup row exists, and there is no duplicate check, so opening the
        /// same work twice stores two entries.
        /// </summary>
        public void SetClockOpen(ILaborVM item)
        {
            Setup setup = GetSetupBase();
            if (setup != null)
            {
                if (setup.RunningClocks == null)
                    setup.RunningClocks = new List<ILaborVM>();
                setup.RunningClocks.Add(item);
                setup.SavedRunningClocks = String.Join("^", setup.RunningClocks.Select(l => JsonConvert.SerializeObject(l)));
                InsertOrReplace(setup);
            }
        }

        /// <summary>
        /// Removes only the first clock whose WorkId matches, whatever its WorkType. If a work
        /// order and a PM share an ID, the one earlier in the list is removed. Nothing is written
        /// when no clock matches.
        /// </summary>
        public void SetClockClosed(ILaborVM item)
        {
            Setup setup = GetSetupBase();
            if (setup != null && setup.RunningClocks != null && setup.RunningClocks.Count > 0)
            {
                var deleteIndex = setup.RunningClocks.FindIndex(l => l.WorkId == item.WorkId);
                if (deleteIndex >= 0)
                {
                    setup.RunningClocks.RemoveAt(deleteIndex);
                    
                    setup.SavedRunningClocks = String.Join("^", setup.RunningClocks.Select(l => JsonConvert.SerializeObject(l)));
                    InsertOrReplace(setup);
                }
            }
        }
        #endregion Running Clocks
    }
}
