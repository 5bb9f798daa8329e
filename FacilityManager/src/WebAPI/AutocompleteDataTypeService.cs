/*
 * Fetches report filter autocomplete results for one type, which goes into the URL path as given,
 * without encoding; query parameters are appended once, at construction.
 */
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class AutocompleteDataTypeService : FMBaseWebApiService<List<ScriptedReportAutoCompleteResult>>
    {
        public AutocompleteDataTypeService(string type, Dictionary<string, string> queryParameters = null)
        {
            DoGet = true;
            Route = string.Format("connect/scriptingengine/report/filterautocomplete/{0}", type);
            QueryParameters = queryParameters;
            Url = new System.Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
