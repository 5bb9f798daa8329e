/*
 * Contract for logging a message of a given talrarelLogType, with optional stack trace, exception
 * and session details that default to empty strings.
 */
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Interfaces
{
    public interface IDBLogging
    {
        void LogMessage(string sMessage, talrarelDatabaseLogging.talrarelLogType sMessageType, string sStackTrace = "", string sException = "", string sInnerException = "", string sSessionID = "");        
    }
}
