/*
 * Sets DoGet false and builds the address for a PM's technician notes, typed on Note, with the id
 * in the path and optional query parameters after it.
 */
using System;
using System.Collections.Generic;

using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UpdatePMTechNotesService : FMBaseWebApiService<Note>
    {
        public UpdatePMTechNotesService(
            long inspId,
            Dictionary<string, string> queryParameters = null) : base ()
        {
            DoGet = false;
            // Id 4 gives connect/pms/4/techniciannotes.
            Route = string.Format("connect/pms/{0}/techniciannotes", inspId);
            QueryParameters = queryParameters;
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
