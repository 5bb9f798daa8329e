/*
 * Sets DoGet true and builds the contact list address, typed on List<Contact>, adding any query
 * parameters the caller passes; with none given, the argument defaults to null.
 */
using FacilityManager.Models;
using System;
using System.Collections.Generic;

namespace FacilityManager.WebAPI
{
    public class GetContactsService : FMBaseWebApiService<List<Contact>>
    {
        public GetContactsService(Dictionary<string, string> queryParams = null) : base()
        {
            DoGet = true;
            Route = "connect/contacts";
            QueryParameters = queryParams;
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
