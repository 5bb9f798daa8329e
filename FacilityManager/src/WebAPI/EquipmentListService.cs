/*
 * Sets DoGet true and builds the equipment list address, typed on List<Equipment>, adding any
 * query parameters the caller passes.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class EquipmentListService : FMBaseWebApiService<List<Equipment>>
    {
        public EquipmentListService(Dictionary<string, string> queryParams = null) : base()
        {
            DoGet = true;
            Route = "connect/equipment";
            QueryParameters = queryParams;
            // BaseUrl, Route and the query text are joined with no separator, so any slash before
            // the route must come from BaseUrl.
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString())
            );
        }
    }
}
