/*
 * Keeps a queue of objects awaiting sync, with at most one row per object type and id added
 * through CreateItem. Rows are split into new items, which GetNextItem hands out one at a time,
 * and changed items, which GetChangedItems returns as a batch. Each FailItem call raises a row's
 * ErrorCount. At three, the row stops being offered by GetNextItem and a SyncLog entry is written.
 * Rows leave through DeleteItem, ClearChangedItems or ClearSyncQueue.
 */
using FacilityManager.Models;
using FacilityManager.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using TALRAREL.Mobile.BaseData;

namespace FacilityManager.DAL
{
    public class SyncQueueDAL : talrarelBaseDAL
    {        
        protected override void CreateTables()
        {
            CreateTable<SyncQueueItem>();
        }

        public long GetNewQueueID()
        {
            if (Table<SyncQueueItem>().Count() > 0)
            {
                // Same scheme as the log IDs: max plus one, or 1 for an empty table.
                return Table<SyncQueueItem>().Select(l => l.ID).Max() + 1;
            }
            else
            {
                return 1;
            }
        }

        public void CreateItem(long objectId, PointerTypeEnum objectType, bool isNew)
        {
            // An existing row for the same type and id is left untouched, including its NewItem
            // flag and error count.
            if (Table<SyncQueueItem>().Where(sqi => sqi.ObjectType == objectType && sqi.ObjectId == objectId).Count() == 0)
            {
                InsertOrReplace(new SyncQueueItem
                {
                    ID = GetNewQueueID(),
                    ObjectId = objectId,
                    ObjectType = objectType,
                    ErrorCount = 0,
                    NewItem = isNew
                });
            }
        }

        public void CreateItems(List<long> objectIds, PointerTypeEnum objectType, bool areNew)
        {
            foreach(var id in objectIds)
            {
                CreateItem(id, objectType, areNew);
            }
        }

        public SyncQueueItem GetNextItem()
        {
            // Only new items are considered, and those that have failed three times are excluded.
            var items = Table<SyncQueueItem>().Where(sqi => sqi.ErrorCount < 3 && sqi.NewItem).ToList();
            if (items.Count == 0)
            {
                return null;
            }
            // Preference order is never failed, then failed once, then the rest, which have failed
            // twice. With counts 2 and 1, the count-1 item is returned.
            var udItems = items.Where(sqi => sqi.ErrorCount == 0);
            if (udItems.Count() > 0)
            {
                return udItems.First();
            }
            var justFails = items.Where(sqi => sqi.ErrorCount == 1);
            if (justFails.Count() > 0)
            {
                return justFails.First();
            }
            else
            {
                return items.First();
            }
        }

        public List<SyncQueueItem> GetChangedItems()
        {
            return Table<SyncQueueItem>().Where(sqi => !sqi.NewItem).ToList();
        }

        public void FailItem(long itemId)
        {
            // First throws if no row has this ID.
            var item = Table<SyncQueueItem>().Where(sqi => sqi.ID == itemId).First();
            item.ErrorCount += 1;
            // Testing for exactly 3 fires the log once, at the failure that takes the item out of
            // GetNextItem. The entry is filed under LogTypeEnum.WO whatever the item's ObjectType.
            if (item.ErrorCount == 3)
            {
                new SyncLogDAL().CreateLog($"WO #{item.ObjectId} requires a full sync", false, LogTypeEnum.WO, item.ObjectId);
            }
            UpdateAll(new List<SyncQueueItem> { item }, true);
        }

        public int DeleteItem(long itemId)
        {
            return Delete<SyncQueueItem>(itemId);
        }

        /// <summary>
        /// Deletes only the rows GetChangedItems returns, those with NewItem false, and sums the
        /// per-row delete counts.
        /// </summary>
        public int ClearChangedItems()
        {
            var items = GetChangedItems();
            int count = 0;
            foreach (var item in items)
            {
                count += Delete<SyncQueueItem>(item);
            }
            return count;
        }

        public int ClearSyncQueue()
        {
            return DeleteAll<SyncQueueItem>();
        }
    }
}
