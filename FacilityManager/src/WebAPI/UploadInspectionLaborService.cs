/*
 * Sets DoGet false and builds an inspection's labors address from its id alone, with no query
 * string; id 3 gives connect/comminspections/3/labors.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
	public class UploadInspectionLaborService : FMBaseWebApiService<InspectionLabor>
	{
		public UploadInspectionLaborService(long CIId) : base()
		{
			DoGet = false;
			Route = string.Format("connect/comminspections/{0}/labors", CIId);
			Url = new Uri(
				string.Format("{0}{1}", BaseUrl, Route));
		}

	}
}
