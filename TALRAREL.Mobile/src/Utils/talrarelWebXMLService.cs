/*
 * Sends one HTTP request to Url with the given parameters and turns the reply into a
 * talrarelWebResponse. The parameters are added to Url as a query string, and the request is sent
 * as a GET or as a POST with an empty body, depending on DoGet. When T is object, the raw bytes
 * are returned without any status check. Otherwise the body is read as text and mapped by status
 * code: known error codes and an <Error> element each give a message, and any other body is parsed
 * as XML into T.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Sends a request to Url with the given parameters and wraps the status, raw body and parsed
    /// result in a talrarelWebResponse. Failures are returned in the response, never thrown.
    /// </summary>
    public class talrarelWebXMLService<T>
    {
        /// <summary>
        /// Request address; SendWebRequestAsync changes it by appending the query string.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// True sends a GET; false sends a POST with an empty string body, with the parameters
        /// still in the URL.
        /// </summary>
        public bool DoGet { get; set; }

        /// <summary>
        /// A null Params throws inside the try block, so it comes back as a failed response holding
        /// the exception message.
        /// </summary>
        public async Task<talrarelWebResponse<T>> SendWebRequestAsync(Dictionary<string, string> Params)
        {
            talrarelWebResponse<T> xmlResponse = new talrarelWebResponse<T>();
            var sXMLResponse = string.Empty;
            try
            {
                if(Params.Count > 0)
                {
                    // Url is rewritten in place, so calling this twice on the same instance
                    // appends the parameters again. The first pair yields "?&key=value", and
                    // values are escaped before being appended.
                    Url = Url.Trim() + "?";
                }
                foreach (KeyValuePair<string, string> item in Params)
                {
                    Url = Url + "&" + item.Key + "=" + Uri.EscapeDataString(item.Value ?? string.Empty);
                }

                var httpClient = new HttpClient();

                HttpResponseMessage responseMessage;

                if (DoGet)
                {
                    responseMessage = await httpClient.GetAsync(Url);
                }
                else
                {
                    var response = String.Empty;
                    var content = new StringContent(response);
                    responseMessage = await httpClient.PostAsync(Url, content);
                }

                xmlResponse.StatusCode = responseMessage.StatusCode;

                // For T of object, the body is returned as a byte array without reading the status
                // code, so the status branches below are skipped.
                if (typeof(T) == typeof(object))
                {
                    object responseObject = await responseMessage.Content.ReadAsByteArrayAsync();
                    xmlResponse.RawResponse = Convert.ToString(responseObject);
                    xmlResponse.Response = (T)responseObject;
                    return xmlResponse;
                }
                
                sXMLResponse = await responseMessage.Content.ReadAsStringAsync();

                // Bad requests return the server body as the message. Unauthorized and Forbidden
                // share a fixed access-denied message, and NotFound has its own.
                switch (responseMessage.StatusCode)
                {
                    case HttpStatusCode.BadRequest:
                        xmlResponse.IsSuccess = false;
                        xmlResponse.ErrorMessage = sXMLResponse;
                        xmlResponse.RawResponse = sXMLResponse;
                        return xmlResponse;
                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.Forbidden:
                        xmlResponse.IsSuccess = false;
                        xmlResponse.ErrorMessage= "Access Denied. Invalid username or password.";
                        xmlResponse.RawResponse = sXMLResponse;
                        return xmlResponse;
                    case HttpStatusCode.NotFound:
                        xmlResponse.IsSuccess = false;
                        xmlResponse.ErrorMessage = "Website not found.";
                        xmlResponse.RawResponse = sXMLResponse;
                        return xmlResponse;
                    default:
                        // The message is the text between the first <Error> and the next </Error>.
                        // For example, "<R><Error>Bad key</Error></R>" gives "Bad key". With no
                        // closing tag, IndexOf gives -1, Substring throws, and the catch below
                        // returns that exception message instead.
                        if (sXMLResponse.Contains("<Error>"))
                        {
                            var substringToRemove = sXMLResponse.Substring(sXMLResponse.IndexOf("<Error>") + "<Error>".Length);
                            substringToRemove = substringToRemove.Substring(0, substringToRemove.IndexOf("</Error>"));

                            xmlResponse.IsSuccess = false;
                            xmlResponse.ErrorMessage = substringToRemove;
                            xmlResponse.RawResponse = sXMLResponse;

                            return xmlResponse;
                        }
                        else
                        {
                            // The body is parsed before the status is checked, so a non-success
                            // reply is parsed too, and a parse exception goes to the catch block.
                            T oXmlValue = XMLSerializer<T>.DeserializeObject(sXMLResponse);
                            if (responseMessage.IsSuccessStatusCode)
                            {
                                // IsSuccess is not set here, so a successful result keeps whatever
                                // value talrarelWebResponse starts with.
                                xmlResponse.RawResponse = sXMLResponse;
                                xmlResponse.Response = oXmlValue;
                                return xmlResponse;
                            }
                            else
                            {
                                xmlResponse.IsSuccess = false;
                                // The message is the status name, for example
                                // "InternalServerError" for a 500 reply.
                                xmlResponse.ErrorMessage = responseMessage.StatusCode.ToString();
                                xmlResponse.RawResponse = sXMLResponse;
                                return xmlResponse;
                            }
                        }
                }

            }
            catch (Exception ex)
            {
                // The error is logged to the database log and also returned, together with any
                // body text read before the failure.
                talrarelDatabaseLogging.LogMessage(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
                xmlResponse.IsSuccess = false;
                xmlResponse.ErrorMessage = ex.Message;
                xmlResponse.RawResponse = sXMLResponse;
                return xmlResponse;
            }
        }
    }
}
