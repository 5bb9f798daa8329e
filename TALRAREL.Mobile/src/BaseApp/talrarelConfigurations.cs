/*
 * Holds app-wide settings as static state and ties login, the push-notification setting and the
 * background AI task together. The setup-menu flags, toast duration and theme switches keep
 * nullable backing fields, so each getter returns its own default until a value is assigned.
 * IsUserLoggedIn reads the default connection profile and the stored login, copies them into
 * talrarelSession, reloads the push setting and starts the AI task. IsPushNotificationEnabled
 * reads and writes that same setting through talrarelUserSettingsDAL. Assigning
 * DefaultThemeVariation reapplies the theme immediately.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using TALRAREL.Mobile.Views;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.BaseData;

namespace TALRAREL.Mobile.BaseApp
{
    public static class talrarelConfigurations
    {
        internal static string SQLCipherKey = "YOUR_SQLCIPHER_KEY";
        internal static string sDatabaseExtension = ".db4";
        internal static bool IsDateTimeStoredAsTicks = false;
        internal static List<string> CaldanexOneLogs;

        /// <summary>
        /// Created on the first StartAITask call made while UseAssistant is true, then kept.
        /// StopAITask cancels it but leaves the instance in place for reuse.
        /// </summary>
        private static TALRAREL.Mobile.Utils.talrarelAITask taskAI;

        internal static bool DoImportCaldanexOneProfiles
        {
            get; set;
        }

        internal static Uri CaldanexOneURI
        {
            get { return new Uri("https://" + (string.IsNullOrWhiteSpace(talrarelSession.TenantName) ? "demotenant" : talrarelSession.TenantName) + ".sso-portal.example/"); }
        }

        internal static talrarelBaseContentPage3 LoginPage { get; set; }       

        /// <summary>
        /// Does nothing unless UseAssistant is true. The task is built once with a one-minute
        /// TimeSpan. StartTask is called on that same instance on every call, including calls made
        /// after StopAITask.
        /// </summary>
        internal static void StartAITask()
        {
            if (UseAssistant == true)
            {
                if (taskAI == null)
                {
                    taskAI = new talrarelAITask(new TimeSpan(0, 1, 0));                        
                }
                taskAI.StartTask();
            }
        }

        /// <summary>
        /// Acts only if StartAITask has already created the task. The field is not cleared, so a
        /// later StartAITask restarts the same instance.
        /// </summary>
        internal static void StopAITask()
        {
            if (taskAI != null)
            {
                taskAI.CancelTask();                    
            }
        }

        /// <summary>
        /// Starts as false rather than null, so the getter's null default of true does not apply.
        /// The menu stays hidden until the property is set to true.
        /// </summary>
        private static bool? isClientPINSetupEnabled = false;
        /// <summary>
        /// Get/Set to Show/Hide Client PIN Setup menu.
        /// </summary>
        internal static bool IsClientPINSetupEnabled
        {
            get
            {
                if (isClientPINSetupEnabled == null)
                {
                    return true;
                }
                else
                {
                    return (bool)isClientPINSetupEnabled;
                }
            }
            set { isClientPINSetupEnabled = value; }
        }

        public static bool ImportMultipleProfiles { get; set; } = false;

        public static bool CreateDatabaseByProfile { get; set; } = false;

        public static talrarelBaseContentPage3 CurrentPage { get; internal set; }

        public static bool IsFingerprintEnabled { get; set; }

        public static string FingerprintSetupLocation { get; set; } = "Settings -> Login & Security";

        public static float DefaultElevation { get; set; } = 0;

        public static ConnectionProfileTypes ConnectionProfileType { get; set; }

        /// <summary>
        /// Unset reads as false, so the custom navigation bar is off by default.
        /// </summary>
        private static bool? bUseTALRARELNavigationBar;
        /// <summary>
        /// Get/Set to Use/do not use TALRARELNavigationBar class.
        /// </summary>
        public static bool UseTALRARELNavigationBar
        {
            get
            {
                if (bUseTALRARELNavigationBar == null)
                {
                    return false;
                }
                else
                {
                    return (bool)bUseTALRARELNavigationBar;
                }
            }
            set { bUseTALRARELNavigationBar = value; } 
        }

        /// <summary>
        /// Unset reads as true, so custom renderers apply the theme until this is set to false.
        /// </summary>
        private static bool? bApplyTheme;
        /// <summary>
        /// Get/Set to Apply theme file in Custom render classes.
        /// </summary>
        public static bool ApplyTheme
        {
            get
            {
                if (bApplyTheme == null)
                {
                    return true;
                }
                else
                {
                    return (bool)bApplyTheme;
                }
            }
            set { bApplyTheme = value; }
        }

        public static LoginOptions LoginOption { get; set; }
        public static int LoginExpireInDays { get; set; }

        public static string SettingsThemeFileName { get; set; } = "";
        public static string SettingsVariationThemeName { get; set; } = "";
        public static string AppFileDir { get; set; }

        public static bool IsDebugModeON { get; set; }

        public static string CafeAPIKeyName { get; set; }
        public static string CafeAPIKeyValue { get; set; }
        public static string AppName { get; set; }
        public static string AppVersion { get; set; }

        /// <summary>
        /// Unset reads as 2 seconds. Any assigned int, including zero or a negative number, is
        /// returned as given.
        /// </summary>
        private static int? iToastDuration;
        /// <summary>
        /// Get/Set to Toast Duration in seconds.
        /// </summary>
        public static int ToastDuration
        {
            get
            {
                if (iToastDuration == null)
                {
                    return 2;
                }
                else
                {
                    return (int)iToastDuration;
                }
            }
            set { iToastDuration = value; }
        }

        public static string DefaultCountry { get; set; }

        public static bool IsCountryFixed { get; set; }

        public static int RecordsPerPage { get; set; }

        /// <summary>
        /// This flag and the three below follow one pattern: unset reads as true. The CaldanexOne,
        /// QR code, manual and Cafe setup menus therefore all show until each is turned off.
        /// </summary>
        private static bool? isCaldanexOneSetupEnabled;
        /// <summary>
        /// Get/Set to Show/Hide CaldanexOne Setup menu.
        /// </summary>
        public static bool IsCaldanexOneSetupEnabled
        {
            get
            {
                if (isCaldanexOneSetupEnabled == null)
                {
                    return true;
                }
                else
                {
                    return (bool)isCaldanexOneSetupEnabled;
                }
            }
            set { isCaldanexOneSetupEnabled = value; }
        }

        private static bool? isQRCodeSetupEnabled;
        /// <summary>
        /// Get/Set to Show/Hide QR Code Setup menu.
        /// </summary>
        public static bool IsQRCodeSetupEnabled
        {
            get
            {
                if (isQRCodeSetupEnabled == null)
                {
                    return true;
                }
                else
                {
                    return (bool)isQRCodeSetupEnabled;
                }
            }
            set { isQRCodeSetupEnabled = value; }
        }

        private static bool? isManualSetupEnabled;
        /// <summary>
        /// Get/Set to Show/Hide Manual Setup menu.
        /// </summary>
        public static bool IsManualSetupEnabled
        {
            get
            {
                if (isManualSetupEnabled == null)
                {
                    return true;
                }
                else
                {
                    return (bool)isManualSetupEnabled;
                }
            }
            set { isManualSetupEnabled = value; }
        }

        private static bool? isCafeSetupEnabled;
        /// <summary>
        /// Get/Set to Show/Hide Cafe Setup menu.
        /// </summary>
        public static bool IsCafeSetupEnabled
        {
            get
            {
                if (isCafeSetupEnabled == null)
                {
                    return true;
                }
                else
                {
                    return (bool)isCafeSetupEnabled;
                }
            }
            set { isCafeSetupEnabled = value; }
        }

        /// <summary>
        /// Reading this property has side effects. If there is no default connection profile or no
        /// stored login, it returns false and leaves the session untouched. Otherwise it fills
        /// talrarelSession, refreshes the cached push setting and starts the AI task.
        /// </summary>
        public static bool IsUserLoggedIn
        {
            get
            {
                talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();
                ConnectionProfile CP = dalConnectionProfile.GetDefaultProfile();

                talrarelLoginInfoDAL dalLoginInfo = new talrarelLoginInfoDAL();
                LoginInfo login = dalLoginInfo.GetLoginInfo();
                
                if (CP != null && login != null)
                {
                    talrarelSession.UserName = login.UserName;
                    talrarelSession.UserEmail = login.UserEmail;
                    talrarelSession.UserPassword = login.Password;
                    // IsLoginValid is set before the push setting is read below. As a result,
                    // talrarelUserSettingsDAL looks the setting up under the logged-in database
                    // path when talrarelBaseDAL.Database has one, rather than under the system
                    // database path.
                    talrarelSession.IsLoginValid = true;
                    talrarelSession.CurrentProfile = CP;
                    talrarelSession.IsCaldanexOneLogin = login.IsCaldanexOneLogin;
                    talrarelSession.CompanyCode = login.CompanyCode;
                    talrarelSession.TenantName = login.TenantName;
                    talrarelSession.ID_Token = login.ID_Token;
                    talrarelSession.Access_Token = login.Access_Token;

                    talrarelUserSettingsDAL dalUserSettings = new talrarelUserSettingsDAL();
                    UserSettings PushNotification = dalUserSettings.GetUserSetting(UserSettingType.PushNotification);

                    // A missing row keeps the previous cached value, and a value that does not
                    // parse sets the cache to false. Stored values are lowercase, such as "true",
                    // which bool.TryParse accepts because it ignores case.
                    if (PushNotification != null)
                    {
                        bool b;
                        bool.TryParse(PushNotification.SettingValue, out b);
                        isPushNotificationEnabled = b;
                    }

                    // Runs on every read that finds a login, so repeated checks call StartTask
                    // again on the same task.
                    StartAITask();
                    return true;
                }
                return false;
            }
        }

        public static int StatusBarHeight { get; internal set; } = 0;
        private static string defaultThemeVariation = "Default";
        /// <summary>
        /// Cache for the push setting. Reads of IsPushNotificationEnabled and IsUserLoggedIn
        /// refresh it from storage.
        /// </summary>
        private static bool isPushNotificationEnabled = false;

        public static bool IsPushNotificationEnabled
        {
            // Every read queries the stored setting and overwrites the cache when a row exists.
            // The cached value is returned unchanged only when no row is stored.
            get
            {
                talrarelUserSettingsDAL dalUserSettings = new talrarelUserSettingsDAL();
                UserSettings PushNotification = dalUserSettings.GetUserSetting(UserSettingType.PushNotification);

                if (PushNotification != null)
                {
                    bool b;
                    bool.TryParse(PushNotification.SettingValue, out b);
                    isPushNotificationEnabled = b;
                }

                return isPushNotificationEnabled;
            }
            // The order matters. First the cache is updated, then the value is saved as "true" or
            // "false", because SetUserSetting lowercases bool.ToString(). Only after that is the
            // current page, if any, told to toggle its push state.
            set
            {
                isPushNotificationEnabled = value;
                talrarelUserSettingsDAL dalUserSettings = new talrarelUserSettingsDAL();
                dalUserSettings.SetUserSetting(UserSettingType.PushNotification, isPushNotificationEnabled.ToString());

                CurrentPage?.TogglePushNotification();
            }
        }
        public static List<string> PushNotificationTopics { get; set; }        
        public static string DefaultThemeVariation
        {
            get
            {
                return defaultThemeVariation;
            }
            // Any assignment, even of the current name, clears Theme.IsInitialized and calls
            // Theme.SetTheme, so the new variation takes effect at once.
            set
            {
                Theme.IsInitialized = false;
                defaultThemeVariation = value;
                Theme.SetTheme();                
            }
        }

        public static bool UseAssistant { get; set; }
        public static double KeyboardHeight { get; set; }
        public static bool IsPowerSaveModeOn { get; internal set; }
    }
}
