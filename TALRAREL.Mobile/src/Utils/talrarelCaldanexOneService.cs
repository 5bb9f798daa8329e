/*
 * Calls the cloud tenant service over HTTP and stores or shapes its answers through
 * talrarelConnectionProfileDAL. GetTenantsFromEmail brings the locally stored tenant list for an
 * email in line with the service's list. GetVoyagerProfiles trades an ID token for an access
 * token, fetches the profiles that token allows, and turns them into ConnectionProfile objects.
 * Both methods go through GetAsync, which returns the raw response body as a string whatever the
 * status. An empty or unreadable answer comes back as false or null, and GetVoyagerProfiles also
 * forces a logout when nothing usable is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Utils
{
    public class talrarelCaldanexOneService
    {
        /// <summary>
        /// Shape of one item in the profile list returned by the service, used only to deserialize
        /// that response.
        /// </summary>
        private class VoyagerProfile
        {
            public string WebshareURL { get; set; }
            public string DatabaseName { get; set; }
            public string Alias { get; set; }
            public string LoginType { get; set; }
        }
        /// <summary>
        /// Replaced with a new list on each GetVoyagerProfiles call that gets past the empty
        /// checks.
        /// </summary>
        List<ConnectionProfile> listConnectionProfile;
        readonly talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();

        public talrarelCaldanexOneService()
        {

        }

        /// <summary>
        /// Generic http get method
        /// </summary>
        /// <param name="url"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        async Task<string> GetAsync(string url, string accessToken = "")
        {
            // A new client is created and disposed on each call, so the bearer header set below
            // applies to this request only.
            using (var clientHttp = new HttpClient())
            {
                if (!string.IsNullOrWhiteSpace(accessToken))
                {
                    // Double quotes are stripped because the token may arrive as a JSON string
                    // literal; a value "\"abc\"" becomes the header "Bearer abc".
                    accessToken = accessToken.Replace("\"", "");                 
                    clientHttp.DefaultRequestHeaders.Add("Authorization", String.Format("Bearer {0}", accessToken));
                }

                HttpResponseMessage httpResponseMess = await clientHttp.GetAsync(url);
                if (httpResponseMess.StatusCode == HttpStatusCode.NotFound)
                {
                    url = url.Replace("/api/", "/yauthapi/");
                    httpResponseMess = await clientHttp.GetAsync(url);
                }
                return await httpResponseMess.Content.ReadAsStringAsync();
            }

        }

        /// <summary>
        /// Access Token to talk to the internet accessible API
        /// </summary>
        /// <param name="idToken"></param>
        /// <param name="tenantName"></param>
        /// <returns></returns>
        async Task<string> GetAccessToken(string idToken, string tenantName)
        {

            var caldanexOneProductionURL = talrarelConfigurations.CaldanexOneURI.AbsoluteUri;
            // The audience is the tenant name with "_ysimobile" appended, so tenant "acme" asks
            // for audience "acme_ysimobile".
            var sAccessTokenURL = $"{caldanexOneProductionURL}api/access?id_token={idToken}&audience={tenantName}_ysimobile";
            var accessToken = await GetAsync(sAccessTokenURL);

            // The body is the token as a JSON string, so its surrounding quotes are removed before
            // it is returned.
            accessToken = accessToken.Replace("\"", "");
            return accessToken;
        }

        public async Task<bool> GetTenantsFromEmail(string email)
        {
            // The email is escaped for the query string, and a null email is sent as an empty
            // value.
            var url = $"https://tenants.example/api/mobilepublic/tenantfromemail?email={Uri.EscapeDataString(email ?? string.Empty)}";
            CaldanexOneTenant newCaldanexOneTenant = null;
            var response = await GetAsync(url);
            var caldanexOneTenants = NewtonsoftUtil<List<CaldanexOneTenant>>.DeserializeObject(response);

            // A null result from deserialization and an empty list both return false, and both
            // leave stored tenants untouched.
            if (caldanexOneTenants != null)
            {
                if (caldanexOneTenants.Count() == 0)
                {
                    return false;
                }

                //Delete the old ones that no longer exist
                var listTenantProfiles = dalConnectionProfile.GetCaldanexOneTenantProfiles(email);
                // A stored tenant is deleted when no returned tenant has the same email and tenant
                // name, so tenants removed on the server disappear locally.
                foreach (var oldCaldanexOneTenant in listTenantProfiles)
                {
                    bool bFound = caldanexOneTenants.Where(tenant => tenant.UserEmail == oldCaldanexOneTenant.UserEmail
                    && tenant.TenantName == oldCaldanexOneTenant.TenantName).FirstOrDefault() != null;
                    if (!bFound)
                    {
                        dalConnectionProfile.Delete(oldCaldanexOneTenant);
                    }
                }

                foreach (var tenant in caldanexOneTenants)
                {
                    // Existing rows are found by tenant name alone and updated in place, so a
                    // refresh keeps their local-only fields such as IsDefault and UserProfileId.
                    // Unknown tenants become new rows.
                    newCaldanexOneTenant = dalConnectionProfile.GetCaldanexOneTenantByTenantName(tenant.TenantName);
                    if (newCaldanexOneTenant == null)
                    {
                        newCaldanexOneTenant = new CaldanexOneTenant();
                    }
                    newCaldanexOneTenant.TenantId = tenant.TenantId;
                    newCaldanexOneTenant.TenantName = tenant.TenantName;
                    newCaldanexOneTenant.TenantURL = tenant.TenantURL;
                    newCaldanexOneTenant.UserEmail = tenant.UserEmail;
                    newCaldanexOneTenant.CloudUserId = tenant.CloudUserId;
                    newCaldanexOneTenant.CompanyName = tenant.CompanyName;
                    newCaldanexOneTenant.CurrentCompany = tenant.CurrentCompany;
                    newCaldanexOneTenant.TenantPin = tenant.TenantPin;
                    dalConnectionProfile.Save(newCaldanexOneTenant);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the profiles allowed for the tenant, or null after forcing a logout when the
        /// service returns nothing, an empty list, or no profile of the configured type. The
        /// profiles are built but not saved here.
        /// </summary>
        public async Task<List<ConnectionProfile>> GetVoyagerProfiles(string userEmail, string idToken, string tenantName)
        {

            var caldanexOneProductionURL = talrarelConfigurations.CaldanexOneURI.AbsoluteUri;
            var sVoyagerProfileURL = $"{caldanexOneProductionURL}api/mobileprivate/voyagerprofiles";

            // The ID token is first exchanged for an access token, which then authorizes the
            // profile request.
            var accessToken = await GetAccessToken(idToken, tenantName);           
            var result = await GetAsync(sVoyagerProfileURL, accessToken);
            var voyagerProfiles = NewtonsoftUtil<List<VoyagerProfile>>.DeserializeObject(result);
            if (voyagerProfiles == null)
            {
                talrarelLoginPage.ForceLogOut();
                return null;
            }

            if (voyagerProfiles.Count() == 0)
            {
                talrarelLoginPage.ForceLogOut();
                return null;
            }

            listConnectionProfile = new List<ConnectionProfile>();
            if (voyagerProfiles != null)
            {
                List<VoyagerProfile> listVoyagerProfile;
                // The configured profile type filters by web share URL. For Voyager, URLs
                // containing "plus" in any case are dropped; for VoyagerPlus, only those are kept;
                // any other type keeps every profile.
                if (talrarelConfigurations.ConnectionProfileType == ConnectionProfileTypes.Voyager)
                {
                    listVoyagerProfile = voyagerProfiles.Where(x => !x.WebshareURL.ToLower().Contains("plus")).ToList();
                }
                else if (talrarelConfigurations.ConnectionProfileType == ConnectionProfileTypes.VoyagerPlus)
                {
                    listVoyagerProfile = voyagerProfiles.Where(x => x.WebshareURL.ToLower().Contains("plus")).ToList();
                }
                else
                {
                    listVoyagerProfile = voyagerProfiles;
                }
                if(listVoyagerProfile.Count()== 0)
                {
                    talrarelLoginPage.ForceLogOut();
                    return null;
                }
                foreach (var item in listVoyagerProfile)
                {
                    // A stored profile matching all four fields is reused as it is, so its saved
                    // settings, such as IsDefault, are kept.
                    var connectionProfileExisting = dalConnectionProfile.GetCaldanexOneProfile(item.WebshareURL, item.DatabaseName, item.Alias, item.LoginType);
                    if (connectionProfileExisting == null)
                    {
                        connectionProfileExisting = new ConnectionProfile();
                        connectionProfileExisting.AuthenticationMethod = AuthenticationMethods.CaldanexOne;
                        connectionProfileExisting.Alias = item.Alias;
                        connectionProfileExisting.WebShare = item.WebshareURL;
                        connectionProfileExisting.WebShareType = item.WebshareURL.ToLower().Contains("plus") ? WebshareTypes.VoyagerPlus : WebshareTypes.Voyager;
                        connectionProfileExisting.DatabaseServer = "";
                        connectionProfileExisting.DatabaseName = item.DatabaseName;
                        connectionProfileExisting.CredentialName = item.DatabaseName;
                        connectionProfileExisting.LoginType = item.LoginType;
                        connectionProfileExisting.IsAdvancedSecurity = true;
                        connectionProfileExisting.IsCaldanexOne = true;
                        connectionProfileExisting.IsDefault = false;
                    }
                    listConnectionProfile.Add(connectionProfileExisting);
                }

            }
            // CleanSettings runs only on this success path, after the list is built; the early
            // null returns skip it.
            dalConnectionProfile.CleanSettings();
            return listConnectionProfile;
        }
    }
}
