/*
 * Shows connection profiles that were imported but are not yet stored locally, lets the user pick
 * one or several, and stores the pick as the default profile. The constructor keeps the imported
 * list, the parent page and the theme names, and OnAppearing rebuilds the whole layout, phone or
 * tablet, on every appearance. Taps on a card go to SelectProfile, which fills
 * listSelectedProfiles, and both footer tiles read that list. One selected profile is checked,
 * made default, saved and put in the session, while several open a popup that calls
 * SelectDefaultProfile. OnDisappearing copies the stored default profile back into the session.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Resources;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Relies on the base page for AddLayer, SetContent, DisplayToast, DisplayPopup, HideMenu and
    /// PopToPage, which carry the footer layer, error toasts, the popup and part of the navigation.
    /// </summary>
    internal class talrarelViewImportedProfiles : talrarelBaseContentPage3
    {
        #region Declaration

        /// <summary>
        /// Root stack of the page content. Each render replaces it with a new instance before
        /// SetContent, so the width settings in RenderLayout reach only the instance left from the
        /// previous render. They are skipped while it is still null on the first appearance.
        /// </summary>
        private talrarelStackLayout layoutMain;
        /// <summary>
        /// Holds one card per listed profile. SelectProfile walks its children in single-select
        /// mode, so it is rebuilt together with the cards and holds nothing but cards.
        /// </summary>
        private talrarelStackLayout layoutContent;
        /// <summary>
        /// Page passed in by the caller. It becomes the root of the new navigation page after a
        /// login and is handed on to the profiles and add-profile pages. A null value stops Select
        /// &amp; Login from navigating.
        /// </summary>
        private talrarelBaseContentPage3 parentPage;
        private talrarelIconTile iconTileSelectAndLogin;
        /// <summary>
        /// Created only when stored profiles exist or multiple import is enabled. Otherwise it
        /// stays null and the footer has just the Select &amp; Login tile.
        /// </summary>
        private talrarelIconTile iconTileDone;
        /// <summary>
        /// Data access for stored profiles. It is used to hide profiles already stored, read and
        /// demote the current default, count stored profiles and save changes.
        /// </summary>
        talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();
        /// <summary>
        /// Profiles shown on the page. The constructor replaces this initial empty list with the
        /// caller's list, so it is the same list object the caller passed.
        /// </summary>
        readonly List<ConnectionProfile> listImportedProfile = new List<ConnectionProfile>();
        /// <summary>
        /// Profiles the user has picked. In single-select mode SelectProfile keeps it at one entry;
        /// in multi-select mode each tap toggles a profile in or out. The footer tiles branch on
        /// its count: none, one, or more.
        /// </summary>
        readonly List<ConnectionProfile> listSelectedProfiles = new List<ConnectionProfile>();
        /// <summary>
        /// Collects profiles unticked in multi-select mode; ticking a profile again takes it back
        /// out.
        /// </summary>
        readonly List<ConnectionProfile> listRemoveProfile = new List<ConnectionProfile>();
        /// <summary>
        /// Ends up as the card built last. Its initial instance lets RenderLayout set a width on
        /// the first tablet render without meeting a null card.
        /// </summary>
        talrarelCardView cardViewProfile = new talrarelCardView();
        /// <summary>
        /// Theme file and variation names, kept so that the profiles page and add-profile page
        /// opened later get the same theme as this page.
        /// </summary>
        string sThemeFileName = "";
        string sVariationThemeName = "";

        #endregion Declaration

        #region Constructor

        /// <summary>
        /// Passes the theme names to the base page and stores them along with the sender and the
        /// imported list. Nothing is rendered here, since the layout is built in OnAppearing.
        /// </summary>
        public talrarelViewImportedProfiles(talrarelBaseContentPage3 sender, List<ConnectionProfile> listConnectionProfile, string themeFileName = "", string variationThemeName = "") : base(0, themeFileName, variationThemeName)
        {
            parentPage = sender;
            sThemeFileName = themeFileName;
            sVariationThemeName = variationThemeName;
            listImportedProfile = listConnectionProfile;
            Title = FXResources.Settings_ImportedProfiles_Title;

            // On iOS the back button of the next pushed page reads "Login". The same call is
            // repeated in OnAppearing and OnDisappearing.
            if (Device.RuntimePlatform == Device.iOS)
                Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, "Login");
        }

        #endregion Constructor

        #region Overridden Method

        /// <summary>
        /// Rebuilds all content each time the page appears. Profiles saved to the store while
        /// another page was shown are then filtered out of the card list. Checkbox icons restart
        /// from each profile's IsDefault flag, while listSelectedProfiles keeps its entries.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform == Device.iOS)
                Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, "Login");
            RenderLayout();
        }

        #endregion Overridden Method

        #region Method

        private void RenderLayout()
        {
            // The device idiom picks the layout. On tablet the card and root widths are set from
            // the screen helpers before the tablet layout is rebuilt.
            if (Xamarin.Forms.Device.Idiom == TargetIdiom.Tablet)
            {
                if (cardViewProfile != null)
                    cardViewProfile.MinimumWidthRequest = GetCardViewWidth();
                if (layoutMain != null)
                    layoutMain.MinimumWidthRequest = GetSettingScreensWidthRequest();
                if (layoutMain != null)
                    layoutMain.WidthRequest = GetSettingScreensWidthRequest();
                RenderLayoutForTablet();
            }
            else
                RenderLayoutForPhone();
        }

        /// <summary>
        /// Width for the root layout and, divided by 1.5, for the popup, taken from the screen
        /// size. Wider landscape screens lose more: landscape 900 gives 600 and landscape 1200
        /// gives 700, while portrait 768 gives 748 and portrait 900 gives 800. Any width below 350
        /// matches no branch and returns 0.
        /// </summary>
        private static double GetSettingScreensWidthRequest()
        {
            double dblWidthRequest = 0;
            // Width greater than height counts as landscape; a square screen takes the portrait
            // branch.
            if (ScreenSizeHelper.ScreenWidth > ScreenSizeHelper.ScreenHeight)
            {
                // This check stands apart from the following if/else chain, but its range overlaps
                // none of them, so at most one assignment runs. For example, landscape 500 returns
                // 500 unchanged.
                if (ScreenSizeHelper.ScreenWidth >= 350 && ScreenSizeHelper.ScreenWidth < 700)
                {
                    dblWidthRequest = ScreenSizeHelper.ScreenWidth;
                }

                if (ScreenSizeHelper.ScreenWidth >= 700 && ScreenSizeHelper.ScreenWidth < 800)
                {
                    dblWidthRequest = ScreenSizeHelper.ScreenWidth - 100;
                }
                else if (ScreenSizeHelper.ScreenWidth >= 800 && ScreenSizeHelper.ScreenWidth < 1000)
                {
                    dblWidthRequest = ScreenSizeHelper.ScreenWidth - 300;
                }
                else if (ScreenSizeHelper.ScreenWidth >= 1000)
                {
                    dblWidthRequest = ScreenSizeHelper.ScreenWidth - 500;
                }
            }
            else
            {
                // Narrow portrait screens keep a 20 unit margin, so 500 returns 480. The 700 to
                // 800 range below uses the same offset.
                if (ScreenSizeHelper.ScreenWidth >= 350 && ScreenSizeHelper.ScreenWidth < 700)
                {
                    dblWidthRequest = ScreenSizeHelper.ScreenWidth - 20;
                }

                if (ScreenSizeHelper.ScreenWidth >= 700 && ScreenSizeHelper.ScreenWidth < 800)
                {
                    dblWidthRequest = ScreenSizeHelper.ScreenWidth - 20;
                }
                else if (ScreenSizeHelper.ScreenWidth >= 800 && ScreenSizeHelper.ScreenWidth < 1000)
                {
                    dblWidthRequest = ScreenSizeHelper.ScreenWidth - 100;
                }
                else if (ScreenSizeHelper.ScreenWidth >= 1000)
                {
                    dblWidthRequest = ScreenSizeHelper.ScreenWidth - 200;
                }
            }
            return dblWidthRequest;
        }

        /// <summary>
        /// Builds the tablet page: a width-limited, centred root stack holding the scrolling card
        /// list, plus a footer stack added as its own content layer for the Done and Select &amp;
        /// Login tiles. The footer layer is added before its tiles are created. Tiles appended
        /// afterwards still appear because the toolbar is already a child of the footer.
        /// </summary>
        private void RenderLayoutForTablet()
        {
            layoutMain = new talrarelStackLayout()
            {
                Spacing = 5,
                Padding = new Thickness(5, 0, 5, 0),
                Margin = new Thickness(20, 20, 20, 20),
                WidthRequest = GetSettingScreensWidthRequest(),
                MinimumWidthRequest = GetSettingScreensWidthRequest(),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            layoutMain.Children.Add(RenderAllProfilesForTablet(listImportedProfile));

            talrarelStackLayout layoutFooter = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = 0,
                Padding = 0,
                BackgroundColor = Theme.GetColor("30%" + Theme.talrarelStyle.Variables.Colors.DisabledText),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
            };

            talrarelStackLayout layoutBottomToolBar = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Padding = 0,
                Margin = new Thickness(0, 5, 0, 0),
                Spacing = 4
            };
            layoutFooter.Children.Add(layoutBottomToolBar);
            AddLayer(layoutFooter, LayerType.ContentLayer);
            // The Done tile needs either stored profiles to return to or multi-import mode. With
            // neither, the only way forward is Select & Login.
            if (dalConnectionProfile.GetAllProfiles().Count > 0 || talrarelConfigurations.ImportMultipleProfiles)
            {
                iconTileDone = new talrarelIconTile()
                {
                    Text = "Done",
                    TileIcon = IconSet.md_Done,
                    IconColor = Theme.GetColor(Theme.talrarelStyle.Button.DefaultValues.TextColor),
                    IconBorderColor = Theme.GetColor(Theme.talrarelStyle.Button.DefaultValues.TextColor),
                    IconBorderThickness = 2,
                    TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText),
                    BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Button.DefaultValues.BackgroundColor),
                    TextFontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 0, 10, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    TileShape = Shapes.Circle,
                    AccessibilityID = "acc_id_icontile_done"
                };
                iconTileDone.TileClicked += (a, c) => { DoneButtonClicked(); };
                layoutBottomToolBar.Children.Add(iconTileDone);
            }
            // Select & Login is added in every case, to the right of Done when that tile exists.
            iconTileSelectAndLogin = new talrarelIconTile()
            {
                Text = "Select & Login",
                TileIcon = IconSet.md_Exit_To_App,
                BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor),
                IconColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor),
                TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText),
                TextFontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TileShape = Shapes.Circle,
                AccessibilityID = "acc_id_icontile_select_login"
            };
            iconTileSelectAndLogin.TileClicked += (a, c) => { SelectAndLoginButtonClicked(); };
            layoutBottomToolBar.Children.Add(iconTileSelectAndLogin);
            // SetContent receives the root stack only; the footer reaches the screen through the
            // layer added above.
            SetContent(layoutMain);
        }

        /// <summary>
        /// Builds one card per imported profile not already stored under the same ID, inside a
        /// vertically scrolling stack. Each card shows the alias, the WebShare and either the
        /// credential or the database name, with a checkbox tile in the action area. Every way of
        /// touching a card calls SelectProfile with that card's profile and tile: the tile, the
        /// whole card, or its primary or secondary area.
        /// </summary>
        private ScrollView RenderAllProfilesForTablet(List<ConnectionProfile> listConnProfile)
        {
            ScrollView scrlView = new ScrollView()
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            layoutContent = new talrarelStackLayout()
            {
                Spacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            foreach (var connectionProfile in listConnProfile)
            {
                // A profile whose ID is found in the store is skipped, so a profile saved by an
                // earlier selection disappears on the next render. An empty list, or one whose
                // profiles are all stored, gives an empty scroll view.
                if (dalConnectionProfile.GetProfileByID(connectionProfile.ID) == null)
                {
                    talrarelStackLayout stackContent1 = new talrarelStackLayout()
                    {
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal
                    };
                    talrarelLabel label1 = new talrarelLabel()
                    {
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Text = connectionProfile.Alias,
                        LabelType = LabelTypes.ItemTitle,
                        Margin = new Thickness(5, 2, 5, 7)
                    };
                    stackContent1.Children.Add(label1);

                    // The badge starts hidden and nothing in this class shows it; its AutomationId
                    // carries the profile ID.
                    talrarelBadge lblDefault = new talrarelBadge(false)
                    {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        Text = "Default",
                        CornerRadius = 10,
                        BoxColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor),
                        BadgeTextPadding = new Thickness(1, 1, 1, 1),
                        AutomationId = connectionProfile.ID.ToString(),
                        IsVisible = false
                    };
                    stackContent1.Children.Add(lblDefault);

                    talrarelStackLayout stackContent2 = new talrarelStackLayout()
                    {
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Vertical,
                        Margin = new Thickness(5, 2, 5, 2)
                    };

                    talrarelLabel label2 = new talrarelLabel()
                    {
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Text = "WebShare : " + connectionProfile.WebShare,
                        LabelType = LabelTypes.ItemSubTitle,
                        Margin = new Thickness(5, 0, 5, 0)
                    };
                    stackContent2.Children.Add(label2);

                    // Profiles with advanced security show their credential name, the rest their
                    // database name. For example, IsAdvancedSecurity true with CredentialName
                    // "cred1" gives "Credential Name : cred1".
                    talrarelLabel label3 = new talrarelLabel()
                    {
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Text = (connectionProfile.IsAdvancedSecurity ? "Credential Name : " : "Database Name : ") + (connectionProfile.IsAdvancedSecurity ? connectionProfile.CredentialName : connectionProfile.DatabaseName),
                        LabelType = LabelTypes.ItemSubTitle,
                        Margin = new Thickness(5, 0, 5, 0)
                    };
                    stackContent2.Children.Add(label3);

                    // The tile starts ticked from the profile's stored IsDefault flag, not from
                    // listSelectedProfiles. Its Tag joins the alias, database name and WebShare
                    // with underscores, and SelectProfile compares this key to find the tile
                    // again. Alias "Main", database "Sales" and WebShare "ws1" give
                    // "Main_Sales_ws1".
                    talrarelIconTile iconTileDefault = new talrarelIconTile()
                    {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        Text = "",
                        TileIcon = connectionProfile.IsDefault ? IconSet.md_Check_Box : IconSet.md_Check_Box_Outline_Blank,
                        Tag = connectionProfile.Alias + "_" + connectionProfile.DatabaseName + "_" + connectionProfile.WebShare,
                        AccessibilityID = "acc_id_icontile_default"
                    };
                    // The lambda captures the loop variable. C# gives each foreach iteration its
                    // own variable, so each card's handlers see their own profile and tile.
                    iconTileDefault.TileClicked += (a, c) => { SelectProfile(connectionProfile, iconTileDefault); };

                    //Actual CardView
                    cardViewProfile = new talrarelCardView()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        PrimaryContent = stackContent1,
                        SecondaryContent = stackContent2,
                        ExpandToggleText = "",
                        SecondaryAreaBackgroundColor = Theme.GetColor(Theme.talrarelStyle.CardView.DefaultValues.SecondaryAreaBackgroundColor),
                        ActionAreaBackgroundColor = Theme.GetColor(Theme.talrarelStyle.CardView.DefaultValues.SecondaryAreaBackgroundColor),
                        PrimaryAreaBackgroundColor = Theme.GetColor(Theme.talrarelStyle.CardView.DefaultValues.PrimaryAreaBackgroundColor),
                        BorderColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText),
                        BorderThickness = 1,
                        CornerRadius = 0,
                        HasShadow = false,
                        MinimumWidthRequest = WidthRequest = GetCardViewWidth(),
                        AccessibilityID = "acc_id_cardview_profile"
                    };
                    cardViewProfile.primaryFrame.Margin = new Thickness(1, 1, 1, 0);
                    cardViewProfile.actionFrame.Margin = new Thickness(1, 0, 1, 0);
                    cardViewProfile.secondaryFrame.Margin = new Thickness(1, 0, 1, 0);
                    // The tile goes into the card's action area, the structure SelectProfile later
                    // casts when it redraws checkboxes.
                    cardViewProfile.AddActionAreaItem(iconTileDefault);
                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += (o, e) => { SelectProfile(connectionProfile, iconTileDefault); };
                    cardViewProfile.GestureRecognizers.Add(tapGestureRecognizer);
                    cardViewProfile.PrimaryAreaClicked += (a, c) => { SelectProfile(connectionProfile, iconTileDefault); };
                    cardViewProfile.SecondaryAreaClicked += (a, c) => { SelectProfile(connectionProfile, iconTileDefault); };
                    layoutContent.Children.Add(cardViewProfile);
                }
            }
            // Bottom padding of one icon tile height plus 5 lets the last card scroll clear of the
            // footer tiles in their separate layer.
            scrlView.Content = layoutContent;
            scrlView.Padding = new Thickness(0, 0, 0, Util.GetDefaultIconTileHeight() + 5);
            return scrlView;
        }

        /// <summary>
        /// Card width on tablets from the screen width. 768 gives 518, 900 gives 400, 1000 gives
        /// 500 because that range includes 1000, and 1200 gives 400. Below 700 the first assignment
        /// is overwritten by the final else, so 500 ends at 350, as does 300.
        /// </summary>
        private double GetCardViewWidth()
        {
            double dblWidthRequest = 0;
            if (ScreenSizeHelper.ScreenWidth >= 350 && ScreenSizeHelper.ScreenWidth < 700)
            {
                dblWidthRequest = ScreenSizeHelper.ScreenWidth - 50;
            }
            if (ScreenSizeHelper.ScreenWidth >= 700 && ScreenSizeHelper.ScreenWidth < 800)
            {
                dblWidthRequest = ScreenSizeHelper.ScreenWidth - 250;
            }
            else if (ScreenSizeHelper.ScreenWidth >= 800 && ScreenSizeHelper.ScreenWidth <= 1000)
            {
                dblWidthRequest = ScreenSizeHelper.ScreenWidth - 500;
            }
            else if (ScreenSizeHelper.ScreenWidth > 1000)
            {
                dblWidthRequest = ScreenSizeHelper.ScreenWidth - 800;
            }
            else
            {
                dblWidthRequest = 350;
            }

            return dblWidthRequest;
        }

        /// <summary>
        /// Phone version of the tablet layout. The root stack fills the screen width instead of
        /// taking a computed width, and the footer and its tiles are built the same way under the
        /// same Done condition.
        /// </summary>
        private void RenderLayoutForPhone()
        {
            layoutMain = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(5, 0),
                Margin = new Thickness(0, 10, 10, 10)
            };
            layoutMain.Children.Add(RenderAllProfilesForPhone(listImportedProfile));

            talrarelStackLayout layoutFooter = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = 0,
                Padding = 0,
                BackgroundColor = Theme.GetColor("30%" + Theme.talrarelStyle.Variables.Colors.DisabledText),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
            };

            talrarelStackLayout layoutBottomToolBar = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Padding = 0,
                Margin = new Thickness(0, 5, 0, 0),
                Spacing = 4
            };
            layoutFooter.Children.Add(layoutBottomToolBar);
            AddLayer(layoutFooter, LayerType.ContentLayer);
            if (dalConnectionProfile.GetAllProfiles().Count > 0 || talrarelConfigurations.ImportMultipleProfiles)
            {
                iconTileDone = new talrarelIconTile()
                {
                    Text = "Done",
                    TileIcon = IconSet.md_Done,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    IconColor = Theme.GetColor(Theme.talrarelStyle.Button.DefaultValues.TextColor),
                    IconBorderColor = Theme.GetColor(Theme.talrarelStyle.Button.DefaultValues.TextColor),
                    IconBorderThickness = 2,
                    TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText),
                    BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Button.DefaultValues.BackgroundColor),
                    TextFontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 0, 10, 0),
                    TileShape = Shapes.Circle,
                    AccessibilityID = "acc_id_icontile_done"
                };
                iconTileDone.TileClicked += (a, c) => { DoneButtonClicked(); };
                layoutBottomToolBar.Children.Add(iconTileDone);
            }
            iconTileSelectAndLogin = new talrarelIconTile()
            {
                Text = "Select & Login",
                TileIcon = IconSet.md_Exit_To_App,
                BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor),
                IconColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor),
                TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText),
                TextFontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TileShape = Shapes.Circle,
                AccessibilityID = "acc_id_icontile_select_login"
            };
            iconTileSelectAndLogin.TileClicked += (a, c) => { SelectAndLoginButtonClicked(); };
            layoutBottomToolBar.Children.Add(iconTileSelectAndLogin);
            SetContent(layoutMain);
        }

        /// <summary>
        /// Same card list as the tablet version, with wider spacing, the checkbox tile aligned to
        /// the start, a bottom margin on the secondary frame and no width request on the card. The
        /// same ID filter, Tag key and four SelectProfile triggers apply.
        /// </summary>
        private ScrollView RenderAllProfilesForPhone(List<ConnectionProfile> listConnProfile)
        {
            ScrollView scrlView = new ScrollView()
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            layoutContent = new talrarelStackLayout()
            {
                Spacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            foreach (var connectionProfile in listConnProfile)
            {
                // Same filter as the tablet list: profiles already in the store get no card.
                if (dalConnectionProfile.GetProfileByID(connectionProfile.ID) == null)
                {
                    talrarelStackLayout stackContent1 = new talrarelStackLayout()
                    {
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Orientation = StackOrientation.Horizontal
                    };
                    talrarelLabel label1 = new talrarelLabel()
                    {
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Text = connectionProfile.Alias,
                        LabelType = LabelTypes.ItemTitle,
                        Margin = new Thickness(5, 2, 5, 7)
                    };
                    stackContent1.Children.Add(label1);

                    talrarelBadge lblDefault = new talrarelBadge(false)
                    {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        Text = "Default",
                        CornerRadius = 10,
                        BoxColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor),
                        BadgeTextPadding = new Thickness(1, 1, 1, 1),
                        AutomationId = connectionProfile.ID.ToString(),
                        IsVisible = false
                    };
                    stackContent1.Children.Add(lblDefault);

                    talrarelStackLayout stackContent2 = new talrarelStackLayout()
                    {
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Vertical,
                        Margin = new Thickness(5, 2, 5, 2)
                    };
                    talrarelLabel label2 = new talrarelLabel()
                    {
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Text = "WebShare : " + connectionProfile.WebShare,
                        LabelType = LabelTypes.ItemSubTitle,
                        Margin = new Thickness(5, 0, 5, 0)
                    };
                    stackContent2.Children.Add(label2);

                    talrarelLabel label3 = new talrarelLabel()
                    {
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Text = (connectionProfile.IsAdvancedSecurity ? "Credential Name : " : "Database Name : ") + (connectionProfile.IsAdvancedSecurity ? connectionProfile.CredentialName : connectionProfile.DatabaseName),
                        LabelType = LabelTypes.ItemSubTitle,
                        Margin = new Thickness(5, 0, 5, 0)
                    };
                    stackContent2.Children.Add(label3);

                    talrarelIconTile iconTileDefault = new talrarelIconTile()
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        Text = "",
                        TileIcon = connectionProfile.IsDefault ? IconSet.md_Check_Box : IconSet.md_Check_Box_Outline_Blank,
                        Tag = connectionProfile.Alias + "_" + connectionProfile.DatabaseName + "_" + connectionProfile.WebShare,
                        AccessibilityID = "acc_id_icontile_default"
                    };
                    iconTileDefault.TileClicked += (a, c) => { SelectProfile(connectionProfile, iconTileDefault); };

                    //Actual CardView
                    cardViewProfile = new talrarelCardView()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        PrimaryContent = stackContent1,
                        SecondaryContent = stackContent2,
                        ExpandToggleText = "",
                        SecondaryAreaBackgroundColor = Theme.GetColor(Theme.talrarelStyle.CardView.DefaultValues.SecondaryAreaBackgroundColor),
                        ActionAreaBackgroundColor = Theme.GetColor(Theme.talrarelStyle.CardView.DefaultValues.SecondaryAreaBackgroundColor),
                        PrimaryAreaBackgroundColor = Theme.GetColor(Theme.talrarelStyle.CardView.DefaultValues.PrimaryAreaBackgroundColor),
                        BorderColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText),
                        BorderThickness = 1,
                        CornerRadius = 0,
                        HasShadow = false,
                        AccessibilityID = "acc_id_cardview_profile"
                    };
                    cardViewProfile.primaryFrame.Margin = new Thickness(1, 1, 1, 0);
                    cardViewProfile.actionFrame.Margin = new Thickness(1, 0, 1, 0);
                    cardViewProfile.secondaryFrame.Margin = new Thickness(1, 0, 1, 1);
                    cardViewProfile.AddActionAreaItem(iconTileDefault);
                    // The card joins the list before its gestures are wired. The handlers still
                    // take effect because they are attached to the same instance.
                    layoutContent.Children.Add(cardViewProfile);
                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += (o, e) => { SelectProfile(connectionProfile, iconTileDefault); };
                    cardViewProfile.GestureRecognizers.Add(tapGestureRecognizer);
                    cardViewProfile.PrimaryAreaClicked += (a, c) => { SelectProfile(connectionProfile, iconTileDefault); };
                    cardViewProfile.SecondaryAreaClicked += (a, c) => { SelectProfile(connectionProfile, iconTileDefault); };
                }
            }
            scrlView.Content = layoutContent;
            scrlView.Padding = new Thickness(0, 0, 0, Util.GetDefaultIconTileHeight() + 5);
            return scrlView;
        }

        /// <summary>
        /// Acts on the current selection. Exactly one profile is validated, made the only stored
        /// default, put in the session and saved, and then the app restarts navigation at the
        /// parent page. More than one opens the default-profile popup; none shows an error toast.
        /// </summary>
        private void SelectAndLoginButtonClicked()
        {
            if (listSelectedProfiles != null && listSelectedProfiles.Count == 1)
            {
                ConnectionProfile profile = listSelectedProfiles[0];
                // These checks run before anything is saved, so a profile failing either one
                // leaves the stored default unchanged. A profile fails when Util.IsURLValid
                // rejects its WebShare, or when it uses advanced security with an empty credential
                // name.
                if (!Util.IsURLValid(profile.WebShare))
                {
                    DisplayToast("Invalid profile, Please select profile having valid Webshare.", ToastType.Error, "Error");
                    return;
                }

                if (profile.IsAdvancedSecurity && string.IsNullOrEmpty(profile.CredentialName))
                {
                    DisplayToast("Invalid profile, Please select profile having valid Credential Name.", ToastType.Error);
                    return;
                }

                // The previous default is saved as non-default before the new one is saved as
                // default, so this path does not leave two stored defaults.
                ConnectionProfile defaultProfile = dalConnectionProfile.GetDefaultProfile();
                if (defaultProfile != null)
                {
                    defaultProfile.IsDefault = false;
                    dalConnectionProfile.Save(defaultProfile);
                }
                profile.IsDefault = true;
                // Null or whitespace-only fields become empty strings before saving; an Alias of "
                // " is stored as "".
                profile.Alias = string.IsNullOrWhiteSpace(profile.Alias) ? "" : profile.Alias;
                profile.WebShare = string.IsNullOrWhiteSpace(profile.WebShare) ? "" : profile.WebShare;
                profile.DatabaseName = string.IsNullOrWhiteSpace(profile.DatabaseName) ? "" : profile.DatabaseName;
                profile.DatabaseServer = string.IsNullOrWhiteSpace(profile.DatabaseServer) ? "" : profile.DatabaseServer;
                profile.CredentialName = string.IsNullOrWhiteSpace(profile.CredentialName) ? "" : profile.CredentialName;
                // The session gets the profile object itself, so it already carries IsDefault true
                // and the normalised fields.
                talrarelSession.CurrentProfile = profile;
                dalConnectionProfile.Save(profile);
                // After an CaldanexOne login the profiles are marked as imported, so the import is
                // not offered again.
                if (talrarelSession.IsCaldanexOneLogin)
                {
                    talrarelConfigurations.DoImportCaldanexOneProfiles = false;
                }
                // With no parent page the profile is still saved and made default, but the page
                // stays where it is.
                if (parentPage != null)
                {
                    // Replacing MainPage discards the current navigation stack and starts a new
                    // one rooted at the parent page.
                    Xamarin.Forms.Application.Current.MainPage = new talrarelNavigationPage(null, parentPage);
                }
            }
            else if (listSelectedProfiles != null && listSelectedProfiles.Count > 1)
            {
                // With several selections the user chooses the default in the popup, and
                // SelectDefaultProfile does the saving.
                DisplayPopupList(listSelectedProfiles);
            }
            else if (listSelectedProfiles == null || listSelectedProfiles.Count == 0)
            {
                DisplayToast("No Profile Selected", ToastType.Error);
            }
        }

        /// <summary>
        /// For a single selection it runs the same checks and saving as Select &amp; Login, but
        /// then returns to a new profiles page instead of rebuilding navigation at the parent page.
        /// With no selection it goes to the profiles page when stored profiles exist. Otherwise it
        /// replaces the main page with the add-profile page.
        /// </summary>
        private async void DoneButtonClicked()
        {
            // The stored default is read before any branch, but only the single-selection branch
            // uses it.
            ConnectionProfile defaultProfile = dalConnectionProfile.GetDefaultProfile();
            if (listSelectedProfiles != null && listSelectedProfiles.Count == 1)
            {
                ConnectionProfile profile = listSelectedProfiles[0];
                if (!Util.IsURLValid(profile.WebShare))
                {
                    DisplayToast("Invalid profile, Please select profile having valid Webshare.", ToastType.Error, "Error");
                    return;
                }

                if (profile.IsAdvancedSecurity && string.IsNullOrEmpty(profile.CredentialName))
                {
                    DisplayToast("Invalid profile, Please select profile having valid Credential Name.", ToastType.Error);
                    return;
                }

                if (defaultProfile != null)
                {
                    defaultProfile.IsDefault = false;
                    dalConnectionProfile.Save(defaultProfile);
                }
                profile.IsDefault = true;
                profile.Alias = string.IsNullOrWhiteSpace(profile.Alias) ? "" : profile.Alias;
                profile.WebShare = string.IsNullOrWhiteSpace(profile.WebShare) ? "" : profile.WebShare;
                profile.DatabaseName = string.IsNullOrWhiteSpace(profile.DatabaseName) ? "" : profile.DatabaseName;
                profile.DatabaseServer = string.IsNullOrWhiteSpace(profile.DatabaseServer) ? "" : profile.DatabaseServer;
                profile.CredentialName = string.IsNullOrWhiteSpace(profile.CredentialName) ? "" : profile.CredentialName;
                talrarelSession.CurrentProfile = profile;
                dalConnectionProfile.Save(profile);
                // PopToPage, inherited from the base page, receives a new profiles page built with
                // the same parent page and theme.
                await PopToPage(new talrarelProfilesPage(parentPage, sThemeFileName, sVariationThemeName));
            }
            else if (listSelectedProfiles != null && listSelectedProfiles.Count > 1)
            {
                DisplayPopupList(listSelectedProfiles);
            }
            else if (listSelectedProfiles == null || listSelectedProfiles.Count == 0)
            {
                // The toast is shown in both cases. The stored-profile count decides whether the
                // user goes on to the list of stored profiles or to creating a first profile.
                if (dalConnectionProfile.GetAllProfiles().Count > 0)
                {
                    DisplayToast("No Profiles Selected", ToastType.Error);
                    await Navigation.PushAsync(new talrarelProfilesPage(parentPage, sThemeFileName, sVariationThemeName));
                }
                else
                {
                    DisplayToast("No Profiles Selected", ToastType.Error);
                    Xamarin.Forms.Application.Current.MainPage = new talrarelNavigationPage(null, new talrarelAddUserProfile(parentPage, sThemeFileName, sVariationThemeName), true);
                }
            }
        }

        /// <summary>
        /// Updates listSelectedProfiles when a card or its tile is touched. In multi-select mode
        /// the tap toggles this profile and its own tile only. In single-select mode the list is
        /// replaced by this profile and every card's checkbox is redrawn.
        /// </summary>
        private void SelectProfile(ConnectionProfile profile, talrarelIconTile defaultIcon)
        {
            if (talrarelConfigurations.ImportMultipleProfiles)
            {
                // Multi-select toggling needs a non-empty imported list. Contains and Remove rely
                // on ConnectionProfile's equality, and the card's lambda always passes the same
                // profile object, so a second tap finds the entry the first one added.
                if (listSelectedProfiles != null && listImportedProfile.Count > 0)
                {
                    if (listSelectedProfiles.Contains(profile))
                    {
                        listSelectedProfiles.Remove(profile);
                        defaultIcon.TileIcon = IconSet.md_Check_Box_Outline_Blank;
                        // An unticked profile is recorded in listRemoveProfile and ticking it
                        // again takes it out, so repeated toggles keep the two lists apart.
                        listRemoveProfile.Add(profile);
                    }
                    else
                    {
                        defaultIcon.TileIcon = IconSet.md_Check_Box;
                        listSelectedProfiles.Add(profile);
                        if (listRemoveProfile.Contains(profile))
                        {
                            listRemoveProfile.Remove(profile);
                        }
                    }
                }
            }
            else
            {
                // Clearing before adding keeps at most one entry. A tap on another card replaces
                // the earlier choice; tapping the same card again leaves it selected.
                if (listSelectedProfiles != null)
                {
                    if (listSelectedProfiles.Count > 0)
                        listSelectedProfiles.Clear();

                    listSelectedProfiles.Add(profile);
                }

                // In single-select mode every card's checkbox is redrawn, so only the tapped
                // profile shows as ticked. This cast assumes each child of layoutContent is a
                // talrarelCardView whose action frame holds a talrarelStackLayout, and each even
                // child of that layout is a talrarelToolbar of talrarelIconTile items; any other
                // control added there throws an InvalidCastException.
                foreach (var item in layoutContent.Children)
                {
                    talrarelStackLayout layoutSecondary = (talrarelStackLayout)((talrarelCardView)item).actionFrame.Content;
                    // controlItem counts every child of the action layout; only children at even
                    // positions (0, 2, 4, ...) are searched for icon tiles.
                    int controlItem = 0;
                    foreach (var item1 in layoutSecondary.Children)
                    {
                        if (controlItem % 2 == 0)
                        {
                            foreach (talrarelIconTile icon in ((talrarelToolbar)item1).Children)
                            {
                                // Tiles with an empty Tag are left alone; any other tile is ticked
                                // only when its Tag equals the tapped profile's key. Alias "A_B"
                                // with database "C", and alias "A" with database "B_C", both give
                                // "A_B_C_w" for WebShare "w", so both cards' tiles match.
                                if (!string.IsNullOrEmpty(icon.Tag))
                                {
                                    if (icon.Tag == profile.Alias + "_" + profile.DatabaseName + "_" + profile.WebShare)
                                    {
                                        icon.TileIcon = IconSet.md_Check_Box;
                                    }
                                    else
                                    {
                                        icon.TileIcon = IconSet.md_Check_Box_Outline_Blank;
                                    }
                                }
                            }
                        }
                        controlItem++;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the given profiles as a popup through the base page's DisplayPopup.
        /// </summary>
        private void DisplayPopupList(List<ConnectionProfile> lstConnProfile)
        {
            DisplayPopup(RenderPopupLayout(lstConnProfile));
        }

        /// <summary>
        /// Builds the popup: a rounded frame with a title row and close icon, a divider, and a
        /// scrolling list with one tappable row per profile. The frame width is the root width
        /// divided by 1.5, so portrait 768 gives 748 / 1.5, about 498.7. On screens under 350 wide
        /// it is 0.
        /// </summary>
        private talrarelFrame RenderPopupLayout(List<ConnectionProfile> lstConnProfile)
        {
            talrarelFrame frame = new talrarelFrame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = GetSettingScreensWidthRequest() / 1.5,
                CornerRadius = 10
            };
            talrarelStackLayout layoutFrame = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            frame.Content = layoutFrame;
            talrarelStackLayout layoutPopupTitle = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(30, 20, 15, 20)
            };
            layoutFrame.Children.Add(layoutPopupTitle);
            talrarelLabel popupTitle = new talrarelLabel()
            {
                Text = "Select Default Profile",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LabelType = Xamarin.Forms.Device.Idiom == TargetIdiom.Tablet ? LabelTypes.ItemTitle : LabelTypes.ItemSubTitle,
                FontAttributes = FontAttributes.None,
            };
            layoutPopupTitle.Children.Add(popupTitle);

            talrarelIcon iconClose = new talrarelIcon("FontAwesome.otf")
            {
                Icon = IconSet.md_Close,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                IconSize = Theme.talrarelStyle.Variables.FontSizes.Large,
                AccessibilityID = "acc_id_icon_close",
            };
            // The close icon only calls HideMenu; no profile is saved and the selection list is
            // kept.
            iconClose.IconClicked += (a, c) => { HideMenu(); };
            layoutPopupTitle.Children.Add(iconClose);

            talrarelBoxView boxDivider = new talrarelBoxView()
            {
                HorizontalOptions = LayoutOptions.Start,
                DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider,
                BorderThickness = 1,
                BorderColor = Color.LightGray,
            };
            layoutFrame.Children.Add(boxDivider);
            talrarelStackLayout layoutListContainer = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };
            ScrollView scrlViewContainer = new ScrollView()
            {
                Orientation = ScrollOrientation.Vertical,
                Margin = new Thickness(0, 10, 0, 20)
            };
            scrlViewContainer.Content = layoutListContainer;
            foreach (var profile in lstConnProfile)
            {
                talrarelStackLayout layoutListItem = new talrarelStackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Spacing = 5,
                    Padding = new Thickness(30, 10, 30, 10)
                };
                talrarelLabel lblAlias = new talrarelLabel()
                {
                    Text = profile.Alias,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.ScreenBackground),
                    AccessibilityID = "acc_id_lbl_profile_alias"
                };
                layoutListItem.Children.Add(lblAlias);
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                // Each row repeats the footer checks because every selected profile is listed,
                // valid or not. Only a profile passing both checks is handed to
                // SelectDefaultProfile, together with the whole list.
                tapGestureRecognizer.Tapped += (o, e) =>
                {
                    if (!Util.IsURLValid(profile.WebShare))
                    {
                        DisplayToast("Invalid profile, Please select profile having valid Webshare.", ToastType.Error, "Error");
                        return;
                    }

                    if (profile.IsAdvancedSecurity && string.IsNullOrEmpty(profile.CredentialName))
                    {
                        DisplayToast("Invalid profile, Please select profile having valid Credential Name.", ToastType.Error);
                        return;
                    }

                    SelectDefaultProfile(profile, lstConnProfile);
                };
                // The same recognizer is attached to the label and to its row, so a tap on either
                // the text or the row padding selects the profile.
                lblAlias.GestureRecognizers.Add(tapGestureRecognizer);
                layoutListItem.GestureRecognizers.Add(tapGestureRecognizer);
                layoutListContainer.Children.Add(layoutListItem);
            }
            layoutFrame.Children.Add(scrlViewContainer);
            return frame;
        }

        /// <summary>
        /// Makes the chosen profile the stored default and saves every other selected profile as
        /// non-default, so all selected profiles end up in the store. It loops over
        /// listSelectedProfiles rather than its list parameter; the popup is only opened with that
        /// same list. Unlike the single-selection path, it neither normalises blank fields nor sets
        /// talrarelSession.CurrentProfile.
        /// </summary>
        private void SelectDefaultProfile(ConnectionProfile profile, List<ConnectionProfile> lstConnProfile)
        {

            // As in the footer handlers, the old default is demoted and saved first.
            ConnectionProfile defaultProfile = dalConnectionProfile.GetDefaultProfile();
            if (defaultProfile != null)
            {
                defaultProfile.IsDefault = false;
                dalConnectionProfile.Save(defaultProfile);
            }
            profile.IsDefault = true;
            dalConnectionProfile.Save(profile);
            foreach (ConnectionProfile item in listSelectedProfiles)
            {
                // The chosen profile is skipped so that the IsDefault true saved just above is not
                // overwritten.
                if (item != profile)
                {
                    item.IsDefault = false;
                    dalConnectionProfile.Save(item);
                }
            }
            // Reads the default back from the store. If none is found, the popup stays open with
            // an error toast and no navigation happens.
            if (dalConnectionProfile.GetDefaultProfile() == null)
            {
                DisplayToast("Please select default profile", ToastType.Error);
                return;
            }
            // Closes the popup before replacing MainPage with a new navigation page rooted at the
            // parent page.
            HideMenu();
            Xamarin.Forms.Application.Current.MainPage = new talrarelNavigationPage(null, parentPage);
        }

        /// <summary>
        /// Whenever the page is left, the stored default profile becomes the session profile. If
        /// the store has no default, the session keeps whatever it held.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ConnectionProfile defaultProfile = dalConnectionProfile.GetDefaultProfile();
            if (defaultProfile != null)
                talrarelSession.CurrentProfile = defaultProfile;

            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, "Login");
        }

        #endregion Method
    }
}
