/*
 * Sets DoGet true and builds the equipment types address, passing the optional query parameters
 * into the URL.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class EquipmentTypeService : FMBaseWebApiService<List<EquipmentType>>
    {
        public EquipmentTypeService(Dictionary<string, string> queryParams = null) : base()
        {
            DoGet = true;
            Route = "connect/equipmenttypes";
            QueryParameters = queryParams;
            // new Uri throws UriFormatException if the joined string is not a valid absolute URI.
            Url = new Uri(
                string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString())
            );
        }

    }
}
