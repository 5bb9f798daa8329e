/*
 * Sets DoGet false and builds one PM's details address, typed on PMDetail. The non-null detail
 * supplies only its PM id to the path.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UploadPMDetailService : FMBaseWebApiService<PMDetail>
    {
        public UploadPMDetailService(
            PMDetail detail,
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = false;
            // PM 4 gives connect/pms/4/details.
            Route = string.Format("connect/pms/{0}/details", detail.PMId);
            QueryParameters = queryParameters;
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString())
            );
        }
    }
}
