/*
 * Serves a vendor from the local table when a copy pulled within the last 30 days exists, and
 * otherwise fetches it from a web service while the device is online. A fetched vendor has its
 * nested address and contact values copied onto flat fields and gets a pull time. It is then
 * stored so that later lookups can hit the cache. StoreBuildings writes a given vendor into the
 * same table.
 */
using FacilityManager.Models;
using FacilityManager.WebAPI;
using Plugin.Connectivity;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using TALRAREL.Mobile.BaseData;

namespace FacilityManager.DAL
{
    public class VendorDAL : talrarelBaseDAL
    {
        /// <summary>
        /// The age is compared by calendar date, so a row pulled 30 days ago today still counts as
        /// fresh.
        /// </summary>
        const int STALE_DAY_LENGTH = 30;

        protected override void CreateTables()
        {
            CreateTable<Vendor>();
        }

        public async Task<DALResponse<Vendor>> GetVendor(long vendorId)
        {
            DALResponse<Vendor> response = new DALResponse<Vendor>();
            try
            {
                // The whole table is loaded into memory before filtering. Example: pulled on the
                // 1st and read on the 31st gives 30 days, which is fresh; read on the 1st of the
                // next 31-day month, it is stale and refetched.
                var vendor = Table<Vendor>().ToList().FirstOrDefault(v => v.ID == vendorId && (DateTime.Now.Date.Subtract(v.LastPulledDate.Date) <= TimeSpan.FromDays(STALE_DAY_LENGTH)));
                if (vendor != null)
                {
                    response.Success = true;
                    response.Item = vendor;
                    return response;
                }
                if (CrossConnectivity.Current.IsConnected)
                {
                    var vendorResponse = await new GetVendorService(vendorId).SendWebRequestAsync();
                    response.Success = vendorResponse.IsSuccess;
                    // An unauthorized reply is reported through AuthenticationRequired instead of
                    // an error message.
                    if (vendorResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        response.AuthenticationRequired = true;
                    }
                    else if (vendorResponse.IsSuccess)
                    {
                        // If Address or Contact is null, the exception is caught below and
                        // returned as a failure with no row stored.
                        vendorResponse.Response.Address1 = vendorResponse.Response.Address.Address1;
                        vendorResponse.Response.Address2 = vendorResponse.Response.Address.Address2;
                        vendorResponse.Response.City = vendorResponse.Response.Address.City;
                        vendorResponse.Response.State = vendorResponse.Response.Address.State;
                        vendorResponse.Response.ZipCode = vendorResponse.Response.Address.ZipCode;
                        vendorResponse.Response.Country = vendorResponse.Response.Address.Country;
                        vendorResponse.Response.Email = vendorResponse.Response.Contact.Email;
                        vendorResponse.Response.PhoneNumber1 = vendorResponse.Response.Contact.PhoneNumber1;
                        vendorResponse.Response.PhoneNumber2 = vendorResponse.Response.Contact.PhoneNumber2;
                        // Restarts the freshness window checked by the cache lookup.
                        vendorResponse.Response.LastPulledDate = DateTime.Now;

                        InsertOrReplace(vendorResponse.Response);
                        response.Item = vendorResponse.Response;
                    }
                    else
                    {
                        response.ErrorMessage = vendorResponse.ErrorMessage;
                    }
                }
                else
                {
                    response.ErrorMessage = LocalizationResources.Locale.err_connReq;
                }
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.ErrorMessage = ex.Message;
            }
            finally
            {
                // Runs on every path, including cache hits.
                CrossConnectivity.Dispose();
            }
            return response;
        }

        public void StoreBuildings(Vendor vendor)
        {
            // A null vendor is ignored.
            if (vendor == null)
            {
                return;
            }

            InsertOrReplace(vendor);
        }
    }
}
