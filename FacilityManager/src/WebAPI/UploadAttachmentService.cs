/*
 * Sets DoGet false and builds the attachments address, typed on Attachment, with any query
 * parameters the caller passes placed after the route.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;


namespace FacilityManager.WebAPI
{	
	public class UploadAttachmentService : FMBaseWebApiService<Attachment>
	{
		public UploadAttachmentService(Dictionary<string,string> queryParameters = null) : base () {
			DoGet = false;
			Route = string.Format($"connect/attachments");
			QueryParameters = queryParameters;
			Url = new Uri(
				string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
		}
	}
}
