/*
 * Builds a page that reads a connection profile from a QR code with the device camera, shows its
 * details and lets the user store it. The constructor builds the scanner grid and a hidden details
 * panel, places both in a tablet or phone frame, then adds a bottom bar of save buttons. Scanning
 * itself starts only in OnAppearing and stops in OnDisappearing. A scan whose text mentions
 * ConnectionProfiles is parsed as JSON, its first profile is kept in connectionProfile, the
 * scanner is hidden and the details panel is shown. The save buttons then store that profile
 * through the profile data layer and rebuild or pop the navigation, doing nothing until a profile
 * has been read.
 */
using System;
using System.Collections.Generic;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Resources;
using TALRAREL.Mobile.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using Color = Xamarin.Forms.Color;
using ConnectionProfile = TALRAREL.Mobile.Models.ConnectionProfile;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Holds the scanned profile between the scan callback and the save handlers, so the button
    /// handlers depend on a scan having completed first.
    /// </summary>
    public class talrarelAddProfileViaQRCode : talrarelBaseContentPage3
    {
        /// <summary>
        /// Matches the top-level JSON object of a scan: a ConnectionProfiles array, of which only
        /// the first element is used.
        /// </summary>
        private class ScannedProfiles
        {
            public List<ConnectionProfile> ConnectionProfiles { get; set; }
        }
        /// <summary>
        /// Created in RenderLayout from the constructor, so it is non-null by the time OnAppearing
        /// and OnDisappearing touch it.
        /// </summary>
        private ZXingScannerView zxingScannerView = null;

        /// <summary>
        /// Page that opened this one; after Save &amp; Login a new page of its runtime type is
        /// created, and DoSave passes it on to the pages it navigates to.
        /// </summary>
        private talrarelBaseContentPage3 parentPage;
        private Grid layoutScanner;
        private TALRAREL.Mobile.Controls.talrarelStackLayout layoutContent;
        private TALRAREL.Mobile.Controls.talrarelStackLayout layoutMain;
        private TALRAREL.Mobile.Controls.talrarelStackLayout layoutData;
        /// <summary>
        /// Stays null until a scan yields at least one profile; both save handlers return without
        /// doing anything while it is null.
        /// </summary>
        private ConnectionProfile connectionProfile;

        private TALRAREL.Mobile.Controls.talrarelIconTile iconTileSave;
        private TALRAREL.Mobile.Controls.talrarelIconTile iconTileSaveAndLogin;

        private TALRAREL.Mobile.BaseData.talrarelConnectionProfileDAL dalConnectionProfile = new BaseData.talrarelConnectionProfileDAL();

        /// <summary>
        /// Theme names kept from the constructor only to hand on to the profiles page opened by
        /// DoSave.
        /// </summary>
        private string sThemeFileName = "";
        private string sVariationThemeName = "";

        public talrarelAddProfileViaQRCode(talrarelBaseContentPage3 sender,
             string themeFileName = "",
             string variationThemeName = "")
            : base(0, themeFileName, variationThemeName)
        {
            parentPage = sender;
            sThemeFileName = themeFileName;
            sVariationThemeName = variationThemeName;
            // Builds the whole visual tree during construction, before the page appears.
            RenderLayout();
        }

        private void RenderLayout()
        {
            Title = FXResources.Settings_AddEditProfile_Title_Add;

            // Restricted to QR codes on the rear camera, with TryHarder for more thorough
            // decoding; IsScanning and IsAnalyzing start false so the camera runs only once
            // OnAppearing turns them on.
            zxingScannerView = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "zxingScannerView",
                IsScanning = false,
                IsAnalyzing = false,
                Options = new MobileBarcodeScanningOptions
                {
                    TryHarder = true,
                    AutoRotate = false,
                    UseFrontCameraIfAvailable = false,
                    PossibleFormats = new List<BarcodeFormat>
                    {
                        BarcodeFormat.QR_CODE
                    }
                }
            };
            zxingScannerView.OnScanResult += ZxingView_OnScanResult;

            // The flash button is shown only when the device reports a torch, and each click flips
            // the torch state.
            ZXingDefaultOverlay zxingDefaultOverlay = new ZXingDefaultOverlay
            {
                TopText = "Hold your phone up to the QR Code",
                BottomText = "Scanning will happen automatically",
                ShowFlashButton = zxingScannerView.HasTorch,
            }; ;
            zxingDefaultOverlay.FlashButtonClicked += (sender, e) =>
            {
                zxingScannerView.IsTorchOn = !zxingScannerView.IsTorchOn;
            };


            // Scanner and overlay share one grid cell, so the overlay text is drawn over the
            // camera image; the whole grid is hidden after a successful scan.
            layoutScanner = new Grid
            {
                HeightRequest = 500,
                WidthRequest = 500,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            layoutScanner.Children.Add(zxingScannerView);
            layoutScanner.Children.Add(zxingDefaultOverlay);

            // Starts hidden and is shown in place of the scanner once RenderImportedData has
            // filled it.
            layoutData = new TALRAREL.Mobile.Controls.talrarelStackLayout
            {
                Padding = 20,
                IsVisible = false,
                Margin = new Thickness(10, 10, 10, 10),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Tablets get a centred frame with a computed width, phones a full-width frame. Either
            // way layoutScanner and layoutData must already exist, since both layout methods add
            // them.
            if (Device.Idiom == TargetIdiom.Tablet)
            {

                if (layoutMain != null) layoutMain.MinimumWidthRequest = GetSettingScreensWidthRequest();
                if (layoutMain != null) layoutMain.WidthRequest = GetSettingScreensWidthRequest();
                RenderLayoutForTablet();
            }
            else
            {
                RenderLayoutForPhone();
            }
            // The save buttons are added as a separate content layer after the main content is
            // set.
            RenderBottomLayer();
        }

        /// <summary>
        /// Picks a width for the tablet content from the screen width, with wider screens losing a
        /// larger margin; widths under 350 give 0. Landscape: 750 gives 680, 900 gives 700 and 1200
        /// gives 850. Portrait: 750 gives 730, 900 gives 750 and 1200 gives 1000. A width of 600
        /// gives 600 in both orientations.
        /// </summary>
        static double GetSettingScreensWidthRequest()
        {
            double mergeWidthRequest = 0;

            // Width greater than height counts as landscape; equal sides fall to the portrait
            // branch.
            if (TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth > TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenHeight) // Landscape
            {
                // This if and the chain below test disjoint ranges, so at most one assignment runs
                // for a given width.
                if (TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth >= 350 && TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth < 700)
                {
                    mergeWidthRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth;
                }
                if (TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth >= 700 && TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth < 800)
                {
                    mergeWidthRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth - 70;
                }
                else if (TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth >= 800 && TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth < 1000)
                {
                    mergeWidthRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth - 200;
                }
                else if (TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth >= 1000)
                {
                    mergeWidthRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth - 350;
                }
            }
            else // Portrait
            {
                if (TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth >= 350 && TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth < 700)
                {
                    mergeWidthRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth;
                }
                if (TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth >= 700 && TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth < 800)
                {
                    mergeWidthRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth - 20;
                }
                else if (TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth >= 800 && TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth < 1000)
                {
                    mergeWidthRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth - 150;
                }
                else if (TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth >= 1000)
                {
                    mergeWidthRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth - 200;
                }
            }
            return mergeWidthRequest;
        }

        public void RenderLayoutForTablet()
        {
            // Assigns the field, so on tablets layoutContent refers to this centred wrapper whose
            // width comes from GetSettingScreensWidthRequest.
            layoutContent = new TALRAREL.Mobile.Controls.talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(5, 0, 5, 0),
                Spacing = 0,
                Margin = new Thickness(20, 20, 20, 20),
                MinimumWidthRequest = GetSettingScreensWidthRequest(),
                WidthRequest = GetSettingScreensWidthRequest()
            };
            SetContent(layoutContent);

            TALRAREL.Mobile.Controls.talrarelFrame frame = new TALRAREL.Mobile.Controls.talrarelFrame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BorderColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText),
                BorderThickness = 1,
                CornerRadius = 0
            };
            layoutContent.Children.Add(frame);


            // Frame content is layoutMain, which holds one inner stack with the scanner grid above
            // the details panel.
            layoutMain = new TALRAREL.Mobile.Controls.talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                StackType = StackTypes.Cell
            };
            frame.Content = layoutMain;

            TALRAREL.Mobile.Controls.talrarelStackLayout layoutScannerData = new TALRAREL.Mobile.Controls.talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                StackType = StackTypes.Cell,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10, 10, 10, 10),
            };
            layoutMain.Children.Add(layoutScannerData);
            layoutScannerData.Children.Add(layoutScanner);
            layoutScannerData.Children.Add(layoutData);
        }

        public void RenderLayoutForPhone()
        {
            // This local hides the layoutContent field, so on phones the field is never assigned.
            TALRAREL.Mobile.Controls.talrarelStackLayout layoutContent = new TALRAREL.Mobile.Controls.talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 0, 5, 0),
                Spacing = 0,
                Margin = new Thickness(0, 10, 0, 0),
            };
            SetContent(layoutContent);

            TALRAREL.Mobile.Controls.talrarelFrame frame = new TALRAREL.Mobile.Controls.talrarelFrame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BorderColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText),
                BorderThickness = 1,
                CornerRadius = 0
            };
            layoutContent.Children.Add(frame);

            // VerticalOptions Start keeps the scanner and the details at the top of the frame
            // instead of centring them as the tablet layout does.
            TALRAREL.Mobile.Controls.talrarelStackLayout layoutScannerData = new TALRAREL.Mobile.Controls.talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                StackType = StackTypes.Cell
            };
            frame.Content = layoutScannerData;

            layoutScannerData.Children.Add(layoutScanner);
            layoutScannerData.Children.Add(layoutData);
        }

        private void RenderBottomLayer()
        {
            TALRAREL.Mobile.Controls.talrarelStackLayout layoutContent = new TALRAREL.Mobile.Controls.talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = 0,
                Padding = 0,
                BackgroundColor = Theme.GetColor("30%" + Theme.talrarelStyle.Variables.Colors.DisabledText),
                Spacing = 0,
            };

            TALRAREL.Mobile.Controls.talrarelStackLayout layoutActions = new TALRAREL.Mobile.Controls.talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 0),
                Padding = 0,
                Spacing = 4,
            };

            // The plain Save button appears only when at least one profile was already stored when
            // the bar was built; with none stored, Save & Login is the only action.
            if (dalConnectionProfile.GetAllProfiles().Count > 0)
            {
                iconTileSave = new TALRAREL.Mobile.Controls.talrarelIconTile
                {
                    TileIcon = IconSet.md_Save,
                    IconColor = Theme.GetColor(Theme.talrarelStyle.Button.DefaultValues.TextColor),
                    BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Button.DefaultValues.BackgroundColor),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Text = "Save",
                    IconBorderColor = Theme.GetColor(Theme.talrarelStyle.Button.DefaultValues.TextColor),
                    IconBorderThickness = 2,
                    TextFontAttributes = FontAttributes.Bold,
                    Padding = 0,
                    Margin = new Thickness(0, 0, 10, 0),
                    TileShape = Shapes.Circle,
                    AccessibilityID = "acc_id_icontile_save",
                };
                // Tiles call the handlers directly; before a profile has been scanned, each click
                // does nothing.
                iconTileSave.TileClicked += (object sender, EventArgs e) => { DoSave(); };
                layoutActions.Children.Add(iconTileSave);
            }

            iconTileSaveAndLogin = new TALRAREL.Mobile.Controls.talrarelIconTile
            {
                TileIcon = IconSet.md_Exit_To_App,
                IconColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor),
                BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = "Save & Login",
                TextFontAttributes = FontAttributes.Bold,
                Padding = 0,
                Margin = new Thickness(10, 0, 0, 0),
                TileShape = Shapes.Circle,
                AccessibilityID = "acc_id_icontile_save_login",
            };
            iconTileSaveAndLogin.TileClicked += (object sender, EventArgs e) => { DoSaveAndLogin(); };
            layoutActions.Children.Add(iconTileSaveAndLogin);

            layoutContent.Children.Add(layoutActions);
            AddLayer(layoutContent, LayerType.ContentLayer);
        }

        void ZxingView_OnScanResult(ZXing.Result result)
        {
            // The handler changes views and shows toasts, so the work is moved onto the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Any exception while parsing or mapping, such as malformed JSON, appears as an
                // error toast with its message; the scanner keeps running in that case because the
                // stop lines are skipped.
                try
                {
                    // A plain substring check before deserializing: text without
                    // ConnectionProfiles gives the invalid-code toast and scanning continues, so
                    // another code can be tried.
                    if (result.Text.Contains("ConnectionProfiles"))
                    {
                        ScannedProfiles scannedProfiles = NewtonsoftUtil<ScannedProfiles>.DeserializeObject(result.Text);
                        // Only the first profile in the array is kept and any further entries are
                        // ignored. The authentication method is set to QRCode whatever the JSON
                        // said.
                        if (scannedProfiles != null && scannedProfiles.ConnectionProfiles.Count > 0)
                        {
                            connectionProfile = scannedProfiles.ConnectionProfiles[0];
                            connectionProfile.AuthenticationMethod = AuthenticationMethods.QRCode;
                            // Any WebShare value containing "plus" in any letter case maps to
                            // VoyagerPlus, and everything else maps to Voyager. For example,
                            // "WebSharePLUS" gives VoyagerPlus and "Standard" gives Voyager.
                            connectionProfile.WebShareType = connectionProfile.WebShare.ToLower().Contains("plus")
                                ? WebshareTypes.VoyagerPlus
                                : WebshareTypes.Voyager;
                        }
                        // Scanning stops and the grid hides even when the array was empty.
                        // RenderImportedData then adds nothing, so an empty details panel is shown
                        // and the save buttons stay inert while connectionProfile is null.
                        zxingScannerView.IsAnalyzing = false;
                        zxingScannerView.IsScanning = false;
                        layoutScanner.IsVisible = false;

                        RenderImportedData();

                        layoutData.IsVisible = true;
                    }
                    else
                    {
                        DisplayToast("Invalid QR Code. Please scan a valid QR Code.", ToastType.Error);
                    }
                }
                catch (Exception ex)
                {
                    DisplayToast(ex.Message, ToastType.Error);
                }
            });
        }

        /// <summary>
        /// Builds one label from the profile: alias and WebShare, then either the credential name
        /// for advanced security or the database name and server, each separated by a blank line.
        /// Children are cleared first, so a repeated call shows only the latest profile.
        /// </summary>
        private void RenderImportedData()
        {
            if (connectionProfile != null)
            {
                layoutData.Children.Clear();
                string sDataValues = string.Format("Alias: {0}\n\nWebShare: {1}\n\n", connectionProfile.Alias, connectionProfile.WebShare);

                if (connectionProfile.IsAdvancedSecurity)
                {
                    sDataValues += string.Format("Credential Name: {0}", connectionProfile.CredentialName);
                }
                else
                {
                    sDataValues += string.Format("Database Name: {0}\n\nDatabase Sever: {1}", connectionProfile.DatabaseName, connectionProfile.DatabaseServer);
                }

                TALRAREL.Mobile.Controls.talrarelLabel lblData = new TALRAREL.Mobile.Controls.talrarelLabel
                {
                    Text = sDataValues,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };
                layoutData.Children.Add(lblData);
            }
        }

        /// <summary>
        /// Makes the scanned profile the default and restarts the app on a fresh instance of the
        /// parent page. The current default is read before the new profile is saved so it can be
        /// demoted and saved first. If it has the same ID, it is left alone and the save below
        /// overwrites that record.
        /// </summary>
        private void DoSaveAndLogin()
        {
            if (connectionProfile != null)
            {
                connectionProfile.IsDefault = true;
                ConnectionProfile checkIfEmpty = dalConnectionProfile.GetDefaultProfile();
                if (checkIfEmpty == null && talrarelSession.IsCaldanexOneLogin)
                {
                    talrarelSession.IsCaldanexOneLogin = false;
                }
                if (checkIfEmpty != null)
                {
                    if (connectionProfile.ID != checkIfEmpty.ID)
                    {
                        checkIfEmpty.IsDefault = false;
                        // Demoting a CaldanexOne default also clears the session's CaldanexOne
                        // login flag, the same as when no default is stored at all.
                        if (checkIfEmpty.IsCaldanexOne)
                        {
                            talrarelSession.IsCaldanexOneLogin = false;
                        }
                        dalConnectionProfile.Save(checkIfEmpty, saveOnlineForAuthenticatedUser: true);
                    }
                }
                dalConnectionProfile.Save(connectionProfile, saveOnlineForAuthenticatedUser: true);
                // Creates a new page of the parent's exact runtime type through its parameterless
                // constructor, which Activator requires. The cast requires that type to derive
                // from talrarelBaseContentPage. Assigning MainPage replaces the whole navigation
                // stack.
                var x = System.Activator.CreateInstance(System.Type.GetType(parentPage.GetType().AssemblyQualifiedName, true));
                Application.Current.MainPage = new talrarelNavigationPage((talrarelBaseContentPage)x, false);
            }
        }

        /// <summary>
        /// Saves first, then counts stored profiles. More than one means the user goes back to the
        /// profiles list. Exactly one means this is the only profile, so it is marked default,
        /// saved again and the app root is rebuilt around the parent page. The method is async void
        /// so the tile handler can await PopToPage.
        /// </summary>
        private async void DoSave()
        {
            if (connectionProfile != null)
            {
                dalConnectionProfile.Save(connectionProfile, saveOnlineForAuthenticatedUser: true);
                if (dalConnectionProfile.GetAllProfiles().Count > 1)
                {
                    await PopToPage(new talrarelProfilesPage(parentPage, sThemeFileName, sVariationThemeName));
                }
                else
                {
                    connectionProfile.IsDefault = true;
                    dalConnectionProfile.Save(connectionProfile, saveOnlineForAuthenticatedUser: true);

                    Application.Current.MainPage = new talrarelNavigationPage((talrarelMasterDetail)null, parentPage, false, false);
                }
            }
        }

        /// <summary>
        /// Turns decoding and capture off whenever the page leaves the screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            zxingScannerView.IsAnalyzing = false;
            zxingScannerView.IsScanning = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Scanning is switched on only here, after base setup, and again each time the page
        /// reappears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            zxingScannerView.IsAnalyzing = true;
            zxingScannerView.IsScanning = true;
        }
    }
}
