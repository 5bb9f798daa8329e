/*
 * Sets DoGet false and builds the scheduler address for unassigned inspections, typed on
 * List<Inspection>, adding any query parameters the caller passes.
 */
using System;
using System.Collections.Generic;

using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UnassignedCommInspectionService : FMBaseWebApiService<List<Inspection>>
    {
        public UnassignedCommInspectionService(
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = false;
            Route = "connect/scheduler/comminspections/unassigned";
            QueryParameters = queryParameters;
            // BaseUrl must supply any slash before the route, since no separator is added here.
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString())
            );
        }
    }
}
