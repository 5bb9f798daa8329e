/*
 * Stores named settings as UserSettings rows, keyed by a lowercase setting name plus the path of
 * the database they belong to. Reads and writes use the logged-in path from talrarelBaseDAL when
 * the session is valid and that database has a path; otherwise they use the system database path.
 * The same name can therefore hold different values per database. Setters look up the matching row
 * first and reuse it when found, otherwise they start a new one, before calling Save.
 */
using System;
using System.Linq;

using SQLite;

using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.BaseData
{
    public class talrarelUserSettingsDAL : talrarelSystemDAL
    {
        #region CreateTables
        protected override void CreateTables()
        {
            CreateTable<UserSettings>();
        }
        #endregion

        #region UserSettingsSeverSetup

        /// <summary>
        /// Compares database names case-insensitively, and compares the setting name after trimming
        /// and lowercasing the argument. Since stored names are lowercase, " PushNotification "
        /// finds "pushnotification". Returns null when no row matches.
        /// </summary>
        public UserSettings GetUserSetting(String settingName)
        {
            if ((talrarelSession.IsLoginValid) && (talrarelBaseDAL.Database != null) && (!string.IsNullOrWhiteSpace(talrarelBaseDAL.Database.DatabasePath)))
            {
                return Table<UserSettings>().Where(o => o.DatabaseName.ToLower() == talrarelBaseDAL.Database.DatabasePath.ToLower() && o.SettingName == settingName.ToLower().Trim()).FirstOrDefault();
            }
            return Table<UserSettings>().Where(o => o.DatabaseName.ToLower() == talrarelSystemDAL.Database.DatabasePath.ToLower() && o.SettingName == settingName.ToLower().Trim()).FirstOrDefault();
        }

        /// <summary>
        /// Uses the enum member's text, lowercased, as the name; for example, PushNotification
        /// becomes "pushnotification". It then applies the same database-path choice as the string
        /// overload.
        /// </summary>
        public UserSettings GetUserSetting(UserSettingType name)
        {
            string sSettingName = name.ToString().ToLower();
            if ((talrarelSession.IsLoginValid) && (talrarelBaseDAL.Database != null) && (!string.IsNullOrWhiteSpace(talrarelBaseDAL.Database.DatabasePath)))
            {
                return Table<UserSettings>().Where(o => o.DatabaseName.ToLower() == talrarelBaseDAL.Database.DatabasePath.ToLower() && o.SettingName == sSettingName).FirstOrDefault();
            }
            return Table<UserSettings>().Where(o => o.DatabaseName.ToLower() == talrarelSystemDAL.Database.DatabasePath.ToLower() && o.SettingName == sSettingName).FirstOrDefault();
        }
                
        /// <summary>
        /// Trims and lowercases both name and value, so values always come back lowercase. A blank
        /// name saves nothing and returns 0; otherwise the method returns Save's result. A null
        /// name or value throws on Trim.
        /// </summary>
        public long SetUserSetting(string name, string value)
        {
            long iRows = 0;
            name = name.Trim().ToLower();
            value = value.Trim().ToLower();
            if (!string.IsNullOrWhiteSpace(name))
            {
                UserSettings setting = GetUserSetting(name);
                if (setting == null)
                {
                    setting = new UserSettings();
                }

                // DatabaseName is reassigned even on an existing row, using the same rule as
                // GetUserSetting, so the next lookup finds the row again.
                if ((talrarelSession.IsLoginValid) && (talrarelBaseDAL.Database != null) && (!string.IsNullOrWhiteSpace(talrarelBaseDAL.Database.DatabasePath)))
                {
                    setting.DatabaseName = talrarelBaseDAL.Database.DatabasePath.ToLower();
                }
                else
                {
                    setting.DatabaseName = talrarelSystemDAL.Database.DatabasePath.ToLower();
                }

                setting.SettingName = name;
                setting.SettingValue = value;

                iRows = Save(setting);
            }
            return iRows;               
        }

        /// <summary>
        /// Works like the string overload but has no blank-name check, since the enum text is never
        /// empty. A null value throws on Trim, and the method returns Save's result.
        /// </summary>
        public long SetUserSetting(UserSettingType name, string value)
        {
            value = value.Trim().ToLower();

            UserSettings setting = GetUserSetting(name);
            if (setting == null)
            {
                setting = new UserSettings();
            }
            
            if ((talrarelSession.IsLoginValid) && (talrarelBaseDAL.Database != null) && (!string.IsNullOrWhiteSpace(talrarelBaseDAL.Database.DatabasePath)))
            {
                setting.DatabaseName = talrarelBaseDAL.Database.DatabasePath.ToLower();
            }
            else
            {
                setting.DatabaseName = talrarelSystemDAL.Database.DatabasePath.ToLower();
            }
            
            setting.SettingName = name.ToString().ToLower();
            setting.SettingValue = value;

            return Save(setting);

        }
        #endregion
    }
}
