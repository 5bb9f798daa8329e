/*
 * Fetches the unit list with DoGet set; any query parameters have to be given to the constructor,
 * which builds Url from them.
 */
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UnitSetupService : FMBaseWebApiService<List<Unit>>
    {
        public UnitSetupService(Dictionary<string, string> queryParameters = null)
        {
            DoGet = true;
            Route = "connect/setup/units";
            QueryParameters = queryParameters;
            Url = new System.Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
