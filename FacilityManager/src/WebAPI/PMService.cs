/*
 * Sets DoGet true and builds the address for one PM by id, typed on PM, with optional query
 * parameters after the path.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class PMService : FMBaseWebApiService<PM>
    {
        public PMService(
            long id,
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = true;
            // For id 42, the route is connect/pms/42.
            Route = string.Format("connect/pms/{0}", id);
            QueryParameters = queryParameters;
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString())
            );
        }
    }
}
