/*
 * Stored tenant record for one user email in the cloud tenant list. It doubles as an ILookup
 * entry, which shows the company name as the header and the tenant name as the detail.
 */
using System.ComponentModel;
using SQLite;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Models
{
    public class CaldanexOneTenant : talrarelBaseModel, ILookup
    {
		public long TenantId { get; set; }
		public string TenantName { get; set; }
		public string TenantURL { get; set; }
		public string UserEmail { get; set; }
		public long CloudUserId { get; set; }
		public string CompanyName { get; set; }
		public string CurrentCompany { get; set; }   
		public string TenantPin { get; set; }
		public long UserProfileId { get; set; }
		[DefaultValue(false)]
		public bool IsDefault { get; set; }

		[Ignore]
		public string LookupHeader => CompanyName;
		[Ignore]
		public string LookupDetail => TenantName;

		/// <summary>
		/// Marked Ignore, like the lookup members above, so SQLite-net maps no column for it and it
		/// is never saved. It holds only what is set in memory.
		/// </summary>
		[Ignore]
        public byte[] ImageInBytes { get; set; }

        [Ignore]
        public string Initials { get; set; }
    }
}
