/*
 * Fetches one Employee from a route that takes no id and no query string.
 */
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class EmployeeInfoService : FMBaseWebApiService<Employee>
    {
        public EmployeeInfoService()
        {
            DoGet = true;
            Route = "connect/employees/info";
            Url = new System.Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
