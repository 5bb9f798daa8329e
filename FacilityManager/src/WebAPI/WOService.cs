/*
 * Builds the address for one work order by id, typed on WorkOrder, and leaves DoGet as the base
 * constructor sets it; id 7 gives connect/workorders/7.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class WOService : FMBaseWebApiService<WorkOrder>
    {
        public WOService(
            long id,
            Dictionary<string,string> queryParameters = null) : base()
        {
            Route = string.Format("connect/workorders/{0}", id);
            QueryParameters = queryParameters;
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
