/*
 * Sets DoGet false and builds a work order's labors address from its id alone, with no query; id 7
 * gives connect/workorders/7/labors.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
	public class UploadWOLaborService : FMBaseWebApiService<Labor>
	{
		public UploadWOLaborService(long WOId) : base()
		{
			DoGet = false;
			Route = string.Format("connect/workorders/{0}/labors", WOId);
			Url = new Uri(
				string.Format("{0}{1}", BaseUrl, Route));
		}

	}
}
