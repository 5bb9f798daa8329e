/*
 * Synchronises the work orders, PMs and inspections kept on the device with the server, and builds
 * task lists from the local store. SyncTasks first posts every dirty record and attachment, then
 * calls GetTasks, which clears the local task tables and reloads them from the server. NewSync and
 * SyncRework post in the same way. They then use SyncPing's lists of IDs and values to delete
 * tasks the server no longer lists, and they fetch only new or changed tasks, one record at a
 * time, through the per-list helpers. The static IsSyncing flag and CTS source are shared by every
 * instance: the flag stops overlapping syncs, and CTS lets CancelSync stop SyncRework's downloads.
 * Progress goes out through MessagingCenter. Failed posts are stored again with their held-back
 * attachments by RestoreFailedPosts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.ViewModels;
using FacilityManager.WebAPI;
using Plugin.Connectivity;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace FacilityManager.DAL
{
    /// <summary>
    /// Instances hold no state of their own. Everything shared lives in the two static members, so
    /// separate instances see the same sync flag and the same cancellation source.
    /// </summary>
    public class FMTasksDAL
    {
        #region Syncing stuffs
        /// <summary>
        /// Message names for Xamarin.Forms MessagingCenter, always sent with this instance as
        /// sender. SYNC_STARTED comes from the list-download helpers as each category begins.
        /// SYNC_FINISHED is sent only from SyncRework's finally block. SYNC_PROGRESS_UPDATE carries
        /// a SyncProgressUpdate from every upload and download step.
        /// </summary>
        public const string SYNC_STARTED = "SyncStarted";
        public const string SYNC_FINISHED = "SyncFinished";
        public const string SYNC_PROGRESS_UPDATE = "SyncProgressUpdate";
        /// <summary>
        /// Static, so every instance shares it. SyncTasks and NewSync answer NotAttempted while it
        /// is true. The finally blocks of SyncTasks and SyncRework clear it, so an exception or an
        /// early return still releases it.
        /// </summary>
        public static bool IsSyncing { get; private set; } = false;

        /// <summary>
        /// Created at the start of each SyncRework run, then disposed and set to null in its
        /// finally block, so it is non-null only while that method runs. The three list-download
        /// helpers read CTS.Token without a null check, so they are only called from inside
        /// SyncRework.
        /// </summary>
        private static CancellationTokenSource CTS { get; set; }

        /// <summary>
        /// Payload of SYNC_PROGRESS_UPDATE messages, and of SYNC_STARTED messages from the download
        /// helpers.
        /// </summary>
        public class SyncProgressUpdate
        {
            /// <summary>
            /// Normally completed count divided by total count. The download phase of both syncs
            /// sends -1 here in place of a fraction, and SYNC_STARTED payloads leave it at its
            /// default of 0.
            /// </summary>
            public double Progress { get; set; }
            /// <summary>
            /// Display text built from a localized string plus a record ID, or a running "n /
            /// total" counter.
            /// </summary>
            public string Message { get; set; }
        }

        /// <summary>
        /// Full sync. It makes sure a setup is stored, posts every dirty inspection, PM and work
        /// order and then the dirty attachments, and calls GetTasks to replace the local task
        /// tables. It then stores the failed posts again. The result is NotAttempted when a sync is
        /// already running and AuthenticationRequired when any server call refuses the session. It
        /// carries the joined error text when any step failed. Otherwise it is Success, with Item
        /// read from the local store through GetTasksLocal.
        /// </summary>
        public async Task<DALResponse<FMTasks>> SyncTasks(TaskFilter filter = null)
        {
            DALResponse<FMTasks> response = new DALResponse<FMTasks>();
            // Checked before the try, so this return skips the finally block and does not clear
            // the flag that the running sync still holds.
            if (FMTasksDAL.IsSyncing)
            {
                response.NotAttempted = true;
                return response;
            }


            try
            {
                // A missing connection returns from inside the try, so the finally block still
                // disposes the connectivity plugin and clears the flag, which is still false at
                // this point.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    response.ErrorMessage = Locale.err_noConn;
                    return response;
                }

                // Fresh DAL instances are created on every run; all local reads and writes in this
                // method go through them.
                WorkOrderDAL woDAL = new WorkOrderDAL();
                PMDAL pmDAL = new PMDAL();
                InspectionDAL inspDAL = new InspectionDAL();
                AttachmentDAL attachmentDAL = new AttachmentDAL();

                // Set inside the try, after the connection check, so every later exit runs the
                // finally block that clears it, including thrown exceptions.
                FMTasksDAL.IsSyncing = true;

                //GCConf Pull
                SetupDAL setupDAL = new SetupDAL();

                // A setup is pulled only when none is stored yet. A refused session returns at
                // once. Any other failure throws, and the catch rethrows it after the finally
                // block has run.
                if (!setupDAL.SetupExists())
                {
                    var setupResponse = await setupDAL.PullSetup();
                    if (setupResponse.AuthenticationRequired)
                    {
                        response.AuthenticationRequired = true;
                        return response;
                    }
                    if (!setupResponse.Success)
                    {
                        throw new Exception(Locale.err_pullSetup);
                    }
                }

                // Records whose post failed are collected here, using the object the DAL returned
                // when it returned one and the local copy otherwise. They are written back only
                // after the download, so the restored copies are stored over whatever GetTasks
                // inserted.
                List<WorkOrder> failedToPostWOs = new List<WorkOrder>();
                List<PM> failedToPostPMs = new List<PM>();
                List<Inspection> failedToPostCIs = new List<Inspection>();
                List<Attachment> unpostedAttachmentsForFailedPosts = new List<Attachment>();
                StringBuilder errorMessages = new StringBuilder();

                //Posting stuffs
                List<WorkOrder> dirtyWOs = woDAL.GetDirtyWorkOrders();

                List<PM> dirtyPMs = pmDAL.GetDirtyPMs();

                List<Inspection> dirtyCIs = inspDAL.GetDirtyInspections();

                List<Attachment> dirtyAttachments = attachmentDAL.GetDirtyAttachments();

                // Denominator of the upload fraction, taken from this first read of the four dirty
                // lists; each loop below iterates a fresh read of its own list. Work orders and
                // posted attachments move currentCount by one. Inspections and PMs move it by one
                // plus their details that have a negative WorkOrderId. For example, an inspection
                // with 4 details, 2 of them at -1, moves currentCount from 0 to 3.
                double totalCount = dirtyCIs.Count + dirtyPMs.Count + dirtyWOs.Count + dirtyAttachments.Count;
                double currentCount = 0;

                // Inspections go first, then PMs, then work orders, and attachments last. An
                // attachment is held back when its parent failed to post, and that check needs all
                // three failure lists to be complete.
                dirtyCIs = inspDAL.GetDirtyInspections();
                if (dirtyCIs != null && dirtyCIs.Count > 0)
                {
                    foreach (var ci in dirtyCIs)
                    {
                        // Progress is sent before the post, so the fraction shows the share
                        // finished before this record. The ID fills the {0} placeholder that is
                        // appended to the localized prefix.
                        MessagingCenter.Send(this, SYNC_PROGRESS_UPDATE, new SyncProgressUpdate { Progress = (currentCount / totalCount), Message = string.Format(Locale.load_uploadInsp + "{0}", ci.ID) });
                        // A refused session ends the whole sync here with AuthenticationRequired
                        // set and no Item. Records posted before it stay posted.
                        var response1 = await inspDAL.PostWholeInspection(ci);
                        if (response1.AuthenticationRequired)
                        {
                            response.AuthenticationRequired = true;
                            return response;
                        }
                        int unpostedDetails = ci.Details.Count(d => d.WorkOrderId < 0);
                        currentCount += 1 + unpostedDetails;
                        if (!response1.Success)
                        {
                            // Each failure adds one line to errorMessages, made of the localized
                            // prefix, the ID, " - " and the DAL's error text. Any such line makes
                            // the sync end without Success.
                            failedToPostCIs.Add(response1.Item == null ? ci : response1.Item);
                            errorMessages.Append(Locale.err_postInsp + ci.ID.ToString() + " - " + response1.ErrorMessage + "\n");
                        }
                    }
                }
                // A fresh read of dirty PMs, taken after the inspection posts have run.
                dirtyPMs = pmDAL.GetDirtyPMs();
                if (dirtyPMs != null && dirtyPMs.Count > 0)
                {
                    foreach (var pm in dirtyPMs)
                    {
                        MessagingCenter.Send(this, SYNC_PROGRESS_UPDATE, new SyncProgressUpdate { Progress = (currentCount / totalCount), Message = string.Format(Locale.load_uploadPM + "{0}", pm.ID) });
                        var response2 = await pmDAL.PostWholePM(pm);
                        if (response2.AuthenticationRequired)
                        {
                            response.AuthenticationRequired = true;
                            return response;
                        }
                        int unpostedDetails = pm.Details.Count(d => d.WorkOrderId < 0);
                        currentCount += 1 + unpostedDetails;
                        if (!response2.Success)
                        {
                            failedToPostPMs.Add(response2.Item == null ? pm : response2.Item);
                            errorMessages.Append(Locale.err_postPM + pm.ID.ToString() + " - " + response2.ErrorMessage + "\n");
                        }
                    }
                }
                // A fresh read of dirty work orders, taken after the inspection and PM posts have
                // run.
                dirtyWOs = woDAL.GetDirtyWorkOrders();
                if (dirtyWOs != null && dirtyWOs.Count > 0)
                {
                    foreach (var wo in dirtyWOs)
                    {
                        MessagingCenter.Send(this, SYNC_PROGRESS_UPDATE, new SyncProgressUpdate { Progress = (currentCount / totalCount), Message = string.Format(Locale.load_uploadWO + "{0}", wo.ID) });
                        var response3 = await woDAL.PostWholeWorkOrder(wo);
                        if (response3.AuthenticationRequired)
                        {
                            response.AuthenticationRequired = true;
                            return response;
                        }
                        // Work orders have no details step, so they advance the counter by exactly
                        // one.
                        currentCount++;
                        if (!response3.Success)
                        {
                            failedToPostWOs.Add(response3.Item == null ? wo : response3.Item);
                            errorMessages.Append(Locale.err_postWO + wo.ID.ToString() + " - " + response3.ErrorMessage + "\n");
                        }
                    }
                }

                // A fresh read of dirty attachments, taken after all three record types have been
                // posted.
                List<Attachment> attachmentsToUpdate = attachmentDAL.GetDirtyAttachments();
                if (attachmentsToUpdate != null && attachmentsToUpdate.Count > 0)
                {
                    // ToDictionary throws ArgumentException if the same ID appears twice. Work
                    // orders are matched by their own ID. PMs and inspections are matched by their
                    // detail IDs, because attachments of those kinds point at a detail.
                    Dictionary<long, long> failedToPostWOIds = failedToPostWOs.Select(wo => wo.ID).ToDictionary(id => id, id => id); //Just using as a quick HashSet
                    Dictionary<long, long> failedToPostCIDIds = failedToPostCIs.SelectMany(insp => insp.Details.Select(d => d.ID)).ToDictionary(id => id, id => id);
                    Dictionary<long, long> failedToPostPMDIds = failedToPostPMs.SelectMany(pm => pm.Details.Select(d => d.ID)).ToDictionary(id => id, id => id);
                    foreach (var att in attachmentsToUpdate)
                    {
                        bool skip = false;
                        // An attachment is held back when its ObjectType and ObjectId name a
                        // record in the matching failure set; RestoreFailedPosts then stores it
                        // again instead of uploading it. Attachments of any other ObjectType are
                        // always uploaded.
                        if (att.ObjectType == PointerTypeEnum.WorkOrder && failedToPostWOIds.ContainsKey(att.ObjectId))
                        {
                            unpostedAttachmentsForFailedPosts.Add(att);
                            skip = true;
                        }
                        else if (att.ObjectType == PointerTypeEnum.PMDetail && failedToPostPMDIds.ContainsKey(att.ObjectId))
                        {
                            unpostedAttachmentsForFailedPosts.Add(att);
                            skip = true;
                        }
                        else if (att.ObjectType == PointerTypeEnum.CommInspectionDetail && failedToPostCIDIds.ContainsKey(att.ObjectId))
                        {
                            unpostedAttachmentsForFailedPosts.Add(att);
                            skip = true;
                        }
                        if (!skip)
                        {
                            // The text shows the total number of dirty attachments, not a running
                            // index, and picks the plural or singular string from that total.
                            MessagingCenter.Send(this, SYNC_PROGRESS_UPDATE, new SyncProgressUpdate { Progress = (currentCount / totalCount), Message = string.Format(
                                attachmentsToUpdate.Count > 1 ? Locale.load_uploading_imagePlural : Locale.load_uploading_imageSingular, attachmentsToUpdate.Count)});
                            // Only a refused session is acted on. The upload's own Success flag is
                            // not read, and nothing is added to errorMessages here.
                            var response4 = await attachmentDAL.UpdateAttachmentOnServer(att);
                            if (response4.AuthenticationRequired)
                            {
                                response.AuthenticationRequired = true;
                                return response;
                            }
                            currentCount++;
                        }
                    }
                }

                // From here on the progress value is -1, since the download has no count to divide
                // by.
                MessagingCenter.Send(this, SYNC_PROGRESS_UPDATE, new SyncProgressUpdate { Progress = -1, Message = Locale.load_download });
                // Called with the default teamId of 0 and actuallyAll true, so the team comes from
                // the session and all three tables are cleared before reloading.
                var tasksResponse = await GetTasks();
                if (tasksResponse.AuthenticationRequired)
                {
                    response.AuthenticationRequired = true;
                    return response;
                }
                // A failed download is recorded, but the failed posts are still stored again
                // below.
                if (!tasksResponse.Success)
                {
                    errorMessages.Append(tasksResponse.ErrorMessage);
                    errorMessages.Append("\n");
                }

                // Runs after GetTasks so the restored records, which are still marked dirty
                // locally, are written after the reload.
                RestoreFailedPosts(failedToPostWOs, failedToPostPMs, failedToPostCIs, unpostedAttachmentsForFailedPosts);
                // Any upload or download error returns the joined text with no Item and no
                // Success. Only a run with no errors reads the local lists.
                if (errorMessages.Length > 0)
                {
                    response.ErrorMessage = errorMessages.ToString();
                    return response;
                }
                else
                {
                    response.Success = true;
                    response.Item = GetTasksLocal(filter);
                    return response;
                }

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Runs on every exit, including early returns and rethrown exceptions. It disposes
                // the connectivity plugin and releases the sync flag.
                CrossConnectivity.Dispose();
                FMTasksDAL.IsSyncing = false;
            }
        }

        /// <summary>
        /// Downloads the assigned tasks for a team or the session employee, plus the unassigned
        /// work orders, PMs and inspections. Only when all four requests succeed does it replace
        /// the local task tables. The team is teamId when above zero, else FMSession.TeamId when
        /// above zero, else none. Except on a refused session or an exception, Item is filled from
        /// GetTasksLocal, so a failed download still returns the lists stored before the call.
        /// </summary>
        public async Task<DALResponse<FMTasks>> GetTasks(long teamId = 0, bool actuallyAll = true)
        {
            DALResponse<FMTasks> response = new DALResponse<FMTasks>();
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    response.ErrorMessage = Locale.err_noConn;
                    return response;
                }

                // The stored setup decides which statuses are excluded and supplies the running
                // clocks. Its result is used without a null check, so a setup must already be
                // stored.
                var setup = new SetupDAL().GetSetupBase();

                Team team = null;
                if (teamId > 0)
                {
                    team = new TeamDAL().GetTeam(teamId);
                }
                else if (FMSession.TeamId > 0)
                {
                    team = new TeamDAL().GetTeam(FMSession.TeamId);
                }

                // With no team, only the session employee is sent, and the properties and
                // categories filters stay null.
                var employeesFilter = FMSession.Employee.ID.ToString();
                string propertiesFilter = null;
                string categoriesFilter = null;
                if (team != null)
                {
                    // Team filters are caret-joined distinct IDs: employee IDs 4, 7, 4 become
                    // "4^7".
                    employeesFilter = string.Join<long>("^", team.Employees.Select(e => e.EmployeeId).Distinct());
                    // Properties?.Count > 0 is false when Properties is null or empty, and in that
                    // case the team's single PropertyId is sent.
                    propertiesFilter = team.Properties?.Count > 0 ? string.Join<long>("^", team.Properties.Select(x => x.PropertyId).Distinct()) : team.PropertyId.ToString();
                    // Categories are joined as they stand, with no Distinct.
                    categoriesFilter = string.Join("^", team.Categories);
                }

                // When the setup's WorkloadIncludeIncompletePMCI is true, "Incomplete" is left out
                // of excludeStatuses, so incomplete tasks come back for the assigned list.
                // Otherwise four statuses are excluded.
                var filters = new Dictionary<string, string>
                {
                    { "employees", employeesFilter },
                    { "properties", propertiesFilter },
                    { "categories", categoriesFilter },
                    { "includeAll", "true" },
                    { "excludeStatuses", setup.WorkloadIncludeIncompletePMCI ? "Work Completed^Canceled^Completed" : "Work Completed^Canceled^Incomplete^Completed" }
                };

                // The assigned request goes first. The three unassigned lists are requested only
                // if it succeeds.
                var assignedResponse = await new AssignedTaskService(null).SendWebRequestAsync(filters);
                if (assignedResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                    return response;
                }
                if (assignedResponse.IsSuccess)
                {
                    // The unassigned requests carry no employees filter and always exclude
                    // "Incomplete", whatever the setup says.
                    var unassignedFilter = new Dictionary<string, string>
                    {
                        { "properties", propertiesFilter },
                        { "categories", categoriesFilter },
                        { "includeAll", "true" },
                        { "excludeStatuses", "Work Completed^Canceled^Incomplete^Completed" }
                    };

                    // The three requests are awaited one after another. A 401 from any of them is
                    // checked only after all three have returned.
                    var unassignedWOResponse = await new UnassignedWOService(null).SendWebRequestAsync(unassignedFilter);
                    var unassignedPMResponse = await new UnassignedPMService(null).SendWebRequestAsync(unassignedFilter);
                    var unassignedCIResponse = await new UnassignedCommInspectionService(null).SendWebRequestAsync(unassignedFilter);

                    if (unassignedWOResponse.StatusCode == HttpStatusCode.Unauthorized || unassignedPMResponse.StatusCode == HttpStatusCode.Unauthorized || unassignedCIResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        response.AuthenticationRequired = true;
                        return response;
                    }

                    // All three must succeed; otherwise no local table is touched and only the
                    // error text is built.
                    if (unassignedWOResponse.IsSuccess && unassignedPMResponse.IsSuccess && unassignedCIResponse.IsSuccess)
                    {
                        // Success is set before the local writes, and an exception during them is
                        // rethrown by the catch.
                        response.Success = true;

                        // The assigned response is changed in place: HoldAttachmentsData copies
                        // stored attachment data into it, and running clocks are added to its
                        // labor lists.
                        var tasks = assignedResponse.Response;

                        //Hold on to some data
                        tasks = HoldAttachmentsData(tasks);

                        WorkOrderDAL woDAL = new WorkOrderDAL();
                        PMDAL pmDAL = new PMDAL();
                        InspectionDAL inspDAL = new InspectionDAL();

                        //Running Clocks
                        if (setup.RunningClocks != null && setup.RunningClocks.Count > 0)
                        {
                            // Each running clock in the setup is added to the downloaded task
                            // whose type and ID it names. A clock whose task is not in the
                            // assigned download is not added anywhere. Each cast throws
                            // InvalidCastException if the stored object is not of that subtype.
                            foreach (var labor in setup.RunningClocks)
                            {
                                if (labor.WorkType == PointerTypeEnum.WorkOrder)
                                {
                                    WorkOrder parentWO = tasks.WorkOrders.FirstOrDefault(work => work.ID == labor.WorkId);
                                    if (parentWO != null)
                                    {
                                        parentWO.Labors.Add((Labor)labor);
                                    }
                                }
                                else if (labor.WorkType == PointerTypeEnum.PM)
                                {
                                    PM parentPM = tasks.PlannedMaintenance.FirstOrDefault(work => work.ID == labor.WorkId);
                                    if (parentPM != null)
                                    {
                                        parentPM.Labors.Add((PMLabor)labor);
                                    }
                                }
                                else if (labor.WorkType == PointerTypeEnum.CommInspection)
                                {
                                    Inspection parentInsp = tasks.CommInspections.FirstOrDefault(work => work.ID == labor.WorkId);
                                    if (parentInsp != null)
                                    {
                                        parentInsp.Labors.Add((InspectionLabor)labor);
                                    }
                                }
                            }
                        }

                        // Clearing comes before inserting. The assigned lists are written before
                        // the unassigned ones, all from the responses just received.
                        woDAL.DeleteAll<WorkOrder>(actuallyAll);
                        pmDAL.DeleteAll<PM>(actuallyAll);
                        inspDAL.DeleteAll<Inspection>(actuallyAll);

                        woDAL.InsertOrReplaceAll(tasks.WorkOrders);
                        pmDAL.InsertOrReplaceAll(tasks.PlannedMaintenance);
                        inspDAL.InsertOrReplaceAll(tasks.CommInspections);
                        woDAL.InsertOrReplaceAll(unassignedWOResponse.Response);
                        pmDAL.InsertOrReplaceAll(unassignedPMResponse.Response);
                        inspDAL.InsertOrReplaceAll(unassignedCIResponse.Response);
                    }
                    else
                    {
                        // Error text from the failed unassigned requests is joined with ", ". The
                        // first assignment replaces ErrorMessage, and the later ones append to it.
                        if (unassignedWOResponse.ErrorMessage != "")
                        {
                            response.ErrorMessage = unassignedWOResponse.ErrorMessage + ", ";
                        }
                        if (unassignedPMResponse.ErrorMessage != "")
                        {
                            response.ErrorMessage += unassignedPMResponse.ErrorMessage + ", ";
                        }
                        if (unassignedCIResponse.ErrorMessage != "")
                        {
                            response.ErrorMessage += unassignedCIResponse.ErrorMessage;
                        }
                    }
                }
                else
                {
                    // A failed assigned request skips the unassigned requests entirely, and its
                    // own message is returned.
                    response.ErrorMessage = assignedResponse.ErrorMessage;
                }

                // Reached on success and on every failure other than a refused session, so the
                // caller always gets the current local lists alongside any ErrorMessage.
                response.Item = GetTasksLocal();

                return response;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CrossConnectivity.Dispose();
            }
        }

        /// <summary>
        /// For each attachment on the downloaded work orders, and on the details of the downloaded
        /// PMs and inspections, looks up the stored attachment with the same ID. When one exists,
        /// its Data is copied into the downloaded object, so the records GetTasks writes over the
        /// local tables keep the locally held Data. Null Attachments lists are skipped, but PM and
        /// inspection Details are enumerated without a null check. Each attachment costs one local
        /// lookup, and the same object passed in is returned.
        /// </summary>
        private AssignedTasks HoldAttachmentsData(AssignedTasks tasks)
        {
            var attachmentDAL = new AttachmentDAL();
            //Workorders
            foreach (var work in tasks.WorkOrders)
            {
                if (work.Attachments != null)
                {
                    foreach (var att in work.Attachments)
                    {
                        var existingAtt = attachmentDAL.GetAttachment(att.ID);
                        if (existingAtt != null)
                        {
                            att.Data = existingAtt.Data;
                        }
                    }
                }
            }
            //PMs
            foreach (var pm in tasks.PlannedMaintenance)
            {
                foreach (var det in pm.Details)
                {
                    if (det.Attachments != null)
                    {
                        foreach (var att in det.Attachments)
                        {
                            var existingAtt = attachmentDAL.GetAttachment(att.ID);
                            if (existingAtt != null)
                            {
                                att.Data = existingAtt.Data;
                            }
                        }
                    }
                }
            }
            //Inspections
            foreach (var insp in tasks.CommInspections)
            {
                foreach (var det in insp.Details)
                {
                    if (det.Attachments != null)
                    {
                        foreach (var att in det.Attachments)
                        {
                            var existingAtt = attachmentDAL.GetAttachment(att.ID);
                            if (existingAtt != null)
                            {
                                att.Data = existingAtt.Data;
                            }
                        }
                    }
                }
            }

            return tasks;
        }

        /// <summary>
        /// Fetches assigned tasks between startDate and endDate for the session employee, narrowed
        /// by the session team's properties and categories. It returns them without storing
        /// anything locally. Unlike GetTasks, it ignores the team's employee list and considers
        /// only FMSession.TeamId.
        /// </summary>
        public async Task<DALResponse<AssignedTasks>> GetTasksForWeek(DateTime startDate, DateTime endDate)
        {
            DALResponse<AssignedTasks> response = new DALResponse<AssignedTasks>();
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    response.ErrorMessage = Locale.err_noConn;
                    return response;
                }

                Team team = null;

                if (FMSession.TeamId > 0)
                {
                    team = new TeamDAL().GetTeam(FMSession.TeamId);
                }

                var employeesFilter = FMSession.Employee.ID.ToString();
                string propertiesFilter = null;
                string categoriesFilter = null;

                if (team != null)
                {
                    propertiesFilter = team.Properties?.Count > 0 ? string.Join<long>("^", team.Properties.Select(x => x.PropertyId).Distinct()) : team.PropertyId.ToString();
                    categoriesFilter = string.Join("^", team.Categories);
                }

                // Both dates are formatted as "yyyy-MM-ddTHH:mm:ss" with no time-zone offset,
                // whatever the DateTime's Kind. No status filter is sent.
                var filters = new Dictionary<string, string>
                {
                    { "employees", employeesFilter },
                    { "properties", propertiesFilter },
                    { "categories", categoriesFilter },
                    { "includeAll", "true" },
                    { "fromActualDate", startDate.ToString("yyyy-MM-ddTHH:mm:ss")},
                    { "toActualDate", endDate.ToString("yyyy-MM-ddTHH:mm:ss") }
                };

                var assignedResponse = await new AssignedTaskService(null).SendWebRequestAsync(filters);
                // Success mirrors the request. Item is taken from the response whether or not the
                // request succeeded.
                response.Success = assignedResponse.IsSuccess;
                if (assignedResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                }
                else if (!assignedResponse.IsSuccess)
                {
                    response.ErrorMessage = assignedResponse.ErrorMessage;
                }

                response.Item = assignedResponse.Response;

                return response;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CrossConnectivity.Dispose();
            }
        }

        /// <summary>
        /// Reads all nine task lists from the local store with no network call. The three team
        /// lists are queried only when the session has a team, and are empty lists otherwise.
        /// </summary>
        public FMTasks GetTasksLocal(TaskFilter filter = null)
        {
            FMTasks tasks = new FMTasks();
            try
            {
                WorkOrderDAL woDAL = new WorkOrderDAL();
                PMDAL pmDAL = new PMDAL();
                InspectionDAL inspDAL = new InspectionDAL();

                tasks.AssignedWorkOrders = woDAL.GetAssignedWorkOrders(null);
                tasks.TeamWorkOrders = FMSession.TeamId > 0 ? woDAL.GetTeamWorkOrders() : new List<WorkOrder>();
                tasks.UnassignedWorkOrders = woDAL.GetUnassignedWorkOrders(null);
                tasks.PlannedMaintenance = pmDAL.GetAssignedPMs(null);
                tasks.TeamPlannedMaintenance = FMSession.TeamId > 0 ? pmDAL.GetTeamPMs() : new List<PM>();
                tasks.UnassignedPlannedMaintenance = pmDAL.GetUnassignedPMs();
                tasks.CommInspections = inspDAL.GetAssignedInspections(null);
                tasks.TeamCommInspections = FMSession.TeamId > 0 ? inspDAL.GetTeamInspections() : new List<Inspection>();
                tasks.UnassignedCommInspections = inspDAL.GetUnassignedInspections();
            }
            catch (Exception e)
            {
                throw e;
            }
            return tasks;
        }

        /// <summary>
        /// Asks the server for a compact listing per task category, which SyncRework uses to decide
        /// what to delete and what to download. Each key maps to tuples whose Item1 is a task ID
        /// and whose Item2 is compared with the value stored on the device for that ID. The team is
        /// chosen as in GetTasks. Item is set only when the request succeeds.
        /// </summary>
        public async Task<DALResponse<Dictionary<string, List<Tuple<long, long>>>>> SyncPing(long teamId)
        {
            DALResponse<Dictionary<string, List<Tuple<long, long>>>> response = new DALResponse<Dictionary<string, List<Tuple<long, long>>>>();
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    response.ErrorMessage = Locale.err_noConn;
                    return response;
                }

                var setup = new SetupDAL().GetSetupBase();

                Team team = null;
                if (teamId > 0)
                {
                    team = new TeamDAL().GetTeam(teamId);
                }
                else if (FMSession.TeamId > 0)
                {
                    team = new TeamDAL().GetTeam(FMSession.TeamId);
                }

                // With no team, employees is an empty string rather than null, and the current
                // employee always travels separately as myEmployeeId.
                var employeesFilter = "";
                string propertiesFilter = null;
                string categoriesFilter = null;
                if (team != null)
                {
                    employeesFilter = string.Join<long>("^", team.Employees.Select(e => e.EmployeeId).Distinct());
                    propertiesFilter = team.Properties?.Count > 0 ? string.Join<long>("^", team.Properties.Select(x => x.PropertyId).Distinct()) : team.PropertyId.ToString();
                    categoriesFilter = string.Join("^", team.Categories);
                }

                var filters = new Dictionary<string, string>
                {
                    { "employees", employeesFilter },
                    { "myEmployeeId", FMSession.Employee.ID.ToString() },
                    { "properties", propertiesFilter },
                    { "categories", categoriesFilter },
                    { "includeAll", "true" },
                    { "excludeStatuses", setup.WorkloadIncludeIncompletePMCI ? "Work Completed^Canceled^Completed" : "Work Completed^Canceled^Incomplete^Completed" }
                };

                var syncPingResponse = await new SyncPingService(null).SendWebRequestAsync(filters);
                response.Success = syncPingResponse.IsSuccess;
                if (syncPingResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                }
                else if (syncPingResponse.IsSuccess)
                {
                    response.Item = syncPingResponse.Response;
                }
                else
                {
                    response.ErrorMessage = syncPingResponse.ErrorMessage;
                }
                return response;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                CrossConnectivity.Dispose();
            }
        }
        /// <summary>
        /// Entry point for the incremental sync, holding the two guards that SyncRework does not
        /// have. A sync already running yields NotAttempted, and a missing connection yields the
        /// no-connection message. Neither return sends SYNC_FINISHED or touches the flag, because
        /// SyncRework has not started.
        /// </summary>
        public async Task<DALResponse<FMTasks>> NewSync(long teamId = 0)
        {
            DALResponse<FMTasks> response = new DALResponse<FMTasks>();

            if (FMTasksDAL.IsSyncing)
            {
                response.NotAttempted = true;
                return response;
            }

            if (!CrossConnectivity.Current.IsConnected)
            {
                response.ErrorMessage = Locale.err_noConn;
                return response;
            }

            return await SyncRework(teamId);
        }

        /// <summary>
        /// Incremental sync. It uploads dirty records as SyncTasks does and stamps the setup's
        /// LastServerPing. It then compares SyncPing's ID lists with the IDs on the device: local
        /// tasks the server no longer lists are deleted, and tasks that are new or have a higher
        /// server value are fetched and saved one at a time. Item returns only the fetched tasks,
        /// grouped by category. The finally block always clears the shared state and sends
        /// SYNC_FINISHED.
        /// </summary>
        public async Task<DALResponse<FMTasks>> SyncRework(long teamId = 0)
        {
            DALResponse<FMTasks> response = new DALResponse<FMTasks>();
            try
            {
                // A new source for each run. CancelSync cancels this instance, and the download
                // steps check it between categories and between records.
                CTS = new CancellationTokenSource();
                WorkOrderDAL woDAL = new WorkOrderDAL();
                PMDAL pmDAL = new PMDAL();
                InspectionDAL inspDAL = new InspectionDAL();
                AttachmentDAL attachmentDAL = new AttachmentDAL();

                IsSyncing = true;

                //GCConf Pull
                SetupDAL setupDAL = new SetupDAL();
                if (!setupDAL.SetupExists())
                {
                    var setupResponse = await setupDAL.PullSetup();
                    if (setupResponse.AuthenticationRequired)
                    {
                        response.AuthenticationRequired = true;
                        return response;
                    }
                    if (!setupResponse.Success)
                    {
                        throw new Exception(Locale.err_pullSetup);
                    }
                }

                List<WorkOrder> failedToPostWOs = new List<WorkOrder>();
                List<PM> failedToPostPMs = new List<PM>();
                List<Inspection> failedToPostCIs = new List<Inspection>();
                List<Attachment> unpostedAttachmentsForFailedPosts = new List<Attachment>();
                StringBuilder errorMessages = new StringBuilder();

                // A session refused during the downloads ends the run: the upload failures gathered
                // earlier are stored back, and the caller is told to log in again.
                DALResponse<FMTasks> StopForLogin()
                {
                    response.AuthenticationRequired = true;
                    RestoreFailedPosts(failedToPostWOs, failedToPostPMs, failedToPostCIs, unpostedAttachmentsForFailedPosts);
                    return response;
                }

                //Get dirty WOS, dirty PMs, dirty CI
                List<Inspection> dirtyCIs = inspDAL.GetDirtyInspections();
                List<PM> dirtyPMs = pmDAL.GetDirtyPMs();
                List<WorkOrder> dirtyWOs = woDAL.GetDirtyWorkOrders();

                List<Attachment> dirtyAttachments = attachmentDAL.GetDirtyAttachments();

                // Same progress arithmetic as in SyncTasks: the total comes from this first read,
                // and the loops iterate fresh reads of each list.
                double uploadCount = dirtyCIs.Count + dirtyPMs.Count + dirtyWOs.Count + dirtyAttachments.Count;
                double currentCount = 0;

                //Submit dirty CI
                dirtyCIs = inspDAL.GetDirtyInspections();
                if (dirtyCIs != null && dirtyCIs.Count > 0)
                {
                    foreach (var ci in dirtyCIs)
                    {
                        MessagingCenter.Send(this, SYNC_PROGRESS_UPDATE, new SyncProgressUpdate { Progress = (currentCount / uploadCount), Message = string.Format(Locale.load_uploadInsp + "{0}", ci.ID) });
                        // A refused session during the uploads returns directly, without
                        // StopForLogin.
                        var response1 = await inspDAL.PostWholeInspection(ci);
                        if (response1.AuthenticationRequired)
                        {
                            response.AuthenticationRequired = true;
                            return response;
                        }

                        int unpostedDetails = ci.Details.Count(d => d.WorkOrderId < 0);
                        currentCount += 1 + unpostedDetails;
                        if (!response1.Success)
                        {
                            failedToPostCIs.Add(response1.Item == null ? ci : response1.Item);
                            errorMessages.Append(Locale.err_postInsp + ci.ID.ToString() + " - " + response1.ErrorMessage + "\n");
                        }
                    }
                }
                //Submit dirty PM
                dirtyPMs = pmDAL.GetDirtyPMs();
                if (dirtyPMs != null && dirtyPMs.Count > 0)
                {
                    foreach (var pm in dirtyPMs)
                    {
                        MessagingCenter.Send(this, SYNC_PROGRESS_UPDATE, new SyncProgressUpdate { Progress = (currentCount / uploadCount), Message = string.Format(Locale.load_uploadPM + "{0}", pm.ID) });
                        var response2 = await pmDAL.PostWholePM(pm);
                        if (response2.AuthenticationRequired)
                        {
                            response.AuthenticationRequired = true;
                            return response;
                        }

                        int unpostedDetails = pm.Details.Count(d => d.WorkOrderId < 0);
                        currentCount += 1 + unpostedDetails;
                        if (!response2.Success)
                        {
                            failedToPostPMs.Add(response2.Item == null ? pm : response2.Item);
                            errorMessages.Append(Locale.err_postPM + pm.ID.ToString() + " - " + response2.ErrorMessage + "\n");
                        }
                    }
                }
                //Submit dirty WO
                dirtyWOs = woDAL.GetDirtyWorkOrders();
                if (dirtyWOs != null && dirtyWOs.Count > 0)
                {
                    foreach (var wo in dirtyWOs)
                    {
                        MessagingCenter.Send(this, SYNC_PROGRESS_UPDATE, new SyncProgressUpdate { Progress = (currentCount / uploadCount), Message = string.Format(Locale.load_uploadWO + "{0}", wo.ID) });
                        var response3 = await woDAL.PostWholeWorkOrder(wo);
                        if (response3.AuthenticationRequired)
                        {
                            response.AuthenticationRequired = true;
                            return response;
                        }
                        currentCount++;
                        if (!response3.Success)
                        {
                            failedToPostWOs.Add(response3.Item == null ? wo : response3.Item);
                            errorMessages.Append(Locale.err_postWO + wo.ID.ToString() + " - " + response3.ErrorMessage + "\n");
                        }
                    }
                }

                // Attachments are handled last, as in SyncTasks, so any attachment whose parent
                // failed to post is held back and stored again later.
                List<Attachment> attachmentsToUpdate = attachmentDAL.GetDirtyAttachments();
                if(attachmentsToUpdate != null && attachmentsToUpdate.Count > 0)
                {
                    Dictionary<long, long> failedToPostWOIds = failedToPostWOs.Select(wo => wo.ID).ToDictionary(id => id, id => id); //Just using as a quick HashSet
                    Dictionary<long, long> failedToPostCIDIds = failedToPostCIs.SelectMany(insp => insp.Details.Select(d => d.ID)).ToDictionary(id => id, id => id);
                    Dictionary<long, long> failedToPostPMDIds = failedToPostPMs.SelectMany(pm => pm.Details.Select(d => d.ID)).ToDictionary(id => id, id => id);
                    foreach (var att in attachmentsToUpdate)
                    {
                        bool skip = false;
                        if (att.ObjectType == PointerTypeEnum.WorkOrder && failedToPostWOIds.ContainsKey(att.ObjectId))
                        {
                            unpostedAttachmentsForFailedPosts.Add(att);
                            skip = true;
                        }
                        else if (att.ObjectType == PointerTypeEnum.PMDetail && failedToPostPMDIds.ContainsKey(att.ObjectId))
                        {
                            unpostedAttachmentsForFailedPosts.Add(att);
                            skip = true;
                        }
                        else if (att.ObjectType == PointerTypeEnum.CommInspectionDetail && failedToPostCIDIds.ContainsKey(att.ObjectId))
                        {
                            unpostedAttachmentsForFailedPosts.Add(att);
                            skip = true;
                        }
                        if (!skip)
                        {
                            MessagingCenter.Send(this, SYNC_PROGRESS_UPDATE, new SyncProgressUpdate { Progress = (currentCount / uploadCount), Message = string.Format(
                                attachmentsToUpdate.Count > 1 ? Locale.load_uploading_imagePlural : Locale.load_uploading_imageSingular, attachmentsToUpdate.Count)});
                            var response4 = await attachmentDAL.UpdateAttachmentOnServer(att);
                            if (response4.AuthenticationRequired)
                            {
                                response.AuthenticationRequired = true;
                                return response;
                            }
                            currentCount++;
                        }
                    }
                }

                // The download phase begins, and the progress value switches to -1.
                MessagingCenter.Send(this, SYNC_PROGRESS_UPDATE, new SyncProgressUpdate { Progress = -1, Message = Locale.load_check });
                //Update LastServerPing
                Setup syncingSetup = setupDAL.GetSetupBase();
                syncingSetup.LastServerPing = DateTime.Now;
                setupDAL.InsertOrReplace(syncingSetup);

                //Before compiling local via webservice, the sync api should give you a list of all tasks by tasktype, id, and metaUpdate
                //That list should be compared to the local list of tasks that do not already have a dirtyflag
                //Any tasks that already exist Locally and have correct metaupdate should be skipped
                //Any tasks that now don't exist should be removed locally
                //Any new tasks should get no-details get calls
                //Any changed tasks should have their existing local details kept
                //WorkOrders are the best-so-far model for the efficient flow we would like to have.

                var pingResponse = await SyncPing(teamId);
                // A refused ping returns before anything local is deleted.
                if (pingResponse.AuthenticationRequired)
                {
                    response.AuthenticationRequired = true;
                    return response;
                }
                // A failed ping, or a null Item, skips all deletions and downloads; the else
                // branch at the end returns the ping's error.
                if (pingResponse.Success && pingResponse.Item != null)
                {
                    //Strip out IDs
                    var wosToCompare = pingResponse.Item["AssignedWorkorders"];
                    // The assigned, unassigned and linked keys are read with the indexer and throw
                    // KeyNotFoundException when missing. Only the team keys are optional, and they
                    // default to empty lists.
                    var teamWosToCompare = pingResponse.Item.ContainsKey("TeamWorkorders") ? pingResponse.Item["TeamWorkorders"] : new List<Tuple<long, long>>();
                    var unassignedWosToCompare = pingResponse.Item["UnassignedWorkorders"];
                    var linkedWosToCompare = pingResponse.Item["LinkedWorkorders"];
                    // The set of IDs on the server is the union of every category, so a work order
                    // counts as present if it appears in any list, linked ones included.
                    var wosOnServer = new List<long>(wosToCompare.Select(t => t.Item1));
                    wosOnServer.AddRange(teamWosToCompare.Select(t => t.Item1));
                    wosOnServer.AddRange(unassignedWosToCompare.Select(t => t.Item1));
                    wosOnServer.AddRange(linkedWosToCompare.Select(t => t.Item1));
                    var inspsToCompare = pingResponse.Item["AssignedInspections"];
                    var teamInspsToCompare = pingResponse.Item.ContainsKey("TeamInspections") ? pingResponse.Item["TeamInspections"] : new List<Tuple<long, long>>();
                    var unassignedInspsToCompare = pingResponse.Item["UnassignedInspections"];
                    var inspsOnServer = new List<long>(inspsToCompare.Select(t => t.Item1));
                    inspsOnServer.AddRange(teamInspsToCompare.Select(t => t.Item1));
                    inspsOnServer.AddRange(unassignedInspsToCompare.Select(t => t.Item1));
                    var pmsToCompare = pingResponse.Item["AssignedPMs"];
                    var teamPmsToCompare = pingResponse.Item.ContainsKey("TeamPMs") ? pingResponse.Item["TeamPMs"] : new List<Tuple<long, long>>();
                    var unassignedPmsToCompare = pingResponse.Item["UnassignedPMs"];
                    var pmsOnServer = new List<long>(pmsToCompare.Select(t => t.Item1));
                    pmsOnServer.AddRange(teamPmsToCompare.Select(t => t.Item1));
                    pmsOnServer.AddRange(unassignedPmsToCompare.Select(t => t.Item1));

                    // Each device lookup is keyed by task ID and holds the stored value that each
                    // tuple's Item2 is compared against.
                    var wosOnDevice = woDAL.GetAllWorkOrderIds();
                    var inspsOnDevice = inspDAL.GetAllInspectionIds();
                    var pmsOnDevice = pmDAL.GetAllPMIds();

                    // Except yields device IDs found in no server list: device {1, 2, 3} against
                    // server {2, 3, 4} gives {1}. The result is deferred and is evaluated when the
                    // delete loops enumerate it.
                    var deletedWorkOrderIds = wosOnDevice.Keys.Except(wosOnServer);
                    var deletedInspectionIds = inspsOnDevice.Keys.Except(inspsOnServer);
                    var deletedPmIds = pmsOnDevice.Keys.Except(pmsOnServer);

                    // A task is fetched when the device lacks its ID, or when the server's Item2
                    // is greater than the stored value. For example, server tuple (12, 5) is
                    // fetched if 12 is stored with 3, and skipped if it is stored with 5 or 6.
                    // These queries are deferred, so each Count() below and each enumeration
                    // inside a helper runs the filter again.
                    var assignedWOsToUpdate = wosToCompare.Where(t => !wosOnDevice.ContainsKey(t.Item1) || t.Item2 > wosOnDevice[t.Item1]).Select(t => t.Item1);
                    var teamWOsToUpdate = teamWosToCompare.Where(t => !wosOnDevice.ContainsKey(t.Item1) || t.Item2 > wosOnDevice[t.Item1]).Select(t => t.Item1);
                    var unassignedWOsToUpdate = unassignedWosToCompare.Where(t => !wosOnDevice.ContainsKey(t.Item1) || t.Item2 > wosOnDevice[t.Item1]).Select(t => t.Item1);
                    var linkedWOsToUpdate = linkedWosToCompare.Where(t => !wosOnDevice.ContainsKey(t.Item1) || t.Item2 > wosOnDevice[t.Item1]).Select(t => t.Item1);
                    var assignedInspsToUpdate = inspsToCompare.Where(t => !inspsOnDevice.ContainsKey(t.Item1) || t.Item2 > inspsOnDevice[t.Item1]).Select(t => t.Item1);
                    var teamInspsToUpdate = teamInspsToCompare.Where(t => !inspsOnDevice.ContainsKey(t.Item1) || t.Item2 > inspsOnDevice[t.Item1]).Select(t => t.Item1);
                    var unassignedInspsToUpdate = unassignedInspsToCompare.Where(t => !inspsOnDevice.ContainsKey(t.Item1) || t.Item2 > inspsOnDevice[t.Item1]).Select(t => t.Item1);
                    var assignedPmsToUpdate = pmsToCompare.Where(t => !pmsOnDevice.ContainsKey(t.Item1) || t.Item2 > pmsOnDevice[t.Item1]).Select(t => t.Item1);
                    var teamPmsToUpdate = teamPmsToCompare.Where(t => !pmsOnDevice.ContainsKey(t.Item1) || t.Item2 > pmsOnDevice[t.Item1]).Select(t => t.Item1);
                    var unassignedPmsToUpdate = unassignedPmsToCompare.Where(t => !pmsOnDevice.ContainsKey(t.Item1) || t.Item2 > pmsOnDevice[t.Item1]).Select(t => t.Item1);

                    // Every list starts empty. A category with nothing to fetch, a failed fetch or
                    // a cancelled run leaves its list empty, and tasks already up to date on the
                    // device are never included.
                    response.Item = new FMTasks
                    {
                        AssignedWorkOrders = new List<WorkOrder>(),
                        TeamWorkOrders = new List<WorkOrder>(),
                        UnassignedWorkOrders = new List<WorkOrder>(),
                        CommInspections = new List<Inspection>(),
                        TeamCommInspections = new List<Inspection>(),
                        UnassignedCommInspections = new List<Inspection>(),
                        PlannedMaintenance = new List<PM>(),
                        TeamPlannedMaintenance = new List<PM>(),
                        UnassignedPlannedMaintenance = new List<PM>()
                    };

                    //Delete deleted workorders/pms/inspections
                    foreach (var deletewo in deletedWorkOrderIds)
                    {
                        // Deletions run before any download and stay in place even if a later step
                        // fails or the session is refused.
                        woDAL.Delete<WorkOrder>(deletewo);
                    }
                    foreach (var deletepm in deletedPmIds)
                    {
                        pmDAL.Delete<PM>(deletepm);
                    }
                    foreach (var deleteinsp in deletedInspectionIds)
                    {
                        inspDAL.Delete<Inspection>(deleteinsp);
                    }

                    //Download workorders/pms/inspections that need be updated
                    //WOs of each type need kept separate so certain ones can be blanked out for being complete/canceled
                    // or not searched for this user by properties/categories
                    if (assignedWOsToUpdate.Count() > 0)
                    {
                        // Categories are fetched in a fixed order: assigned work orders,
                        // inspections and PMs, then team, then unassigned, then linked work
                        // orders. Once cancellation is requested every remaining category is
                        // skipped, so a cancelled run can still end with Success while later lists
                        // stay empty.
                        if (!CTS.Token.IsCancellationRequested)
                        {
                            // The helper saves each record locally as it arrives; this line only
                            // collects the fetched objects for the response. When the helper
                            // reports failure, its list is not put into Item, though the records
                            // it already saved stay stored.
                            var updatedResponse = await GetWorkordersForList(assignedWOsToUpdate, Locale.load_download_assigned_wo);
                            if (updatedResponse.AuthenticationRequired)
                            {
                                return StopForLogin();
                            }
                            else if (!updatedResponse.Success)
                            {
                                errorMessages.Append(updatedResponse.ErrorMessage);
                            }
                            else
                            {
                                response.Item.AssignedWorkOrders = updatedResponse.Item;
                            }
                        }
                    }
                    if (assignedInspsToUpdate.Count() > 0)
                    {
                        if (!CTS.Token.IsCancellationRequested)
                        {
                            var updatedResponse = await GetInspectionsForList(assignedInspsToUpdate, Locale.load_download_assigned_insp);
                            if (updatedResponse.AuthenticationRequired)
                            {
                                return StopForLogin();
                            }
                            else if (!updatedResponse.Success)
                            {
                                errorMessages.Append(updatedResponse.ErrorMessage);
                            }
                            else
                            {
                                response.Item.CommInspections = updatedResponse.Item;
                            }
                        }
                    }
                    if (assignedPmsToUpdate.Count() > 0)
                    {
                        if (!CTS.Token.IsCancellationRequested)
                        {
                            var updatedResponse = await GetPMsForList(assignedPmsToUpdate, Locale.load_download_assigned_pm);
                            if (updatedResponse.AuthenticationRequired)
                            {
                                return StopForLogin();
                            }
                            else if (!updatedResponse.Success)
                            {
                                errorMessages.Append(updatedResponse.ErrorMessage);
                            }
                            else
                            {
                                response.Item.PlannedMaintenance = updatedResponse.Item;
                            }
                        }
                    }
                    if (teamWOsToUpdate.Count() > 0)
                    {
                        if (!CTS.Token.IsCancellationRequested)
                        {
                            var updatedResponse = await GetWorkordersForList(teamWOsToUpdate, Locale.load_download_team_wo);
                            if (updatedResponse.AuthenticationRequired)
                            {
                                return StopForLogin();
                            }
                            else if (!updatedResponse.Success)
                            {
                                errorMessages.Append(updatedResponse.ErrorMessage);
                            }
                            else
                            {
                                response.Item.TeamWorkOrders = updatedResponse.Item;
                            }
                        }
                    }
                    if (teamInspsToUpdate.Count() > 0)
                    {
                        if (!CTS.Token.IsCancellationRequested)
                        {
                            var updatedResponse = await GetInspectionsForList(teamInspsToUpdate, Locale.load_download_team_insp);
                            if (updatedResponse.AuthenticationRequired)
                            {
                                return StopForLogin();
                            }
                            else if (!updatedResponse.Success)
                            {
                                errorMessages.Append(updatedResponse.ErrorMessage);
                            }
                            else
                            {
                                response.Item.TeamCommInspections = updatedResponse.Item;
                            }
                        }
                    }
                    if (teamPmsToUpdate.Count() > 0)
                    {
                        if (!CTS.Token.IsCancellationRequested)
                        {
                            var updatedResponse = await GetPMsForList(teamPmsToUpdate, Locale.load_download_team_pm);
                            if (updatedResponse.AuthenticationRequired)
                            {
                                return StopForLogin();
                            }
                            else if (!updatedResponse.Success)
                            {
                                errorMessages.Append(updatedResponse.ErrorMessage);
                            }
                            else
                            {
                                response.Item.TeamPlannedMaintenance = updatedResponse.Item;
                            }
                        }
                    }
                    if (unassignedWOsToUpdate.Count() > 0)
                    {
                        if (!CTS.Token.IsCancellationRequested)
                        {
                            var updatedResponse = await GetWorkordersForList(unassignedWOsToUpdate, Locale.load_download_unassigned_wo);
                            if (updatedResponse.AuthenticationRequired)
                            {
                                return StopForLogin();
                            }
                            else if (!updatedResponse.Success)
                            {
                                errorMessages.Append(updatedResponse.ErrorMessage);
                            }
                            else
                            {
                                response.Item.UnassignedWorkOrders = updatedResponse.Item;
                            }
                        }
                    }
                    if (unassignedInspsToUpdate.Count() > 0)
                    {
                        if (!CTS.Token.IsCancellationRequested)
                        {
                            var updatedResponse = await GetInspectionsForList(unassignedInspsToUpdate, Locale.load_download_unassigned_insp);
                            if (updatedResponse.AuthenticationRequired)
                            {
                                return StopForLogin();
                            }
                            else if (!updatedResponse.Success)
                            {
                                errorMessages.Append(updatedResponse.ErrorMessage);
                            }
                            else
                            {
                                response.Item.UnassignedCommInspections = updatedResponse.Item;
                            }
                        }
                    }
                    if (unassignedPmsToUpdate.Count() > 0)
                    {
                        if (!CTS.Token.IsCancellationRequested)
                        {
                            var updatedResponse = await GetPMsForList(unassignedPmsToUpdate, Locale.load_download_unassigned_pm);
                            if (updatedResponse.AuthenticationRequired)
                            {
                                return StopForLogin();
                            }
                            else if (!updatedResponse.Success)
                            {
                                errorMessages.Append(updatedResponse.ErrorMessage);
                            }
                            else
                            {
                                response.Item.UnassignedPlannedMaintenance = updatedResponse.Item;
                            }
                        }
                    }
                    if (linkedWOsToUpdate.Count() > 0)
                    {
                        if (!CTS.Token.IsCancellationRequested)
                        {
                            var updatedResponse = await GetWorkordersForList(linkedWOsToUpdate, Locale.load_download_linked_wo);
                            if (updatedResponse.AuthenticationRequired)
                            {
                                return StopForLogin();
                            }
                            else if (!updatedResponse.Success)
                            {
                                errorMessages.Append(updatedResponse.ErrorMessage);
                            }
                            else
                            {
                                // AddRange keeps the unassigned work orders fetched just before,
                                // so linked ones follow them in the same list.
                                response.Item.UnassignedWorkOrders.AddRange(updatedResponse.Item); //Put linked WOs in with unassigned WOs for a "personal/other" list
                            }
                        }
                    }

                    //Put failed-to-post wos, pms, inspections back at the end
                    // so the posts will be attempted again
                    RestoreFailedPosts(failedToPostWOs, failedToPostPMs, failedToPostCIs, unpostedAttachmentsForFailedPosts);

                    // Any upload or download error returns the joined text without Success, but
                    // Item still holds whatever lists were fetched.
                    if (errorMessages.Length > 0)
                    {
                        response.ErrorMessage = errorMessages.ToString();
                        return response;
                    }
                    else
                    {
                        response.Success = true;
                    }
                }
                else
                {
                    // Only the ping's message is returned here; upload errors gathered earlier are
                    // not included.
                    response.ErrorMessage = pingResponse.ErrorMessage;
                    response.Success = false;
                    return response;
                }

                return response;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Runs after every return and every exception. It disposes the connectivity
                // plugin, disposes and clears CTS so that CancelSync does nothing afterwards,
                // releases the flag and sends SYNC_FINISHED with no payload.
                CrossConnectivity.Dispose();
                CTS.Dispose();
                CTS = null;
                FMTasksDAL.IsSyncing = false;
                MessagingCenter.Send(this, SYNC_FINISHED);

                //Make sure our local datetime settings are up to date
                if (FMSession.ServerCheck == null)
                {
                    // Only a run that finds no server check creates one, with a one-minute
                    // interval, and starts it. Later runs find it set and leave it alone.
                    FMSession.ServerCheck = new Tasks.ServerDifferenceTask(TimeSpan.FromMinutes(1));
                    FMSession.ServerCheck.Start();
                }
            }
        }

        /// <summary>
        /// Fetches each listed work order from the server, saves it locally and collects it. A
        /// SYNC_STARTED message opens the category with "0 / n", and each saved record sends a
        /// fraction: the third of eight gives 3 / 8 = 0.375 and "message 3 / 8". A failed record
        /// adds an error line and does not advance the counter, so the fraction then stops short of
        /// 1. ids is a deferred query, so each ids.Count() runs its filter again.
        /// </summary>
        private async Task<DALResponse<List<WorkOrder>>> GetWorkordersForList(IEnumerable<long> ids, string message)
        {

            int currentCount = 0;
            var response = new DALResponse<List<WorkOrder>>
            {
                Item = new List<WorkOrder>()
            };
            var errorMessages = new StringBuilder();

            WorkOrderDAL woDAL = new WorkOrderDAL();

            MessagingCenter.Send(this, SYNC_STARTED, new SyncProgressUpdate { Message = $"{message} 0 / {ids.Count()}" });
            foreach (var id in ids)
            {
                // Checked before each record, so cancellation stops the loop between requests and
                // never interrupts one that is in flight.
                if (CTS.Token.IsCancellationRequested)
                {
                    //Completed can be true if it returns only because the list length
                    response.Success = errorMessages.Length <= 0;
                    break;
                }

                // One request per ID, awaited in turn.
                DALResponse<WorkOrder> woResponse = await woDAL.GetServerWorkOrder(id);
                // A refused session returns at once with Item set to null, so the list collected
                // so far is dropped from the response, though the records already saved stay
                // stored.
                if (woResponse.AuthenticationRequired)
                {
                    response.AuthenticationRequired = true;
                    response.Item = null;
                    return response;
                }
                if (woResponse.Success && woResponse.Item != null)
                {
                    // Saved before being added to the response, so every record in Item is already
                    // stored locally.
                    await woDAL.SaveWorkOrder(woResponse.Item, false, false);
                    response.Item.Add(woResponse.Item);
                    currentCount++;
                    MessagingCenter.Send(this, SYNC_PROGRESS_UPDATE, new SyncProgressUpdate { Progress = ((double)currentCount / ids.Count()), Message = $"{message} {currentCount} / {ids.Count()}" });
                }
                else
                {
                    errorMessages.Append(woResponse.ErrorMessage + "\n");
                }
            }
            // Success means no record failed. A loop broken by cancellation with no failures also
            // counts as success.
            response.Success = errorMessages.Length <= 0;
            response.ErrorMessage = errorMessages.ToString();
            return response;
        }

        /// <summary>
        /// Same flow as GetWorkordersForList, but for inspections, fetched with GetServerInsp and
        /// stored with SaveInspection.
        /// </summary>
        private async Task<DALResponse<List<Inspection>>> GetInspectionsForList(IEnumerable<long> ids, string message)
        {

            int currentCount = 0;
            var response = new DALResponse<List<Inspection>>
            {
                Item = new List<Inspection>()
            };
            var errorMessages = new StringBuilder();

            InspectionDAL inspDAL = new InspectionDAL();

            MessagingCenter.Send(this, SYNC_STARTED, new SyncProgressUpdate { Message = $"{message} 0 / {ids.Count()}" });
            foreach (var id in ids)
            {
                // Checked before each record, so cancellation takes effect between inspection
                // requests.
                if (CTS.Token.IsCancellationRequested)
                {
                    //Completed can be true if it returns only because the list length
                    response.Success = errorMessages.Length <= 0;
                    break;
                }

                // A refused session or a failed record is handled as in the work order helper:
                // null Item and an immediate return, or an error line and no count.
                DALResponse<Inspection> inspResponse = await inspDAL.GetServerInsp(id);
                if (inspResponse.AuthenticationRequired)
                {
                    response.AuthenticationRequired = true;
                    response.Item = null;
                    return response;
                }
                if (inspResponse.Success && inspResponse.Item != null)
                {
                    await inspDAL.SaveInspection(inspResponse.Item, false, false);
                    response.Item.Add(inspResponse.Item);
                    currentCount++;
                    MessagingCenter.Send(this, SYNC_PROGRESS_UPDATE, new SyncProgressUpdate { Progress = ((double)currentCount / ids.Count()), Message = $"{message} {currentCount} / {ids.Count()}" });
                }
                else
                {
                    errorMessages.Append(inspResponse.ErrorMessage + "\n");
                }
            }
            response.Success = errorMessages.Length <= 0;
            response.ErrorMessage = errorMessages.ToString();
            return response;
        }

        /// <summary>
        /// Same flow as GetWorkordersForList, but for PMs, fetched with GetServerPM and stored with
        /// SavePM.
        /// </summary>
        private async Task<DALResponse<List<PM>>> GetPMsForList(IEnumerable<long> ids, string message)
        {

            int currentCount = 0;
            var response = new DALResponse<List<PM>>
            {
                Item = new List<PM>()
            };
            var errorMessages = new StringBuilder();

            PMDAL pmDAL = new PMDAL();

            MessagingCenter.Send(this, SYNC_STARTED, new SyncProgressUpdate { Message = $"{message} 0 / {ids.Count()}" });
            foreach (var id in ids)
            {
                // Checked before each record, so cancellation takes effect between PM requests.
                if (CTS.Token.IsCancellationRequested)
                {
                    //Completed can be true if it returns only because the list length
                    response.Success = errorMessages.Length <= 0;
                    break;
                }

                // A refused session or a failed record is handled as in the work order helper:
                // null Item and an immediate return, or an error line and no count.
                DALResponse<PM> pmResponse = await pmDAL.GetServerPM(id);
                if (pmResponse.AuthenticationRequired)
                {
                    response.AuthenticationRequired = true;
                    response.Item = null;
                    return response;
                }
                if (pmResponse.Success && pmResponse.Item != null)
                {
                    await pmDAL.SavePM(pmResponse.Item, false, false);
                    response.Item.Add(pmResponse.Item);
                    currentCount++;
                    MessagingCenter.Send(this, SYNC_PROGRESS_UPDATE, new SyncProgressUpdate { Progress = ((double)currentCount / ids.Count()), Message = $"{message} {currentCount} / {ids.Count()}" });
                }
                else
                {
                    errorMessages.Append(pmResponse.ErrorMessage + "\n");
                }
            }
            response.Success = errorMessages.Length <= 0;
            response.ErrorMessage = errorMessages.ToString();
            return response;
        }

        /// <summary>
        /// Stores the records that failed to post back in the local database so they are posted
        /// again on the next sync.
        /// </summary>
        private void RestoreFailedPosts(List<WorkOrder> wos, List<PM> pms, List<Inspection> cis, List<Attachment> atts)
        {
            // Each list is written only when it is non-empty, each through a fresh DAL instance.
            // Attachments are written last.
            if (wos.Count > 0)
            {
                new WorkOrderDAL().InsertOrReplaceAll(wos);
            }
            if (pms.Count > 0)
            {
                new PMDAL().InsertOrReplaceAll(pms);
            }
            if (cis.Count > 0)
            {
                new InspectionDAL().InsertOrReplaceAll(cis);
            }
            if (atts.Count > 0)
            {
                new AttachmentDAL().InsertOrReplaceAll(atts);
            }
        }

        /// <summary>
        /// Only requests cancellation. SyncRework checks the token before each download category
        /// and the helpers check it before each record, so a request already in flight completes
        /// and the upload phase is never interrupted. Outside a SyncRework run CTS is null and
        /// nothing happens.
        /// </summary>
        public void CancelSync()
        {
            if (CTS != null && !CTS.IsCancellationRequested)
            {
                CTS.Cancel();
            }
        }
        #endregion
    }
}
