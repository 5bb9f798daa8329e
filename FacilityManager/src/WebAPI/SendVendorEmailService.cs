/*
 * Sets DoGet false and builds the work-order email address, typed on EmailRequest, adding any
 * query parameters the caller passes to the URL.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class SendVendorEmailService : FMBaseWebApiService<EmailRequest>
    {
        public SendVendorEmailService(Dictionary<string, string> queryParams=null) : base()
        {
            DoGet = false;
            Route = "connect/workorders/woEmail";
            QueryParameters = queryParams;
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
