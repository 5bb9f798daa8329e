/*
 * Sets DoGet true and builds the forecast PM address, typed on List<PM>, with optional query
 * parameters.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;


namespace FacilityManager.WebAPI
{
    public class ForecastedPMsForEquipmentService : FMBaseWebApiService<List<PM>>
    {
        public ForecastedPMsForEquipmentService(Dictionary<string,string> queryParams = null) : base()
        {
            DoGet = true;
            Route = "connect/pms/forecast";
            QueryParameters = queryParams;
            // The parts are joined directly: BaseUrl, then connect/pms/forecast, then whatever
            // query text is returned.
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString())
            );
        }
    }
}
