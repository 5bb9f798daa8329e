/*
 * Keeps connection profiles and cloud sign-in tenants in the framework's database, which the
 * second static connection of talrarelSystemDAL opens. Profile lookups query the ConnectionProfile
 * table and return the first match or null, and SetDefaultProfile rewrites the IsDefault flags.
 * CleanSettings ties profiles to user settings. It builds the set of database paths that profiles
 * open and deletes any settings row that points elsewhere. Tenant rows are only read here and
 * filtered by email, name or default flag.
 */
using System.Collections.Generic;
using System.Linq;

using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.BaseData
{
    /// <summary>
    /// Stores connection profiles and the tenants of the cloud sign-in. One profile at a time is
    /// the default.
    /// </summary>
    public class talrarelConnectionProfileDAL : talrarelSystemDAL
    {
        #region CreateTables
        /// <summary>
        /// Both tables are created on the system connection, so profiles and tenants live beside
        /// logins, settings and logs.
        /// </summary>
        protected override void CreateTables()
        {
            CreateTable<ConnectionProfile>();
            CreateTable<CaldanexOneTenant>();
        }
        #endregion

        #region Profiles
        public ConnectionProfile GetDefaultProfile()
        {
            // With no default profile this gives null. The query has no ordering, so if several
            // rows carry the flag, the one returned is whichever SQLite yields first.
            return Table<ConnectionProfile>().Where(o => o.IsDefault).FirstOrDefault();
        }

        public List<ConnectionProfile> GetAllProfiles()
        {
            return Table<ConnectionProfile>().ToList();
        }

        public ConnectionProfile GetProfileByID(long id)
        {
            return Load<ConnectionProfile>(id);
        }

        /// <summary>
        /// Stores the profile locally. No server call exists for saving profiles online, so
        /// saveOnlineForAuthenticatedUser changes nothing.
        /// </summary>
        public long Save(ConnectionProfile profile, bool saveOnlineForAuthenticatedUser = false)
        {
            return base.Save(profile);
        }

        /// <summary>
        /// Clears the default flag of every other profile and sets it on this one.
        /// </summary>
        public void SetDefaultProfile(ConnectionProfile profile)
        {
            // The query is materialised with ToList before any Save, so the rows being updated are
            // not read while they are written. Comparing IDs skips the target profile, so it is
            // not cleared and then set again.
            foreach (ConnectionProfile other in Table<ConnectionProfile>().Where(o => o.IsDefault).ToList())
            {
                if (other.ID != profile.ID)
                {
                    other.IsDefault = false;
                    Save(other);
                }
            }
            // The other profiles are cleared first and the target is set last. After a full run,
            // only this profile has IsDefault among the rows the query found.
            profile.IsDefault = true;
            Save(profile);
        }

        public ConnectionProfile GetCaldanexOneProfile(string webShare, string databaseName, string alias, string loginType)
        {
            // All five conditions must hold, so two CaldanexOne profiles on the same share and
            // database are told apart by alias and login type.
            return Table<ConnectionProfile>().Where(o => o.IsCaldanexOne && o.WebShare == webShare && o.DatabaseName == databaseName
                && o.Alias == alias && o.LoginType == loginType).FirstOrDefault();
        }

        public ConnectionProfile GetVoyagerProfile(CompanyProfile companyProfile)
        {
            return GetCafeProfile(WebshareTypes.Voyager, companyProfile.VoyURL, companyProfile);
        }

        public ConnectionProfile GetVoyagerPlusProfile(CompanyProfile companyProfile)
        {
            return GetCafeProfile(WebshareTypes.VoyagerPlus, companyProfile.VoyPlusURL, companyProfile);
        }

        /// <summary>
        /// The Voyager and VoyagerPlus lookups differ only in the webshare type and the URL field
        /// they pass. Both match on database name and company code, and alias and login type play
        /// no part.
        /// </summary>
        ConnectionProfile GetCafeProfile(WebshareTypes webShareType, string webShare, CompanyProfile companyProfile)
        {
            string sDatabaseName = companyProfile.DBName;
            string sCompanyCode = companyProfile.CompanyCode;
            return Table<ConnectionProfile>().Where(o => o.WebShareType == webShareType && o.WebShare == webShare
                && o.DatabaseName == sDatabaseName && o.CompanyCode == sCompanyCode).FirstOrDefault();
        }

        /// <summary>
        /// Removes the user settings stored for databases that no remaining profile opens. Settings
        /// of the framework's database and of the open app database are kept.
        /// </summary>
        public void CleanSettings()
        {
            // Each profile contributes its database path in lower case. With three profiles plus
            // the two added below, the list holds five paths.
            List<string> listDatabasePaths = GetAllProfiles().Select(o => GetDatabasePath(o).ToLower()).ToList();
            listDatabasePaths.Add(talrarelSystemDAL.Database.DatabasePath.ToLower());
            listDatabasePaths.Add(talrarelBaseDAL.Database.DatabasePath.ToLower());

            talrarelUserSettingsDAL dalUserSettings = new talrarelUserSettingsDAL();
            // The settings are read into a list before deleting, and each row is compared against
            // the paths by exact string match.
            foreach (UserSettings setting in dalUserSettings.Table<UserSettings>().ToList())
            {
                if (!listDatabasePaths.Contains(setting.DatabaseName))
                {
                    dalUserSettings.Delete(setting);
                }
            }
        }
        #endregion

        #region CaldanexOneTenants
        public List<CaldanexOneTenant> GetCaldanexOneTenantProfiles(string email)
        {
            return Table<CaldanexOneTenant>().Where(o => o.UserEmail == email).ToList();
        }

        public List<ILookup> GetCaldanexOneTenantLookup(string email)
        {
            // Each tenant is cast to ILookup, so the result can feed a lookup list directly. A
            // tenant type that did not implement ILookup would make Cast throw.
            return GetCaldanexOneTenantProfiles(email).Cast<ILookup>().ToList();
        }

        public CaldanexOneTenant GetCaldanexOneTenantByTenantName(string tenantName)
        {
            return Table<CaldanexOneTenant>().Where(o => o.TenantName == tenantName).FirstOrDefault();
        }

        public CaldanexOneTenant GetDefaultCaldanexOneTenant()
        {
            // No method in this class writes tenant rows. The default flag comes from elsewhere,
            // and the first flagged row wins.
            return Table<CaldanexOneTenant>().Where(o => o.IsDefault).FirstOrDefault();
        }
        #endregion
    }
}
