/*
 * Sets DoGet true and builds the address for one vendor with no query string; for example,
 * vendorId 8 gives connect/vendors/8.
 */
using System;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class GetVendorService : FMBaseWebApiService<Vendor>
    {
        public GetVendorService(long vendorId) : base()
        {
            DoGet = true;
            Route = $"connect/vendors/{vendorId}";
            Url = new Uri(string.Format("{0}{1}", BaseUrl, Route));
        }
    }
}
