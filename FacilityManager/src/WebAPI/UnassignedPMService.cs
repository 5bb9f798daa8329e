/*
 * Requests unassigned planned maintenance as a list of PM, with DoGet cleared as in the
 * assigned-work service; query parameters are fixed into Url at construction.
 */
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UnassignedPMService : FMBaseWebApiService<List<PM>>
    {
        public UnassignedPMService(Dictionary<string, string> queryParameters = null)
        {
            DoGet = false;
            Route = "connect/scheduler/plannedmaintenance/unassigned";
            QueryParameters = queryParameters;
            Url = new System.Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
