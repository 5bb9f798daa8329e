/*
 * Fetches the floor list; query parameters passed to the constructor are URL-encoded into Url, and
 * setting them afterwards has no effect.
 */
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class FloorSetupService : FMBaseWebApiService<List<Floor>>
    {
        public FloorSetupService(Dictionary<string, string> queryParameters = null)
        {
            DoGet = true;
            Route = "connect/setup/floors";
            QueryParameters = queryParameters;
            Url = new System.Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
