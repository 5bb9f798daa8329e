/*
 * Records when a named method last synced for a given database.
 */
using System;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Models
{
    public class SyncMaster : talrarelBaseModel
    {
		public string DatabaseName { get; set; }
		public string MethodName { get; set; }
		public DateTime LastSyncDateTime { get; set; }
    }
}
