/*
 * Sends a GET, or a POST with an empty body, to Url with the parameters in the query string, and
 * reports the result as a talrarelWebResponse<T>. The reply holds a success flag, the status code,
 * the raw body and either a typed result or a message. Before sending, it saves a call record
 * through talrarelWebServiceCallsDAL and keeps that record's handle in dtHandle. If the handle is
 * gone when the reply arrives, the call fails as an expired session. The body is parsed as bytes
 * when T is object, and otherwise as a JSON Status and Message envelope. Caught exceptions are
 * sorted by their message text into network, timeout or logged errors.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.BaseData;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Set Url, and DoGet if needed, before calling SendWebRequestAsync, because the call reads
    /// both and rewrites Url.
    /// </summary>
    public class talrarelCafeWebService<T>
    {
        /// <summary>
        /// Built up only in the catch blocks. It is a field, so it outlives a single call on the
        /// same instance.
        /// </summary>
        string sErrorLog = string.Empty;

        /// <summary>
        /// Must be set to a usable address. An empty or white-space Url gives "Invalid URL." and no
        /// request is sent.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// False sends a POST with an empty string body, so in both modes the parameters travel
        /// only in the query string.
        /// </summary>
        public bool DoGet { get; set; }

        /// <summary>
        /// Appends the parameters to Url as a query string, records the call, then sends a GET or
        /// an empty POST and maps the outcome to a friendly message.
        /// </summary>
        public async Task<talrarelWebResponse<T>> SendWebRequestAsync(Dictionary<string, string> Params)
        {
            // A new HttpClient is made for each call. A request cut off by its timeout surfaces as
            // the TaskCanceledException handled below.
            var httpClient = new HttpClient();
            // Created before the try, so the catch blocks can fill in and return this same object.
            talrarelWebResponse<T> webResponse = new talrarelWebResponse<T>();

            // Declared outside the try so the catch blocks can put any body already read into
            // RawResponse. It stays empty when the failure comes before the body is read.
            string sWebResponse = string.Empty;
            // Set only when there are parameters, so a call without parameters logs no URL.
            string sURLWithoutPassword = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(Url))
                {
                    // A null Params throws here, and the general catch logs it as an unrecognised
                    // error.
                    if (Params.Count > 0)
                    {
                        // Url itself is changed, so calling again on the same instance adds the
                        // parameters a second time.
                        Url = Url.Trim() + "?";
                        sURLWithoutPassword = Url;
                    }

                    foreach (var eParam in Params)
                    {
                        string sQueryPair = Uri.EscapeDataString(eParam.Key ?? string.Empty) + "=" +
                            Uri.EscapeDataString(eParam.Value ?? string.Empty);
                        // Every pair is preceded by "&", so the query begins "?&".
                        Url = Url + "&" + sQueryPair;
                        // A parameter named password in any case is left out of the copy used in
                        // error logs; a null key throws here.
                        if(eParam.Key.ToLower() != "password")
                        {
                            sURLWithoutPassword = sURLWithoutPassword + "&" + sQueryPair;
                        }
                    }

                    // Created on first use and then reused by later calls on this instance.
                    if (dalWebServiceCalls == null)
                    {
                        dalWebServiceCalls = new talrarelWebServiceCallsDAL();
                    }

                    WebServiceCalls eWebServiceCall = new WebServiceCalls();

                    // Saves a call record and keeps its handle; if the handle is gone when the
                    // reply arrives, the session counts as expired.
                    Int64 lID = dalWebServiceCalls.Save(eWebServiceCall, true);
                    // Read back right after saving, and checked again once the reply arrives.
                    dtHandle = dalWebServiceCalls.GetHandle(lID);

                    HttpResponseMessage responseMessage;
                    if (DoGet)
                    {
                        responseMessage = await httpClient.GetAsync(Url);
                    }
                    else
                    {
                        responseMessage = await httpClient.PostAsync(Url, new StringContent(""));
                    }

                    // Stored before the session check, so even a "Session Expired." result carries
                    // the HTTP status.
                    webResponse.StatusCode = responseMessage.StatusCode;

                    // Checked before the body is read, so a reply to an expired session is thrown
                    // away unread.
                    if (!dalWebServiceCalls.HandleExists(dtHandle))
                    {
                        webResponse.IsSuccess = false;
                        webResponse.ErrorMessage = "Session Expired.";
                        return webResponse;
                    }


                    // With T as object the body is returned as a byte array, and RawResponse holds
                    // only the array's type name.
                    if (typeof(T) == typeof(object))
                    {
                        // The bytes are boxed as object, so the cast to T below is valid only in
                        // this branch, where T is object.
                        object oWebResponse = await responseMessage.Content.ReadAsByteArrayAsync();
                        webResponse.IsSuccess = responseMessage.IsSuccessStatusCode;
                        webResponse.RawResponse = oWebResponse.ToString();
                        if (webResponse.IsSuccess)
                            webResponse.Response = (T)oWebResponse;
                        else
                            webResponse.ErrorMessage = responseMessage.StatusCode.ToString();
                        // For T as object the status code alone decides success; no envelope is
                        // parsed.
                        return webResponse;
                    }
                    else
                    {
                        // Read before the status is examined, so every error branch below can keep
                        // the body in RawResponse.
                        sWebResponse = await responseMessage.Content.ReadAsStringAsync();

                        switch (responseMessage.StatusCode)
                        {
                            // Uses the server's reason phrase, not a fixed message.
                            case HttpStatusCode.BadRequest:
                                webResponse.IsSuccess = false;
                                webResponse.RawResponse = sWebResponse;
                                webResponse.ErrorMessage = responseMessage.ReasonPhrase;
                                return webResponse;

                            // 401 and 403 both give the same credentials message.
                            case HttpStatusCode.Unauthorized:
                            case HttpStatusCode.Forbidden:
                                webResponse.IsSuccess = false;
                                webResponse.RawResponse = sWebResponse;
                                webResponse.ErrorMessage = "Access Denied. Invalid username or password.";
                                return webResponse;

                            case HttpStatusCode.NotFound:
                                webResponse.IsSuccess = false;
                                webResponse.RawResponse = sWebResponse;
                                webResponse.ErrorMessage = "Website not found.";
                                return webResponse;

                            case HttpStatusCode.ServiceUnavailable:
                                webResponse.IsSuccess = false;
                                webResponse.RawResponse = sWebResponse;
                                webResponse.ErrorMessage = "Website is unavailable.";
                                return webResponse;

                            // Every other status, 2xx and errors such as 500 alike, ends here, and
                            // the body decides the outcome.
                            default:
                                // A body reporting an error status is turned into its Message text
                                // whatever the HTTP code.
                                if (sWebResponse.Contains("\"status\": \"Error\""))
                                {
                                    // Only a shape for DeserializeAnonymousType; only status and
                                    // Message are read from the body.
                                    var errorDef = new { status = "", Message = "" };
                                    // The check above is an exact substring with one space after
                                    // the colon, so a body written as "status":"Error" skips this
                                    // branch and goes on to the envelope parse.
                                    var errorObj = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(sWebResponse, errorDef);

                                    webResponse.IsSuccess = false;
                                    webResponse.RawResponse = sWebResponse;
                                    webResponse.ErrorMessage = errorObj.Message;
                                    return webResponse;
                                }
                                
                                // Otherwise the body must be a Status and Message envelope, and
                                // Message is the typed result.
                                var oWebResponse = NewtonsoftUtil<talrarelCafeWebResponse>.DeserializeObject(sWebResponse);

                                // The compare ignores case, so "Success" and "SUCCESS" both pass.
                                // A null Status makes ToLower throw, and the general catch reports
                                // that.
                                if (oWebResponse.Status.ToLower() != "success")
                                {
                                    webResponse.IsSuccess = false;
                                    webResponse.RawResponse = sWebResponse;
                                    // Message has type T here, so the text shown is T's ToString.
                                    // A null Message throws into the general catch.
                                    webResponse.ErrorMessage = oWebResponse.Message.ToString();
                                    return webResponse;
                                }

                                // A success envelope on a non-success HTTP code still fails, with
                                // the status code as its message.
                                if (responseMessage.IsSuccessStatusCode)
                                {
                                    webResponse.IsSuccess = true;
                                    webResponse.RawResponse = sWebResponse;
                                    // The typed result is the envelope's Message, not the whole
                                    // body.
                                    webResponse.Response = oWebResponse.Message;
                                }
                                else
                                {
                                    webResponse.IsSuccess = false;
                                    webResponse.RawResponse = sWebResponse;
                                    webResponse.ErrorMessage = responseMessage.StatusCode.ToString();
                                }
                                return webResponse;
                        }

                    }
                }

                // Reached only when Url is empty or white space.
                webResponse.IsSuccess = false;
                webResponse.ErrorMessage = "Invalid URL.";
                return webResponse;

            }
            catch(TaskCanceledException exTasKCanceled)
            {
                // Any body already read is kept even though the request was cancelled.
                webResponse.IsSuccess = false;
                webResponse.RawResponse = sWebResponse;

                // When its token was never cancelled, the cancellation came from the HttpClient
                // timeout.
                if(!exTasKCanceled.CancellationToken.IsCancellationRequested)
                {
                    // Request timed out.
                    webResponse.ErrorMessage = "The server is taking longer than expected. Please try again after some time.";
                }
                else
                {
                    // An explicit cancel is logged with the message, status code and password-free
                    // URL.
                    if (exTasKCanceled.Message != null)
                        sErrorLog = "Task Canceled Exception. Error: " + exTasKCanceled.Message + ". ";

                    // Only the direct inner exception is added to the log text.
                    if (exTasKCanceled.InnerException != null && exTasKCanceled.InnerException.Message != null)
                        sErrorLog = sErrorLog + "Inner Error: " + exTasKCanceled.InnerException.Message + ". ";

                    // webResponse is set before the try, so this test always passes. The status
                    // code is always logged, whatever value it holds when no reply came.
                    if (webResponse != null)
                        sErrorLog = sErrorLog + "HTTP Status Code: " + webResponse.StatusCode.ToString() + ". ";

                    if (!string.IsNullOrWhiteSpace(sURLWithoutPassword))
                        sErrorLog = sErrorLog + "URL: " + sURLWithoutPassword + ". ";

                    webResponse.ErrorMessage = sErrorLog;
                    // Logs through the platform logging service as an ERROR entry.
                    talrarelDatabaseLogging.LogMessage(sErrorLog, talrarelDatabaseLogging.talrarelLogType.ERROR);
                }
                return webResponse;
            }
            catch (Exception ex)
            {
                // Every exception other than TaskCanceledException lands here, including errors
                // from parsing the body.
                webResponse.IsSuccess = false;
                webResponse.RawResponse = sWebResponse;

                //Application cannot connect to internet
                if (ex.Message.ToLower().Contains("nameresolutionfailure") ||
                    ex.Message.ToLower().Contains("network is unreachable") ||
                    ex.Message.ToLower().Contains("network subsystem is down") ||
                    ex.Message.ToLower().Contains("connection refused") ||
                    ex.Message.ToLower().Contains("connectfailure") ||
                    ex.Message.ToLower().Contains("unable to read data from the transport connection") ||
                    ex.Message.ToLower().Contains("connection reset by peer") ||
                    ex.Message.ToLower().Contains("network connection was lost") ||
                    ex.Message.ToLower().Contains("unable to resolve host") ||
                    ex.Message.ToLower().Contains("internet connection appears to be offline") ||
                    ex.Message.ToLower().Contains("software caused connection abort") ||
                    ex.Message.ToLower().Contains("hostname could not be found") ||
                    ex.Message.ToLower().Contains("failed to connect") ||
                    ex.Message.ToLower().Contains("socket closed") ||
                    ex.Message.ToLower().Contains("unexpected end of stream on connection")||
                    (ex.InnerException != null &&
                    (ex.InnerException.Message.ToLower().Contains("nameresolutionfailure") ||
                    ex.InnerException.Message.ToLower().Contains("network is unreachable") ||
                    ex.InnerException.Message.ToLower().Contains("network subsystem is down") ||
                    ex.InnerException.Message.ToLower().Contains("connection refused") ||
                    ex.InnerException.Message.ToLower().Contains("connectfailure") ||
                    ex.InnerException.Message.ToLower().Contains("unable to read data from the transport connection") ||
                    ex.InnerException.Message.ToLower().Contains("connection reset by peer") ||
                    ex.InnerException.Message.ToLower().Contains("network connection was lost") ||
                    ex.InnerException.Message.ToLower().Contains("unable to resolve host") ||
                    ex.InnerException.Message.ToLower().Contains("internet connection appears to be offline") ||
                    ex.InnerException.Message.ToLower().Contains("software caused connection abort") ||
                    ex.InnerException.Message.ToLower().Contains("hostname could not be found") ||
                    ex.InnerException.Message.ToLower().Contains("failed to connect") ||
                    ex.InnerException.Message.ToLower().Contains("socket closed") ||
                    ex.InnerException.Message.ToLower().Contains("unexpected end of stream on connection"))
                    )
                    )
                {
                    // Chosen when the message of the exception or its direct inner exception,
                    // lowercased, contains any of the listed phrases. Deeper inner exceptions are
                    // not looked at.
                    webResponse.ErrorMessage = "Unable to connect to the server. Please check your network connection.";
                }

                //Application timed out because of slow network
                else if (ex.Message.ToLower().Contains("operation has timed out") ||
                         ex.Message.ToLower().Contains("connection timed out") ||
                         ex.Message.ToLower().Contains("operation was canceled") ||
                         ex.Message.ToLower().Contains("timeout") ||
                         ex.Message.ToLower().Contains("task was canceled") ||
                         ex.Message.ToLower().Contains("read timed out") ||
                         (ex.InnerException != null &&
                         (ex.InnerException.Message.ToLower().Contains("operation has timed out") ||
                         ex.InnerException.Message.ToLower().Contains("connection timed out") ||
                         ex.InnerException.Message.ToLower().Contains("operation was canceled") ||
                         ex.InnerException.Message.ToLower().Contains("timeout") ||
                         ex.InnerException.Message.ToLower().Contains("task was canceled") ||
                         ex.InnerException.Message.ToLower().Contains("read timed out"))
                         )
                        )
                {
                    // Tested only after the network phrases, so a message holding both kinds gets
                    // the network message. The bare word "timeout" alone is enough to match.
                    webResponse.ErrorMessage = "The server is taking longer than expected. Please try again after some time.";
                }

                else
                {
                    // Only unrecognised failures are written to the error log.
                    if (ex.Message != null)
                        sErrorLog = "Exception. Error: " + ex.Message + ". ";

                    // The log text builds up in a fixed order, for example "Exception. Error: X.
                    // Inner Error: Y. HTTP Status Code: Z. URL: U. ", and parts without a value
                    // are left out.
                    if (ex.InnerException != null && ex.InnerException.Message != null)
                        sErrorLog = sErrorLog + "Inner Error: " + ex.InnerException.Message + ". ";

                    if (webResponse != null)
                        sErrorLog = sErrorLog + "HTTP Status Code: " + webResponse.StatusCode.ToString() + ". ";

                    if (!string.IsNullOrWhiteSpace(sURLWithoutPassword))
                        sErrorLog = sErrorLog + "URL: " + sURLWithoutPassword + ". ";

                    // The same diagnostic text is used both as the message returned to the caller
                    // and as the database log entry.
                    webResponse.ErrorMessage = sErrorLog;
                    talrarelDatabaseLogging.LogMessage(sErrorLog,talrarelDatabaseLogging.talrarelLogType.ERROR);
                }
                // Each branch above sets only ErrorMessage, so every general failure comes back
                // with IsSuccess false.
                return webResponse;
            }
        }

        /// <summary>
        /// The JSON envelope for non-byte replies. Status carries the outcome, and Message carries
        /// the typed result on success or the error detail otherwise.
        /// </summary>
        private class talrarelCafeWebResponse
        {
            /// <summary>
            /// Compared to "success" while ignoring case.
            /// </summary>
            public string Status { get; set; }

            /// <summary>
            /// Holds the payload of type T that becomes Response on success.
            /// </summary>
            public T Message { get; set; }
        }

        /// <summary>
        /// Created lazily on the first request and reused by later calls on this instance.
        /// </summary>
        talrarelWebServiceCallsDAL dalWebServiceCalls;
        /// <summary>
        /// Holds the handle of the most recent call on this instance. It is set after the call
        /// record is saved and checked when the reply arrives.
        /// </summary>
        DateTime dtHandle;
    }
}
