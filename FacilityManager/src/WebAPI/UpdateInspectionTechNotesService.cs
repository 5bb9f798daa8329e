/*
 * Sets DoGet false and builds the address for an inspection's technician notes, typed on Note. The
 * inspection id goes in the path, and optional query parameters follow it.
 */
using System;
using System.Collections.Generic;

using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UpdateInspectionTechNotesService : FMBaseWebApiService<Note>
    {
        public UpdateInspectionTechNotesService(
            long inspId,
            Dictionary<string, string> queryParameters = null) : base ()
        {
            DoGet = false;
            // Id 3 gives connect/comminspections/3/techniciannotes.
            Route = string.Format("connect/comminspections/{0}/techniciannotes", inspId);
            QueryParameters = queryParameters;
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
