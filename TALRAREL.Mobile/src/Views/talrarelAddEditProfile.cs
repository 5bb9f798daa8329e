/*
 * Builds a form page for adding or editing one stored connection profile and saves it through
 * talrarelConnectionProfileDAL. The profile covers an alias, a web share URL, either a database
 * name and server or a credential name, and advanced-security and default flags. The constructor
 * keeps the caller page and the profile, then RenderLayout picks a two-column tablet form or a
 * single-column phone form. Both forms create the same entry and checkbox fields, fill them from
 * the profile when one was given, and finally apply ToggleAdvanceSecuritySettings, which switches
 * between the database fields and the credential field. The Save tile stores the profile and
 * returns to a profiles page. Save & Login forces the profile to be the default, demotes any other
 * default, and replaces the app's main page with a fresh instance of the caller's page type.
 */
using System;
using Xamarin.Forms;

using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Resources;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Form controls are held in fields so the fill, toggle and save methods can reach whichever
    /// controls the active Render method created.
    /// </summary>
    public class talrarelAddEditProfile : talrarelBaseContentPage3
    {
        /// <summary>
        /// Each Render method creates these controls anew. ToggleAdvanceSecuritySettings,
        /// FillConnectionProfileDetails and the save handlers all dereference them, so those
        /// methods may run only after rendering.
        /// </summary>
        talrarelEntry entryAlias;
        talrarelEntry entryWebshare;
        talrarelEntry entryDatabaseName;
        talrarelEntry entryDatabaseServer;
        talrarelEntry entryCredentialName;
        talrarelCheckBox checkBoxIsDefault;
        talrarelCheckBox checkBoxIsVoyagerAdvanced;
        /// <summary>
        /// iconTileSave stays null when no profiles were stored at render time, because the Save
        /// tile is then not built.
        /// </summary>
        talrarelIconTile iconTileSave;
        talrarelIconTile iconTileSaveAndLogin;

        /// <summary>
        /// Assigned only by RenderLayoutForTablet. The phone layout builds locals with the same
        /// names, so these fields stay null on a phone.
        /// </summary>
        talrarelStackLayout layoutContent;
        talrarelStackLayout layoutMain;

        /// <summary>
        /// The page that opened this form. It is handed on to the profiles page, or its type is
        /// instantiated again after Save &amp; Login.
        /// </summary>
        talrarelBaseContentPage3 parentPage;
        /// <summary>
        /// Used here only to count stored profiles while the footer is built; each save handler
        /// makes its own DAL instance.
        /// </summary>
        talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();

        /// <summary>
        /// Null means the form adds a new profile. The save handlers create the object on the first
        /// save, so after that the form treats it as an edit.
        /// </summary>
        ConnectionProfile connectionProfile;

        /// <summary>
        /// Kept so the profiles page opened after a save gets the same theme names this page was
        /// built with.
        /// </summary>
        string sThemeFileName = "";
        string sVariationThemeName = "";

        /// <summary>
        /// Binding targets for the entries. The save handlers read the entry controls' Text
        /// directly, not these properties.
        /// </summary>
        public string Alias { get; set; }
        public string Webshare { get; set; }
        public string DatabaseName { get; set; }
        public string DatabaseServer { get; set; }
        bool isAdvancedSecurity = false;
        /// <summary>
        /// Setting this always re-runs ToggleAdvanceSecuritySettings. If it were set before a
        /// Render method had created the entries, the toggle would dereference null controls.
        /// </summary>
        public bool IsAdvancedSecurity
        {
            get
            {
                return this.isAdvancedSecurity;
            }
            set
            {
                this.isAdvancedSecurity = value;
                // Runs on every assignment, even when the value does not change.
                ToggleAdvanceSecuritySettings();
            }
        }
        public string CredentialName { get; set; }
        public bool IsDefault { get; set; }

        #region Constructor
        /// <summary>
        /// Stores the caller, theme names and profile before rendering, because the Render methods
        /// read connectionProfile to choose the title, the required flags and the initial field
        /// values.
        /// </summary>
        public talrarelAddEditProfile(talrarelBaseContentPage3 sender, ConnectionProfile profile, string themeFileName = "", string variationThemeName = "") : base(0, themeFileName, variationThemeName)
        {
            this.parentPage = sender;

            this.sThemeFileName = themeFileName;
            this.sVariationThemeName = variationThemeName;

            this.connectionProfile = profile;

            RenderLayout();
        }
        #endregion

        #region RenderLayout
        private void RenderLayout()
        {
            // A non-null profile selects the edit title and null selects the add title.
            Title = (connectionProfile != null) ? TALRAREL.Mobile.Resources.FXResources.Settings_AddEditProfile_Title_Edit : FXResources.Settings_AddEditProfile_Title_Add;

            // The tablet idiom gets the two-column form; every other idiom, phone included, gets
            // the single-column form.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                if (layoutMain != null)
                {
                    layoutMain.MinimumWidthRequest = GetSettingScreensWidthRequest();
                }
                if (layoutMain != null)
                {
                    layoutMain.WidthRequest = GetSettingScreensWidthRequest();
                }

                RenderLayoutForTablet();
            }
            else
            {
                RenderLayoutForPhone();
            }
        }

        /// <summary>
        /// Computes the card width for the tablet form in bands of screen width. Widths in
        /// [350,700) are used unchanged, and widths under 350 give 0. Landscape subtracts 70, 200
        /// or 350 for [700,800), [800,1000) and 1000 up; portrait subtracts 20, 150 or 200 for the
        /// same bands. Example: landscape 900 gives 700, portrait 768 gives 748, landscape 1200
        /// gives 850.
        /// </summary>
        private static double GetSettingScreensWidthRequest()
        {
            double maincardWidth = 0;
            // Width strictly greater than height counts as landscape, so a square screen takes the
            // portrait branch.
            if (ScreenSizeHelper.ScreenWidth > ScreenSizeHelper.ScreenHeight)
            {
                if (ScreenSizeHelper.ScreenWidth >= 350 && ScreenSizeHelper.ScreenWidth < 700)
                {
                    maincardWidth = ScreenSizeHelper.ScreenWidth;
                }

                // This chain is separate from the check above, but the bands do not overlap, so at
                // most one assignment happens for any width.
                if (ScreenSizeHelper.ScreenWidth >= 700 && ScreenSizeHelper.ScreenWidth < 800)
                {
                    maincardWidth = ScreenSizeHelper.ScreenWidth - 70;
                }
                else if (ScreenSizeHelper.ScreenWidth >= 800 && ScreenSizeHelper.ScreenWidth < 1000)
                {
                    maincardWidth = ScreenSizeHelper.ScreenWidth - 200;
                }
                else if (ScreenSizeHelper.ScreenWidth >= 1000)
                {
                    maincardWidth = ScreenSizeHelper.ScreenWidth - 350;
                }
            }
            else
            {
                // Portrait uses the same bands with smaller reductions, so the card stays wider
                // when the screen is taller than it is wide.
                if (ScreenSizeHelper.ScreenWidth >= 350 && ScreenSizeHelper.ScreenWidth < 700)
                {
                    maincardWidth = ScreenSizeHelper.ScreenWidth;
                }

                if (ScreenSizeHelper.ScreenWidth >= 700 && ScreenSizeHelper.ScreenWidth < 800)
                {
                    maincardWidth = ScreenSizeHelper.ScreenWidth - 20;
                }
                else if (ScreenSizeHelper.ScreenWidth >= 800 && ScreenSizeHelper.ScreenWidth < 1000)
                {
                    maincardWidth = ScreenSizeHelper.ScreenWidth - 150;
                }
                else if (ScreenSizeHelper.ScreenWidth >= 1000)
                {
                    maincardWidth = ScreenSizeHelper.ScreenWidth - 200;
                }
            }

            return maincardWidth;
        }

        /// <summary>
        /// Builds a centred, scrolling card. Alias and web share go in a left column and the
        /// database and credential fields in a right column; the two checkboxes sit below them. The
        /// save tiles form a separate layer, and then the form is filled from the profile and the
        /// advanced-security toggle is applied.
        /// </summary>
        public void RenderLayoutForTablet()
        {
            #region Set Main Layout
            ScrollView scroll = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical
            };

            layoutContent = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(5, 0),
                Spacing = 0,
                Margin = new Thickness(20, 20, 20, 20),
                MinimumWidthRequest = GetSettingScreensWidthRequest(),
                WidthRequest = GetSettingScreensWidthRequest()
            };

            scroll.Content = layoutContent;
            // Bottom padding is one default icon-tile height plus 5, matching the height of the
            // footer of icon tiles added as a separate layer below.
            scroll.Padding = new Thickness(0, 0, 0, Util.GetDefaultIconTileHeight() + 5);
            SetContent(scroll, false);

            talrarelFrame mainFrame = new talrarelFrame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BorderColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText),
                BorderThickness = 1,
                CornerRadius = 0,                
            };

            layoutMain = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                StackType = TALRAREL.Mobile.Utils.StackTypes.Cell
            };

            mainFrame.Content = layoutMain;

            layoutContent.Children.Add(mainFrame);
            #endregion

            talrarelStackLayout stkParent = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                StackType = TALRAREL.Mobile.Utils.StackTypes.Cell,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 10, 10, 10)
            };

            // Each column requests half the card width less 25, so a 700-wide card gives two
            // 325-wide columns.
            talrarelStackLayout stkLeft = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                StackType = TALRAREL.Mobile.Utils.StackTypes.Cell,
                Orientation = StackOrientation.Vertical,
                MinimumWidthRequest = GetSettingScreensWidthRequest() / 2 - 25,
                WidthRequest = GetSettingScreensWidthRequest() / 2 - 25
            };

            stkParent.Children.Add(stkLeft);
            layoutMain.Children.Add(stkParent);

            #region Alias & WebShare

            entryAlias = new talrarelEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Caption = FXResources.Alias,
                IsRequired = true,
                CaptionPosition = talrarelEntry.CaptionPositions.Top,
                Placeholder = "Alias",
                Margin = new Thickness(10, 10, 10, 10),
                AccessibilityID = "acc_id_txt_alias"
            };
            // Binds Text to the Alias path on the entry's BindingContext; saving still reads
            // entryAlias.Text itself.
            entryAlias.SetBinding(talrarelEntry.TextProperty, "Alias");
            stkLeft.Children.Add(entryAlias);

            entryWebshare = new talrarelEntry
            {
                Caption = FXResources.URL,
                IsRequired = true,
                CaptionPosition = talrarelEntry.CaptionPositions.Top,
                Placeholder = "Webshare",
                Margin = new Thickness(10, 10, 10, 10),
                AccessibilityID = "acc_id_txt_webshare"
            };
            entryWebshare.SetBinding(talrarelEntry.TextProperty, "Webshare");
            stkLeft.Children.Add(entryWebshare);

            #endregion

            talrarelStackLayout stkRight = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StackType = TALRAREL.Mobile.Utils.StackTypes.Cell,
                Orientation = StackOrientation.Vertical,
                MinimumWidthRequest = GetSettingScreensWidthRequest() / 2 - 25,
                WidthRequest = GetSettingScreensWidthRequest() / 2 - 25
            };

            stkParent.Children.Add(stkRight);

            #region Database
            entryDatabaseName = new talrarelEntry
            {
                Caption = FXResources.Database,
                IsRequired = true,
                CaptionPosition = talrarelEntry.CaptionPositions.Top,
                Placeholder = "Database Name",
                Margin = new Thickness(10, 10, 10, 10),
                AccessibilityID = "acc_id_txt_databasename"
            };
            entryDatabaseName.SetBinding(talrarelEntry.TextProperty, "DatabaseName");
            stkRight.Children.Add(entryDatabaseName);

            // The server field is optional for an existing Caldanex One profile and required
            // otherwise, including for a new profile. ToggleAdvanceSecuritySettings recomputes
            // this flag later.
            entryDatabaseServer = new talrarelEntry
            {
                Caption = FXResources.Server,
                IsRequired = (connectionProfile != null) ? (connectionProfile.IsCaldanexOne ? false : true) : true,
                CaptionPosition = talrarelEntry.CaptionPositions.Top,
                Placeholder = "Database Server",
                Margin = new Thickness(10, 10, 10, 10),
                AccessibilityID = "acc_id_txt_databaseserver"
            };
            entryDatabaseServer.SetBinding(talrarelEntry.TextProperty, "DatabaseServer");
            stkRight.Children.Add(entryDatabaseServer);

            // The credential name starts hidden and optional; ToggleAdvanceSecuritySettings shows
            // and requires it only in advanced-security mode.
            entryCredentialName = new talrarelEntry
            {
                Caption = FXResources.CredentialName,
                IsRequired = false,
                IsVisible = false,
                Placeholder = "Credential Name",
                CaptionPosition = talrarelEntry.CaptionPositions.Top,
                Margin = new Thickness(10, 10, 10, 10),
                AccessibilityID = "acc_id_txt_credentialname"
            };
            entryCredentialName.SetBinding(talrarelEntry.TextProperty, "CredentialName");
            stkRight.Children.Add(entryCredentialName);
            #endregion

            #region IsAdvancedSecurity & IsDefault
            checkBoxIsVoyagerAdvanced = new talrarelCheckBox
            {
                Caption = FXResources.IsVoyagerAdvanced,
                CaptionPosition = talrarelEntry.CaptionPositions.Right,
                Margin = new Thickness(20, 10, 20, 10),
                CaptionWidth = 250,
                AccessibilityID = "acc_id_chk_advancedsecurity"
            };
            // Assigning IsAdvancedSecurity already runs ToggleAdvanceSecuritySettings through its
            // setter, so the toggle runs twice per change. It only sets flags and texts from the
            // same inputs, so the second run gives the same result.
            checkBoxIsVoyagerAdvanced.Toggled += (sender, e) =>
            {
                IsAdvancedSecurity = checkBoxIsVoyagerAdvanced.IsChecked;
                ToggleAdvanceSecuritySettings();
            };
            // Whether this binding syncs depends on the BindingContext; the Toggled handler above
            // updates IsAdvancedSecurity either way.
            checkBoxIsVoyagerAdvanced.SetBinding(talrarelCheckBox.IsCheckedProperty, "IsAdvancedSecurity");
            layoutMain.Children.Add(checkBoxIsVoyagerAdvanced);

            // Only the Save handler reads this checkbox; Save & Login always makes the profile the
            // default.
            checkBoxIsDefault = new talrarelCheckBox
            {
                Caption = FXResources.IsDefault,
                CaptionPosition = talrarelEntry.CaptionPositions.Right,
                Margin = new Thickness(20, 10, 20, 10),
                CaptionWidth = 250,
                AccessibilityID = "acc_id_chk_isdefault"
            };
            checkBoxIsDefault.SetBinding(talrarelCheckBox.IsCheckedProperty, "IsDefault");
            layoutMain.Children.Add(checkBoxIsDefault);
            #endregion

            #region Save Buttons
            talrarelStackLayout stkFooter = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = 0,
                Padding = 0,
                BackgroundColor = Theme.GetColor("30%" + Theme.talrarelStyle.Variables.Colors.DisabledText),
                Spacing = 0
            };

            // Inner row that centres the save tiles inside the full-width footer bar.
            talrarelStackLayout stkAdvancedSearch = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 0),
                Padding = 0,
                Spacing = 4,                
            };

            // The plain Save tile is offered only when at least one profile is already stored.
            // With none stored, the first profile can be saved only through Save & Login.
            if (dalConnectionProfile.GetAllProfiles().Count > 0)
            {
                iconTileSave = new talrarelIconTile
                {
                    TileIcon = IconSet.md_Save,
                    IconColor = Theme.GetColor(Theme.talrarelStyle.Button.DefaultValues.TextColor),
                    BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Button.DefaultValues.BackgroundColor),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    IconBorderColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText),
                    IconBorderThickness = 2,
                    Text = "Save",
                    TextFontAttributes = FontAttributes.Bold,
                    TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText),
                    Margin = new Thickness(0, 0, 10, 0),
                    TileShape = Shapes.Circle,
                    AccessibilityID = "acc_id_icontile_save",
                };
                // The tile click is forwarded to SaveButtonClicked, which validates before
                // anything is stored.
                iconTileSave.TileClicked += (a, c) =>
                {
                    SaveButtonClicked();
                };
                stkAdvancedSearch.Children.Add(iconTileSave);
            }

            // Save & Login is always added, and after the optional Save tile, so when both are
            // present it sits on the right.
            iconTileSaveAndLogin = new talrarelIconTile
            {
                TileIcon = IconSet.md_Exit_To_App,
                IconColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor),
                BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Save & Login",
                TextFontAttributes = FontAttributes.Bold,
                TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText),
                Margin = new Thickness(10, 0, 0, 0),
                TileShape = Shapes.Circle,
                AccessibilityID = "acc_id_icontile_save_login",
            };
            iconTileSaveAndLogin.TileClicked += (a, c) =>
            {
                SaveAndLoginButtonClicked();
            };
            stkAdvancedSearch.Children.Add(iconTileSaveAndLogin);
            stkFooter.Children.Add(stkAdvancedSearch);

            // The footer is added as a content layer rather than inside the scroll view.
            AddLayer(stkFooter, LayerType.ContentLayer);
            #endregion

            // Populate if payload is provided
            if (connectionProfile != null)
            {
                // Filling has to follow control creation because FillConnectionProfileDetails
                // writes into the entry fields.
                FillConnectionProfileDetails();
            }

            // Runs last so the visible and required flags match IsAdvancedSecurity. It also clears
            // the hidden fields that FillConnectionProfileDetails wrote back after setting
            // IsAdvancedSecurity.
            ToggleAdvanceSecuritySettings();
        }

        /// <summary>
        /// Uses the same fields, bindings, footer tiles and final fill-and-toggle steps as the
        /// tablet form, but in one full-width column inside a card anchored at the top.
        /// </summary>
        public void RenderLayoutForPhone()
        {
            #region Set Main Layout
            ScrollView scroll = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical
            };

            // These locals hide the layoutContent and layoutMain fields, so on this path those
            // fields are never assigned.
            talrarelStackLayout layoutContent = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 0),
                Spacing = 0,
                Margin = new Thickness(0, 10, 0, 0)
            };

            scroll.Content = layoutContent;
            scroll.Padding = new Thickness(0, 0, 0, Util.GetDefaultIconTileHeight() + 5);
            SetContent(scroll, true);

            talrarelFrame mainFrame = new talrarelFrame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BorderColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText),
                BorderThickness = 1,
                CornerRadius = 0
            };

            talrarelStackLayout layoutMain = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                StackType = TALRAREL.Mobile.Utils.StackTypes.Cell
            };

            mainFrame.Content = layoutMain;

            layoutContent.Children.Add(mainFrame);
            #endregion

            #region Alias & WebShare
            entryAlias = new talrarelEntry
            {
                Caption = FXResources.Alias,
                IsRequired = true,
                CaptionPosition = talrarelEntry.CaptionPositions.Top,
                Placeholder = "Alias",
                Margin = new Thickness(0, 5, 0, 5),
                AccessibilityID = "acc_id_txt_alias"
            };
            entryAlias.SetBinding(talrarelEntry.TextProperty, "Alias");
            layoutMain.Children.Add(entryAlias);

            entryWebshare = new talrarelEntry
            {
                Caption = FXResources.URL,
                IsRequired = true,
                CaptionPosition = talrarelEntry.CaptionPositions.Top,
                Placeholder = "Webshare",
                Margin = new Thickness(0, 5, 0, 5),
                AccessibilityID = "acc_id_txt_webshare"
            };
            entryWebshare.SetBinding(talrarelEntry.TextProperty, "Webshare");
            layoutMain.Children.Add(entryWebshare);
            #endregion

            #region Database
            entryDatabaseName = new talrarelEntry
            {
                Caption = FXResources.Database,
                IsRequired = true,
                CaptionPosition = talrarelEntry.CaptionPositions.Top,
                Placeholder = "Database Name",
                Margin = new Thickness(0, 5, 0, 5),
                AccessibilityID = "acc_id_txt_databasename"
            };
            entryDatabaseName.SetBinding(talrarelEntry.TextProperty, "DatabaseName");
            layoutMain.Children.Add(entryDatabaseName);

            entryDatabaseServer = new talrarelEntry
            {
                Caption = FXResources.Server,
                IsRequired = (connectionProfile != null) ? (connectionProfile.IsCaldanexOne ? false : true) : true,
                CaptionPosition = talrarelEntry.CaptionPositions.Top,
                Placeholder = "Database Server",
                Margin = new Thickness(0, 5, 0, 5),
                AccessibilityID = "acc_id_txt_databaseserver"
            };
            entryDatabaseServer.SetBinding(talrarelEntry.TextProperty, "DatabaseServer");
            layoutMain.Children.Add(entryDatabaseServer);

            // Unlike the tablet form, this credential entry has no placeholder.
            entryCredentialName = new talrarelEntry
            {
                Caption = FXResources.CredentialName,
                IsRequired = false,
                IsVisible = false,
                CaptionPosition = talrarelEntry.CaptionPositions.Top,
                Margin = new Thickness(0, 5, 0, 5),
                AccessibilityID = "acc_id_txt_credentialname"
            };
            entryCredentialName.SetBinding(talrarelEntry.TextProperty, "CredentialName");
            layoutMain.Children.Add(entryCredentialName);
            #endregion

            #region IsAdvancedSecurity & IsDefault
            checkBoxIsVoyagerAdvanced = new talrarelCheckBox
            {
                Caption = FXResources.IsVoyagerAdvanced,
                CaptionPosition = talrarelEntry.CaptionPositions.Right,
                Margin = new Thickness(0, 5, 0, 5),
                CaptionWidth = 250,
                AccessibilityID = "acc_id_chk_advancedsecurity"
            };
            // Same double toggle as the tablet form: the property setter and the explicit call
            // both apply the mode.
            checkBoxIsVoyagerAdvanced.Toggled += (sender, e) =>
            {
                IsAdvancedSecurity = checkBoxIsVoyagerAdvanced.IsChecked;
                ToggleAdvanceSecuritySettings();
            };
            checkBoxIsVoyagerAdvanced.SetBinding(talrarelCheckBox.IsCheckedProperty, "IsAdvancedSecurity");
            layoutMain.Children.Add(checkBoxIsVoyagerAdvanced);

            checkBoxIsDefault = new talrarelCheckBox
            {
                Caption = FXResources.IsDefault,
                CaptionPosition = talrarelEntry.CaptionPositions.Right,
                Margin = new Thickness(0, 5, 0, 5),
                CaptionWidth = 250,
                AccessibilityID = "acc_id_chk_isdefault"
            };
            checkBoxIsDefault.SetBinding(talrarelCheckBox.IsCheckedProperty, "IsDefault");
            layoutMain.Children.Add(checkBoxIsDefault);
            #endregion

            #region Save Buttons
            talrarelStackLayout stkFooter = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = 0,
                Padding = 0,
                BackgroundColor = Theme.GetColor("30%" + Theme.talrarelStyle.Variables.Colors.DisabledText),
                Spacing = 0
            };

            talrarelStackLayout stkAdvancedSearch = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 0),
                Padding = 0,
                Spacing = 4,                
            };

            // As on tablet, the Save tile exists only when stored profiles are present at render
            // time.
            if (dalConnectionProfile.GetAllProfiles().Count > 0)
            {
                iconTileSave = new talrarelIconTile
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
                iconTileSave.TileClicked += (a, c) =>
                {
                    SaveButtonClicked();
                };
                stkAdvancedSearch.Children.Add(iconTileSave);
            }

            iconTileSaveAndLogin = new talrarelIconTile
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
            iconTileSaveAndLogin.TileClicked += (a, c) =>
            {
                SaveAndLoginButtonClicked();
            };
            stkAdvancedSearch.Children.Add(iconTileSaveAndLogin);
            stkFooter.Children.Add(stkAdvancedSearch);

            AddLayer(stkFooter, LayerType.ContentLayer);
            #endregion

            // Populate if payload is provided
            if (connectionProfile != null)
            {
                FillConnectionProfileDetails();
            }

            ToggleAdvanceSecuritySettings();
        }
        #endregion        

        #region Methods
        /// <summary>
        /// Validates the form, stores it as the default profile, demotes any other default, and
        /// restarts navigation at a new instance of the caller's page type. Unlike Save, it ignores
        /// the IsDefault checkbox.
        /// </summary>
        private void SaveAndLoginButtonClicked()
        {
            // Validate controls.
            if (!ValidateControls()) { return; }

            // Check if the normal url entered is in correct format
            if (!Util.IsURLValid(entryWebshare.Text))
            {
                // An invalid URL stops the save with an error toast and leaves the form and stored
                // data unchanged.
                DisplayToast("Please enter a valid URL", ToastType.Error, "Error");
                return;
            }

            // Let's save the connection profile record
            // Create a new instance of connection profile DAL
            talrarelConnectionProfileDAL profileDAL = new talrarelConnectionProfileDAL();

            // When no profile was passed in, a new one is created here; from then on
            // connectionProfile is non-null.
            if (this.connectionProfile == null)
            {
                this.connectionProfile = new ConnectionProfile();
            }

            // Every profile saved from this form is marked as using manual authentication.
            this.connectionProfile.AuthenticationMethod = AuthenticationMethods.Manual;
            // Null or whitespace-only input is stored as an empty string, so an alias of three
            // spaces becomes "". Any other text is stored exactly as typed, without trimming.
            this.connectionProfile.Alias = string.IsNullOrWhiteSpace(entryAlias.Text) ? "" : entryAlias.Text;
            this.connectionProfile.WebShare = (string.IsNullOrWhiteSpace(entryWebshare.Text)) ? "" : entryWebshare.Text;
            this.connectionProfile.DatabaseName = string.IsNullOrWhiteSpace(entryDatabaseName.Text) ? "" : entryDatabaseName.Text;
            this.connectionProfile.DatabaseServer = string.IsNullOrWhiteSpace(entryDatabaseServer.Text) ? "" : entryDatabaseServer.Text;
            this.connectionProfile.CredentialName = string.IsNullOrWhiteSpace(entryCredentialName.Text) ? "" : entryCredentialName.Text;
            // Reads the checkbox rather than the IsAdvancedSecurity property; the Toggled handler
            // keeps the two equal.
            this.connectionProfile.IsAdvancedSecurity = checkBoxIsVoyagerAdvanced.IsChecked;

            // Make this as default always since we are redirecting to login page which is only possible after deleting the other default
            // Handle the invalid case for another default exist
            this.connectionProfile.IsDefault = true;

            // Check if the other default exists
            ConnectionProfile defaultProfile = profileDAL.GetDefaultProfile();

            // With no default stored, no default can be an Caldanex One login, so the session flag
            // is cleared to match.
            if (defaultProfile == null)
            {
                // Updating the session flag to false, If Caldanex One login is default
                if (TALRAREL.Mobile.BaseApp.talrarelSession.IsCaldanexOneLogin)
                {
                    TALRAREL.Mobile.BaseApp.talrarelSession.IsCaldanexOneLogin = false;
                }
            }

            // Update the previous default record only if the new set connection profile is not same as old default.
            if (defaultProfile != null && this.connectionProfile.ID != defaultProfile.ID)
            {
                // Update the previous default profile as not a default profile
                defaultProfile.IsDefault = false;

                // Updating the session flag to false, If Caldanex One login is default
                if (defaultProfile.IsCaldanexOne)
                {
                    // The old default was a Caldanex One profile, so the session login flag is
                    // cleared before that profile loses its default status.
                    TALRAREL.Mobile.BaseApp.talrarelSession.IsCaldanexOneLogin = false;
                }

                // Save the default connection profile
                profileDAL.Save(defaultProfile, true);
            }

            // go ahead and do the rest below
            profileDAL.Save(this.connectionProfile, true);

            // Perform login flow
            var parentPageClone = Activator.CreateInstance(System.Type.GetType(this.parentPage.GetType().AssemblyQualifiedName, true));
            // The caller's page type is reloaded by its assembly-qualified name; Type.GetType
            // throws if that type cannot be found. Activator.CreateInstance needs a public
            // parameterless constructor. The new navigation page becomes the app's main page,
            // replacing this form.
            Application.Current.MainPage = new talrarelNavigationPage((talrarelBaseContentPage3)parentPageClone);
        }

        /// <summary>
        /// The steps are: validate, check the URL, copy the form into the profile honouring the
        /// IsDefault checkbox, demote any other default, save, then navigate. Because this is async
        /// void, an exception after an await is not returned to the tile handler.
        /// </summary>
        private async void SaveButtonClicked()
        {
            // Validate controls.
            if (!ValidateControls()) { return; }

            // Captured before connectionProfile is created below, because after that point it is
            // never null.
            bool IsAddingNewProfile = false;

            // First of all check if normal url entered is in correct format, if not then display toast
            if (!Util.IsURLValid(entryWebshare.Text))
            {
                DisplayToast("Please enter a valid URL", ToastType.Error, "Error");
                return;
            }

            // Check if this is a connection profile is an add or edit
            if (this.connectionProfile == null)
            {
                IsAddingNewProfile = true;
            }

            // Let's save the connection profile record
            // Create a new instance of connection profile DAL
            talrarelConnectionProfileDAL profileDAL = new talrarelConnectionProfileDAL();

            if (this.connectionProfile == null)
            {
                this.connectionProfile = new ConnectionProfile();
            }

            // Field copying matches Save & Login, including the empty-string normalisation of
            // whitespace-only input.
            this.connectionProfile.AuthenticationMethod = AuthenticationMethods.Manual;
            this.connectionProfile.Alias = string.IsNullOrWhiteSpace(entryAlias.Text) ? "" : entryAlias.Text;
            this.connectionProfile.WebShare = (string.IsNullOrWhiteSpace(entryWebshare.Text)) ? "" : entryWebshare.Text;
            this.connectionProfile.DatabaseName = string.IsNullOrWhiteSpace(entryDatabaseName.Text) ? "" : entryDatabaseName.Text;
            this.connectionProfile.DatabaseServer = string.IsNullOrWhiteSpace(entryDatabaseServer.Text) ? "" : entryDatabaseServer.Text;
            this.connectionProfile.CredentialName = string.IsNullOrWhiteSpace(entryCredentialName.Text) ? "" : entryCredentialName.Text;
            this.connectionProfile.IsAdvancedSecurity = checkBoxIsVoyagerAdvanced.IsChecked;
            // Unlike Save & Login, the default flag follows the checkbox. Unticking it on the
            // current default saves that profile as non-default without promoting any other
            // profile.
            this.connectionProfile.IsDefault = checkBoxIsDefault.IsChecked;

            // Check if the default is selected then update the current default with 0
            if (this.connectionProfile.IsDefault)
            {
                // Check if the other default exists
                ConnectionProfile defaultProfile = profileDAL.GetDefaultProfile();

                // Update the previous default record only if the new set connection profile is not same as old default
                // No need to update the old default if anyhow only single connection profile is present (say update request)
                if (defaultProfile != null && this.connectionProfile.ID != defaultProfile.ID)
                {
                    // Update the previous default profile as not a default profile
                    defaultProfile.IsDefault = false;

                    // Updating the session flag to false, If Caldanex One login is default
                    if (defaultProfile.IsCaldanexOne)
                    {
                        // Demoting a Caldanex One default clears the session login flag. Unlike
                        // Save & Login, this path clears nothing when no default exists.
                        TALRAREL.Mobile.BaseApp.talrarelSession.IsCaldanexOneLogin = false;
                    }

                    // Save the default connection profile
                    profileDAL.Save(defaultProfile, true);
                }
            }

            // First save the connection profile
            profileDAL.Save(this.connectionProfile, true);

            // Redirect back based on IsAddingNewProfile flag
            if (IsAddingNewProfile)
            {
                // If the no of connection profiles are more than one then display connection profile
                if (profileDAL.GetAllProfiles().Count > 1)
                {
                    // More than one profile is stored after this add, for example a second
                    // profile, so the form returns to the profiles list.
                    await PopToPage(new talrarelProfilesPage(this.parentPage, this.sThemeFileName, this.sVariationThemeName));
                }
                else
                {
                    // Assuming that the first connection profile configured will be normal (Make it as default)
                    // Make it as default connection
                    this.connectionProfile.IsDefault = true;
                    // Only one profile is stored, so it is forced to be the default and saved a
                    // second time, even if Default was unticked. The app then makes the caller
                    // page the root of a new navigation page.
                    profileDAL.Save(this.connectionProfile, true);

                    // Move to login page since this is the first record to save
                    Application.Current.MainPage = new talrarelNavigationPage((talrarelMasterDetail)null, ((talrarelBaseContentPage)this.parentPage));
                }
            }
            else
            {
                // Edits always return to the profiles list, however many profiles are stored.
                await PopToPage(new talrarelProfilesPage(this.parentPage, this.sThemeFileName, this.sVariationThemeName));
            }
        }

        /// <summary>
        /// Copies the stored profile into the controls and must run after a Render method has
        /// created them. Setting IsAdvancedSecurity partway through runs the toggle, which may
        /// blank the database or credential entries. The three assignments after it write the
        /// stored values back, so the caller's final ToggleAdvanceSecuritySettings call is what
        /// leaves the hidden entries empty.
        /// </summary>
        private void FillConnectionProfileDetails()
        {
            entryAlias.Text = this.connectionProfile.Alias;
            entryWebshare.Text = this.connectionProfile.WebShare;
            checkBoxIsDefault.IsChecked = this.connectionProfile.IsDefault;
            checkBoxIsVoyagerAdvanced.IsChecked = this.connectionProfile.IsAdvancedSecurity;
            IsAdvancedSecurity = this.connectionProfile.IsAdvancedSecurity;
            entryDatabaseName.Text = this.connectionProfile.DatabaseName;
            entryDatabaseServer.Text = this.connectionProfile.DatabaseServer;
            entryCredentialName.Text = this.connectionProfile.CredentialName;
        }

        /// <summary>
        /// Shows and requires either the database name and server (normal mode) or the credential
        /// name (advanced mode), and blanks whichever is hidden. When editing, a visible field
        /// takes the stored profile's value; when adding, it keeps its current text.
        /// </summary>
        void ToggleAdvanceSecuritySettings()
        {
            this.entryDatabaseName.IsRequired = !this.IsAdvancedSecurity;
            this.entryDatabaseName.IsVisible = !this.IsAdvancedSecurity;

            // The server is required only in normal mode and only when the profile is not Caldanex
            // One. A new profile counts as not Caldanex One, so its server is required.
            this.entryDatabaseServer.IsRequired = !this.IsAdvancedSecurity && !(this.connectionProfile != null && this.connectionProfile.IsCaldanexOne);
            this.entryDatabaseServer.IsVisible = !this.IsAdvancedSecurity;

            this.entryCredentialName.IsRequired = this.IsAdvancedSecurity;
            this.entryCredentialName.IsVisible = this.IsAdvancedSecurity;

            // When editing, the stored values come back, so typed changes are lost on a mode
            // switch. For example, change the database name, tick and then untick advanced, and
            // the stored name returns. When adding, a field blanked on entering one mode stays
            // empty after switching back.
            this.entryDatabaseName.Text = IsAdvancedSecurity ? "" : this.connectionProfile != null ? this.connectionProfile.DatabaseName : this.entryDatabaseName.Text;
            this.entryDatabaseServer.Text = IsAdvancedSecurity ? "" : this.connectionProfile != null ? this.connectionProfile.DatabaseServer : this.entryDatabaseServer.Text;
            this.entryCredentialName.Text = !IsAdvancedSecurity ? "" : this.connectionProfile != null ? this.connectionProfile.CredentialName : this.entryCredentialName.Text;
        }
        #endregion
    }
}
