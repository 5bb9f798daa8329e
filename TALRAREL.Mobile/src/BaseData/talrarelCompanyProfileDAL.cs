using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.BaseData
{
    /// <summary>
    /// Holds the company profiles of the last company code looked up, from which the Café setup
    /// builds connection profiles.
    /// </summary>
    public class talrarelCompanyProfileDAL : talrarelSystemDAL
    {
        #region CreateTables
        protected override void CreateTables()
        {
            CreateTable<CompanyProfile>();
        }
        #endregion

        #region CompanyProfiles
        /// <summary>
        /// Replaces the stored company profiles with the ones the public lookup lists for the
        /// company code. A failed lookup keeps the stored ones.
        /// </summary>
        public async Task SyncCompanyProfile(string companyCode)
        {
            var service = new talrarelCafeWebAPIService<CompanyProfile>();
            var profiles = await service.SendWebRequestAsync($"https://tenants.example/api/mobilepublic/companyprofiles?companycode={Uri.EscapeDataString(companyCode ?? string.Empty)}");
            if (service.IsSuccess && profiles != null)
            {
                DeleteAll<CompanyProfile>();
                InsertAll(profiles);
            }
        }

        public List<CompanyProfile> GetCompanyProfiles()
        {
            return Table<CompanyProfile>().ToList();
        }
        #endregion
    }
}
