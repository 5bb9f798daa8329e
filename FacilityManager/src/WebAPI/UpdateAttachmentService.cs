/*
 * Sets DoGet false and builds the attachment update address, typed on Attachment, with optional
 * query parameters added.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
	public class UpdateAttachmentService : FMBaseWebApiService<Attachment>
	{
		public UpdateAttachmentService(
			Dictionary<string, string> queryParameters = null) : base()
		{
			DoGet = false;
			// With no placeholders, the route is the literal text.
			Route = string.Format($"connect/attachments/update");
			QueryParameters = queryParameters;
			Url = new Uri(string.Format("{0}{1}{2}", BaseUrl,Route,GetQueryParameterString()));
		}
	}
}
