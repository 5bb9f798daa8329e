/*
 * Process-wide static store for the current login. IsUserLoggedIn in talrarelConfigurations fills
 * it from the stored login and default profile. CaldanexOneURI reads TenantName, and IsLoginValid
 * decides which database talrarelUserSettingsDAL uses. Nothing here resets the values.
 */
using System.Collections.Generic;

using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.BaseApp
{
    public static class talrarelSession
    {
        public static string UserName { get; set; }
        public static string UserPassword { get; set; }
        public static bool IsLoginValid { get; set; }
        public static ConnectionProfile CurrentProfile { get; set; }
        public static bool IsCaldanexOneLogin { get; set; }
        public static string UserEmail { get; set; }
        public static string CompanyCode { get; set; }
        public static List<Property> Properties { get; set; }
        public static string TenantName { get; set; }
        public static string ID_Token { get; set; }
        public static string Access_Token { get; set; }
    }
}
