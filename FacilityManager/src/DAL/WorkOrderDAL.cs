/*
 * Keeps the device's local SQLite copy of work orders and their child rows (labor, materials,
 * memos, vendor proposals, equipment links, and, through their own DALs, attachments and
 * signatures) in step with the web API. Orders and children created offline get negative IDs, each
 * one below the current minimum, and are stored with IsModified set until a push succeeds. Pushes
 * go through PostWholeWorkOrder or the per-item upload services; on success the local row is
 * dropped and the server copy is saved unmodified, with PM and inspection detail links moved to
 * the server ID. SaveWorkOrderLocal and SaveLaborLocal open a transaction only when none is open,
 * so bulk insert, delete and sync paths can wrap many writes in one transaction. Loaders rebuild
 * the in-memory child lists and UserDefinedFields from flat tables, and the list filters,
 * dirty-set collection and server-difference helpers all read from them.
 */
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.WebAPI;
using FacilityManager.Interfaces;
using System.Reflection;
using Xamarin.Essentials;
using SQLite;
using Attachment = FacilityManager.Models.Attachment;
using Locale = FacilityManager.LocalizationResources.Locale;

namespace FacilityManager.DAL
{
	public class WorkOrderDAL : talrarelBaseDAL
    {
        /// <summary>
        /// Status strings are compared by exact equality with WorkOrder.Status, both in the SQL
        /// counts and in the in-memory filters. Orders with the canceled or completed status are
        /// left out of every open-work count and list in this class.
        /// </summary>
        private const string STATUS_CALL = "Call";
        private const string STATUS_CANCELED = "Canceled";
        private const string STATUS_COMPLETED = "Work Completed";

        /// <summary>
        /// Counts distinct open orders that have at least one labor row for the current employee
        /// that is neither completed nor deleted. A labor that is local (negative ID), started and
        /// not yet finished is not counted, so a running punch by itself does not make an order
        /// assigned. The same rule appears, negated, in GetAssignedWorkOrders. ExecuteScalar reads
        /// an int, which is widened to the long return type.
        /// </summary>
        public long AssignedCount
        {
            get
            {
                return Database.ExecuteScalar<int>("SELECT COUNT(DISTINCT l.WorkOrderId) FROM Labor l INNER JOIN WorkOrder wo ON wo.ID = l.WorkOrderId WHERE l.IsCompleted = 0 AND l.IsDeleted = 0 AND l.EmployeeId = ? " +
                    "AND wo.Status != ? AND wo.Status != ? " + "AND NOT (l.ActualStartDateTime IS NOT NULL AND l.ActualFinishDateTime IS NULL AND l.ID < 0)", FMSession.Employee.ID, STATUS_CANCELED, STATUS_COMPLETED);
            }
        }

        /// <summary>
        /// Counts open orders where another employee has an open labor row, minus every order that
        /// AssignedCount would count. The subquery repeats AssignedCount's condition, so an order
        /// lands in at most one of the two counts. The employee ID is bound twice, once for each of
        /// its two placeholders.
        /// </summary>
        public long TeamCount
        {
            get
            {
                return Database.ExecuteScalar<int>("SELECT COUNT(DISTINCT l.WorkOrderId) FROM Labor l INNER JOIN WorkOrder wo ON wo.ID = l.WorkOrderId WHERE l.IsCompleted = 0 AND l.IsDeleted = 0 AND l.EmployeeId != ?"
                    + " AND wo.Status != ? AND wo.Status != ? AND l.WorkOrderId NOT IN " +
                    "(SELECT DISTINCT WorkOrderId FROM Labor WHERE IsCompleted = 0 AND IsDeleted = 0 AND EmployeeId = ? AND NOT (ActualStartDateTime IS NOT NULL AND ActualFinishDateTime IS NULL AND ID < 0))",
                    FMSession.Employee.ID, STATUS_CANCELED, STATUS_COMPLETED, FMSession.Employee.ID);
            }
        }

        /// <summary>
        /// Counts open orders that have no labor rows at all. The subquery groups every labor row
        /// by order with no status or deletion filter, so even a deleted or completed labor keeps
        /// an order out of this count.
        /// </summary>
        public long UnassignedCount
        {
            get
            {
                return Database.ExecuteScalar<int>("SELECT COUNT(ID) FROM WorkOrder WHERE Status != ? AND Status != ? AND ID NOT IN (SELECT WorkOrderId FROM Labor GROUP BY WorkOrderId)",
                    STATUS_CANCELED, STATUS_COMPLETED);
            }
        }


        /// <summary>
        /// Creates the six tables this DAL reads and writes directly. Attachment and signature
        /// storage is handled through AttachmentDAL and SignatureDAL.
        /// </summary>
        protected override void CreateTables()
		{
			CreateTable<WorkOrder>();
			CreateTable<Labor>();
			CreateTable<Material>();
			CreateTable<VendorProposal>();
			CreateTable<EquipmentWOXref>();
            CreateTable<Memos>();
        }

        /// <summary>
        /// Hands out local-only IDs downward from -1. For example, with existing negative IDs -1
        /// and -4 the minimum is -4, so the result is -5; with no negative rows the result is -1.
        /// Only current rows are consulted, so if the lowest ID has been deleted it can be handed
        /// out again. Positive IDs are never produced here.
        /// </summary>
        public long GetNewWorkOrderID()
        {
            List<WorkOrder> wos = Table<WorkOrder>().Where(w => w.ID < 0).ToList<WorkOrder>();
            if (wos != null && wos.Count != 0)
            {
                return (from w in wos select w.ID).Min() - 1;
            }

            return -1;
        }

        /// <summary>
        /// Same negative-ID scheme as GetNewWorkOrderID, applied to the Material table.
        /// </summary>
        public long GetNewMaterialID()
        {
            List<Material> materials = Table<Material>().Where(m => m.ID < 0).ToList<Material>();
            if (materials != null && materials.Count != 0)
            {
                return (from m in materials select m.ID).Min() - 1;
            }

            return -1;
        }

        /// <summary>
        /// Same negative-ID scheme as GetNewWorkOrderID, applied to the Memos table.
        /// </summary>
        public long GetNewMemoID()
        {
            List<Memos> memos = Table<Memos>().Where(m => m.ID < 0).ToList<Memos>();
            if (memos != null && memos.Count != 0)
            {
                return (from m in memos select m.ID).Min() - 1;
            }

            return -1;
        }

        /// <summary>
        /// Same negative-ID scheme as GetNewWorkOrderID, applied to the Labor table.
        /// </summary>
        public long GetNewLaborID()
        {
            List<Labor> labors = Table<Labor>().Where(l => l.ID < 0).ToList<Labor>();
            if (labors != null && labors.Count != 0)
            {
                return (from l in labors select l.ID).Min() - 1;
            }

            return -1;
        }

        /// <summary>
        /// Repoints every order whose PMDetailSourceId equals oldDetailId to newDetailId.
        /// Placeholder {0} is the old ID in the WHERE clause and {1} the new ID in the SET clause,
        /// so the format arguments must stay in this order.
        /// </summary>
        public void UpdatePMDetailSourceIdReference(long oldDetailId, long newDetailId)
        {
            string query = "UPDATE WorkOrder SET PMDetailSourceId = {1} WHERE PMDetailSourceId = {0}";
            query = string.Format(query, oldDetailId, newDetailId);
            Execute(query);
        }

        /// <summary>
        /// Same repointing as UpdatePMDetailSourceIdReference, applied to the inspection detail
        /// column.
        /// </summary>
        public void UpdateInspectionDetailSourceIdReference(long oldDetailId, long newDetailId)
        {
            string query = "UPDATE WorkOrder SET CommInspectionDetailSourceId = {1} WHERE CommInspectionDetailSourceId = {0}";
            query = string.Format(query, oldDetailId, newDetailId);
            Execute(query);
        }


        /// <summary>
        /// T is not used. The method clears every work-order table in one transaction: attachments
        /// and signatures of the WorkOrder pointer type first, then the child tables, then
        /// WorkOrder itself. The return value is the row count from the WorkOrder delete only. On
        /// any exception everything is rolled back and 0 is returned, so a result of 0 can mean
        /// either an empty table or a failure.
        /// </summary>
        public override int DeleteAll<T>()
        {
            int rowsDeleted = 0;
            try
            {
                BeginTransaction();

                AttachmentDAL aDAL = new AttachmentDAL();
                aDAL.DeleteAttachments(PointerTypeEnum.WorkOrder, false);

                SignatureDAL sDAL = new SignatureDAL();
                sDAL.DeleteSignatures(PointerTypeEnum.WorkOrder);

                base.DeleteAll<EquipmentWOXref>();
                base.DeleteAll<Labor>();
                base.DeleteAll<Material>();
                base.DeleteAll<VendorProposal>();
                base.DeleteAll<Memos>();

                rowsDeleted = base.DeleteAll<WorkOrder>();

                Commit();
            }
            catch (Exception)
            {
                rowsDeleted = 0;
                Rollback();
            }

            return rowsDeleted;
        }

        /// <summary>
        /// Deletes all WOs and their data.
        /// Unless actuallyAll is set, the new WOs and their data are kept and saved again afterwards.
        /// Must delete all data because the remaining WOs might reference this data
        /// Only to be used when syncing to get fresh data.
        /// </summary>
        public int DeleteAll<T>(bool actuallyAll = true)
        {
            // All snapshots, deletes and re-inserts happen inside this one transaction. A failure
            // at any step rolls back to the state before the call, including the local rows that
            // were captured, and returns 0.
            int rowsDeleted = 0;
            try
            {
				BeginTransaction();

                // First get the information to keep, then delete everything so that the WO's can't reference other data, then re-add it.
                List<WorkOrder> newWOs = null;
                List<Labor> newLabors = null;
                List<Material> newMaterials = null;
                List<EquipmentWOXref> newEquipRefs = null;
                List<Signature> newSignatures = null;
                List<Memos> newMemos = null;

                if (!actuallyAll)
                {
                    // Only rows tied to negative IDs are kept: local orders, labors, materials and
                    // equipment links whose order ID is negative, memos whose ObjectRef is
                    // negative, and work-order signatures on a negative record. Rows belonging to
                    // server orders are deleted whatever their IsModified flag. Vendor proposals
                    // are not captured, so they are removed even for local orders.
                    newWOs = Table<WorkOrder>().Where(wo => wo.ID < 0).ToList<WorkOrder>();
                    newLabors = Table<Labor>().Where(labor => labor.WorkOrderId < 0).ToList<Labor>();
                    newMaterials = Table<Material>().Where(mat => mat.WorkOrderId < 0).ToList<Material>();
                    newEquipRefs = Table<EquipmentWOXref>().Where(xref => xref.WorkOrderId < 0).ToList<EquipmentWOXref>();
                    newSignatures = Table<Signature>().Where(sig => sig.RecordId < 0 && sig.Type == PointerTypeEnum.WorkOrder).ToList<Signature>();
                    newMemos = Table<Memos>().Where(memo => memo.ObjectRef < 0).ToList<Memos>();
                }

                // Dependent rows are deleted before the WorkOrder rows, in the same order as the
                // parameterless override.
                AttachmentDAL aDAL = new AttachmentDAL();
                aDAL.DeleteAttachments(PointerTypeEnum.WorkOrder, false);

                SignatureDAL sDAL = new SignatureDAL();
                sDAL.DeleteSignatures(PointerTypeEnum.WorkOrder);

                base.DeleteAll<EquipmentWOXref>();
                base.DeleteAll<Labor>();
                base.DeleteAll<Material>();
                base.DeleteAll<VendorProposal>();
                base.DeleteAll<Memos>();

                rowsDeleted = base.DeleteAll<WorkOrder>();

                // The captured orders go back through the base Save, not SaveWorkOrderLocal, so
                // any child lists on those entities are not written here. Children are restored
                // from the separate snapshots below. SaveLaborLocal joins this transaction because
                // one is already open. Labors, materials and memos come back with IsModified true,
                // which keeps them in the next sync.
                if (!actuallyAll)
                {
                    foreach (WorkOrder wo in newWOs)
                    {
                        Save(wo, true);
                    }

                    foreach (Labor l in newLabors)
                    {
                        SaveLaborLocal(l, true);
                    }

                    // Don't have to worry about trying to replace the old signature, since new will always have a unique ID.
                    sDAL.InsertOrReplaceAll(newSignatures);

                    // SaveMaterialLocal assigns an ID only when it is 0, so the captured negative
                    // IDs are preserved.
                    foreach (Material mat in newMaterials)
                    {
                        SaveMaterialLocal(mat, true);
                    }

                    foreach (EquipmentWOXref xref in newEquipRefs)
                    {
                        // Should always be new, but just to be safe.
                        Save(xref, xref.IsModified);
                    }

                    foreach (Memos memo in newMemos)
                    { 
                        // SaveMemoLocal keeps the memo's negative ID and marks it modified.
                        SaveMemoLocal(memo, true);
                    }
                }

                Commit();
            }
            catch (Exception e)
            {
                rowsDeleted = 0;
                Rollback();
            }

            return rowsDeleted;
        }

        /// <summary>
        /// Removes one order and its dependents, children first. It opens no transaction of its
        /// own, so a caller's transaction covers all the deletes. WorkOrder here is the method's
        /// own type parameter, passed on to base.Delete; the child deletes always target the
        /// work-order tables by ID. Any failure is rethrown wrapped with the localized delete-order
        /// message, and rollback is left to the caller.
        /// </summary>
        public override int Delete<WorkOrder>(long ID)
        {
            int rowsDeleted = 0;
			
            try
            {
				//Delete all the dependent relationships or sub-tables
				AttachmentDAL aDAL = new AttachmentDAL();
				// The third argument is false here but true in FullDelete; that is the only
				// difference between the two cascades apart from the order of the memo and vendor
				// proposal deletes.
				aDAL.DeleteAttachments(PointerTypeEnum.WorkOrder, ID, false);

                SignatureDAL sDAL = new SignatureDAL();
                sDAL.DeleteSignatures(PointerTypeEnum.WorkOrder, ID);

                DeleteEquipmentXrefs(ID);
                DeleteLabors(ID);
                DeleteMaterials(ID);
                DeleteVendorProposals(ID);
                DeleteMemos(ID);

                //now delete the WorkOrder
                rowsDeleted = base.Delete<WorkOrder>(ID);
            }
            catch (Exception e)
            {
                throw new Exception(Locale.err_deleteWO, e);
            }

            return rowsDeleted;
        }


        /// <summary>
        /// Delegates by ID, so only item.ID is read. A null item throws before anything is deleted.
        /// </summary>
        public override int Delete<WorkOrder>(WorkOrder item)
        {
            return Delete<WorkOrder>(item.ID);
        }

        /// <summary>
        /// Finds the first order created from the given inspection or PM detail and deletes it
        /// together with its dependents. Any other detail type leaves wo null and returns 0. With
        /// onlyNew set, only a local order (ID &lt;= 0) is deleted. For example, a match with ID
        /// 1200 returns 0, while one with ID -3 is removed and its row count returned.
        /// </summary>
        public int DeleteWorkOrderForDetail(PointerTypeEnum detailType, long detailId, bool onlyNew = false)
        {
            int rowsDeleted = 0;

            WorkOrder wo = null;

            if (detailType == PointerTypeEnum.CommInspectionDetail)
            {
                wo = Table<WorkOrder>().Where(w => w.CommInspectionDetailSourceId == detailId).FirstOrDefault();
            }
            else if (detailType == PointerTypeEnum.PMDetail)
            {
                wo = Table<WorkOrder>().Where(w => w.PMDetailSourceId == detailId).FirstOrDefault();
            }

            if (wo != null)
            {
                if (onlyNew == false || wo.ID <= 0)
                {
                    rowsDeleted = Delete<WorkOrder>(wo);
                }
            }
            
            return rowsDeleted;
        }

        /// <summary>
        /// Same dependent cascade as Delete&lt;WorkOrder&gt;(long), with true passed to the
        /// attachment delete and memos removed before vendor proposals. It also runs without a
        /// transaction of its own, and it wraps failures in the same localized exception.
        /// </summary>
        public int FullDelete(long id)
        {
            int rowsDeleted = 0;

            try
            {
                AttachmentDAL aDAL = new AttachmentDAL();
                aDAL.DeleteAttachments(PointerTypeEnum.WorkOrder, id, true);

                SignatureDAL sDAL = new SignatureDAL();
                sDAL.DeleteSignatures(PointerTypeEnum.WorkOrder, id);

                DeleteEquipmentXrefs(id);
                DeleteLabors(id);
                DeleteMaterials(id);
                DeleteMemos(id);
                DeleteVendorProposals(id);

                rowsDeleted = base.Delete<WorkOrder>(id);
            }
            catch (Exception ex)
            {
                throw new Exception(Locale.err_deleteWO, ex);
            }

            return rowsDeleted;
        }


        /// <summary>
        /// Bulk insert of orders in one transaction. For each order it saves the attachments
        /// through AttachmentDAL and inserts labors, materials and memos. It then copies the nested
        /// address and the UserDefinedFields list into flat columns before the orders themselves
        /// are inserted, since only those columns are stored. Each element is cast to WorkOrder, so
        /// any other model type throws and rolls everything back. Vendor proposals, signatures and
        /// equipment are not stored by this path. Returns the order insert count, or 0 after a
        /// rollback.
        /// </summary>
        public override long InsertAll(IEnumerable<talrarelBaseModel> WOs, bool runInTransaction = true)
        {
            long rowsAffected = 0;
            try
            {
                // Returns before a transaction is opened, so there is nothing to roll back.
                if (WOs == null) { return 0; }

                BeginTransaction();

                AttachmentDAL aDAL = new AttachmentDAL();
                foreach (WorkOrder wo in WOs)
                {
                    if (wo.Attachments != null)
                    {
                        foreach (Attachment tempAtt in wo.Attachments)
                        {
                            aDAL.SaveDocument(tempAtt);
                        }
                    }

                    if (wo.Labors != null)
                    {
                        // The inner inserts receive runInTransaction as given, while the
                        // transaction opened above is already active.
                        base.InsertAll(wo.Labors, runInTransaction);
                    }

                    if (wo.Materials != null)
                    {
                        base.InsertAll(wo.Materials, runInTransaction);
                    }

                    if (wo.Memos != null)
                    {
                        base.InsertAll(wo.Memos, runInTransaction);
                    }

                    //fix the address parts;
                    if (wo.EntityInformation != null &&
                        wo.EntityInformation.Address != null)
                    {
                        wo.Address1 = wo.EntityInformation.Address.Address1;
                        wo.Address2 = wo.EntityInformation.Address.Address2;
                        wo.City = wo.EntityInformation.Address.City;
                        wo.State = wo.EntityInformation.Address.State;
                        wo.ZipCode = wo.EntityInformation.Address.ZipCode;
                        wo.Country = wo.EntityInformation.Address.Country;
                    }

                    // Update the user defined fields
                    if (wo.UserDefinedFields != null)
                    {
                        // List index i goes to column UserDefined(i+1). For example, a three-item
                        // list fills UserDefined1 to UserDefined3 and leaves columns 4 to 7 as
                        // they were. Items past the seventh are ignored.
                        for (int i = 0; i < wo.UserDefinedFields.Count; i++)
                        {
                            string userField = wo.UserDefinedFields[i];
                            switch (i)
                            {
                                case 0:
                                    wo.UserDefined1 = userField;
                                    break;
                                case 1:
                                    wo.UserDefined2 = userField;
                                    break;
                                case 2:
                                    wo.UserDefined3 = userField;
                                    break;
                                case 3:
                                    wo.UserDefined4 = userField;
                                    break;
                                case 4:
                                    wo.UserDefined5 = userField;
                                    break;
                                case 5:
                                    wo.UserDefined6 = userField;
                                    break;
                                case 6:
                                    wo.UserDefined7 = userField;
                                    break;
                            }
                        }
                    }
                }

                rowsAffected = base.InsertAll(WOs, runInTransaction);

                Commit();
            }
            catch (Exception e)
            {
                rowsAffected = 0;
                Rollback();
            }

            return rowsAffected;
        }

        /// <summary>
        /// Same flow as InsertAll, but rows are replaced by key instead of inserted. This path also
        /// stores vendor proposals, the signature through SignatureDAL and the equipment list
        /// through EquipmentDAL. Any exception rolls back the whole batch and returns 0; a null
        /// input returns 0 before a transaction is opened.
        /// </summary>
        public override long InsertOrReplaceAll(IEnumerable<talrarelBaseModel> WOs)
        {
            long rowsAffected = 0;
            try
            {
                if (WOs == null) { return 0; }

                BeginTransaction();

                AttachmentDAL aDAL = new AttachmentDAL();
                foreach (WorkOrder wo in WOs)
                {
                    // Save any new attachments
                    if (wo.Attachments != null)
                    {
                        foreach (Attachment tempAtt in wo.Attachments)
                        {
                            aDAL.SaveDocument(tempAtt);
                        }
                    }

                    if (wo.Labors != null)
                    {
                        base.InsertOrReplaceAll(wo.Labors);
                    }

                    if (wo.Materials != null)
                    {
                        base.InsertOrReplaceAll(wo.Materials);
                    }

                    if (wo.Memos != null)
                    {
                        base.InsertOrReplaceAll(wo.Memos);
                    }

                    //fix the address parts;
                    if (wo.EntityInformation != null && 
                        wo.EntityInformation.Address != null)
                    {
                        wo.Address1 = wo.EntityInformation.Address.Address1;
                        wo.Address2 = wo.EntityInformation.Address.Address2;
                        wo.City = wo.EntityInformation.Address.City;
                        wo.State = wo.EntityInformation.Address.State;
                        wo.ZipCode = wo.EntityInformation.Address.ZipCode;
                        wo.Country = wo.EntityInformation.Address.Country;
                    }

                    // Update the user defined fields
                    if (wo.UserDefinedFields != null)
                    {
                        // Same index-to-column mapping as in InsertAll: index 0 to 6 fill
                        // UserDefined1 to UserDefined7.
                        for (int i = 0; i < wo.UserDefinedFields.Count; i++)
                        {
                            string userField = wo.UserDefinedFields[i];
                            switch (i)
                            {
                                case 0:
                                    wo.UserDefined1 = userField;
                                    break;
                                case 1:
                                    wo.UserDefined2 = userField;
                                    break;
                                case 2:
                                    wo.UserDefined3 = userField;
                                    break;
                                case 3:
                                    wo.UserDefined4 = userField;
                                    break;
                                case 4:
                                    wo.UserDefined5 = userField;
                                    break;
                                case 5:
                                    wo.UserDefined6 = userField;
                                    break;
                                case 6:
                                    wo.UserDefined7 = userField;
                                    break;
                            }
                        }
                    }

                    if (wo.VendorProposals != null)
                    {
                        base.InsertOrReplaceAll(wo.VendorProposals);
                    }

                    // A new SignatureDAL is created for each order that carries a signature.
                    if (wo.Signature != null)
                    {
                        SignatureDAL sDAL = new SignatureDAL();
                        sDAL.InsertOrReplace(wo.Signature);
                    }

                    if (wo.EquipmentList != null)
                    {
                        EquipmentDAL eqDAL = new EquipmentDAL();
                        eqDAL.InsertOrReplaceAll(wo.EquipmentList);
                    }
                }

                rowsAffected = base.InsertOrReplaceAll(WOs);

                Commit();
            }
            catch (Exception e)
            {
                rowsAffected = 0;
                Rollback();
            }

            return rowsAffected;
        }

		/// <summary>
		/// In-memory counterpart of AssignedCount. It loads every order with its children through
		/// GetWorkOrders and keeps open orders that have a qualifying labor for the current
		/// employee. The last labor clause is the negation of the SQL NOT(...): a labor qualifies
		/// unless it is local, started and unfinished. If GetWorkOrders fails and returns null,
		/// that null is returned.
		/// </summary>
		public List<WorkOrder> GetAssignedWorkOrders(TaskFilter filter = null)
        {
            long LID = FMSession.Employee.ID;

            List<WorkOrder> wos = GetWorkOrders();
            if (wos != null)
            {
                wos = (from wo in wos
                       where !wo.Status.Equals(STATUS_COMPLETED) && !wo.Status.Equals(STATUS_CANCELED) && wo.Labors.Any(l => l.EmployeeId == LID && !l.IsCompleted && !l.IsDeleted && (l.ActualStartDateTime == null || l.ActualFinishDateTime != null || l.ID >= 0))
                       select wo).ToList<WorkOrder>();
            }

            return wos;
        }

        /// <summary>
        /// In-memory counterpart of TeamCount. An order is kept when the current employee has no
        /// labor that would qualify it for the assigned list and some other employee has an open,
        /// non-deleted labor. The two conditions keep this list and the assigned list from
        /// overlapping.
        /// </summary>
        public List<WorkOrder> GetTeamWorkOrders()
        {
            long LID = FMSession.Employee.ID;

            List<WorkOrder> wos = GetWorkOrders();
            if (wos != null)
            {
                wos = (from wo in wos
                       where 
                       !wo.Status.Equals(STATUS_COMPLETED) && 
                       !wo.Status.Equals(STATUS_CANCELED) && 
                       !wo.Labors.Any(l => l.EmployeeId == LID && !l.IsCompleted && !l.IsDeleted && (l.ActualStartDateTime == null || l.ActualFinishDateTime != null || l.ID >= 0)) && 
                       wo.Labors.Any(l => l.EmployeeId != LID && !l.IsCompleted && !l.IsDeleted)
                       select wo).ToList<WorkOrder>();
            }

            return wos;
        }

        /// <summary>
        /// Keeps open orders whose Labors list is null or empty and sorts them by PropertyId.
        /// GetWorkOrders attaches every labor row, including deleted and completed ones, so any
        /// labor at all keeps an order out, as in UnassignedCount.
        /// </summary>
        public List<WorkOrder> GetUnassignedWorkOrders(TaskFilter filter = null)
        {
            List<WorkOrder> wos = GetWorkOrders();
            if (wos != null)
            {
                wos = (from w in wos
                       where !w.Status.Equals(STATUS_COMPLETED) && !w.Status.Equals(STATUS_CANCELED) && (w.Labors == null || w.Labors.Count <= 0)
                       orderby w.PropertyId
                       select w).ToList<WorkOrder>();
            }

            return wos;
        }

        /// <summary>
        /// Reads closed orders from the server, not the local database, and stores nothing locally.
        /// It sends two requests: a first, ids-only request serves as a size check, and the full
        /// list is requested with the same filters only if that check passes. If neither include
        /// flag is set, an empty, unsuccessful response is returned without any request.
        /// </summary>
        public async Task<DALResponse<List<WorkOrder>>> GetClosedWorkOrders(TimePeriodOptionEnum timePeriod, bool includeCompleted, bool includeCancelled, string tenantId = "", string propId = "")
        {
			DALResponse<List<WorkOrder>> response = new DALResponse<List<WorkOrder>>();
            try
            {
                if (!includeCancelled && !includeCompleted) { return response; }

                // The window starts at local midnight today, moved back by the chosen number of
                // days. For example, Last7Days gives midnight seven days before today. Any option
                // not listed here keeps today's midnight.
                DateTime fromDate = DateTime.Now.Date;
                switch (timePeriod)
                {
                    case TimePeriodOptionEnum.Yesterday:
                        fromDate = fromDate.AddDays(-1);
                        break;
                    case TimePeriodOptionEnum.Last3Days:
                        fromDate = fromDate.AddDays(-3);
                        break;
                    case TimePeriodOptionEnum.Last5Days:
                        fromDate = fromDate.AddDays(-5);
                        break;
                    case TimePeriodOptionEnum.Last7Days:
                        fromDate = fromDate.AddDays(-7);
                        break;
                    case TimePeriodOptionEnum.Last14Days:
                        fromDate = fromDate.AddDays(-14);
                        break;
                    case TimePeriodOptionEnum.Last30Days:
                        fromDate = fromDate.AddDays(-30);
                        break;
                    case TimePeriodOptionEnum.Last60Days:
                        fromDate = fromDate.AddDays(-60);
                        break;
                    case TimePeriodOptionEnum.Last90Days:
                        fromDate = fromDate.AddDays(-90);
                        break;
                }

                // The statuses are sent joined by '^'. With both flags set the value is Work
                // Completed^Canceled.
                List<string> statuses = new List<string>();
                if (includeCompleted) { statuses.Add(STATUS_COMPLETED); }
                if (includeCancelled) { statuses.Add(STATUS_CANCELED); }

                Team team = null;
                // Team filters apply only when the session has a positive team ID and TeamDAL
                // returns a team. Without a team, both filters stay null.
                if (FMSession.TeamId > 0)
                {
                    TeamDAL tDAL = new TeamDAL();
                    team = tDAL.GetTeam(FMSession.TeamId);
                }

                string propertiesFilter = null, categoriesFilter = null;
                if (team != null)
                {
                    // The property scope is the distinct property IDs from the team's list joined
                    // by '^', or the team's single PropertyId when that list is null or empty. For
                    // example, properties 4, 4 and 9 give 4^9.
                    propertiesFilter = (team.Properties?.Count > 0) ? string.Join("^", team.Properties.Select(x => x.PropertyId).Distinct()) : team.PropertyId.ToString();
                    categoriesFilter = string.Join("^", team.Categories);
                }
                // An explicit propId replaces the team's properties, but the categories still come
                // from the team.
                if (!string.IsNullOrWhiteSpace(propId))
                {
                    propertiesFilter = propId;
                }

                Dictionary<string, string> fields = new Dictionary<string, string>
                {
                    { "fromDate", fromDate.ToString("yyyy-MM-ddTHH:mm:ss") },
                    { "statuses", string.Join("^", statuses) },
                    { "properties", propertiesFilter },
                    { "categories", categoriesFilter },
                    { "tenantIds", tenantId },
                    { "fields", "id" }
                };

                // This request differs from the full one only by the fields=id entry and the
                // missing includeAll and checkDisableReopen entries. Only the size of its result
                // list is used.
                WOListService checkService = new WOListService(fields) { DoGet = true };
                talrarelWebResponse<List<WorkOrder>> countResponse = await checkService.SendWebRequestAsync();                
                if (countResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                    return response;
                }

                // A failed check request is reported with the same refine-filter message, not the
                // server's error. A null result list makes the comparison false, so the full
                // request still runs.
                if (!countResponse.IsSuccess || (countResponse.Response?.Count > 2500))
                {
                    response.ErrorMessage = Locale.err_refineFilterWO;
                    return response;
                }

                Dictionary<string, string> getAllFields = new Dictionary<string, string>
                {
                    { "includeAll", "true" },
                    { "checkDisableReopen", "true" },
                    { "fromDate", fromDate.ToString("yyyy-MM-ddTHH:mm:ss") },
                    { "statuses", string.Join("^", statuses) },
                    { "properties", propertiesFilter },
                    { "categories", categoriesFilter },
                    { "tenantIds", tenantId }
                };
                WOListService listService = new WOListService(getAllFields) { DoGet = true };
                talrarelWebResponse<List<WorkOrder>> allDataResponse = await listService.SendWebRequestAsync();                
                // Success is taken from the full request before the 401 check, so a 401 returns
                // with AuthenticationRequired set and Success as reported by that request.
                response.Success = allDataResponse.IsSuccess;
                if (allDataResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                    return response;
                }
                if (allDataResponse.IsSuccess)
                {
					response.Item = allDataResponse.Response;
					if (response.Item != null)
                    {
                        // Each returned order is normalized the way local loaders build orders:
                        // empty child lists instead of null, and the flat address and UserDefined
                        // columns filled from their nested forms.
                        foreach (WorkOrder wo in response.Item)
                        {
                            if (wo.Labors == null) { wo.Labors = new List<Labor>(); }
                            if (wo.Materials == null) { wo.Materials = new List<Material>(); }
                            if (wo.Memos == null) { wo.Memos = new List<Memos>(); }

                            //fix the address parts;
                            if (wo.EntityInformation != null && 
                                wo.EntityInformation.Address != null)
                            {
                                wo.Address1 = wo.EntityInformation.Address.Address1;
                                wo.Address2 = wo.EntityInformation.Address.Address2;
                                wo.City = wo.EntityInformation.Address.City;
                                wo.State = wo.EntityInformation.Address.State;
                                wo.ZipCode = wo.EntityInformation.Address.ZipCode;
                                wo.Country = wo.EntityInformation.Address.Country;
                            }

                            // Update the user defined fields
                            if (wo.UserDefinedFields != null)
                            {
                                for (int i = 0; i < wo.UserDefinedFields.Count; i++)
                                {
                                    string userField = wo.UserDefinedFields[i];
                                    switch (i)
                                    {
                                        case 0:
                                            wo.UserDefined1 = userField;
                                            break;
                                        case 1:
                                            wo.UserDefined2 = userField;
                                            break;
                                        case 2:
                                            wo.UserDefined3 = userField;
                                            break;
                                        case 3:
                                            wo.UserDefined4 = userField;
                                            break;
                                        case 4:
                                            wo.UserDefined5 = userField;
                                            break;
                                        case 5:
                                            wo.UserDefined6 = userField;
                                            break;
                                        case 6:
                                            wo.UserDefined7 = userField;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    response.ErrorMessage = allDataResponse.ErrorMessage;
                }
            }
            catch (Exception e)
            {
                // Any exception, including a network failure, ends up only as the error message;
                // Item stays unset.
                response.ErrorMessage = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Returns the labors flagged IsModified. When the permission check for
        /// FM_DISABLELABORPUNCHCLOCKMODE returns true, every modified labor is returned. Otherwise
        /// only labors with both actual start and finish times are included, so a labor that was
        /// punched in but not out stays out of the sync set. Any error returns an empty list.
        /// </summary>
        public List<Labor> GetDirtyWOLabors()
        {
            List<Labor> labors = new List<Labor>();
            try
            {
                if (FMSession.CheckElementPermission("FM_DISABLELABORPUNCHCLOCKMODE"))
                {
                    labors = Table<Labor>().Where(l => l.IsModified == true).ToList<Labor>();
                }
                else
                {
                    labors = Table<Labor>().Where(l => l.IsModified == true && l.ActualStartDateTime != null && l.ActualFinishDateTime != null).ToList<Labor>();
                }
            }
            catch (Exception e)
            {
            }

            return labors;
        }

        /// <summary>
        /// Uploads labors one at a time and then writes the whole resulting list locally in a
        /// single transaction. Labors without Updated, and every labor after a 401, are not sent
        /// and are kept as they are. Offline, nothing is sent and Success stays false, so every
        /// labor is saved with IsModified true.
        /// </summary>
        public async Task<DALResponse<List<Labor>>> SaveLabors(List<Labor> labors)
        {
            DALResponse<List<Labor>> batchResponse = new DALResponse<List<Labor>> { Item = labors };

            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    List<Labor> responseList = new List<Labor>();
                    List<string> responseErrors = new List<string>();

                    foreach (Labor l in labors)
                    {
                        if (!l.Updated || batchResponse.AuthenticationRequired)
                        {
                            responseList.Add(l);
                            continue;
                        }

                        UploadWOLaborService laborService = new UploadWOLaborService(l.WorkOrderId);
                        talrarelWebResponse<Labor> response = await laborService.SendWebRequestAsync(l);
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            batchResponse.AuthenticationRequired = true;
                            // On 401 no more labors are sent. This one and the rest are kept in
                            // responseList, so they are saved locally below as modified.
                            responseList.Add(l);
                        }
                        else if (response.IsSuccess)
                        {
                            // The server copy replaces the sent labor in the result list. A local
                            // negative-ID row is removed because the server copy is saved under
                            // the ID it returns, and both rows would otherwise remain.
                            responseList.Add(response.Response);
                            if (l.ID < 0)
                            {
                                base.Delete<Labor>(l.ID);
                            }
                        }
                        else
                        {
                            responseErrors.Add(response.ErrorMessage);
                            responseList.Add(l);
                        }
                    }

                    batchResponse.Item = responseList;
                    // Success is true only when no upload failed and no 401 occurred. In that case
                    // every saved labor is marked unmodified, including those skipped for not
                    // being Updated. If any upload fails, every labor in the list stays modified,
                    // including the ones the server accepted.
                    if (responseErrors.Count > 0)
                    {
                        batchResponse.ErrorMessage = string.Join("\n", responseErrors);
                    }
                    else if (!batchResponse.AuthenticationRequired)
                    {
                        batchResponse.Success = true;
                    }
                }

                // SaveLaborLocal sees this transaction and joins it, so the whole list is
                // committed or rolled back together.
                BeginTransaction();
                foreach (Labor labor in batchResponse.Item)
                {
                    SaveLaborLocal(labor, !batchResponse.Success);
                }
                Commit();
            }
            catch (Exception e)
            {
                // An exception discards the partial results. Item becomes null, and any open
                // transaction is rolled back.
                batchResponse = new DALResponse<List<Labor>> { Item = null, ErrorMessage = e.Message };
                if (IsInTransaction)
                {
                    Rollback();
                }
            }
            finally
            {
                // Runs after every path, including offline and error paths, to release the
                // connectivity instance read above.
                CrossConnectivity.Dispose();
            }

            return batchResponse;
        }

        /// <summary>
        /// Gives a new labor a negative ID first, so the local row always has a key. The upload
        /// happens only when trySync is set, the device is online, the order has a server ID (&gt;
        /// 0) and the order passes GetErrorsForWO. A labor on a local order therefore waits for the
        /// whole-order push. Whatever ends up in Item, the server copy or the input, is saved
        /// locally and stays modified unless the upload succeeded.
        /// </summary>
        public async Task<DALResponse<Labor>> SaveLabor(Labor labor, bool trySync = true)
        {
            DALResponse<Labor> laborResponse = new DALResponse<Labor>();

            try
            {
                if (labor.ID == 0)
                {
                    labor.ID = GetNewLaborID();
                }

                laborResponse.Item = labor;

                if (trySync && CrossConnectivity.Current.IsConnected && labor.WorkOrderId > 0 && string.IsNullOrEmpty(GetErrorsForWO(labor.WorkOrderId)))
                {
                    UploadWOLaborService laborService = new UploadWOLaborService(labor.WorkOrderId);
                    talrarelWebResponse<Labor> response = await laborService.SendWebRequestAsync(labor);
                    laborResponse.Success = response.IsSuccess;
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        laborResponse.AuthenticationRequired = true;
                    }
                    else if (response.IsSuccess)
                    {
                        laborResponse.Item = response.Response;

                        // The server copy replaces the local row, so the negative-ID row is
                        // deleted to avoid keeping both.
                        if (labor.ID < 0)
                        {
                            base.Delete<Labor>(labor.ID);                           
                        }
                    }
                    else
                    {
                        laborResponse.ErrorMessage = response.ErrorMessage;
                    }
                }

                SaveLaborLocal(laborResponse.Item, !laborResponse.Success);
            }
            catch (Exception e)
            {
                // The labor may already have been uploaded when a later step throws; only the
                // message is returned, and Item still holds whatever was set before the failure.
                laborResponse.ErrorMessage = e.Message;
            }
            finally
            {
                CrossConnectivity.Dispose();
            }

            return laborResponse;
        }

        /// <summary>
        /// Opens a transaction only when none is open and commits only what it opened, so inside a
        /// caller's transaction the caller decides between commit and rollback. Exceptions are not
        /// rethrown. The write is rolled back only when this method opened the transaction.
        /// </summary>
        private void SaveLaborLocal(Labor labor, bool modified = true)
        {
            bool shouldCommit = false;
            try {
                if (!IsInTransaction)
                {
                    BeginTransaction();
                    shouldCommit = true;
                }

                // The modified flag is written onto the passed object itself, so callers holding
                // the same instance see the change.
                labor.IsModified = modified;
                InsertOrReplace(labor);

                if (shouldCommit)
                {
                    Commit();
                }

            } catch (Exception e)
            {
                if (shouldCommit)
                {
                    Rollback();
                }
            }
            
        }

        /// <summary>
        /// Local-only edit. It loads the order with its children, changes one flag and rewrites the
        /// order and its children with IsModified true, so the next sync pushes them. If the ID is
        /// missing, GetWorkOrder returns null, the assignment throws and the response carries the
        /// error message with Success false.
        /// </summary>
        public DALResponse<WorkOrder> SaveTenantResponsible(long woId, bool responsible)
        {
			DALResponse<WorkOrder> woResponse = new DALResponse<WorkOrder>();
            try
            {
                WorkOrder wo = GetWorkOrder(woId);
                wo.TenantResponsible = responsible;

                BeginTransaction();

                SaveWorkOrderLocal(wo, true);

                Commit();

                woResponse.Item = wo;
                woResponse.Success = true;
            }
            catch (Exception e)
            {
                // An exception thrown before BeginTransaction leaves no transaction open, hence
                // the check before rolling back.
                if (IsInTransaction)
                {
                    Rollback();
                }

                woResponse.ErrorMessage = e.Message;
            }

            return woResponse;
        }

        /// <summary>
        /// Same load, edit and local-save pattern as SaveTenantResponsible, for the OKToEnter flag.
        /// </summary>
        public DALResponse<WorkOrder> SaveOkToEnter(long woId, bool okToEnter)
        {
            DALResponse<WorkOrder> woResponse = new DALResponse<WorkOrder>();
            try
            {
                WorkOrder wo = GetWorkOrder(woId);
                wo.OKToEnter = okToEnter;

                BeginTransaction();

                SaveWorkOrderLocal(wo, true);

                Commit();

                woResponse.Item = wo;
                woResponse.Success = true;
            }
            catch (Exception e)
            {
                if (IsInTransaction)
                {
                    Rollback();
                }

                woResponse.ErrorMessage = e.Message;
            }

            return woResponse;
        }

        /// <summary>
        /// Same load, edit and local-save pattern as SaveTenantResponsible, for the problem
        /// description text.
        /// </summary>
        public DALResponse<WorkOrder> SaveProblemDescription(long woId, string problemDesc)
        {
            DALResponse<WorkOrder> woResponse = new DALResponse<WorkOrder>();
            try
            {
                WorkOrder wo = GetWorkOrder(woId);
                wo.ProblemDescription = problemDesc;

                BeginTransaction();

                SaveWorkOrderLocal(wo, true);

                Commit();

                woResponse.Item = wo;
                woResponse.Success = true;
            }
            catch (Exception e)
            {
                if (IsInTransaction)
                {
                    Rollback();
                }

                woResponse.ErrorMessage = e.Message;
            }

            return woResponse;
        }

        /// <summary>
        /// Sets the technician notes locally. When the device is online, the order has a server ID
        /// and it passes validation, only the note is also posted through the tech-notes service.
        /// The order is saved with IsModified true in every case, even after a successful post, so
        /// the next whole-order push sends it again. The transaction is opened before the await and
        /// stays open while the request runs.
        /// </summary>
        public async Task<DALResponse<WorkOrder>> SaveTechnicianNotes(long woId, Note note)
        {
            DALResponse<WorkOrder> woResponse = new DALResponse<WorkOrder>();

            try
            {
                //update the model
                WorkOrder wo = GetWorkOrder(woId);
                wo.TechnicianNotes = note.Notes;
                woResponse.Item = wo;
                // Stays false when no post was attempted, so an offline save reports Success
                // false.
                woResponse.Success = false;

                BeginTransaction();

                if (CrossConnectivity.Current.IsConnected && woId > 0 && string.IsNullOrEmpty(GetErrorsForWO(woId)))
                {
                    // send the new data off
                    UploadWOTechNotesService woService = new UploadWOTechNotesService(woId, null);
                    talrarelWebResponse<Note> response = await woService.SendWebRequestAsync(note);
                    woResponse.Success = response.IsSuccess;
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        woResponse.AuthenticationRequired = true;
                    }
                    else if (!response.IsSuccess)
                    {
                        woResponse.ErrorMessage = response.ErrorMessage;
                    }
                }

                //save the model
                SaveWorkOrderLocal(woResponse.Item, true);

                Commit();
            }
            catch (Exception e)
            {
                if (IsInTransaction)
                {
                    Rollback();
                }

                // Any exception drops the loaded order and returns only the message, after rolling
                // back if a transaction was open.
                woResponse = new DALResponse<WorkOrder> { Item = null, Success = false, ErrorMessage = e.Message };
            }
            finally
            {
                CrossConnectivity.Dispose();
            }

            return woResponse;
        }

        /// <summary>
        /// Returns materials for one order, sorted by LocalItemIdComparer on the base model type.
        /// Any error returns an empty list.
        /// </summary>
        public List<Material> GetMaterials(long WOId)
        {
			List<Material> mats = new List<Material>();
			try
			{
                mats = Table<Material>().Where(m => m.WorkOrderId == WOId)
                        .OrderBy(m => (talrarelBaseModel)m, new LocalItemIdComparer())
                        .ToList();
			} 
			catch (Exception e)
			{
			}

			return mats;
        }

        /// <summary>
        /// Builds a material summary for the current employee over a date range by merging server
        /// data with locally modified materials. The orders that own dirty materials are taken from
        /// the local table and combined with the orders returned by the server. Each order's
        /// Materials list is then replaced with its merged, date-filtered materials. On a 401 or a
        /// failed request, Item stays null.
        /// </summary>
        public async Task<DALResponse<List<WorkOrder>>> GetWOsWithMaterialsForDateRange(DateTime startDate, DateTime endDate)
        {
            DALResponse<List<WorkOrder>> response = new DALResponse<List<WorkOrder>>();

			List<Material> dirtyMats = GetDirtyMaterials();

			IEnumerable<long> woIds = dirtyMats.Select(l => l.WorkOrderId);
            TableQuery<WorkOrder> woQuery = Table<WorkOrder>().Where(wo => woIds.Contains(wo.ID));

            // Start and end are converted to UTC before formatting, unlike GetClosedWorkOrders,
            // which sends local midnight as is.
            Dictionary<string, string> fields = new Dictionary<string, string>
            {
                { "startDate", startDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss") },
                { "endDate", endDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss") },
                { "forEmployees", FMSession.Employee.ID.ToString() },
                { "fields",  string.Join(",", new List<string> { "propertyId,propertyCode,propertyName,buildingCode,floorCode,unitId,unitCode,tenantId,"+
                "status,reason,priority,category,subcategory,briefDescription,problemDescription,accessNotes,technicianNotes,okToEnter,"+
                "tenantResponsible,dueDate,callDate,scheduledDate,lastUpdateDate,webDate,inProgressDate,workCompletedDate,canceledDate,"+
                 "callername,callerphone,calleremail"}) }
            };

            MaterialSummaryWOsService summaryService = new MaterialSummaryWOsService(fields);
            talrarelWebResponse<List<WorkOrder>> miniResponse = await summaryService.SendWebRequestAsync();
            response.Success = miniResponse.IsSuccess;
            if (miniResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                response.AuthenticationRequired = true;
                return response;
            }

            if (!miniResponse.IsSuccess)
            {
                return response;
            }

            IEnumerable<Material> smallData = miniResponse.Response.SelectMany(wo => wo.Materials);

			if (dirtyMats != null && dirtyMats.Count() > 0)
			{
				// Dirty local materials come first in the Union. For items that MaterialComparer
				// treats as equal, the local copy is kept, because Union yields the elements of
				// the first sequence first.
				smallData = dirtyMats.Union(smallData, new Material.MaterialComparer());
			}

            // The filter uses the local calendar date of CreatedDateUTC and is inclusive at both
            // ends. For example, a range from day D to day D+2 keeps materials created on D, D+1
            // and D+2 in local time.
            smallData = smallData.Where(m => m.CreatedDateUTC.ToLocalTime().Date >= startDate.Date && m.CreatedDateUTC.ToLocalTime().Date <= endDate.Date).ToList();
			IEnumerable<IGrouping<long, Material>> groupedWithMatList = smallData.GroupBy(m => m.WorkOrderId);

            // The owning order for each group is found with First, so every group's WorkOrderId
            // must be in the local or the server list; otherwise First throws.
            List<WorkOrder> fullWOs = woQuery.Union(miniResponse.Response).ToList();
            foreach (IGrouping<long, Material> mGroup in groupedWithMatList)
            {
                WorkOrder wo = fullWOs.First(w => w.ID == mGroup.Key);
                wo.Materials = mGroup.ToList();
            }

            response.Item = fullWOs;
            return response;
        }

        /// <summary>
        /// Returns every material flagged IsModified. Unlike GetMaterials, an error returns null
        /// rather than an empty list, so callers must check for null.
        /// </summary>
        public List<Material> GetDirtyMaterials()
        {
            List<Material> materials = new List<Material>();
            try
            {
                materials = Table<Material>().Where(m => m.IsModified == true).ToList<Material>();
            }
            catch (Exception e)
            {
                materials = null;
            }

            return materials;
        }

        /// <summary>
        /// Loads one material by ID through the base Load. Any exception is rethrown to the caller.
        /// </summary>
        public Material GetMaterial(long matID)
        {
			try
			{
                return Load<Material>(matID);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// trySync defaults to false here. The upload runs without the server-ID and validation
        /// checks that SaveLabor applies. The local save always happens: it uses the server copy
        /// after a successful upload and the input otherwise, and the row stays modified unless the
        /// upload succeeded. On an exception, Item is null.
        /// </summary>
        public async Task<DALResponse<Material>> SaveMaterial(Material material, bool trySync = false)
        {
            DALResponse<Material> materialResponse = new DALResponse<Material>();

            try
            {
                materialResponse.Item = material;

                if (trySync && CrossConnectivity.Current.IsConnected)
                {
                    UploadMaterialService materialService = new UploadMaterialService(material.WorkOrderId, null);
                    talrarelWebResponse<Material> response = await materialService.SendWebRequestAsync(material);
                    materialResponse.Success = response.IsSuccess;
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        materialResponse.AuthenticationRequired = true;
                    }
                    else if (response.IsSuccess)
                    {
                        materialResponse.Item = response.Response;
                    }
                    else
                    {
                        materialResponse.ErrorMessage = response.ErrorMessage;
                    }
                }

                SaveMaterialLocal(materialResponse.Item, !materialResponse.Success);
            }
            catch (Exception e)
            {
                materialResponse = new DALResponse<Material>();
                materialResponse.ErrorMessage = e.Message;
            }
            finally
            {
                CrossConnectivity.Dispose();
            }

            return materialResponse;
        }

        /// <summary>
        /// Gives a new material a negative ID and writes it with the given modified flag. There is
        /// no transaction handling here: the write joins any open transaction or runs on its own.
        /// </summary>
        private void SaveMaterialLocal(Material material, bool modified = true)
        {
            if(material.ID == 0)
            {
                material.ID = GetNewMaterialID();
            }

            material.IsModified = modified;
            InsertOrReplace(material);
        }

        public void DeleteMaterial(long matID)
        {
            // Removes one material row by ID.
            string query = "DELETE FROM Material WHERE ID = {0}";
            query = string.Format(query, matID);
            Execute(query);
        }

        public void DeleteMaterials(long woId)
        {
            // Removes every material of one order. Used inside the order delete cascades.
            string query = "DELETE FROM Material WHERE WorkOrderId = {0}";
            query = string.Format(query, woId);
            Execute(query);
        }

		public void DeleteMaterials(List<long> woIds)
		{
            // A null or empty list does nothing. Otherwise the IDs are joined into an IN list; for
            // example, [3, -2] becomes IN (3,-2).
            if (woIds != null && woIds.Count > 0)
            {
                string query = "DELETE FROM Material WHERE WorkOrderId IN ({0})";
                query = string.Format(query, string.Join(",", woIds));
                Execute(query);
            }
		}

        /// <summary>
        /// Returns the vendor proposals of one order, sorted by LocalItemIdComparer. Any error
        /// returns an empty list.
        /// </summary>
        public List<VendorProposal> GetVendorProposals(long WOId)
        {
            List<VendorProposal> vps = new List<VendorProposal>();

            try
            {
                vps = Table<VendorProposal>().Where(vp => vp.WorkOrderId == WOId)
                       .OrderBy(vp => (talrarelBaseModel)vp, new LocalItemIdComparer())
                       .ToList();
            }
            catch (Exception e)
            {
            }

            return vps;
        }

        /// <summary>
        /// Proposals are written as given; no modified flag is set, unlike the other children.
        /// </summary>
        private void SaveVendorProposalLocal(VendorProposal vendorproposal)
        {
            InsertOrReplace(vendorproposal);
        }

        /// <summary>
        /// Returns true as soon as one proposal for the order has the Accepted status. It returns
        /// false when there are none, which also covers GetVendorProposals hitting an error and
        /// returning an empty list.
        /// </summary>
        public bool HasAcceptedProposal(long woId)
		{
            List<VendorProposal> vps = GetVendorProposals(woId);
            foreach (VendorProposal proposal in vps)
            {
                if (proposal.Status == VendorProposalStatusEnum.Accepted)
                {
                    return true;
                }
            }

            return false;
        }

		private void DeleteVendorProposals(long woId)
		{
            // Removes every vendor proposal of one order.
            string query = "DELETE FROM VendorProposal WHERE WorkOrderId = {0}";
            query = string.Format(query, woId);
            Execute(query);
        }

		private void DeleteVendorProposals(List<long> woIds)
		{
            // A null or empty list does nothing. Otherwise the proposals of every listed order are
            // removed in one statement.
            if (woIds != null && woIds.Count > 0)
            {
                string query = "DELETE FROM VendorProposal WHERE WorkOrderId IN ({0})";
                query = string.Format(query, string.Join(",", woIds));
                Execute(query);
            }
		}

        /// <summary>
        /// Memos link to their order through ObjectRef, not through a WorkOrderId column. They are
        /// sorted by LocalItemIdComparer, and any error returns an empty list.
        /// </summary>
        public List<Memos> GetMemos(long WOId)
        {
            List<Memos> memos = new List<Memos>();

            try
            {
                memos = Table<Memos>().Where(m => m.ObjectRef == WOId)
                         .OrderBy(m => (talrarelBaseModel)m, new LocalItemIdComparer())
                         .ToList();
            }
            catch (Exception e)
            {
            }

            return memos;
        }

        /// <summary>
        /// Returns every memo flagged IsModified. Like GetDirtyMaterials, an error returns null
        /// instead of an empty list.
        /// </summary>
        public List<Memos> GetDirtyMemos()
        {
            List<Memos> memos = new List<Memos>();
            try
            {
                memos = Table<Memos>().Where(m => m.IsModified == true).ToList<Memos>();
            }
            catch (Exception e)
            {
                memos = null;
            }

            return memos;
        }

        /// <summary>
        /// Loads one memo by ID through the base Load. Any exception is rethrown to the caller.
        /// </summary>
        public Memos GetMemo(long memoID)
        {
            try
            {
                return Load<Memos>(memoID);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Memos are only saved locally here, always as modified. The response reports Success
        /// false so the memo counts as pending until a whole-order push sends it. The method
        /// contains no await, so its task completes before it returns.
        /// </summary>
        public async Task<DALResponse<Memos>> SaveMemo(Memos memo)
        {
            DALResponse<Memos> memoResponse = new DALResponse<Memos>();

            try
            {
                SaveMemoLocal(memo, true);
                memoResponse = new DALResponse<Memos> { Success = false, Item = memo };
            }
            catch (Exception e)
            {
                memoResponse = new DALResponse<Memos>() { ErrorMessage = e.Message };
            }

            return memoResponse;
        }

        /// <summary>
        /// Gives a new memo a negative ID and writes it with the given modified flag. Like
        /// SaveMaterialLocal, it joins any open transaction and opens none.
        /// </summary>
        private void SaveMemoLocal(Memos memo, bool modified = true)
        {
            if (memo.ID == 0)
            {
                memo.ID = GetNewMemoID();
            }

            memo.IsModified = modified;
            InsertOrReplace(memo);
        }

        public void DeleteMemo(long memoID)
        {
            // Removes one memo by ID.
            Execute(string.Format("DELETE FROM Memos WHERE ID = {0}", memoID));
        }

        /// <summary>
        /// Returns the equipment links of one order, with no sorting.
        /// </summary>
        public List<EquipmentWOXref> GetEquipmentWOXrefs(long woId)
		{
            TableQuery<EquipmentWOXref> xrefs = Table<EquipmentWOXref>();
            if (xrefs != null) { xrefs = xrefs.Where(xref => xref.WorkOrderId == woId); }
            return xrefs.ToList();
		}

		private void DeleteEquipmentXrefs(long woId)
		{
            // Removes every equipment link of one order.
            string query = "DELETE FROM EquipmentWOXref WHERE WorkOrderId = {0}";
            query = string.Format(query, woId);
            Execute(query);
        }

		private void DeleteEquipmentXrefs(List<long> woIds)
		{
            // A null or empty list does nothing. Otherwise the links of every listed order are
            // removed in one statement.
            if (woIds != null && woIds.Count > 0)
            {
                string query = "DELETE FROM EquipmentWOXref WHERE WorkOrderId IN ({0})";
                query = string.Format(query, string.Join(",", woIds));
                Execute(query);
			}
        }

        /// <summary>
        /// Loads one order and rebuilds its in-memory parts. UserDefinedFields always holds seven
        /// entries, one for each of UserDefined1 to UserDefined7. Labors are sorted by
        /// LocalItemIdComparer, and materials, equipment links and memos are added, along with the
        /// file and image attachment counts. Vendor proposals, the signature and the Attachments
        /// list are not loaded. Any exception returns null.
        /// </summary>
        public WorkOrder GetWorkOrder(long id)
        {
            WorkOrder wo = null;
            try
            {
                AttachmentDAL aDAL = new AttachmentDAL();

                wo = Load<WorkOrder>(id);
                wo.UserDefinedFields = new List<string> { wo.UserDefined1, wo.UserDefined2, wo.UserDefined3, wo.UserDefined4, wo.UserDefined5, wo.UserDefined6, wo.UserDefined7 };
                wo.Labors = Table<Labor>().Where(l => l.WorkOrderId == id)
                            .OrderBy(l => (talrarelBaseModel)l, new LocalItemIdComparer())
                            .ToList();
                wo.Materials = GetMaterials(id);
                wo.EquipmentList = Table<EquipmentWOXref>().Where(e => e.WorkOrderId == id).ToList<EquipmentWOXref>();
                wo.AttachmentCount = aDAL.GetAttachmentCount(PointerTypeEnum.WorkOrder, id, AttachmentTypeEnum.File);
                wo.ImageCount = aDAL.GetAttachmentCount(PointerTypeEnum.WorkOrder, id, AttachmentTypeEnum.Image);
                wo.Memos = GetMemos(id);
            }
            catch (Exception e)
            {
                wo = null;
            }

            return wo;
        }

        /// <summary>
        /// Same assembly as GetWorkOrder for every order. Each child table is read once and matched
        /// in memory instead of queried per order. Here memos are not sorted, and attachment counts
        /// are not set. Any failure returns null, which the list filters pass on.
        /// </summary>
        public List<WorkOrder> GetWorkOrders(TaskFilter filter = null)
        {
            List<WorkOrder> wos = new List<WorkOrder>();
            try
            {
                wos = Table<WorkOrder>().ToList<WorkOrder>();

                List<Labor> orderLabors = Table<Labor>().ToList<Labor>();
                List<Material> orderMaterials = Table<Material>().ToList<Material>();
                List<EquipmentWOXref> orderEquipmentRefs = Table<EquipmentWOXref>().ToList<EquipmentWOXref>();
                List<Memos> orderMemos = Table<Memos>().ToList<Memos>();

                foreach (WorkOrder wo in wos)
                {
                    //add the user defined fields
                    wo.UserDefinedFields = new List<string> { wo.UserDefined1, wo.UserDefined2, wo.UserDefined3, wo.UserDefined4, wo.UserDefined5, wo.UserDefined6, wo.UserDefined7 };

                    //add labor
                    wo.Labors = orderLabors.Where(labor => labor.WorkOrderId == wo.ID).OrderBy(l => (talrarelBaseModel)l, new LocalItemIdComparer()).ToList<Labor>();

                    //add materials
                    wo.Materials = orderMaterials.Where(material => material.WorkOrderId == wo.ID).OrderBy(m => (talrarelBaseModel)m, new LocalItemIdComparer()).ToList<Material>();

                    //add equipment
                    wo.EquipmentList = orderEquipmentRefs.Where(equipmentxref => equipmentxref.WorkOrderId == wo.ID).ToList<EquipmentWOXref>();

                    //add notes
                    wo.Memos = orderMemos.Where(memoxref => memoxref.ObjectRef == wo.ID).ToList<Memos>();
                }
            }
            catch (Exception e)
            {
                wos = null;
            }

            return wos;
        }

        /// <summary>
        /// Collects every order that needs pushing: orders with dirty attachments, with labors
        /// returned by GetDirtyWOLabors (so a running punch may be left out), with modified
        /// materials, dirty work-order signatures or modified memos, and orders whose own
        /// IsModified is set. The dictionary keyed by order ID loads each order once, however many
        /// of its children are dirty. A child pointing at a missing order adds a null entry,
        /// because GetWorkOrder returns null. Any exception returns an empty list.
        /// </summary>
        public List<WorkOrder> GetDirtyWorkOrders()
        {
            Dictionary<long, WorkOrder> wos = new Dictionary<long, WorkOrder>();
            AttachmentDAL aDAL = new AttachmentDAL();

            try
            {
                List<Labor> dirtyLabors = GetDirtyWOLabors();
                List<Material> dirtyMaterials = Table<Material>().Where(m => m.IsModified == true).ToList<Material>();
                List<Signature> dirtySigs = new SignatureDAL().GetDirtySignatures(PointerTypeEnum.WorkOrder);
                List<Memos> dirtyMemos = Table<Memos>().Where(m => m.IsModified == true).ToList<Memos>();
                List<long> dirtyAttachWoIds = aDAL.GetDirtyObjectIDsOfTypeWithDirtyAttachments(PointerTypeEnum.WorkOrder);
                List<long> dirtyWOIds = Table<WorkOrder>().Where(wo => wo.IsModified).Select(w => w.ID).ToList();

                foreach (var woID in dirtyAttachWoIds)
                {
                    if (!wos.ContainsKey(woID))
                    {
                        wos[woID] = GetWorkOrder(woID);
                    }
                }

                foreach (Labor l in dirtyLabors)
                {
                    if (!wos.ContainsKey(l.WorkOrderId))
                    {
                        wos[l.WorkOrderId] = GetWorkOrder(l.WorkOrderId);
                    }
                }

                foreach (Material m in dirtyMaterials)
                {
                    if (!wos.ContainsKey(m.WorkOrderId))
                    {
                        wos[m.WorkOrderId] = GetWorkOrder(m.WorkOrderId);
                    }
                }

                foreach (Signature s in dirtySigs)
                {
                    if (!wos.ContainsKey(s.RecordId))
                    {
                        wos[s.RecordId] = GetWorkOrder(s.RecordId);
                    }
                }

                foreach (Memos m in dirtyMemos)
                {
                    if (!wos.ContainsKey(m.ObjectRef))
                    {
                        wos[m.ObjectRef] = GetWorkOrder(m.ObjectRef);
                    }
                }

                foreach (long woID in dirtyWOIds)
                {
                    if (!wos.ContainsKey(woID))
                    {
                        wos[woID] = GetWorkOrder(woID);
                    }
                }
            }
            catch (Exception e)
            {
                return new List<WorkOrder>();
            }

            return wos.Values.ToList();
        }

        /// <summary>
        /// Deletes all work orders not in the Id list. 
        /// </summary>
        /// <param name="IdsToKeep"></param>
        public void DeleteWorkOrders(List<long> IdsToKeep)
        {
            try
            {
                BeginTransaction();
                // A null or empty keep list clears every order and its dependents, local ones too,
                // because actuallyAll is true.
                if (IdsToKeep == null || IdsToKeep.Count == 0)
                {
                    DeleteAll<WorkOrder>(true);
                }
                else
                {
                    // Ids is the set to delete. For example, local orders 5, 7 and -1 with a keep
                    // list of [5] give [7, -1], so an unsynced local order is deleted unless its
                    // ID is in the keep list.
                    List<long> Ids = Table<WorkOrder>().Where(wo => !IdsToKeep.Contains(wo.ID)).Select(wo => wo.ID).ToList<long>();

                    //if we don't have any to delete, just leave!
                    if (Ids == null || Ids.Count == 0)
                    {
                        // The transaction opened above still has to be committed before returning.
                        Commit();
                        return;
                    }

                    // Dependents are deleted first, then the orders themselves with one IN
                    // statement.
                    AttachmentDAL aDAL = new AttachmentDAL();
                    aDAL.DeleteAttachments(PointerTypeEnum.WorkOrder, Ids, false);

                    SignatureDAL sDAL = new SignatureDAL();
                    sDAL.DeleteSignatures(PointerTypeEnum.WorkOrder, Ids);

                    DeleteEquipmentXrefs(Ids);
                    DeleteLabors(Ids);
                    DeleteMaterials(Ids);
                    DeleteVendorProposals(Ids);
                    DeleteMemos(Ids);

                    string query = "DELETE FROM WorkOrder WHERE ID IN ({0})";
                    query = string.Format(query, string.Join(",", Ids));
                    Execute(query);
                }
                Commit();
            }
            catch (Exception e)
            {
                // Any failure rolls back every delete, and the caller is not told.
                Rollback();
            }
        }

        /// <summary>
        /// This updates ONE WorkOrder
        /// </summary>
        /// <param name="wo">The wo.</param>
        /// <returns></returns>
        public async Task<DALResponse<WorkOrder>> SaveWorkOrder(WorkOrder wo, bool isModified = true, bool trySync = false)
        {
            // Returns Success true only after a successful push; every local-only outcome returns
            // Success false with the order still pending.
            DALResponse<WorkOrder> response = new DALResponse<WorkOrder>();
            try
            {
                // Delay saving if necessary (and possible)
                if (trySync && CrossConnectivity.Current.IsConnected)
                {
                    // Only happens if the token needs to be refreshed - try if token is invalid
                    if (!string.IsNullOrWhiteSpace(FMSession.AccessToken) && 
                        !Common.IsJWTValid(FMSession.AccessToken))
                    {
                        SaveWorkOrderLocalWithSourceLink(wo, isModified);
                        response.AuthenticationRequired = true;
                        return response;  
                    }

                    // PostWholeWorkOrder replaces wo.Attachments and may remove a running local
                    // labor from wo.Labors. The originals are kept so a 401 can restore them
                    // before the local save. Labors is copied into a new list because it is
                    // changed in place, while Attachments is reassigned, so keeping the old
                    // reference is enough.
                    List<Attachment> originalAttachments = wo.Attachments;
                    List<Labor> originalLabors = wo.Labors != null ? new List<Labor>(wo.Labors) : null;
                    response = await PostWholeWorkOrder(wo);
                    // On failure the order is not saved again here. PostWholeWorkOrder has already
                    // stored whatever applies to the conflict case. A 401 is handled like the
                    // expired token above: the edits are kept.
                    if (!response.Success)
                    {
                        if (response.AuthenticationRequired)
                        {
                            wo.Attachments = originalAttachments;
                            wo.Labors = originalLabors;
                            SaveWorkOrderLocalWithSourceLink(wo, isModified);
                        }
                        return response;
                    }

                    // After a successful post, attachments still dirty under the server ID are
                    // updated one at a time.
                    AttachmentDAL aDAL = new AttachmentDAL();
                    List<Attachment> attachments = aDAL.GetDirtyAttachmentsForObject(PointerTypeEnum.WorkOrder, response.Item.ID);
                    if (attachments != null && attachments.Count > 0)
                    {
                        foreach (Attachment a in attachments)
                        {
                            await aDAL.UpdateAttachmentOnServer(a);
                        }
                    }

                    // response.Item is the object that PostWholeWorkOrder has already saved
                    // unmodified; here the same copy is written again.
                    SaveWorkOrderLocal(response.Item, false);
                }
                else  // if this is a new work order, save it, so that do diff will notice ID discrepancy and not revert
                {
                    SaveWorkOrderLocalWithSourceLink(wo, isModified);
                    // Success false marks the order as not yet on the server.
                    response = new DALResponse<WorkOrder> { Success = false, Item = wo};
                }
            }
            catch (Exception e)
            {
                // An exception drops the order from the response. The message is returned with
                // Item null.
                response = new DALResponse<WorkOrder>() { Item = null, ErrorMessage = e.Message };
            }
            finally
            {
                CrossConnectivity.Dispose();
            }

            return response;
        }

        /// <summary>
        /// Success is set only for exactly HTTP 200. Any other status except 401 leaves Success
        /// false with no error message.
        /// </summary>
        public async Task<DALResponse<bool>> SendVendorEmail(EmailRequest email)
        {
            DALResponse<bool> response = new DALResponse<bool>();
            try
            {
                SendVendorEmailService service = new SendVendorEmailService(null);
                talrarelWebResponse<EmailRequest> emailResponse = await service.SendWebRequestAsync(email);
                if (emailResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                    return response;
                }

                if (emailResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    response.Success = true;
                }
            }
            catch (Exception ex)
            {
                response.ErrorMessage = ex.Message;
            }

            return response;
        }

		/// <summary>
		/// Checks the order against the validation options from SetupDAL in a fixed order and
		/// returns only the first failing message. For example, an order missing both category and
		/// priority returns only the category message. An empty string means valid; upload paths
		/// test the result with IsNullOrEmpty before sending.
		/// </summary>
		public string GetErrorsForWO(WorkOrder wo)
		{
			WorkOrderValidationOptions wvo = new SetupDAL().GetWorkOrderValidationOptions();
			if (wvo.CategoryRequired && string.IsNullOrEmpty(wo.Category))
			{
				return Locale.err_rsn_catReq;
			}
			if (wvo.SubcategoryRequired && string.IsNullOrEmpty(wo.Subcategory))
			{
				return Locale.err_rsn_subcatReq;
			}
			if (wvo.BriefDescriptionRequired && string.IsNullOrEmpty(wo.BriefDescription))
			{
				return Locale.err_rsn_briefDescReq;
			}
			if (wvo.PriorityRequired && string.IsNullOrEmpty(wo.Priority))
			{
				return Locale.err_rsn_priorityReq;
			}

			return string.Empty;
		}

		/// <summary>
		/// When the order is missing (GetWorkOrder returns null), the result is the empty string,
		/// the same as for a valid order.
		/// </summary>
		public string GetErrorsForWO(long woId)
		{
			WorkOrder wo = GetWorkOrder(woId);
			if (wo == null)
			{
				return string.Empty;
			}

			return GetErrorsForWO(wo);
		}

        /// <summary>
        /// Pushes one order with all its children in a single request and reconciles local storage
        /// with the reply. On success the order is re-keyed and the server copy replaces the local
        /// one. When the server rejects the post but returns its own copy, the changed properties
        /// are listed and the local copy is kept with a new baseline. A 401 only sets
        /// AuthenticationRequired and changes nothing locally.
        /// </summary>
        public async Task<DALResponse<WorkOrder>> PostWholeWorkOrder(WorkOrder wo)
        {
            SyncLogDAL logDAL = new SyncLogDAL();
            DALResponse<WorkOrder> response = new DALResponse<WorkOrder>();

            try
            {
                // Get all attachments. Uploaded attachments have been auto-saved, but for new unsaved
                // ones, we have to get the data from the unposted documents
                UploadWholeWOService woService = new UploadWholeWOService(new Dictionary<string, string> {
                    { "includeAll", "true" }, 
                    { "changeStatusOfVCWO", "true" }
                });
                AttachmentDAL aDAL = new AttachmentDAL();
                SignatureDAL sigDAL = new SignatureDAL();

                List<Attachment> attachments = aDAL.GetAttachments(PointerTypeEnum.WorkOrder, wo.ID);
                foreach (Attachment att in attachments)
                {
                    // Attachments already on the server (positive ID) are sent with empty Data.
                    if (att.ID > 0)
                    {
                        att.Data = string.Empty;
                        continue;
                    }

                    // Local attachments (ID <= 0) are sent with this fixed string as Data rather
                    // than their stored content. Their local rows are not rewritten here.
                    att.Data = "iVBORw0KGgoAAAANSUhEUgAAABIAAAASCAQAAAD8x0bcAAAAwklEQVR4AcXKgUYDARyA8V91x1GCKIL0FIGeop4hAgi2EBMlYdCBBAgoAMnImRlgRDWInmBRKFj1D8bhbIDt9wF8Zie158HAh559c6os6wgvruT6QiFVcW1oBzCvJlxSWnCkL5yATAbO/dkASBR+3WhYQqqlJcWKoVubwLGwC6MlxGh7FkJTwpM2gJquELrqYFFdOONbU2lNCKtKd97ouZ845T45FA6Ms+5dQeJRaDvVqJQbCFuQufDqR1T60rFt2v4BnA1QL6CKALcAAAAASUVORK5CYII=";
                }

                wo.Attachments = attachments;

                // GetSignatures may return several signatures, but only the first is sent.
                List<Signature> signature = sigDAL.GetSignatures(PointerTypeEnum.WorkOrder, wo.ID);
                Labor newLabor = null;
                if (signature != null && signature.Count > 0)
                {
                    wo.Signature = signature[0]; // only one signature/WO
                }

                // The hold-back below applies only when the permission check for
                // FM_DISABLELABORPUNCHCLOCKMODE returns false, the same condition under which
                // GetDirtyWOLabors skips unfinished labors.
                if (!FMSession.CheckElementPermission("FM_DISABLELABORPUNCHCLOCKMODE") && wo.Labors != null)
                {
                    // can't send new labor punch-in/out to the server. it takes forever and there is a decent chance its
                    // never used so it will never clear itself/cause ghost labors
                    newLabor = wo.Labors.FirstOrDefault(l => l.ID < 0 && l.ActualStartDateTime.HasValue && !l.ActualFinishDateTime.HasValue);
                    // Only the first matching labor is removed. The list is changed in place,
                    // which is why SaveWorkOrder copies it beforehand.
                    if (newLabor != null)
                    {
                        wo.Labors.Remove(newLabor);
                    }
                }

                talrarelWebResponse<WorkOrder> wrapper = await woService.SendWebRequestAsync(wo);

                // Success mirrors the HTTP result in every branch below, including the one that
                // returns the server's copy on a conflict.
                response.Success = wrapper.IsSuccess;
                if (wrapper.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                }
                else if (wrapper.IsSuccess)
                {
                    WorkOrder returnWO = wrapper.Response;
                    response.Item = returnWO;
                   
                    // if it was a new wo, update all the references.
                    if (wo.ID <= 0)
                    {
                        UpdateReferencesToWorkOrder(wo.ID, returnWO.ID);
                    }

                    // Whenever the order came from an inspection or PM detail, that detail gets a
                    // reference to the returned ID, for new and existing orders alike.
                    if (wo.CommInspectionDetailSourceId != 0)
                    {
                        new InspectionDAL().InspDetailAddWorkOrderReference(wo.CommInspectionDetailSourceId, returnWO.ID);
                    }
                    if (wo.PMDetailSourceId != 0)
                    {
                        new PMDAL().PMDetailAddWorkOrderReference(wo.PMDetailSourceId, returnWO.ID);
                    }

                    // get back the attachment data, it is not sent back, so re-use what was stored locally
                    foreach (Attachment a in wrapper.Response.Attachments)
                    {
                        // Matching is by the returned attachment ID. An attachment with no local
                        // row of that ID keeps whatever Data the reply had.
                        Attachment match = aDAL.GetAttachment(a.ID);
                        if (match != null)
                        {
                            a.Data = match.Data;
                        }
                    }

                    // delete the old id LAST or it will look for the reference above
                    Delete<WorkOrder>(wo.ID);

                    // put the new labor back in (couldn't be sent up)
                    if (newLabor != null)
                    {
                        // The held-back running labor is attached to the server copy.
                        // SaveWorkOrderLocal below sets its WorkOrderId to the server ID and
                        // stores it with IsModified false.
                        wrapper.Response.Labors.Add(newLabor);
                    }

                    // save the wo
                    SaveWorkOrderLocal(wrapper.Response, false);

                    // Removing the locally stored attachment
                    aDAL.DeleteUsedUnpostedAttachments(wo.ID);
                    
                    // A local order (negative ID) is logged with both its old and new IDs. An ID
                    // of exactly 0 takes the second branch.
                    if (wo.ID < 0)
                    {
                        logDAL.CreateLog(string.Format(Locale.newWOSynced, wo.ID, wrapper.Response.ID), true, LogTypeEnum.WO, wrapper.Response.ID);
                    }
                    else
                    {
                        logDAL.CreateLog(string.Format(Locale.woSynced, wo.ID), true, LogTypeEnum.WO, wo.ID);
                    }
                }
                else
                {
                    // this was a change on the web server while we had a local copy locally changed. handled in do diff
                    if (wrapper.Response != null)
                    {                        
                        // Without OriginalJSON there is no baseline to compare against, so the
                        // method returns with Success false, no message and nothing saved.
                        if (string.IsNullOrWhiteSpace(wo.OriginalJSON))
                        {
                            return response;
                        }   

                        WorkOrder localCopy = NewtonsoftUtil<WorkOrder>.DeserializeObject(wo.OriginalJSON);
                        WorkOrder serverCopy = wrapper.Response;
                        List<string> diffProps = new List<string>();

                        if (localCopy != null)
                        {
                            // Use reflection to compare the properties
                            var bindableProps = serverCopy.GetType().GetFilteredProperties();
                            foreach (PropertyInfo prop in bindableProps)
                            {
                                bool isDiff = false;
                                if (prop.CanRead)
                                {
                                    var serverValue = prop.GetValue(serverCopy);
                                    var localValue = prop.GetValue(localCopy);

                                    if (serverValue != null && localValue != null)
                                    {
                                        if (typeof(IEnumerable<object>).IsAssignableFrom(prop.PropertyType))
                                        {
                                            if (!((IEnumerable<object>)serverValue).SequenceEqual(localValue as IEnumerable<object>))
                                            {
                                                isDiff = true;
                                            }
                                        }
                                        else
                                        {
                                            if (!serverValue.Equals(localValue))
                                            {
                                                isDiff = true;
                                            }
                                        }
                                    }
                                    else if ((serverValue == null) ^ (localValue == null))
                                    {
                                        // When only one side is null, a collection counts as
                                        // changed if the other side has items. A scalar set on
                                        // just one side is not reported; for example, a value null
                                        // locally but set on the server is not listed.
                                        if (typeof(IEnumerable<object>).IsAssignableFrom(prop.PropertyType))
                                        {
                                            if (((IEnumerable<object>)(serverValue ?? localValue)).Count() != 0)
                                            {
                                                isDiff = true;
                                            }
                                        }
                                    }
                                }

                                if (isDiff)
                                {
                                    diffProps.Add(prop.Name);
                                }
                            }
                        }

                        // The server copy becomes the new baseline, so the next failed push
                        // compares against what the server held at this point.
                        wo.OriginalJSON = NewtonsoftUtil<WorkOrder>.SerializeObject(serverCopy);
                        // The attachment list built for the request carries no real data, so the
                        // stored attachment rows are left as they are.
                        wo.Attachments = null;
                        // With isModified false, SaveWorkOrderLocal also marks the order's labors,
                        // materials and memos unmodified, so none of them stays in the dirty set.
                        // The local field values themselves are kept.
                        SaveWorkOrderLocal(wo, false);

                        response = new DALResponse<WorkOrder>
                        {
                            ErrorMessage = string.Format(Locale.changedOnServer + ":\n" + "{0}", string.Join("\n", diffProps)),
                            Item = wo
                        };
                    }
                    else
                    {
                        // When the server sent no copy, the server's error message is used if
                        // there is one, otherwise the generic post-failure message; either way a
                        // failed sync is logged.
                        response = new DALResponse<WorkOrder> { Item = null };
                        if (wrapper != null && !string.IsNullOrEmpty(wrapper.ErrorMessage))
                        {
                            response.ErrorMessage = wrapper.ErrorMessage;
                        }
                        else
                        {
                            response.ErrorMessage = Locale.err_postWOUnknown;
                        }

                        // unknown reason it failed
                        logDAL.CreateLog(string.Format(Locale.woSyncFailed, wo.ID), false, LogTypeEnum.WO, wo.ID);
                    }
                }
                
            }
            catch (Exception e)
            {
                // An exception discards any partial result. Local changes already made before the
                // failure, such as the delete of the old ID, are not undone here.
                response = new DALResponse<WorkOrder> { Item = null, ErrorMessage = e.Message };
            }

            return response;
        }

        /// <summary>
        /// Saves the work order locally. A new order made from an inspection or PM detail is linked
        /// to that detail under its temporary ID. After the push, PostWholeWorkOrder and
        /// UpdateReferencesToWorkOrder move the link to the server ID.
        /// </summary>
        private void SaveWorkOrderLocalWithSourceLink(WorkOrder wo, bool isModified)
        {
            SaveWorkOrderLocal(wo, isModified);
            // Checked after the save because SaveWorkOrderLocal turns an ID of 0 into a new
            // negative ID, and that is the ID the detail must point to. Server orders get their
            // link in PostWholeWorkOrder.
            if (wo.ID <= 0 && wo.CommInspectionDetailSourceId != 0)
            {
                new InspectionDAL().InspDetailAddWorkOrderReference(wo.CommInspectionDetailSourceId, wo.ID);
            }
            if (wo.ID <= 0 && wo.PMDetailSourceId != 0)
            {
                new PMDAL().PMDetailAddWorkOrderReference(wo.PMDetailSourceId, wo.ID);
            }
        }

        /// <summary>
        /// Saves or creates a work order locally
        /// </summary>
        /// <param name="wo">The wo.</param>
        private void SaveWorkOrderLocal(WorkOrder wo, bool isModified = true)
        {
            bool shouldCommit = false;
            try
            {
                // Same own-transaction rule as SaveLaborLocal, but exceptions are rethrown after
                // the rollback, so callers such as SaveTenantResponsible report them.
                if (!IsInTransaction)
                {
                    BeginTransaction();
                    shouldCommit = true;
                }

                // An ID of 0 marks a new order, which gets the next negative ID before any child
                // is keyed to it.
                if(wo.ID == 0)
                {
                    wo.ID = GetNewWorkOrderID();
                }
                wo.IsModified = isModified;

				AttachmentDAL aDAL = new AttachmentDAL();
                
				//fix the address parts;
				if ((wo.EntityInformation != null && wo.EntityInformation.Address != null) &&
                    !isModified)
                {
					wo.Address1 = wo.EntityInformation.Address.Address1;
					wo.Address2 = wo.EntityInformation.Address.Address2;
					wo.City = wo.EntityInformation.Address.City;
					wo.State = wo.EntityInformation.Address.State;
					wo.ZipCode = wo.EntityInformation.Address.ZipCode;
					wo.Country = wo.EntityInformation.Address.Country;
				}

                // Update the user defined fields
                if (wo.UserDefinedFields != null)
                {
                    // Same index-to-column mapping as in InsertAll, so edits to UserDefinedFields
                    // reach the stored columns.
                    for (int i = 0; i < wo.UserDefinedFields.Count; i++)
                    {
                        string userField = wo.UserDefinedFields[i];
                        switch (i)
                        {
                            case 0:
                                wo.UserDefined1 = userField;
                                break;
                            case 1:
                                wo.UserDefined2 = userField;
                                break;
                            case 2:
                                wo.UserDefined3 = userField;
                                break;
                            case 3:
                                wo.UserDefined4 = userField;
                                break;
                            case 4:
                                wo.UserDefined5 = userField;
                                break;
                            case 5:
                                wo.UserDefined6 = userField;
                                break;
                            case 6:
                                wo.UserDefined7 = userField;
                                break;
                        }
                    }
                }

                // The order row is written before its children. Each child's order key is then
                // forced to wo.ID, which matters when the ID was just assigned or has become the
                // server ID after a push.
                InsertOrReplace(wo);

                if (wo.Materials != null && wo.Materials.Count > 0)
                {
                    foreach (Material mat in wo.Materials)
                    {
                        if (mat.WorkOrderId != wo.ID)
                        {
                            mat.WorkOrderId = wo.ID;
                        }

                        // Materials inherit the order's modified flag, and a new material gets a
                        // negative ID inside SaveMaterialLocal.
                        SaveMaterialLocal(mat, isModified);
                    }
                }

                if (wo.Labors != null && wo.Labors.Count > 0)
                {
                    foreach (Labor l in wo.Labors)
                    {
                        // Labor IDs are assigned here; SaveLaborLocal does not assign them itself.
                        if (l.ID == 0)
                        {
                            l.ID = GetNewLaborID();
                        }

                        if (l.WorkOrderId != wo.ID)
                        {
                            l.WorkOrderId = wo.ID;
                        }

                        SaveLaborLocal(l, isModified);
                    }
                }

                if (wo.EquipmentList != null && wo.EquipmentList.Count > 0)
                {
                    // Equipment links are written as they are. Unlike the other children, their
                    // WorkOrderId is not rewritten to wo.ID.
                    foreach (EquipmentWOXref xref in wo.EquipmentList)
                    {
                        InsertOrReplace(xref);
                    }
                }

				if (wo.Attachments != null && wo.Attachments.Count > 0)
				{
					foreach (Attachment att in wo.Attachments)
					{
                        // A pending unposted copy with the same file name supplies the Data.
                        // Whether one exists also decides the second argument passed to
                        // SaveAttachmentLocal.
                        Attachment tempAtt = aDAL.GetUnpostedAttachment(att.FileName);
                        if (tempAtt != null)
                        {
                            att.Data = tempAtt.Data;
                        }

						aDAL.SaveAttachmentLocal(att, (tempAtt != null ? true : false));
					}
				}

                if (wo.Memos != null && wo.Memos.Count > 0)
                {
                    foreach (Memos m in wo.Memos)
                    {
                        // Memos are linked through ObjectRef and inherit the order's modified
                        // flag.
                        if (m.ObjectRef != wo.ID)
                        {
                            m.ObjectRef = wo.ID;
                        }

                        SaveMemoLocal(m, isModified);
                    }
                }

                if (wo.VendorProposals != null && wo.VendorProposals.Count > 0)
                {
                    foreach (VendorProposal vp in wo.VendorProposals)
                    {
                        if (vp.WorkOrderId != wo.ID)
                        {
                            vp.WorkOrderId = wo.ID;
                        }

                        // Vendor proposals get the order ID but no modified flag.
                        SaveVendorProposalLocal(vp);
                    }
                }

                if (wo.Signature != null)
                {
                    SignatureDAL sigDAL = new SignatureDAL();
                    // A new SignatureDAL writes the signature by key.
                    sigDAL.InsertOrReplace(wo.Signature);
                }

                if (shouldCommit)
                {
                    Commit();
                }
            }
            catch (Exception e)
            {
                if(shouldCommit)
                {
                    Rollback();
                }
                // The exception is rethrown after any rollback this method owns, so the caller
                // sees it.
                throw e;
            }
        }

        private void DeleteLabors(long woId)
        {
            // Removes every labor row of one order.
            string query = "DELETE FROM Labor WHERE WorkOrderId = {0}";
            query = string.Format(query, woId);
            Execute(query);
        }

		private void DeleteLabors(List<long> woIds)
		{
            // A null or empty list does nothing. Otherwise the labor rows of every listed order
            // are removed in one statement.
            if (woIds != null && woIds.Count > 0)
            {
                string query = "DELETE FROM Labor WHERE WorkOrderId IN ({0})";
                query = string.Format(query, string.Join(",", woIds));
                Execute(query);
            }
		}

        private void DeleteMemos(long woId)
        {
            // Memos are removed by ObjectRef, matching how they are linked.
            string query = "DELETE FROM Memos WHERE ObjectRef = {0}";
            query = string.Format(query, woId);
            Execute(query);
        }

        private void DeleteMemos(List<long> woIds)
        {
            // A null or empty list does nothing. Otherwise the memos of every listed order are
            // removed in one statement.
            if (woIds != null && woIds.Count > 0)
            {
                string query = "DELETE FROM Memos WHERE ObjectRef IN ({0})";
                query = string.Format(query, string.Join(",", woIds));
                Execute(query);
            }
        }

        /// <summary>
        /// Moves the PM and inspection detail links from the local order ID to the server ID.
        /// PostWholeWorkOrder calls it before deleting the local order, so the links never point at
        /// a removed row.
        /// </summary>
        private void UpdateReferencesToWorkOrder(long oldId, long newId)
        {
            PMDAL pmDAL = new PMDAL();
            pmDAL.UpdatePMDetailWorkOrderReference(oldId, newId);

            InspectionDAL inspDAL = new InspectionDAL();
            inspDAL.UpdateInspDetailWorkOrderReference(oldId, newId);
        }

		/// <summary>
		/// Builds the current employee's labor entries for a date range from local dirty labors
		/// plus the labors of the given server orders. Each labor is stamped with its order's
		/// BriefDescription as WorkDescription and its PropertyId as PropId; the labor objects are
		/// changed in place.
		/// </summary>
		public List<ILaborVM> GetLaborsWithDescriptionsForDateRange(List<WorkOrder> serverWOs, DateTime startDate, DateTime endDate)
		{
			List<Labor> dirtyLabors = GetDirtyWOLabors();
			IEnumerable<long> dirtyWOIds = dirtyLabors.Select(l => l.WorkOrderId);

			IEnumerable<ILaborVM> smallData = Table<WorkOrder>().Where(wo => dirtyWOIds.Contains(wo.ID)).GroupJoin(
				dirtyLabors,
				sWO => sWO.ID,
				mL => mL.WorkOrderId,
				(sWO, mL) =>
				{
					// Stamping happens when ToList enumerates the projection, and each local
					// order's Labors is replaced with just its dirty labors.
					IEnumerable<Labor> newData = mL.Select(l => { l.WorkDescription = sWO.BriefDescription; l.PropId = sWO.PropertyId; return l; });
					sWO.Labors = newData.ToList();
					return sWO;
				}
			).SelectMany(wo => wo.Labors);

			if (serverWOs != null && serverWOs.Count() > 0)
            {
				IEnumerable<Labor> serverData = serverWOs.SelectMany(wo =>
				{
					if (wo.Labors != null)
					{
						// Server labors are stamped lazily, when the final ToList enumerates them,
						// and these server objects are changed in place too.
						return wo.Labors.Select(l => { l.WorkDescription = wo.BriefDescription; l.PropId = wo.PropertyId; return l; });
					}
					return new List<Labor>();
				});

				// Local entries come first in the Union, so for labors that LaborComparer treats
				// as equal, the local edit is kept over the server copy.
				smallData = smallData.Union(serverData, new LaborComparer());
			}

			// An entry's date is LaborFinishDateTime, or ActualStartDateTime when that is null,
			// and entries with neither are dropped. For example, a labor with no finish time that
			// started one day after startDate is kept when endDate is two days after startDate.
			smallData = smallData.Where(l => l.LaborAssignedToId == FMSession.Employee.ID &&
				(l.LaborFinishDateTime ?? ((Labor)l).ActualStartDateTime).HasValue &&
				(l.LaborFinishDateTime ?? ((Labor)l).ActualStartDateTime).Value.Date >= startDate && (l.LaborFinishDateTime ?? ((Labor)l).ActualStartDateTime).Value.Date <= endDate);

			return smallData.ToList();
		}


		/// <summary>
		/// Returns the local orders linked to any of the given equipment IDs, each with all its
		/// labor rows attached. Orders without labor get an empty list, and materials and memos are
		/// not loaded.
		/// </summary>
		public List<WorkOrder> GetEQWorkHistory(List<long> eqIds)
        {
            IEnumerable<long> woXrefs = Table<EquipmentWOXref>().Where(xref => eqIds.Contains(xref.EquipmentId)).Select(xref => xref.WorkOrderId);

            TableQuery<WorkOrder> wos = Table<WorkOrder>().Where(wo => woXrefs.Contains(wo.ID));

            return wos.GroupJoin(Table<Labor>(),
                        wo => wo.ID,
                        labor => labor.WorkOrderId,
                        (wo, labors) => 
                        {
                            wo.Labors = labors.ToList();
                            return wo;
                        }).ToList();
        }

        /// <summary>
        /// Asks the server which order IDs differ from this device. It sends the highest
        /// MaxRowVersion stored locally, the team's property scope, the current employee,
        /// assigned=true and the completed and canceled statuses to exclude. The server's list is
        /// returned unchanged. Any exception is swallowed, leaving Success false, Item null and no
        /// message.
        /// </summary>
        public async Task<DALResponse<List<long>>> GetServerDifference()
        {
            DALResponse<List<long>> differenceResponse = new DALResponse<List<long>>();

            try
            {
                TeamDAL tDAL = new TeamDAL();
                Team team = null;
                if (FMSession.TeamId > 0)
                {
                    team = tDAL.GetTeam(FMSession.TeamId);
                }

                string propertiesFilter = null, categoriesFilter = null;
                if (team != null)
                {
                    // Same property scope as in GetClosedWorkOrders. Categories are sent empty
                    // whenever a team exists, and both values are null without a team.
                    propertiesFilter = (team.Properties?.Count > 0) ? string.Join("^", team.Properties.Select(x => x.PropertyId).Distinct()) : team.PropertyId.ToString();
                    categoriesFilter = ""; // ignore categories for offline
                }

                Dictionary<string, string> fields = new Dictionary<string, string> {
                    { "properties", propertiesFilter },
                    { "categories", categoriesFilter }
                };

                long maxRowVersion = 0;
                if (Table<WorkOrder>() != null && Table<WorkOrder>().Count() > 0)
                {
                    // The maximum is taken over all local orders loaded into memory. For example,
                    // rows with versions 10, 42 and 7 send 42, and an empty table sends 0.
                    maxRowVersion = Table<WorkOrder>().ToList().Max(wo => wo.MaxRowVersion);
                }

                fields.Add("mobileMaxRowVersion", maxRowVersion.ToString());
                fields.Add("excludeStatuses", "Work Completed^Canceled");
                fields.Add("employeesAssignedTo", FMSession.Employee.ID.ToString());
                fields.Add("assigned", "true");

                GetServerDifferenceService diffChecker = new GetServerDifferenceService(fields);
                talrarelWebResponse<List<long>> diffResponse = await diffChecker.SendWebRequestAsync();
                if (diffResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    differenceResponse.AuthenticationRequired = true;
                }
                else if (diffResponse.IsSuccess)
                {
                    List<long> diff = diffResponse.Response;
                    differenceResponse.Item = diff;
                    differenceResponse.Success = true;
                }
                else
                {
                    differenceResponse.ErrorMessage = diffResponse.ErrorMessage;
                    differenceResponse.Success = false;
                }
            }
            catch (Exception e)
            {
            }

            return differenceResponse;
        }
 

        /// <summary>
        /// Searchs the database for the IDs provided and returns any that are not already present
        /// </summary>
        /// <param name="Ids"></param>
        /// <returns></returns>
        public List<long> GetNewWorkOrderIds(List<long> Ids)
        {
            List<long> wos = new List<long>();
            if (Ids == null) { return wos; }
            try
            {
                if (Table<WorkOrder>() != null && Table<WorkOrder>().Count() > 0)
                {
                    // Except also removes duplicates, so an ID listed twice comes back once. For
                    // example, [5, 8, 8] against a local table holding 5 gives [8].
                    wos = Ids.Except(Table<WorkOrder>().ToList().Select(wo => wo.ID)).ToList();
                }
            }
            catch (Exception e)
            {
            }

            return wos;
        }

        /// <summary>
        /// Returns the IDs provided that are present in the database and are neither completed nor canceled
        /// </summary>
        /// <param name="Ids"></param>
        /// <returns></returns>
        public List<long> GetChangedWorkOrderIds(List<long> Ids)
        {
            List<long> wos = new List<long>();
            if (Ids == null) { return wos; }
            try
            {
                if (Table<WorkOrder>() != null && Table<WorkOrder>().Count() > 0)
                {
                    // The whole table is loaded and filtered in memory. The result follows local
                    // table order, not input order; for example, input [9, 3] with both open
                    // locally can come back as [3, 9].
                    IEnumerable<WorkOrder> commonWOs = Table<WorkOrder>().ToList().Where(wo => Ids.Contains(wo.ID) && wo.Status != STATUS_COMPLETED && wo.Status != STATUS_CANCELED);
                    if (commonWOs.Count() > 0)
                    {
                        wos = commonWOs.Select(wo => wo.ID).ToList();
                    }
                }
            }
            catch (Exception e)
            {
            }

            return wos;
        }

        /// <summary>
        /// Fetches one order from the server with includeAll and an explicit field list; nothing is
        /// stored locally. Offline, it returns the no-connection message without sending a request.
        /// </summary>
        public async Task<DALResponse<WorkOrder>> GetServerWorkOrder(long woId)
        {
            DALResponse<WorkOrder> woResponse = new DALResponse<WorkOrder>();

            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    woResponse.ErrorMessage = Locale.err_noConn;
                    return woResponse;
                }
                Dictionary<string, string> fields = new Dictionary<string, string>
                {
                    { "includeAll", "true" },
                    { "fields", "Id,PropertyId,PropertyCode,PropertyName,BuildingId,BuildingCode,FloorId,FloorCode,UnitId,UnitCode,TenantId,TenantName,OccupantId,LocationCode,LocationDescription,VendorId,VendorCode,VendorName,VendorEmail,Status,Reason,Priority,Category,Subcategory,BriefDescription,ProblemDescription,AccessNotes,TechnicianNotes,DueDate,ScheduledDate,CallDate,WorkCompletedDate,OkToEnter,TenantResponsible,CallerName,CallerPhone,CallerEmail,WOOriginCode,ShouldSerializeWOOriginDesc,ShouldSerializeWOOriginPMOrInspNo,EntityInformation,Labors,Materials,VendorProposals,EquipmentList,TotalPayable,TotalCharge,Signatures,OriginalJSON,Warranties,LastActivity,MaxRowVersion,Memos,Attachments,AttachmentCount,ImageCount,MemoCount,RequestedBy,DisableReopen,GUID,UserDefinedFields" }
                };

                WOService getWOService = new WOService(woId, fields) { DoGet = true };
                talrarelWebResponse<WorkOrder> woWrapper = await getWOService.SendWebRequestAsync();
                if (woWrapper.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    woResponse.AuthenticationRequired = true;
                }
                else if (woWrapper.IsSuccess)
                {
                    woResponse.Item = woWrapper.Response;
                    woResponse.Success = true;
                }
                else
                {
                    woResponse.ErrorMessage = woWrapper.ErrorMessage;
                }

                return woResponse;
            }
            catch (Exception e)
            {
                woResponse = new DALResponse<WorkOrder>();
                woResponse.ErrorMessage = e.Message;
                return woResponse;
            }
            finally
            {
                CrossConnectivity.Dispose();
            }
        }

        /// <summary>
        /// Returns true when a local row with this ID exists. An empty table returns false before
        /// the filtered count runs.
        /// </summary>
        public bool HasWorkOrder(long woID)
        {
            if (Table<WorkOrder>() != null && Table<WorkOrder>().Count() > 0)
            {
                return Table<WorkOrder>().Where(wo => wo.ID == woID).Count() > 0;
            }

            return false;
        }

        /// <summary>
        /// Maps every local order ID to its MaxRowVersion. For example, orders -1 at version 0 and
        /// 57 at version 310 give {-1: 0, 57: 310}. Dictionary.Add throws if the query returns the
        /// same ID twice.
        /// </summary>
        public Dictionary<long, long> GetAllWorkOrderIds()
        {
            var woRowVersions = (from wo in Table<WorkOrder>()
                                  select new
                                  {
                                      wo.ID,
                                      wo.MaxRowVersion
                                  });

            // switch to our perfered datatype
            var dictRowVersions = new Dictionary<long, long>();
            foreach (var tempData in woRowVersions)
            {
                dictRowVersions.Add(tempData.ID, tempData.MaxRowVersion);
            }
            
            return dictRowVersions;
        }
    }
}
