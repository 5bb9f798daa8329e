/*
 * Sets DoGet false and builds one work order's materials address, typed on Material, with optional
 * query parameters after the path.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UploadMaterialService : FMBaseWebApiService<Material>
    {
        public UploadMaterialService(
            long woId,
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = false;
            // Work order 7 gives connect/workorders/7/materials.
            Route = string.Format("connect/workorders/{0}/materials", woId);
            QueryParameters = queryParameters;
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
