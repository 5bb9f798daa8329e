/*
 * Sets DoGet true and builds the address for one inspection template, typed on InspectionTemplate.
 * The id goes in the path, and any query parameters follow it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class InspectionTemplateService : FMBaseWebApiService<InspectionTemplate>
    {
        public InspectionTemplateService(
            long id,
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = true;
            // For id 5, the route is connect/comminspectiontemplates/5.
            Route = string.Format("connect/comminspectiontemplates/{0}", id);
            QueryParameters = queryParameters;
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
