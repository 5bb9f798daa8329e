/*
 * Login details kept as a stored row, covering both standard and cloud tenant sign-in, with the
 * tokens returned by the latter.
 */
namespace TALRAREL.Mobile.Models
{
    internal class LoginInfo : talrarelBaseModel
    {
		public string UserName { get; set; }
		public string Password { get; set; }
		public bool RememberMe { get; set; }
		public bool IsCaldanexOneLogin { get; set; }
		public string UserEmail { get; set; }
		public string CompanyCode { get; set; }
		public string TenantName { get; set; }
		public string ID_Token { get; set; }
		public string Access_Token { get; set; }
	}
}
