/*
 * Sets DoGet true and builds the work-order sync data address, typed on List<long>, with the
 * caller's optional query parameters after the route.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;
using System.Net.Http;
using System.Net.Http.Headers;


namespace FacilityManager.WebAPI
{	
	public class GetServerDifferenceService : FMBaseWebApiService<List<long>>
	{
		public GetServerDifferenceService(Dictionary<string,string> queryParams = null) : base () {
			DoGet = true;
			// string.Format with no arguments returns the route text as written.
			Route = string.Format("connect/workorders/syncdata");
			QueryParameters = queryParams;
			Url = new Uri(string.Format("{0}{1}{2}", BaseUrl,Route,GetQueryParameterString()));
		}
	}
}
