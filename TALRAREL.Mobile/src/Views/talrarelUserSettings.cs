/*
 * Builds a settings page whose only built-in row is a fingerprint sign-in switch, shown only when
 * configuration enables fingerprint and the device reports it as available. Turning the switch on
 * starts enrollment: on Android through a popup scanner, and on iOS through a platform prompt.
 * Each outcome re-reads the stored fingerprint setting and sets the switch to match it. Turning
 * the switch off saves "false" directly. The stored value is a string, and it counts as on only
 * when it lowercases to "true". Subclasses append their own views below the settings through Add.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    public abstract class talrarelUserSettings : talrarelBaseContentPage
    {
        #region "Variables and Constructor"
        ScrollView scrollView;
        talrarelStackLayout layoutContent;
        talrarelStackLayout layoutSetting;

        talrarelStackLayout layoutFingerprint;
        talrarelLabel labelFingerprint;
        talrarelLabel labelFingerprintWarning;
        talrarelSwitch switchFingerprint;
        /// <summary>
        /// Created in the constructor for the availability check, and replaced by a new instance on
        /// iOS in RenderSettings.
        /// </summary>
        talrarelFingerprint fingerprint;

        /// <summary>
        /// Assigned only on Android; it stays null on other platforms.
        /// </summary>
        talrarelFingerprintSetup setupFingerprint;

        /// <summary>
        /// Assigned only in RenderSettings. The toggle and result handlers are subscribed only
        /// there, so they always run after it is set.
        /// </summary>
        talrarelUserSettingsDAL dalUserSettings;
        UserSettings userSetting;

        public talrarelUserSettings() : base(0L, "", "")
        {
            Title = "Settings";


            scrollView = new ScrollView()
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            Content = scrollView;

            layoutContent = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            scrollView.Content = layoutContent;

            layoutSetting = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            layoutContent.Children.Add(layoutSetting);

            // If fingerprint is disabled or unavailable, layoutSetting stays empty, while views
            // added through Add still appear.
            if (TALRAREL.Mobile.BaseApp.talrarelConfigurations.IsFingerprintEnabled){
                fingerprint = new talrarelFingerprint();
                if (fingerprint.IsFingerprintAvailable){
                    RenderSettings();
                }
            }

        }
        #endregion

        #region "Routines"
        void RenderSettings()
        {
            layoutFingerprint = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            layoutSetting.Children.Add(layoutFingerprint);

            labelFingerprint = new talrarelLabel()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            layoutFingerprint.Children.Add(labelFingerprint);

            switchFingerprint = new talrarelSwitch()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                AccessibilityID = "acc_id_switch_fingerprint"
            };
            // The handler is attached before the saved value is applied at the end of
            // RenderSettings. A stored "true" makes the handler skip enrollment, so restoring that
            // value starts no scan.
            switchFingerprint.Toggled += SwitchFingerprint_Toggled;
            layoutFingerprint.Children.Add(switchFingerprint);

            labelFingerprintWarning = new talrarelLabel()
            {
                LabelType = LabelTypes.SmallText,
                Text = "Sharing your device with anyone who has saved a fingerprint gives them access to your account. We don't recommend using Fingerprint Sign In if you share your device.",
            };
            layoutSetting.Children.Add(labelFingerprintWarning);

            // The label text and the enrollment mechanism depend on the platform. On any other
            // platform no enrollment object is prepared.
            if (Device.RuntimePlatform == Device.Android)
            {
                labelFingerprint.Text = "Use Fingerprint Sign In";

                setupFingerprint = new talrarelFingerprintSetup(this, "", false);
                setupFingerprint.Success += OnFingerPrintSuccess;
                setupFingerprint.Cancel += OnFingerPrintCancel;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                labelFingerprint.Text = "Use Touch ID";

                fingerprint = new talrarelFingerprint();
                fingerprint.Success -= Fingerprint_Success;
                fingerprint.Failure -= Fingerprint_Failure;
                if (fingerprint.IsFingerprintAvailable)
                {
                    // Result handlers are attached only when this new instance reports fingerprint
                    // as available.
                    fingerprint.Success += Fingerprint_Success;
                    fingerprint.Failure += Fingerprint_Failure;
                }
            }

            dalUserSettings = new talrarelUserSettingsDAL();
            userSetting = dalUserSettings.GetUserSetting(UserSettingType.Fingerprint);
            if (userSetting != null)
            {
                // Any value other than "true", in any letter case, leaves the switch off; with no
                // stored record the switch keeps its default.
                switchFingerprint.IsToggled = userSetting.SettingValue.ToLower() == "true" ? true : false;
            }

        }

        /// <summary>
        /// Views go into layoutContent after layoutSetting, so they scroll together with the
        /// settings.
        /// </summary>
        public void Add(View view)
        {
            layoutContent.Children.Add(view);
        }
        #endregion

        #region "Event Handlers/callbacks"

        void SwitchFingerprint_Toggled(object sender, TALRAREL.Mobile.Controls.ValueChangedEventArgs e)
        {
            // Turning the switch on re-reads storage; if the setting is already "true", nothing
            // further happens.
            if (switchFingerprint.IsToggled)
            {
                bool chkFingerprint = false;

                userSetting = dalUserSettings.GetUserSetting(UserSettingType.Fingerprint);
                if (userSetting != null)
                {
                    chkFingerprint = userSetting.SettingValue.ToLower() == "true" ? true : false;
                }

                if (!chkFingerprint)
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // On Android the scanner is started before the popup is shown. The result
                        // comes back through OnFingerPrintSuccess or OnFingerPrintCancel.
                        setupFingerprint.StartFingerprintScanner();
                        DisplayPopup(setupFingerprint, true, false);
                        return;
                    }
                    else if (Device.RuntimePlatform == Device.iOS)
                    {
                        // On iOS the result comes back through Fingerprint_Success or
                        // Fingerprint_Failure.
                        fingerprint.Initialize("Match a fingerprint to your account.");
                        return;
                    }
                }
            }
            else
            {
                // Turning the switch off creates the record if it is missing. The name is the enum
                // name in lower case, so Fingerprint is saved as "fingerprint".
                userSetting = dalUserSettings.GetUserSetting(UserSettingType.Fingerprint);
                if (userSetting == null)
                {
                    userSetting = new UserSettings();
                }
                userSetting.SettingName = UserSettingType.Fingerprint.ToString().ToLower();
                userSetting.SettingValue = "false";
                dalUserSettings.Save(userSetting, true);
            }

        }

        void OnFingerPrintSuccess(object sender, EventArgs e)
        {

            // Android success writes nothing here; the switch simply mirrors whatever value is now
            // stored.
            userSetting = dalUserSettings.GetUserSetting(UserSettingType.Fingerprint);
            if (userSetting != null)
            {
                switchFingerprint.IsToggled = userSetting.SettingValue.ToLower() == "true" ? true : false;
            }
            // Both Android outcomes end by calling HideMenu after syncing the switch.
            HideMenu();

        }

        void OnFingerPrintCancel(object sender, EventArgs e)
        {
            // Cancel syncs the same way as success, so the switch shows the stored value rather
            // than the user's tap.
            userSetting = dalUserSettings.GetUserSetting(UserSettingType.Fingerprint);
            if (userSetting != null)
            {
                switchFingerprint.IsToggled = userSetting.SettingValue.ToLower() == "true" ? true : false;
            }
            HideMenu();
        }

        void Fingerprint_Success(object sender, FingerprintAuthenticationEventArgs e)
        {

            // iOS results are moved to the main thread because the handler updates storage-backed
            // UI and shows a toast.
            Device.BeginInvokeOnMainThread(() =>
            {
                userSetting = dalUserSettings.GetUserSetting(UserSettingType.Fingerprint);
                if (userSetting == null)
                {
                    userSetting = new UserSettings();
                }
                userSetting.SettingName = UserSettingType.Fingerprint.ToString().ToLower();
                // Unlike the Android path, iOS success stores "true" itself and then confirms with
                // a toast.
                userSetting.SettingValue = "true";
                dalUserSettings.Save(userSetting, true);
                DisplayToast("You can now login to your account using Touch ID.", ToastType.Information, "");
            });
        }

        void Fingerprint_Failure(object sender, FingerprintAuthenticationEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                userSetting = dalUserSettings.GetUserSetting(UserSettingType.Fingerprint);
                if (userSetting != null)
                {
                    // On failure a stored "true" keeps the switch on, and anything else turns it
                    // off.
                    switchFingerprint.IsToggled = userSetting.SettingValue.ToLower() == "true" ? true : false;
                }
                else
                {
                    // With no record, the handler is detached while the switch is forced off. If
                    // the assignment raises Toggled, the off branch then does not run and create a
                    // "false" record.
                    switchFingerprint.Toggled -= SwitchFingerprint_Toggled;
                    switchFingerprint.IsToggled = false;
                    switchFingerprint.Toggled += SwitchFingerprint_Toggled;
                }

            });
        }
        #endregion
    }
}
