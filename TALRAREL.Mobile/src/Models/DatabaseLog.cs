using System;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Models
{
    /// <summary>
    /// Database log.
    /// </summary>
    public class DatabaseLog : talrarelBaseModel
    {
        /// <summary>
        /// Gets or sets the type of the log.
        /// </summary>
        /// <value>The type of the log.</value>
        public string LogType { get; set; }

        /// <summary>
        /// Gets or sets the log time.
        /// </summary>
        /// <value>The log time.</value>
        public DateTime LogTime { get; set; }

        /// <summary>
        /// Gets or sets the log description.
        /// </summary>
        /// <value>The log description.</value>
        public string LogDescription { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the stack trace.
        /// </summary>
        /// <value>The stack trace.</value>
        public string StackTrace { get; set; }

        /// <summary>
        /// Gets or sets the exception.
        /// </summary>
        /// <value>The exception.</value>
        public string Exception { get; set; }

        /// <summary>
        /// Gets or sets the memory usage.
        /// </summary>
        /// <value>The memory usage.</value>
        public long MemoryUsage { get; set; }

        /// <summary>
        /// Gets or sets the inner exception.
        /// </summary>
        /// <value>The inner exception.</value>
        public string InnerException { get; set; }

        /// <summary>
        /// Gets or sets the session I.
        /// </summary>
        /// <value>The session I.</value>
        public string SessionID { get; set; }
    }
}
