/*
 * Records log entries. SaveLog stores a DatabaseLog through the database DAL and then notifies
 * MessageLogEvent subscribers, LogMessage hands the entry to the platform's IDBLogging service,
 * and DaysToKeepLogs prunes old entries.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
namespace TALRAREL.Mobile.Utils
{
    public static class talrarelDatabaseLogging
    {
        public class MessageEventArgs : EventArgs
        {
            public string sMessage { get; set; }

            public talrarelLogType sMessageType { get; set; }

            public MessageEventArgs()
            {

            }
        }

        public enum talrarelLogType
        {
            ALL,
            ERROR,
            WARNING,
            INFO,
            TIME,
            OTHER,
            REQUEST,
            RESPONSE
        }

        /// <summary>
        /// Write-only: setting it runs a deletion with the given day count for every log type, ALL
        /// included, and keeps no value. Zero or a negative count deletes nothing.
        /// </summary>
        public static int DaysToKeepLogs
        {
            set
            {
                if (value > 0)
                {
                    talrarelDatabaseLogDAL dalDatabaseLog = new talrarelDatabaseLogDAL();
                    // Every log type is passed to the delete.
                    foreach (talrarelLogType logType in Enum.GetValues(typeof(talrarelLogType)))
                        dalDatabaseLog.DeleteLogs(value, logType);
                }
            }
        }

        public static void LogMessage(string sMessage,talrarelLogType sMessageType, string sStackTrace = "", string sException = "", string sInnerException = "",string sSessionID = "")
        {
            // Needs an IDBLogging implementation registered with DependencyService for the
            // platform. Unlike SaveLog, this method raises no MessageLogEvent here.
            DependencyService.Get<IDBLogging>().LogMessage(sMessage, sMessageType,sStackTrace,sException,sInnerException,sSessionID);
        }

        public static void SaveLog(string sMessage, talrarelLogType sMessageType = talrarelLogType.ERROR,
            long lMemoryUsage = 0, string sLocation = "", string sStackTrace = "", string sException = "" , string sInnerException = "", string sSessionID = "")
        {
            DatabaseLog log = new DatabaseLog();
            {
                // The time is stored in UTC, and the type is kept as its enum name, such as
                // "ERROR".
                log.LogTime = DateTime.Now.ToUniversalTime();
                log.LogType = sMessageType.ToString();
                log.LogDescription = sMessage;
                log.MemoryUsage = lMemoryUsage;
                log.Location = sLocation;
                log.StackTrace = sStackTrace;
                log.Exception = sException;
                log.InnerException = sInnerException;
                log.SessionID = sSessionID;
            }
            //Database for saving log
            talrarelDatabaseLogDAL dalLog = new talrarelDatabaseLogDAL();
            dalLog.Save(log, true);

            // The event is raised only after the save, with a null sender and only the message and
            // type. If the save throws, subscribers are not told.
            if (MessageLogEvent != null)
            {
                var oMessageEventArgs = new MessageEventArgs();
                oMessageEventArgs.sMessage = sMessage;
                oMessageEventArgs.sMessageType = sMessageType;
                MessageLogEvent(null, oMessageEventArgs);
            }
        }

        public static event EventHandler<MessageEventArgs> MessageLogEvent;
    }
}
