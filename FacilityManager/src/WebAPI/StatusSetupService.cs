/*
 * Fetches the status list with DoGet set; any query parameters have to be given to the
 * constructor, which builds Url from them.
 */
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class StatusSetupService : FMBaseWebApiService<List<Status>>
    {
        public StatusSetupService(Dictionary<string, string> queryParameters = null)
        {
            DoGet = true;
            Route = "connect/setup/statuses";
            QueryParameters = queryParameters;
            Url = new System.Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
