/*
 * Keeps a local SQLite copy of inspections, with their details and labor entries, and syncs it
 * with the server. Related attachments, signatures, one-to-many field values and work orders are
 * handled through the other DALs this class creates. Rows made on the device carry negative IDs
 * until posted. A successful post deletes the local copy and saves the server's version in its
 * place. Most multi-row writes join an open transaction and commit only one they began. Network
 * methods return a DALResponse that sets AuthenticationRequired on a 401; when a post fails, they
 * save locally marked modified so GetDirtyInspections can find the data later.
 */
using FacilityManager.Interfaces;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.WebAPI;
using Newtonsoft.Json;
using Plugin.Connectivity;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;
using Attachment = FacilityManager.Models.Attachment;

namespace FacilityManager.DAL
{
    /// <summary>
    /// Methods that test IsInTransaction before beginning one can run inside a caller's
    /// transaction, such as the ones opened by DeleteInspections or SaveInspectionLocal. Each
    /// helper DAL is created fresh inside the method that uses it and is not held in a field.
    /// </summary>
    public class InspectionDAL : talrarelBaseDAL
    {
        #region constants
        /// <summary>
        /// Status values are matched as exact strings, both in the SQL counts and in the LINQ
        /// filters. Completed and Canceled are treated as terminal states.
        /// </summary>
        private const string STATUS_COMPLETED = "Completed";
        private const string STATUS_CANCELED = "Canceled";
        #endregion

        #region counts
        public long AssignedCount
        {
            get
            {
                // The int from ExecuteScalar is widened to long. An inspection counts when its
                // status is not terminal and it is assigned to the session employee.
                return Database.ExecuteScalar<int>("SELECT COUNT(*) FROM Inspection WHERE Status != ? AND Status != ? AND EmployeeAssignedId = ?", STATUS_COMPLETED, STATUS_CANCELED, FMSession.Employee.ID);
            }
        }
        public long TeamCount
        {
            get
            {
                // EmployeeAssignedId 0 marks an unassigned row. It is excluded here so that those
                // rows are counted only by UnassignedCount.
                return Database.ExecuteScalar<int>("SELECT COUNT(*) FROM Inspection WHERE Status != ? AND Status != ? AND EmployeeAssignedId != ? AND EmployeeAssignedId != 0", STATUS_COMPLETED, STATUS_CANCELED, FMSession.Employee.ID);
            }
        }
        public long UnassignedCount
        {
            get
            {
                return Database.ExecuteScalar<int>("SELECT COUNT(*) FROM Inspection WHERE Status != ? AND Status != ? AND EmployeeAssignedId = 0", STATUS_COMPLETED, STATUS_CANCELED);
            }
        }
        #endregion

        protected override void CreateTables()
        {
            // Creates the three tables this DAL writes directly. Signatures, attachments and
            // one-to-many rows belong to their own DALs.
            CreateTable<Inspection>();
            CreateTable<InspectionDetail>();
            CreateTable<InspectionLabor>();
        }

        /// <summary>
        /// Wipes every local inspection along with all data that hangs off details, templates and
        /// inspections. Anything that fails is rethrown wrapped in a localized message.
        /// </summary>
        public override int DeleteAll<Inspection>()
        {
            int result = 0;
            bool noTransaction = false;
            try
            {
                // noTransaction records whether this call opened the transaction. Only then does
                // it commit or roll back, so a caller's outer transaction stays under that
                // caller's control.
                if (!IsInTransaction)
                {
                    BeginTransaction();
                    noTransaction = true;
                }

                // Dependent data is removed by pointer type first. Then the detail and labor
                // tables are cleared, and the inspections last.
                OneToManyDAL otmDal = new OneToManyDAL();
                otmDal.DeleteOneToManyData(PointerTypeEnum.CommInspectionDetail);

                AttachmentDAL aDAL = new AttachmentDAL();
                aDAL.DeleteAttachments(PointerTypeEnum.CommInspectionDetail, false);
                aDAL.DeleteAttachments(PointerTypeEnum.CommInspectionTemplateDetail, false);

                SignatureDAL sDAL = new SignatureDAL();
                sDAL.DeleteSignatures(PointerTypeEnum.CommInspection);

                base.DeleteAll<InspectionDetail>();
                base.DeleteAll<InspectionLabor>();
                result = base.DeleteAll<Inspection>();

                if (noTransaction)
                {
                    Commit();
                }
            }
            catch (Exception ex)
            {
                result = 0;
                // Only a transaction this call began is rolled back here. An outer caller gets the
                // rethrown exception and must roll back its own transaction.
                if (noTransaction)
                {
                    Rollback();
                }

                throw new Exception(Locale.err_deleteInsps + ": " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Specialized version of Delete All, may or may not delete all Inspections based on the flag specified
        /// </summary>
        public int DeleteAll<T>(bool actuallyAll = true)
        {
            int result;
            bool noTransaction = false;
            try
            {
                if (!IsInTransaction)
                {
                    BeginTransaction();
                    noTransaction = true;
                }

                // When actuallyAll is false, unposted rows are copied into these lists before the
                // wipe and written back after it. When it is true, the lists stay null and the
                // method clears everything, like the parameterless DeleteAll.
                List<Inspection> changedInspections = null;
                List<InspectionDetail> changedInspectionDetails = null;
                List<Signature> changedInspectionSignatures = null;
                List<InspectionLabor> changedInspectionLabors = null;

                OneToManyDAL otmDal = new OneToManyDAL();
                AttachmentDAL aDAL = new AttachmentDAL();
                SignatureDAL sDAL = new SignatureDAL();

                if (!actuallyAll)
                {
                    // Negative IDs mark rows created on the device and not yet posted. Example:
                    // details -1 and -2 on inspection 40, plus labor -1 on inspection 41, give
                    // affectedInspectionIds [40, 40, 41]. The duplicate 40 does no harm because
                    // the list is only used with Contains.
                    changedInspectionDetails = Table<InspectionDetail>().Where(det => det.ID < 0).ToList();
                    changedInspectionLabors = Table<InspectionLabor>().Where(l => l.ID < 0).ToList();
                    List<long> affectedInspectionIds = changedInspectionDetails.Select(det => det.CommInspectionId).Concat(changedInspectionLabors.Select(l => l.CommInspectionId)).ToList();
                    // Only inspections that own an unposted detail or labor are kept. An inspection
                    // with only local signatures is not restored here.
                    changedInspections = Table<Inspection>().Where(insp => affectedInspectionIds.Contains(insp.ID)).ToList();
                    // Signatures are kept only when their RecordId is negative and their Type is
                    // the inspection pointer type.
                    changedInspectionSignatures = Table<Signature>().Where(sig => sig.RecordId < 0 && sig.Type == PointerTypeEnum.CommInspection).ToList();
                }

                // The wipe is the same whichever way the flag is set. Only the restore step below
                // depends on it.
                otmDal.DeleteOneToManyData(PointerTypeEnum.CommInspectionDetail);
                aDAL.DeleteAttachments(PointerTypeEnum.CommInspectionDetail, false);
                aDAL.DeleteAttachments(PointerTypeEnum.CommInspectionTemplateDetail, false);
                sDAL.DeleteSignatures(PointerTypeEnum.CommInspection);

                base.DeleteAll<InspectionDetail>();
                base.DeleteAll<InspectionLabor>();
                result = base.DeleteAll<Inspection>();

                // Restore order is inspections first, then details, signatures and labors.
                // SaveInspectionDetailLocal and SaveInspectionLaborLocal both see the open
                // transaction and join it rather than committing.
                if (!actuallyAll)
                {
                    foreach (var insp in changedInspections)
                    {
                        Save(insp, true);
                    }

                    foreach (var detail in changedInspectionDetails)
                    {
                        // Restored details are stored with modified false. Restored labors below
                        // are stored with modified true.
                        SaveInspectionDetailLocal(detail, false);
                    }

                    sDAL.InsertOrReplaceAll(changedInspectionSignatures);

                    foreach (var labor in changedInspectionLabors)
                    {
                        SaveInspectionLaborLocal(labor, true);
                    }
                }

                if (noTransaction)
                {
                    Commit();
                }
            }
            catch (Exception ex)
            {
                result = 0;
                if (noTransaction)
                {
                    Rollback();
                }

                throw new Exception(Locale.err_deleteInsps + ": " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Deletes one inspection together with its details, their one-to-many data and
        /// attachments, its signatures and its labors. The detail IDs are read first, because the
        /// child deletes are keyed by them and the detail rows themselves are removed afterwards.
        /// </summary>
        public override int Delete<Inspection>(long ID)
        {
            int result = 0;

            bool noTransaction = false;
            try
            {
                if (!IsInTransaction)
                {
                    BeginTransaction();
                    noTransaction = true;
                }

                List<long> detailIds = Table<InspectionDetail>().Where(det => det.CommInspectionId == ID).Select(det => det.ID).ToList();

                OneToManyDAL otmDAL = new OneToManyDAL();
                otmDAL.DeleteOneToManyData(PointerTypeEnum.CommInspectionDetail, detailIds);

                AttachmentDAL aDAL = new AttachmentDAL();
                aDAL.DeleteAttachments(PointerTypeEnum.CommInspectionDetail, detailIds, false);

                SignatureDAL sDAL = new SignatureDAL();
                sDAL.DeleteSignatures(PointerTypeEnum.CommInspection, ID);

                DeleteInspectionDetails(detailIds);
                DeleteInspectionLabors(ID);
                result = base.Delete<Inspection>(ID);

                if (noTransaction)
                {
                    Commit();
                }
            }
            catch (Exception ex)
            {
                if (noTransaction)
                {
                    Rollback();
                }

                // Unlike DeleteAll, this keeps the original exception as the inner exception
                // instead of appending only its message.
                throw new Exception(Locale.err_deleteInsp + ":", ex);
            }

            return result;
        }

        public override int Delete<Inspection>(Inspection item)
        {
            // Deletes by the item's ID, so the cascade above runs for it too.
            return Delete<Inspection>(item.ID);
        }

        /// <summary>
        /// Follows the same cascade as Delete, with two differences. DeleteAttachments gets true as
        /// its final flag where Delete passes false. The work order tied to each detail is also
        /// removed through WorkOrderDAL before the detail rows go.
        /// </summary>
        public int FullDelete(long id)
        {
            int result = 0;
            bool noTransaction = false;
            try
            {
                if (!IsInTransaction)
                {
                    BeginTransaction();
                    noTransaction = true;
                }

                List<long> detailIds = Table<InspectionDetail>().Where(det => det.CommInspectionId == id).Select(det => det.ID).ToList();

                OneToManyDAL otmDAL = new OneToManyDAL();
                otmDAL.DeleteOneToManyData(PointerTypeEnum.CommInspectionDetail, detailIds);

                AttachmentDAL aDAL = new AttachmentDAL();
                aDAL.DeleteAttachments(PointerTypeEnum.CommInspectionDetail, detailIds, true);

                SignatureDAL sDAL = new SignatureDAL();
                sDAL.DeleteSignatures(PointerTypeEnum.CommInspection, id);

                WorkOrderDAL woDAL = new WorkOrderDAL();

                // Work orders are looked up by the detail pointer type and detail ID, so they go
                // while the collected IDs still refer to the details.
                foreach (long detId in detailIds)
                {
                    woDAL.DeleteWorkOrderForDetail(PointerTypeEnum.CommInspectionDetail, detId, true);
                }

                DeleteInspectionDetails(detailIds);
                DeleteInspectionLabors(id);
                result = base.Delete<Inspection>(id);

                if (noTransaction)
                {
                    Commit();
                }
            }
            catch (Exception ex)
            {
                if (noTransaction)
                {
                    Rollback();
                }

                throw new Exception(Locale.err_deleteInsp + ":", ex);
            }

            return result;
        }

        /// <summary>
        /// Stores a batch of server inspections with everything nested in them. Returns 0 for a
        /// null input. If anything throws, it rolls back the whole batch and returns 0 instead of
        /// rethrowing.
        /// </summary>
        public override long InsertOrReplaceAll(IEnumerable<talrarelBaseModel> insps)
        {
            long result = 0;

            try
            {
                if (insps == null)
                {
                    return 0;
                }

                OneToManyDAL otmDAL = new OneToManyDAL();
                AttachmentDAL aDAL = new AttachmentDAL();

                // Begins its own transaction without checking IsInTransaction, so the whole batch
                // commits or rolls back together.
                BeginTransaction();

                // Each element is cast to Inspection. Any other model type throws
                // InvalidCastException, which the catch turns into a rollback and a result of 0.
                foreach (Inspection insp in insps)
                {
                    if (insp.Documents != null)
                    {
                        foreach (Attachment doc in insp.Documents)
                        {
                            aDAL.SaveDocument(doc);
                        }
                    }

                    if (insp.Signatures != null && insp.Signatures.Count > 0)
                    {
                        base.InsertOrReplaceAll(insp.Signatures);
                    }

                    if (insp.Details != null)
                    {
                        base.InsertOrReplaceAll(insp.Details);

                        foreach (var detail in insp.Details)
                        {
                            // One-to-many values arrive serialized in OneToManyData. They are
                            // parsed with GetOTMData only for details whose AsusrddfId is
                            // positive, and each value is saved with false as its modified flag.
                            if (detail.AsusrddfId > 0 && detail.OneToManyData != null)
                            {
                                var otmColumns = OneToManyData.GetOTMData(detail.OneToManyData);

                                if (otmColumns != null)
                                {
                                    foreach (OneToManyData otm in otmColumns)
                                    {
                                        otmDAL.SaveOneToManyData(otm, false);
                                    }
                                }
                            }

                            // Attachments of details and inspection documents both go through
                            // SaveDocument.
                            if (detail.Attachments != null)
                            {
                                foreach (Attachment attach in detail.Attachments)
                                {
                                    aDAL.SaveDocument(attach);
                                }
                            }
                        }
                    }

                    if (insp.Labors != null)
                    {
                        base.InsertOrReplaceAll(insp.Labors);
                    }

                    // SignatureSetup is persisted only through its JSON column. It must be
                    // serialized before the base insert at the end of the method, and
                    // GetInspection deserializes it back.
                    if (insp.SignatureSetup != null)
                    {
                        insp.SignatureSetupJSON = JsonConvert.SerializeObject(insp.SignatureSetup);
                    }
                }

                // Inspection rows are written after all of their children. The value returned is
                // the base class's count for this final insert.
                result = base.InsertOrReplaceAll(insps);
                Commit();
            }
            catch (Exception)
            {
                result = 0;
                Rollback();
            }

            return result;
        }

        /// <summary>
        /// Builds the full object graph for one inspection: details with OTMData and ImageCount,
        /// labors, signatures and SignatureSetup. Returns null if anything throws. For an ID with
        /// no row, either Load throws or result.Details dereferences null, and both paths end in
        /// the catch.
        /// </summary>
        public Inspection GetInspection(long id)
        {
            Inspection result = null;
            try
            {
                result = Load<Inspection>(id);
                // Detail order comes from InspectionDetailOrderComparer. GetErrorsForCI numbers
                // its messages by position in this list, so the order decides which number a
                // message reports.
                result.Details = Table<InspectionDetail>().
                                        Where(detail => detail.CommInspectionId == id).OrderBy(d => d, new InspectionDetailOrderComparer()).
                                        ToList();
                result.Labors = Table<InspectionLabor>().Where(labor => labor.CommInspectionId == id).OrderBy(l => (talrarelBaseModel)l, new LocalItemIdComparer()).ToList();
                // A null JSON column gives a null SignatureSetup, not an empty list.
                result.SignatureSetup = result.SignatureSetupJSON != null ? JsonConvert.DeserializeObject<List<SignatureSetup>>(result.SignatureSetupJSON) : null;

                SignatureDAL sigDAL = new SignatureDAL();
                result.Signatures = sigDAL.GetSignatures(PointerTypeEnum.CommInspection, id);
                OneToManyDAL otmDAL = new OneToManyDAL();
                AttachmentDAL aDAL = new AttachmentDAL();

                foreach (InspectionDetail detail in result.Details)
                {
                    if (detail.AsusrddfId > 0)
                    {
                        // One-to-many data is loaded only for details with a positive AsusrddfId.
                        detail.OTMData = otmDAL.GetOneToManyDataForDetail(detail.ID, detail.AsusrddfId);
                    }

                    // ImageCount is filled here and is not filled by GetInspections. The
                    // failedDetailRequiresPhoto rule in GetErrorsForCI reads it, and
                    // GetErrorsForCI(long) gets its data through this method.
                    detail.ImageCount = aDAL.GetAttachmentCount(PointerTypeEnum.CommInspectionDetail, detail.ID, AttachmentTypeEnum.Image);
                }
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Local detail IDs count downward. The next one is one below the smallest negative ID in
        /// use: with -1 and -4 present, the result is -5; with none present, it is -1. Gaps left by
        /// posted rows are not reused.
        /// </summary>
        public long GetNewInspectionDetailId()
        {
            List<InspectionDetail> list = Table<InspectionDetail>().Where(a => a.ID < 0).ToList();
            if (list != null && list.Count > 0)
            {
                return list.Min(a => a.ID) - 1;
            }
            return -1;
        }

        /// <summary>
        /// Uses the same downward numbering for labors. SaveInspectionLocal and SaveInspectionLabor
        /// call it whenever a labor's ID is 0.
        /// </summary>
        public long GetNewInspectionLaborID()
        {
            List<InspectionLabor> localLabors = Table<InspectionLabor>().Where(l => l.ID < 0).ToList();

            if (localLabors != null && localLabors.Count > 0)
            {
                return localLabors.Min(l => l.ID) - 1;
            }

            return -1;
        }

        /// <summary>
        /// Loads every inspection with its details and labors using three table reads, and groups
        /// them in memory instead of querying once per inspection. Signatures and ImageCount are
        /// not filled. Returns null if anything throws.
        /// </summary>
        public List<Inspection> GetInspections()
        {
            List<Inspection> result = new List<Inspection>();

            try
            {
                result = Table<Inspection>().ToList();

                List<InspectionDetail> resultDetails = Table<InspectionDetail>().ToList();
                List<InspectionLabor> resultLabors = Table<InspectionLabor>().ToList();
                OneToManyDAL otmDAL = new OneToManyDAL();

                foreach (Inspection insp in result)
                {
                    // Details are ordered by their Order field here, while GetInspection uses
                    // InspectionDetailOrderComparer. Labors are ordered by ID.
                    insp.Details = resultDetails.Where(detail => detail.CommInspectionId == insp.ID).OrderBy(d => d.Order).ToList();

                    foreach (InspectionDetail detail in insp.Details)
                    {
                         if (detail.AsusrddfId > 0)
                         {
                             detail.OTMData = otmDAL.GetOneToManyDataForDetail(detail.ID, detail.AsusrddfId);
                         }
                    }

                    insp.Labors = resultLabors.Where(labor => labor.CommInspectionId == insp.ID).OrderBy(d => d.ID).ToList();
                }
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }

        public List<Inspection> GetAssignedInspections(TaskFilter filter = null)
        {
            // Keeps inspections assigned to the session employee whose Status is not Completed.
            var result = GetInspections().Where(I => I.EmployeeAssignedId == FMSession.Employee.ID && !(I.Status == STATUS_COMPLETED)).ToList();

            if (filter != null)
            {
                // Both date bounds are optional and inclusive, checked against CreatedDate. A null
                // or empty PropIds means any property. Example: with FromDate set, ToDate null and
                // PropIds [7], the result keeps inspections created on or after FromDate at
                // property 7.
                result = result.Where(w =>
                {
                    if ((filter.FromDate == null || (w.CreatedDate >= filter.FromDate)) &&
                        (filter.ToDate == null || (w.CreatedDate <= filter.ToDate)))
                    {
                        if ((filter.PropIds == null || filter.PropIds.Count <= 0) ||
                            (filter.PropIds.Contains(w.PropertyId)))
                        {
                            return true;
                        }
                    }

                    return false;
                }).ToList();
            }

            return result;
        }

        public List<Inspection> GetTeamInspections()
        {
            long employeeId = FMSession.Employee.ID;
            List<Inspection> result = GetInspections();

            if (result != null)
            {
                // Filters in memory after GetInspections. A null result, meaning the load failed,
                // is passed through unchanged.
                result = result.Where(ci => !ci.Status.Equals(STATUS_COMPLETED)
                                            && ci.EmployeeAssignedId > 0
                                            && !(ci.EmployeeAssignedId == employeeId)).ToList();
            }

            return result;
        }

        public List<Inspection> GetUnassignedInspections()
        {
            List<Inspection> result = GetInspections();

            if (result != null)
            {
                // Calls Status.Equals directly, so each stored inspection must have a non-null
                // Status.
                result = result.Where(ci => !ci.Status.Equals(STATUS_COMPLETED)
                                            && ci.EmployeeAssignedId == 0).ToList();
            }

            return result;
        }

        /// <summary>
        /// Asks the server for the inspections of one property and template. Nothing is written
        /// locally. Success is set only on a successful response. A 401 sets
        /// AuthenticationRequired, and other failures set a localized message.
        /// </summary>
        public async Task<DALResponse<List<Inspection>>> GetInspectionInstances(long propId, long templateId)
        {
            var response = new DALResponse<List<Inspection>>();
            var result = new List<Inspection>();

            try
            {
                var service = new InspectionInstanceService(new Dictionary<string, string>
                {
                    { "properties", propId.ToString() },
                    { "templates", templateId.ToString() }
                });
                var webResponse = await service.SendWebRequestAsync();
                if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                }
                else if (webResponse.IsSuccess)
                {
                    result = webResponse.Response;

                    response.Item = result;
                    response.Success = true;
                }
                else
                {
                    response.ErrorMessage = Locale.err_pullInspInstances;
                }

                return response;
            }
            catch (Exception ex)
            {
                // An exception replaces the response with a fresh one that carries only the
                // exception message.
                response = new DALResponse<List<Inspection>>();
                response.Success = false;
                response.ErrorMessage = ex.Message;

                return response;
            }
        }

        /// <summary>
        /// Collects every inspection that has something to upload. Sources are modified
        /// inspections, details and labors, details with dirty attachments, dirty signatures, and
        /// dirty work orders created from a detail. Keying the dictionary by inspection ID means
        /// each inspection is loaded once, by the first source that reaches it. Any exception
        /// discards the partial result and returns an empty list.
        /// </summary>
        public List<Inspection> GetDirtyInspections()
        {
            Dictionary<long, Inspection> insps = new Dictionary<long, Inspection>();

            try
            {
                List<Inspection> changedInspections = Table<Inspection>().Where(ci => ci.IsModified).ToList();
                List<InspectionDetail> changedInspectionDetails = Table<InspectionDetail>().Where(cid => cid.IsModified).ToList();
                List<long> detailsWithDirtyAttachments = new AttachmentDAL().GetDirtyObjectIDsOfTypeWithDirtyAttachments(PointerTypeEnum.CommInspectionDetail);
                List<Signature> changedSignatures = new SignatureDAL().GetDirtySignatures(PointerTypeEnum.CommInspection);
                List<InspectionLabor> changedLabors = GetDirtyInspectionLabors();
                // A dirty work order with a nonzero CommInspectionDetailSourceId brings in the
                // inspection that owns that detail.
                List<long> workOrderSourceIds = new WorkOrderDAL().GetDirtyWorkOrders().Where(w => w.CommInspectionDetailSourceId != 0).Select(w => w.CommInspectionDetailSourceId).ToList();

                foreach (long detailID in detailsWithDirtyAttachments)
                {
                    // Attachments may point at a detail that is no longer stored locally, so a
                    // null result is skipped here.
                    InspectionDetail detail = GetInspectionDetail(detailID);

                    if (detail != null && !insps.ContainsKey(detail.CommInspectionId))
                    {
                        insps[detail.CommInspectionId] = GetInspection(detail.CommInspectionId);
                    }
                }

                foreach (Signature signature in changedSignatures)
                {
                    // For this pointer type, a signature's RecordId holds the inspection ID.
                    if (!insps.ContainsKey(signature.RecordId))
                    {
                        insps[signature.RecordId] = GetInspection(signature.RecordId);
                    }
                }

                foreach (long srcID in workOrderSourceIds)
                {
                    InspectionDetail detail = GetInspectionDetail(srcID);

                    if (detail != null && !insps.ContainsKey(detail.CommInspectionId))
                    {
                        insps[detail.CommInspectionId] = GetInspection(detail.CommInspectionId);
                    }
                }

                // Plain modified flags are checked after the linked sources. An inspection already
                // added by a linked source is not loaded a second time.
                foreach (Inspection insp in changedInspections)
                {
                    if (!insps.ContainsKey(insp.ID))
                    {
                        insps[insp.ID] = GetInspection(insp.ID);
                    }
                }

                foreach (InspectionDetail det in changedInspectionDetails)
                {
                    if (!insps.ContainsKey(det.CommInspectionId))
                    {
                        insps[det.CommInspectionId] = GetInspection(det.CommInspectionId);
                    }
                }

                foreach (InspectionLabor labor in changedLabors)
                {
                    if (!insps.ContainsKey(labor.CommInspectionId))
                    {
                        insps[labor.CommInspectionId] = GetInspection(labor.CommInspectionId);
                    }
                }
            }
            catch (Exception)
            {
                return new List<Inspection>();
            }

           return insps.Values.ToList();
        }

        /// <summary>
        /// Chooses which modified labors count as ready to send. When CheckElementPermission grants
        /// FM_DISABLELABORPUNCHCLOCKMODE, every modified labor counts. Otherwise a labor counts
        /// only once FinishDateTime is set, so an entry that is still running is held back. Errors
        /// are swallowed, and whatever list exists at that point is returned.
        /// </summary>
        public List<InspectionLabor> GetDirtyInspectionLabors()
        {
            List<InspectionLabor> changedLabors = new List<InspectionLabor>();

            try
            {
                if (FMSession.CheckElementPermission("FM_DISABLELABORPUNCHCLOCKMODE"))
                {
                    changedLabors = Table<InspectionLabor>().Where(l => l.IsModified).ToList();
                }
                else
                {
                    changedLabors = Table<InspectionLabor>().Where(l => l.IsModified && l.FinishDateTime != null).ToList();
                }
            }
            catch (Exception) { }

            return changedLabors;
        }

        /// <summary>
        /// Prunes local inspections down to those whose IDs are in IdsToKeep, inside one
        /// transaction. Any failure rolls back and is rethrown wrapped. Example: stored inspections
        /// 3, 5 and 9 with IdsToKeep [5] give inspsToDelete [3, 9] and run "DELETE FROM Inspection
        /// WHERE ID IN (3,9)".
        /// </summary>
        public void DeleteInspections(List<long> IdsToKeep)
        {
            try
            {
                BeginTransaction();

                if (IdsToKeep == null || IdsToKeep.Count == 0)
                {
                    // A null or empty keep list deletes everything. DeleteAll sees the open
                    // transaction and leaves the commit to this method.
                    DeleteAll<Inspection>(true);
                }
                else
                {
                    List<long> detailsToDelete = Table<InspectionDetail>().Where(d => !IdsToKeep.Contains(d.CommInspectionId)).Select(d => d.ID).ToList();
                    List<long> inspsToDelete = Table<Inspection>().Where(i => !IdsToKeep.Contains(i.ID)).Select(i => i.ID).ToList();

                    // When every stored inspection is in the keep list, the method commits and
                    // returns without touching any table.
                    if (inspsToDelete == null || inspsToDelete.Count == 0)
                    {
                        Commit();
                        return;
                    }

                    OneToManyDAL otmDal = new OneToManyDAL();
                    // Child data is removed by the collected detail and inspection IDs before the
                    // parent rows. The IDs are joined with commas straight into the IN lists.
                    otmDal.DeleteOneToManyData(PointerTypeEnum.CommInspectionDetail, detailsToDelete);

                    AttachmentDAL aDAL = new AttachmentDAL();
                    aDAL.DeleteAttachments(PointerTypeEnum.CommInspectionDetail, detailsToDelete, false);

                    SignatureDAL sDAL = new SignatureDAL();
                    sDAL.DeleteSignatures(PointerTypeEnum.CommInspection, inspsToDelete);

                    DeleteInspectionDetails(detailsToDelete);
                    DeleteInspectionLabors(inspsToDelete);

                    Execute(string.Format("DELETE FROM Inspection WHERE ID IN ({0})", String.Join(",", inspsToDelete)));
                }

                Commit();
            }
            catch (Exception ex)
            {
                Rollback();
                throw new Exception(Locale.err_deleteInsps, ex);
            }
        }

        /// <summary>
        /// Uploads a batch of inspections when the device is connected and stores the server's
        /// copies. Without a connection, only a localized error is returned.
        /// </summary>
        public async Task<DALResponse<List<Inspection>>> PostInspectionList(List<Inspection> insps)
        {
            var response = new DALResponse<List<Inspection>>();

            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var service = new UploadInspectionListService();
                    var postResponse = await service.SendWebRequestAsync(insps);

                    if (postResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        response.AuthenticationRequired = true;
                    }
                    else if (postResponse.IsSuccess)
                    {
                        List<Inspection> changedInsps = new List<Inspection>();

                        foreach (Inspection insp in postResponse.Response)
                        {
                            changedInsps.Add(insp);
                            // OriginalJSON is set to each inspection's own serialized form.
                            // PostWholeInspection later deserializes it as the baseline to list
                            // which properties the server changed when a post is rejected.
                            insp.OriginalJSON = NewtonsoftUtil<Inspection>.SerializeObject(insp);
                        }

                        InsertOrReplaceAll(changedInsps);

                        response.Item = postResponse.Response;
                        response.Success = true;
                    }
                    else
                    {
                        response.ErrorMessage = Locale.err_postInsps;
                    }
                }
                else
                {
                    response.ErrorMessage = Locale.err_noConn;
                }

            }
            catch (Exception ex)
            {
                response = new DALResponse<List<Inspection>>();
                response.Success = false;
                response.ErrorMessage = ex.Message;
            }
            finally
            {
                // The connectivity instance is disposed after every network method in this class,
                // on every path.
                CrossConnectivity.Dispose();
            }

            return response;
        }

        /// <summary>
        /// Saves an inspection and, when trySync is set and the device is connected, posts it to
        /// the server first. Any path that does not post successfully ends in a local save with the
        /// isModified flag. An exception returns a response with Item null and only the message
        /// set.
        /// </summary>
        public async Task<DALResponse<Inspection>> SaveInspection(Inspection insp, bool isModified = true, bool trySync = false)
        {
            DALResponse<Inspection> inspResponse = new DALResponse<Inspection>() { Item = insp, Success = false };

            try
            {
                if (trySync && CrossConnectivity.Current.IsConnected)
                {
                    // An empty or whitespace access token skips the JWT check, and the post is
                    // still attempted. Only a token that is present but invalid causes the early
                    // local save with AuthenticationRequired set.
                    if (!string.IsNullOrWhiteSpace(FMSession.AccessToken))
                    {
                        if (!Common.IsJWTValid(FMSession.AccessToken))
                        {
                            SaveInspectionLocal(insp, isModified);

                            inspResponse.AuthenticationRequired = true;
                            return inspResponse;
                        }
                    }

                    inspResponse = await PostWholeInspection(insp);

                    if (inspResponse.Success)
                    {
                        // After a successful post, the returned details carry server IDs. Dirty
                        // attachments that point at those IDs are then pushed one at a time.
                        var detailIds = inspResponse.Item.Details.Select(d => d.ID);
                        var attachmentDAL = new AttachmentDAL();

                        var attachmentsForDetails = attachmentDAL.GetDirtyAttachments().Where(a => a.ObjectType == PointerTypeEnum.CommInspectionDetail && detailIds.Contains(a.ObjectId)).ToList();

                        if (attachmentsForDetails != null && attachmentsForDetails.Count > 0)
                        {
                            foreach (Attachment attach in attachmentsForDetails)
                            {
                                await attachmentDAL.UpdateAttachmentOnServer(attach);
                            }
                        }
                    }
                    else
                    {
                        // A failed post keeps its ErrorMessage and AuthenticationRequired flag.
                        // Item is set back to the caller's object, which has been stored marked
                        // modified.
                        SaveInspectionLocal(insp, isModified);
                        inspResponse.Item = insp;
                    }
                }
                else
                {
                    SaveInspectionLocal(insp, isModified);
                }
            }
            catch (Exception e)
            {
                inspResponse = new DALResponse<Inspection>()
                {
                    Item = null,
                    ErrorMessage = e.Message
                };
            }
            finally
            {
                CrossConnectivity.Dispose();
            }

            return inspResponse;
        }

        /// <summary>
        /// Checks an inspection against the setup options and returns the problems found, one per
        /// line, or an empty string. Detail messages are numbered by the detail's 1-based position.
        /// Inspection-level messages appear at most once each, kept unique by the Contains checks.
        /// All detail lines come before the inspection lines.
        /// </summary>
        public string GetErrorsForCI(Inspection insp)
        {
            CommInspectionDefaultOptions options = new SetupDAL().GetCommInspectionDefaultOptions();
            List<string> detailErrors = new List<string>();
            List<string> ciErrors = new List<string>();

            if (insp.Details != null)
            {
                for (int i = 0; i < insp.Details.Count; i++)
                {
                    var det = insp.Details[i];

                    // Three rules apply only to failed details: a note, a photo or a work order
                    // can each be required. They read NotesCount, ImageCount and WorkOrderId, so
                    // those fields must be filled on the object passed in.
                    if (options.failedDetailRequiresNote && det.Result == DetailResultEnum.Fail && det.NotesCount == 0)
                    {
                        detailErrors.Add(string.Format(Locale.err_rsn_failedDetailRequiresNote, i + 1));
                    }

                    if (options.failedDetailRequiresPhoto && det.Result == DetailResultEnum.Fail && det.ImageCount == 0)
                    {
                        detailErrors.Add(string.Format(Locale.err_rsn_failedDetailRequiresPhoto, i + 1));
                    }

                    if (options.failedDetailRequiresWO && det.Result == DetailResultEnum.Fail && det.WorkOrderId == 0)
                    {
                        detailErrors.Add(string.Format(Locale.err_rsn_failedDetailRequiresWO, i + 1));
                    }

                    // Example: with this option on, an inspection marked Pass whose second detail
                    // failed gets one cantPassIfFailedDetail line. No further copies are added for
                    // other failed details.
                    if (options.cantPassIfFailedDetail && insp.Result == ResultEnum.Pass && det.Result == DetailResultEnum.Fail && !ciErrors.Contains(Locale.err_rsn_cantPassIfFailedDetail))
                    {
                        ciErrors.Add(Locale.err_rsn_cantPassIfFailedDetail);
                    }

                    // Any detail that has a work order blocks a Pass result unless that detail is
                    // marked NA.
                    if (options.cantPassIfWOCreated && insp.Result == ResultEnum.Pass && det.WorkOrderId != 0 && det.Result != DetailResultEnum.NA && !ciErrors.Contains(Locale.err_rsn_cantPassIfWOCreated))
                    {
                        ciErrors.Add(Locale.err_rsn_cantPassIfWOCreated);
                    }

                    // Once the inspection has any result, a detail still Unset adds this message.
                    if (options.cantSetResultIfDetailUnresolved && insp.Result != ResultEnum.Unset && det.Result == DetailResultEnum.Unset && !ciErrors.Contains(Locale.err_rsn_cantSetResultIfDetailUnset))
                    {
                        ciErrors.Add(Locale.err_rsn_cantSetResultIfDetailUnset);
                    }

                    // Required one-to-many fields are checked only for details not marked NA, and
                    // only once either the detail or the inspection has a result. Each empty
                    // required column adds its own line, so one detail can produce several
                    // identical lines.
                    if (det.OTMData != null && det.Result != DetailResultEnum.NA)
                    {
                        if (det.Result != DetailResultEnum.Unset || insp.Result != ResultEnum.Unset)
                        {
                            foreach (OneToManyData otm in det.OTMData)
                            {
                                if (otm.ColumnRequired && string.IsNullOrWhiteSpace(otm.Value))
                                {
                                    detailErrors.Add(string.Format(Locale.err_rsn_detailRequiresFields, i + 1));
                                }
                            }
                        }
                    }
                }
            }

            if (detailErrors.Count > 0 || ciErrors.Count > 0)
            {
                // Example: detail 2 failed with no note, and the inspection is Pass with
                // cantPassIfFailedDetail on. The output is the note message for 2, a newline, then
                // the cantPass message. With only inspection-level errors, the detail part is
                // empty and no leading newline is added.
                string detailLine = string.Join("\n", detailErrors);

                if (!string.IsNullOrWhiteSpace(detailLine))
                {
                    detailLine += "\n";
                }

                return detailLine + string.Join("\n", ciErrors);
            }

            return string.Empty;
        }

        /// <summary>
        /// Runs the same checks as the overload above, on the stored copy from GetInspection, which
        /// includes ImageCount and OTMData. SaveInspectionDetail, SaveInspectionDetailNote and
        /// SaveInspectionLabor send data only when this returns an empty string.
        /// </summary>
        public string GetErrorsForCI(long inspId)
        {
            var insp = GetInspection(inspId);

            CommInspectionDefaultOptions options = new SetupDAL().GetCommInspectionDefaultOptions();
            List<string> detailErrors = new List<string>();
            List<string> ciErrors = new List<string>();

            // insp is dereferenced with no null check, so an ID whose load fails throws a
            // NullReferenceException from this method.
            if (insp.Details != null)
            {
                for (int i = 0; i < insp.Details.Count; i++)
                {
                    var det = insp.Details[i];

                    if (options.failedDetailRequiresNote && det.Result == DetailResultEnum.Fail && det.NotesCount == 0)
                    {
                        detailErrors.Add(string.Format(Locale.err_rsn_failedDetailRequiresNote, i + 1));
                    }

                    if (options.failedDetailRequiresPhoto && det.Result == DetailResultEnum.Fail && det.ImageCount == 0)
                    {
                        detailErrors.Add(string.Format(Locale.err_rsn_failedDetailRequiresPhoto, i + 1));
                    }

                    if (options.failedDetailRequiresWO && det.Result == DetailResultEnum.Fail && det.WorkOrderId == 0)
                    {
                        detailErrors.Add(string.Format(Locale.err_rsn_failedDetailRequiresWO, i + 1));
                    }

                    if (options.cantPassIfFailedDetail && insp.Result == ResultEnum.Pass && det.Result == DetailResultEnum.Fail && !ciErrors.Contains(Locale.err_rsn_cantPassIfFailedDetail))
                    {
                        ciErrors.Add(Locale.err_rsn_cantPassIfFailedDetail);
                    }

                    if (options.cantPassIfWOCreated && insp.Result == ResultEnum.Pass && det.WorkOrderId != 0 && det.Result != DetailResultEnum.NA && !ciErrors.Contains(Locale.err_rsn_cantPassIfWOCreated))
                    {
                        ciErrors.Add(Locale.err_rsn_cantPassIfWOCreated);
                    }

                    if (options.cantSetResultIfDetailUnresolved && insp.Result != ResultEnum.Unset && det.Result == DetailResultEnum.Unset && !ciErrors.Contains(Locale.err_rsn_cantSetResultIfDetailUnset))
                    {
                        ciErrors.Add(Locale.err_rsn_cantSetResultIfDetailUnset);
                    }

                    if (det.OTMData != null && det.Result != DetailResultEnum.NA)
                    {
                        if (det.Result != DetailResultEnum.Unset || insp.Result != ResultEnum.Unset)
                        {
                            foreach (OneToManyData otm in det.OTMData)
                            {
                                if (otm.ColumnRequired && string.IsNullOrWhiteSpace(otm.Value))
                                {
                                    detailErrors.Add(string.Format(Locale.err_rsn_detailRequiresFields, i + 1));
                                }
                            }
                        }
                    }
                }
            }

            if (detailErrors.Count > 0 || ciErrors.Count > 0)
            {
                string detailLine = string.Join("\n", detailErrors);

                if (!string.IsNullOrWhiteSpace(detailLine))
                {
                    detailLine += "\n";
                }

                return detailLine + string.Join("\n", ciErrors);
            }

            return string.Empty;
        }

        /// <summary>
        /// Sends a whole inspection in one request, together with any locally created work orders
        /// on its details. On success, the local copy is replaced by the server's version. When the
        /// server rejects the post and returns its own copy, the response lists the properties that
        /// differ from the OriginalJSON baseline. A 401 at any step returns at once with
        /// AuthenticationRequired set.
        /// </summary>
        public async Task<DALResponse<Inspection>> PostWholeInspection(Inspection insp)
        {
            DALResponse<Inspection> response = new DALResponse<Inspection>();

            try
            {
                bool tryPostWhole = true;
                List<string> errors = new List<string>();

                WorkOrderDAL WODAL = new WorkOrderDAL();
                SignatureDAL SigDAL = new SignatureDAL();
                AttachmentDAL aDAL = new AttachmentDAL();
                SyncLogDAL logDAL = new SyncLogDAL();
                InspectionLabor newLabor = null;

                List<WorkOrder> WosToPost = new List<WorkOrder>();

                // Only a Completed inspection first sends its unposted details one by one,
                // followed by the new attachments of details that have server IDs. Errors are
                // collected instead of stopping the loop.
                if (insp.Status != null && insp.Status.Equals(STATUS_COMPLETED))
                {
                    foreach (InspectionDetail detail in insp.Details)
                    {
                        if (detail.ID <= 0)
                        {
                            long saveWOId = detail.WorkOrderId;

                            // A negative WorkOrderId refers to a work order that exists only on
                            // the device. It is cleared for the single-detail post and put back
                            // afterwards, whether or not the post succeeded.
                            if (saveWOId < 0)
                            {
                                detail.WorkOrderId = 0;
                            }

                            DALResponse<InspectionDetail> detailResponse = await PostInspectionDetail(detail);

                            if (detailResponse.AuthenticationRequired)
                            {
                                response.AuthenticationRequired = true;
                                return response;
                            }

                            if (!detailResponse.Success)
                            {
                                tryPostWhole = false;
                                errors.Add(detailResponse.ErrorMessage);
                            }
                            else
                            {
                                // The temporary negative ID is swapped for the server's ID. Work
                                // orders sourced from the detail and attachments pointing at it
                                // are repointed from the old ID to the new one.
                                long tempId = detail.ID;
                                detail.ID = detailResponse.Item.ID;

                                WODAL.UpdateInspectionDetailSourceIdReference(tempId, detail.ID);

                                aDAL.UpdateAttachmentInspectionDetailReference(tempId, detail.ID);
                            }

                            detail.WorkOrderId = saveWOId;
                        }

                        if (detail.ID > 0)
                        {
                            List<Attachment> attachments = aDAL.GetAttachments(PointerTypeEnum.CommInspectionDetail, detail.ID);
                            if (attachments != null)
                            {
                                foreach (Attachment attach in attachments)
                                {
                                    // Attachments with an ID of 0 or below have not been uploaded
                                    // yet. Only details that now have a server ID are checked, so
                                    // a detail whose post failed skips this step.
                                    if (attach.ID <= 0)
                                    {
                                        DALResponse<Attachment> response2 = await aDAL.UploadAttachment(attach);

                                        if (response2.AuthenticationRequired)
                                        {
                                            response.AuthenticationRequired = true;
                                            return response;
                                        }
                                        else if (!response2.Success)
                                        {
                                            tryPostWhole = false;
                                            errors.Add(response2.ErrorMessage);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // If any detail or attachment failed, the whole post is skipped. The response then
                // carries only the joined error lines, and Success stays false.
                if (!tryPostWhole)
                {
                    return new DALResponse<Inspection>() { ErrorMessage = string.Join("\n", errors) };
                }

                //SETUP TO POST WHOLE INSPECTION

                if (insp.Details != null && insp.Details.Count > 0)
                {
                    foreach (InspectionDetail det in insp.Details)
                    {
                        List<Attachment> attachments = aDAL.GetAttachments(PointerTypeEnum.CommInspectionDetail, det.ID);
                        foreach (Attachment attach in attachments)
                        {
                            // Attachments the server already has (positive ID) are sent with empty
                            // Data. Those with an ID of 0 or below get the fixed inline string
                            // below as their Data.
                            if (attach.ID > 0)
                            {
                                attach.Data = "";
                            }
                            else
                            {
                                attach.Data = "iVBORw0KGgoAAAANSUhEUgAAABIAAAASCAQAAAD8x0bcAAAAwklEQVR4AcXKgUYDARyA8V91x1GCKIL0FIGeop4hAgi2EBMlYdCBBAgoAMnImRlgRDWInmBRKFj1D8bhbIDt9wF8Zie158HAh559c6os6wgvruT6QiFVcW1oBzCvJlxSWnCkL5yATAbO/dkASBR+3WhYQqqlJcWKoVubwLGwC6MlxGh7FkJTwpM2gJquELrqYFFdOONbU2lNCKtKd97ouZ845T45FA6Ms+5dQeJRaDvVqJQbCFuQufDqR1T60rFt2v4BnA1QL6CKALcAAAAASUVORK5CYII=";
                            }
                        }
                        det.Attachments = attachments;

                        // A detail that points to a local work order (negative ID) makes that work
                        // order, with its attachments prepared the same way, part of the
                        // WorkOrders list in the request.
                        if (det.WorkOrderId < 0)
                        {
                            WorkOrder WO = WODAL.GetWorkOrder(det.WorkOrderId);
                            WO.Attachments = aDAL.GetAttachments(PointerTypeEnum.WorkOrder, WO.ID);
                            if (WO.Attachments != null && WO.Attachments.Count > 0)
                            {
                                foreach (Attachment attach in WO.Attachments)
                                {
                                    if (attach.ID > 0)
                                    {
                                        attach.Data = "";
                                    }
                                    else
                                    {
                                        attach.Data = "iVBORw0KGgoAAAANSUhEUgAAABIAAAASCAQAAAD8x0bcAAAAwklEQVR4AcXKgUYDARyA8V91x1GCKIL0FIGeop4hAgi2EBMlYdCBBAgoAMnImRlgRDWInmBRKFj1D8bhbIDt9wF8Zie158HAh559c6os6wgvruT6QiFVcW1oBzCvJlxSWnCkL5yATAbO/dkASBR+3WhYQqqlJcWKoVubwLGwC6MlxGh7FkJTwpM2gJquELrqYFFdOONbU2lNCKtKd97ouZ845T45FA6Ms+5dQeJRaDvVqJQbCFuQufDqR1T60rFt2v4BnA1QL6CKALcAAAAASUVORK5CYII=";
                                    }
                                }
                            }
                            WosToPost.Add(WO);
                        }

                        if (det.OTMData != null && det.OTMData.Count > 0)
                        {
                            // The OTMData list is turned back into the OneToManyData form the
                            // request carries.
                            det.OneToManyData = OneToManyData.GetOneToManyForm(det.OTMData);
                        }
                    }
                }

                // Signatures are reloaded from the database, not taken from the object passed in.
                insp.Signatures = SigDAL.GetSignatures(PointerTypeEnum.CommInspection, insp.ID);

                // Unless the permission is granted, the first labor without a FinishDateTime is
                // removed from the request. It is added back to the server's copy before the local
                // save, so an entry still running stays on the device.
                if (!FMSession.CheckElementPermission("FM_DISABLELABORPUNCHCLOCKMODE") && insp.Labors != null)
                {
                    newLabor = insp.Labors.FirstOrDefault(l => !l.FinishDateTime.HasValue);

                    if (newLabor != null)
                    {
                        insp.Labors.Remove(newLabor);
                    }
                }
                
                PostInspectionMobileModel inspToPost = new PostInspectionMobileModel()
                {
                    WorkOrders = WosToPost,
                    CommInspection = insp
                };

                UploadWholeInspectionService service = new UploadWholeInspectionService(new Dictionary<string, string>()
                {
                    { "includeAll", "true" }
                });

                talrarelWebResponse<PostInspectionMobileModel> inspResponse = await service.SendWebRequestAsync(inspToPost);

                // Success follows the HTTP result. The conflict and failure branches below replace
                // the whole response, which resets it.
                response.Success = inspResponse.IsSuccess;
                if (inspResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                }
                else if (inspResponse.IsSuccess)
                {
                    // Attachment Data is read from local rows by ID while they still exist. The
                    // delete that follows removes the local copy.
                    foreach (InspectionDetail detail in inspResponse.Response.CommInspection.Details)
                    {
                        if (detail.Attachments != null)
                        {
                            foreach (Attachment attach in detail.Attachments)
                            {
                                Attachment aDb = aDAL.GetAttachment(attach.ID);

                                if (aDb != null)
                                {
                                    attach.Data = aDb.Data;
                                }
                            }
                        }
                    }

                    // The local inspection is deleted under its old ID, cascading to details,
                    // labors and signatures, and the local work orders are deleted with it. This
                    // happens before the server copy is saved, so rows under the old IDs are not
                    // left beside the new ones.
                    Delete<Inspection>(insp.ID);

                    foreach (WorkOrder wo in WosToPost)
                    {
                        WODAL.Delete<WorkOrder>(wo.ID);
                    }

                    if (inspResponse.Response.CommInspection.SignatureSetup != null)
                    {
                        inspResponse.Response.CommInspection.SignatureSetupJSON = JsonConvert.SerializeObject(inspResponse.Response.CommInspection.SignatureSetup);
                    }

                    if (newLabor != null)
                    {
                        inspResponse.Response.CommInspection.Labors.Add(newLabor);
                    }

                    // The server copy is stored with modified false, so GetDirtyInspections no
                    // longer picks it up.
                    SaveInspectionLocal(inspResponse.Response.CommInspection, false);

                    if (inspResponse.Response.WorkOrders != null && inspResponse.Response.WorkOrders.Count() > 0)
                    {
                        foreach (WorkOrder wo in inspResponse.Response.WorkOrders)
                        {
                            await WODAL.SaveWorkOrder(wo, false);
                        }
                    }

                    foreach (InspectionDetail resultDetail in inspResponse.Response.CommInspection.Details)
                    {
                        // Unposted attachments are cleared by each returned detail's ID and by its
                        // WorkOrderId.
                        aDAL.DeleteUsedUnpostedAttachments(resultDetail.ID);
                        aDAL.DeleteUsedUnpostedAttachments(resultDetail.WorkOrderId);
                    }

                    response.Item = inspResponse.Response.CommInspection;

                    logDAL.CreateLog(string.Format(Locale.inspSynced, insp.ID), true, LogTypeEnum.Insp, insp.ID);
                }
                else
                {
                    // A failed response that still carries a body is treated as a conflict. The
                    // server's copy is compared with the baseline stored in OriginalJSON.
                    if (inspResponse.Response != null)
                    {
                        if (string.IsNullOrWhiteSpace(insp.OriginalJSON))
                        {
                            //Will never happen, since we come from an Inspection's Post call.
                        }
                        else
                        {
                            Inspection ci = NewtonsoftUtil<Inspection>.DeserializeObject(insp.OriginalJSON);
                            Inspection db = inspResponse.Response.CommInspection;
                            List<string> changedProps = new List<string>();

                            if (ci != null)
                            {
                                // Every readable property is compared with object.Equals. The name
                                // of each property whose value differs goes into the returned
                                // message, one per line.
                                foreach (PropertyInfo prop in db.GetType().GetProperties())
                                {
                                    //if the property has no public getter, skip it
                                    if (!prop.CanRead)
                                    {
                                        continue;
                                    }

                                    var dbValue = prop.GetValue(db);
                                    var originalValue = prop.GetValue(ci);

                                    if (!object.Equals(dbValue, originalValue))
                                    {
                                        changedProps.Add(prop.Name);
                                    }
                                }
                            }

                            // OriginalJSON becomes the server's version, so a later post compares
                            // against what the server has now. The local edits are then stored
                            // with modified false.
                            insp.OriginalJSON = NewtonsoftUtil<Inspection>.SerializeObject(db);

                            // The attachment lists built for the request carry no real data, so the
                            // stored attachment rows are left as they are.
                            if (insp.Details != null)
                            {
                                foreach (var det in insp.Details)
                                {
                                    det.Attachments = null;
                                }
                            }
                            SaveInspectionLocal(insp, false);

                            response = new DALResponse<Inspection>();
                            response.ErrorMessage = string.Format(Locale.changedOnServer + ":\n{0}", string.Join("\n", changedProps));
                            response.Item = insp;
                        }
                    }
                    else
                    {
                        // With no body, only the service error is returned and a failure entry is
                        // written to the sync log.
                        response = new DALResponse<Inspection>();
                        response.ErrorMessage = inspResponse.ErrorMessage;

                        logDAL.CreateLog(string.Format(Locale.inspSyncFailed, insp.ID), false, LogTypeEnum.Insp, insp.ID);
                    }
                }
            }
            catch (Exception ex)
            {
                response = new DALResponse<Inspection>();
                response.ErrorMessage = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Posts a single detail. Item is set only on success. A non-401 failure replaces the
        /// response with one that holds just the service error.
        /// </summary>
        public async Task<DALResponse<InspectionDetail>> PostInspectionDetail(InspectionDetail detail)
        {
            var response = new DALResponse<InspectionDetail>();

            try
            {
                var service = new UploadInspectionDetailService(detail);
                var detailResponse = await service.SendWebRequestAsync(detail);

                response.Success = detailResponse.IsSuccess;
                if (detailResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                }
                else if (detailResponse.IsSuccess)
                {
                    response.Item = detailResponse.Response;
                }
                else
                {
                    response = new DALResponse<InspectionDetail>()
                    {
                        ErrorMessage = detailResponse.ErrorMessage
                    };
                }
            }
            catch (Exception ex)
            {
                response = new DALResponse<InspectionDetail>()
                {
                    ErrorMessage = ex.Message
                };
            }

            return response;
        }

        /// <summary>
        /// Returns null when no detail has this ID. Otherwise OTMData is loaded for it, whatever
        /// its AsusrddfId.
        /// </summary>
        public InspectionDetail GetInspectionDetail(long InspectionDetailID)
        {
            InspectionDetail det = Table<InspectionDetail>().Where(detail => detail.ID == InspectionDetailID).FirstOrDefault();

            if (det != null)
            {
                OneToManyDAL otmDAL = new OneToManyDAL();
                det.OTMData = otmDAL.GetOneToManyDataForDetail(det.ID, det.AsusrddfId);
            }

            return det;
        }

        /// <summary>
        /// Sets TechnicianNotes on the stored inspection and posts the note when connected. The
        /// local save runs on every path that does not throw and marks the inspection modified even
        /// when the post succeeded. Offline, Success stays false.
        /// </summary>
        public async Task<DALResponse<Inspection>> SaveInspectionTechNotes(long id, Note note)
        {
            DALResponse<Inspection> response = new DALResponse<Inspection>();

            try
            {
                Inspection origInspection = GetInspection(id);

                origInspection.TechnicianNotes = note.Notes;
                response.Item = origInspection;

                if (CrossConnectivity.Current.IsConnected)
                {
                    UpdateInspectionTechNotesService service = new UpdateInspectionTechNotesService(id);
                    var techResponse = await service.SendWebRequestAsync(note);

                    response.Success = techResponse.IsSuccess;
                    if (techResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        response.AuthenticationRequired = true;
                    }
                    else if (!techResponse.IsSuccess)
                    {
                        response.ErrorMessage = techResponse.ErrorMessage;
                    }
                }

                //Regardless of whether we went straight to the DB or not, we want to save the data locally.
                SaveInspectionLocal(origInspection, true);
            }
            catch (Exception ex)
            {
                response.ErrorMessage = ex.Message;
                response.Item = null;
            }
            finally
            {
                CrossConnectivity.Dispose();
            }

            return response;
        }

        /// <summary>
        /// Updates a detail's note. The note is posted only for a detail that already has a server
        /// ID (positive) and whose inspection passes GetErrorsForCI. Otherwise the change is just
        /// stored.
        /// </summary>
        public async Task<DALResponse<InspectionDetail>> SaveInspectionDetailNote(long detailId, Note note)
        {
            DALResponse<InspectionDetail> detResponse = new DALResponse<InspectionDetail>();

            try
            {
                InspectionDetail origDetail = GetInspectionDetail(detailId);

                origDetail.Notes = note.Notes;
                detResponse.Item = origDetail;
                detResponse.Success = false;

                if (CrossConnectivity.Current.IsConnected)
                {
                    if (detailId > 0 && string.IsNullOrEmpty(GetErrorsForCI(origDetail.CommInspectionId)))
                    {
                        UpdateInspectionDetailNoteService service = new UpdateInspectionDetailNoteService(origDetail);
                        var detailNoteResponse = await service.SendWebRequestAsync(note);

                        detResponse.Success = detailNoteResponse.IsSuccess;
                        if (detailNoteResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            detResponse.AuthenticationRequired = true;
                        }
                        else if (!detailNoteResponse.IsSuccess)
                        {
                            detResponse.ErrorMessage = detailNoteResponse.ErrorMessage;
                        }
                    }
                }

                // The detail is stored marked modified unless the post succeeded, so a skipped or
                // failed upload is picked up by GetDirtyInspections.
                SaveInspectionDetailLocal(detResponse.Item, !detResponse.Success);

            }
            catch (Exception ex)
            {
                detResponse = new DALResponse<InspectionDetail>()
                {
                    ErrorMessage = ex.Message,
                    Item = null
                };
            }
            finally
            {
                CrossConnectivity.Dispose();
            }

            return detResponse;
        }

        public async Task<DALResponse<InspectionDetail>> SaveInspectionDetail(InspectionDetail detail)
        {
            DALResponse<InspectionDetail> detResponse = new DALResponse<InspectionDetail>() { Item = detail, Success = false };

            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // Only details of server inspections (positive CommInspectionId) with no
                    // validation errors are uploaded.
                    if (detail.CommInspectionId > 0 && string.IsNullOrEmpty(GetErrorsForCI(detail.CommInspectionId)))
                    {
                        UploadInspectionDetailService service = new UploadInspectionDetailService(detail);
                        var detailResponse = await service.SendWebRequestAsync(detail);

                        detResponse.Success = detailResponse.IsSuccess;
                        if (detailResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            detResponse.AuthenticationRequired = true;
                        }
                        else if (detailResponse.IsSuccess)
                        {
                            // On success, the server's version replaces the caller's object, and
                            // that version is what gets stored.
                            detResponse.Item = detailResponse.Response;
                        }
                        else
                        {
                            detResponse.ErrorMessage = detailResponse.ErrorMessage;
                        }
                    }
                }

                SaveInspectionDetailLocal(detResponse.Item, !detResponse.Success);
            }
            catch (Exception ex)
            {
                detResponse = new DALResponse<InspectionDetail>()
                {
                    Item = null,
                    ErrorMessage = ex.Message
                };
            }
            finally
            {
                CrossConnectivity.Dispose();
            }

            return detResponse;
        }

        /// <summary>
        /// Stores one detail with its attachments and one-to-many values, joining an open
        /// transaction if there is one. A null detail does nothing. Any failure rolls back a
        /// transaction this call began, then rethrows.
        /// </summary>
        private void SaveInspectionDetailLocal(InspectionDetail detail, bool modified = true)
        {
            bool noTransaction = false;

            try
            {
                OneToManyDAL otmDAL = new OneToManyDAL();
                AttachmentDAL aDAL = new AttachmentDAL();

                if (detail != null)
                {
                    if (!IsInTransaction)
                    {
                        BeginTransaction();
                        noTransaction = true;
                    }

                    detail.IsModified = modified;
                    InsertOrReplace(detail);

                    if (detail.Attachments != null && detail.Attachments.Count > 0)
                    {
                        foreach (Attachment attach in detail.Attachments)
                        {
                            // An unposted attachment with the same FileName supplies the Data. In
                            // that case, true is passed to SaveAttachmentLocal.
                            var dbAttach = aDAL.GetUnpostedAttachment(attach.FileName);
                            if (dbAttach != null)
                            {
                                attach.Data = dbAttach.Data;
                            }

                            aDAL.SaveAttachmentLocal(attach, dbAttach != null);
                        }
                    }

                    // The serialized OneToManyData takes priority for details with a positive
                    // AsusrddfId. The OTMData list is used only when that branch does not apply.
                    // The values get the same modified flag as the detail.
                    if (detail.AsusrddfId > 0 && detail.OneToManyData != null)
                    {
                        foreach (OneToManyData otm in OneToManyData.GetOTMData(detail.OneToManyData))
                        {
                            otmDAL.SaveOneToManyData(otm, modified);
                        }
                    }
                    else if (detail.OTMData != null && detail.OTMData.Count > 0)
                    {
                        foreach (OneToManyData otm in detail.OTMData)
                        {
                            otmDAL.SaveOneToManyData(otm, modified);
                        }
                    }

                    if (noTransaction)
                    {
                        Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                if (noTransaction)
                {
                    Rollback();
                }

                throw ex;
            }
        }

        /// <summary>
        /// Local save of Inspection object and its Details to the database.
        /// </summary>
        private void SaveInspectionLocal(Inspection inspection, bool modified = true)
        {
            try
            {
                if (inspection != null)
                {
                    // Starts a transaction without checking IsInTransaction. The detail and labor
                    // saves below join it and do not commit on their own.
                    BeginTransaction();

                    inspection.IsModified = modified;
                    if (inspection.SignatureSetup != null)
                    {
                        inspection.SignatureSetupJSON = JsonConvert.SerializeObject(inspection.SignatureSetup);
                    }
                    InsertOrReplace(inspection);

                    // Details must not be null. A null list throws inside the try, and the
                    // rollback and rethrow run.
                    foreach (InspectionDetail detail in inspection.Details)
                    {
                        SaveInspectionDetailLocal(detail, modified);
                    }

                    if (inspection.Labors != null && inspection.Labors.Count > 0)
                    {
                        foreach (InspectionLabor labor in inspection.Labors)
                        {
                            // A labor with ID 0 gets the next negative local ID.
                            if (labor.ID == 0)
                            {
                                labor.ID = GetNewInspectionLaborID();
                            }

                            // Labors are re-pointed at this inspection's ID. This matters when the
                            // inspection came back from the server with a new ID.
                            if (labor.CommInspectionId != inspection.ID)
                            {
                                labor.CommInspectionId = inspection.ID;
                            }

                            SaveInspectionLaborLocal(labor, modified);
                        }
                    }

                    Commit();
                }
            }
            catch (Exception ex)
            {
                Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// An empty or null list is a no-op. Otherwise the IDs are joined into a comma-separated IN
        /// list.
        /// </summary>
        private void DeleteInspectionDetails(List<long> detailIds)
        {
            if (detailIds != null && detailIds.Count > 0)
            {
                Execute(string.Format("DELETE FROM InspectionDetail WHERE ID IN ({0})", String.Join(",", detailIds)));
            }
        }
        
        public void UpdateInspDetailWorkOrderReference(long oldWOId, long newWOId)
        {
            // Moves every detail from one work order ID to another. Example: old -2 and new 512
            // set WorkOrderId to 512 on every detail that had -2. Note that {1} is the new ID and
            // {0} the old one.
            Execute(string.Format("UPDATE InspectionDetail SET WorkOrderId = {1} WHERE WorkOrderId = {0}", oldWOId, newWOId));
        }

        public void InspDetailAddWorkOrderReference(long detID, long woID)
        {
            // Links a single detail to a work order by the detail's ID.
            Execute(string.Format("Update InspectionDetail SET WorkOrderId = {1} WHERE ID = {0}", detID, woID));
        }

        /// <summary>
        /// Posts each changed labor while connected and then stores the whole list locally in one
        /// transaction. Success is true only when every post succeeded with no 401. Offline,
        /// nothing is posted, and every labor is stored marked modified.
        /// </summary>
        public async Task<DALResponse<List<InspectionLabor>>> SaveInspectionLabors(List<InspectionLabor> labors)
        {
            DALResponse<List<InspectionLabor>> batchResponse = new DALResponse<List<InspectionLabor>>() { Item = labors };
            batchResponse.Success = false;

            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var responseList = new List<InspectionLabor>();
                    var responseErrors = new List<string>();

                    foreach (var labor in labors)
                    {
                        // Labors not flagged Updated are passed through unsent. After the first
                        // 401, every remaining labor is also passed through unsent.
                        if (!labor.Updated || batchResponse.AuthenticationRequired)
                        {
                            responseList.Add(labor);
                            continue;
                        }

                        UploadInspectionLaborService service = new UploadInspectionLaborService(labor.CommInspectionId);
                        var laborResponse = await service.SendWebRequestAsync(labor);

                        if (laborResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            batchResponse.AuthenticationRequired = true;
                            // On a 401, no more entries are sent. This one and the rest are saved
                            // locally as they are.
                            responseList.Add(labor);
                        }
                        else if (laborResponse.IsSuccess)
                        {
                            responseList.Add(laborResponse.Response);

                            // The server assigns its own ID, so the local row under the negative
                            // ID is deleted. Otherwise the saved server copy would sit beside it.
                            if (labor.ID < 0)
                            {
                                base.Delete<InspectionLabor>(labor.ID);
                            }
                        }
                        else
                        {
                            responseErrors.Add(laborResponse.ErrorMessage);
                            responseList.Add(labor);
                        }
                    }

                    batchResponse.Item = responseList;

                    if (responseErrors.Count > 0)
                    {
                        batchResponse.ErrorMessage = string.Join("\n", responseErrors);
                    }
                    else if (!batchResponse.AuthenticationRequired)
                    {
                        batchResponse.Success = true;
                    }
                }

                BeginTransaction();

                foreach (var resultLabor in batchResponse.Item)
                {
                    // One modified flag applies to all entries. A single failed post leaves every
                    // stored labor marked modified, including those the server accepted.
                    SaveInspectionLaborLocal(resultLabor, !batchResponse.Success);
                }

                // The response Item is reset to the caller's list, not to the server versions that
                // were just stored.
                batchResponse.Item = labors;
                Commit();
            }
            catch (Exception ex)
            {
                batchResponse = new DALResponse<List<InspectionLabor>>()
                {
                    Item = null,
                    ErrorMessage = ex.Message
                };

                // Rolls back only if a transaction is open. An exception thrown during the network
                // loop happens before any transaction begins.
                if (IsInTransaction)
                {
                    Rollback();
                }
            }
            finally
            {
                CrossConnectivity.Dispose();
            }

            return batchResponse;
        }

        /// <summary>
        /// Saves one labor, posting it first when trySync is set, the device is connected, the
        /// inspection has a server ID and GetErrorsForCI finds nothing. The labor is always stored
        /// marked modified unless the post succeeded.
        /// </summary>
        public async Task<DALResponse<InspectionLabor>> SaveInspectionLabor(InspectionLabor labor, bool trySync = true)
        {
            DALResponse<InspectionLabor> laborResponse = new DALResponse<InspectionLabor>();

            try
            {
                // A new labor gets its negative local ID before anything else, so it can be stored
                // even when it is never posted.
                if (labor.ID == 0)
                {
                    labor.ID = GetNewInspectionLaborID();
                }

                laborResponse.Item = labor;

                if (trySync && CrossConnectivity.Current.IsConnected && labor.CommInspectionId > 0 && string.IsNullOrEmpty(GetErrorsForCI(labor.CommInspectionId)))
                {
                    UploadInspectionLaborService service = new UploadInspectionLaborService(labor.CommInspectionId);
                    var response = await service.SendWebRequestAsync(labor);

                    laborResponse.Success = response.IsSuccess;
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        laborResponse.AuthenticationRequired = true;
                    }
                    else if (response.IsSuccess)
                    {
                        laborResponse.Item = response.Response;

                        // Once the server copy is accepted, the row stored under the negative
                        // local ID is deleted.
                        if (labor.ID < 0)
                        {
                            base.Delete<InspectionLabor>(labor.ID);
                        }
                    }
                    else
                    {
                        laborResponse.ErrorMessage = response.ErrorMessage;
                    }
                }

                SaveInspectionLaborLocal(laborResponse.Item, !laborResponse.Success);
            }
            catch (Exception ex)
            {
                // An exception keeps the labor in Item and records only the message.
                laborResponse.ErrorMessage = ex.Message;
            }
            finally
            {
                CrossConnectivity.Dispose();
            }

            return laborResponse;
        }

        /// <summary>
        /// Stores a single labor, joining an open transaction when there is one. Exceptions are
        /// swallowed after rolling back a transaction this call began, so callers are not told that
        /// the save failed.
        /// </summary>
        private void SaveInspectionLaborLocal(InspectionLabor labor, bool modified = true)
        {
            bool noTransaction = false;
            
            try
            {
                if (!IsInTransaction)
                {
                    BeginTransaction();
                    noTransaction = true;
                }

                labor.IsModified = modified;
                InsertOrReplace(labor);

                if (noTransaction)
                {
                    Commit();
                }
            }
            catch (Exception)
            {
                if (noTransaction)
                {
                    Rollback();
                }
            }
        }

        private void DeleteInspectionLabors(long InspId)
        {
            // Removes every labor row whose CommInspectionId matches the given inspection ID.
            Execute(string.Format("DELETE FROM InspectionLabor WHERE CommInspectionId = {0}", InspId));
        }

        private void DeleteInspectionLabors(List<long> InspIds)
        {
            if (InspIds != null && InspIds.Count > 0)
            {
                // A null or empty list is a no-op. The IDs go into a comma-separated IN list.
                Execute(string.Format("DELETE FROM InspectionLabor WHERE CommInspectionId IN ({0})", String.Join(",", InspIds)));
            }
        }

        public bool HasInspection(long inspID)
        {
            // Counts matching rows and returns true when at least one row has this ID.
            return Table<Inspection>().Where(insp => insp.ID == inspID).Count() > 0;
        }

        /// <summary>
        /// Builds the session employee's finished labor entries inside a date range, drawn from
        /// modified local labors and from the labors of server inspections. WorkDescription is
        /// filled from the inspection's CommInspectionTemplateName and PropId from its PropertyId.
        /// </summary>
        public List<ILaborVM> GetLaborsWithDescriptionsForDateRange(List<Inspection> serverInsps, DateTime startDate, DateTime endDate)
        {
            //populate labors with information from the insp first (like description & prop id)
            // get inspections, if modified labors > 0, join with labors

            List<InspectionLabor> dirtyLabors = GetDirtyInspectionLabors();
            IEnumerable<long> dirtyInspIds = dirtyLabors.Select(l => l.CommInspectionId);

            // Only inspections that own a dirty labor take part. GroupJoin attaches their dirty
            // labors and fills the two display fields, and SelectMany flattens the groups back
            // into labors.
            IEnumerable<ILaborVM> localInspectionLabors = Table<Inspection>().Where(insp => dirtyInspIds.Contains(insp.ID)).GroupJoin(dirtyLabors,
                sInsp => sInsp.ID,
                mL => mL.CommInspectionId,
                (sInsp, mL) =>
                {
                    var labors = mL.Select(l =>
                    {
                        l.WorkDescription = sInsp.CommInspectionTemplateName;
                        l.PropId = sInsp.PropertyId;
                        return l;
                    });
                    sInsp.Labors = labors.ToList();
                    return sInsp;
                }
                ).SelectMany(insp => insp.Labors);

            if (serverInsps != null && serverInsps.Count() > 0)
            {
                // Each server inspection must have a non-null Labors list. GetClosedInsps sets
                // empty lists for that reason.
                var serverInspectionLabors = serverInsps.SelectMany(insp => insp.Labors.Select(l =>
                    {
                        l.WorkDescription = insp.CommInspectionTemplateName;
                        l.PropId = insp.PropertyId;
                        return l;
                    })
                );
                // Union yields the local entries first and drops any later server entry that
                // LaborComparer treats as equal. The local version of a labor therefore wins.
                localInspectionLabors = localInspectionLabors.Union(serverInspectionLabors, new LaborComparer());
            }

            // Only the date part of LaborFinishDateTime is compared, and both ends are inclusive.
            // A labor that finished at 18:30 on endDate's day is kept. Unfinished labors are
            // dropped.
            localInspectionLabors = localInspectionLabors.Where(l =>
            {
                if (l.LaborAssignedToId == FMSession.Employee.ID && l.LaborFinishDateTime.HasValue)
                {
                    if (l.LaborFinishDateTime.Value.Date >= startDate && l.LaborFinishDateTime.Value.Date <= endDate)
                    {
                        return true;
                    }
                }

                return false;
            });

            return localInspectionLabors.ToList();
        }

        public List<Inspection> GetEQInspHistory(List<long> eqIds)
        {
            // Finds inspections with at least one detail whose EquipmentId is in eqIds. Duplicate
            // inspection IDs from several details do not duplicate the results.
            IEnumerable<long> inspIds = Table<InspectionDetail>().
                Where(d => eqIds.Contains(d.EquipmentId)).
                Select(d => d.CommInspectionId);
            return Table<Inspection>().Where(insp => inspIds.Contains(insp.ID)).ToList();
        }

        /// <summary>
        /// Fetches completed and/or canceled inspections from the server in two requests. The first
        /// asks for IDs only, to check the size; the second fetches full records with includeAll.
        /// Nothing is stored locally.
        /// </summary>
        public async Task<DALResponse<List<Inspection>>> GetClosedInsps(TimePeriodOptionEnum timePeriod, bool includeCompleted, bool includeCancelled, string propId = "", string unitId = "", string tenantId = "")
        {
            var response = new DALResponse<List<Inspection>>();
            
            try
            {
                // With both flags false, the response returns right away with Success false and no
                // Item.
                if (!includeCancelled && !includeCompleted)
                {
                    return response;
                }

                //Status Filter
                List<string> statuses = new List<string>();

                if (includeCompleted)
                {
                    statuses.Add(STATUS_COMPLETED);
                }
                if (includeCancelled)
                {
                    statuses.Add(STATUS_CANCELED);
                }
                // Statuses are joined with "^". Example: both flags on give "Completed^Canceled".
                string statusesFilter = string.Join("^", statuses);

                //Team Filter
                Team team = null;

                if (FMSession.TeamId > 0)
                {
                    TeamDAL TmDAL = new TeamDAL();
                    team = TmDAL.GetTeam(FMSession.TeamId);
                }

                //Location Filter
                string propertiesFilter = null;
                string categoriesFilter = null;

                // The team's distinct property IDs are used. If the team has none, its single
                // PropertyId is used instead. A propId given by the caller overrides either.
                if (team != null)
                {
                    propertiesFilter = team.Properties?.Count > 0 ? string.Join("^", team.Properties.Select(x => x.PropertyId).Distinct()) : team.PropertyId.ToString();
                    categoriesFilter = string.Join("^", team.Categories);
                }

                //If user filter location, use that
                if (!string.IsNullOrWhiteSpace(propId))
                {
                    propertiesFilter = propId;
                }

                InspectionListService listSvc = new InspectionListService(new Dictionary<string, string>
                {
                    { "createdDateTimePeriod", timePeriod.ToString() },
                    { "statuses", statusesFilter },
                    { "properties", propertiesFilter },
                    { "categories", categoriesFilter },
                    { "unitIds", unitId },
                    { "tenantIds", tenantId },
                    { "fields", "id" }
                });

                talrarelWebResponse<List<Inspection>> listResponse = await listSvc.SendWebRequestAsync();
                if (listResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                    return response;
                }

                // A failed first request, or more than 2500 IDs, returns the refine-filter message
                // instead of fetching full records.
                if (!listResponse.IsSuccess || (listResponse.Response?.Count > 2500))
                {
                    response.ErrorMessage = Locale.err_refineFilterInsp;
                    return response;
                }

                if (listResponse.Response?.Count > 0) //There are results to pull on the second request.
                {
                    InspectionListService fetchSvc = new InspectionListService(new Dictionary<string, string>
                    {
                        { "includeAll", "true" },
                        { "createdDateTimePeriod", timePeriod.ToString() },
                        { "statuses", statusesFilter },
                        { "properties", propertiesFilter },
                        { "categories", categoriesFilter },
                        { "unitIds", unitId },
                        { "tenantIds", tenantId },
                    });
                    var fetchResponse = await fetchSvc.SendWebRequestAsync();

                    response.Success = fetchResponse.IsSuccess;
                    if (fetchResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        response.AuthenticationRequired = true;
                        return response;
                    }
                    
                    if (fetchResponse.IsSuccess)
                    {
                        response.Item = fetchResponse.Response;

                        if (response.Item != null)
                        {
                            foreach (var insp in response.Item)
                            {
                                // Labors are normalized to an empty list so
                                // GetLaborsWithDescriptionsForDateRange can select over them
                                // without a null check.
                                if (insp.Labors == null)
                                    insp.Labors = new List<InspectionLabor>();
                            }
                        }
                    }
                    else
                    {
                        response.ErrorMessage = fetchResponse.ErrorMessage;
                    }
                }
                else //No results needed, return what we have.
                {
                    // Zero matches is a success with an empty list, and the second request is not
                    // sent.
                    response.Success = true;
                    response.Item = new List<Inspection>();
                }
            }
            catch (Exception ex)
            {
                response.ErrorMessage = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Fetches a single inspection from the server by ID with an explicit field list, without
        /// storing it. Offline, only the no-connection message is returned.
        /// </summary>
        public async Task<DALResponse<Inspection>> GetServerInsp(long inspId)
        {
            DALResponse<Inspection> inspResponse = new DALResponse<Inspection>();

            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    inspResponse.ErrorMessage = Locale.err_noConn;

                    return inspResponse;
                }

                var queryParams = new Dictionary<string, string>
                {
                    { "includeAll", "true" },
                    { "fields", "Id,CommInspectionTemplateId,CommInspectionTemplateName,PropertyId,PropertyCode,PropertyName,BuildingId,BuildingCode,UnitId,UnitCode,TenantId,TenantName,Category,EmployeeAssignedId,EmployeeName,VendorAssignedId,VendorName,RecurrenceDate,ScheduledDate,CompletedDate,Notes,Result,Status,HasImages,MaxRowVersion,CreatedDate,LastModifiedDate,Details,Signatures,Documents,Labors,OriginalJSON,SignatureSetup,SignatureSetupJSON" }
                };

                InspectionService service = new InspectionService(inspId, queryParams);
                var wResponse = await service.SendWebRequestAsync();

                if (wResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    inspResponse.AuthenticationRequired = true;
                }
                else if (wResponse.IsSuccess)
                {
                    inspResponse.Item = wResponse.Response;
                    inspResponse.Success = true;
                }
                else
                {
                    inspResponse.ErrorMessage = wResponse.ErrorMessage;
                }

                return inspResponse;
            }
            catch (Exception ex)
            {
                inspResponse = new DALResponse<Inspection>();
                inspResponse.ErrorMessage = ex.Message;

                return inspResponse;
            }
            finally
            {
                CrossConnectivity.Dispose();
            }
        }

        public Dictionary<long, long> GetAllInspectionIds()
        {
            // Maps each local inspection ID to its MaxRowVersion. Dictionary.Add would throw on a
            // repeated ID.
            var ids = Table<Inspection>().Select(insp => new Tuple<long, long>(insp.ID, insp.MaxRowVersion));
            Dictionary<long, long> dict = new Dictionary<long, long>();
            foreach (var id in ids)
            {
                dict.Add(id.Item1, id.Item2);
            }
            return dict;
        }
    }
}
