/*
 * Base for the app's web API calls, built on the talrarel service. Its constructor picks a base
 * URL from the session domain, lets FM_SERVER_URL replace the host, adds device headers, and sets
 * the date format and timeout; each subclass constructor then sets Route and QueryParameters and
 * builds Url from them. Both send methods refuse to send when a stored access token fails the JWT
 * check. When a call fails, they replace the error message with one read from the JSON body, if
 * there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using FacilityManager.Interfaces;
using FacilityManager.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace FacilityManager.WebAPI
{
    public abstract class FMBaseWebApiService<T> : TALRAREL.Mobile.Utils.talrarelWebAPIService<T>
    {
        /// <summary>
        /// Must end with a slash, since subclasses join it to Route by plain string formatting.
        /// </summary>
        protected System.Uri BaseUrl { get; set; }

        protected string Route { get; set; }

        protected Dictionary<string, string> QueryParameters { get; set; }

        protected Dictionary<string, string> RequestHeaders { get; set; }

        /// <summary>
        /// Runs before every subclass constructor body, so BaseUrl, headers and timeout are already
        /// in place when the subclass builds Url.
        /// </summary>
        public FMBaseWebApiService(string className = null, string methodName = null, int recordsPerPage = 0, TimeSpan? timeout = null) : base(className, methodName, recordsPerPage)
        {
            BaseUrl = new System.Uri("https://app.vendordev.example/api/");
            // A domain ending in .com is used as the host itself; one containing any listed
            // environment marker (case-insensitive) gets a fixed suffix; any other becomes a
            // subdomain of the fixed host. The .com test comes first, so a marker domain ending in
            // .com takes that branch.
            if (!string.IsNullOrWhiteSpace(FMSession.Domain))
            {
                if (FMSession.Domain.EndsWith(".com", System.StringComparison.OrdinalIgnoreCase))
                {
                    BaseUrl = new System.Uri(string.Format("https://{0}/facilitymanager/api/", FMSession.Domain));
                }
                else if (FMSession.Domain.ToLower().Contains(".vendordev") || FMSession.Domain.ToLower().Contains(".vendorqa") || FMSession.Domain.ToLower().Contains(".vendorstage") || FMSession.Domain.ToLower().Contains(".vendordemo") || FMSession.Domain.ToLower().Contains(".vendorbeta") || FMSession.Domain.ToLower().Contains(".vendorsecurity"))
                {
                    BaseUrl = new System.Uri(string.Format("https://{0}.example/facilitymanager/api/", FMSession.Domain));
                }
                else
                {
                    BaseUrl = new System.Uri(string.Format("https://{0}.vendor.example/facilitymanager/api/", FMSession.Domain));
                }
            }
            // Applied last, so the override host wins over every branch above, including the
            // default.
            BaseUrl = ServerUrl(BaseUrl);

            this.SetFMRequestHeaders();
            // Dates are formatted to whole seconds, with no fraction and no time-zone offset.
            JsonSerializerSettings = new JsonSerializerSettings() { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss" };
            if (timeout.HasValue)
            {
                Timeout = timeout;
            }
            else
            {
                Timeout = TimeSpan.FromMinutes(2);
            }
        }

        /// <summary>
        /// Declared with new, so it hides the base method: only calls made through this type or a
        /// subclass get the token check and the error parsing.
        /// </summary>
        public async new Task<talrarelWebResponse<T>> SendWebRequestAsync(Dictionary<string, string> data = null, string AppName = "", string AppVersion = "", ContentDataType dataType = ContentDataType.FormUrlEncoded)
        {
            // A token that is present but fails IsJWTValid is cleared, and a 401 result comes back
            // without anything being sent; a null or blank token is not checked and the request
            // goes out.
            if (!string.IsNullOrWhiteSpace(FMSession.AccessToken) && !FacilityManager.Utils.Common.IsJWTValid(FMSession.AccessToken))
            {
                FMSession.AccessToken = null;
                return new talrarelWebResponse<T>()
                {
                    StatusCode = System.Net.HttpStatusCode.Unauthorized,
                    IsSuccess = false
                };
            }

            var response = await base.SendWebRequestAsync(data, AppName, AppVersion, dataType);
            if (!response.IsSuccess)
            {
                // A JSON message from the server replaces the error text; if none can be read, the
                // base message stays.
                string parseErrorMsg = this.TryParseJSONErrorResponse(response.RawResponse);
                if (!string.IsNullOrWhiteSpace(parseErrorMsg))
                {
                    response.ErrorMessage = parseErrorMsg;
                }
            }

            return response;
        }

        /// <summary>
        /// Same flow as the dictionary overload, but it sends a typed body, as JSON unless asked otherwise.
        /// </summary>
        public async new Task<talrarelWebResponse<T>> SendWebRequestAsync(T data, string AppName = "", string AppVersion = "", ContentDataType dataType = ContentDataType.JSON)
        {
            if (!string.IsNullOrWhiteSpace(FMSession.AccessToken) && !FacilityManager.Utils.Common.IsJWTValid(FMSession.AccessToken))
            {
                FMSession.AccessToken = null;
                return new talrarelWebResponse<T>()
                {
                    StatusCode = System.Net.HttpStatusCode.Unauthorized,
                    IsSuccess = false
                };
            }

            var response = await base.SendWebRequestAsync(data, AppName, AppVersion, dataType);
            if (!response.IsSuccess)
            {
                string parseErrorMsg = this.TryParseJSONErrorResponse(response.RawResponse);
                if (!string.IsNullOrWhiteSpace(parseErrorMsg))
                {
                    response.ErrorMessage = parseErrorMsg;
                }
            }

            return response;
        }

        /// <summary>
        /// Where FM_SERVER_URL is set, it is the host of every call instead of the one built from the
        /// company domain; the path stays.
        /// </summary>
        protected static System.Uri ServerUrl(System.Uri url)
        {
            string serverUrl = Environment.GetEnvironmentVariable("FM_SERVER_URL");
            // AbsolutePath is rooted, so any path in the variable is dropped and only its scheme,
            // host and port are kept; a value that isn't an absolute URI makes the Uri constructor
            // throw.
            return string.IsNullOrWhiteSpace(serverUrl) ? url : new System.Uri(new System.Uri(serverUrl), url.AbsolutePath);
        }

        protected string GetQueryParameterString()
        {
            if (QueryParameters == null || QueryParameters.Count == 0)
            {
                return "";
            }
            // Keys are used as they are and values are URL-encoded: {page: 2, q: "a b"} gives
            // "?page=2&q=a+b", with pairs in dictionary order.
            return "?" + string.Join("&", QueryParameters.Select(param => string.Format("{0}={1}", param.Key, System.Web.HttpUtility.UrlEncode(param.Value))));
        }

        private void SetFMRequestHeaders()
        {
            AdditionalRequestHeaders = new List<KeyValuePair<string, string>>();
            // DependencyService.Get returns null when no platform implementation is registered,
            // and the header calls below would then throw.
            var deviceInfo = DependencyService.Get<IDeviceInfo>();
            var appVersion = DependencyService.Get<IAppVersion>();
            AdditionalRequestHeaders.Add(new KeyValuePair<string, string>("AppVersion", appVersion.GetAppVersion()));
            AdditionalRequestHeaders.Add(new KeyValuePair<string, string>("DeviceManufacturer", deviceInfo.GetDeviceManufacturer()));
            AdditionalRequestHeaders.Add(new KeyValuePair<string, string>("DeviceModel", deviceInfo.GetDeviceModel()));
            AdditionalRequestHeaders.Add(new KeyValuePair<string, string>("DevicePlatform", deviceInfo.GetDevicePlatform()));
            AdditionalRequestHeaders.Add(new KeyValuePair<string, string>("DevicePlatformVersion", deviceInfo.GetDevicePlatformVersion()));
        }

        /// <summary>
        /// Returns "Message" if it is non-blank, else "error_description", else null. A body that
        /// isn't a JSON object, including a null or HTML body, ends in the catch and also yields
        /// null.
        /// </summary>
        private string TryParseJSONErrorResponse(string response)
        {
            string result = null;
            try
            {
                JObject ErrorResult = JObject.Parse(response);
                if (ErrorResult["Message"] != null && !string.IsNullOrWhiteSpace(ErrorResult["Message"].ToString()))
                {
                    result = ErrorResult["Message"].ToString();
                }
                else if (ErrorResult["error_description"] != null && !string.IsNullOrWhiteSpace(ErrorResult["error_description"].ToString()))
                {
                    result = ErrorResult["error_description"].ToString();
                }
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }
    }
}
