/*
 * Sets DoGet false and builds the address for posting a whole inspection, typed on
 * PostInspectionMobileModel, adding any query parameters the caller passes.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UploadWholeInspectionService : FMBaseWebApiService<PostInspectionMobileModel>
    {
        public UploadWholeInspectionService(
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = false;
            Route = "connect/comminspections/postCommInspection";
            QueryParameters = queryParameters;
            // BaseUrl, the route and the query text are joined directly, so BaseUrl must supply
            // any slash.
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString())
            );
        }
    }
}
