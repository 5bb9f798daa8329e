/*
 * Sends a MobileStatus for the session employee, whose ID is fixed into the route at construction;
 * with no employee in the session, the route uses 0.
 */
using FacilityManager.Models;
using FacilityManager.Utils;

namespace FacilityManager.WebAPI
{
    public class MobileStatusUpdateService : FMBaseWebApiService<MobileStatus>
    {
        public MobileStatusUpdateService()
        {
            DoGet = false;
            Route = string.Format("connect/mobilestatus/{0}", FMSession.Employee != null ? FMSession.Employee.ID : 0);
            Url = new System.Uri(string.Format("{0}{1}{2}", BaseUrl, Route, GetQueryParameterString()));
        }
    }
}
