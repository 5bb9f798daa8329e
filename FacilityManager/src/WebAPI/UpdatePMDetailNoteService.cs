/*
 * Sets DoGet false and builds the notes address for one PM detail, typed on Note. The detail must
 * not be null, since it supplies its PM id and its own id.
 */
using System;
using System.Collections.Generic;

using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class UpdatePMDetailNoteService : FMBaseWebApiService<Note>
    {
        public UpdatePMDetailNoteService(
            PMDetail detail,
            Dictionary<string, string> queryParameters = null) : base()
        {
            DoGet = false;
            // PM 4 with detail 10 gives connect/pms/4/details/10/notes.
            Route = string.Format("connect/pms/{0}/details/{1}/notes", detail.PMId, detail.ID);
            QueryParameters = queryParameters;
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
