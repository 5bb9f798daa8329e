/*
 * Sets DoGet true and builds the PM list address, typed on List<PM>, with any query parameters the
 * caller passes added after the route connect/pms.
 */
using System;
using System.Collections.Generic;

using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class PMListService : FMBaseWebApiService<List<PM>>
    {
        public PMListService(
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = true;
            Route = "connect/pms";
            QueryParameters = queryParameters;
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString())
            );
        }
    }
}
