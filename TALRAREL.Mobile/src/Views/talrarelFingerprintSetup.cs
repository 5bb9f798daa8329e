/*
 * Shows a prompt that lets the user turn fingerprint (Android) or Touch ID (iOS) sign-in on or
 * off, and stores the choice as a user setting. The constructor builds a header, an info text and
 * a footer with two buttons, picks the platform texts, and subscribes to the success and failure
 * events of a fingerprint service. Pressing the primary button starts the scanner. A successful
 * scan saves the setting as "true" and raises Success, while the second button saves "false" and
 * raises Cancel. Dispose must be called when the view is discarded to detach it from the service
 * events.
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
    /// <summary>
    /// <see cref="talrarelStackLayout"/> for setting up authentication via fingerprint. Works on <see cref="PlatformType.Android"/> and <see cref="PlatformType.iOS"/>.
    /// </summary>
    public class talrarelFingerprintSetup : talrarelStackLayout
    {
        /// <summary>
        /// Page that hosts this layout; it is used only to show toasts after a scan succeeds or
        /// fails.
        /// </summary>
        private talrarelBaseContentPage pageParent;
        private talrarelStackLayout layoutHeader;
        private talrarelStackLayout layoutInfo;
        private talrarelStackLayout layoutFooter;
        private talrarelIcon iconFingerprint;
        private talrarelLabel labelHeader;
        private talrarelLabel labelInfo;
        private talrarelButton buttonFingerprint;
        private talrarelButton buttonNextTime;
        /// <summary>
        /// Created at the end of the constructor and never replaced, so its Success and Failure
        /// handlers stay attached until Dispose runs.
        /// </summary>
        private talrarelFingerprint fingerprint;
        private talrarelUserSettingsDAL dalUserSettings;
        private UserSettings userSetting;
        /// <summary>
        /// Both events are raised on the main thread with null event args, so handlers must not
        /// read the args.
        /// </summary>
        public event EventHandler Success;
        public event EventHandler Cancel;
        /// <summary>
        /// Determines whether the FingerPrintSelection is available for the your current device.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the device supports fingerprint; otherwise, <c>false</c>.
        /// </returns>
        public bool IsFingerprintAvailable
        {
            get
            {
                // False only when the service has not been created yet; after construction the
                // answer comes from the service.
                if (fingerprint == null)
                {
                    return false;
                }
                return fingerprint.IsFingerprintAvailable;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="talrarelFingerprintSetup"/> class.
        /// </summary>
        /// <param name="ContentPage">The content page.</param>
        /// <param name="SettingsPath">The settings path.</param>
        /// <param name="IsSetupMode">if set to <c>true</c> [is setup mode].</param>
        public talrarelFingerprintSetup(talrarelBaseContentPage ContentPage, string SettingsPath = "", bool IsSetupMode = false) : base()
        {
            //Apply Layout Settings
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            VerticalOptions = LayoutOptions.CenterAndExpand;
            Orientation = StackOrientation.Vertical;
            // Fixed 250-unit width for the whole prompt; the header, info and footer sections fill
            // it horizontally.
            WidthRequest = 250;

            pageParent = ContentPage;

            //Setup Header            
            layoutHeader = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.SkyBlue,
                Margin = -2,
                Padding = 10
            };
            Children.Add(layoutHeader);

            iconFingerprint = new talrarelIcon("FontAwesome.otf")
            {
                Icon = IconSet.md_Fingerprint,
                IconSize = 60,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            layoutHeader.Children.Add(iconFingerprint);

            labelHeader = new talrarelLabel()
            {
                LabelType = LabelTypes.PageSubTitle,
                HorizontalTextAlignment = TextAlignment.Center
            };
            layoutHeader.Children.Add(labelHeader);

            //Setup Info
            layoutInfo = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Padding = 10
            };
            Children.Add(layoutInfo);

            labelInfo = new talrarelLabel();
            layoutInfo.Children.Add(labelInfo);

            //Setup Footer
            layoutFooter = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Padding = 10
            };
            Children.Add(layoutFooter);

            // Hidden unless IsSetupMode is true, so outside setup mode the scan must be started by
            // the host calling StartFingerprintScanner.
            buttonFingerprint = new talrarelButton()
            {
                IsPrimary = true,
                IsVisible = IsSetupMode,
                AccessibilityID = "acc_id_btn_fingerprint"                              
            };
            buttonFingerprint.Clicked += ButtonFingerprint_Clicked;
            layoutFooter.Children.Add(buttonFingerprint);

            // The same button reads "Not Now" in setup mode and "Cancel" otherwise; either way it
            // stores the setting as "false".
            buttonNextTime = new talrarelButton()
            {
                Text = (IsSetupMode ? "Not Now" : "Cancel"),
                AccessibilityID = "acc_id_btn_cancel"
            };
            buttonNextTime.Clicked += ButtonNextTime_Clicked;
            layoutFooter.Children.Add(buttonNextTime);
                        
            // Only Android and iOS get texts; on any other platform the header, info and primary
            // button stay blank. With SettingsPath "Settings > Security", the setup text ends with
            // "anytime under Settings > Security.".
            if (Device.RuntimePlatform == PlatformType.Android)
            {
                labelHeader.Text = "Sign In with Fingerprint";
                if (IsSetupMode)
                {
                    if (string.IsNullOrWhiteSpace(SettingsPath))
                    {
                        labelInfo.Text = "Use your Fingerprint for faster and easier access to your account.";
                    }
                    else
                    {
                        labelInfo.Text = "Use your Fingerprint for faster and easier access to your account. You can change this setting anytime under " + SettingsPath + ".";
                    }
                }
                else
                {
                    labelInfo.Text = "Confirm your fingerprint to turn on fingerprint sign in.";
                }              
                buttonFingerprint.Text = "Setup Fingerprint";
            }
            else if (Device.RuntimePlatform == PlatformType.iOS)
            {
                labelHeader.Text = "Sign In with Touch ID";
                if (IsSetupMode)
                {
                    if (string.IsNullOrWhiteSpace(SettingsPath))
                    {
                        labelInfo.Text = "Use Touch ID for faster and easier access to your account.";
                    }
                    else
                    {
                        labelInfo.Text = "Use Touch ID for faster and easier access to your account. You can change this setting anytime under " + SettingsPath + ".";
                    }
                    
                }
                else
                {
                    labelInfo.Text = "Use Touch ID";
                }
                buttonFingerprint.Text = "Use Touch ID";
            }

            //Connect to the Fingerprint Services
            fingerprint = new talrarelFingerprint();
            fingerprint.Success += OnSuccess;
            fingerprint.Failure += OnFailure;

            //Intialize Dependencies
            dalUserSettings = new talrarelUserSettingsDAL();
        }
        /// <summary>
        /// Starts the fingerprint scanner.
        /// </summary>
        public void StartFingerprintScanner()
        {            
            if (fingerprint != null)
            {
                // The current info text is handed to the service, so the platform message set in
                // the constructor also serves as the scan prompt.
                fingerprint.Initialize(labelInfo.Text);
            }
            Util.PreventDoubleClick(buttonFingerprint, 15); //Lasts 15 seconds or until the app/fragment loses focus.
        }
        private void ButtonFingerprint_Clicked(object sender, EventArgs e)
        {
            StartFingerprintScanner();
        }
        private void ButtonNextTime_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => {
                // Runs on the main thread; an existing fingerprint setting is loaded and
                // overwritten, or a new one is made when none is stored.
                userSetting = dalUserSettings.GetUserSetting(UserSettingType.Fingerprint);
                if (userSetting == null)
                {
                    userSetting = new UserSettings();
                }
                // The name is the enum member name in lower case, "fingerprint", the same key that
                // OnSuccess writes.
                userSetting.SettingName = UserSettingType.Fingerprint.ToString().ToLower();
                userSetting.SettingValue = "false";
                dalUserSettings.Save(userSetting);
                if (Cancel != null)
                {
                    // Cancel is raised only after the "false" value has been saved, inside the
                    // same main-thread callback.
                    Cancel(this, null);
                }
            });
        }
        /// <summary>
        /// Cleans up event handlers
        /// </summary>
        public void Dispose()
        {
            // Important, unregister TALRAREL_Mobile Authentication event handler
            fingerprint.Success -= OnSuccess;
            // Without these removals the service keeps a reference to this view through its
            // handlers, and would still save settings and show toasts after the view is gone.
            fingerprint.Failure -= OnFailure;
        }

        private void OnSuccess(object sender, FingerprintAuthenticationEventArgs e)
        {
            // The settings update, toast and Success event run in one main-thread callback, in
            // that order, so listeners see the setting already stored as "true".
            Device.BeginInvokeOnMainThread(() => {
                userSetting = dalUserSettings.GetUserSetting(UserSettingType.Fingerprint);
                if (userSetting == null)
                {
                    userSetting = new UserSettings();
                }
                userSetting.SettingName = UserSettingType.Fingerprint.ToString().ToLower();
                userSetting.SettingValue = "true";
                dalUserSettings.Save(userSetting);
                // The toast wording follows the platform; on other platforms no toast is shown,
                // but the setting is still saved and Success is raised.
                if (Device.RuntimePlatform == PlatformType.Android)
                {
                    pageParent.DisplayToast("You can now login to your account using Fingerprint.", ToastType.Information);
                }
                else if (Device.RuntimePlatform == PlatformType.iOS)
                {
                    pageParent.DisplayToast("You can now login to your account using Touch ID.", ToastType.Information);
                }
                if (Success != null)
                {
                    Success(this, null);
                }
            });            
        }
        /// <summary>
        /// A failed scan leaves the stored setting untouched and raises neither event; it only
        /// shows the service's error text as an error toast and writes it to the database log.
        /// </summary>
        private void OnFailure(object sender, FingerprintAuthenticationEventArgs e)
        {
            pageParent.DisplayToast(e.ErrorMessage, ToastType.Error);
            talrarelDatabaseLogging.SaveLog(e.ErrorMessage, Utils.talrarelDatabaseLogging.talrarelLogType.ERROR);
        }
    }
}
