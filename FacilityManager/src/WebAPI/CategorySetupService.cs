/*
 * Fetches the category list with DoGet set; query parameters given to the constructor are
 * URL-encoded into Url, and setting them later changes nothing.
 */
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class CategorySetupService : FMBaseWebApiService<List<Category>>
    {
        public CategorySetupService(Dictionary<string, string> queryParameters = null)
        {
            DoGet = true;
            Route = "connect/setup/categories";
            QueryParameters = queryParameters;
            Url = new System.Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
