/*
 * Sets DoGet false and builds the details address for one inspection, typed on InspectionDetail.
 * Only the detail's inspection id enters the path, not its own id.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UploadInspectionDetailService : FMBaseWebApiService<InspectionDetail>
    {
        public UploadInspectionDetailService(
            InspectionDetail detail,
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = false;
            // Inspection 3 gives connect/comminspections/3/details; the detail must not be null.
            Route = string.Format("connect/comminspections/{0}/details", detail.CommInspectionId);
            QueryParameters = queryParameters;
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString())
            );
        }
    }
}
