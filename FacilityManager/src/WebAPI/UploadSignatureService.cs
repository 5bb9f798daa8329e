/*
 * Sets DoGet false and builds a fixed signatures address, typed on Signature, from BaseUrl and the
 * route with no query string.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
	public class UploadSignatureService : FMBaseWebApiService<Signature>
	{
		public UploadSignatureService() : base()
		{
			DoGet = false;
			Route = string.Format($"connect/signatures");
			Url = new Uri(
				string.Format("{0}{1}", BaseUrl, Route));
		}

	}
}
