/*
 * Builds the token request URL with the same domain rules as the base class, but with the API at
 * the root path instead of under the facilitymanager segment.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;
using FacilityManager.Utils;

namespace FacilityManager.WebAPI
{
    public class LoginService : FMBaseWebApiService<LoginResponse>
    {
        public LoginService(Dictionary<string, string> queryParameters = null)
        {
            // The base constructor has already run and set a BaseUrl with that extra segment; this
            // replaces it and keeps the base's headers, date format and timeout.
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
            // Needed again because the URL above is rebuilt from the domain; without it, the
            // override host would be lost.
            BaseUrl = ServerUrl(BaseUrl);

            Route = "oauth2/token";
            QueryParameters = queryParameters;
            Url = new System.Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
