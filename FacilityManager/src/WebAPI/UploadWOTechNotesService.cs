/*
 * Sets DoGet false and builds the address for a work order's technician notes, typed on Note, with
 * the id in the path and optional query parameters after it.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UploadWOTechNotesService : FMBaseWebApiService<Note>
    {
        public UploadWOTechNotesService(
            long woId,
            Dictionary<string, string> queryParameters = null) : base ()
        {
            DoGet = false;
            // Id 7 gives connect/workorders/7/techniciannotes.
            Route = string.Format("connect/workorders/{0}/techniciannotes", woId);
            QueryParameters = queryParameters;
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
