/*
 * Fetches the teams of the employee whose id is placed in the route; no query parameters are set,
 * so the URL has no query string.
 */
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class EmployeeTeamsService : FMBaseWebApiService<List<Team>>
    {
        public EmployeeTeamsService(long employeeId)
        {
            DoGet = true;
            Route = string.Format("connect/employees/{0}/teams", employeeId);
            Url = new System.Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
