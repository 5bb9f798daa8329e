using System;
using System.Collections.Generic;
using System.Linq;

using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.BaseData
{
    /// <summary>
    /// Stores the log entries written by talrarelDatabaseLogging. The type ALL stands for every
    /// type.
    /// </summary>
    public class talrarelDatabaseLogDAL : talrarelSystemDAL
    {
        #region CreateTables
        protected override void CreateTables()
        {
            CreateTable<DatabaseLog>();
        }
        #endregion

        #region Logs
        /// <summary>
        /// Newest first.
        /// </summary>
        public List<DatabaseLog> GetLogs(talrarelDatabaseLogging.talrarelLogType logType)
        {
            var logs = Table<DatabaseLog>();
            if (logType != talrarelDatabaseLogging.talrarelLogType.ALL)
            {
                string sLogType = logType.ToString();
                logs = logs.Where(o => o.LogType == sLogType);
            }
            return logs.OrderByDescending(o => o.LogTime).ToList();
        }

        public int DeleteLogs(talrarelDatabaseLogging.talrarelLogType logType)
        {
            if (logType == talrarelDatabaseLogging.talrarelLogType.ALL)
            {
                return DeleteAll<DatabaseLog>();
            }
            string sLogType = logType.ToString();
            return Table<DatabaseLog>().Delete(o => o.LogType == sLogType);
        }

        /// <summary>
        /// Deletes the logs of this type that are older than the given number of days. Log times
        /// are stored in UTC.
        /// </summary>
        public int DeleteLogs(int days, talrarelDatabaseLogging.talrarelLogType logType)
        {
            DateTime dtOldest = DateTime.Now.ToUniversalTime().AddDays(-days);
            if (logType == talrarelDatabaseLogging.talrarelLogType.ALL)
            {
                return Table<DatabaseLog>().Delete(o => o.LogTime < dtOldest);
            }
            string sLogType = logType.ToString();
            return Table<DatabaseLog>().Delete(o => o.LogType == sLogType && o.LogTime < dtOldest);
        }
        #endregion
    }
}
