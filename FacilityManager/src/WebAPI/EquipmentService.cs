/*
 * Builds the GET request URL that fetches one equipment record from its id and optional query
 * parameters.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    /// <summary>
    /// Fetches one piece of equipment by id.
    /// </summary>
    public class EquipmentService : FMBaseWebApiService<Equipment>
    {
        public EquipmentService(
            long eqId,
            Dictionary<string, string> queryParams = null) : base()
        {
            DoGet = true;
            // Equipment 7 gives the route "connect/equipment/7".
            Route = string.Format("connect/equipment/{0}", eqId);
            QueryParameters = queryParams;
            // BaseUrl, Route and the query string are joined with no separator, after
            // QueryParameters is set.
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
