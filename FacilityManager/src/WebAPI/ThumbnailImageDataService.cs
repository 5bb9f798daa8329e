/*
 * Sets DoGet true and builds the address for an attachment thumbnail by id, typed on byte[], with
 * optional query parameters; id 9 gives connect/attachments/thumbnails/9.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
	public class ThumbnailImageDataService : FMBaseWebApiService<byte[]>
	{
		public ThumbnailImageDataService(long id, Dictionary<string, string> queryParameters = null) : base()
		{
			DoGet = true;
			Route = $"connect/attachments/thumbnails/{id}";
			QueryParameters = queryParameters;
			Url = new Uri(
				string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
		}
	}
}
