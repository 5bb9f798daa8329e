/*
 * Sets DoGet true and builds the address that lists one equipment item's attachments. The
 * equipment id is the only query parameter, and it is always sent.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;
using FacilityManager.WebAPI;

namespace FacilityManager.WebAPI
{
    public class GetEquipmentAttachmentsService : FMBaseWebApiService<List<Attachment>>
    {
        public GetEquipmentAttachmentsService(long id) : base()
        {
            DoGet = true;
            QueryParameters = new Dictionary<string, string>();
            // For id 12, the single entry maps "id" to "12".
            QueryParameters.Add("id", id.ToString());
            Route = "connect/attachments/equipment/export";
            Url = new Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
