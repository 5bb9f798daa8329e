/*
 * Fetches the building list with DoGet set; the URL is built in the constructor, so query
 * parameters only take effect if they are passed there.
 */
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class BuildingSetupService : FMBaseWebApiService<List<Building>>
    {
        public BuildingSetupService(Dictionary<string, string> queryParameters = null)
        {
            DoGet = true;
            Route = "connect/setup/buildings";
            QueryParameters = queryParameters;
            Url = new System.Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
