/*
 * Keeps a local SQLite table of attachments in step with a web service, each row pointing at a
 * parent object through ObjectType and ObjectId. A row with an ID of zero or below exists only on
 * the device, while a positive ID means the server has it; IsModified marks rows still waiting to
 * be sent. Saving uploads when the parent has a server ID and the device is online, and otherwise
 * stores the row as modified for a later sync, where the server's returned copy replaces the local
 * one. Downloads fill in Data and cache it unmodified, and the reference updates re-point
 * attachments when a parent object gets a new ID.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Linq;
using TALRAREL.Mobile.BaseData;
using FacilityManager.WebAPI;
using FacilityManager.Models;
using FacilityManager.LocalizationResources;
using FacilityManager.Utils;
using System.Collections.Generic;

using SQLite;
using TALRAREL.Mobile.Models;
using Attachment = FacilityManager.Models.Attachment;

namespace FacilityManager.DAL
{
    public class AttachmentDAL : talrarelBaseDAL
    {
        /// <summary>
        /// Registers the Attachment table with the base data layer so the queries below have a
        /// table to run against.
        /// </summary>
        protected override void CreateTables()
        {
            CreateTable<Attachment>();
        }

        /// <summary>
        /// Hands out local-only IDs below every negative ID already stored, so new unposted rows
        /// never collide: with stored IDs -1 and -3 the minimum of ID - 1 is -4, and with no
        /// negative rows the result is -1.
        /// </summary>
        public long GetNewAttachmentID()
        {
            List<Attachment> items = Table<Attachment>().Where(a => a.ID < 0).ToList();

            if (items != null && items.Count > 0)
                return items.Min(a => a.ID - 1);
            else
                return -1;
        }


        #region Deletion
        
        /// <summary>
        /// Only rows with a positive ID exist on the server, so only those cost a web call. The
        /// local row is removed when that call succeeds or when no call was needed. Any exception
        /// gives false and leaves the local row in place.
        /// </summary>
        public async Task<bool> DeleteAttachment(Attachment attachment)
        {
            try
            {
                bool webSuccess = true;
                if (attachment.ID > 0)
                {
                    webSuccess = (await new DeleteAttachmentService(attachment).SendWebRequestAsync(attachment)).IsSuccess;
                }
                if (webSuccess)
                    Delete(attachment);

                return webSuccess;
            }
            catch
            {
                return false;
            }
        }

        public void DeleteAttachments(PointerTypeEnum type, bool fullDelete = false)
        {
            try
            {
                // Without fullDelete, rows with IsModified set survive, so changes not yet sent to
                // the server are kept.
                if (fullDelete)
                    Execute("DELETE FROM Attachment WHERE ObjectType = " + (int)type + " ");
                else
                    Execute("DELETE FROM Attachment WHERE ObjectType = " + (int)type + " AND IsModified = 0 ");
            }
            catch (Exception e)
            {
                throw new Exception(Locale.err_deleteAttachments, e);
            }
        }
        /// <summary>
        /// Same rule as the overload above, narrowed to one parent object.
        /// </summary>
        public void DeleteAttachments(PointerTypeEnum type, long objectId, bool fullDelete = false)
        {
            try
            {
                if (fullDelete)
                    Execute("DELETE FROM Attachment WHERE ObjectType = " + (int)type + " AND ObjectId = " + objectId + " ");
                else
                    Execute("DELETE FROM Attachment WHERE ObjectType = " + (int)type + " AND ObjectId = " + objectId + " AND IsModified = 0 ");
            }
            catch (Exception e)
            {
                throw new Exception(Locale.err_deleteAttachments, e);
            }
        }
        public void DeleteAttachments(PointerTypeEnum type, List<long> objectIds, bool fullDelete = false)
        {
            try
            {
                // An empty list returns before building the query, since "IN ()" is not valid SQL.
                if (objectIds == null || objectIds.Count == 0)
                    return;

                if (fullDelete)
                    Execute("DELETE FROM Attachment WHERE ObjectType = " + (int)type + " AND ObjectId IN (" + string.Join(",", objectIds) + ")");
                else
                    Execute("DELETE FROM Attachment WHERE ObjectType = " + (int)type + " AND ObjectId IN (" + string.Join(",", objectIds) + ") AND IsModified = 0");
            }
            catch (Exception e)
            {
                throw new Exception(Locale.err_deleteAttachments, e);
            }
        }
        /// <summary>
        /// Removes every local-only row (ID of zero or below) for this ObjectId, whatever its
        /// ObjectType and whether or not it is modified.
        /// </summary>
        public void DeleteUsedUnpostedAttachments(long objectId)
        {
            try
            {
                Execute("DELETE FROM Attachment WHERE ObjectId = " + objectId + " AND ID <= 0 ");
            }
            catch (Exception e)
            {
                throw new Exception(Locale.err_deleteAttachments, e);
            }
        }
        #endregion

        #region Attachment Retrieval
        /// <summary>
        /// Looks the row up by primary key; any exception, such as no matching row, comes back as
        /// null.
        /// </summary>
        public Attachment GetAttachment(long attachmentId)
        {
            try
            {
                return Load<Attachment>(attachmentId);
            }
            catch
            {
                return null;
            }
        }
        public Attachment GetUnpostedAttachment(string fileName)
        {
            try
            {
                // Matches only local-only rows (ID of zero or below), so an attachment already
                // posted under the same file name is not returned; a null fileName throws here and
                // is turned into null by the catch.
                return Table<Attachment>().FirstOrDefault(a => (fileName.Equals(a.FileName) && a.ID <= 0));
            }
            catch
            {
                return null;
            }
        }
        public int GetAttachmentCount(PointerTypeEnum type, long objectId, AttachmentTypeEnum aType = AttachmentTypeEnum.Any)
        {
            List<Attachment> attachments = Table<Attachment>().Where(a => a.ObjectType == type && a.ObjectId == objectId).ToList();
            // The file-name classification runs on the list already loaded from the table, not
            // inside the table query.
            if (aType != AttachmentTypeEnum.Any)
                return attachments.Where(a => DataFormat.GetAttachmentTypeFromFilename(a.FileName) == aType).ToList().Count();
            return attachments.Count();
        }
        public List<Attachment> GetDirtyAttachments()
        {
            // Rows saved through SaveAttachmentLocal with the default modified flag land here
            // until an upload or update clears it.
            return Table<Attachment>().Where(a => a.IsModified).ToList();
        }
        public List<Attachment> GetAttachments(PointerTypeEnum type, long objectId)
        {
            return Table<Attachment>().Where(a => a.ObjectType == type && a.ObjectId == objectId).ToList();
        }
        public List<Attachment> GetDirtyAttachmentsForObject(PointerTypeEnum type, long objectId)
        {
            return Table<Attachment>().Where(a => a.ObjectType == type && a.ObjectId == objectId && a.IsModified).ToList();
        }
        public List<long> GetDirtyObjectIDsOfTypeWithDirtyAttachments(PointerTypeEnum type)
        {
            // Gives one ObjectId per row with a negative ID, so a parent with two unposted
            // attachments appears twice in the list.
            return Table<Attachment>().Where(a => a.ObjectType == type && a.ID < 0).Select(a => a.ObjectId).ToList();
        }
        /// <summary>
        /// Fetches the thumbnail bytes for photoId and returns them as a base64 string in Item.
        /// Offline returns at once with a no-connection message, a 401 sets AuthenticationRequired
        /// for the caller to handle, and other failures prefix the service message with a localized
        /// text. Nothing is written to the local table.
        /// </summary>
        public async Task<DALResponse<string>> GetAttachmentThumbnailData(long photoId)
        {
            DALResponse<string> response = new DALResponse<string>();

            try
            {
                if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    response.ErrorMessage = Locale.err_downloadNoConn;
                    return response;
                }

                ThumbnailImageDataService service = new ThumbnailImageDataService(photoId, null);

                var svcResponse = await service.SendWebRequestAsync();
                if (svcResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                }
                else if (!svcResponse.IsSuccess)
                {
                    response.ErrorMessage = Locale.err_downloadAttachment + ": " + svcResponse.ErrorMessage;
                }
                else
                {
                    response.Item = Convert.ToBase64String(svcResponse.Response);
                }

                return response;
            }
            catch (Exception e)
            {
                // A fresh response replaces the old one, so only the exception message is
                // reported.
                response = new DALResponse<string>() { ErrorMessage = e.Message };
                return response;
            }
            finally
            {
                // Runs on every exit path, including the early offline return.
                Plugin.Connectivity.CrossConnectivity.Dispose();
            }

        }

        /// <summary>
        /// Downloads the full file for an attachment, stores it base64-encoded in Data and caches
        /// the row locally with IsModified false, so the download is not taken for a pending
        /// change. The same attachment object is changed and returned in Item; Success is set only
        /// on that path.
        /// </summary>
        public async Task<DALResponse<Attachment>> GetAttachmentData(Attachment attachment)
        {
            DALResponse<Attachment> dalResponse = new DALResponse<Attachment>();

            try
            {
                if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    dalResponse.ErrorMessage = Locale.err_downloadNoConn;
                    return dalResponse;
                }

                AttachmentDataService service = new AttachmentDataService(attachment);

                var response = await service.SendWebRequestAsync();
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    dalResponse.AuthenticationRequired = true;
                }
                else if (!response.IsSuccess)
                {
                    dalResponse.ErrorMessage = Locale.err_downloadAttachment + ": " + response.ErrorMessage;
                }
                else
                {
                    attachment.Data = Convert.ToBase64String((byte[])response.Response);
                    SaveAttachmentLocal(attachment, false);
                    dalResponse.Item = attachment;
                    dalResponse.Success = true;
                }

                return dalResponse;
            }
            catch (Exception e)
            {
                dalResponse.ErrorMessage = e.Message;
                return dalResponse;
            }
            finally
            {
                Plugin.Connectivity.CrossConnectivity.Dispose();
            }
        }
        #endregion

        #region Saving/Uploading


        /// <summary>
        /// Uploads when possible and otherwise keeps the attachment locally as modified, so a later
        /// sync can send it. Example: local row -2 uploaded and returned by the server as 57 leaves
        /// row 57 stored unmodified and row -2 deleted.
        /// </summary>
        public async Task<DALResponse<Attachment>> SaveAttachment(Attachment attachment)
        {
            DALResponse<Attachment> attResponse = new DALResponse<Attachment>();
            attResponse.Item = attachment;

            try
            {
                // A parent ObjectId of zero or below has no server record yet, so the attachment
                // waits locally just as it does when offline.
                if (attachment.ObjectId > 0 && Plugin.Connectivity.CrossConnectivity.Current.IsConnected) //send to server
                {
                    UploadAttachmentService service = new UploadAttachmentService();
                    var response = await service.SendWebRequestAsync(attachment);
                    attResponse.Success = response.IsSuccess;
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        attResponse.AuthenticationRequired = true; //will get handled through login
                        // Stored as modified so the upload can be retried after login.
                        SaveAttachmentLocal(attResponse.Item);
                    }
                    else if (response.IsSuccess)
                    {
                        attResponse.Item = response.Response;
                        // Data is carried over from the local copy onto the object the server
                        // returned before it is cached.
                        attResponse.Item.Data = attachment.Data;
                        SaveAttachmentLocal(attResponse.Item, false);
                        // When the server assigns a new ID the old row must go, or the table would
                        // hold the file twice; for a negative old ID DeleteAttachment only removes
                        // the local row.
                        if (attachment.ID != attResponse.Item.ID)
                            await DeleteAttachment(attachment);
                    }
                    else
                    {
                        attResponse.ErrorMessage = response.ErrorMessage;
                        SaveAttachmentLocal(attResponse.Item);
                    }
                }
                else //save locally and it will get sent when we sync
                {
                    SaveAttachmentLocal(attachment);
                    attResponse.Success = true;
                }
            }
            catch (Exception e)
            {
                // On an exception Item is cleared, so callers cannot tell which copy, if any, was
                // stored.
                attResponse.Item = null;
                attResponse.ErrorMessage = e.Message;
            }
            finally
            {
                Plugin.Connectivity.CrossConnectivity.Dispose();
            }

            return attResponse;
        }
        public void SaveDocument(Attachment document)
        {
            try
            {
                // Inserts only when no row has this ID, so an existing row, including one with
                // local changes, is left as it is.
                if (Table<Attachment>().Where(a => a.ID == document.ID).FirstOrDefault() == null)
                    InsertOrReplace(document);
            }
            catch (Exception e)
            {
                throw new Exception(Locale.err_saveDoc, e);
            }
        }
        /// <summary>
        /// The default of true marks the row for upload, as GetDirtyAttachments reads IsModified;
        /// pass false when the row already matches the server.
        /// </summary>
        public void SaveAttachmentLocal(Attachment attachment, bool modified = true)
        {
            try
            {
                attachment.IsModified = modified;
                InsertOrReplace(attachment);
            }
            catch (Exception)
            {
                //swallowing errors...
            }
        }

        /// <summary>
        /// Like the online branch of SaveAttachment, but with no connectivity check and no local
        /// fallback: on failure nothing is written. On success the server's copy, with the local
        /// Data, is stored as returned, and then the attachment passed in is deleted through
        /// DeleteAttachment.
        /// </summary>
        public async Task<DALResponse<Attachment>> UploadAttachment(Attachment attachment)
        {
            DALResponse<Attachment> response = new DALResponse<Attachment>();

            try
            {
                UploadAttachmentService service = new UploadAttachmentService();
                var svcResponse = await service.SendWebRequestAsync(attachment);
                response.Success = svcResponse.IsSuccess;
                if (svcResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true; //will get handled through login
                }
                else if (svcResponse.IsSuccess)
                {
                    response.Item = svcResponse.Response;
                    response.Item.Data = attachment.Data;

                    InsertOrReplace(response.Item);

                    await DeleteAttachment(attachment);
                }
                else
                {
                    response.ErrorMessage = svcResponse.ErrorMessage;
                }
            }
            catch (Exception e)
            {
                response.ErrorMessage = e.Message;
            }
            return response;
        }

        /// <summary>
        /// Sends changes for an attachment the server already has; only on success is the local
        /// copy saved with IsModified false, which takes it off the pending list.
        /// </summary>
        public async Task<DALResponse<Attachment>> UpdateAttachmentOnServer(Attachment attachment)
        {
            DALResponse<Attachment> response = new DALResponse<Attachment>();

            try
            {
                UpdateAttachmentService service = new UpdateAttachmentService();
                var svcResponse = await service.SendWebRequestAsync(attachment);
                response.Success = svcResponse.IsSuccess;
                if (svcResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true; //will get handled through login
                }
                else if (!svcResponse.IsSuccess)
                {
                    response.ErrorMessage = svcResponse.ErrorMessage;
                }
                else
                    SaveAttachmentLocal(attachment, false);
            }
            catch (Exception e)
            {
                response.ErrorMessage = e.Message;
            }

            return response;
        }
        #endregion

        #region Object Reference Updates
        /// <summary>
        /// Re-points all attachments of one parent type from oldId to newId: with oldId -5 and
        /// newId 120, every row of that type with ObjectId -5 ends up with 120.
        /// </summary>
        public void UpdateAttachmentObjectReference(PointerTypeEnum type, long oldId, long newId)
        {
            Execute("UPDATE Attachment SET ObjectId = " + newId + " WHERE ObjectId = " + oldId + " AND ObjectType = " + (int)type);
        }
        /// <summary>
        /// Same update as above with the parent type fixed; the next two methods follow the same
        /// pattern for other types.
        /// </summary>
        public void UpdateAttachmentPMDetailReference(long oldId, long newId)
        {
            Execute("UPDATE Attachment SET ObjectId = " + newId + " WHERE ObjectId = " + oldId + " AND ObjectType = " + (int)PointerTypeEnum.PMDetail);
        }
        public void UpdateAttachmentInspectionDetailReference(long oldId, long newId)
        {
            Execute("UPDATE Attachment SET ObjectId = " + newId + " WHERE ObjectId = " + oldId + " AND ObjectType = " + (int)PointerTypeEnum.CommInspectionDetail);
        }
        public void UpdateAttachmentWorkOrderReference(long oldId, long newId)
        {
            Execute("UPDATE Attachment SET ObjectId = " + newId + " WHERE ObjectId = " + oldId + " AND ObjectType = " + (int)PointerTypeEnum.WorkOrder);
        }
        #endregion

        #region Misc
        /// <summary>
        /// Removes cached template-detail documents that no other inspection still needs. Template
        /// detail IDs are collected from the inspection's details and deduplicated; for example,
        /// details pointing at 3, 3 and 9, where another inspection also uses 9, delete only the
        /// documents of 3. Modified rows are kept, since fullDelete is false.
        /// </summary>
        public void DeleteOrKeepInspectionTemplateDocsOnInspectionDelete(long inspectionId)
        {
            InspectionDAL dal = new InspectionDAL();
            var commInspection = dal.GetInspection(inspectionId);
            var inspTempDetailIDs = commInspection.Details.Where(d => d.CommInspectionTemplateDetailId > 0).Select(d => d.CommInspectionTemplateDetailId).GroupBy(cid => cid).Select(grp => grp.First());
            if (inspTempDetailIDs != null)
            {
                foreach (long inspectionTemplateDetailID in inspTempDetailIDs)
                {
                    if (Table<InspectionDetail>().Where(det => det.CommInspectionId != inspectionId && det.CommInspectionTemplateDetailId == inspectionTemplateDetailID).Count() == 0)
                        DeleteAttachments(PointerTypeEnum.CommInspectionTemplateDetail, inspectionTemplateDetailID, false);
                }
            }
        }

        /// <summary>
        /// Same rule as the inspection method above, applied to PM details and their PM template
        /// details.
        /// </summary>
        public void DeleteOrKeepPMTemplateDocsOnPMDelete(long pmID)
        {
            PMDAL dal = new PMDAL();
            var pm = dal.GetPM(pmID);
            var pmTempDetailIDs = pm.Details.Where(d => d.PMTemplateDetailId > 0).Select(d => d.PMTemplateDetailId).GroupBy(did => did).Select(grp => grp.First());
            if (pmTempDetailIDs != null)
            {
                foreach (long pmTemplateDetailID in pmTempDetailIDs)
                {
                    if (Table<PMDetail>().Where(det => det.PMId != pmID && det.PMTemplateDetailId == pmTemplateDetailID).Count() == 0)
                        DeleteAttachments(PointerTypeEnum.PMTemplateDetail, pmTemplateDetailID, false);
                }
            }
        }
        #endregion
    }
}
