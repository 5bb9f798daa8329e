/*
 * Fetches the property list with DoGet set; query parameters passed to the constructor are
 * URL-encoded into Url and can't be changed afterwards.
 */
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class PropertySetupService : FMBaseWebApiService<List<Property>>
    {
        public PropertySetupService(Dictionary<string, string> queryParameters = null)
        {
            DoGet = true;
            Route = "connect/setup/properties";
            QueryParameters = queryParameters;
            Url = new System.Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
