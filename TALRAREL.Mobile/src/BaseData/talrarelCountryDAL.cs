using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.BaseData
{
    /// <summary>
    /// Stores the countries offered by the address block. The list is downloaded from the mobile
    /// service of the default profile.
    /// </summary>
    public class talrarelCountryDAL : talrarelSystemDAL
    {
        #region CreateTables
        protected override void CreateTables()
        {
            CreateTable<Country>();
        }
        #endregion

        #region Sync
        /// <summary>
        /// Replaces the stored countries with the server's list. A failed call keeps the stored
        /// ones.
        /// </summary>
        public Task SyncCountryAsync()
        {
            return SyncAllAsync<Country>("GetCountries");
        }
        #endregion

        #region Countries
        /// <summary>
        /// The country names, in alphabetical order.
        /// </summary>
        public List<string> GetCountries()
        {
            return Table<Country>().OrderBy(o => o.Description).ToList().Select(o => o.Description).ToList();
        }

        public Country GetCountry(long hMy)
        {
            return Table<Country>().Where(o => o.hMy == hMy).FirstOrDefault();
        }

        public Country GetCountry(string description)
        {
            return Table<Country>().Where(o => o.Description == description).FirstOrDefault();
        }
        #endregion
    }
}
