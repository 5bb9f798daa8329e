/*
 * Builds the work-order list address, typed on List<WorkOrder>, with optional query parameters.
 * DoGet is left as the base constructor sets it.
 */
using System;
using System.Collections.Generic;

using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class WOListService : FMBaseWebApiService<List<WorkOrder>>
    {
        public WOListService(
            Dictionary<string, string> queryParameters = null) : base()
        {
            Route = "connect/workorders";
            QueryParameters = queryParameters;
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
