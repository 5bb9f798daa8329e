/*
 * Treats WebServiceCalls rows as handles that pair a numeric ID with a ModifiedOn timestamp, and
 * converts in either direction.
 */
using SQLite;
using System;
using System.Linq;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.BaseData
{
    public class talrarelWebServiceCallsDAL : talrarelSystemDAL
    {
        #region CreateTables
        protected override void CreateTables()
        {
            CreateTable<WebServiceCalls>();
        }
        #endregion

        #region WSHandles

        /// <summary>
        /// Returns true only when a row's ModifiedOn exactly equals the given time and that row has
        /// a positive ID. If several rows share that time, only the first one returned is checked.
        /// </summary>
        public bool HandleExists(DateTime dtHandle)
        {
            WebServiceCalls WB = this.Table<WebServiceCalls>().Where(H => H.ModifiedOn == dtHandle).FirstOrDefault();

            if (WB == null)
            {
                return false;
            }

            if (WB.ID <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the ModifiedOn of the row with this ID, or 1 January 1900 when no such row
        /// exists. That date is the only sign of a miss.
        /// </summary>
        public DateTime GetHandle(long handle)
        {
            WebServiceCalls WB = this.Table<WebServiceCalls>().Where(H => H.ID == handle).FirstOrDefault();

            if (WB == null)
            {
                return new DateTime(1900, 1, 1);
            }

            return  WB.ModifiedOn;
            
        }
        #endregion
    }
}
