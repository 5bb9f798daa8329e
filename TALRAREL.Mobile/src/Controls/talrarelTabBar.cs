/*
 * Keeps its tabs twice: in a private list, which the bar's setters and the selection handler walk,
 * and as children of the horizontal stack, which shows them. Bar-level icon settings live in
 * fields; setting one pushes it to every existing tab, and AddTabBarItem copies all of them onto
 * each new tab. Each TabBarItem holds a plain and a selected set of colours, and ApplyColors
 * writes one set to the view and icon whenever a colour or IsSelected changes. The handler
 * attached in AddTabBarItem is what turns one tab's SwitchTabs into a single selection.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// A row of icon tabs of which one is selected at a time; tapping a tab selects it and raises
    /// its SwitchTabs event.
    /// </summary>
    public class talrarelTabBar : talrarelStackLayout
    {
        /// <summary>
        /// One tab: an icon whose colours and background follow its selected state.
        /// </summary>
        public class TabBarItem : ContentView
        {
            #region Variables
            /// <summary>
            /// Each colour has a plain field and a selected field. The hiding BackgroundColor
            /// property writes only into backgroundColor; only ApplyColors writes the view's real
            /// background.
            /// </summary>
            private talrarelIcon iconTab;
            private bool isSelected;
            private Color backgroundColor = Color.Transparent;
            private Color iconColor = Color.Default;
            private Color iconBackgroundColor = Color.Transparent;
            private Color selectedBackgroundColor = Color.Transparent;
            private Color selectedIconColor = Color.Default;
            private Color selectedIconBackgroundColor = Color.Transparent;
            #endregion

            #region Events
            public event EventHandler SwitchTabs;
            #endregion

            #region Constructor
            /// <summary>
            /// isDefault sets the starting selection, and the bar never checks it, so two tabs
            /// built with true both show as selected until a tab is tapped.
            /// </summary>
            public TabBarItem(bool isDefault)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand;
                iconTab = new talrarelIcon("FontAwesome.otf")
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                iconTab.IconClicked += (o, e) =>
                {
                    SwitchTabs?.Invoke(this, e);
                };
                Content = iconTab;
                // This is set last because ApplyColors reads iconTab, which must already exist.
                IsSelected = isDefault;
            }
            #endregion

            #region Public Properties
            public IconSet Icon
            {
                get { return iconTab.Icon; }
                set { iconTab.Icon = value; }
            }

            /// <summary>
            /// The tab exposes an int although the icon holds a double; reading truncates, so 20.7
            /// set directly on the icon reads back as 20.
            /// </summary>
            public int IconSize
            {
                get { return (int)iconTab.IconSize; }
                set { iconTab.IconSize = value; }
            }

            public Shapes IconShape
            {
                get { return iconTab.IconShape; }
                set { iconTab.IconShape = value; }
            }

            /// <summary>
            /// Internal, so outside this assembly the selection changes only through the bar's tap
            /// handler.
            /// </summary>
            internal bool IsSelected
            {
                get
                {
                    return isSelected;
                }
                set
                {
                    isSelected = value;
                    ApplyColors();
                }
            }

            /// <summary>
            /// Hides the base property with new, so a set through a TabBarItem only stores the
            /// plain colour and ApplyColors decides what is shown. A set through a ContentView
            /// reference writes the real background directly, and the next ApplyColors overwrites
            /// it.
            /// </summary>
            public new Color BackgroundColor
            {
                get { return backgroundColor; }
                set { backgroundColor = value; ApplyColors(); }
            }

            public Color IconColor
            {
                get { return iconColor; }
                set { iconColor = value; ApplyColors(); }
            }

            public Color IconBackgroundColor
            {
                get { return iconBackgroundColor; }
                set { iconBackgroundColor = value; ApplyColors(); }
            }

            public Color SelectedBackgroundColor
            {
                get { return selectedBackgroundColor; }
                set { selectedBackgroundColor = value; ApplyColors(); }
            }

            public Color SelectedIconColor
            {
                get { return selectedIconColor; }
                set { selectedIconColor = value; ApplyColors(); }
            }

            public Color SelectedIconBackgroundColor
            {
                get { return selectedIconBackgroundColor; }
                set { selectedIconBackgroundColor = value; ApplyColors(); }
            }
            #endregion

            #region Private Functions
            /// <summary>
            /// Each colour comes from the pair chosen by isSelected. With the bar's defaults both
            /// backgrounds are Transparent, so a selected tab differs from the others only once
            /// their colours are set differently.
            /// </summary>
            private void ApplyColors()
            {
                base.BackgroundColor = isSelected ? selectedBackgroundColor : backgroundColor;
                iconTab.IconColor = isSelected ? selectedIconColor : iconColor;
                iconTab.IconBackgroundColor = isSelected ? selectedIconBackgroundColor : iconBackgroundColor;
            }
            #endregion
        }

        #region Variables
        /// <summary>
        /// Tabs are listed in the order they were added, the same order as the stack's children.
        /// </summary>
        private List<TabBarItem> tabBarItems = new List<TabBarItem>();
        private Color selectedBackgroundColor = Color.Transparent;
        private Color iconColor = Color.Default;
        private Color iconBackgroundColor = Color.Transparent;
        private Color selectedIconColor = Color.Default;
        private Color selectedIconBackgroundColor = Color.Transparent;
        /// <summary>
        /// 24 until it is set; AddTabBarItem copies it, so new tabs start at this size.
        /// </summary>
        private int iconSize = 24;
        /// <summary>
        /// Until it is set, this holds the zero value of Shapes, and AddTabBarItem still copies it
        /// onto each tab, replacing whatever shape the tab's icon had.
        /// </summary>
        private Shapes iconShape;
        #endregion

        #region Constructor
        public talrarelTabBar() : base()
        {
            Orientation = StackOrientation.Horizontal;
            Spacing = 0;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The bar's icon settings are given to every tab, including tabs added later.
        /// </summary>
        public Color SelectedBackgroundColor
        {
            get { return selectedBackgroundColor; }
            set { selectedBackgroundColor = value; tabBarItems.ForEach(t => t.SelectedBackgroundColor = value); }
        }

        public Color IconColor
        {
            get { return iconColor; }
            set { iconColor = value; tabBarItems.ForEach(t => t.IconColor = value); }
        }

        public Color IconBackgroundColor
        {
            get { return iconBackgroundColor; }
            set { iconBackgroundColor = value; tabBarItems.ForEach(t => t.IconBackgroundColor = value); }
        }

        public Color SelectedIconColor
        {
            get { return selectedIconColor; }
            set { selectedIconColor = value; tabBarItems.ForEach(t => t.SelectedIconColor = value); }
        }

        public Color SelectedIconBackgroundColor
        {
            get { return selectedIconBackgroundColor; }
            set { selectedIconBackgroundColor = value; tabBarItems.ForEach(t => t.SelectedIconBackgroundColor = value); }
        }

        public int IconSize
        {
            get { return iconSize; }
            set { iconSize = value; tabBarItems.ForEach(t => t.IconSize = value); }
        }

        public Shapes IconShape
        {
            get { return iconShape; }
            set { iconShape = value; tabBarItems.ForEach(t => t.IconShape = value); }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Every bar-level setting is copied before the tab joins the list. The tab's plain
        /// BackgroundColor is not among them, because the bar has no such setting, so it stays
        /// whatever the tab already had.
        /// </summary>
        public void AddTabBarItem(TabBarItem tabBarItem)
        {
            tabBarItem.SelectedBackgroundColor = selectedBackgroundColor;
            tabBarItem.IconColor = iconColor;
            tabBarItem.IconBackgroundColor = iconBackgroundColor;
            tabBarItem.SelectedIconColor = selectedIconColor;
            tabBarItem.SelectedIconBackgroundColor = selectedIconBackgroundColor;
            tabBarItem.IconSize = iconSize;
            tabBarItem.IconShape = iconShape;

            // Selecting a tab clears the others, so only one shows as selected.
            tabBarItem.SwitchTabs += (o, e) =>
            {
                // The comparison is by reference. For example, with tabs A, B and C and B tapped,
                // A and C get IsSelected false and B gets true, and each one runs ApplyColors
                // once.
                foreach (TabBarItem item in tabBarItems)
                {
                    item.IsSelected = item == tabBarItem;
                }
            };

            tabBarItems.Add(tabBarItem);
            // Adding to Children is what makes the tab visible. Each tab keeps the FillAndExpand
            // from its constructor, so the tabs share the extra width of the row.
            Children.Add(tabBarItem);
        }
        #endregion
    }
}
