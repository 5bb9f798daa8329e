/*
 * Builds a GET request to the userprofile route on a host chosen from FMSession.Domain. The base
 * constructor first sets the headers, the timeout and a BaseUrl ending in /facilitymanager/api/.
 * This constructor replaces that BaseUrl with one ending in /api/, applies the FM_SERVER_URL
 * override and then composes Url.
 */
using System.Collections.Generic;
using FacilityManager.Models;
using FacilityManager.Utils;
using Xamarin.Forms;

namespace FacilityManager.WebAPI
{
    public class UserProfileService : FMBaseWebApiService<UserProfile>
    {
        /// <summary>
        /// Host selection follows the same rules as login. No query parameters are set, so the
        /// query string stays empty.
        /// </summary>
        public UserProfileService(Dictionary<string, string> queryParameters = null)
        {
            DoGet = true;
            // Fallback host used when the session domain is blank.
            BaseUrl = new System.Uri("https://app.vendordev.example/api/");
            if (!string.IsNullOrWhiteSpace(FMSession.Domain))
            {
                if (FMSession.Domain.EndsWith(".com", System.StringComparison.OrdinalIgnoreCase))
                {
                    BaseUrl = new System.Uri(string.Format("https://{0}/api/", FMSession.Domain));
                }
                else if (FMSession.Domain.ToLower().Contains(".vendordev") || FMSession.Domain.ToLower().Contains(".vendorqa") || FMSession.Domain.ToLower().Contains(".vendorstage") || FMSession.Domain.ToLower().Contains(".vendordemo") || FMSession.Domain.ToLower().Contains(".vendorbeta") || FMSession.Domain.ToLower().Contains(".vendorsecurity"))
                {
                    BaseUrl = new System.Uri(string.Format("https://{0}.example/api/", FMSession.Domain));
                }
                else
                {
                    BaseUrl = new System.Uri(string.Format("https://{0}.vendor.example/api/", FMSession.Domain));
                }
            }
            BaseUrl = ServerUrl(BaseUrl);

            Route = "userprofile";
            Url = new System.Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
