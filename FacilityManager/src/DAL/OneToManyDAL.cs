using System;
using System.Collections.Generic;
using System.Linq;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using Newtonsoft.Json;
using SQLite;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using Xamarin.Essentials;
using Locale = FacilityManager.LocalizationResources.Locale;

namespace FacilityManager.DAL
{
    /// <summary>
    /// Local store for extra column values keyed by detail id, table id and column id; new offline
    /// rows get negative ids until synced.
    /// </summary>
    public class OneToManyDAL : talrarelBaseDAL
    {

        protected override void CreateTables()
        {
            base.CreateTable<OneToManyData>();
        }


        /// <summary>
        /// Returns the next free temporary id: one below the lowest negative id stored, e.g. -5
        /// when the lowest is -4, or -1 when no negative ids exist.
        /// </summary>
        public long GetNewOTMDataId()
        {
            var records = Table<OneToManyData>().Where(d => d.ID < 0)?.ToList();

            if (records != null && records.Count > 0)
            {
                return records.Min(a => a.ID) - 1;
            }

            return -1;
        }



        /// <summary>
        /// Deletes records in the OneToManyData table with the specified point type
        /// </summary>
        /// <param name="type">The PointerTypeEnum of the items you want to delete</param>
        public void DeleteOneToManyData(PointerTypeEnum type)
        {
            try
            {
                Execute($"DELETE FROM OneToManyData WHERE TableType = {(int)type}");

            }
            catch (Exception ex)
            {
                throw new Exception(Locale.err_deleteOTMData + ":", ex);
            }

        }

        /// <summary>
        /// Deletes records in the OneToManyData table with the specified point type and details ids
        /// </summary>
        /// <param name="type">The PointerTypeEnum of the items you want to delete</param>
        public void DeleteOneToManyData(PointerTypeEnum type, System.Collections.Generic.List<long> detailIds)
        {
            try
            {
                // An empty IN list would be invalid SQL, so nothing is deleted for a null or empty
                // list.
                if (detailIds == null || detailIds.Count == 0)
                {
                    return;
                }

                Execute($"DELETE FROM OneToManyData WHERE TableType = {(int)type} AND DetailId IN ({string.Join(",", detailIds)}) ");

            }
            catch (Exception ex)
            {
                throw new Exception(Locale.err_deleteOTMData + ":", ex);
            }

        }


        public List<OneToManyData> GetOneToManyDataForDetail(long detailId, long tableId)
        {

            return Table<OneToManyData>().Where(otm => otm.DetailId == detailId && otm.TableId == tableId).ToList();
        }

        public void SaveOneToManyData(OneToManyData otm, bool modified = true)
        {
            try
            {

                // Detail, table and column together identify one value, so a save overwrites the
                // stored row for that triple instead of adding a second one.
                var existing = Table<OneToManyData>().Where(o => o.DetailId == otm.DetailId && o.TableId == otm.TableId
                    && o.ColumnId == otm.ColumnId).FirstOrDefault();

                if (existing != null)
                {
                    otm.ID = existing.ID;
                    Save(otm, modified);

                }
                else
                {
                    // An id of 0 lets Save treat the entry as a new row, even if the caller passed
                    // an id from elsewhere.
                    otm.ID = 0;
                    Save(otm, modified);

                }


            }
            catch (SQLiteException e)
            {
                // If the row vanished between the lookup and the save, the save is retried once;
                // any other failure is swallowed and nothing is saved.
                if (e.Result == SQLite3.Result.NotFound)
                {
                    Save(otm, modified);
                }
            }
            catch (Exception)
            {
                //do nothing
            }
        }

        /// <summary>
        /// Updates the what detail id the one to many data is referring to.
        /// </summary>
        /// <param name="oldDetailId">The ID of the PMDetailId value the one to many data is pointing to.</param>
        /// <param name="newDetailId">The ID of the PMDetailId value to update the one to many data to point to.</param>
        public void UpdateOTMDataPMDetailReference(long oldDetailId, long newDetailId)
        {
            // Only maintenance detail rows are re-pointed; inspection rows sharing the old id stay
            // unchanged.
            Execute($"UPDATE OneToManyData SET DetailId = {newDetailId} WHERE DetailId = {oldDetailId} AND TableType={(int)PointerTypeEnum.PMDetail}");
        }

        /// <summary>
        /// Updates the what detail id the one to many data is referring to.
        /// </summary>
        /// <param name="oldDetailId">The ID of the PMDetailId value the one to many data is pointing to.</param>
        /// <param name="newDetailId">The ID of the PMDetailId value to update the one to many data to point to.</param>
        public void UpdateOTMDataInspectionDetailReference(long oldDetailId, long newDetailId)
        {
            // Only inspection detail rows are re-pointed, so maintenance rows with the same old id
            // are left alone.
            Execute($"UPDATE OneToManyData SET DetailId = {newDetailId} WHERE DetailId = {oldDetailId} AND TableType={(int)PointerTypeEnum.CommInspectionDetail}");
        }

 
    }
}
