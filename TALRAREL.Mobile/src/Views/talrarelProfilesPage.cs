/*
 * Shows the stored connection profiles as a list of cards and lets the user choose the default
 * profile, edit or delete a profile, or start adding one. There is a tablet layout and a phone
 * layout. Each time the page appears, OnAppearing resets some session state and rebuilds the whole
 * layout from the profile store; the same rebuild runs after a delete. Each card's tiles and tap
 * areas call back into the page with the profile the card was built for. SetDefaultProfile saves
 * the new default, clears the login session, then walks the drawn cards by position to move the
 * default badge and check mark without a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Resources;
using TALRAREL.Mobile.BaseData;
using ConnectionProfile = TALRAREL.Mobile.Models.ConnectionProfile;

namespace TALRAREL.Mobile.Views
{    

    /// <summary>
    /// The page keeps the page it was opened from and the theme names it was given, and hands both
    /// to every page it opens, so those pages share the same caller and theme.
    /// </summary>
    internal class talrarelProfilesPage : talrarelBaseContentPage3
    {
        #region "Private Variablles"        
        /// <summary>
        /// Outer layout handed to SetContent. Each render replaces it, and on tablets RenderLayout
        /// resets its width before the rebuild.
        /// </summary>
        talrarelStackLayout layoutMain;
        /// <summary>
        /// Stack holding one card per profile. SetDefaultProfile walks its children and casts each
        /// to talrarelCardView, so only cards may be added to it.
        /// </summary>
        talrarelStackLayout layoutContent;
        /// <summary>
        /// Refers to the last card built by the render loop. On tablets RenderLayout resets its
        /// minimum width before a rebuild replaces it.
        /// </summary>
        talrarelCardView cardViewProfile;
        /// <summary>
        /// Page passed in by the caller. It becomes talrarelConfigurations.LoginPage when none is
        /// set, and it is passed to the add and edit pages.
        /// </summary>
        talrarelBaseContentPage3 parentPage;
        /// <summary>
        /// Set by a card's delete tile just before the confirmation alert, and read by
        /// DeleteIconClicked, which takes no arguments. OnAppearing clears it.
        /// </summary>
        ConnectionProfile deleteConnectionProfile=null;

        /// <summary>
        /// Each OnAppearing appends the current default profile here, when there is one.
        /// </summary>
        List<ConnectionProfile> listConnectionProfile = new List<ConnectionProfile>();
        talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();
        /// <summary>
        /// Theme file and variation names are kept so the pages pushed from here are built with the
        /// same theme.
        /// </summary>
        private string sThemeFileName = "";
        private string sVariationThemeName = ""; 
        #endregion
        #region "Public Methods"
        /// <summary>
        /// The theme names go to the base page and are also stored for the pages opened later. The
        /// menu is hidden once here; HideMenu is also the "No" callback of the delete alert.
        /// </summary>
        public talrarelProfilesPage(talrarelBaseContentPage3 sender, string themeFileName = "", string variationThemeName = "") : base(0, themeFileName, variationThemeName)
        {
            parentPage = sender;
            sThemeFileName = themeFileName;
            sVariationThemeName = variationThemeName;
            HideMenu();
            Title = FXResources.Settings_Profiles_Title;
        }

        #endregion

        #region "Private Methods "
        /// <summary>
        /// Runs on first show and again each time the user returns from a pushed page.
        /// DeleteIconClicked also calls it directly to redraw the list after a delete.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();


            // Only fills LoginPage when no page is registered yet, so an existing registration is
            // kept.
            if (talrarelConfigurations.LoginPage == null)
            {
                talrarelConfigurations.LoginPage = parentPage;
            }
            // Any profile picked for deletion earlier is forgotten, so a stale choice can't reach
            // DeleteIconClicked after the page is shown again.
            deleteConnectionProfile = null;
            talrarelConfigurations.DoImportCaldanexOneProfiles = false;
            // When the current default is not an CaldanexOne profile, the CaldanexOne login state on
            // the session is reset. This is skipped when there is no default at all.
            var defaultConnectionProfile = dalConnectionProfile.GetDefaultProfile();
            if (defaultConnectionProfile != null &&  defaultConnectionProfile.IsCaldanexOne == false)
            {
                talrarelSession.IsCaldanexOneLogin = false;
                talrarelSession.UserEmail = "";
                talrarelSession.TenantName = "";
            }

            // The layout is rebuilt from the store on every appearance, so profiles added or
            // changed on a pushed page show up when the user comes back.
            RenderLayout();

            // The default profile is read again after rendering. If there is no default, nothing
            // is added to the list.
            var connectionProfile = dalConnectionProfile.GetDefaultProfile();
            if (connectionProfile != null)
            {
                listConnectionProfile.Add(connectionProfile);
            }
        }

        void RenderLayout()
        {
            // Only tablets get the fixed-width centred layout. Every other idiom falls through to
            // the phone layout.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // On the first appearance both fields are still null, so these width updates only
                // apply to controls from an earlier render; the render below replaces both anyway.
                if(cardViewProfile != null)
					cardViewProfile.MinimumWidthRequest = GetCardViewWidth();

                if (layoutMain != null)
					layoutMain.MinimumWidthRequest = layoutMain.WidthRequest = GetSettingScreensWidthRequest();

                RenderLayoutForTablet();
            }
            else
            {
                RenderLayoutForPhone();
            }
        }

        /// <summary>
        /// Picks the width of the main tablet layout from the screen size. The screen's orientation
        /// and width band decide how much is trimmed. A width below 350 matches no branch and
        /// returns 0.
        /// </summary>
        private static double GetSettingScreensWidthRequest()
        {
            double width = 0;
            // Landscape branch. Examples: a width of 600 stays 600, 750 gives 650, 900 gives 600,
            // and 1200 gives 700.
            if (ScreenSizeHelper.ScreenWidth > ScreenSizeHelper.ScreenHeight)
            {
                if (ScreenSizeHelper.ScreenWidth >= 350 && ScreenSizeHelper.ScreenWidth < 700)
                {
                    width = ScreenSizeHelper.ScreenWidth ;
                }
                // This if is not chained to the one above, but the ranges don't overlap, so at
                // most one branch sets the width.
                if (ScreenSizeHelper.ScreenWidth >= 700 && ScreenSizeHelper.ScreenWidth < 800)
                {                  
                    width = ScreenSizeHelper.ScreenWidth - 100 ;
                }
                else if (ScreenSizeHelper.ScreenWidth >= 800 && ScreenSizeHelper.ScreenWidth < 1000)
                {                  
                    width = ScreenSizeHelper.ScreenWidth - 300;
                }               
                else if (ScreenSizeHelper.ScreenWidth >= 1000)
                {
                    width = ScreenSizeHelper.ScreenWidth - 500;
                }
            }
            else
            {
                // Portrait branch. Examples: 400 gives 380, 768 gives 748, 900 gives 800, and 1024
                // gives 824.
                if (ScreenSizeHelper.ScreenWidth >= 350 && ScreenSizeHelper.ScreenWidth < 700)
                {
                    width = ScreenSizeHelper.ScreenWidth - 20;
                }
                if (ScreenSizeHelper.ScreenWidth >= 700 && ScreenSizeHelper.ScreenWidth < 800)
                {
                    width = ScreenSizeHelper.ScreenWidth - 20;
                }               
                else if (ScreenSizeHelper.ScreenWidth >= 800 && ScreenSizeHelper.ScreenWidth < 1000)
                {
                    width = ScreenSizeHelper.ScreenWidth - 100;
                }                
                else if (ScreenSizeHelper.ScreenWidth >= 1000)
                {
                    width = ScreenSizeHelper.ScreenWidth - 200;
                }
            }
            return width;
        }        

        /// <summary>
        /// Builds the tablet screen: a centred column of fixed width holding the scrolling card
        /// list, plus a bottom toolbar with the round "Add Profile" tile.
        /// </summary>
        void RenderLayoutForTablet()
        {
            // Both the minimum width and the width come from GetSettingScreensWidthRequest, so the
            // column keeps one width and is centred on wide screens.
            layoutMain = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(5, 0, 5, 0),
                Spacing = 0,
                Margin = new Thickness(20, 20, 20, 20),
                MinimumWidthRequest = GetSettingScreensWidthRequest(),
                WidthRequest = GetSettingScreensWidthRequest()

            };

            // The card list is built before the toolbar. RenderAllProfilesForTablet also sets
            // layoutContent and cardViewProfile as it goes.
            layoutMain.Children.Add(RenderAllProfilesForTablet());

            // The toolbar is anchored to the bottom and stretches across the page; its background
            // is a theme colour string with a "30%" prefix.
            var toolbarBottom = new talrarelStackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, Margin = 0, Padding = 0, BackgroundColor = Theme.GetColor("30%" + Theme.talrarelStyle.Variables.Colors.DisabledText) };

            var tileButton = new talrarelIconTile
            {
                TileIcon = IconSet.md_Add,
                IconColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor),
                BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText),
                TextFontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 5, 0, 0),
                Text = "Add Profile",
                TileShape = Shapes.Circle,
                AccessibilityID = "acc_id_icontile_add",
            };

            tileButton.TileClicked += (a, c) => { AddProfileClicked(); };
            toolbarBottom.Children.Add(tileButton);
            // The content is replaced first, then the toolbar is added as a separate content layer
            // above it. The bottom padding on the scroll view keeps the last card clear of that
            // layer.
            SetContent(layoutMain, false);
            AddLayer(toolbarBottom, talrarelBaseContentPage3.LayerType.ContentLayer);
        }

        /// <summary>
        /// Builds one card per stored profile inside a vertical scroll view and wires every tap on
        /// a card back to this page. The default badge and the default tile carry the profile ID in
        /// Tag, which SetDefaultProfile uses to update them later.
        /// </summary>
        ScrollView RenderAllProfilesForTablet()
        {
            var scrollMain = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            
            layoutContent = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 5
            };

            // Reads every profile from the store. With no profiles the scroll view is left holding
            // an empty stack.
            var listProfiles = dalConnectionProfile.GetAllProfiles();
            // Each lambda below captures the loop variable. C# gives a foreach variable a fresh
            // copy per pass, so every card acts on its own profile.
            foreach (var profile in listProfiles)
            {
                var primaryContentsLayout = new talrarelStackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                var labelName = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Text = profile.Alias,
                    LabelType = LabelTypes.ItemTitle,
                    Margin = new Thickness(5, 2, 5, 7)
                };
                primaryContentsLayout.Children.Add(labelName);

                // The badge shows only on the default profile. Its Tag holds the profile ID, which
                // SetDefaultProfile compares to decide whether to show it.
                var badgeDefault = new talrarelBadge(false)
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Text = "Default",
                    CornerRadius = 10,
                    BoxColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor),
                    BadgeTextPadding = new Thickness(1, 1, 1, 1),
                    IsVisible = profile.IsDefault,
                    Tag = profile.ID.ToString()
                };
                // The badge is the second child after the name label, so it sits at index 1.
                // SetDefaultProfile relies on that when it looks for badges at odd positions.
                primaryContentsLayout.Children.Add(badgeDefault);

                var secondaryContentsLayout = new talrarelStackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    Margin = new Thickness(5, 2, 5, 2)
                };
                var labelWebshare = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Text = "WebShare : " + profile.WebShare,
                    LabelType = LabelTypes.ItemSubTitle,
                    Margin = new Thickness(5, 0, 5, 0)
                };
                secondaryContentsLayout.Children.Add(labelWebshare);

                // For advanced-security profiles the card shows the credential name. Otherwise it
                // shows the database name. Both label and value switch on the same flag.
                var labelDatabaseName = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Text = (profile.IsAdvancedSecurity ? "Credential Name : " : "Database Name : ") + (profile.IsAdvancedSecurity ? profile.CredentialName : profile.DatabaseName),
                    LabelType = LabelTypes.ItemSubTitle,
                    Margin = new Thickness(5, 0, 5, 0)
                };
                secondaryContentsLayout.Children.Add(labelDatabaseName);

                // The default tile's Tag holds the profile ID. The edit and delete tiles have no
                // Tag, so SetDefaultProfile can tell this tile apart from them.
                var iconTileDefault = new talrarelIconTile
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Text = "",
                    TileIcon = profile.IsDefault ? IconSet.md_Check_Box : IconSet.md_Check_Box_Outline_Blank,
                    Tag = profile.ID.ToString(),
                    AccessibilityID = "acc_id_icontile_default"
                };
                iconTileDefault.TileClicked += (a, c) => { SetDefaultProfile(profile);};


                // The edit tile is shown when debug mode is on or the profile uses manual
                // authentication. Otherwise it is hidden.
                var iconTileEdit = new talrarelIconTile
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Text = "",
                    TileIcon = IconSet.md_Edit,
                    IsVisible = talrarelConfigurations.IsDebugModeON || profile.AuthenticationMethod == AuthenticationMethods.Manual,
                    AccessibilityID = "acc_id_icontile_edit"
                };
                iconTileEdit.TileClicked += (a, c) => { EditIconClicked(profile); };

                var iconTileDelete = new talrarelIconTile
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Text = "",
                    TileIcon = IconSet.talrarel_Delete,
                    AccessibilityID = "acc_id_icontile_delete"
                };
                // The profile is kept in a field because the alert's "Yes" callback,
                // DeleteIconClicked, takes no arguments. "No" only calls HideMenu.
                iconTileDelete.TileClicked += (a, c) => {
                    deleteConnectionProfile = profile;                    
                    DisplayActionAlert("Are you sure you want to delete this profile? ", ActionAlertTypes.Warning, "Yes", DeleteIconClicked, "No", HideMenu, true); };

                // The card's minimum width comes from GetCardViewWidth. The secondary and action
                // areas share the theme's secondary background colour.
                cardViewProfile = new talrarelCardView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    PrimaryContent = primaryContentsLayout,
                    SecondaryContent = secondaryContentsLayout,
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
                // On tablets the secondary frame's bottom margin is 0; the phone layout uses 1
                // there.
                cardViewProfile.primaryFrame.Margin = new Thickness(1,1,1,0);
                cardViewProfile.actionFrame.Margin = new Thickness(1, 0, 1, 0);
                cardViewProfile.secondaryFrame.Margin = new Thickness(1, 0, 1, 0);

				// Tiles are added as default, edit, delete. SetDefaultProfile finds the default
				// tile by Tag, not by its place in this order.
				cardViewProfile.AddActionAreaItem(iconTileDefault);
				cardViewProfile.AddActionAreaItem(iconTileEdit);
				cardViewProfile.AddActionAreaItem(iconTileDelete);

				// A tap on the card sets this tile to checked first, before SetDefaultProfile runs
				// its checks on the profile.
				var tgr1 = new TapGestureRecognizer();
				tgr1.Tapped += (o, e) => {
                    iconTileDefault.TileIcon = IconSet.md_Check_Box;
                    SetDefaultProfile(profile);
				};
                cardViewProfile.GestureRecognizers.Add(tgr1);

                // Taps on the primary or secondary area of the card make it the default, just like
                // the default tile does.
                cardViewProfile.PrimaryAreaClicked += (a, c) => { SetDefaultProfile(profile); };

				cardViewProfile.SecondaryAreaClicked += (a, c) => {SetDefaultProfile(profile); };

                layoutContent.Children.Add(cardViewProfile);
            }

            scrollMain.Content = layoutContent;
            //Add Padding from bottom so that the last set of control will be visible for scrollable profile view
            scrollMain.Padding = new Thickness( 0, 0, 0, Util.GetDefaultIconTileHeight() + 5 );
            return scrollMain;
        }

        /// <summary>
        /// Get Profile Card width
        /// </summary>
        /// <returns></returns>
        private double GetCardViewWidth()
        {
            // Picks the profile card width from the screen width alone. Examples: 600 gives 550,
            // 750 gives 500, 900 gives 400, 1000 gives 500 (the bound is inclusive), and 1200
            // gives 400. Widths below 350 fall to the else and get a fixed 350.
            double width = 0;
            if (ScreenSizeHelper.ScreenWidth >= 350 && ScreenSizeHelper.ScreenWidth < 700)
            {
                width = ScreenSizeHelper.ScreenWidth - 50;
            }
            else if (ScreenSizeHelper.ScreenWidth >= 700 && ScreenSizeHelper.ScreenWidth < 800)
            {
                width = ScreenSizeHelper.ScreenWidth - 250;
            }
            else if (ScreenSizeHelper.ScreenWidth >= 800 && ScreenSizeHelper.ScreenWidth <= 1000)
            {
                width = ScreenSizeHelper.ScreenWidth - 500;
            }
            else if (ScreenSizeHelper.ScreenWidth > 1000)
            {
                width = ScreenSizeHelper.ScreenWidth - 800;
            }
            else
            {
                width = 350;
            }
            return width;
        }        

        /// <summary>
        /// Builds the phone screen: a column that fills the page with the scrolling card list, plus
        /// the same bottom "Add Profile" toolbar as the tablet layout.
        /// </summary>
        void RenderLayoutForPhone()
        {
            layoutMain = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 0),
                Spacing = 0,
                Margin = new Thickness(0, 10, 0, 0)

            };

            layoutMain.Children.Add(RenderAllProfilesForPhone());

            var toolbarBottom = new talrarelStackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, Margin = 0, Padding = 0, BackgroundColor = Theme.GetColor("30%" + Theme.talrarelStyle.Variables.Colors.DisabledText) };

            var tileButton = new talrarelIconTile
            {
                TileIcon = IconSet.md_Add,
                IconColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor),
                BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.BaseText),
                TextFontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 5, 0, 0),
                Text = "Add Profile",
                TileShape = Shapes.Circle
            };
            tileButton.TileClicked += (a, c) => { AddProfileClicked(); };
            toolbarBottom.Children.Add(tileButton);
            SetContent(layoutMain, false);
            AddLayer(toolbarBottom, talrarelBaseContentPage3.LayerType.ContentLayer);
        }

        /// <summary>
        /// Builds the phone cards the same way as the tablet list, with these differences: no
        /// accessibility IDs, no badge corner radius and no card width. A tap on the card calls
        /// SetDefaultProfile without presetting the check icon.
        /// </summary>
        ScrollView RenderAllProfilesForPhone()
        {
            var scrollMain = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            
            layoutContent = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5
            };

            var listProfiles = dalConnectionProfile.GetAllProfiles();
            foreach (var profile in listProfiles)
            {
                var primaryContentsLayout = new talrarelStackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                var labelName = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Text = profile.Alias,
                    LabelType = LabelTypes.ItemTitle,
                    Margin = new Thickness(5, 2, 5, 7)
                };
                primaryContentsLayout.Children.Add(labelName);

                // As on tablets, the badge is the second child of the primary layout and its Tag
                // holds the profile ID; SetDefaultProfile depends on both.
                var badgeDefault = new talrarelBadge(false)
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Text = "Default",
                    BoxColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor),
                    BadgeTextPadding = new Thickness(1, 1, 1, 1),
                    IsVisible = profile.IsDefault,
                    Tag = profile.ID.ToString()
                };
                primaryContentsLayout.Children.Add(badgeDefault);

                var secondaryContentsLayout = new talrarelStackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    Margin = new Thickness(5, 2, 5, 2)
                };
                var labelWebshare = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Text = "WebShare : " + profile.WebShare,
                    LabelType = LabelTypes.ItemSubTitle,
                    Margin = new Thickness(5, 0, 5, 0)
                };
                secondaryContentsLayout.Children.Add(labelWebshare);

                var labelDatabaseName = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Text = (profile.IsAdvancedSecurity ? "Credential Name : " : "Database Name : ") + (profile.IsAdvancedSecurity ? profile.CredentialName : profile.DatabaseName),
                    LabelType = LabelTypes.ItemSubTitle,
                    Margin = new Thickness(5, 0, 5, 0)
                };
                secondaryContentsLayout.Children.Add(labelDatabaseName);

                // Only this tile gets a Tag, which SetDefaultProfile uses to find it among the
                // action tiles.
                var iconTileDefault = new talrarelIconTile
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Text = "",
                    TileIcon = profile.IsDefault ?  IconSet.md_Check_Box : IconSet.md_Check_Box_Outline_Blank,
                    Tag = profile.ID.ToString()
                };
                iconTileDefault.TileClicked += (a, c) => { SetDefaultProfile(profile); };

                var iconTileEdit = new talrarelIconTile
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Text = "",
                    TileIcon = IconSet.md_Edit,
                    IsVisible = talrarelConfigurations.IsDebugModeON || profile.AuthenticationMethod == AuthenticationMethods.Manual,
                };
                iconTileEdit.TileClicked += (a, c) => { EditIconClicked(profile); };

                var iconTileDelete = new talrarelIconTile
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Text = "",
                    TileIcon = IconSet.talrarel_Delete,
                };
                // The chosen profile is held in deleteConnectionProfile until the user answers the
                // alert; "Yes" runs DeleteIconClicked.
                iconTileDelete.TileClicked += (a, c) =>
                {
                    deleteConnectionProfile = profile;
                    DisplayActionAlert("Are you sure you want to delete this profile? ", ActionAlertTypes.Warning, "Yes", DeleteIconClicked, "No", HideMenu, true);
                };

                cardViewProfile = new talrarelCardView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    PrimaryContent = primaryContentsLayout,
                    SecondaryContent = secondaryContentsLayout,
                    ExpandToggleText = "",
                    SecondaryAreaBackgroundColor = Theme.GetColor(Theme.talrarelStyle.CardView.DefaultValues.SecondaryAreaBackgroundColor),
                    ActionAreaBackgroundColor = Theme.GetColor(Theme.talrarelStyle.CardView.DefaultValues.SecondaryAreaBackgroundColor),
                    PrimaryAreaBackgroundColor = Theme.GetColor(Theme.talrarelStyle.CardView.DefaultValues.PrimaryAreaBackgroundColor),
                    BorderColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText),
                    BorderThickness = 1,
                    CornerRadius = 0,
                    HasShadow = false,
                };
                cardViewProfile.primaryFrame.Margin = new Thickness(1, 1, 1, 0);
                cardViewProfile.actionFrame.Margin = new Thickness(1, 0, 1, 0);
                // On phones the secondary frame keeps a 1-unit bottom margin.
                cardViewProfile.secondaryFrame.Margin = new Thickness(1, 0, 1, 1);
                cardViewProfile.AddActionAreaItem(iconTileDefault);
                cardViewProfile.AddActionAreaItem(iconTileEdit);
                cardViewProfile.AddActionAreaItem(iconTileDelete);

                layoutContent.Children.Add(cardViewProfile);

				// The card is added to layoutContent before its taps are wired. SetDefaultProfile
				// then finds it among the layout's children.
				var tgr = new TapGestureRecognizer();
				tgr.Tapped += (o, e) => {
					SetDefaultProfile(profile);
				};
                cardViewProfile.GestureRecognizers.Add(tgr);

                cardViewProfile.PrimaryAreaClicked += (a, c) => { SetDefaultProfile(profile); };
                cardViewProfile.SecondaryAreaClicked += (a, c) => { SetDefaultProfile(profile); };
            }

            scrollMain.Content = layoutContent;
            //Add Padding from bottom so that the last set of control will be visible for scrollable profile view
            scrollMain.Padding = new Thickness(0, 0,0, Util.GetDefaultIconTileHeight() + 5);
            return scrollMain;
        }

        /// <summary>
        /// Opens the profile editor directly when manual setup is the only setup method enabled. In
        /// every other combination it opens talrarelAddUserProfile.
        /// </summary>
        private async void AddProfileClicked()
        {
            if (talrarelConfigurations.IsManualSetupEnabled && !talrarelConfigurations.IsCaldanexOneSetupEnabled && !talrarelConfigurations.IsCafeSetupEnabled && !talrarelConfigurations.IsQRCodeSetupEnabled)
            {
                // A null profile asks talrarelAddEditProfile for a new profile rather than an
                // edit.
                await Navigation.PushAsync(new talrarelAddEditProfile(parentPage, null, sThemeFileName, sVariationThemeName));

            }
            else
            {
                await Navigation.PushAsync(new talrarelAddUserProfile(parentPage, sThemeFileName, sVariationThemeName));
            }

        }

        /// <summary>
        /// Runs when the user confirms the delete alert. It removes the profile picked by the
        /// delete tile, then either redraws the list or, if no profile is left, moves straight to
        /// adding one.
        /// </summary>
        private void DeleteIconClicked()
        {            
            // Deletes whatever deleteConnectionProfile holds at this moment, as set by the delete
            // tile's click.
            dalConnectionProfile.Delete(deleteConnectionProfile);
            dalConnectionProfile.CleanSettings();
            var listProfiles = dalConnectionProfile.GetAllProfiles();
           
            // While profiles remain, OnAppearing redraws the list from the store and clears
            // deleteConnectionProfile.
            if (listProfiles.Count > 0)
            {
                OnAppearing();
            }
            else
            {
                // Uses the same setup-method rule as AddProfileClicked to choose the page.
                if (talrarelConfigurations.IsManualSetupEnabled && !talrarelConfigurations.IsCaldanexOneSetupEnabled && !talrarelConfigurations.IsCafeSetupEnabled && !talrarelConfigurations.IsQRCodeSetupEnabled)
                {
                    // The application's root page is replaced rather than pushed onto this page's
                    // stack.
                    Application.Current.MainPage = new talrarelNavigationPage(null, new talrarelAddEditProfile(parentPage, null, sThemeFileName, sVariationThemeName));
                }
                else
                {
                    Application.Current.MainPage = new talrarelNavigationPage(null, new talrarelAddUserProfile(parentPage, sThemeFileName, sVariationThemeName));
                }
            }
        }

        /// <summary>
        /// Opens the editor for the given profile. The profile's IsDefault flag is brought in line
        /// with the store before it is handed over.
        /// </summary>
        private void EditIconClicked(ConnectionProfile connProfile)
        {
            // A non-default profile is marked non-default before it is handed to the editor. When
            // no default profile exists, the profile is also marked non-default.
            if (dalConnectionProfile.GetDefaultProfile()?.ID != connProfile.ID)
            {
                connProfile.IsDefault = false;
            }
            // The push is not awaited, so this method returns before the navigation finishes.
            Navigation.PushAsync(new talrarelAddEditProfile(parentPage, connProfile, sThemeFileName, sVariationThemeName));
        }

        /// <summary>
        /// Makes the given profile the default after checking it. The method checks the WebShare
        /// URL and, for advanced security, the credential name. It saves the flag change for the
        /// old and new default, clears the login session, sets the current profile, and then
        /// updates the badges and check tiles already on screen.
        /// </summary>
        private void SetDefaultProfile(ConnectionProfile profile)
        {
            // A profile whose WebShare is not a valid URL is rejected with an error toast. Nothing
            // is saved and the session is left as it was.
            if(!Util.IsURLValid(profile.WebShare))
            {
                DisplayToast("Invalid profile, Please select profile having valid Webshare.", ToastType.Error, "Error");
                return;
            }
            // Advanced-security profiles also need a credential name. An empty or null one stops
            // the change the same way.
            if (profile.IsAdvancedSecurity && string.IsNullOrEmpty(profile.CredentialName))
            {
                DisplayToast("Invalid profile, Please select profile having valid Credential Name.", ToastType.Error, "");
                return;
            }
            // The old default is cleared and saved before the new one is marked. If the same
            // profile is picked again, it is saved as non-default and then saved again as default.
            var oldDefaultConnectionProfile = dalConnectionProfile.GetDefaultProfile();
            if (oldDefaultConnectionProfile != null)
            {
                oldDefaultConnectionProfile.IsDefault = false;
                dalConnectionProfile.Save(oldDefaultConnectionProfile, true);
            }
            profile.IsDefault = true;
            dalConnectionProfile.Save(profile, true);

            //logout frm app
            talrarelLoginPage.ClearSession();
            // The session is cleared first, so the newly chosen profile is the only state it
            // carries afterwards.
            talrarelSession.CurrentProfile = profile;
           
            // The cards are updated only when there was a previous default with a different ID.
            // With no previous default, or the same profile picked again, the drawn cards are left
            // as they are.
            if (oldDefaultConnectionProfile != null && oldDefaultConnectionProfile.ID != profile.ID)
            {
                // Every child of layoutContent is cast to talrarelCardView, so anything else added
                // to that layout would throw here.
                foreach (talrarelCardView card in layoutContent.Children)
                {
                    // The counter tracks each child's position inside one stack layout, so it
                    // starts again at 0 for every card.
                    int cntr = 0;
                    // The card's primary frame content is cast to a stack layout, and each child
                    // of it is cast to a stack layout below, so this walk depends on that nesting.
                    var stckPrimaryContent = (talrarelStackLayout)card.primaryFrame.Content;
                    foreach (var ctrl in stckPrimaryContent.Children)
                    {
                        // Reset per inner layout, so index 1 is the badge in each
                        // primaryContentsLayout: the name label is at 0 and the badge at 1.
                        cntr = 0;
                        foreach (var lblControl in ((talrarelStackLayout)ctrl).Children)
                        {
                            if (cntr % 2 != 0) //Label with odd number is badge default control
                            {
                                var badge = ((talrarelBadge)lblControl);
                                // Only badges with a Tag take part; each one is shown when its Tag
                                // matches the new default's ID and hidden otherwise.
                                if (!string.IsNullOrEmpty(badge.Tag))
                                {
                                    if (badge.Tag == profile.ID.ToString())
                                    {
                                        badge.IsVisible = true;
                                    }
                                    else
                                    {
                                        badge.IsVisible = false;
                                    }
                                }
                            }
                            cntr++;
                        }
                    }
                    // The action frame's content holds the default, edit and delete tiles that
                    // were added through AddActionAreaItem.
                    var stckSecondaryContent = (talrarelStackLayout)card.actionFrame.Content;
                    cntr = 0;
                    // The action area is walked by position, and only even-indexed toolbars are
                    // searched for the default tile. Every tile inside is cast to
                    // talrarelIconTile. Only the default tile carries a Tag, so the edit and
                    // delete tiles are skipped by the Tag check below.
                    foreach (var ctrl in stckSecondaryContent.Children)
                    {
                        if (cntr % 2 == 0) //Tiles with even number is for radio default control
                        {
                            foreach (var lblControl in ((talrarelToolbar)ctrl).Children)
                            {
                                // A child that is not a talrarelIconTile would make this cast
                                // throw.
                                var iconDefault = ((talrarelIconTile)lblControl);
                                if (!string.IsNullOrEmpty(iconDefault.Tag))
                                {
                                    // A matching Tag gets the checked icon and every other tagged
                                    // tile gets the empty box. In the end only the new default
                                    // shows as checked among the updated cards.
                                    if (iconDefault.Tag == profile.ID.ToString())
                                    {
                                        iconDefault.TileIcon = IconSet.md_Check_Box;
                                    }
                                    else
                                    {
                                        iconDefault.TileIcon = IconSet.md_Check_Box_Outline_Blank;
                                    }
                                }
                            }
                        }
                        cntr++;
                    }
                }
            }
        }
        #endregion
    }
}
