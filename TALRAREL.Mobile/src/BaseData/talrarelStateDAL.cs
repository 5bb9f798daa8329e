using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.BaseData
{
    /// <summary>
    /// Stores the states of each country for the address block. The list is downloaded from the
    /// mobile service of the default profile.
    /// </summary>
    public class talrarelStateDAL : talrarelSystemDAL
    {
        #region CreateTables
        protected override void CreateTables()
        {
            CreateTable<State>();
        }
        #endregion

        #region Sync
        /// <summary>
        /// Replaces the stored states with the server's list. A failed call keeps the stored ones.
        /// </summary>
        public Task SyncStatesAsync()
        {
            return SyncAllAsync<State>("GetStates");
        }
        #endregion

        #region States
        /// <summary>
        /// The state names of the named country, in alphabetical order. An unknown country gives an
        /// empty list.
        /// </summary>
        public List<string> GetStates(string country)
        {
            Country countryFound = new talrarelCountryDAL().GetCountry(country);
            if (countryFound == null)
            {
                return new List<string>();
            }
            long lCountryhMy = countryFound.hMy;
            return Table<State>().Where(o => o.CountryhMy == lCountryhMy).OrderBy(o => o.Description).ToList().Select(o => o.Description).ToList();
        }
        #endregion
    }
}
