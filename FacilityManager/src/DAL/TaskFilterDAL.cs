/*
 * Saves and loads named task filters, using Description as the lookup key. A filter's PropIds list
 * is persisted as one '^'-separated string and rebuilt on load; for example, [4, 17] is stored as
 * "4^17".
 */
using System.Collections.Generic;
using System.Linq;
using FacilityManager.Models;
using TALRAREL.Mobile.BaseData;

namespace FacilityManager.DAL
{
    public class TaskFilterDAL : talrarelBaseDAL
    {
        public const string DEFAULT_FILTER = "fm_default_filter";

        protected override void CreateTables()
        {
            CreateTable<TaskFilter>();
        }

        public TaskFilter GetTaskFilter(string description)
        {
            TaskFilter taskFilter = null;
            try
            {
                // Null when no filter has this description. Otherwise PropIds is always set, and
                // it is empty when the stored string is empty.
                taskFilter = Table<TaskFilter>().Where(f => f.Description == description).FirstOrDefault();
                if (taskFilter != null)
                {
                    if (!string.IsNullOrEmpty(taskFilter.PropIdsDeliminatedString))
                    {
                        // long.Parse throws on any non-numeric piece, and that exception reaches
                        // the caller.
                        taskFilter.PropIds = taskFilter.PropIdsDeliminatedString.Split('^').Select<string, long>(long.Parse).ToList();
                    }
                    else
                    {
                        taskFilter.PropIds = new List<long>();
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            return taskFilter;
        }

        public DALResponse<TaskFilter> SaveFilter(TaskFilter filter)
        {
            var response = new DALResponse<TaskFilter>();
            try
            {
                // Every row with the same description is removed first, so one saved filter per
                // description remains.
                var filters = Table<TaskFilter>().Where(f => f.Description == filter.Description).ToList();
                foreach (var oldFilter in filters)
                {
                    Delete<TaskFilter>(oldFilter.ID);
                }
                // The joined string is written only when there is at least one ID.
                if (filter.PropIds != null && filter.PropIds.Count > 0)
                {
                    filter.PropIdsDeliminatedString = string.Join("^", filter.PropIds);
                }
                InsertOrReplace(filter);
                response.Item = filter;
            }
            catch (System.Exception ex)
            {
                // On failure the response carries only the error message, with no Item.
                response = new DALResponse<TaskFilter>();
                response.ErrorMessage = ex.Message;
                return response;
            }
            return response;
        }
    }
}
