/*
 * Records sync outcomes as SyncLog rows, each tied to an object type and id and carrying success
 * and seen flags. IDs come from GetNewLogID as one past the current maximum. Readers filter by
 * type, where LogTypeEnum.All matches every row, optionally by object id, and by whether the row
 * has been seen. MarkLogsSeen and MarkItemSeen set Seen, so later "only new" queries skip those
 * rows.
 */
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.WebAPI;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using TALRAREL.Mobile.BaseData;

namespace FacilityManager.DAL
{
    public class SyncLogDAL : talrarelBaseDAL
    {
        public const string LOG_UPDATE = "LogUpdate";

        protected override void CreateTables()
        {
            CreateTable<SyncLog>();
        }

        /// <summary>
        /// The new ID is the highest existing ID plus one: IDs 1, 2 and 5 give 6. An empty table
        /// gives 1, and gaps left by deletions are not reused.
        /// </summary>
        public long GetNewLogID()
        {
            if (Table<SyncLog>().Count() > 0)
            {
                return Table<SyncLog>().Select(l => l.ID).Max() + 1;
            }
            else
            {
                return 1;
            }
        }

        public void CreateLog(string message, bool wasSuccess, LogTypeEnum objectType, long objectId)
        {
            var log = new SyncLog
            {
                TimeStamp = DateTime.Now,
                ID = GetNewLogID(),
                Message = message,
                ObjectType = objectType,
                ObjectId = objectId,
                WasSuccess = wasSuccess,
                Seen = false,
            };
            InsertOrReplace(log);
        }

        public void CreateLog(SyncLog log)
        {
            // Only a zero or negative ID is replaced. A positive ID is kept, so passing the ID of
            // an existing row overwrites that row.
            if (log.ID <= 0)
            {
                log.ID = GetNewLogID();
            }
            InsertOrReplace(log);
        }

        public List<SyncLog> GetLogs(LogTypeEnum type, bool onlyNew)
        {
            if (onlyNew)
            {
                // When type is All, the type test passes for every row.
                return Table<SyncLog>().Where(l => (l.ObjectType == type || type == LogTypeEnum.All) && !l.Seen).ToList();
            }
            else
            {
                return Table<SyncLog>().Where(l => (l.ObjectType == type || type == LogTypeEnum.All)).ToList();
            }
        }

        public List<SyncLog> GetLogs(LogTypeEnum type, long objectId, bool onlyNew)
        {
            if (onlyNew)
            {
                return Table<SyncLog>().Where(l => (l.ObjectType == type || type == LogTypeEnum.All) && l.ObjectId == objectId && !l.Seen).ToList();
            }
            else
            {
                return Table<SyncLog>().Where(l => (l.ObjectType == type || type == LogTypeEnum.All) && l.ObjectId == objectId).ToList();
            }
        }

        public List<SyncLog> GetNewSuccesses(LogTypeEnum type = LogTypeEnum.All)
        {
            return Table<SyncLog>().Where(l => (l.ObjectType == type || type == LogTypeEnum.All) && l.WasSuccess && !l.Seen).ToList();
        }

        public void MarkLogsSeen(List<SyncLog> toUpdate)
        {
            // Changes the caller's objects in place, then writes them back.
            foreach (var log in toUpdate)
            {
                log.Seen = true;
            }
            UpdateAll(toUpdate, true);
        }

        public void MarkItemSeen(LogTypeEnum type, long objectId)
        {
            // The type must match exactly, so passing LogTypeEnum.All here matches only rows
            // stored with that value, unlike GetLogs.
            var logs = Table<SyncLog>().Where(l => l.ObjectType == type && l.ObjectId == objectId && !l.Seen).ToList();
            if (logs != null && logs.Count > 0)
            {
                MarkLogsSeen(logs);
            }
        }

        public int DeleteLogs(List<SyncLog> logs)
        {
            int deleteCounter = 0;
            // A null list deletes nothing and returns 0. Otherwise the result is the sum of the
            // counts returned by each Delete.
            if (logs == null)
            {
                return deleteCounter;
            }
            foreach (var log in logs)
            {
                deleteCounter += Delete<SyncLog>(log);
            }
            return deleteCounter;
        }

        public int DeleteLogs()
        {
            return DeleteAll<SyncLog>();
        }
    }
}
