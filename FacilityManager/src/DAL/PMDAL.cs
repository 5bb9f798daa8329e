/*
 * Stores PM records, with their details and labors, in the local SQLite database and exchanges
 * them with web services. Reads build a PM from its PM, PMDetail and PMLabor rows, plus
 * one-to-many data, attachments and signatures fetched through their own DALs. Deletes remove
 * those related rows before the parent rows, inside a transaction that a method opens only when
 * its caller has none. Offline-created details and labors get negative IDs counting down from -1,
 * and the IsModified flag marks rows still to upload. Save methods try the server when connected
 * and otherwise fall back to a local save marked modified, returning a DALResponse whose
 * AuthenticationRequired flag is set on HTTP 401.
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
using System.Reflection;
using System.Threading.Tasks;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;
using Attachment = FacilityManager.Models.Attachment;

namespace FacilityManager.DAL
{
    /// <summary>
    /// Builds on the shared base DAL, whose Table, Load, InsertOrReplace, Execute and transaction
    /// members are used throughout. Calls written as base.DeleteAll&lt;...&gt;() or
    /// base.Delete&lt;...&gt;() reach the base implementation directly and skip the overrides in
    /// this class, so they remove only the rows of the given table and none of the related data.
    /// </summary>
    public class PMDAL : talrarelBaseDAL
    {
        /// <summary>
        /// These strings must match stored Status values exactly. The three count properties leave
        /// out PMs in either status.
        /// </summary>
        const string STATUS_COMPLETED = "Completed";
        const string STATUS_CANCELED = "Canceled";
        #region Properties

        public long AssignedCount
        {
            // Runs a fresh COUNT query on every read. FMSession.Employee must be set, because its
            // ID is read on each access. The int scalar is widened to the long return type.
            get { return Database.ExecuteScalar<int>("SELECT COUNT(*) FROM PM WHERE Status != ? AND Status != ? AND EmployeeAssignedId = ?", STATUS_COMPLETED, STATUS_CANCELED, FMSession.Employee.ID); }
        }
        public long TeamCount
        {
            // An EmployeeAssignedId of 0 means unassigned, so those rows are excluded here along
            // with the current employee's own PMs. What is left are the open PMs held by other
            // employees.
            get { return Database.ExecuteScalar<int>("SELECT COUNT(*) FROM PM WHERE Status != ? AND Status != ? AND EmployeeAssignedId != ? AND EmployeeAssignedId != 0", STATUS_COMPLETED, STATUS_CANCELED, FMSession.Employee.ID); }
        }
        public long UnassignedCount
        {
            // Counts open PMs whose EmployeeAssignedId is 0, the same marker that TeamCount
            // excludes.
            get { return Database.ExecuteScalar<int>("SELECT COUNT(*) FROM PM WHERE Status != ? AND Status != ? AND EmployeeAssignedId = 0", STATUS_COMPLETED, STATUS_CANCELED); }
        }
        #endregion

        /// <summary>
        /// Registers the three tables this DAL owns. Attachments, signatures and one-to-many data
        /// live in tables handled by their own DALs.
        /// </summary>
        protected override void CreateTables()
        {
            CreateTable<PM>();
            CreateTable<PMDetail>();
            CreateTable<PMLabor>();
        }

        #region Local DB methods
        /// <summary>
        /// Clears all PM data. Related rows go first: one-to-many data and attachments keyed to
        /// details or templates, then PM signatures, then detail and labor rows, and the rows of
        /// the type argument last. The returned count comes only from that last delete.
        /// </summary>
        public override int DeleteAll<PM>()
        {
            int val = 0;
            // When true, this call opened the transaction and owns its commit or rollback. When a
            // caller's transaction is already open, a failure is only rethrown, and the caller
            // decides whether to roll back.
            bool hasOuterTransaction = false;
            try
            {
                if (!IsInTransaction)
                {
                    BeginTransaction();
                    hasOuterTransaction = true;
                }

                OneToManyDAL otmDAL = new OneToManyDAL();
                otmDAL.DeleteOneToManyData(PointerTypeEnum.PMDetail);
                AttachmentDAL attachmentDAL = new AttachmentDAL();
                attachmentDAL.DeleteAttachments(PointerTypeEnum.PMDetail, false);
                attachmentDAL.DeleteAttachments(PointerTypeEnum.PMTemplateDetail, false);
                SignatureDAL signatureDAL = new SignatureDAL();
                signatureDAL.DeleteSignatures(PointerTypeEnum.PM);

                base.DeleteAll<PMDetail>();
                base.DeleteAll<PMLabor>();
                val = base.DeleteAll<PM>();

                if (hasOuterTransaction)
                {
                    Commit();
                }
            }
            catch (Exception e)
            {
                val = 0;
                if (hasOuterTransaction)
                {
                    Rollback();
                }
                // The wrapped exception carries only the original message text, not the original
                // exception as its inner exception.
                throw new Exception(Locale.err_deletePMs + ": " + e.Message);
            }

            return val;
        }

        /// <summary>
        /// With actuallyAll false, offline-created details and labors and their parent PMs are read
        /// into memory, every table is wiped, and the kept rows are written back. With true, it
        /// behaves like the parameterless DeleteAll. Either way the count returned is the number of
        /// PM rows deleted before any re-save.
        /// </summary>
        public int DeleteAll<T>(bool actuallyAll = true)
        {
            int val;
            bool hasOuterTransaction = false;
            try
            {
                if (!IsInTransaction)
                {
                    BeginTransaction();
                    hasOuterTransaction = true;
                }

                // These lists stay null when actuallyAll is true and are read only in the two
                // !actuallyAll branches.
                List<PM> dirtyPMs = null;
                List<PMDetail> dirtyPMDetails = null;
                List<Signature> dirtyPMSigs = null;
                List<PMLabor> dirtyPMLabors = null;
                OneToManyDAL otmDAL = new OneToManyDAL();
                AttachmentDAL attachmentDAL = new AttachmentDAL();
                SignatureDAL signatureDAL = new SignatureDAL();

                if (!actuallyAll)
                {
                    // Details and labors with a negative ID were created offline. Their parent PMs
                    // are kept as well, so the re-saved details and labors still have a PM to
                    // belong to.
                    dirtyPMDetails = Table<PMDetail>().Where(det => det.ID < 0).ToList();
                    dirtyPMLabors = Table<PMLabor>().Where(l => l.ID < 0).ToList();
                    // A PM that owns several dirty rows appears several times in this list.
                    // Contains still matches it once, so each PM is kept only once.
                    var affectedPMIds = dirtyPMDetails.Select(det => det.PMId).Concat(dirtyPMLabors.Select(l => l.PMId)).ToList();
                    dirtyPMs = Table<PM>().Where(pm => affectedPMIds.Contains(pm.ID)).ToList();
                    dirtyPMSigs = Table<Signature>().Where(sig => sig.RecordId < 0 && sig.Type == PointerTypeEnum.WorkOrder).ToList();
                }

                // These deletes cover every row of these pointer types, including those of the
                // details being kept, because the wipe runs before the kept rows are written back.
                otmDAL.DeleteOneToManyData(PointerTypeEnum.PMDetail);
                attachmentDAL.DeleteAttachments(PointerTypeEnum.PMDetail, false);
                attachmentDAL.DeleteAttachments(PointerTypeEnum.PMTemplateDetail, false);
                signatureDAL.DeleteSignatures(PointerTypeEnum.PM);

                base.DeleteAll<PMDetail>();
                base.DeleteAll<PMLabor>();
                val = base.DeleteAll<PM>();

                if (!actuallyAll)
                {
                    foreach (PM pm in dirtyPMs)
                    {
                        // PMs go back first, so the details and labors saved next have their
                        // parent present.
                        Save(pm, true);
                    }

                    foreach (PMDetail det in dirtyPMDetails)
                    {
                        // Kept details are written back with IsModified false, while the kept
                        // labors below are written back with true.
                        SavePMDetailLocal(det, false);
                    }

                    signatureDAL.InsertOrReplaceAll(dirtyPMSigs);

                    foreach (PMLabor l in dirtyPMLabors)
                    {
                        SavePMLaborLocal(l, true);
                    }
                }

                if (hasOuterTransaction)
                {
                    Commit();
                }
            }
            catch (Exception e)
            {
                val = 0;
                if (hasOuterTransaction)
                {
                    Rollback();
                }
                throw new Exception(Locale.err_deletePMs + ": " + e.Message);
            }

            return val;
        }

        /// <summary>
        /// Deletes a single PM and everything tied to it. The detail IDs are collected first
        /// because the one-to-many data and attachments are keyed by detail ID and must be removed
        /// before the detail rows disappear.
        /// </summary>
        public override int Delete<PM>(long ID)
        {
            int val = 0;
            bool hasOuterTransaction = false;
            try
            {
                if (!IsInTransaction)
                {
                    BeginTransaction();
                    hasOuterTransaction = true;
                }

                // Must run before DeletePMDetails. Once the detail rows are gone, this query would
                // return nothing and the detail-keyed data would be left in place.
                var detailIds = Table<PMDetail>().Where(det => det.PMId == ID).Select(det => det.ID).ToList();
                OneToManyDAL otmDAL = new OneToManyDAL();
                otmDAL.DeleteOneToManyData(PointerTypeEnum.PMDetail, detailIds);
                AttachmentDAL attachmentDAL = new AttachmentDAL();
                attachmentDAL.DeleteAttachments(PointerTypeEnum.PMDetail, detailIds, false);
                SignatureDAL signatureDAL = new SignatureDAL();
                signatureDAL.DeleteSignatures(PointerTypeEnum.PM, ID);
                DeletePMDetails(detailIds);
                DeletePMLabors(ID);

                val = base.Delete<PM>(ID);

                if (hasOuterTransaction)
                {
                    Commit();
                }
            }
            catch (Exception e)
            {
                if (hasOuterTransaction)
                {
                    Rollback();
                }
                // Unlike DeleteAll, this keeps the original exception as the inner exception.
                throw new Exception(Locale.err_deletePM + ":", e);
            }

            return val;
        }

        /// <summary>
        /// Forwards to the ID overload, so deleting by item and deleting by ID follow the same
        /// order and transaction handling.
        /// </summary>
        public override int Delete<PM>(PM item)
        {
            return Delete<PM>(item.ID);
        }

        /// <summary>
        /// Follows the same steps as Delete, and also removes the work order linked to each detail.
        /// It passes true, not false, to DeleteAttachments.
        /// </summary>
        public int FullDelete(long id)
        {
            int val = 0;
            bool hasOuterTransaction = false;
            try
            {
                if (!IsInTransaction)
                {
                    BeginTransaction();
                    hasOuterTransaction = true;
                }

                var detailIds = Table<PMDetail>().Where(det => det.PMId == id).Select(det => det.ID).ToList();
                OneToManyDAL otmDAL = new OneToManyDAL();
                otmDAL.DeleteOneToManyData(PointerTypeEnum.PMDetail, detailIds);
                AttachmentDAL attachmentDAL = new AttachmentDAL();
                attachmentDAL.DeleteAttachments(PointerTypeEnum.PMDetail, detailIds, true);
                SignatureDAL signatureDAL = new SignatureDAL();
                signatureDAL.DeleteSignatures(PointerTypeEnum.PM, id);
                WorkOrderDAL workOrderDAL = new WorkOrderDAL();
                // Runs one call per detail, so a PM with no details deletes no work orders.
                foreach(long detailId in detailIds)
                {
                    workOrderDAL.DeleteWorkOrderForDetail(PointerTypeEnum.PMDetail, detailId, true);
                }
                DeletePMDetails(detailIds);
                DeletePMLabors(id);

                val = base.Delete<PM>(id);

                if (hasOuterTransaction)
                {
                    Commit();
                }
            }
            catch (Exception e)
            {
                if (hasOuterTransaction)
                {
                    Rollback();
                }
                throw new Exception(Locale.err_deletePM + ":", e);
            }

            return val;
        }

        /// <summary>
        /// Stores a batch of PMs received from the server, with their documents, signatures,
        /// details, detail one-to-many data and attachments, and labors. It always opens its own
        /// transaction. Any exception rolls everything back and returns 0 without rethrowing. On
        /// success it returns the count from the PM rows only.
        /// </summary>
        public override long InsertOrReplaceAll(IEnumerable<talrarelBaseModel> PMs)
        {
            long val = 0;
            try
            {
                // A null batch returns 0 before any transaction is opened.
                if (PMs == null)
                {
                    return 0;
                }

                OneToManyDAL otmDAL = new OneToManyDAL();
                AttachmentDAL attachmentDAL = new AttachmentDAL();

                BeginTransaction();

                val = base.InsertOrReplaceAll(PMs);
                // Every element must be a PM. Any other model type fails the cast, which lands in
                // the catch and rolls back the whole batch.
                foreach (PM pm in PMs)
                {
                    if (pm.Documents != null && pm.Documents.Count > 0)
                    {
                        foreach (Attachment doc in pm.Documents)
                        {
                            attachmentDAL.SaveDocument(doc);
                        }
                    }
                    if (pm.Signatures != null && pm.Signatures.Count > 0)
                    {
                        base.InsertOrReplaceAll(pm.Signatures);
                    }
                    if (pm.Details != null && pm.Details.Count > 0)
                    {
                        base.InsertOrReplaceAll(pm.Details);
                        foreach (PMDetail det in pm.Details)
                        {
                            // One-to-many data is stored only when the detail has a positive
                            // AsusrddfId and a serialized OneToManyData value. GetOTMData turns
                            // that value into rows, which are saved as unmodified.
                            if (det.AsusrddfId > 0 && det.OneToManyData != null)
                            {
                                var otmDataList = OneToManyData.GetOTMData(det.OneToManyData);
                                if (otmDataList != null && otmDataList.Count > 0)
                                {
                                    foreach (OneToManyData otmData in otmDataList)
                                    {
                                        otmDAL.SaveOneToManyData(otmData, false);
                                    }
                                }
                            }
                            if (det.Attachments != null && det.Attachments.Count > 0)
                            {
                                foreach (Attachment doc in det.Attachments)
                                {
                                    attachmentDAL.SaveDocument(doc);
                                }
                            }
                        }
                    }
                    // Only null is skipped here. An empty list still goes to the base call.
                    if (pm.Labors != null)
                    {
                        base.InsertOrReplaceAll(pm.Labors);
                    }
                }

                Commit();
            }
            catch (Exception e)
            {
                val = 0;
                Rollback();
            }

            return val;
        }

        /// <summary>
        /// Offline detail IDs count down. If the stored negative IDs are -1, -2 and -5, the minimum
        /// is -5 and the result is -6. With no negative rows the result is -1. The ID is not
        /// reserved, so two calls made without saving in between return the same value.
        /// </summary>
        public long GetNewPMDetailId()
        {
            var dirtyPMDetails = Table<PMDetail>().Where(d => d.ID < 0).ToList();
            if (dirtyPMDetails != null && dirtyPMDetails.Count > 0)
            {
                return (from p in dirtyPMDetails select p.ID).Min(a => a) - 1;
            }
            return -1;
        }

        /// <summary>
        /// Uses the same countdown as GetNewPMDetailId, applied to PMLabor rows. SavePMLocal saves
        /// each labor before asking for the next ID, so consecutive labors get -1, then -2, and so
        /// on.
        /// </summary>
        public long GetNewPMLaborID()
        {
            var dirtyPMLabors = Table<PMLabor>().Where(l => l.ID < 0).ToList();
            if (dirtyPMLabors != null && dirtyPMLabors.Count > 0)
            {
                return (from p in dirtyPMLabors select p.ID).Min(l => l) - 1;
            }
            return -1;
        }

        /// <summary>
        /// Builds a full PM: the PM row, its details in grouped display order, its labors, and each
        /// detail's one-to-many data, image count and attachments. Any exception returns null. This
        /// includes the NullReferenceException raised at pm.Details if Load returns null.
        /// </summary>
        public PM GetPM(long id)
        {
            PM pm = null;
            try
            {
                pm = Load<PM>(id);
                // The comparer sort runs before grouping because GroupBy keeps both the first-seen
                // order of keys and the element order inside each group.
                var details = Table<PMDetail>().Where(detail => detail.PMId == id).OrderBy(d => d, new PMDetailOrderComparer()).ToList();
                pm.Details = new List<PMDetail>();
                foreach (var detailGroup in GetOrderedGroupedPMDetails(details))
                {
                    foreach (var detail in detailGroup.ToList())
                        pm.Details.Add(detail);
                }
                pm.Labors = Table<PMLabor>().Where(labor => labor.PMId == id).OrderBy(l => l, new LocalItemIdComparer()).ToList();
                AttachmentDAL attachmentDAL = new AttachmentDAL();
                OneToManyDAL otmDAL = new OneToManyDAL();
                foreach (var det in pm.Details)
                {
                    if (det.AsusrddfId > 0)
                    {
                        // One-to-many data is loaded only for details with a positive AsusrddfId.
                        // Other details keep whatever OTMData the row mapping left.
                        det.OTMData = otmDAL.GetOneToManyDataForDetail(det.ID, det.AsusrddfId);
                    }
                    det.ImageCount = attachmentDAL.GetAttachmentCount(PointerTypeEnum.PMDetail, det.ID, AttachmentTypeEnum.Image);
                    det.Attachments = attachmentDAL.GetAttachments(PointerTypeEnum.PMDetail, det.ID);
                }
            }
            catch (Exception e)
            {
                pm = null;
            }

            return pm;
        }

        /// <summary>
        /// Groups details by GroupName in first-seen order. After each group it pulls forward every
        /// not-yet-placed group that is related through the first detail of each group: a child
        /// whose parent is this group's equipment, a sibling sharing the same positive parent, or
        /// this group's parent. Example: A (equipment 10, parent 0), B (equipment 20, parent 0), C
        /// (equipment 30, parent 10) come out as A, C, B.
        /// </summary>
        private IEnumerable<IGrouping<string, PMDetail>> GetOrderedGroupedPMDetails(List<PMDetail> details)
        {
            HashSet<string> processedGroups = new HashSet<string>();
            var groups = details.GroupBy(t => t.GroupName);
            var result = new List<IGrouping<string, PMDetail>>();
            foreach (var group in groups)
            {
                if (!processedGroups.Contains(group.Key))
                {
                    //First record
                    processedGroups.Add(group.Key);
                    result.Add(group);
                    
                    //Try to get child records
                    var groupsMatched = groups.Where(g => ((
                                            g.FirstOrDefault().ParentEquipmentId > 0 &&
                                            (g.FirstOrDefault().ParentEquipmentId == group.FirstOrDefault().EquipmentId || g.FirstOrDefault().ParentEquipmentId == group.FirstOrDefault().ParentEquipmentId)
                                        ) || (
                                            group.FirstOrDefault().ParentEquipmentId > 0 && group.FirstOrDefault().ParentEquipmentId == g.FirstOrDefault().EquipmentId
                                        ))
                    );

                    if (groupsMatched != null && groupsMatched.Count() > 0)
                    {
                        foreach (var gMatch in groupsMatched)
                        {
                            // A group already placed, including the current group when it matches
                            // itself as its own sibling, is never added twice.
                            if (!processedGroups.Contains(gMatch.Key))
                            {
                                processedGroups.Add(gMatch.Key);
                                result.Add(gMatch);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when no detail has this ID. Unlike GetPM, it loads one-to-many data
        /// whatever the AsusrddfId, and it loads no attachments or image count.
        /// </summary>
        public PMDetail GetPMDetail(long PMDetailID)
        {
            var val = Table<PMDetail>().Where(detail => detail.ID == PMDetailID).FirstOrDefault();
            if (val != null)
            {
                val.OTMData = new OneToManyDAL().GetOneToManyDataForDetail(val.ID, val.AsusrddfId);
            }
            return val;
        }

        /// <summary>
        /// Reads each of the three tables once and joins them in memory, rather than querying per
        /// PM. Any failure returns null, not an empty list.
        /// </summary>
        public List<PM> GetPMs()
        {
            List<PM> pms = new List<PM>();
            try
            {
                pms = Table<PM>().ToList();
                List<PMDetail> dets = Table<PMDetail>().ToList();
                List<PMLabor> labors = Table<PMLabor>().ToList();
                OneToManyDAL otmDAL = new OneToManyDAL();
                foreach (var pm in pms)
                {
                    // Details here are ordered by Order alone, without the grouping that GetPM
                    // applies. Attachments are not loaded here.
                    pm.Details = dets.Where(detail => detail.PMId == pm.ID).OrderBy(d => d.Order).ToList();
                    foreach (var det in pm.Details)
                    {
                        if (det.AsusrddfId > 0)
                        {
                            det.OTMData = otmDAL.GetOneToManyDataForDetail(det.ID, det.AsusrddfId);
                        }
                    }
                    pm.Labors = labors.Where(labor => labor.PMId == pm.ID).OrderBy(d => d.ID).ToList();
                }
            }
            catch (Exception e)
            {
                pms = null;
            }

            return pms;
        }

        public List<PM> GetAssignedPMs(TaskFilter filter = null)
        {
            // Keeps only PMs that are not completed and are assigned to the current employee.
            var myPms = GetPMs().Where(p => p.Status != STATUS_COMPLETED && p.EmployeeAssignedId == FMSession.Employee.ID).ToList();
            if (filter != null)
            {
                // Both date bounds are inclusive and compare against CreatedDate. When either
                // bound is set, a PM with no CreatedDate is dropped. A null or empty PropIds list
                // applies no property filter. Example: FromDate set and CreatedDate null excludes
                // the PM.
                myPms = myPms.Where(w => (filter.FromDate == null || (w.CreatedDate != null && filter.FromDate.HasValue && w.CreatedDate.Value >= filter.FromDate.Value)) &&
                            (filter.ToDate == null || (w.CreatedDate != null && filter.ToDate.HasValue && w.CreatedDate.Value <= filter.ToDate.Value)) &&
                            (filter.PropIds == null || filter.PropIds.Count <= 0 || filter.PropIds.Contains(w.PropertyId)) 
                            ).ToList();
            }
            return myPms;
        }

        public List<PM> GetTeamPMs()
        {
            // The employee ID is read once and captured by the filter lambda below.
            var employeeId = FMSession.Employee.ID;
            var pms = GetPMs();
            if (pms != null)
            {
                // Status must be non-null for every row, because Equals is called on it.
                pms = pms.Where(pm => !pm.Status.Equals(STATUS_COMPLETED) &&
                                    pm.EmployeeAssignedId > 0 &&
                                    pm.EmployeeAssignedId != employeeId).ToList();
            }
            return pms;
        }

        public List<PM> GetUnassignedPMs()
        {
            var pms = GetPMs();
            if (pms != null)
            {
                // An EmployeeAssignedId of 0 marks an unassigned PM, matching UnassignedCount.
                pms = pms.Where(pm => !pm.Status.Equals(STATUS_COMPLETED) && pm.EmployeeAssignedId == 0).ToList();
            }
            return pms;
        }

        /// <summary>
        /// Collects every PM that needs uploading. The sources are PMs, details or labors flagged
        /// modified, details with dirty attachments, dirty PM signatures, and details referenced by
        /// dirty work orders. Each PM is fully loaded through GetPM once, keyed by its ID. Any
        /// exception returns an empty list.
        /// </summary>
        public List<PM> GetDirtyPMs()
        {
            var dirtyPMs = new Dictionary<long,PM>();
            try
            {
                var reducedDirtyPMs = Table<PM>().Where(p => p.IsModified).ToList();
                var reducedDirtyPMDetails = Table<PMDetail>().Where(pmd => pmd.IsModified).ToList();

                // Which labors count as dirty depends on the punch-clock permission checked in
                // GetDirtyPMLabors.
                var reducedDirtyPMLabors = GetDirtyPMLabors();

                var attachmentDAL = new AttachmentDAL();

                // Returns the IDs of PMDetail objects whose attachments are dirty, not the
                // attachment IDs. Each one is mapped to its PM below.
                var dirtyDetWithImageIds = attachmentDAL.GetDirtyObjectIDsOfTypeWithDirtyAttachments(PointerTypeEnum.PMDetail);

                var signatureDAL = new SignatureDAL();

                var dirtySigs = signatureDAL.GetDirtySignatures(PointerTypeEnum.PM);

                //Get ids of PMDetails with modified WOs
                var dirtyWOs = new WorkOrderDAL().GetDirtyWorkOrders();
                // A PMDetailSourceId of 0 means the work order did not come from a detail, so
                // those work orders are ignored.
                var dirtyWODetailIds = dirtyWOs.Where(w => w.PMDetailSourceId != 0).Select(w => w.PMDetailSourceId).ToList();

                foreach (var detId in dirtyDetWithImageIds)
                {
                    // As in the work-order loop below, an attachment whose detail is no longer
                    // stored locally is skipped.
                    var det = GetPMDetail(detId);
                    if (det != null && !dirtyPMs.ContainsKey(det.PMId))
                    {
                        dirtyPMs[det.PMId] = GetPM(det.PMId);
                    }
                }

                foreach(var sig in dirtySigs)
                {
                    // The signature's RecordId is used directly as the PM ID. ContainsKey keeps a
                    // PM named by several sources from being loaded more than once.
                    if(!dirtyPMs.ContainsKey(sig.RecordId))
                    {
                        dirtyPMs[sig.RecordId] = GetPM(sig.RecordId);
                    }
                }

                foreach(var id in dirtyWODetailIds)
                {
                    var det = GetPMDetail(id);
                    if (det != null && !dirtyPMs.ContainsKey(det.PMId))
                    {
                        dirtyPMs[det.PMId] = GetPM(det.PMId);
                    }
                }

                foreach (var p in reducedDirtyPMs)
                {
                    if (!dirtyPMs.ContainsKey(p.ID))
                    {
                        dirtyPMs[p.ID] = GetPM(p.ID);
                    }
                }

                foreach (var pd in reducedDirtyPMDetails)
                {
                    if (!dirtyPMs.ContainsKey(pd.PMId))
                    {
                        dirtyPMs[pd.PMId] = GetPM(pd.PMId);
                    }
                }

                foreach (var pl in reducedDirtyPMLabors)
                {
                    if (!dirtyPMs.ContainsKey(pl.PMId))
                    {
                        dirtyPMs[pl.PMId] = GetPM(pl.PMId);
                    }
                }
               
            }
            catch (Exception ex)
            {
                return new List<PM>();
            }

            return dirtyPMs.Values.ToList();
        }

        /// <summary>
        /// With the FM_DISABLELABORPUNCHCLOCKMODE permission, every modified labor counts. Without
        /// it, only modified labors that have a FinishDateTime count, so an entry whose clock is
        /// still running stays local. Any exception yields an empty list.
        /// </summary>
        public List<PMLabor> GetDirtyPMLabors()
        {
            var dirtyPMLabors = new List<PMLabor>();
            try
            {
                if (FMSession.CheckElementPermission("FM_DISABLELABORPUNCHCLOCKMODE"))
                {
                    dirtyPMLabors = Table<PMLabor>().Where(l => l.IsModified).ToList();
                }
                else
                {
                    dirtyPMLabors = Table<PMLabor>().Where(l => l.IsModified && l.FinishDateTime != null).ToList();
                }
            }
            catch (Exception e)
            {
            }

            return dirtyPMLabors;
        }

        /// <summary>
        /// Removes every local PM whose ID is not in IdsToKeep, together with its details, labors,
        /// detail one-to-many data, attachments and signatures. Example: local PMs 5, 7 and 9 with
        /// IdsToKeep [7] delete 5 and 9. A null or empty list deletes everything.
        /// </summary>
        public void DeletePMs(List<long> IdsToKeep)
        {
            try
            {
                // Opened unconditionally. DeleteAll then finds a transaction already open and
                // leaves the commit to this method.
                BeginTransaction();
                if (IdsToKeep == null || IdsToKeep.Count == 0)
                {
                    DeleteAll<PM>();
                }
                else
                {
                    //Build list of PM Detail Ids for PMs to delete
                    var pmDetailIdsToDelete = (from d in Table<PMDetail>().Where(d => !IdsToKeep.Contains(d.PMId)) select d.ID).ToList();

                    //Build list of PM Ids to delete
                    var pmIdsToDelete = (from pm in Table<PM>().Where(pm => !IdsToKeep.Contains(pm.ID)) select pm.ID).ToList();

                    // Nothing to delete, so the transaction opened above is committed before
                    // returning.
                    if (pmIdsToDelete == null || pmIdsToDelete.Count == 0)
                    {
                        Commit();
                        return;
                    }
                    
                    //Delete one-to-many data, attachments, etc for affected detail ids
                    OneToManyDAL otmDAL = new OneToManyDAL();
                    otmDAL.DeleteOneToManyData(PointerTypeEnum.PMDetail, pmDetailIdsToDelete);
                    AttachmentDAL attachmentDAL = new AttachmentDAL();
                    attachmentDAL.DeleteAttachments(PointerTypeEnum.PMDetail, pmDetailIdsToDelete, false);
                    SignatureDAL signatureDAL = new SignatureDAL();
                    signatureDAL.DeleteSignatures(PointerTypeEnum.PM, pmIdsToDelete);
                    DeletePMDetails(pmDetailIdsToDelete);
                    DeletePMLabors(pmIdsToDelete);
                    // The IDs are longs joined by commas. Deleting 5 and 9 runs "DELETE FROM PM
                    // WHERE ID IN (5,9)". The early return above keeps the list from being empty
                    // here.
                    Execute(string.Format("DELETE FROM PM WHERE ID IN ({0})", string.Join(",", pmIdsToDelete)));
                }
                Commit();
            }
            catch(Exception e)
            {
                Rollback();
                throw new Exception(Locale.err_deletePMs, e);
            }
        }

        /// <summary>
        /// Chooses between three paths. When trySync is set and the device is connected, it posts
        /// the whole PM and, on success, uploads that PM's dirty detail attachments. When the post
        /// fails, or when it does not sync at all, it saves locally. The local-only path leaves
        /// Success false.
        /// </summary>
        public async Task<DALResponse<PM>> SavePM(PM pm, bool isModified = true, bool trySync = false)
        {
            DALResponse<PM> pmResponse = new DALResponse<PM>
            {
                Success = false,
                Item = pm
            };

            try
            {
                List<Attachment> dirtyDetAttachments;
                if (trySync && CrossConnectivity.Current.IsConnected)
                {
                    // An expired token skips the post. The PM is saved locally and the caller is
                    // told to authenticate. A blank token skips this check and the post is
                    // attempted.
                    if (!string.IsNullOrWhiteSpace(FMSession.AccessToken) && !Common.IsJWTValid(FMSession.AccessToken))
                    {
                        SavePMLocal(pm, isModified);
                        pmResponse.AuthenticationRequired = true;
                        return pmResponse;
                    }
                    var attachDAL = new AttachmentDAL();
                    // pm.Details must be non-null here. This Select is lazy and is evaluated by
                    // the attachment query below.
                    var detailIds = pm.Details.Select(d => d.ID);
                    // The response from PostWholePM replaces the one built above. On success its
                    // Item is the server's copy of the PM.
                    pmResponse = await PostWholePM(pm);
                    // Dirty attachments are read after the post and narrowed to this PM's detail
                    // IDs. Only those are uploaded, and only when the post succeeded.
                    dirtyDetAttachments = attachDAL.GetDirtyAttachments().Where(a => a.ObjectType == PointerTypeEnum.PMDetail && detailIds.Contains(a.ObjectId)).ToList();
                    
                    if (pmResponse.Success)
                    {
                        if (dirtyDetAttachments != null && dirtyDetAttachments.Count > 0)
                        {
                            foreach (Attachment a in dirtyDetAttachments)
                            {
                                await attachDAL.UpdateAttachmentOnServer(a);
                            }
                        }
                    }
                    else
                    {
                        SavePMLocal(pm, isModified);
                        // On failure the local PM object is returned as Item, in place of whatever
                        // PostWholePM put there.
                        pmResponse.Item = pm;
                    }
                }
                else
                {
                    SavePMLocal(pm, isModified);
                }
            }
            catch (Exception ex)
            {
                pmResponse = new DALResponse<PM>()
                {
                    Item = null,
                    ErrorMessage = ex.Message,
                };
            }
            finally
            {
                // Runs on every path, including the early return for an expired token.
                CrossConnectivity.Dispose();
            }

            return pmResponse;
        }

        /// <summary>
        /// Checks the PM against the PM default options. Detail rules produce messages numbered by
        /// 1-based position in pm.Details. Each PM-result rule adds its message at most once.
        /// Example: detail 2 failed without a note while the note rule is on, and the PM is set to
        /// Pass while a detail failed: the result is the note message for 2, a newline, then the
        /// cannot-pass message. A PM that passes every rule gives an empty string.
        /// </summary>
        public string GetErrorsForPM(PM pm)
        {
            var defaults = new SetupDAL().GetPMDefaultOptions();
            List<string> errors = new List<string>();
            List<string> resultErrors = new List<string>();
            if (pm.Details != null)
            {
                for (int i = 0; i < pm.Details.Count; i++)
                {
                    // The position comes from the order of pm.Details, so the numbering follows
                    // the order in which the caller loaded the details.
                    PMDetail detail = pm.Details[i];
                    if (defaults.failedDetailRequiresNote && detail.Result == DetailResultEnum.Fail && detail.NotesCount == 0)
                    {
                        errors.Add(string.Format(Locale.err_rsn_failedDetailRequiresNote, i + 1));
                    }
                    if (defaults.failedDetailRequiresPhoto && detail.Result == DetailResultEnum.Fail && detail.ImageCount == 0)
                    {
                        errors.Add(string.Format(Locale.err_rsn_failedDetailRequiresPhoto, i + 1));
                    }
                    if (defaults.failedDetailRequiresWO && detail.Result == DetailResultEnum.Fail && detail.WorkOrderId == 0)
                    {
                        errors.Add(string.Format(Locale.err_rsn_failedDetailRequiresWO, i + 1));
                    }
                    if (defaults.cantPassIfFailedDetail && pm.Result == ResultEnum.Pass && detail.Result == DetailResultEnum.Fail && !resultErrors.Contains(Locale.err_rsn_cantPassIfFailedDetail))
                    {
                        resultErrors.Add(Locale.err_rsn_cantPassIfFailedDetail);
                    }
                    if (defaults.cantPassIfWOCreated && pm.Result == ResultEnum.Pass && detail.WorkOrderId != 0 && !resultErrors.Contains(Locale.err_rsn_cantPassIfWOCreated))
                    {
                        resultErrors.Add(Locale.err_rsn_cantPassIfWOCreated);
                    }
                    if (defaults.cantSetResultIfDetailUnresolved && pm.Result != ResultEnum.Unset && detail.Result == DetailResultEnum.Unset && !resultErrors.Contains(Locale.err_rsn_cantSetResultIfDetailUnset))
                    {
                        resultErrors.Add(Locale.err_rsn_cantSetResultIfDetailUnset);
                    }

                    if (detail.OTMData != null)
                    {
                        // Required one-to-many fields are checked only once the detail or the PM
                        // has a result set. Each blank required field adds its own message, so the
                        // same detail number can appear more than once.
                        if (detail.Result != DetailResultEnum.Unset || pm.Result != ResultEnum.Unset)
                        {
                            foreach (var otmData in detail.OTMData)
                            {
                                if (otmData.ColumnRequired && string.IsNullOrWhiteSpace(otmData.Value))
                                {
                                    errors.Add(string.Format(Locale.err_rsn_detailRequiresFields, i + 1));
                                }
                            }
                        }
                    }
                }
            }
            if (errors.Count > 0 || resultErrors.Count > 0)
            {
                string errorString = string.Join("\n", errors);
                // When only PM-level errors exist, errorString stays empty and no newline is added
                // before them.
                if (!string.IsNullOrWhiteSpace(errorString))
                {
                    errorString += "\n";
                }
                return errorString + string.Join("\n", resultErrors);
            }
            return string.Empty;
        }

        /// <summary>
        /// Loads the PM through GetPM and applies the same rules as the overload above. If GetPM
        /// returns null, pm.Details throws a NullReferenceException to the caller.
        /// </summary>
        public string GetErrorsForPM(long pmId)
        {
            var pm = GetPM(pmId);
            var defaults = new SetupDAL().GetPMDefaultOptions();
            List<string> errors = new List<string>();
            List<string> resultErrors = new List<string>();
            if (pm.Details != null)
            {
                for (int i = 0; i < pm.Details.Count; i++)
                {
                    PMDetail detail = pm.Details[i];
                    if (defaults.failedDetailRequiresNote && detail.Result == DetailResultEnum.Fail && detail.NotesCount == 0)
                    {
                        errors.Add(string.Format(Locale.err_rsn_failedDetailRequiresNote, i + 1));
                    }
                    if (defaults.failedDetailRequiresPhoto && detail.Result == DetailResultEnum.Fail && detail.ImageCount == 0)
                    {
                        errors.Add(string.Format(Locale.err_rsn_failedDetailRequiresPhoto, i + 1));
                    }
                    if (defaults.failedDetailRequiresWO && detail.Result == DetailResultEnum.Fail && detail.WorkOrderId == 0)
                    {
                        errors.Add(string.Format(Locale.err_rsn_failedDetailRequiresWO, i + 1));
                    }
                    if (defaults.cantPassIfFailedDetail && pm.Result == ResultEnum.Pass && detail.Result == DetailResultEnum.Fail && !resultErrors.Contains(Locale.err_rsn_cantPassIfFailedDetail))
                    {
                        resultErrors.Add(Locale.err_rsn_cantPassIfFailedDetail);
                    }
                    if (defaults.cantPassIfWOCreated && pm.Result == ResultEnum.Pass && detail.WorkOrderId != 0 && !resultErrors.Contains(Locale.err_rsn_cantPassIfWOCreated))
                    {
                        resultErrors.Add(Locale.err_rsn_cantPassIfWOCreated);
                    }
                    if (defaults.cantSetResultIfDetailUnresolved && pm.Result != ResultEnum.Unset && detail.Result == DetailResultEnum.Unset && !resultErrors.Contains(Locale.err_rsn_cantSetResultIfDetailUnset))
                    {
                        resultErrors.Add(Locale.err_rsn_cantSetResultIfDetailUnset);
                    }

                    if (detail.OTMData != null)
                    {
                        if (detail.Result != DetailResultEnum.Unset || pm.Result != ResultEnum.Unset)
                        {
                            foreach (var otmData in detail.OTMData)
                            {
                                if (otmData.ColumnRequired && string.IsNullOrWhiteSpace(otmData.Value))
                                {
                                    errors.Add(string.Format(Locale.err_rsn_detailRequiresFields, i + 1));
                                }
                            }
                        }
                    }
                }
            }
            if (errors.Count > 0 || resultErrors.Count > 0)
            {
                string errorString = string.Join("\n", errors);
                if (!string.IsNullOrWhiteSpace(errorString))
                {
                    errorString += "\n";
                }
                return errorString + string.Join("\n", resultErrors);
            }
            return string.Empty;
        }

        /// <summary>
        /// Sends the PM in a single request, together with the offline-created work orders linked
        /// from its details. On success it replaces the local PM and work orders with the server's
        /// versions. On a failure that still returns a body, it reports which PM properties differ
        /// from OriginalJSON and saves the local copy against the server version.
        /// </summary>
        public async Task<DALResponse<PM>> PostWholePM(PM pm)
        {
            DALResponse<PM> response = new DALResponse<PM>();
            try
            {
                WorkOrderDAL WODAL = new WorkOrderDAL();
                AttachmentDAL aDAL = new AttachmentDAL();
                SignatureDAL sigDAL = new SignatureDAL();
                SyncLogDAL logDAL = new SyncLogDAL();

                List<WorkOrder> WosToPost = new List<WorkOrder>();

                PMLabor newLabor = null;

                if (pm.Details != null && pm.Details.Count > 0)
                {
                    foreach (PMDetail d in pm.Details)
                    {
                        var detailAttachments = aDAL.GetAttachments(PointerTypeEnum.PMDetail, d.ID);
                        foreach (Attachment a in detailAttachments)
                        {
                            // Attachments with a positive ID are sent with empty Data. Others get
                            // the fixed string below as Data.
                            if (a.ID > 0) a.Data = "";
                            else a.Data = "iVBORw0KGgoAAAANSUhEUgAAABIAAAASCAQAAAD8x0bcAAAAwklEQVR4AcXKgUYDARyA8V91x1GCKIL0FIGeop4hAgi2EBMlYdCBBAgoAMnImRlgRDWInmBRKFj1D8bhbIDt9wF8Zie158HAh559c6os6wgvruT6QiFVcW1oBzCvJlxSWnCkL5yATAbO/dkASBR+3WhYQqqlJcWKoVubwLGwC6MlxGh7FkJTwpM2gJquELrqYFFdOONbU2lNCKtKd97ouZ845T45FA6Ms+5dQeJRaDvVqJQbCFuQufDqR1T60rFt2v4BnA1QL6CKALcAAAAASUVORK5CYII=";
                        }
                        d.Attachments = detailAttachments;

                        // A negative WorkOrderId marks a work order created offline. It is loaded
                        // with its attachments and sent in the same request. If it cannot be
                        // loaded, the resulting exception lands in the catch.
                        if (d.WorkOrderId < 0)
                        {
                            WorkOrder wo = WODAL.GetWorkOrder(d.WorkOrderId);
                            wo.Attachments = aDAL.GetAttachments(PointerTypeEnum.WorkOrder, wo.ID);
                            if (wo.Attachments != null && wo.Attachments.Count > 0)
                            {
                                foreach (Attachment a in wo.Attachments)
                                {
                                    if (a.ID > 0) a.Data = "";
                                    else a.Data = "iVBORw0KGgoAAAANSUhEUgAAABIAAAASCAQAAAD8x0bcAAAAwklEQVR4AcXKgUYDARyA8V91x1GCKIL0FIGeop4hAgi2EBMlYdCBBAgoAMnImRlgRDWInmBRKFj1D8bhbIDt9wF8Zie158HAh559c6os6wgvruT6QiFVcW1oBzCvJlxSWnCkL5yATAbO/dkASBR+3WhYQqqlJcWKoVubwLGwC6MlxGh7FkJTwpM2gJquELrqYFFdOONbU2lNCKtKd97ouZ845T45FA6Ms+5dQeJRaDvVqJQbCFuQufDqR1T60rFt2v4BnA1QL6CKALcAAAAASUVORK5CYII=";
                                }
                            }
                            WosToPost.Add(wo);
                        }

                        // The detail's one-to-many rows are turned back into the single
                        // OneToManyData form the request carries.
                        if (d.OTMData != null && d.OTMData.Count > 0)
                        {
                            d.OneToManyData = OneToManyData.GetOneToManyForm(d.OTMData);
                        }
                    }
                }

                // Signatures are reloaded from the local database, so the request carries whatever
                // is stored, not what the caller's object holds.
                pm.Signatures = sigDAL.GetSignatures(PointerTypeEnum.PM, pm.ID);

                //Deal with un-finalized punch-clock item, if necessary
                if (!FMSession.CheckElementPermission("FM_DISABLELABORPUNCHCLOCKMODE"))
                {
                    if (pm.Labors != null)
                    {
                        // In punch-clock mode, the first labor with no FinishDateTime is left out
                        // of the request. After a successful post it is appended to the server's
                        // labor list, so the running entry survives the local replace.
                        newLabor = pm.Labors.FirstOrDefault(l => l.FinishDateTime == null);
                        if (newLabor != null)
                        {
                            pm.Labors.Remove(newLabor);
                        }
                    }
                }

                PostPMMobileModel postWholePMModel = new PostPMMobileModel()
                {
                    WorkOrders = WosToPost,
                    PM = pm
                };

                UploadWholePMService postWholePMService = new UploadWholePMService(new Dictionary<string, string>
                {
                    { "includeAll", "true" }
                });
                talrarelWebResponse<PostPMMobileModel> pmResponse = await postWholePMService.SendWebRequestAsync(postWholePMModel);

                // Success is copied before the status check, so a 401 keeps whatever IsSuccess
                // reported.
                response.Success = pmResponse.IsSuccess;
                if (pmResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                }
                else if (pmResponse.IsSuccess)
                {
                    //Fix uninserted inline attachments
                    foreach (PMDetail d in pmResponse.Response.PM.Details)
                    {
                        if(d.Attachments != null)
                        {
                            // Server attachments are refilled with Data from local attachment rows
                            // of the same ID, so the save below keeps their content. Attachments
                            // with no local row keep the server's value.
                            foreach(var a in d.Attachments)
                            {
                                var attach = aDAL.GetAttachment(a.ID);
                                if(attach != null)
                                {
                                    a.Data = attach.Data;
                                }
                            }
                        }
                    }

                    //Delete local dirty PM and WOs
                    Delete<PM>(pm.ID); //This also deletes attachments, signatures and one-to-manys for a PM and its details
                    // The offline work orders are removed by their negative IDs. The server's
                    // copies are saved further down under the IDs it assigned.
                    foreach (WorkOrder w in WosToPost)
                    {
                        WODAL.Delete<WorkOrder>(w.ID);
                    }
                    if (newLabor != null)
                    {
                        pmResponse.Response.PM.Labors.Add(newLabor);
                    }
                    //Insert synced PM and its details and attachments
                    SavePMLocal(pmResponse.Response.PM, false);
                    if (pmResponse.Response.WorkOrders != null && pmResponse.Response.WorkOrders.Count > 0)
                    {
                        foreach (WorkOrder wo in pmResponse.Response.WorkOrders)
                        {
                            await WODAL.SaveWorkOrder(wo, false, false);
                        }
                    }

                    //Delete dirty local attachments
                    foreach (PMDetail det in pmResponse.Response.PM.Details)
                    {
                        // Runs per detail, once with the detail's ID and once with its
                        // WorkOrderId.
                        aDAL.DeleteUsedUnpostedAttachments(det.ID);
                        aDAL.DeleteUsedUnpostedAttachments(det.WorkOrderId);
                    }

                    response.Item = pmResponse.Response.PM;
                    logDAL.CreateLog(string.Format(Locale.pmSynced, pm.ID), true, LogTypeEnum.PM, pm.ID);
                }
                else
                {
                    // A failed response with a body takes this branch. When OriginalJSON is blank,
                    // nothing is saved and the response keeps Success false with no message.
                    if (pmResponse.Response != null)
                    {
                        if (!string.IsNullOrWhiteSpace(pm.OriginalJSON))
                        {
                            var originalPM = NewtonsoftUtil<PM>.DeserializeObject(pm.OriginalJSON);

                            //Diff local copy with original (OriginalJSON)
                            var serverPM = pmResponse.Response.PM;

                            List<string> changedFields = new List<string>();

                            if (originalPM != null)
                            {
                                //Find differences
                                foreach (PropertyInfo prop in serverPM.GetType().GetProperties())
                                {
                                    if (prop.CanRead)
                                    {
                                        object obj1 = prop.GetValue(serverPM);
                                        object obj2 = prop.GetValue(originalPM);
                                        // object.Equals compares strings and boxed value types by
                                        // value, but uses reference equality for types that do not
                                        // override Equals, such as List<T>. Such properties are
                                        // listed whenever both sides are non-null.
                                        if (!object.Equals(obj1, obj2))
                                        {
                                            changedFields.Add(prop.Name);
                                        }
                                    }
                                }
                            }

                            //Set OriginalJSON to current variation from server
                            pm.OriginalJSON = NewtonsoftUtil<PM>.SerializeObject(serverPM);
                            // The attachment lists built for the request carry no real data, so the
                            // stored attachment rows are left as they are.
                            if (pm.Details != null)
                            {
                                foreach (var det in pm.Details)
                                {
                                    det.Attachments = null;
                                }
                            }
                            SavePMLocal(pm, false);
                            response = new DALResponse<PM>();
                            // The message is the localized prefix, a colon and a newline, then one
                            // changed property name per line.
                            response.ErrorMessage = string.Format(Locale.changedOnServer + ":\n{0}", string.Join("\n", changedFields));
                            response.Item = pm;
                        }
                    }
                    else
                    {
                        // With no response body, the web error is passed on and a failed sync is
                        // logged for this PM.
                        response = new DALResponse<PM>();
                        response.ErrorMessage = pmResponse.ErrorMessage;
                        logDAL.CreateLog(string.Format(Locale.pmSyncFailed, pm.ID), false, LogTypeEnum.PM, pm.ID);
                    }
                }
            }
            catch (Exception e)
            {
                response = new DALResponse<PM>();
                response.ErrorMessage = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Sets the notes on the local PM and posts them when connected. It then saves the PM
        /// locally with IsModified true whatever the server answered. If GetPM returns null, the
        /// catch sets the error message and a null Item.
        /// </summary>
        public async Task<DALResponse<PM>> SavePMTechNotes(long id, Note note)
        {
            DALResponse<PM> response = new DALResponse<PM>();
            try
            {
                PM origPM = GetPM(id);
                origPM.TechnicianNotes = note.Notes;
                response.Item = origPM;

                if (CrossConnectivity.Current.IsConnected)
                {
                    //Attempt to post
                    UpdatePMTechNotesService service = new UpdatePMTechNotesService(id);
                    talrarelWebResponse<Note> noteResponse = await service.SendWebRequestAsync(note);
                    response.Success = noteResponse.IsSuccess;
                    if (noteResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        response.AuthenticationRequired = true;
                    }
                    else if(!noteResponse.IsSuccess)
                    {
                        response.ErrorMessage = noteResponse.ErrorMessage;
                    }
                }

                //Save locally
                SavePMLocal(origPM, true);
            }
            catch (Exception e)
            {
                response.ErrorMessage = e.Message;
                response.Item = null;
            }
            finally
            {
                CrossConnectivity.Dispose();
            }

            return response;
        }

        /// <summary>
        /// Posts the note only for a detail with a positive ID whose PM passes GetErrorsForPM. The
        /// local copy is then saved as modified unless the post succeeded. Example: detailId -3 is
        /// never posted and is saved with IsModified true.
        /// </summary>
        public async Task<DALResponse<PMDetail>> SavePMDetailNote(long detailId, Note note)
        {
            DALResponse<PMDetail> detResponse = new DALResponse<PMDetail>();
            try
            {
                PMDetail origPMDet = GetPMDetail(detailId);
                origPMDet.Notes = note.Notes;
                detResponse.Item = origPMDet;

                detResponse.Success = false;
                // GetErrorsForPM reloads the whole PM from the database, so the note set above on
                // origPMDet does not take part in this check.
                if (CrossConnectivity.Current.IsConnected && detailId > 0 && string.IsNullOrEmpty(GetErrorsForPM(origPMDet.PMId)))
                {
                    UpdatePMDetailNoteService service = new UpdatePMDetailNoteService(origPMDet);
                    talrarelWebResponse<Note> noteResponse = await service.SendWebRequestAsync(note);
                    detResponse.Success = noteResponse.IsSuccess;
                    if (noteResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        detResponse.AuthenticationRequired = true;
                    }
                    else if (!noteResponse.IsSuccess)
                    {
                        detResponse.ErrorMessage = noteResponse.ErrorMessage;
                    }
                }

                SavePMDetailLocal(detResponse.Item, !detResponse.Success);
            }
            catch (Exception e)
            {
                detResponse = new DALResponse<PMDetail>()
                {
                    Item = null,
                    ErrorMessage = e.Message,
                };
            }
            finally
            {
                CrossConnectivity.Dispose();
            }
            return detResponse;
        }

        /// <summary>
        /// Uploads the detail when connected, when its PM has a positive ID and when that PM passes
        /// validation. On success, the server's detail replaces Item and is stored as unmodified.
        /// Otherwise the caller's detail is stored as modified.
        /// </summary>
        public async Task<DALResponse<PMDetail>> SavePMDetail(PMDetail detail)
        {
            DALResponse<PMDetail> detResponse = new DALResponse<PMDetail>
            {
                Item = detail,
                Success = false
            };

            try
            {
                if (CrossConnectivity.Current.IsConnected && detail.PMId > 0 && string.IsNullOrEmpty(GetErrorsForPM(detail.PMId)))
                {
                    UploadPMDetailService service = new UploadPMDetailService(detail);
                    talrarelWebResponse<PMDetail> detailResponse = await service.SendWebRequestAsync(detail);
                    detResponse.Success = detailResponse.IsSuccess;
                    if (detailResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        detResponse.AuthenticationRequired = true;
                    }
                    else if (detailResponse.IsSuccess)
                    {
                        detResponse.Item = detailResponse.Response;
                    }
                    else
                    {
                        detResponse.ErrorMessage = detailResponse.ErrorMessage;
                    }
                }

                SavePMDetailLocal(detResponse.Item, !detResponse.Success);
            }
            catch (Exception e)
            {
                detResponse = new DALResponse<PMDetail>()
                {
                    Item = null,
                    ErrorMessage = e.Message,
                };
            }
            finally
            {
                CrossConnectivity.Dispose();
            }
            return detResponse;
        }

        public void UpdatePMDetailWorkOrderReference(long oldWOId, long newWOId)
        {
            // The arguments fill the placeholders by position. Moving old ID -4 to 812 runs
            // "UPDATE PMDetail SET WorkOrderId = 812 WHERE WorkOrderId = -4", and it changes every
            // detail that pointed at -4.
            Execute(string.Format("UPDATE PMDetail SET WorkOrderId = {1} WHERE WorkOrderId = {0}", oldWOId, newWOId));
        }

        public void PMDetailAddWorkOrderReference(long detID, long woID)
        {
            // Changes one detail row. Placeholder {0} is the detail ID and {1} is the work order
            // ID.
            Execute(string.Format("Update PMDetail SET WorkOrderId = {1} WHERE ID = {0}", detID, woID));
        }

        /// <summary>
        /// Writes one detail row with the given IsModified value, then its attachments and its
        /// one-to-many data. A null detail does nothing. Exceptions are rethrown after the rollback
        /// of a transaction this method opened.
        /// </summary>
        private void SavePMDetailLocal(PMDetail detail, bool modified = true)
        {
            bool hasOuterTransaction = false;
            try
            {
                OneToManyDAL otmDAL = new OneToManyDAL();
                AttachmentDAL attachmentDAL = new AttachmentDAL();
                if (detail != null)
                {
                    if (!IsInTransaction)
                    {
                        BeginTransaction();
                        hasOuterTransaction = true;
                    }
                    detail.IsModified = modified;
                    InsertOrReplace(detail);
                    
                    if (detail.Attachments != null && detail.Attachments.Count > 0)
                    {
                        foreach (Attachment attachment in detail.Attachments)
                        {
                            // Attachments are matched to unposted rows by FileName. When one
                            // exists, its Data is copied in, and true is passed as
                            // SaveAttachmentLocal's second argument.
                            var attDat = attachmentDAL.GetUnpostedAttachment(attachment.FileName);
                            if (attDat != null)
                            {
                                attachment.Data = attDat.Data;
                            }
                            attachmentDAL.SaveAttachmentLocal(attachment, (attDat != null));
                        }
                    }

                    // One-to-many data comes from the serialized OneToManyData when AsusrddfId is
                    // positive. Otherwise it comes from the OTMData list, which is how details
                    // loaded through GetPM carry it.
                    if (detail.AsusrddfId > 0 && detail.OneToManyData != null)
                    {
                        var otmDataList = OneToManyData.GetOTMData(detail.OneToManyData);
                        if (otmDataList != null)
                        {
                            foreach (OneToManyData otmData in otmDataList)
                            {
                                otmDAL.SaveOneToManyData(otmData, modified);
                            }
                        }
                    }
                    else if (detail.OTMData != null && detail.OTMData.Count > 0)
                    {
                        foreach (OneToManyData otmData in detail.OTMData)
                        {
                            otmDAL.SaveOneToManyData(otmData, modified);
                        }
                    }

                    if (hasOuterTransaction)
                    {
                        Commit();
                    }
                }
            }
            catch (Exception e)
            {
                if (hasOuterTransaction){
                    Rollback();
                }
                throw e;
            }
        }

        /// <summary>
        /// Opens its transaction without checking IsInTransaction. The detail and labor helpers it
        /// calls therefore see a transaction already open and leave the commit to this method.
        /// pm.Details must be non-null, or the loop throws, rolls back and rethrows.
        /// </summary>
        void SavePMLocal(PM pm, bool modified = true)
        {
            try
            {
                if (pm != null)
                {
                    BeginTransaction();
                    pm.IsModified = modified;
                    InsertOrReplace(pm);
                    foreach (PMDetail detail in pm.Details)
                    {
                        SavePMDetailLocal(detail, modified);
                    }
                    if (pm.Labors != null && pm.Labors.Count > 0)
                    {
                        foreach (var labor in pm.Labors)
                        {
                            if (labor.ID == 0)
                            {
                                // Each labor is saved before the next ID is requested, so two new
                                // labors get -1 and then -2 rather than the same value.
                                labor.ID = GetNewPMLaborID();
                            }
                            if (labor.PMId != pm.ID)
                            {
                                // Realigns labors whose PMId differs from the PM being saved, such
                                // as the running labor that PostWholePM appends to the server's
                                // PM.
                                labor.PMId = pm.ID;
                            }
                            SavePMLaborLocal(labor, modified);
                        }
                    }
                    Commit();
                }
            }
            catch (Exception e)
            {
                Rollback();
                throw e;
            }
        }

        private void DeletePMDetails(List<long> detailIds)
        {
            // Skipping null or empty lists keeps the statement from ever becoming "IN ()".
            if (detailIds != null && detailIds.Count > 0)
            {
                Execute(string.Format("DELETE FROM PMDetail WHERE ID IN ({0})", string.Join(",", detailIds)));
            }
        }

        /// <summary>
        /// Uploads labors one by one when connected, then stores all of them locally in one
        /// transaction. The IsModified flag is set for the batch as a whole: a single failure or a
        /// 401 stores every labor as modified, including those that uploaded. When offline, Success
        /// stays false and every labor is stored as modified.
        /// </summary>
        public async Task<DALResponse<List<PMLabor>>> SavePMLabors(List<PMLabor> labors)
        {
            DALResponse<List<PMLabor>> batchResponse = new DALResponse<List<PMLabor>>
            {
                Item = labors
            };

            // A null list returns at once with Success false, before any connectivity check or
            // database work.
            if (labors == null)
            {
                batchResponse.Success = false;
                return batchResponse;
            }

            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    List<PMLabor> responseList = new List<PMLabor>();
                    List<string> responseErrors = new List<string>();
                    foreach (PMLabor smLabor in labors)
                    {
                        // Labors that are not Updated are passed through untouched. After the
                        // first 401, every remaining labor is also passed through without a
                        // request.
                        if (!smLabor.Updated || batchResponse.AuthenticationRequired)
                        {
                            responseList.Add(smLabor);
                        }
                        else
                        {
                            talrarelWebResponse<PMLabor> smLaborResponse = await new UploadPMLaborService(smLabor.PMId).SendWebRequestAsync(smLabor);
                            if (smLaborResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                            {
                                batchResponse.AuthenticationRequired = true;
                                responseList.Add(smLabor);
                            }
                            else if (smLaborResponse.IsSuccess)
                            {
                                responseList.Add(smLaborResponse.Response);
                                if (smLabor.ID < 0)
                                {
                                    // The server copy carries its own ID, so the offline row with
                                    // the negative ID is removed to avoid keeping both.
                                    base.Delete<PMLabor>(smLabor.ID);
                                }
                            }
                            else
                            {
                                responseErrors.Add(smLaborResponse.ErrorMessage);
                                responseList.Add(smLabor);
                            }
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
                foreach (PMLabor pmLabor in batchResponse.Item)
                {
                    SavePMLaborLocal(pmLabor, !batchResponse.Success);
                }
                // The returned Item is the caller's input list, not the server copies that were
                // just stored.
                batchResponse.Item = labors;
                Commit();
            }
            catch (Exception e)
            {
                batchResponse = new DALResponse<List<PMLabor>>
                {
                    Item = null,
                    ErrorMessage = e.Message,
                };
                // Rolls back only if a transaction is still open, since the failure may have come
                // before BeginTransaction.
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
        /// Gives a new labor a negative ID before anything else, so the local save always has a
        /// key. The labor is posted only when trySync is set, the device is connected, its PM has a
        /// positive ID and that PM passes validation.
        /// </summary>
        public async Task<DALResponse<PMLabor>> SavePMLabor(PMLabor labor, bool trySync = true)
        {
            DALResponse<PMLabor> laborResponse = new DALResponse<PMLabor>();

            try
            {
                if (labor.ID == 0)
                {
                    labor.ID = GetNewPMLaborID();
                }
                laborResponse.Item = labor;

                if (trySync && CrossConnectivity.Current.IsConnected && labor.PMId > 0 && string.IsNullOrEmpty(GetErrorsForPM(labor.PMId)))
                {
                    UploadPMLaborService service = new UploadPMLaborService(labor.PMId);
                    talrarelWebResponse<PMLabor> pmLaborResponse = await service.SendWebRequestAsync(labor);
                    laborResponse.Success = pmLaborResponse.IsSuccess;
                    if (pmLaborResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        laborResponse.AuthenticationRequired = true;
                    }
                    else if (pmLaborResponse.IsSuccess)
                    {
                        laborResponse.Item = pmLaborResponse.Response;
                        // After a successful upload, the offline row is deleted and the server
                        // copy is saved below as unmodified.
                        if (labor.ID < 0)
                        {
                            base.Delete<PMLabor>(labor.ID);
                        }
                    }
                    else
                    {
                        laborResponse.ErrorMessage = pmLaborResponse.ErrorMessage;
                    }
                }

                SavePMLaborLocal(laborResponse.Item, !laborResponse.Success);
            }
            catch (Exception e)
            {
                laborResponse.ErrorMessage = e.Message;
            }
            finally
            {
                CrossConnectivity.Dispose();
            }

            return laborResponse;
        }

        /// <summary>
        /// Saves one labor with the given IsModified value, opening a transaction only when none is
        /// active. Exceptions are caught and not rethrown, so the caller gets no signal that the
        /// write failed. Only a transaction this method opened is rolled back.
        /// </summary>
        void SavePMLaborLocal(PMLabor labor, bool modified = true)
        {
            bool hasOuterTransaction = false;
            try
            {
                if (!IsInTransaction)
                {
                    BeginTransaction();
                    hasOuterTransaction = true;
                }

                labor.IsModified = modified;
                InsertOrReplace(labor);

                if (hasOuterTransaction)
                {
                    Commit();
                }
            }
            catch (Exception e)
            {
                if (hasOuterTransaction)
                {
                    Rollback();
                }
            }
        }

        private void DeletePMLabors(long PMId)
        {
            // Removes all labors of one PM in a single statement. Example: PMId 42 runs "DELETE
            // FROM PMLabor WHERE PMId = 42".
            Execute(string.Format("DELETE FROM PMLabor WHERE PMId = {0}", PMId));
        }

        private void DeletePMLabors(List<long> PMIds)
        {
            // Skips null or empty lists, so the IN clause always has at least one ID.
            if (PMIds != null && PMIds.Count > 0)
            {
                Execute(string.Format("DELETE FROM PMLabor WHERE PMId IN ({0})", string.Join(",", PMIds)));
            }
        }

        public bool HasPM(long pmID)
        {
            // Returns true when any local PM row has this ID, and reads no related rows.
            return Table<PM>().Where(pm => pm.ID == pmID).Count() > 0;
        }

        /// <summary>
        /// Merges the local dirty labors with the labors of the given server PMs. Each labor gets
        /// its PM's EquipmentName and PropertyId, and the result keeps the current employee's
        /// labors finished between startDate and endDate. Unfinished labors are always excluded.
        /// </summary>
        public List<ILaborVM> GetLaborsWithDescriptionsForDateRange(List<PM> serverPMs, DateTime startDate, DateTime endDate)
        {
            var dirtyPMLabors = GetDirtyPMLabors();
            var dirtyPMIds = dirtyPMLabors.Select(l => l.PMId);
            // Only PMs that own dirty labors are read. A dirty labor whose PM row is missing has
            // no group and is dropped. The projection runs lazily when the final ToList runs.
            var localLabors = 
                Table<PM>().Where(pm => dirtyPMIds.Contains(pm.ID)).GroupJoin(dirtyPMLabors, pm => pm.ID, labor => labor.PMId, (pm, pmLabors) =>
                {
                    var local = pmLabors.Select(l =>
                    {
                        l.WorkDescription = pm.EquipmentName;
                        l.PropId = pm.PropertyId;
                        return l;
                    });
                    pm.Labors = local.ToList();
                    return pm;
                }).SelectMany(pm => pm.Labors);

            IEnumerable<ILaborVM> outVals = localLabors;

            if (serverPMs != null && serverPMs.Count() > 0)
            {
                // Every server PM needs a non-null Labors list. GetClosedPMs replaces null lists
                // with empty ones for this reason.
                var serverLabors = serverPMs.SelectMany(pm => pm.Labors.Select(l =>
                {
                    l.WorkDescription = pm.EquipmentName;
                    l.PropId = pm.PropertyId;
                    return l;
                }));

                // Union yields the local labors first and skips any later server labor that
                // LaborComparer finds equal, so a local copy takes precedence.
                outVals = outVals.Union(serverLabors, new LaborComparer());
            }


            // Only the date part of the finish time is compared. A labor finished at 17:00 on the
            // day of a midnight endDate is still included.
            outVals = outVals.Where(l => l.LaborAssignedToId == FMSession.Employee.ID && (l.LaborFinishDateTime.HasValue && l.LaborFinishDateTime.Value.Date >= startDate && l.LaborFinishDateTime.Value.Date <= endDate));

            return outVals.ToList();
        }

        /// <summary>
        /// Asks the server for the PMs forecast for one piece of equipment over the year from
        /// today. There is no connectivity check or try block, so exceptions reach the awaiting
        /// caller. eq.PMTemplates must be non-null.
        /// </summary>
        public async Task<DALResponse<List<PM>>> GetForecastedPMsForEquipment(Equipment eq)
        {
            DALResponse<List<PM>> pmResponse = new DALResponse<List<PM>>
            {
                Success = false
            };

            Dictionary<string, string> serviceParemeters = new Dictionary<string, string>
            {
                { "positions", eq.PositionIdOverride.ToString() },
                { "properties", eq.PropertyId.ToString() },
            };

            var templates = eq.PMTemplates;
            // Template IDs are joined with '^', so templates 3 and 8 are sent as "3^8".
            serviceParemeters.Add("pmTemplates", string.Join("^", templates.Select(pmt => pmt.ID)));
            // DateTime.Today is midnight, so both dates are sent with a time of T00:00:00.
            serviceParemeters.Add("startDate", DateTime.Today.ToString("yyyy-MM-ddTHH:mm:ss"));
            serviceParemeters.Add("endDate", DateTime.Today.AddYears(1).ToString("yyyy-MM-ddTHH:mm:ss"));

            ForecastedPMsForEquipmentService service = new ForecastedPMsForEquipmentService(serviceParemeters);
            talrarelWebResponse<List<PM>> forecastedPMs = await service.SendWebRequestAsync();

            pmResponse.Success = forecastedPMs.IsSuccess;
            if (forecastedPMs.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                pmResponse.AuthenticationRequired = true;
            }
            else if (!forecastedPMs.IsSuccess)
            {
                pmResponse.ErrorMessage = forecastedPMs.ErrorMessage;
            }
            else
            {
                pmResponse.Item = forecastedPMs.Response;
            }

            return pmResponse;
        }

        /// <summary>
        /// Reads local rows only and attaches no details or labors. eqIds must be non-null.
        /// </summary>
        public List<PM> GetEQTaskHistory(List<long> eqIds)
        {
            return Table<PM>().Where(pm => eqIds.Contains(pm.EquipmentId)).ToList();
        }

        /// <summary>
        /// Fetches closed PMs from the server in two steps. An IDs-only request counts the matches
        /// first. A failure or more than 2500 matches returns a refine-filter error, zero matches
        /// returns success with an empty list, and otherwise the full PMs are requested. When
        /// neither status is included, the response returns with its defaults and nothing is
        /// requested.
        /// </summary>
        public async Task<DALResponse<List<PM>>> GetClosedPMs(TimePeriodOptionEnum timePeriod, bool includeCompleted, bool includeCancelled, string propId = "")
        {
            DALResponse<List<PM>> response = new DALResponse<List<PM>>();
            try
            {
                if (!includeCancelled && !includeCompleted)
                {
                    return response;
                }

                var statuses = new List<string>();
                if (includeCompleted)
                { statuses.Add(STATUS_COMPLETED); }
                if (includeCancelled)
                { statuses.Add(STATUS_CANCELED); }


                Team localTeam = null;
                if (FMSession.TeamId > 0)
                {
                    localTeam = new TeamDAL().GetTeam(FMSession.TeamId);
                }

                String propertiesFilter = null;
                String categoriesFilter = null;

                if (localTeam != null)
                {
                    // The team's distinct property IDs are joined with '^', so properties 4, 4 and
                    // 9 give "4^9". A team with no property list falls back to its single
                    // PropertyId.
                    propertiesFilter = localTeam.Properties?.Count > 0 ? string.Join("^", localTeam.Properties.Select(x => x.PropertyId).Distinct()) : localTeam.PropertyId.ToString();
                    categoriesFilter = string.Join("^", localTeam.Categories);
                }

                if (!string.IsNullOrWhiteSpace(propId))
                {
                    // A non-blank propId replaces the team's property filter but leaves its
                    // category filter in place.
                    propertiesFilter = propId;
                }

                PMListService countService = new PMListService(new Dictionary<string, string>
                {
                    { "createdDateTimePeriod", timePeriod.ToString() },
                    { "statuses", string.Join("^", statuses) },
                    { "properties", propertiesFilter },
                    { "categories", categoriesFilter },
                    { "fields", "id" }
                });
                talrarelWebResponse<List<PM>> countResponse = await countService.SendWebRequestAsync();
                if (countResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                    return response;
                }
                else if (!countResponse.IsSuccess || (countResponse.Response != null && countResponse.Response.Count > 2500))
                {
                    response.ErrorMessage = Locale.err_refineFilterPM;
                    return response;
                }
                else if (countResponse.Response != null && countResponse.Response.Count > 0)
                {
                    PMListService restService = new PMListService(new Dictionary<string, string>
                    {
                        { "includeAll", "true" },
                        { "createdDateTimePeriod", timePeriod.ToString() },
                        { "statuses", string.Join("^", statuses) },
                        { "properties", propertiesFilter },
                        { "categories", categoriesFilter },
                    });
                    talrarelWebResponse<List<PM>> PMsResponse = await restService.SendWebRequestAsync();
                    response.Success = PMsResponse.IsSuccess;
                    if (PMsResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        response.AuthenticationRequired = true;
                    }
                    else if (PMsResponse.IsSuccess)
                    {
                        response.Item = PMsResponse.Response;
                        if (response.Item != null)
                        {
                            foreach (PM pm in response.Item)
                            {
                                // Null labor lists become empty lists, so code that flattens
                                // labors across these PMs, such as
                                // GetLaborsWithDescriptionsForDateRange, does not fail on them.
                                if (pm.Labors == null)
                                {
                                    pm.Labors = new List<PMLabor>();
                                }
                            }
                        }
                    }
                    else
                    {
                        response.ErrorMessage = PMsResponse.ErrorMessage;
                    }
                }
                else
                {
                    response.Success = true;
                    response.Item = new List<PM>();
                }
            }
            catch (Exception e)
            {
                response.ErrorMessage = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Fetches a single PM from the server with an explicit field list that includes Details,
        /// Labors and OriginalJSON. It stores nothing locally. When offline it returns at once with
        /// the no-connection message, and the finally block still disposes the connectivity
        /// instance.
        /// </summary>
        public async Task<DALResponse<PM>> GetServerPM(long pmId)
        {
            DALResponse<PM> pmResponse = new DALResponse<PM>();

            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    pmResponse.ErrorMessage = Locale.err_noConn;
                    return pmResponse;
                }

                Dictionary<string, string> parameters = new Dictionary<string, string> {
                    { "includeAll", "true" },
                    { "fields", "Id,PropertyId,PropertyName,EmployeeAssignedId,EmployeeName,EquipmentId,EquipmentName,EquipmentDescription,EquipmentModel,EquipmentSerial,EquipmentBuildingId,EquipmentBuildingCode,EquipmentFloorId,EquipmentFloorCode,EquipmentUnitId,EquipmentUnitCode,Category,ScheduledDate,CompletedDate,RecurrenceDate,Notes,Result,Status,CreatedDate,PMTemplateId,PMTemplateName,CustomLabel1,CustomLabel2,CustomLabel3,CustomLabel4,CustomLabel5,CustomField1,CustomField2,CustomField3,CustomField4,CustomField5,Footer,Details,Signatures,LastModifiedDate,HasImages,PrimaryPhotoId,MaxRowVersion,PMTemplateRecurrenceIds,Documents,Labors,OriginalJSON" }
                };

                PMService service = new PMService(pmId, parameters);

                talrarelWebResponse<PM> pmResp = await service.SendWebRequestAsync();

                if (pmResp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    pmResponse.AuthenticationRequired = true;
                }
                else if (pmResp.IsSuccess)
                {
                    pmResponse.Item = pmResp.Response;
                    pmResponse.Success = true;
                }
                else
                {
                    pmResponse.ErrorMessage = pmResp.ErrorMessage;
                }

                return pmResponse;
            }
            catch (Exception ex)
            {
                pmResponse = new DALResponse<PM>();
                pmResponse.ErrorMessage = ex.Message;
                return pmResponse;
            }
            finally
            {
                CrossConnectivity.Dispose();
            }
        }

        /// <summary>
        /// Maps each local PM ID to its MaxRowVersion. Dictionary.Add throws an ArgumentException
        /// if the same ID comes back twice.
        /// </summary>
        public Dictionary<long, long> GetAllPMIds()
        {
            var query = Table<PM>().Select(pm => new Tuple<long, long>(pm.ID, pm.MaxRowVersion));
            var outVal = new Dictionary<long, long>();
            foreach (var t in query)
            {
                outVal.Add(t.Item1, t.Item2);
            }

            return outVal;
        }
        #endregion
    }
}
