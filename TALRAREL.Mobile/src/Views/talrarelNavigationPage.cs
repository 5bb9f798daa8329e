/*
 * Wraps a talrarelBaseContentPage in a NavigationPage. Through Initialize, it marks whether the
 * page is a drawer detail page, links the page to its master-detail shell and sets the
 * navigation-bar visibility.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Controls;

namespace TALRAREL.Mobile.Views
{
    public class talrarelNavigationPage : NavigationPage
    {
        public talrarelNavigationPage()
        {
        }

        /// <summary>
        /// Unlike the other page constructors, this one skips Initialize, so the page keeps its own
        /// flags and title-bar setting.
        /// </summary>
        public talrarelNavigationPage(talrarelBaseContentPage page) : base(page)
        {
        }

        public talrarelNavigationPage(talrarelBaseContentPage page, bool hasNavigationBar) : base(page)
        {
            Initialize(null, page, hasNavigationBar);
        }

        public talrarelNavigationPage(talrarelMasterDetail parent, talrarelBaseContentPage page, bool hasNavigationBar = false, bool showMenuIcon = false) : base(page)
        {
            Initialize(parent, page, hasNavigationBar, showMenuIcon);
        }

        /// <summary>
        /// Shared by all instances and overwritten by every Initialize call, including with null
        /// from the two-argument constructor.
        /// </summary>
        internal static talrarelMasterDetail ParentMasterDetail { get; set; }

        void Initialize(talrarelMasterDetail parent, talrarelBaseContentPage page, bool hasNavigationBar, bool showMenuIcon = false)
        {
            page.IsDetailPage = showMenuIcon;
            page.ParentMasterDetail = parent;
            ParentMasterDetail = parent;
            if (!showMenuIcon)
            {
                page.TitleBarNavIcon = IconSet.talrarel_Caldanex;
            }
            // Defaults to the runtime class name, for example talrarelNavigationPage.
            if (String.IsNullOrWhiteSpace(this.Title))
                this.Title = this.GetType().Name;
            SetHasNavigationBar(page, hasNavigationBar);
        }

        public static void SetHasNavigationBar(talrarelBaseContentPage page, bool hasNavigationBar)
        {
            page.IsVisibleTitleBar = hasNavigationBar;
            // Sets both the page's own flag and the Xamarin.Forms attached property, so the two
            // always agree.
            NavigationPage.SetHasNavigationBar(page, hasNavigationBar);
        }

        public static float Elevation { get; set; } = talrarelConfigurations.DefaultElevation;

    }
}
