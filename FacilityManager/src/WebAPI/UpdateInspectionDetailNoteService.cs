/*
 * Sets DoGet false and builds the notes address for one inspection detail, typed on Note. The
 * detail must not be null, since it supplies both its inspection id and its own id.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UpdateInspectionDetailNoteService : FMBaseWebApiService<Note>
    {
        public UpdateInspectionDetailNoteService(
            InspectionDetail detail,
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = false;
            // Inspection 3 with detail 11 gives connect/comminspections/3/details/11/notes.
            Route = string.Format("connect/comminspections/{0}/details/{1}/notes", detail.CommInspectionId, detail.ID);
            QueryParameters = queryParameters;
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
