/*
 * Builds the GET request that looks up a user's authentication type, with the host taken from the
 * domain argument rather than the session. The base constructor runs first and sets the headers,
 * the timeout and a session-based BaseUrl. This constructor then replaces that BaseUrl with one
 * ending in /api/.
 */
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class AuthenticationTypeService : FMBaseWebApiService<AuthenticationType>
    {
        public AuthenticationTypeService(string domain, string userName)
        {
            DoGet = true;
            // Fallback host used when the domain is blank.
            BaseUrl = new System.Uri("https://app.vendordev.example/api/");
            if (!string.IsNullOrWhiteSpace(domain))
            {
                if (domain.EndsWith(".com", System.StringComparison.OrdinalIgnoreCase))
                {
                    BaseUrl = new System.Uri(string.Format("https://{0}/api/", domain));
                }
                else if (domain.ToLower().Contains(".vendordev") || domain.ToLower().Contains(".vendorqa") || domain.ToLower().Contains(".vendorstage") || domain.ToLower().Contains(".vendordemo") || domain.ToLower().Contains(".vendorbeta") || domain.ToLower().Contains(".vendorsecurity"))
                {
                    BaseUrl = new System.Uri(string.Format("https://{0}.example/api/", domain));
                }
                else
                {
                    BaseUrl = new System.Uri(string.Format("https://{0}.vendor.example/api/", domain));
                }
            }
            BaseUrl = ServerUrl(BaseUrl);

            Route = "common/GetAuthenticationType";
            QueryParameters = new Dictionary<string, string>()
            {
                { "UserName", userName }
            };
            // BaseUrl ends in a slash, so userName j@x yields
            // .../api/common/GetAuthenticationType?UserName=j%40x.
            Url = new System.Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
