/*
 * Sets DoGet false and builds the delete address from the attachment's ObjectId and its
 * ObjectType, which is interpolated without a cast; no query string is added.
 */
using FacilityManager.Models;
using System;

namespace FacilityManager.WebAPI
{
	public class DeleteAttachmentService : FMBaseWebApiService<object>
	{
		public DeleteAttachmentService(Attachment attachment) : base()
		{
			DoGet = false;

			Route = $"connect/attachments/{attachment.ObjectType}/{attachment.ObjectId}/delete";

			Url = new Uri(
				string.Format("{0}{1}", BaseUrl, Route));
		}
	}
}
