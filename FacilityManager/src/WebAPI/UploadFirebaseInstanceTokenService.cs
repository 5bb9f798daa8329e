/*
 * Sets DoGet false and builds the Firebase user-token address, typed on FirebaseUserToken, adding
 * any query parameters the caller passes.
 */
using FacilityManager.Models;
using System;
using System.Collections.Generic;

namespace FacilityManager.WebAPI
{
    public class UploadFirebaseInstanceTokenService : FMBaseWebApiService<FirebaseUserToken>
    {
        public UploadFirebaseInstanceTokenService(
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = false;
            Route = "connect/firebaseUserTokens";
            QueryParameters = queryParameters;
            // new Uri throws if the joined text is not a valid absolute URI.
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
