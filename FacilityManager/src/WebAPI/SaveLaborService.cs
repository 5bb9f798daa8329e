/*
 * Sets DoGet false and builds the address for one labor entry from a non-null Labor. Both its
 * work-order id and its own id go in the path.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class SaveLaborService : FMBaseWebApiService<Labor>
    {
        public SaveLaborService(
            Labor labor,
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = false;
            // Work order 7 with labor 15 gives connect/workorders/7/labors/15.
            Route = string.Format("connect/workorders/{0}/labors/{1}", labor.WorkOrderId, labor.ID);
            QueryParameters = queryParameters;
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
