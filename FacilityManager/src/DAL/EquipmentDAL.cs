/*
 * Stores equipment records and their related rows (components, list links, PM templates,
 * warranties, work history, attachments) in the local database and refreshes them from web
 * services when a connection exists. GetEquipment, GetEquipmentListServer, GetEquipmentTypes and
 * GetEquipmentAttachments first decide whether local data is enough; if not, they call a service,
 * write the result back through InsertOrReplace or InsertOrReplaceAll, and fall back to the local
 * tables on failure. InsertOrReplace flattens a nested Equipment object into its tables, and the
 * local branch of GetEquipment reassembles it from those tables. Results travel in DALResponse
 * objects whose Success, AuthenticationRequired and ErrorMessage flags tell the caller what
 * happened.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using FacilityManager.Models;
using TALRAREL.Mobile.BaseData;
using System.Threading.Tasks;
using FacilityManager.WebAPI;
using FacilityManager.Utils;
using TALRAREL.Mobile.Utils;
using System.Net;
using FacilityManager.LocalizationResources;
using Plugin.Connectivity;

namespace FacilityManager.DAL
{
    public class EquipmentDAL : talrarelBaseDAL
    {
        /// <summary>
        /// Registers every table this class reads or writes, including the child tables that
        /// InsertOrReplace fills and Delete clears.
        /// </summary>
        protected override void CreateTables()
        {
            base.CreateTable<EquipmentWOXref>();
            base.CreateTable<EquipmentListXref>();
            base.CreateTable<EquipmentType>();
            base.CreateTable<PMTemplate>();
            base.CreateTable<Warranty>();
            base.CreateTable<EquipmentWorkHistoryItem>();
            base.CreateTable<Equipment>();
        }

        /// <summary>
        /// Removes the equipment's attachments first, then the list links, work history, PM
        /// templates and warranties keyed by its ID, and only then the equipment row itself, so no
        /// child row is left pointing at a missing parent. Any failure along the way is rethrown
        /// wrapped with a localized message, and the original exception is kept as the inner one.
        /// </summary>
        public override int Delete<Equipment>(long id)
        {
            int returnValue = 0;
            try
            {
                var attachmentDal = new AttachmentDAL();
                attachmentDal.DeleteAttachments(PointerTypeEnum.Equipment, id, true);
                base.Execute($"DELETE FROM {nameof(EquipmentListXref)} WHERE {nameof(EquipmentListXref.EquipmentId)} = {id}");
                base.Execute($"DELETE FROM {nameof(EquipmentWorkHistoryItem)} WHERE {nameof(EquipmentWorkHistoryItem.EquipmentId)} = {id}");
                base.Execute($"DELETE FROM {nameof(PMTemplate)} WHERE {nameof(PMTemplate.EquipmentId)} = {id}");
                base.Execute($"DELETE FROM {nameof(Warranty)} WHERE {nameof(Warranty.EquipmentId)} = {id}");
                returnValue = base.Delete<Equipment>(id);
            }
            catch (Exception e)
            {
                throw new Exception(Locale.err_deleteWO, e);
            }
            return returnValue;
        }

        /// <summary>
        /// Delegates to the ID overload, so deleting by object also runs the full child cleanup.
        /// </summary>
        public override int Delete<Equipment>(Equipment eq)
        {
            return this.Delete<Equipment>(eq.ID);
        }

        /// <summary>
        /// Writes the whole equipment graph: components, list links, PM templates, list-template
        /// membership, work history, warranties, user-defined fields, and finally the equipment
        /// row. It returns the base InsertOrReplace result, or 0 when eq is null or any step
        /// throws; in that case the transaction is rolled back and the exception is not passed on.
        /// </summary>
        public long InsertOrReplace(FacilityManager.Models.Equipment eq)
        {
            long returnValue;
            try
            {
                if (eq != null)
                {
                    // Each component gets its parent's name and today's date as LastPulled before
                    // being saved. Components are saved as Equipment rows, so GetEquipment later
                    // finds them by ParentEquipmentId.
                    if (eq.Components != null && eq.Components.Count > 0)
                    {
                        eq.Components.ForEach((comp) => {
                            comp.ParentEquipmentName = eq.Name;
                            comp.LastPulled = DateTime.Today;
                        });
                        base.InsertOrReplaceAll(eq.Components);
                    }
                    if (eq.EquipmentListXrefs != null && eq.EquipmentListXrefs.Count > 0)
                    {
                        base.InsertOrReplaceAll(eq.EquipmentListXrefs);
                    }
                    if (eq.PMTemplates != null && eq.PMTemplates.Count > 0)
                    {
                        base.InsertOrReplaceAll(eq.PMTemplates);
                    }
                        // Membership in equipment-list templates is kept as an ID list on each
                        // template, serialized with "^". The stored template's list is loaded
                        // first so IDs added by other equipment survive. For example, a stored
                        // list of 5 and 9 with eq.ID 14 becomes "5^9^14".
                        if (eq.EquipmentListPMTemplates != null && eq.EquipmentListPMTemplates.Count > 0)
                        {
                            foreach(var pmt in eq.EquipmentListPMTemplates)
                            {
                                var existingTemplate = base.Table<PMTemplate>().Where(template => template.ID == pmt.ID).FirstOrDefault();
                                if(existingTemplate != null)
                                {
                                    pmt.EquipmentFromEquipmentListIds = existingTemplate.EquipmentFromEquipmentListIds;
                                }
                                if(!pmt.EquipmentFromEquipmentListIds.Contains(eq.ID))
                                {
                                    pmt.EquipmentFromEquipmentListIds.Add(eq.ID);
                                    pmt.EquipmentFromEquipmentListIdsSerialized = string.Join("^", pmt.EquipmentFromEquipmentListIds);
                                }
                                base.InsertOrReplace(pmt);
                            }
                        }
                        else
                        {
                            var currentTemplates = base.Table<PMTemplate>()
                            .Where(template => !string.IsNullOrWhiteSpace(template.EquipmentFromEquipmentListIdsSerialized) && template.EquipmentFromEquipmentListIds.Contains(eq.ID)).ToList();
                                
                            if(currentTemplates?.Count > 0)
                            {
                                foreach(var template in currentTemplates)
                                {
                                    template.EquipmentFromEquipmentListIds.Remove(eq.Id);
                                    template.EquipmentFromEquipmentListIdsSerialized = string.Join("^", template.EquipmentFromEquipmentListIds);
                                    base.InsertOrReplace(template);
                                }
                            }
                        }

                    // The three history lists are merged into one table and told apart by
                    // ObjectType. The local branch of GetEquipment splits them again on the same
                    // three values.
                    var eqWorkItems = new List<EquipmentWorkHistoryItem>();
                    if (eq.TaskHistory != null && eq.TaskHistory.Count > 0)
                    {
                        eq.TaskHistory.ForEach((whi) => { whi.ObjectType = PointerTypeEnum.PM; });
                        eqWorkItems.AddRange(eq.TaskHistory);
                    }
                    if (eq.WorkOrderHistory != null && eq.WorkOrderHistory.Count > 0)
                    {
                        eq.WorkOrderHistory.ForEach((whi) => { whi.ObjectType = PointerTypeEnum.WorkOrder; });
                        eqWorkItems.AddRange(eq.WorkOrderHistory);
                    }
                    if (eq.InspectionHistory != null && eq.InspectionHistory.Count > 0)
                    {
                        eq.InspectionHistory.ForEach((whi) => { whi.ObjectType = PointerTypeEnum.CommInspection; });
                        eqWorkItems.AddRange(eq.InspectionHistory);
                    }
                    // History is replaced as a whole. All old rows for this equipment are deleted
                    // before the new ones are inserted, so items missing from the new lists do not
                    // linger. If all three lists are empty, nothing is deleted.
                    if (eqWorkItems.Count > 0)
                    {
                        eqWorkItems.ForEach((whi) => { whi.EquipmentId = eq.ID; });
                        base.Execute($"DELETE FROM {nameof(EquipmentWorkHistoryItem)} WHERE {nameof(EquipmentWorkHistoryItem.EquipmentId)} = {eq.ID}");
                        InsertAll(eqWorkItems, true);
                    }
                    if (eq.Warranties != null && eq.Warranties.Count > 0)
                    {
                        base.InsertOrReplaceAll(eq.Warranties);
                    }
                    // Copies list positions 0 to 7 into UDF1 to UDF8. Extra entries beyond the
                    // eighth are ignored, and a shorter list leaves the remaining UDF properties
                    // unchanged.
                    if(eq.UserDefinedFields != null && eq.UserDefinedFields.Count > 0)
                    {
                        for (int i = 0; i < eq.UserDefinedFields.Count; i++)
                        {
                            switch (i)
                            {
                                case 0:
                                    {
                                        eq.UDF1 = eq.UserDefinedFields[i];
                                        break;
                                    }
                                case 1:
                                    {
                                        eq.UDF2 = eq.UserDefinedFields[i];
                                        break;
                                    }
                                case 2:
                                    {
                                        eq.UDF3 = eq.UserDefinedFields[i];
                                        break;
                                    }
                                case 3:
                                    {
                                        eq.UDF4 = eq.UserDefinedFields[i];
                                        break;
                                    }
                                case 4:
                                    {
                                        eq.UDF5 = eq.UserDefinedFields[i];
                                        break;
                                    }
                                case 5:
                                    {
                                        eq.UDF6 = eq.UserDefinedFields[i];
                                        break;
                                    }
                                case 6:
                                    {
                                        eq.UDF7 = eq.UserDefinedFields[i];
                                        break;
                                    }
                                case 7:
                                    {
                                        eq.UDF8 = eq.UserDefinedFields[i];
                                        break;
                                    }
                            }
                        }
                    }
                    // The equipment row is written last, after its child rows.
                    returnValue = base.InsertOrReplace(eq);
                }
                else
                {
                    returnValue = 0L;
                }
            }
            catch (Exception e)
            {
                returnValue = 0L;
                base.Rollback();
            }

            return returnValue;
        }

        /// <summary>
        /// Builds the SQL by interpolation. For propId 12 with ignoreComponents true the query is
        /// "SELECT COUNT(*) FROM Equipment WHERE PropertyId = 12 AND ParentEquipmentId == 0", so
        /// only top-level equipment is counted. Passing false counts components too.
        /// </summary>
        public int GetEquipmentCount(long propId, bool ignoreComponents = true)
        {
            var count = talrarelBaseDAL.Database.ExecuteScalar<int>($"SELECT COUNT(*) FROM {nameof(Equipment)} WHERE {nameof(Equipment.PropertyId)} = {propId} {(ignoreComponents ? $"AND {nameof(Equipment.ParentEquipmentId)} == 0" : "")}");
            return count;
        }

        /// <summary>
        /// Returns the local copy when it is fully pulled and fresher than Equipment.STALE_TIME,
        /// unless ignoreLocal forces a download. A successful download is saved as fully pulled and
        /// has its attachments fetched from the server. If the server reports failure, the possibly
        /// stale local copy is returned with an error message. If the device is offline, only the
        /// error is set. An exception returns the local row with Success false.
        /// </summary>
        public async Task<DALResponse<Equipment>> GetEquipment(long id, bool ignoreLocal = false)
        {
            var response = new DALResponse<Equipment>();
            try
            {
                var eq = base.Table<Equipment>().FirstOrDefault(eqpmnt => eqpmnt.ID == id);
                // The refetch happens when no local row exists, when the row came from a list pull
                // (FullPulled false), when the days since LastPulled reach STALE_TIME, or when the
                // caller sets ignoreLocal.
                if ((eq == null || !eq.FullPulled || DateTime.Today.Subtract(eq.LastPulled) >= Equipment.STALE_TIME) || ignoreLocal)
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        var dict = new Dictionary<string, string>();
                        dict.Add("equipmentId", id.ToString());
                        var svr = new EquipmentService(id, dict);
                        var eqResponse = await svr.SendWebRequestAsync();
                        response.Success = eqResponse.IsSuccess;
                        // A 401 only sets AuthenticationRequired. Success has already been copied
                        // from the response and no Item is set, so the caller can prompt for
                        // login.
                        if (eqResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            response.AuthenticationRequired = true;
                        }
                        else if (eqResponse.IsSuccess)
                        {
                            // The server copy is marked fully pulled and dated today before
                            // saving. Without this, the next call would download it again.
                            eqResponse.Response.LastPulled = DateTime.Today;
                            eqResponse.Response.FullPulled = true;
                            InsertOrReplace(eqResponse.Response);
                            // Attachment failures other than authentication do not fail the
                            // equipment request; the item is simply returned without attachments.
                            var attachmentsResponse = await this.GetEquipmentAttachments(eqResponse.Response, true);
                            if (attachmentsResponse.AuthenticationRequired)
                            {
                                response.AuthenticationRequired = true;
                            }
                            else if (attachmentsResponse.Success)
                            {
                                eqResponse.Response.Attachments = attachmentsResponse.Item;
                            }
                            response.Item = eqResponse.Response;
                        }
                        else
                        {
                            response.Item = eq;
                            response.ErrorMessage = Locale.err_downloadEQ;
                        }
                    }
                    else
                    {
                        response.Success = false;
                        response.ErrorMessage = Locale.err_connReq;
                    }
                }
                else
                {
                    // Rebuilds the nested collections that InsertOrReplace flattened. Components
                    // are found by parent ID, and history rows are split by ObjectType into task,
                    // work order and inspection history.
                    eq.Components = base.Table<Equipment>().Where(eqpmnt => eqpmnt.ParentEquipmentId == eq.ID).ToList();
                    eq.EquipmentListXrefs = base.Table<EquipmentListXref>().Where(xref => xref.EquipmentId == eq.ID).ToList();
                    eq.TaskHistory = base.Table<EquipmentWorkHistoryItem>().Where(whi => whi.EquipmentId == id && whi.ObjectType == PointerTypeEnum.PM).ToList();
                    eq.WorkOrderHistory = base.Table<EquipmentWorkHistoryItem>().Where(whi => whi.EquipmentId == id && whi.ObjectType == PointerTypeEnum.WorkOrder).ToList();
                    eq.InspectionHistory = base.Table<EquipmentWorkHistoryItem>().Where(whi => whi.EquipmentId == id && whi.ObjectType == PointerTypeEnum.CommInspection).ToList();
                    // A PM template applies to this equipment when its EquipmentId,
                    // EquipmentTemplateId or EquipmentTypeId matches. List templates are those
                    // whose serialized membership contains this equipment's ID.
                    var allTemplates = base.Table<PMTemplate>().ToList();
                    var allEqListTemplates = allTemplates.Where(pmt => !string.IsNullOrWhiteSpace(pmt.EquipmentFromEquipmentListIdsSerialized)).ToList();
                    eq.PMTemplates = allTemplates.Where(pmTemplate => pmTemplate.EquipmentId == eq.ID || pmTemplate.EquipmentTemplateId == eq.EquipmentTemplateId || pmTemplate.EquipmentTypeId == eq.EquipmentTypeId).ToList();
                    eq.EquipmentListPMTemplates = allEqListTemplates.Where(template => !string.IsNullOrWhiteSpace(template.EquipmentFromEquipmentListIdsSerialized) && template.EquipmentFromEquipmentListIds != null && template.EquipmentFromEquipmentListIds.Contains(eq.ID)).ToList();
                    eq.Warranties = base.Table<Warranty>().Where(warranty => warranty.EquipmentId == eq.ID).ToList();
                    // Rebuilds the eight-entry list in the same order that InsertOrReplace reads
                    // it back into UDF1 to UDF8.
                    eq.UserDefinedFields = new List<string>() { eq.UDF1, eq.UDF2, eq.UDF3, eq.UDF4, eq.UDF5, eq.UDF6, eq.UDF7, eq.UDF8 };
                    // The local read also takes its attachments from local storage, because
                    // ignoreLocal is left false.
                    var attachmentsResponse = await this.GetEquipmentAttachments(eq);
                    if (attachmentsResponse.AuthenticationRequired)
                    {
                        response.AuthenticationRequired = true;
                    }
                    else if (attachmentsResponse.Success)
                    {
                        eq.Attachments = attachmentsResponse.Item;
                    }
                    var eqTemplateIds = eq.EquipmentListXrefs.Select(xref => xref.EquipmentListId);
                    var templates = base.Table<Equipment>().Where(eqpmnt => eqTemplateIds.Contains(eqpmnt.ID))
                                    .GroupJoin(base.Table<PMTemplate>(), eqpmnt => eqpmnt.EquipmentTemplateId, pmt => pmt.EquipmentTemplateId,
                                               (eqpmnt, pmts) => { eq.EquipmentListPMTemplates = pmts.ToList(); return eqpmnt; });
                    response.Item = eq;
                    response.Success = true;
                }
                return response;
            }
            catch (Exception e)
            {
                response.Item = base.Table<Equipment>().FirstOrDefault(eqpmnt => eqpmnt.ID == id);
                response.Success = false;
                response.ErrorMessage = Locale.err_downloadEQ;
                return response;
            }
        }

        /// <summary>
        /// Runs the table query on a background task. When eqTypes is empty, the equipment type
        /// filter is dropped and every equipment of the property is returned. ignoreComponents
        /// keeps only rows whose ParentEquipmentId is 0. eqTypes must not be null, because its
        /// Count is read.
        /// </summary>
        public async Task<List<Equipment>> GetEquipmentListLocal(long propId, List<long> eqTypes, bool ignoreComponents = true)
        {
            var local = await Task.Factory.StartNew(() =>
            {
                if (eqTypes.Count > 0)
                {
                    return base.Table<Equipment>().Where(eq => eq.PropertyId == propId &&
                                                              (!ignoreComponents || eq.ParentEquipmentId == 0) &&
                                                              eqTypes.Contains(eq.EquipmentTypeId)).ToList();
                }
                else
                {
                    return base.Table<Equipment>().Where(eq => eq.PropertyId == propId &&
                                                              (!ignoreComponents || eq.ParentEquipmentId == 0)).ToList();
                }
            });
            return local;
        }

        /// <summary>
        /// Downloads the property's equipment list, optionally filtered by types joined with "^".
        /// Each item is saved and returned. On a server error, when offline, or on an exception,
        /// the local list is returned instead, together with an error message.
        /// </summary>
        public async Task<DALResponse<List<Equipment>>> GetEquipmentListServer(long propId, List<long> eqTypes, bool ignoreComponents = true)
        {
            var response = new DALResponse<List<Equipment>>();
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var dict = new Dictionary<string, string>();
                    dict.Add("properties", propId.ToString());
                    if (eqTypes != null && eqTypes.Count > 0)
                    {
                        dict.Add("equipmentTypes", string.Join("^", eqTypes));
                    }
                    // Components are only in the response when asked for. The default header
                    // fields are extended with "components" and sent comma-separated.
                    if (!ignoreComponents)
                    {
                        var fields = new List<string>(Equipment.HeaderFields);
                        fields.Add("components");
                        dict.Add("fields", string.Join(",", fields));
                    }
                    var svr = new EquipmentListService(dict);
                    var eqResponse = await svr.SendWebRequestAsync();
                    response.Success = eqResponse.IsSuccess;
                    if (eqResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        response.AuthenticationRequired = true;
                    }
                    else if (eqResponse.IsSuccess)
                    {
                        var eqs = new List<Equipment>();
                        foreach (var eq in eqResponse.Response)
                        {
                            // List results are saved with FullPulled false, so a later
                            // GetEquipment call on one of them downloads its full details.
                            eq.LastPulled = DateTime.Today;
                            eq.FullPulled = false;
                            InsertOrReplace(eq);
                            eqs.Add(eq);
                            // Components are added to the returned list right after their parent,
                            // as a flat list. They are also stored as Equipment rows by
                            // InsertOrReplace.
                            if (!ignoreComponents && eq.Components != null && eq.Components.Count > 0)
                            {
                                eqs.AddRange(eq.Components);
                            }
                        }
                        response.Item = eqs;
                    }
                    else
                    {
                        response.Item = await this.GetEquipmentListLocal(propId, eqTypes, ignoreComponents);
                        response.ErrorMessage = eqResponse.ErrorMessage;
                    }
                }
                else
                {
                    response.Success = false;
                    response.Item = await this.GetEquipmentListLocal(propId, eqTypes, ignoreComponents);
                    response.ErrorMessage = Locale.err_connReq;
                }
                return response;
            }
            catch (Exception e)
            {
                response.Item = await this.GetEquipmentListLocal(propId, eqTypes, ignoreComponents);
                response.Success = false;
                response.ErrorMessage = e.Message;
                return response;
            }
        }

        /// <summary>
        /// The server is contacted only when the device is online and ignoreLocal is true;
        /// otherwise the cached types are returned. Whenever the server cannot be used, any
        /// non-empty cached list counts as success. Only an empty cache produces a failure with an
        /// error message.
        /// </summary>
        public async Task<DALResponse<List<EquipmentType>>> GetEquipmentTypes(bool ignoreLocal = false)
        {
            var response = new DALResponse<List<EquipmentType>>();
            if (CrossConnectivity.Current.IsConnected & ignoreLocal)
            {
                try
                {
                    var svr = new EquipmentTypeService();
                    var typesResponse = await svr.SendWebRequestAsync();
                    response.Success = typesResponse.IsSuccess;
                    if (typesResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        response.AuthenticationRequired = true;
                    }
                    else if (typesResponse.IsSuccess)
                    {
                        response.Item = typesResponse.Response;
                        // Server types replace or add cached rows. Cached types that the server no
                        // longer returns are not removed.
                        InsertOrReplaceAll(typesResponse.Response);
                    }
                    else
                    {
                        var item = base.Table<EquipmentType>().ToList();
                        if (item.Count() > 0)
                        {
                            response.Item = item;
                            response.Success = true;
                        }
                        else
                        {
                            response.Success = false;
                            response.ErrorMessage = typesResponse.ErrorMessage;
                        }
                    }
                }
                catch (Exception e)
                {
                    var item = base.Table<EquipmentType>().ToList();
                    if (item.Count() > 0)
                    {
                        response.Item = item;
                        response.Success = true;
                    }
                    else
                    {
                        response.Success = false;
                        response.ErrorMessage = e.Message;
                    }
                }
            }
            else
            {
                var item = base.Table<EquipmentType>().ToList();
                if (item.Count() > 0)
                {
                    response.Item = item;
                    response.Success = true;
                }
                else
                {
                    response.Success = false;
                    response.ErrorMessage = Locale.err_connReq;
                }
            }
            return response;
        }

        /// <summary>
        /// When online with ignoreLocal set, it makes two requests: one for the equipment's own
        /// attachments and one for its template's (EquipmentTemplateId). Both are cached locally.
        /// The final Success, Item and ErrorMessage come from the second request, so the first
        /// batch is only returned if the template request also succeeds.
        /// </summary>
        public async Task<DALResponse<List<Attachment>>> GetEquipmentAttachments(Equipment eq, bool ignoreLocal = false)
        {
            var response = new DALResponse<List<Attachment>>();
            var attachments = new List<Attachment>();

            if (CrossConnectivity.Current.IsConnected && ignoreLocal)
            {
                var eqAttachmentsServer = new GetEquipmentAttachmentsService(eq.ID);
                var eqAttachResponse = await eqAttachmentsServer.SendWebRequestAsync();
                response.Success = eqAttachResponse.IsSuccess;
                if (eqAttachResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                }
                else if (response.Success)
                {
                    InsertOrReplaceAll(eqAttachResponse.Response);
                    attachments.AddRange(eqAttachResponse.Response);
                }
                else
                {
                    response.Item = null;
                    response.ErrorMessage = eqAttachResponse.ErrorMessage;
                }

                // The same response object is reused, so this request's result overwrites Success
                // from the first one.
                var eqTemplateAttachmentsServer = new GetEquipmentAttachmentsService(eq.EquipmentTemplateId);
                eqAttachResponse = await eqTemplateAttachmentsServer.SendWebRequestAsync();
                response.Success = eqAttachResponse.IsSuccess;
                if (eqAttachResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                }
                else if (response.Success)
                {
                    InsertOrReplaceAll(eqAttachResponse.Response);
                    attachments.AddRange(eqAttachResponse.Response);
                    response.Item = attachments;
                }
                else
                {
                    response.Item = null;
                    response.ErrorMessage = eqAttachResponse.ErrorMessage;
                }
            }
            else
            {
                var attachmentDAL = new AttachmentDAL();
                attachments.AddRange(attachmentDAL.GetAttachments(PointerTypeEnum.Equipment, eq.ID));
                attachments.AddRange(attachmentDAL.GetAttachments(PointerTypeEnum.Equipment, eq.EquipmentTemplateId));
                response.Success = true;
                response.Item = attachments;
            }
            return response;
        }

        /// <summary>
        /// Returns every stored UDF option whose UDFElement contains "EquipmentUDF" as a substring,
        /// so the match is case-sensitive and not exact.
        /// </summary>
        public List<UDFOption> GetEquipmentUDFSetup()
        {
            return base.Table<UDFOption>().Where(udf => udf.UDFElement.Contains("EquipmentUDF")).ToList();
        }

        /// <summary>
        /// Looks for an exact, case-sensitive name match and returns the first one found, or null
        /// when nothing matches.
        /// </summary>
        public Equipment GetEquipmentByName(string name)
        {
            Equipment equipment = null;
            var allEqs = this.Table<Equipment>();
            if (allEqs != null)
            {
                equipment = allEqs.FirstOrDefault(eq => eq.Name == name);
            }
            return equipment;
        }
    }
}
