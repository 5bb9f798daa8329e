/*
 * Sets DoGet false and builds the sync ping address from BaseUrl and the route only. It is typed
 * on a dictionary of string keys to lists of long pairs.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Models;

namespace FacilityManager.WebAPI
{
    public class SyncPingService : FMBaseWebApiService<Dictionary<string, List<Tuple<long, long>>>>
    {
        public SyncPingService(Dictionary<string, string> queryParams = null) : base()
        {
            DoGet = false;
            Route = string.Format($"connect/mobile/syncping");
            Url = new Uri(string.Format("{0}{1}", BaseUrl, Route));
        }
    }
}
