/*
 * Sets DoGet true and builds the mobile materials address, typed on List<WorkOrder>, adding any
 * query parameters the caller passes.
 */
using System;
using System.Collections.Generic;

using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class MaterialSummaryWOsService : FMBaseWebApiService<List<WorkOrder>>
    {
        public MaterialSummaryWOsService(
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = true;
            Route = "connect/mobile/materials";
            QueryParameters = queryParameters;
            // The three parts are joined with no separator.
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString())
            );
        }
    }
}
