/*
 * Fetches a JSON list from a URL through talrarelWebAPIService and unwraps an envelope whose
 * ErrorCode must be OK for its Response items to be returned. On any failure the method returns
 * null and records why in IsSuccess and ErrorMessage, which hold only the outcome of the latest
 * call on this instance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TALRAREL.Mobile.Utils
{
    public class talrarelCafeWebAPIService<T>
    {
        bool isSuccess;
        string errorMessage;
        public bool IsSuccess
        {
            get { return isSuccess; }
        }
        public string ErrorMessage
        {
            get { return errorMessage; }
        }
        public async Task<IEnumerable<T>> SendWebRequestAsync(string URL)
        {
            try
            {
                var oWebResponse = await new talrarelWebAPIService<talrarelCafeWebResponse>("", 0)
                {
                    Url = new Uri(URL)
                }.SendWebRequestAsync(new Dictionary<string, string>(), "", "", ContentDataType.JSON);
                // Both the transport and the envelope must succeed. A delivered response with any
                // other code yields null with "Unknown Error".
                if (oWebResponse.IsSuccess && oWebResponse.Response.ErrorCode == ErrorCodeEnum.OK)
                {
                    isSuccess = true;
                    errorMessage = "";
                    return oWebResponse.Response.Response;
                }
                isSuccess = false;
                errorMessage = "Unknown Error";
                return null;
            }
            catch (Exception ex)
            {
                // This also covers a malformed URL, since new Uri throws before any request is
                // sent.
                isSuccess = false;
                errorMessage = ex.Message;
                return null;
            }
        }

        enum ErrorCodeEnum : int
        {
            OK = 0,
            LoginError = 100,
            ApplicationError = 200,
            ParserError = 300,
            ValidationError = 400,
            InvalidParameterError = 500,
            RentCafeError = 1000,
            EmailError = 1001,
        }

        private class talrarelCafeWebResponse
        {
            public talrarelCafeWebResponse()
            {
                // Defaults to ApplicationError so that a payload which leaves ErrorCode unset does
                // not pass as OK.
                ErrorCode = ErrorCodeEnum.ApplicationError;
                ErrorMessage = "";
                ErrorTrace = "";
                Response = null;
            }
            public ErrorCodeEnum ErrorCode { get; set; }

            public string ErrorMessage { get; set; }

            public string ErrorTrace { get; set; }

            public IEnumerable<T> Response { get; set; }
        }
    }
}
