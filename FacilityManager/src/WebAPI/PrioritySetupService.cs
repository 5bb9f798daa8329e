/*
 * Fetches the priority list with DoGet set; query parameters passed to the constructor are
 * URL-encoded into Url and can't be changed afterwards.
 */
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class PrioritySetupService : FMBaseWebApiService<List<Priority>>
    {
        public PrioritySetupService(Dictionary<string, string> queryParameters = null)
        {
            DoGet = true;
            Route = "connect/setup/priorities";
            QueryParameters = queryParameters;
            Url = new System.Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
