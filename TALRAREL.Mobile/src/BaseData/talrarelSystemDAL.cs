using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.BaseData
{
    /// <summary>
    /// Data access on the framework's own database (profiles, logins, settings, logs), which stays
    /// open across logins and profiles. Same API as talrarelBaseDAL, on a second static connection.
    /// </summary>
    public class talrarelSystemDAL : talrarelBaseDAL
    {
        private static SQLiteConnection database;

        public static new SQLiteConnection Database
        {
            get
            {
                lock (Locker)
                {
                    if (database == null)
                    {
                        database = OpenDatabase(GetDatabaseFilePath("talrarelSystem"));
                    }
                    return database;
                }
            }
        }

        protected override SQLiteConnection Connection
        {
            get { return Database; }
        }

        #region Sync
        /// <summary>
        /// Replaces the stored rows of T with the list the mobile service's method returns. A failed
        /// call keeps the stored ones.
        /// </summary>
        protected async Task SyncAllAsync<T>(string method) where T : talrarelBaseModel, new()
        {
            talrarelWebResponse<List<T>> webResponse = await new talrarelWebAPIService<List<T>>(method).SendWebRequestAsync(new Dictionary<string, string>());
            if (webResponse.IsSuccess && webResponse.Response != null)
            {
                DeleteAll<T>();
                InsertAll(webResponse.Response);
            }
        }
        #endregion
    }
}
