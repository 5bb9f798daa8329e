/*
 * Sets DoGet false and builds the work-orders address, typed on WorkOrder, adding any query
 * parameters the caller passes.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UploadWOService : FMBaseWebApiService<WorkOrder>
    {
        public UploadWOService(
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = false;
            // With no placeholders, string.Format returns the route text as written.
            Route = string.Format($"connect/workorders");
            QueryParameters = queryParameters;
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
