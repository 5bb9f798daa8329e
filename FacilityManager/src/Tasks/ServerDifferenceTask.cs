/*
 * A periodic background job that pulls server-side work order changes into local storage. On each
 * tick it asks the server for the ids that differ and queues them with one flag for new ids and
 * another for changed ones. It then downloads queued items one at a time, saving and logging each,
 * until the queue is empty, a sync starts, or the tick's time budget runs out. A counter guard
 * skips ticks that find a previous run still in progress, and a LogUpdate message goes out
 * whenever anything changed.
 */
using FacilityManager.DAL;
using FacilityManager.Models;
using FacilityManager.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace FacilityManager.Tasks
{
    public class ServerDifferenceTask : talrarelBackgroundTask
    {
        private WorkOrderDAL _woDAL;
        private WorkOrderDAL woDAL
        {
            get
            {
                if (_woDAL == null)
                {
                    _woDAL = new WorkOrderDAL();
                }
                return _woDAL;
            }
        }

        private SyncLogDAL _logDAL;
        private SyncLogDAL logDAL
        {
            get
            {
                if (_logDAL == null)
                {
                    _logDAL = new SyncLogDAL();
                }
                return _logDAL;
            }
        }

        private SyncQueueDAL _sqDAL;
        private SyncQueueDAL sqDAL
        {
            get
            {
                if (_sqDAL == null)
                {
                    _sqDAL = new SyncQueueDAL();
                }
                return _sqDAL;
            }
        }

        /// <summary>
        /// Set when changed ids are queued or a download succeeds; it decides whether LogUpdate is
        /// sent at the end of the tick.
        /// </summary>
        private bool MustUpdateUI;
        /// <summary>
        /// Zero means idle and one means a tick is running. The tick handler is async void, so a
        /// later tick can arrive while an earlier one is awaiting, and it then does nothing.
        /// </summary>
        private int Lock;
        private int iterations;
        /// <summary>
        /// Times a single tick against the interval and is reset at the end of each tick.
        /// </summary>
        Stopwatch Stopwatch;
        TimeSpan timeSpan;

        public ServerDifferenceTask(TimeSpan t)
            : base(t)
        {
            Stopwatch = new Stopwatch();
            timeSpan = t;
        }

        /// <summary>
        /// Clears the guard and the tick counter when the task starts.
        /// </summary>
        protected override void RunImmediately()
        {
            Lock = 0;
            iterations = 0;
        }

        protected async override void RunOnEveryTimeInterval()
        {
            // Skip this interval if we're currently syncing
            if (FMTasksDAL.IsSyncing)
            {
                return;
            }

            if (Lock == 0)
            {
                Interlocked.Increment(ref Lock);
                Console.WriteLine("DLOG-SD: Starting Timed Interval: " + iterations);

                Stopwatch.Start();

                MustUpdateUI = false;

                DALResponse<List<long>> serverDiff = await woDAL.GetServerDifference();
                // A successful but empty result skips queuing, yet the loop below still drains
                // items left in the queue from earlier ticks.
                if (serverDiff.Success && serverDiff.Item.Count > 0)
                {
                    List<long> newItems = woDAL.GetNewWorkOrderIds(serverDiff.Item);
                    sqDAL.CreateItems(newItems, PointerTypeEnum.WorkOrder, true);

                    List<long> changedItems = woDAL.GetChangedWorkOrderIds(serverDiff.Item);
                    if (changedItems.Count > 0)
                    {
                        MustUpdateUI = true;
                        sqDAL.CreateItems(changedItems, PointerTypeEnum.WorkOrder, false);
                    }
                }

                SyncQueueItem item;
                // No new download starts once a tick has used all but 5 seconds of the interval.
                // With a 60-second interval, for example, the loop stops starting downloads after
                // 55,000 ms.
                while (!FMTasksDAL.IsSyncing && (item = sqDAL.GetNextItem()) != null && Stopwatch.ElapsedMilliseconds < timeSpan.TotalMilliseconds - 5000)
                {
                    DALResponse<WorkOrder> response = await woDAL.GetServerWorkOrder(item.ObjectId);
                    // Only a successful download removes the item from the queue; a failure is
                    // marked with FailItem and logged instead.
                    if (response != null && response.Success)
                    {
                        await woDAL.SaveWorkOrder(response.Item, false, false);
                        logDAL.CreateLog(string.Format(LocalizationResources.Locale.woDownloaded, item.ObjectId), true, LogTypeEnum.WO, item.ObjectId);
                        sqDAL.DeleteItem(item.ID);
                        MustUpdateUI = true;
                    }
                    else
                    {
                        sqDAL.FailItem(item.ID);
                        logDAL.CreateLog(string.Format(LocalizationResources.Locale.woDownloadFailed, item.ObjectId), false, LogTypeEnum.WO, item.ObjectId);
                    }
                }

                // Stopping and then resetting makes the next tick measure from zero rather than
                // accumulating time.
                Stopwatch.Stop();
                Stopwatch.Reset();

                if (MustUpdateUI)
                {
                    // Sent from this task instance under the "LogUpdate" key, so subscribers must
                    // listen for that sender type and message name.
                    MessagingCenter.Send(this, "LogUpdate");
                }

                Console.WriteLine("DLOG-SD: Ending Timed Interval: " + iterations);
                iterations++;
                Interlocked.Decrement(ref Lock);
            }
        }
        /// <summary>
        /// Public entry points that wrap the base class start and cancel methods.
        /// </summary>
        public void Start()
        {
            StartTask();
        }

        public void Cancel()
        {
            CancelTask();
        }

    }
}
