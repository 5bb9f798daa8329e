/*
 * Sets DoGet false and builds the batch labor address for one work order, with optional query
 * parameters added.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UpdateBatchLaborService : FMBaseWebApiService<List<Labor>>
    {
        public UpdateBatchLaborService(
            long woId,
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = false;
            // Work order 7 gives connect/workorders/7/labors/batch.
            Route = string.Format("connect/workorders/{0}/labors/batch", woId);
            QueryParameters = queryParameters;
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
