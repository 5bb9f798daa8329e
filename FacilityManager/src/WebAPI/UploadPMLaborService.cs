/*
 * Sets DoGet false and builds a PM's labors address from its id alone, with no query string; id 4
 * gives connect/pms/4/labors.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
	public class UploadPMLaborService : FMBaseWebApiService<PMLabor>
	{
		public UploadPMLaborService(long PMId) : base()
		{
			DoGet = false;
			Route = string.Format("connect/pms/{0}/labors", PMId);
			Url = new Uri(
				string.Format("{0}{1}", BaseUrl, Route));
		}

	}
}
