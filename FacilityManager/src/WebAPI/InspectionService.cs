/*
 * Sets DoGet true and builds the address for one inspection, typed on Inspection. The id goes in
 * the path, and optional query parameters follow it.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class InspectionService : FMBaseWebApiService<Inspection>
    {
        public InspectionService(
            long id,
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = true;
            // For id 42, the route is connect/comminspections/42.
            Route = string.Format("connect/comminspections/{0}", id);
            QueryParameters = queryParameters;
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
