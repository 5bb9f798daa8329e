/*
 * Sets DoGet true and builds the inspection list address, typed on List<Inspection>. The optional
 * query parameters become the URL's query text.
 */
using System;
using System.Collections.Generic;

using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class InspectionListService : FMBaseWebApiService<List<Inspection>>
    {
        public InspectionListService(
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = true;
            Route = "connect/comminspections";
            QueryParameters = queryParameters;
            // new Uri throws if the joined text is not a valid absolute URI.
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString())
            );
        }
    }
}
