/*
 * Sets DoGet true and builds the address for an attachment's data from a non-null Attachment. Its
 * object type, cast to a number, ends the route, and its full file path becomes the filename
 * query.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
	public class AttachmentDataService : FMBaseWebApiService<object>
	{
		public AttachmentDataService(Attachment attachment) : base()
		{
			DoGet = true;

			Route = $"connect/attachments/{((int)attachment.ObjectType)}";
			QueryParameters = new Dictionary<string, string>
			{
				{"filename",attachment.FullFilePath}
			};
			Url = new Uri(
				string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
		}
	}
}
