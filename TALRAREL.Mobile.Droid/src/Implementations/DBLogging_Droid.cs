/*
 * Logs a message through talrarelDatabaseLogging.SaveLog after adding two details it gathers
 * itself. One is the process's private memory in whole mebibytes; the other is the type and method
 * name found two frames up the call stack.
 */
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;
using System.Diagnostics;

using AndroidApp = Android.App;
using Android.Runtime;

[assembly: Xamarin.Forms.Dependency(typeof(TALRAREL.Mobile.Droid.Implementations.DBLogging_Droid))]

namespace TALRAREL.Mobile.Droid.Implementations
{
    public class DBLogging_Droid: IDBLogging
    {
        public void LogMessage(string sMessage, talrarelDatabaseLogging.talrarelLogType sMessageType, string sStackTrace = "", string sException = "", string sInnerException = "", string sSessionID = "")
        {
            StackTrace stackTrace = new StackTrace();            // get call stack
            // Frame 0 is this method and frame 1 its direct caller, so index 2 names the method
            // one level above that.
            StackFrame stackFrame = stackTrace.GetFrame(2);  // get calling method
            System.Reflection.MethodBase sm = stackFrame.GetMethod();

            long lRAMused;
            using (Process proc = Process.GetCurrentProcess())
            {
                lRAMused = proc.PrivateMemorySize64;
            }
            // Integer division by 1024×1024 drops any fraction, e.g. 157,286,400 bytes becomes
            // 150.
            lRAMused = lRAMused / 1048576;

            string sEventorigin = sm.DeclaringType.ToString() + "." + sm.Name;
            talrarelDatabaseLogging.SaveLog(sMessage, sMessageType, lRAMused, sEventorigin, sStackTrace, sException, sInnerException, sSessionID);
        }
    }
}
