/*
 * Sets DoGet false and builds the inspection batch address, typed on List<Inspection>, adding any
 * query parameters the caller passes.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UploadInspectionListService : FMBaseWebApiService<List<Inspection>>
    {
        public UploadInspectionListService(
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = false;
            Route = "connect/comminspections/batch";
            QueryParameters = queryParameters;
            // BaseUrl, the route and the query text are joined with no separator between them.
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString())
            );
        }
    }
}
