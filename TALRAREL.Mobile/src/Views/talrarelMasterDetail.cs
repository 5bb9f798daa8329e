/*
 * Builds the app's side-drawer shell. The drawer (Master) stacks a custom header section, a tab
 * bar of menu sets, a scrolling menu and a bottom button bar, all styled from the theme when
 * theming is on. Callers register menu sets with AddMenuSet. Loading a set puts its menu in the
 * scroll view, opens a fresh instance of its home page as Detail and subscribes to its item
 * clicks. A menu item click wraps the chosen page in a navigation page and hands it to LoadDetail,
 * which swaps the Detail and highlights the matching menu item. The current menu set, held in
 * menuStack, is the state all these steps share.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.BaseApp;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Main MasterDetail page that comes with default implementation of MenuStack.
    /// Also have exposed the property which can be used to add menu on side bar.
    /// </summary>
    public class talrarelMasterDetail : MasterDetailPage
    {
        public talrarelMasterDetail()
        {
            // The drawer page is created first because the theme block below writes the master
            // background color to it as well as to the stack.
            masterPage = new ContentPage();
            menuView.VerticalOptions = LayoutOptions.FillAndExpand;
            menuView.HorizontalOptions = LayoutOptions.FillAndExpand;
            menuSetTab.VerticalOptions = LayoutOptions.Start;
            CustomSection.Padding = new Thickness(0, 25, 0, 0);
            // The child order fixes the drawer's vertical layout: header section, menu-set tabs,
            // the scrolling menu (which expands to fill the remaining height), then the bottom
            // bar.
            mainContent = new talrarelStackLayout()
            {
                Spacing = 0,
                Children = { CustomSection, menuSetTab, menuView, bottombuttonsbar }
            };
            
            // Each theme value below is applied only when its string is non-blank, so a blank
            // entry leaves the control's own default in place. Numeric entries go through
            // int.Parse or double.Parse and throw FormatException when the string is not a number.
            if (talrarelConfigurations.ApplyTheme)
            {
                // The theme is set before any Theme.talrarelStyle value is read below.
                Theme.SetTheme(0, "");
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedBackgroundColor))
                {
                    menuSetTab.SelectedBackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconSize))
                {
                    menuSetTab.IconSize = int.Parse(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconSize);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconColor))
                {
                    menuSetTab.IconColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconBackgroundColor))
                {
                    menuSetTab.IconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconShape))
                {
                    menuSetTab.IconShape = Util.GetShape(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconShape);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconColor))
                {
                    menuSetTab.SelectedIconColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconBackgroundColor))
                {
                    menuSetTab.SelectedIconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.BottomBar.BackgroundColor))
                {
                    bottombuttonsbar.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.BottomBar.BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.BottomBar.Padding))
                {
                    bottombuttonsbar.Padding = Util.GetThickness(Theme.talrarelStyle.MasterDetailPage.BottomBar.Padding);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.BottomBar.Spacing))
                {
                    bottombuttonsbar.Spacing = double.Parse(Theme.talrarelStyle.MasterDetailPage.BottomBar.Spacing);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.BottomBar.IconSize))
                {
                    bottombuttonsbar.IconSize = int.Parse(Theme.talrarelStyle.MasterDetailPage.BottomBar.IconSize);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.BottomBar.IconColor))
                {
                    bottombuttonsbar.IconColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.BottomBar.IconColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.BottomBar.IconBackgroundColor))
                {
                    bottombuttonsbar.IconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.BottomBar.IconBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.BottomBar.IconShape))
                {
                    bottombuttonsbar.IconShape = Util.GetShape(Theme.talrarelStyle.MasterDetailPage.BottomBar.IconShape);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.DefaultValues.MasterBackgroundColor))
                {
                    // The same color goes on both the stack and the drawer page, so the whole
                    // drawer shares one background.
                    mainContent.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.DefaultValues.MasterBackgroundColor);
                    masterPage.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.DefaultValues.MasterBackgroundColor);
                }

            }
            masterPage.Content = mainContent;
            // Xamarin.Forms requires the Master page of a MasterDetailPage to have a Title and
            // throws when it is missing, so the title is set before Master is assigned.
            masterPage.Title = "Menu";

            this.Master = masterPage;
        }

        /// <summary>
        /// Registered menu sets are keyed by the short type name of each set's home page.
        /// Dictionary.Add throws ArgumentException when two sets use home pages with the same type
        /// name, even if they come from different namespaces.
        /// </summary>
        Dictionary<string, talrarelMenuSet> MenuSets = new Dictionary<string, talrarelMenuSet>();
        public string MenuAssemblyName { get; set; }
        public double DrawerWidth { get; set; }
        talrarelStackLayout mainContent;
        ContentPage masterPage;
        public talrarelStackLayout CustomSection = new talrarelStackLayout();
        ScrollView menuView = new ScrollView();
        talrarelMenuSet menuStack;
        talrarelTabBar menuSetTab = new talrarelTabBar();
        talrarelToolbar bottombuttonsbar = new talrarelToolbar { HorizontalOptions = LayoutOptions.FillAndExpand };
        /// <summary>
        /// The menu set currently shown in the drawer. The getter creates an empty set on first
        /// read, but only the setter places a set into the scroll view, so a set created by the
        /// getter is not displayed until it is assigned back.
        /// </summary>
        public talrarelMenuSet Menu
        {
            get
            {
                if (menuStack == null)
                {
                    menuStack = new talrarelMenuSet();
                }
                return menuStack;
            }
            set
            {
                menuStack = value;
                menuView.Content = menuStack;
            }
        }

        /// <summary>
        /// Registers a menu set whose home page is HomePageType, adds its tab to the menu-set bar,
        /// and loads the set at once when defaultMenuset is true. HomePageType needs a
        /// parameterless constructor and must derive from talrarelBaseContentPage, because
        /// LoadMenuSet creates it with Activator.CreateInstance and casts the result.
        /// </summary>
        public void AddMenuSet<HomePageType>(string MenuSetName, IconSet HomePageIcon, talrarelMenuSet menu, bool defaultMenuset = false)
        {
            menu.MenuHome = typeof(HomePageType);
            menu.MenuIcon = HomePageIcon;
            menu.MenuName = MenuSetName;

            talrarelTabBar.TabBarItem tb = new talrarelTabBar.TabBarItem(defaultMenuset)
            {
                Icon = HomePageIcon
            };

            // Tapping the tab reloads the whole set: its menu, a new home page instance and the
            // highlight.
            tb.SwitchTabs += (a, c) =>
            {
                LoadMenuSet(menu);
            };

            // Each tab item is themed with the same group-bar values as the bar itself, plus its
            // own background and padding.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.BackgroundColor))
                {
                    tb.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconSize))
                {
                    tb.IconSize = int.Parse(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconSize);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconColor))
                {
                    tb.IconColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconShape))
                {
                    tb.IconShape = Util.GetShape(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconShape);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconBackgroundColor))
                {
                    tb.IconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.IconBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconColor))
                {
                    tb.SelectedIconColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconBackgroundColor))
                {
                    tb.SelectedIconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedIconBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedBackgroundColor))
                {
                    tb.SelectedBackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.SelectedBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.Padding))
                {
                    tb.Padding = Util.GetThickness(Theme.talrarelStyle.MasterDetailPage.MenuSet.MenusetGroupBar.Padding);
                }
            }

            menuSetTab.AddTabBarItem(tb);
            MenuSets.Add(menu.MenuHome.Name, menu);

            // Loading here sets Detail, which LoadDetail needs on Android, so at least one set is
            // normally registered as the default.
            if (defaultMenuset)
            {
                LoadMenuSet(menu);
            }
            // The menu-set bar is shown only when there is a choice. After the first call Count is
            // 1 and the bar stays hidden; after the second call Count is 2 and it appears.
            menuSetTab.IsVisible = MenuSets.Count > 1 ? true : false;
        }

        /// <summary>
        /// Raised with Page set to null and the button's name as LinkName.
        /// </summary>
        public event EventHandler<ToolbarItemClickedEventArgs> OnBottomBarButtonClicked;

        public void AddBottomBarButton(string buttonName, IconSet buttonIcon, talrarelIconTile.TextPositions textPosition = talrarelIconTile.TextPositions.DoNotShow)
        {
            bottombuttonsbar.AddLink(buttonName, buttonIcon, textPosition);

            // Each call adds its own handler to the toolbar's shared click event, and each handler
            // raises OnBottomBarButtonClicked only for its own name. Two buttons added with the
            // same name therefore raise it twice per click.
            bottombuttonsbar.OnToolbarLinkClicked += (o, e) =>
            {
                if (OnBottomBarButtonClicked != null && e.LinkName == buttonName)
                    OnBottomBarButtonClicked(this, new ToolbarItemClickedEventArgs() { Page = null, LinkName = buttonName });
            };
        }

        /// <summary>
        /// Shows PageInstance as the detail and closes the drawer. On Android, Detail must already
        /// be set and hold at least one page, as it does after LoadMenuSet; otherwise reading
        /// NavigationStack[0] fails.
        /// </summary>
        public void LoadDetail(NavigationPage PageInstance)
        {
            IsPresented = false;
            if (Device.RuntimePlatform == Device.Android)
            {
                var oldPage = Detail.Navigation.NavigationStack[0];
                if (oldPage != null)
                {
                    // On Android the existing Detail is kept. The new page goes under the current
                    // root, and the pop to root, run on the main thread, then leaves it as the
                    // only page instead of Detail being replaced.
                    Detail.Navigation.InsertPageBefore(PageInstance, oldPage);
                    Device.BeginInvokeOnMainThread(async () => await Detail.Navigation.PopToRootAsync());
                }
            }
            else
            {
                Detail = PageInstance;
            }

            // Highlights by the type of the new stack's root page, which is the content page the
            // navigation page was built around.
            if (PageInstance.Navigation.NavigationStack.Count > 0)
                SetSelectedMenuItemBackground(PageInstance.Navigation.NavigationStack[0].GetType());
        }

        /// <summary>
        /// Makes menu the current set, and the Menu setter puts it into the scroll view. It then
        /// shows a new instance of the set's home page as Detail, with the navigation bar hidden on
        /// Android and shown elsewhere, and the menu icon on.
        /// </summary>
        private void LoadMenuSet(talrarelMenuSet menu)
        {
            Menu = menu;

            if (menu.MenuHome != null)
            {
                if (Device.RuntimePlatform == Device.Android)
                    Detail = new talrarelNavigationPage(this, (talrarelBaseContentPage)Activator.CreateInstance(menu.MenuHome), false, true);
                else
                    Detail = new talrarelNavigationPage(this, (talrarelBaseContentPage)Activator.CreateInstance(menu.MenuHome), true, true);
                SetSelectedMenuItemBackground(menu.MenuHome);
            }

            // Removing before adding keeps one subscription from this class when the same set is
            // loaded again, for example by tapping its tab twice. Without it, each reload would
            // add another handler and one click would load the detail several times.
            Menu.OnMenuItemClicked -= Menu_OnMenuItemClicked;
            Menu.OnMenuItemClicked += Menu_OnMenuItemClicked;
        }

        /// <summary>
        /// Each click builds a new navigation page around the page carried in the event args. The
        /// navigation bar follows the same Android/other split as LoadMenuSet.
        /// </summary>
        private void Menu_OnMenuItemClicked(object o, MenuItemSelectedEventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
                LoadDetail(new talrarelNavigationPage(this, e.Page, false, true));
            else
                LoadDetail(new talrarelNavigationPage(this, e.Page, true, true));
        }

        /// <summary>
        /// Walks every item of the current set and compares its MenuPage with page by exact type,
        /// so a page of a derived type does not match. Matching items get the SelectedItem
        /// background and the StatusIconColor on their highlighter. Every other item gets a
        /// transparent background and, under theming, a highlighter in the SelectedItem color. If
        /// several items share the type, all of them are highlighted.
        /// </summary>
        private void SetSelectedMenuItemBackground(Type page)
        {
            for (int Count = 0; Count < Menu.MenuItems.Count; Count++)
            {
                if (Menu.MenuItems[Count].MenuPage == page)
                {
                    if (talrarelConfigurations.ApplyTheme)
                    {
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.SelectedItem))
                        {
                            Menu.MenuItems[Count].BackgroundColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.SelectedItem);
                        }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.StatusIconColor))
                        {
                            Menu.MenuItems[Count].MenuVerticalHighlighter.BorderColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.StatusIconColor);
                        }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.StatusIconColor))
                        {
                            Menu.MenuItems[Count].MenuVerticalHighlighter.Color = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.StatusIconColor);
                        }
                    }
                }
                else
                {
                    // Transparent is set even without theming, so deselecting always clears the
                    // background.
                    Menu.MenuItems[Count].BackgroundColor = Color.Transparent;
                    if (talrarelConfigurations.ApplyTheme && !string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.SelectedItem))
                    {
                        Menu.MenuItems[Count].MenuVerticalHighlighter.BorderColor = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.SelectedItem);
                    }
                    if (talrarelConfigurations.ApplyTheme && !string.IsNullOrWhiteSpace(Theme.talrarelStyle.MasterDetailPage.MenuSet.SelectedItem))
                    {
                        Menu.MenuItems[Count].MenuVerticalHighlighter.Color = Theme.GetColor(Theme.talrarelStyle.MasterDetailPage.MenuSet.SelectedItem);
                    }
                }
            }
        }
    }
}
