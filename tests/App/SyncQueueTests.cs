/*
 * Checks SyncQueueDAL ordering and retry limits. GetNextItem returns items created with true,
 * fewest failures first, and never returns an item created with false. An item's third failure
 * takes it out of rotation but leaves its row in place, and it writes a failed WO log asking for a
 * full sync. ClearChangedItems then removes only item 103.
 */
using System.Linq;
using FacilityManager.DAL;
using FacilityManager.Utils;
using Xunit;

namespace FacilityManager.Tests.App
{
    public class SyncQueueTests
    {
        [Fact]
        public void GetNextItem_NewItemsByFewestFailures_NeverChangedOnes_DropsAtThree()
        {
            Support.Platform.Init();
            var queue = new SyncQueueDAL();
            // Starts from an empty queue, because the database is shared with other tests.
            queue.ClearSyncQueue();
            queue.CreateItem(101, PointerTypeEnum.WorkOrder, true);
            queue.CreateItem(102, PointerTypeEnum.WorkOrder, true);
            queue.CreateItem(103, PointerTypeEnum.WorkOrder, false);

            var a = queue.GetNextItem();
            Assert.Equal(101, a.ObjectId);
            // 101 now has one failure and 102 none, so 102 comes next.
            queue.FailItem(a.ID);
            var b = queue.GetNextItem();
            Assert.Equal(102, b.ObjectId);
            queue.FailItem(b.ID);
            queue.FailItem(b.ID);
            // A repeated request keeps the failure count: 101 (one failure) still goes before 102 (two).
            queue.CreateItem(101, PointerTypeEnum.WorkOrder, true);
            // Ordering by failures: 101 has one and 102 has two, so 101 still comes first.
            Assert.Equal(a.ID, queue.GetNextItem().ID);

            queue.DeleteItem(a.ID);
            Assert.Equal(b.ID, queue.GetNextItem().ID);
            queue.FailItem(b.ID);
            // 102's third failure drops it from GetNextItem, and 103 was never eligible, so
            // nothing is left.
            Assert.Null(queue.GetNextItem());
            Assert.Equal(new long[] { 102, 103 }, queue.Table<FacilityManager.Models.SyncQueueItem>().Select(i => i.ObjectId).ToList().OrderBy(i => i));
            Assert.Contains(new SyncLogDAL().GetLogs(LogTypeEnum.WO, 102, false), l => l.Message == "WO #102 requires a full sync" && !l.WasSuccess);

            // Returns the number of rows removed. Only 103 goes; the failed 102 stays.
            Assert.Equal(1, queue.ClearChangedItems());
            Assert.Equal(102, queue.Table<FacilityManager.Models.SyncQueueItem>().Single().ObjectId);
        }
    }
}
