/*
 * Sets DoGet false and builds the address for posting a whole work order, typed on WorkOrder, with
 * optional query parameters added.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UploadWholeWOService : FMBaseWebApiService<WorkOrder>
    {
        public UploadWholeWOService(Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = false;
            // With no placeholders, the route is the literal text
            // connect/workorders/postworkorder.
            Route = string.Format($"connect/workorders/postworkorder");
            QueryParameters = queryParameters;
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString())
            );
        }
    }
}
