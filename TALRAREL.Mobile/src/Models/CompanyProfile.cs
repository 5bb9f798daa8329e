/*
 * Company connection settings: codes, web addresses, database server and name, and credential
 * details. Kept as a stored model row.
 */
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Models
{
	public class CompanyProfile : talrarelBaseModel
    {
        public string CompanyCode { get; set; }
        public string VoyURL { get; set; }
        public string VoyPlusURL { get; set; }
        public string DBName { get; set; }
        public string DBServer { get; set; }
        public string HasAdvancedSecurity { get; set; }
        public string CredentialName { get; set; }
        public string ForeignDBCode { get; set; }
    }
}
