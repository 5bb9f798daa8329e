/*
 * Sets DoGet true and builds the inspection instances address, typed on List<Inspection>, with any
 * query parameters the caller passes placed after the route.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class InspectionInstanceService : FMBaseWebApiService<List<Inspection>>
    {
        public InspectionInstanceService(
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = true;
            Route = "connect/comminspections/instances";
            QueryParameters = queryParameters;
            // No separator is added between BaseUrl and Route.
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString())
            );
        }
    }
}
