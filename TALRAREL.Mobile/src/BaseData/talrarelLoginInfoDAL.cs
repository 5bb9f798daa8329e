using System.Linq;

using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.BaseData
{
    /// <summary>
    /// Stores the saved login. The login pages keep one row at a time.
    /// </summary>
    internal class talrarelLoginInfoDAL : talrarelSystemDAL
    {
        #region CreateTables
        protected override void CreateTables()
        {
            CreateTable<LoginInfo>();
        }
        #endregion

        #region LoginInfo
        /// <summary>
        /// The most recently saved login, or null.
        /// </summary>
        public LoginInfo GetLoginInfo()
        {
            return Table<LoginInfo>().OrderByDescending(o => o.ModifiedOn).FirstOrDefault();
        }

        public LoginInfo GetLoginInfoByUser(string userName)
        {
            return Table<LoginInfo>().Where(o => o.UserName == userName).FirstOrDefault();
        }

        public int DeleteAll()
        {
            return DeleteAll<LoginInfo>();
        }
        #endregion
    }
}
