/*
 * Builds a vertical navigation menu of section header labels and tappable rows, each row tied to a
 * page type given as a generic argument. Headers and rows appear in the order the Add methods are
 * called. Tapping a row creates a new instance of that row's page type and hands it to
 * OnMenuItemClicked subscribers. Theme colours, sizes and paddings from talrarelStyle are applied
 * only when theming is on and the style string is non-blank.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelMenuSet : talrarelStackLayout
    {
        public string MenuName { get; set; }
        public Type MenuHome { get; set; }
        public IconSet MenuIcon { get; set; }

        /// <summary>
        /// Holds only the rows added through AddMenuItem, in the order added. Headers go straight
        /// into Children, so once a header exists an index here no longer matches the same index in
        /// Children.
        /// </summary>
        public List<MenuItem> MenuItems = new List<MenuItem>();

        public talrarelMenuSet()
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.Spacing = 0;

            // This is the pattern used throughout: a style value takes effect only if theming is
            // enabled and the string is non-blank, otherwise the control keeps its default.
            if (talrarelConfigurations.ApplyTheme && !string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.BackgroundColor))
            {
                this.BackgroundColor = Theme.GetColor(talrarelStyle.MasterDetailPage.MenuSet.BackgroundColor);
            }
        }

        public void AddMenuHeader(string caption)
        {
            Label lbl = new talrarelLabel() { Text = caption, LabelType = LabelTypes.SectionTitle };

            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.HeaderTextColor)) { lbl.TextColor = Theme.GetColor(talrarelStyle.MasterDetailPage.MenuSet.HeaderTextColor); }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.HeaderPadding)) { lbl.Margin = Util.GetThickness(talrarelStyle.MasterDetailPage.MenuSet.HeaderPadding); }
            }

            this.Children.Add(lbl);
        }

        /// <summary>
        /// Appends an empty row and then configures it through the last index. The lambda captures
        /// DetailPageType, so each row opens its own page type even though every row funnels into
        /// the same MenuTapGesture_Tapped.
        /// </summary>
        public void AddMenuItem<DetailPageType>(string caption, IconSet iconName) where DetailPageType : talrarelBaseContentPage
        {
            MenuItems.Add(new MenuItem());
            MenuItems[MenuItems.Count - 1].MenuItemIcon.Icon = iconName;
            MenuItems[MenuItems.Count - 1].MenuItemCaption.Text = caption;
            MenuItems[MenuItems.Count - 1].MenuPage = typeof(DetailPageType);

            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (s, a) =>
            {
                MenuTapGesture_Tapped(typeof(DetailPageType));
            };

            MenuItems[MenuItems.Count - 1].GestureRecognizers.Add(tapGesture);
            this.Children.Add(MenuItems[MenuItems.Count - 1]);
        }

        /// <summary>
        /// Swaps the row's default font icon for the supplied icon by emptying the icon container
        /// and adding the new one. MenuItemIcon is still built and themed but is no longer in the
        /// visual tree, so its settings have no visible effect.
        /// </summary>
        public void AddMenuItem<DetailPageType>(string caption, talrarelIcon icon) where DetailPageType : talrarelBaseContentPage
        {
            MenuItems.Add(new MenuItem());

            MenuItems[MenuItems.Count - 1].layoutMenuIIcon.Children.Clear();
            MenuItems[MenuItems.Count - 1].layoutMenuIIcon.Children.Add(icon);
            MenuItems[MenuItems.Count - 1].MenuItemCaption.Text = caption;
            MenuItems[MenuItems.Count - 1].MenuPage = typeof(DetailPageType);

            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (s, a) =>
            {
                MenuTapGesture_Tapped(typeof(DetailPageType));
            };

            MenuItems[MenuItems.Count - 1].GestureRecognizers.Add(tapGesture);
            this.Children.Add(MenuItems[MenuItems.Count - 1]);
        }

        /// <summary>
        /// One menu row laid out left to right: the vertical highlighter bar first, then an inner
        /// horizontal layout holding the icon container, the caption (which takes the spare width)
        /// and the status icon pushed to the end.
        /// </summary>
        public class MenuItem : talrarelStackLayout
        {
            public Type MenuPage;
            /// <summary>
            /// Wraps the icon so the icon-swapping overload can replace it without moving the
            /// caption and status icon inside the inner layout.
            /// </summary>
            internal talrarelStackLayout layoutMenuIIcon;

            public talrarelBoxView MenuVerticalHighlighter = new talrarelBoxView()
            {
                HorizontalOptions = LayoutOptions.Start,
                DisplayType = talrarelBoxView.DisplayTypes.VerticalDivider,
                BorderThickness = 5,
            };

            public talrarelIcon MenuItemIcon = new talrarelIcon("FontAwesome.otf");
            public talrarelLabel MenuItemCaption = new talrarelLabel() { HorizontalOptions = LayoutOptions.FillAndExpand };
            public talrarelIcon MenuStatusIcon = new talrarelIcon("FontAwesome.otf") { HorizontalOptions = LayoutOptions.EndAndExpand };

            internal MenuItem()
            {
                talrarelStackLayout layAll = new talrarelStackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };

                if (talrarelConfigurations.ApplyTheme)
                {
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemIconColor)) { MenuItemIcon.IconColor = Theme.GetColor(talrarelStyle.MasterDetailPage.MenuSet.ItemIconColor); }
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemIconBackgroundColor)) { MenuItemIcon.IconBackgroundColor = Theme.GetColor(talrarelStyle.MasterDetailPage.MenuSet.ItemIconBackgroundColor); }
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemIconShape)) { MenuItemIcon.IconShape = Util.GetShape(talrarelStyle.MasterDetailPage.MenuSet.ItemIconShape); }
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemIconSize)) { MenuItemIcon.IconSize = Convert.ToDouble(talrarelStyle.MasterDetailPage.MenuSet.ItemIconSize); }
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemTextColor)) { MenuItemCaption.TextColor = Theme.GetColor(talrarelStyle.MasterDetailPage.MenuSet.ItemTextColor); }
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemTextSize)) { MenuItemCaption.FontSize = Convert.ToDouble(talrarelStyle.MasterDetailPage.MenuSet.ItemTextSize); }

                    // This is assigned whenever theming is on, even if both flags are false, which
                    // yields None. For example, bold true and italic false gives Bold.
                    MenuItemCaption.FontAttributes = (talrarelStyle.MasterDetailPage.MenuSet.ItemTextBold ? FontAttributes.Bold : FontAttributes.None) | (talrarelStyle.MasterDetailPage.MenuSet.ItemTextItalic ? FontAttributes.Italic : FontAttributes.None);

                    if (!string.IsNullOrWhiteSpace(talrarelStyle.MasterDetailPage.MenuSet.ItemPadding)) { layAll.Margin = Util.GetThickness(talrarelStyle.MasterDetailPage.MenuSet.ItemPadding); }
                }

                this.Orientation = StackOrientation.Horizontal;
                this.HorizontalOptions = LayoutOptions.FillAndExpand;

                layoutMenuIIcon = new talrarelStackLayout()
                {
                    Padding = 0,
                    Spacing = 0,
                    Margin = 0,
                };
                layoutMenuIIcon.Children.Add(MenuItemIcon);
                layAll.Children.Add(layoutMenuIIcon);
                layAll.Children.Add(MenuItemCaption);
                layAll.Children.Add(MenuStatusIcon);

                this.Children.Add(MenuVerticalHighlighter);
                this.Children.Add(layAll);
            }
        }

        public event EventHandler<MenuItemSelectedEventArgs> OnMenuItemClicked;
        /// <summary>
        /// Builds a fresh page on every tap with Activator.CreateInstance, which needs a public
        /// parameterless constructor. The generic constraint on AddMenuItem means the cast matches
        /// whenever creation succeeds. With no subscribers, the page is created and then discarded.
        /// </summary>
        void MenuTapGesture_Tapped(Type detailPage)
        {
            talrarelBaseContentPage p = Activator.CreateInstance(detailPage) as talrarelBaseContentPage;

            OnMenuItemClicked?.Invoke(this, new MenuItemSelectedEventArgs() { Page = p });
        }
    }
}
