/*
 * Sends one back-office request over HttpClient and maps the reply, or the exception it raises, to
 * a talrarelWebResponse<T>. A call first resolves Url from the default connection profile when
 * none is set. It then builds one of two header sets, depending on whether the address contains
 * "MobileService", and sends a GET or a POST. Next it checks the call handle taken at construction
 * and reads the body as bytes when T is object, or as text otherwise. Text replies pass through a
 * status-to-message switch and then JSON parsing into T. The two SendWebRequestAsync overloads
 * differ only in how the POST body is built.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Utils
{
  /// <summary>
  /// Wraps one back-office call. Each instance records a call handle when it is built, keeps its
  /// resolved Url and its page counter between calls, and returns every outcome as a
  /// talrarelWebResponse instead of throwing.
  /// </summary>
  public class talrarelWebAPIService<T>
  {
    /// <summary>
    /// Set once by each constructor from the key that Save returns. Both send overloads pass it to
    /// HandleExists after every response, and a false result ends the call with "Session Expired."
    /// whatever the HTTP status was.
    /// </summary>
    private DateTime dtHandle;
    /// <summary>
    /// Created by each constructor, used there to save the call record and read its handle, and
    /// reused by both send overloads for the session check.
    /// </summary>
    private talrarelWebServiceCallsDAL dalWebServiceCalls;
    /// <summary>
    /// When null at send time, it is built from the default profile's WebShare and stored, so later
    /// sends on the same instance reuse it. Setting it beforehand skips that lookup. An address
    /// without "MobileService" also moves the request to the bearer-token and extra-headers branch.
    /// </summary>
    public Uri Url { get; set; }
    /// <summary>
    /// Sent with MethodName as headers on MobileService addresses and appended to each detailed
    /// error log. The pair talrarelCommonService and Login also changes the message shown when the
    /// reply can't be parsed.
    /// </summary>
    public string ClassName { get; set; }
    public string MethodName { get; set; }
    /// <summary>
    /// Starts at 0 and is raised by one each time a paged request's headers are built, before the
    /// request is sent. So the first paged call sends 1 and the next sends 2, and a call that then
    /// fails has still advanced it. A new instance starts again from 0.
    /// </summary>
    public int PageNumber { get; private set; }
    /// <summary>
    /// Fixed by the constructor. A value of 0 makes paged requests send
    /// talrarelConfigurations.RecordsPerPage instead, while new talrarelWebAPIService&lt;T&gt;("X",
    /// 25) sends 25 on every paged call.
    /// </summary>
    public int RecordsPerPage { get; private set; }
    /// <summary>
    /// Read only on MobileService addresses. When false, the PageNumber and RecordsPerPage headers
    /// are both sent as "0" and the counter is left unchanged.
    /// </summary>
    public bool IsPaginationEnabled { get; set; }
    /// <summary>
    /// When true, a GET to Url with no body is sent, so the data argument and dataType have no
    /// effect.
    /// </summary>
    public bool DoGet { get; set; }
    /// <summary>
    /// Reaches the server only as a "True" or "False" header on MobileService addresses; it does
    /// not change how this class serializes or parses.
    /// </summary>
    public bool UseJavaScriptSerializer { get; set; }
    /// <summary>
    /// Copied to HttpClient.Timeout when set; null keeps the HttpClient default.
    /// </summary>
    public TimeSpan? Timeout { get; set; }
    /// <summary>
    /// When set, it is used both to serialize the JSON body and to parse the reply; null makes both
    /// steps use the NewtonsoftUtil calls without settings.
    /// </summary>
    public JsonSerializerSettings JsonSerializerSettings { get; set; }
    /// <summary>
    /// Added only when Url does not contain "MobileService"; MobileService requests ignore this
    /// list.
    /// </summary>
    public List<KeyValuePair<string, string>> AdditionalRequestHeaders { get; set; }

    /// <summary>
    /// An instance field, so its text persists between sends on the same instance. Each error path
    /// overwrites it with its first segment, then appends status, ClassName and MethodName.
    /// </summary>
    private string sErrorLog = string.Empty;

    /// <summary>
    /// Default form that targets talrarelCommonService. A recordsPerPage of 0 means the configured
    /// page size is used when paging is on.
    /// </summary>
    public talrarelWebAPIService(string methodName, int recordsPerPage = 0)
    {
      ClassName = "talrarelCommonService";
      MethodName = methodName;
      RecordsPerPage = recordsPerPage;
      if (dalWebServiceCalls == null)
      {
        dalWebServiceCalls = new talrarelWebServiceCallsDAL();
      }
      // Saves an empty WebServiceCalls record and keeps the handle GetHandle returns for its key.
      // HandleExists later tests this handle, so it has to be taken here, before any send.
      var wwCall = new WebServiceCalls();
      long iWSCallKey = dalWebServiceCalls.Save(wwCall, true);
      dtHandle = dalWebServiceCalls.GetHandle(iWSCallKey);
    }

    /// <summary>
    /// Same as the default form but with an explicit ClassName. That name is sent as a header and,
    /// together with MethodName, selects the message for a reply that can't be parsed.
    /// </summary>
    public talrarelWebAPIService(string className, string methodName, int recordsPerPage = 0)
    {
      ClassName = className;
      MethodName = methodName;
      RecordsPerPage = recordsPerPage;
      if (dalWebServiceCalls == null)
      {
        dalWebServiceCalls = new talrarelWebServiceCallsDAL();
      }
      var wwCall = new WebServiceCalls();
      long iWSCallKey = dalWebServiceCalls.Save(wwCall, true);
      dtHandle = dalWebServiceCalls.GetHandle(iWSCallKey);
    }

    /// <summary>
    /// Posts the dictionary as form fields for FormUrlEncoded, as a JSON object for JSON, and as an
    /// empty body for any other ContentDataType. Blank AppName and AppVersion fall back to
    /// talrarelConfigurations. The steps run in a fixed order, and each can end the call: address,
    /// headers, send, session check, byte download, status switch, JSON parse.
    /// </summary>
    public async Task<talrarelWebResponse<T>> SendWebRequestAsync(Dictionary<string, string> data = null, string AppName = "", string AppVersion = "", ContentDataType dataType = ContentDataType.JSON)
    {
      // A fresh DAL for this call, read for the default profile when the address is built and
      // again for the Basic-auth headers.
      var dalConnectionProfile = new talrarelConnectionProfileDAL();
      var connectionProfile = new ConnectionProfile();

      var webResponse = new talrarelWebResponse<T>();
      HttpResponseMessage responseMessage = null;
      string sWebResponse = string.Empty;

      if (Url == null)
      {
        try
        {
          // connectionProfile is loaded here to resolve Url. The Basic-auth branch below loads it
          // again, so its database headers are filled on every call.
          connectionProfile = dalConnectionProfile.GetDefaultProfile();
          if (connectionProfile != null)
          {
            // With one-login, the address carries the current profile's Alias as a query value.
            // For a WebShare W and Alias A it becomes "W/api/mobile/MobileService?LoginAlias=A";
            // otherwise it is "W/pages/MobileService.ashx". Both contain "MobileService", so a Url
            // built here always takes the first header branch below.
            if (talrarelSession.IsCaldanexOneLogin)
            {
              Url = new Uri(connectionProfile.WebShare + "/api/mobile/MobileService?LoginAlias=" + talrarelSession.CurrentProfile.Alias);
            }
            else
            {
              Url = new Uri(connectionProfile.WebShare + "/pages/MobileService.ashx");
            }
          }
          else
          {
            // No default profile ends the call before any request. Only ErrorMessage is set and
            // nothing is logged.
            webResponse.ErrorMessage = "User Profile not set. Please select default profile.";
            return webResponse;
          }
        }
        catch (Exception Ex)
        {
          // A WebShare that does not form an absolute URI makes new Uri throw and lands here, as
          // do profile read failures. Each part of the log line is added only when its value
          // exists. The status is whatever the new response holds, since nothing has been sent
          // yet.
          if (Ex.Message != null)
          {
            sErrorLog = "Error: " + Ex.Message + ". ";
          }
          if (Ex.InnerException != null && Ex.InnerException.Message != null)
          {
            sErrorLog += "Inner Error: " + Ex.InnerException.Message + ". ";
          }
          if (webResponse != null)
          {
            sErrorLog += "HTTP Status Code: " + webResponse.StatusCode + ". ";
          }
          if (!string.IsNullOrWhiteSpace(ClassName))
          {
            sErrorLog += "Class Name: " + ClassName + ". ";
          }
          if (!string.IsNullOrWhiteSpace(MethodName))
          {
            sErrorLog += "Method Name: " + MethodName + ". ";
          }
          // Unlike the parse-failure path, the user sees the same detailed text that is logged.
          webResponse.ErrorMessage = sErrorLog;
          talrarelDatabaseLogging.LogMessage(sErrorLog, talrarelDatabaseLogging.talrarelLogType.ERROR);
          return webResponse;
        }
      }

      // A new handler and client for every call; the using disposes the client, and with it the
      // handler, on every return path.
      var handler = new HttpClientHandler();

      using (var clientHttp = new HttpClient(handler))
      {
        #region Request Headers
        // The Contains test is case-sensitive. Matching addresses get the app, class, method and
        // paging headers. Any other address gets only an optional bearer token, the session
        // profile's database name and AdditionalRequestHeaders.
        if (Url.AbsoluteUri.Contains("MobileService"))
        {
          if (talrarelSession.IsCaldanexOneLogin)
          {
            // One-login sends the session token as a bearer header without checking it for blanks,
            // whereas the other branch below checks it first.
            clientHttp.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", talrarelSession.Access_Token));
          }
          else
          {
            // Basic credentials are "UserName:Password" turned into ISO-8859-1 bytes and then
            // Base64. Characters that code page can't hold are replaced by the encoder's fallback
            // character.
            byte[] byteArray = Encoding.GetEncoding("iso-8859-1").GetBytes(talrarelSession.UserName + ":" + talrarelSession.UserPassword);
            clientHttp.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
            // If this second read returns null, connectionProfile stays as it was: the profile
            // read for the address if that ran, or else the empty ConnectionProfile created at the
            // top.
            connectionProfile = dalConnectionProfile.GetDefaultProfile() ?? connectionProfile;
            clientHttp.DefaultRequestHeaders.Add("Database", connectionProfile.DatabaseName);
            clientHttp.DefaultRequestHeaders.Add("Server", connectionProfile.DatabaseServer);
            clientHttp.DefaultRequestHeaders.Add("CredentialName", connectionProfile.CredentialName);
          }

          // Blank arguments fall back to the configured app name and version.
          clientHttp.DefaultRequestHeaders.Add("AppName", string.IsNullOrWhiteSpace(AppName) ? talrarelConfigurations.AppName : AppName);
          clientHttp.DefaultRequestHeaders.Add("AppVersion", string.IsNullOrWhiteSpace(AppVersion) ? talrarelConfigurations.AppVersion : AppVersion);
          clientHttp.DefaultRequestHeaders.Add("ClassName", ClassName);
          clientHttp.DefaultRequestHeaders.Add("MethodName", MethodName);
          clientHttp.DefaultRequestHeaders.Add("UseJavaScriptSerializer", UseJavaScriptSerializer.ToString());

          if (IsPaginationEnabled)
          {
            // The prefix increment stores the new page before sending. With PageNumber at 0 the
            // header is "1". With recordsPerPage 0 and a configured size of 50, the RecordsPerPage
            // header is "50".
            clientHttp.DefaultRequestHeaders.Add("PageNumber", (++PageNumber).ToString());
            clientHttp.DefaultRequestHeaders.Add("RecordsPerPage", (RecordsPerPage != 0 ? RecordsPerPage : talrarelConfigurations.RecordsPerPage).ToString());
          }
          else
          {
            clientHttp.DefaultRequestHeaders.Add("PageNumber", "0");
            clientHttp.DefaultRequestHeaders.Add("RecordsPerPage", "0");
          }
        }
        else
        {
          // Only a non-blank token is sent on this branch.
          if (!string.IsNullOrWhiteSpace(talrarelSession.Access_Token))
          {
            clientHttp.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", talrarelSession.Access_Token));
          }
          if (talrarelSession.CurrentProfile != null && !string.IsNullOrWhiteSpace(talrarelSession.CurrentProfile.DatabaseName))
          {
            // This header name is lower-case "database", and its value comes from the session's
            // CurrentProfile, not from the default profile.
            clientHttp.DefaultRequestHeaders.Add("database", talrarelSession.CurrentProfile.DatabaseName);
          }
          if (AdditionalRequestHeaders != null && AdditionalRequestHeaders.Count > 0)
          {
            foreach (var pair in AdditionalRequestHeaders)
            {
              // Each pair goes through HttpClient's header validation. Content headers such as
              // Content-Type are not accepted in DefaultRequestHeaders, so they must not be passed
              // in this list.
              clientHttp.DefaultRequestHeaders.Add(pair.Key, pair.Value);
            }
          }
        }
        #endregion

        if (Timeout != null)
        {
          clientHttp.Timeout = Timeout.Value;
        }
        // Sending and reading the body share this try, so network, timeout and read failures are
        // turned into messages by the two catches below. Parsing has its own try further down so
        // that its failures are reported differently.
        try
        {
          if (DoGet)
          {
            responseMessage = await clientHttp.GetAsync(Url.ToString());
            // After a 401 or 500, RequestMessage.RequestUri is the address the final request went
            // to. It differs from Url when the handler followed a redirect, and only then is the
            // GET repeated once against that address. The retried response replaces the first for
            // all later steps.
            if (responseMessage.StatusCode == HttpStatusCode.Unauthorized || responseMessage.StatusCode == HttpStatusCode.InternalServerError)
            {
              var retryUri = responseMessage.RequestMessage.RequestUri;
              if (retryUri != Url)
              {
                responseMessage = clientHttp.GetAsync(retryUri).Result;
              }
            }
          }
          else
          {
            // Formatting the content
            HttpContent content;

            // If the data type is form data.
            if (dataType == ContentDataType.FormUrlEncoded)
            {
              // The caller's dictionary is used as-is, with each pair becoming one encoded
              // name=value field.
              Dictionary<string, string> dictionary = null;

              if (data != null)
              {
                dictionary = data;
              }

              content = new FormUrlEncodedContent(dictionary);
            }
            // Else if the data type is JSON.
            else if (dataType == ContentDataType.JSON)
            {
              // Converting the Dictionary to the Json.
              string json = "";
              // Settings, when given, shape this body as well as the parsing of the reply.
              if (JsonSerializerSettings == null)
              {
                json = NewtonsoftUtil<Dictionary<string, string>>.SerializeObject(data);
              }
              else
              {
                json = NewtonsoftUtil<Dictionary<string, string>>.SerializeObject(data, JsonSerializerSettings);
              }

              content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            // Else Set content to empty string.
            else
            {
              // Any other ContentDataType posts an empty StringContent, which carries the
              // text/plain media type.
              content = new StringContent(string.Empty);
            }

            // Sending the request.
            responseMessage = await clientHttp.PostAsync(Url.ToString(), content);
          }

          // Storing response on Web Response variable.
          webResponse.StatusCode = responseMessage.StatusCode;

          // If a password reset is required.
          if (responseMessage != null && !string.IsNullOrWhiteSpace(responseMessage.ReasonPhrase))
          {
            // Only these two exact reason phrases count; each sets IsSuccess true and copies the
            // phrase into ErrorMessage. The status switch below still overwrites both for 400,
            // 401, 403, 404, 500, 502 and 503. On a 2xx status the parse step sets only
            // RawResponse and Response, so the phrase and IsSuccess true reach the caller.
            if (responseMessage.ReasonPhrase == "Admin has forced a Password change. Please Reset your Password and Login again. Thank You.")
            {
              webResponse.ErrorMessage = responseMessage.ReasonPhrase;
              webResponse.IsSuccess = true;
            }
            else
            if (responseMessage.ReasonPhrase == "Please Reset your Password and Login again. Thank You.")
            {
              webResponse.ErrorMessage = responseMessage.ReasonPhrase;
              webResponse.IsSuccess = true;
            }
          }

          // checking if session is expired return
          if (!dalWebServiceCalls.HandleExists(dtHandle))
          {
            // This check runs after the request has gone out and before the body is read. An
            // expired handle therefore discards any reply, successful or not, and overrides a
            // password-reset result set just above.
            webResponse.IsSuccess = false;
            webResponse.ErrorMessage = "Session Expired.";
            return webResponse;
          }

          // convert content stream to a Byte Array if T is an Object (Used for Downloading a File)
          if (typeof(T) == typeof(object))
          {
            // When T is object, the body is returned as the raw byte[] boxed as object, with no
            // JSON parsing and no status switch. RawResponse then holds byteArray.ToString(),
            // which is the type name "System.Byte[]", not the bytes. A non-2xx status gives only
            // its name, such as "NotFound", as ErrorMessage.
            object byteArray = await responseMessage.Content.ReadAsByteArrayAsync();

            webResponse.IsSuccess = responseMessage.IsSuccessStatusCode;
            webResponse.RawResponse = byteArray.ToString();
            if (webResponse.IsSuccess)
              webResponse.Response = (T)byteArray;
            else
              webResponse.ErrorMessage = responseMessage.StatusCode.ToString();
            return webResponse;
          }

          // covert content stream to a string
          sWebResponse = await responseMessage.Content.ReadAsStringAsync();

          // Checking status code type
          switch (responseMessage.StatusCode)
          {
            // The listed error statuses end the call with fixed text and the raw body. Every
            // status not handled here, including 2xx, 402, 409 and 501, falls through to the parse
            // step below.
            case HttpStatusCode.BadRequest: // 400 Bad Request.
              // Setting return values.
              webResponse.IsSuccess = false;
              webResponse.RawResponse = sWebResponse;
              // Bad Request is the one case that shows the server's own reason phrase to the user.
              webResponse.ErrorMessage = responseMessage.ReasonPhrase;
              return webResponse;
            case HttpStatusCode.Unauthorized: // 401 Not Authorized.
            case HttpStatusCode.Forbidden: // 403 Forbidden.
                                           // Setting return values.
              webResponse.IsSuccess = false;
              webResponse.RawResponse = sWebResponse;
              webResponse.ErrorMessage = "Access Denied. Invalid username or password.";
              return webResponse;
            case HttpStatusCode.NotFound: // 404 Not Found.
                                          // Setting return values.
              webResponse.IsSuccess = false;
              webResponse.RawResponse = sWebResponse;
              webResponse.ErrorMessage = "Website not found.";
              return webResponse;
            case HttpStatusCode.InternalServerError: // 500 Internal Server Error.
            case HttpStatusCode.ServiceUnavailable: // 503 Service Unavailable.
                                                    // Setting return values.
              webResponse.IsSuccess = false;
              webResponse.RawResponse = sWebResponse;
              webResponse.ErrorMessage = "Website is unavailable.";
              return webResponse;
            case HttpStatusCode.BadGateway: // 502 Bad Gateway.
                                            // Setting return values.
              webResponse.IsSuccess = false;
              webResponse.RawResponse = sWebResponse;
              webResponse.ErrorMessage = "Unable to contact the server. Try again later.";
              return webResponse;
            // else if HTTP.OK
            case HttpStatusCode.OK:
            // else if HTTP.Created
            case HttpStatusCode.Created:
            // else if HTTP.NoContent
            case HttpStatusCode.NoContent:
            // else if payment required
            case HttpStatusCode.PaymentRequired:
            // else if request not implemented
            case HttpStatusCode.NotImplemented:
            // The default case covers every other status, including 409 Conflict, which the parse
            // step treats differently from other errors.
            default:
              break;
          }
        }
        catch (TaskCanceledException ex)
        {
          // TaskCanceledException is caught ahead of the general catch, which C# requires for a
          // derived type. When the exception's token reports no cancellation request, the timeout
          // text is shown and nothing is logged. Otherwise a "Task Canceled Exception" entry is
          // logged and also shown as ErrorMessage.
          webResponse.IsSuccess = false;
          webResponse.RawResponse = sWebResponse;
          if (!ex.CancellationToken.IsCancellationRequested)
          {
            webResponse.ErrorMessage = "The server is taking longer than expected. Please try again after some time.";
          }
          else
          {
            if (ex.Message != null)
            {
              sErrorLog = "Task Canceled Exception. Error: " + ex.Message + ". ";
            }
            if (ex.InnerException != null && ex.InnerException.Message != null)
            {
              sErrorLog += "Inner Error: " + ex.InnerException.Message + ". ";
            }
            if (webResponse != null)
            {
              sErrorLog += "HTTP Status Code: " + webResponse.StatusCode + ". ";
            }
            if (!string.IsNullOrWhiteSpace(ClassName))
            {
              sErrorLog += "Class Name: " + ClassName + ". ";
            }
            if (!string.IsNullOrWhiteSpace(MethodName))
            {
              sErrorLog += "Method Name: " + MethodName + ". ";
            }
            webResponse.ErrorMessage = sErrorLog;
            talrarelDatabaseLogging.LogMessage(sErrorLog, talrarelDatabaseLogging.talrarelLogType.ERROR);
          }
          return webResponse;
        }
        catch (Exception Ex)
        {
          // Handling the unknown error.
          webResponse.IsSuccess = false;
          // RawResponse stays empty here unless the body had already been read, since only
          // ReadAsStringAsync sets sWebResponse.
          webResponse.RawResponse = sWebResponse;
          // Messages are lower-cased and matched first against connectivity phrases, then against
          // timeout phrases, looking one level into InnerException. The order settles mixed cases:
          // "Failed to connect: timeout" contains "failed to connect", so it gets the network text
          // even though it also contains "timeout". Only messages matching neither list are
          // logged.
          if (Ex.Message.ToLower().Contains("nameresolutionfailure") || Ex.Message.ToLower().Contains("network is unreachable") || Ex.Message.ToLower().Contains("network subsystem is down")
          || Ex.Message.ToLower().Contains("connection refused") || Ex.Message.ToLower().Contains("connectfailure") || Ex.Message.ToLower().Contains("unable to read data from the transport connection")
          || Ex.Message.ToLower().Contains("connection reset by peer") || Ex.Message.ToLower().Contains("network connection was lost") || Ex.Message.ToLower().Contains("unable to resolve host")
          || Ex.Message.ToLower().Contains("internet connection appears to be offline") || Ex.Message.ToLower().Contains("software caused connection abort") || Ex.Message.ToLower().Contains("hostname could not be found")
          || Ex.Message.ToLower().Contains("failed to connect") || Ex.Message.ToLower().Contains("socket closed") || Ex.Message.ToLower().Contains("unexpected end of stream on connection")
          || (Ex.InnerException != null && (Ex.InnerException.Message.ToLower().Contains("nameresolutionfailure") || Ex.InnerException.Message.ToLower().Contains("network is unreachable") || Ex.InnerException.Message.ToLower().Contains("network subsystem is down")
          || Ex.InnerException.Message.ToLower().Contains("connection refused") || Ex.InnerException.Message.ToLower().Contains("connectfailure") || Ex.InnerException.Message.ToLower().Contains("unable to read data from the transport connection")
          || Ex.InnerException.Message.ToLower().Contains("connection reset by peer") || Ex.InnerException.Message.ToLower().Contains("network connection was lost") || Ex.InnerException.Message.ToLower().Contains("unable to resolve host")
              || Ex.InnerException.Message.ToLower().Contains("internet connection appears to be offline") || Ex.InnerException.Message.ToLower().Contains("software caused connection abort") || Ex.InnerException.Message.ToLower().Contains("hostname could not be found")
              || Ex.InnerException.Message.ToLower().Contains("failed to connect") || Ex.InnerException.Message.ToLower().Contains("socket closed") || Ex.InnerException.Message.ToLower().Contains("unexpected end of stream on connection"))))
          {
            webResponse.ErrorMessage = "Unable to connect to the server. Please check your network connection.";
          }
          else if (Ex.Message.ToLower().Contains("operation has timed out") || Ex.Message.ToLower().Contains("connection timed out") || Ex.Message.ToLower().Contains("operation was canceled")
            || Ex.Message.ToLower().Contains("timeout") || Ex.Message.ToLower().Contains("task was canceled") || Ex.Message.ToLower().Contains("read timed out")
            || (Ex.InnerException != null && (Ex.InnerException.Message.ToLower().Contains("operation has timed out") || Ex.InnerException.Message.ToLower().Contains("connection timed out") || Ex.InnerException.Message.ToLower().Contains("operation was canceled")
              || Ex.InnerException.Message.ToLower().Contains("timeout") || Ex.InnerException.Message.ToLower().Contains("task was canceled") || Ex.InnerException.Message.ToLower().Contains("read timed out"))))
          {
            webResponse.ErrorMessage = "The server is taking longer than expected. Please try again after some time.";
          }
          else
          {
            // Unmatched exceptions are logged with the real response status when one was received,
            // whereas the cancellation branch reads the status stored on webResponse.
            if (Ex.Message != null)
            {
              sErrorLog = "Exception. Error: " + Ex.Message + ". ";
            }
            if (Ex.InnerException != null && Ex.InnerException.Message != null)
            {
              sErrorLog += "Inner Error: " + Ex.InnerException.Message + ". ";
            }
            if (responseMessage != null)
            {
              sErrorLog += "HTTP Status Code: " + responseMessage.StatusCode + ". ";
            }
            if (!string.IsNullOrWhiteSpace(ClassName))
            {
              sErrorLog += "Class Name: " + ClassName + ". ";
            }
            if (!string.IsNullOrWhiteSpace(MethodName))
            {
              sErrorLog += "Method Name: " + MethodName + ". ";
            }
            webResponse.ErrorMessage = sErrorLog;
            talrarelDatabaseLogging.LogMessage(sErrorLog, talrarelDatabaseLogging.talrarelLogType.ERROR);
          }
          return webResponse;
        }

        // Every status that reached this point is parsed, success or not. So a non-2xx reply whose
        // body does not parse as T lands in the catch below instead of reporting its status name.
        try
        {
          T parsedResponse;
          // Storing response on Web Response variable.
          if (JsonSerializerSettings == null)
          {
            parsedResponse = NewtonsoftUtil<T>.DeserializeObject(sWebResponse);
          }
          else
          {
            parsedResponse = NewtonsoftUtil<T>.DeserializeObject(sWebResponse, JsonSerializerSettings);
          }
          // IsSuccessStatusCode covers 200 to 299. This path sets only RawResponse and Response,
          // so IsSuccess and ErrorMessage keep whatever earlier steps gave them.
          if (responseMessage.IsSuccessStatusCode)
          {
            webResponse.RawResponse = sWebResponse;
            webResponse.Response = parsedResponse;
            return webResponse;
          }
          else
          {
            // 409 Conflict is the one error status whose parsed body is returned, with
            // ErrorMessage set to the status name "Conflict". Other statuses, such as 402 or 501,
            // return the raw body with "PaymentRequired" or "NotImplemented".
            if (responseMessage.StatusCode == HttpStatusCode.Conflict)
            {
              webResponse.RawResponse = sWebResponse;
              webResponse.Response = parsedResponse;
              webResponse.ErrorMessage = responseMessage.StatusCode.ToString();
              return webResponse;
            }
            else
            {
              webResponse.RawResponse = sWebResponse;
              webResponse.ErrorMessage = responseMessage.StatusCode.ToString();
              return webResponse;
            }
          }
        }
        catch (Exception exdata)
        {
          // The user sees only a short message, while the log gets the full detail. new
          // talrarelWebAPIService<T>("Login") sets ClassName to talrarelCommonService, so for such
          // a call a reply that can't be parsed is reported as a web-share problem. Any other call
          // reports "Invalid Data. ".
          string sErrorMessage = string.Empty;
          if (ClassName == "talrarelCommonService" && MethodName == "Login")
          {
            sErrorMessage = "Either web-share is invalid or is missing the mobile plugin. ";
          }
          else
          {
            sErrorMessage = "Invalid Data. ";
          }
          if (exdata.Message != null)
          {
            sErrorLog = "Conversion Exception. " + sErrorMessage + "Error: " + exdata.Message + ". ";
          }
          if (exdata.InnerException != null)
          {
            sErrorLog += "Inner Error: " + exdata.InnerException.Message + ". ";
          }
          if (responseMessage != null)
          {
            sErrorLog += "HTTP Status Code: " + responseMessage.StatusCode + ". ";
          }
          if (!string.IsNullOrWhiteSpace(ClassName))
          {
            sErrorLog += "Class Name: " + ClassName + ". ";
          }
          if (!string.IsNullOrWhiteSpace(MethodName))
          {
            sErrorLog += "Method Name: " + MethodName + ". ";
          }
          webResponse.IsSuccess = false;
          webResponse.ErrorMessage = sErrorMessage;
          talrarelDatabaseLogging.LogMessage(sErrorLog, talrarelDatabaseLogging.talrarelLogType.ERROR);
          return webResponse;
        }
      }
    }

    /// <summary>
    /// Follows the same steps as the dictionary overload, but the body comes from a T value: JSON
    /// serializes it as T, and FormUrlEncoded turns its readable properties into fields. The reply
    /// is parsed into the same T, so the request and the reply share one type.
    /// </summary>
    public async Task<talrarelWebResponse<T>> SendWebRequestAsync(T data, string AppName = "", string AppVersion = "", ContentDataType dataType = ContentDataType.JSON)
    {
      var dalConnectionProfile = new talrarelConnectionProfileDAL();
      var connectionProfile = new ConnectionProfile();

      var webResponse = new talrarelWebResponse<T>();
      HttpResponseMessage responseMessage = null;
      string sWebResponse = string.Empty;

      if (Url == null)
      {
        try
        {
          // The address is resolved once per instance by the same rules as the other overload.
          connectionProfile = dalConnectionProfile.GetDefaultProfile();
          if (connectionProfile != null)
          {
            if (talrarelSession.IsCaldanexOneLogin)
            {
              Url = new Uri(connectionProfile.WebShare + "/api/mobile/MobileService?LoginAlias=" + talrarelSession.CurrentProfile.Alias);
            }
            else
            {
              Url = new Uri(connectionProfile.WebShare + "/pages/MobileService.ashx");
            }
          }
          else
          {
            webResponse.ErrorMessage = "User Profile not set. Please select default profile.";
            return webResponse;
          }
        }
        catch (Exception Ex)
        {
          // Failures while reading the profile or building the Uri are logged and returned without
          // sending any request.
          if (Ex.Message != null)
          {
            sErrorLog = "Error: " + Ex.Message + ". ";
          }
          if (Ex.InnerException != null && Ex.InnerException.Message != null)
          {
            sErrorLog += "Inner Error: " + Ex.InnerException.Message + ". ";
          }
          if (webResponse != null)
          {
            sErrorLog += "HTTP Status Code: " + webResponse.StatusCode + ". ";
          }
          if (!string.IsNullOrWhiteSpace(ClassName))
          {
            sErrorLog += "Class Name: " + ClassName + ". ";
          }
          if (!string.IsNullOrWhiteSpace(MethodName))
          {
            sErrorLog += "Method Name: " + MethodName + ". ";
          }
          webResponse.ErrorMessage = sErrorLog;
          talrarelDatabaseLogging.LogMessage(sErrorLog, talrarelDatabaseLogging.talrarelLogType.ERROR);
          return webResponse;
        }
      }

      // As in the other overload, a client and handler are created for this call and disposed when
      // the using ends.
      var handler = new HttpClientHandler();

      using (var clientHttp = new HttpClient(handler))
      {
        #region Request Headers
        // Header rules match the dictionary overload. Basic auth takes its database headers from
        // connectionProfile, which is loaded from the default profile on every call.
        if (Url.AbsoluteUri.Contains("MobileService"))
        {
          if (talrarelSession.IsCaldanexOneLogin)
          {
            clientHttp.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", talrarelSession.Access_Token));
          }
          else
          {
            // Credentials are encoded the same way as in the dictionary overload: ISO-8859-1 bytes
            // of "UserName:Password", then Base64.
            byte[] byteArray = Encoding.GetEncoding("iso-8859-1").GetBytes(talrarelSession.UserName + ":" + talrarelSession.UserPassword);
            clientHttp.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
            connectionProfile = dalConnectionProfile.GetDefaultProfile() ?? connectionProfile;
            clientHttp.DefaultRequestHeaders.Add("Database", connectionProfile.DatabaseName);
            clientHttp.DefaultRequestHeaders.Add("Server", connectionProfile.DatabaseServer);
            clientHttp.DefaultRequestHeaders.Add("CredentialName", connectionProfile.CredentialName);
          }

          clientHttp.DefaultRequestHeaders.Add("AppName", string.IsNullOrWhiteSpace(AppName) ? talrarelConfigurations.AppName : AppName);
          clientHttp.DefaultRequestHeaders.Add("AppVersion", string.IsNullOrWhiteSpace(AppVersion) ? talrarelConfigurations.AppVersion : AppVersion);
          clientHttp.DefaultRequestHeaders.Add("ClassName", ClassName);
          clientHttp.DefaultRequestHeaders.Add("MethodName", MethodName);
          clientHttp.DefaultRequestHeaders.Add("UseJavaScriptSerializer", UseJavaScriptSerializer.ToString());

          if (IsPaginationEnabled)
          {
            // Both overloads advance the same PageNumber, so paged sends through either overload
            // on one instance number their pages in a single sequence.
            clientHttp.DefaultRequestHeaders.Add("PageNumber", (++PageNumber).ToString());
            clientHttp.DefaultRequestHeaders.Add("RecordsPerPage", (RecordsPerPage != 0 ? RecordsPerPage : talrarelConfigurations.RecordsPerPage).ToString());
          }
          else
          {
            clientHttp.DefaultRequestHeaders.Add("PageNumber", "0");
            clientHttp.DefaultRequestHeaders.Add("RecordsPerPage", "0");
          }
        }
        else
        {
          if (!string.IsNullOrWhiteSpace(talrarelSession.Access_Token))
          {
            clientHttp.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", talrarelSession.Access_Token));
          }
          if (talrarelSession.CurrentProfile != null && !string.IsNullOrWhiteSpace(talrarelSession.CurrentProfile.DatabaseName))
          {
            clientHttp.DefaultRequestHeaders.Add("database", talrarelSession.CurrentProfile.DatabaseName);
          }
          if (AdditionalRequestHeaders != null && AdditionalRequestHeaders.Count > 0)
          {
            foreach (var pair in AdditionalRequestHeaders)
            {
              clientHttp.DefaultRequestHeaders.Add(pair.Key, pair.Value);
            }
          }
        }
        #endregion

        if (Timeout != null)
        {
          clientHttp.Timeout = Timeout.Value;
        }
        try
        {
          if (DoGet)
          {
            // The T value is not sent on a GET.
            responseMessage = await clientHttp.GetAsync(Url.ToString());
            if (responseMessage.StatusCode == HttpStatusCode.Unauthorized || responseMessage.StatusCode == HttpStatusCode.InternalServerError)
            {
              // The same single retry against a redirected address after a 401 or 500.
              var retryUri = responseMessage.RequestMessage.RequestUri;
              if (retryUri != Url)
              {
                responseMessage = clientHttp.GetAsync(retryUri).Result;
              }
            }
          }
          else
          {
            // Formatting the content
            HttpContent content;

            // If the data type is form data.
            if (dataType == ContentDataType.FormUrlEncoded)
            {
              Dictionary<string, string> dictionary = null;

              // A T with readable properties Id = 5 and Name = null yields the fields Id=5 and
              // Name with an empty value. Duplicate property names, such as a property hidden with
              // new in a derived type, make ToDictionary throw, and the general catch below
              // reports that.
              if (data != null)
              {
                // Form fields are every readable property the runtime reports for the object's type,
                // keyed by property name. Values are converted with ToString, and null values stay null.
                dictionary = data.GetType().GetRuntimeProperties().Where(x => x.CanRead).ToDictionary(x => x.Name, x => x.GetValue(data) != null ? x.GetValue(data).ToString() : null);
              }

              content = new FormUrlEncodedContent(dictionary);
            }
            // Else if the data type is JSON.
            else if (dataType == ContentDataType.JSON)
            {
              // Converting the data to the Json.
              string json = "";
              if (JsonSerializerSettings == null)
              {
                json = NewtonsoftUtil<T>.SerializeObject(data);
              }
              else
              {
                json = NewtonsoftUtil<T>.SerializeObject(data, JsonSerializerSettings);
              }

              content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            // Else Set content to empty string.
            else
            {
              content = new StringContent(string.Empty);
            }

            // Sending the request.
            responseMessage = await clientHttp.PostAsync(Url.ToString(), content);
          }

          // Storing response on Web Response variable.
          webResponse.StatusCode = responseMessage.StatusCode;

          // If a password reset is required.
          if (responseMessage != null && !string.IsNullOrWhiteSpace(responseMessage.ReasonPhrase))
          {
            // The same two exact reason phrases as in the other overload, with the same later
            // overwriting by the status switch.
            if (responseMessage.ReasonPhrase == "Admin has forced a Password change. Please Reset your Password and Login again. Thank You.")
            {
              webResponse.ErrorMessage = responseMessage.ReasonPhrase;
              webResponse.IsSuccess = true;
            }
            else
            if(responseMessage.ReasonPhrase == "Please Reset your Password and Login again. Thank You.")
            {
              webResponse.ErrorMessage = responseMessage.ReasonPhrase;
              webResponse.IsSuccess = true;
            }
          }

          // checking if session is expired return
          if (!dalWebServiceCalls.HandleExists(dtHandle))
          {
            webResponse.IsSuccess = false;
            webResponse.ErrorMessage = "Session Expired.";
            return webResponse;
          }

          // convert content stream to a Byte Array if T is an Object (Used for Downloading a File)
          if (typeof(T) == typeof(Object))
          {
            object byteArray = await responseMessage.Content.ReadAsByteArrayAsync();

            webResponse.IsSuccess = responseMessage.IsSuccessStatusCode;
            webResponse.RawResponse = byteArray.ToString();
            if (webResponse.IsSuccess)
              webResponse.Response = (T)byteArray;
            else
              webResponse.ErrorMessage = responseMessage.StatusCode.ToString();
            return webResponse;
          }

          // covert content stream to a string
          sWebResponse = await responseMessage.Content.ReadAsStringAsync();

          // Checking status code type
          switch (responseMessage.StatusCode)
          {
            // The status-to-message mapping matches the dictionary overload, so callers of either
            // overload see the same texts.
            case HttpStatusCode.BadRequest: // 400 Bad Request.
              // Setting return values.
              webResponse.IsSuccess = false;
              webResponse.RawResponse = sWebResponse;
              webResponse.ErrorMessage = responseMessage.ReasonPhrase;
              return webResponse;
            case HttpStatusCode.Unauthorized: // 401 Not Authorized.
            case HttpStatusCode.Forbidden: // 403 Forbidden.
                                           // Setting return values.
              webResponse.IsSuccess = false;
              webResponse.RawResponse = sWebResponse;
              webResponse.ErrorMessage = "Access Denied. Invalid username or password.";
              return webResponse;
            case HttpStatusCode.NotFound: // 404 Not Found.
                                          // Setting return values.
              webResponse.IsSuccess = false;
              webResponse.RawResponse = sWebResponse;
              webResponse.ErrorMessage = "Website not found.";
              return webResponse;
            case HttpStatusCode.InternalServerError: // 500 Internal Server Error.
            case HttpStatusCode.ServiceUnavailable: // 503 Service Unavailable.
                                                    // Setting return values.
              webResponse.IsSuccess = false;
              webResponse.RawResponse = sWebResponse;
              webResponse.ErrorMessage = "Website is unavailable.";
              return webResponse;
            case HttpStatusCode.BadGateway: // 502 Bad Gateway.
                                            // Setting return values.
              webResponse.IsSuccess = false;
              webResponse.RawResponse = sWebResponse;
              webResponse.ErrorMessage = "Unable to contact the server. Try again later.";
              return webResponse;
            // else if HTTP.OK
            case HttpStatusCode.OK:
            // else if HTTP.Created
            case HttpStatusCode.Created:
            // else if HTTP.NoContent
            case HttpStatusCode.NoContent:
            // else if payment required
            case HttpStatusCode.PaymentRequired:
            // else if request not implemented
            case HttpStatusCode.NotImplemented:
            default:
              break;
          }
        }
        catch (TaskCanceledException ex)
        {
          // Same cancellation handling as the other overload: the timeout text when the token was
          // not cancelled, a logged entry when it was.
          webResponse.IsSuccess = false;
          webResponse.RawResponse = sWebResponse;
          if (!ex.CancellationToken.IsCancellationRequested)
          {
            webResponse.ErrorMessage = "The server is taking longer than expected. Please try again after some time.";
          }
          else
          {
            if (ex.Message != null)
            {
              sErrorLog = "Task Canceled Exception. Error: " + ex.Message + ". ";
            }
            if (ex.InnerException != null && ex.InnerException.Message != null)
            {
              sErrorLog += "Inner Error: " + ex.InnerException.Message + ". ";
            }
            if (webResponse != null)
            {
              sErrorLog += "HTTP Status Code: " + webResponse.StatusCode + ". ";
            }
            if (!string.IsNullOrWhiteSpace(ClassName))
            {
              sErrorLog += "Class Name: " + ClassName + ". ";
            }
            if (!string.IsNullOrWhiteSpace(MethodName))
            {
              sErrorLog += "Method Name: " + MethodName + ". ";
            }
            webResponse.ErrorMessage = sErrorLog;
            talrarelDatabaseLogging.LogMessage(sErrorLog, talrarelDatabaseLogging.talrarelLogType.ERROR);
          }
          return webResponse;
        }
        catch (Exception Ex)
        {
          // Handling the unknown error.
          webResponse.IsSuccess = false;
          webResponse.RawResponse = sWebResponse;
          // The phrase lists and their order match the dictionary overload. Both copies decide
          // which failures get the network text and which get the timeout text, so they must
          // change together for the overloads to agree.
          if (Ex.Message.ToLower().Contains("nameresolutionfailure") || Ex.Message.ToLower().Contains("network is unreachable") || Ex.Message.ToLower().Contains("network subsystem is down")
          || Ex.Message.ToLower().Contains("connection refused") || Ex.Message.ToLower().Contains("connectfailure") || Ex.Message.ToLower().Contains("unable to read data from the transport connection")
          || Ex.Message.ToLower().Contains("connection reset by peer") || Ex.Message.ToLower().Contains("network connection was lost") || Ex.Message.ToLower().Contains("unable to resolve host")
          || Ex.Message.ToLower().Contains("internet connection appears to be offline") || Ex.Message.ToLower().Contains("software caused connection abort") || Ex.Message.ToLower().Contains("hostname could not be found")
          || Ex.Message.ToLower().Contains("failed to connect") || Ex.Message.ToLower().Contains("socket closed") || Ex.Message.ToLower().Contains("unexpected end of stream on connection")
          || (Ex.InnerException != null && (Ex.InnerException.Message.ToLower().Contains("nameresolutionfailure") || Ex.InnerException.Message.ToLower().Contains("network is unreachable") || Ex.InnerException.Message.ToLower().Contains("network subsystem is down")
          || Ex.InnerException.Message.ToLower().Contains("connection refused") || Ex.InnerException.Message.ToLower().Contains("connectfailure") || Ex.InnerException.Message.ToLower().Contains("unable to read data from the transport connection")
          || Ex.InnerException.Message.ToLower().Contains("connection reset by peer") || Ex.InnerException.Message.ToLower().Contains("network connection was lost") || Ex.InnerException.Message.ToLower().Contains("unable to resolve host")
              || Ex.InnerException.Message.ToLower().Contains("internet connection appears to be offline") || Ex.InnerException.Message.ToLower().Contains("software caused connection abort") || Ex.InnerException.Message.ToLower().Contains("hostname could not be found")
              || Ex.InnerException.Message.ToLower().Contains("failed to connect") || Ex.InnerException.Message.ToLower().Contains("socket closed") || Ex.InnerException.Message.ToLower().Contains("unexpected end of stream on connection"))))
          {
            webResponse.ErrorMessage = "Unable to connect to the server. Please check your network connection.";
          }
          else if (Ex.Message.ToLower().Contains("operation has timed out") || Ex.Message.ToLower().Contains("connection timed out") || Ex.Message.ToLower().Contains("operation was canceled")
            || Ex.Message.ToLower().Contains("timeout") || Ex.Message.ToLower().Contains("task was canceled") || Ex.Message.ToLower().Contains("read timed out")
            || (Ex.InnerException != null && (Ex.InnerException.Message.ToLower().Contains("operation has timed out") || Ex.InnerException.Message.ToLower().Contains("connection timed out") || Ex.InnerException.Message.ToLower().Contains("operation was canceled")
              || Ex.InnerException.Message.ToLower().Contains("timeout") || Ex.InnerException.Message.ToLower().Contains("task was canceled") || Ex.InnerException.Message.ToLower().Contains("read timed out"))))
          {
            webResponse.ErrorMessage = "The server is taking longer than expected. Please try again after some time.";
          }
          else
          {
            if (Ex.Message != null)
            {
              sErrorLog = "Exception. Error: " + Ex.Message + ". ";
            }
            if (Ex.InnerException != null && Ex.InnerException.Message != null)
            {
              sErrorLog += "Inner Error: " + Ex.InnerException.Message + ". ";
            }
            if (responseMessage != null)
            {
              sErrorLog += "HTTP Status Code: " + responseMessage.StatusCode + ". ";
            }
            if (!string.IsNullOrWhiteSpace(ClassName))
            {
              sErrorLog += "Class Name: " + ClassName + ". ";
            }
            if (!string.IsNullOrWhiteSpace(MethodName))
            {
              sErrorLog += "Method Name: " + MethodName + ". ";
            }
            webResponse.ErrorMessage = sErrorLog;
            talrarelDatabaseLogging.LogMessage(sErrorLog, talrarelDatabaseLogging.talrarelLogType.ERROR);
          }
          return webResponse;
        }

        // Parsing into T follows the same rules as the dictionary overload, including returning
        // the parsed body for 409 Conflict.
        try
        {
          T parsedResponse;
          // Storing response on Web Response variable.
          if (JsonSerializerSettings == null)
          {
            parsedResponse = NewtonsoftUtil<T>.DeserializeObject(sWebResponse);
          }
          else
          {
            parsedResponse = NewtonsoftUtil<T>.DeserializeObject(sWebResponse, JsonSerializerSettings);
          }
          if (responseMessage.IsSuccessStatusCode)
          {
            webResponse.RawResponse = sWebResponse;
            webResponse.Response = parsedResponse;
            return webResponse;
          }
          else
          {
            if (responseMessage.StatusCode == HttpStatusCode.Conflict)
            {
              webResponse.RawResponse = sWebResponse;
              webResponse.Response = parsedResponse;
              webResponse.ErrorMessage = responseMessage.StatusCode.ToString();
              return webResponse;
            }
            else
            {
              webResponse.RawResponse = sWebResponse;
              webResponse.ErrorMessage = responseMessage.StatusCode.ToString();
              return webResponse;
            }
          }
        }
        catch (Exception exdata)
        {
          string sErrorMessage = string.Empty;
          // The Login message depends only on ClassName and MethodName, not on which overload sent
          // the request.
          if (ClassName == "talrarelCommonService" && MethodName == "Login")
          {
            sErrorMessage = "Either web-share is invalid or is missing the mobile plugin. ";
          }
          else
          {
            sErrorMessage = "Invalid Data. ";
          }
          if (exdata.Message != null)
          {
            sErrorLog = "Conversion Exception. " + sErrorMessage + "Error: " + exdata.Message + ". ";
          }
          if (exdata.InnerException != null)
          {
            sErrorLog += "Inner Error: " + exdata.InnerException.Message + ". ";
          }
          if (responseMessage != null)
          {
            sErrorLog += "HTTP Status Code: " + responseMessage.StatusCode + ". ";
          }
          if (!string.IsNullOrWhiteSpace(ClassName))
          {
            sErrorLog += "Class Name: " + ClassName + ". ";
          }
          if (!string.IsNullOrWhiteSpace(MethodName))
          {
            sErrorLog += "Method Name: " + MethodName + ". ";
          }
          // IsSuccess is forced false here, even when a password-reset phrase set it true before
          // the parse failed.
          webResponse.IsSuccess = false;
          webResponse.ErrorMessage = sErrorMessage;
          talrarelDatabaseLogging.LogMessage(sErrorLog, talrarelDatabaseLogging.talrarelLogType.ERROR);
          return webResponse;
        }
      }
    }
  }
}
