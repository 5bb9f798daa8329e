/*
 * Builds a Xamarin.Forms page shell in which one single-cell grid stacks the main content, a title
 * bar drawn over it with a navigation icon and title, and any later layers such as popups, lookups
 * and toasts. Callers set Content, which goes either straight into a stack layout or inside a
 * scroll view, and the page pads that element's top by the title bar height whenever the bar is
 * visible and not transparent. The navigation icon is wired on the first size allocation, either
 * to pop the navigation stack or to toggle the parent master-detail drawer. Popups are tracked in
 * activePopups with the background at child 0 and the content frame at child 1; closing, the back
 * button and the nested ContextMenu all depend on that order. talrarelConfigurations.CurrentPage
 * is set on appearing and cleared on disappearing, so back-button handling can reach the visible
 * page's popups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using System.Threading.Tasks;
using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Page base that puts its own layered grid in place of the plain ContentPage content. Callers
    /// supply content, title-bar layers, popups and toasts through the members below and never
    /// touch the grid directly.
    /// </summary>
    public class talrarelBaseContentPage3 : talrarelBaseContentPage
    {
        #region Variables

        /// <summary>
        /// Set by SetContent. It decides whether mainContent or pageContentScroll receives padding
        /// in ApplySmartPadding and in the Padding property.
        /// </summary>
        bool ContentHasScrollableView;
        //Grid for holding the main content and title back
        Grid pageContent;
        //Layer for the title bar
        Grid titleLayerGrid;
        //Title bar
        Grid titleBar;
        //frame to hold title bar children so that our elevation is consistently relevant
        talrarelFrame elevationFrame;

        //standard navigation icon
        public talrarelIcon PageIcon;
        //Default Title control
        public talrarelLabel PageTitle;

        //The main content layer, likely should be
        //scrollview, but could be anything to the use
        talrarelStackLayout mainContent;
        /// <summary>
        /// Wraps the caller's content when SetContent is told that the content is not already
        /// scrollable. In that case the top padding goes on this scroll view instead of on
        /// mainContent.
        /// </summary>
        talrarelScrollView pageContentScroll;

        //Boolean for determining if the navigation has been loaded
        bool navigationLoaded;
        /// <summary>
        /// Guards the title alignment step in OnSizeAllocated, so the theme alignment is applied
        /// once and not on every layout pass.
        /// </summary>
        bool isLoaded;

        //Holder for any active modal popups
        public List<View> activePopups;
        //Holder for action alert that are active
        View actionAlert;
        //holder for lookup pages
        View lookupview;

        #endregion

        #region "Events and Enums"

        /// <summary>
        /// Raised only by toasts shown with waitAndShowOkButton, when the OK label is tapped. The
        /// arguments carry that toast's heading and message.
        /// </summary>
        public event EventHandler<ToastEventArgs> ToastOkButtonClicked;


        #endregion

        /// <summary>
        /// Last touch position, read by the phone popup overlay, the toast close animation and
        /// ContextMenu placement. This class only reads it; it must be set elsewhere before those
        /// features can position themselves.
        /// </summary>
        public double TouchX { get; set; }
        public double TouchY { get; set; }

        /// <summary>
        /// Builds the title bar, icon, title label and content holders, then stacks them in one
        /// grid cell and makes that grid the page content. The numeric and theme arguments pass
        /// straight to the base page.
        /// </summary>
        public talrarelBaseContentPage3(long propertyhMy = 0, string themeFileName = "", string variationThemeName = "")
            : base(propertyhMy, themeFileName, variationThemeName)
        {
            //Create grid and setup defaults
            pageContent = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            
            //create title bar and default settings
            titleBar = new Grid()
            {
                BackgroundColor = Color.Transparent,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = 0,
            };

            // Hosts every title bar child, so the configured elevation shadow always belongs to
            // this one frame and does not depend on which layers are added later.
            elevationFrame = new talrarelFrame()
            {
                Elevation = talrarelConfigurations.DefaultElevation,
                Margin = 0,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BorderThickness = 0
            };

            // Starts with the sort icon. On the first size allocation OnSizeAllocated swaps it for
            // a back arrow when the page sits deeper than the root of the navigation stack.
            PageIcon = new talrarelIcon("FontAwesome.otf")
            {
                Icon = IconSet.md_Sort,
                IconColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarTextColor),
                IconBackgroundColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                IconSize = 24,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = 0,
                AccessibilityID = "acc_id_icon_back"
            };

            // The margin set here is only a starting value; OnSizeAllocated replaces it once
            // PageIcon has a real width.
            PageTitle = new talrarelLabel()
            {
                LabelType = LabelTypes.PageTitle,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Start,
                Margin = Util.GetThickness(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarPadding)
            };

            //create main stacklayout
            mainContent = new talrarelStackLayout()
            {
                Padding = 0,
                Spacing = 0,
                Margin = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Created in every case but used only when SetContent wraps non-scrollable content.
            pageContentScroll = new talrarelScrollView()
            {
                Margin = 0,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Popups in this list are layers of pageContent, and the last entry is the topmost.
            // The back button and HideMenuAction both close that last entry.
            activePopups = new List<View>();
            // Popups here are layers of pageContent, so HideMenu closes the most recent one.
            HideMenuAction = () => { if (activePopups.Count > 0) ClosePopup(activePopups[activePopups.Count - 1]); };
            
            // The page padding is zeroed because content padding is handled by ApplySmartPadding
            // on the inner element. The Padding property below is hidden by a new member, so the
            // base one is named explicitly.
            base.Padding = 0;

            // The native navigation bar is hidden because this page draws its own title bar and
            // back icon.
            talrarelNavigationPage.SetHasNavigationBar(this, false);

            SetStatusBarVisibility(true);

            PageTitle.Text = Title;

            //add title bar to main stacklayout
            titleBar.Children.Add(elevationFrame, 0, 1, 0, 1);
            
            // mainContent goes in first, so the title bar and then PageIcon (added further down) are
            // drawn above it in the same cell.
            pageContent.Children.Add(mainContent, 0, 1, 0, 1);
            pageContent.Children.Add(titleBar, 0, 1, 0, 1);

            titleBar.Children.Add(elevationFrame, 0, 1, 0, 1);

            // Horizontal row inside the elevation frame. It holds titleLayerGrid, where the title
            // label and any title layers overlap.
            talrarelStackLayout titleBarContents = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                
            };

            // Title content lives inside the frame rather than directly in titleBar, so the
            // frame's background and elevation cover everything shown in the bar.
            elevationFrame.Content = titleBarContents;

            //add the transparent layer to make hide/show easy
            titleLayerGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The icon takes the title padding on its left, top and bottom but none on the right.
            // Its tap area therefore reaches the title's left padding, and TitleAreaSafePadding
            // can offset by the icon's full width.
            var thickness = Util.GetThickness(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarPadding);

            PageIcon.IconPadding = new Thickness(thickness.Left, thickness.Top, 0, thickness.Bottom);

            // titleLayerGrid is a single cell, so AddLayer title layers sit on top of PageTitle.
            titleBarContents.Children.Add(titleLayerGrid);

            titleLayerGrid.Children.Add(PageTitle, 0, 1, 0, 1);

            PageTitle.TextColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarTextColor);

            // The frame is given the same colour as the bar, so the bar reads as one surface. The
            // TitleBarBackgroundColor setter keeps the two in step later.
            titleBar.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarBackgroundColor);
            elevationFrame.BackgroundColor = titleBar.BackgroundColor;

            // This theme background is replaced with transparent as soon as SetContent runs.
            mainContent.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.BackgroundColor);

            // PageIcon is added after titleBar in the same cell, so it draws above the bar and
            // stays tappable. Popups and toasts added later through AddLayer draw above it.
            pageContent.Children.Add(PageIcon, 0, 1, 0, 1);

            // This assigns the base page's Content. The Content property declared below hides the
            // base one and redirects callers into mainContent instead.
            base.Content = pageContent;

            // While the page is being constructed it is usually not yet on a navigation stack, so
            // a drawer-toggle handler is attached early. It stops acting once navigationLoaded is
            // true, which prevents a double toggle when OnSizeAllocated attaches its own handler.
            if (Navigation.NavigationStack.Count <= 1)
            {
                PageIcon.IconClicked += (sender2, e2) =>
                {
                    // Once laid out, the handler attached in OnSizeAllocated takes over.
                    if (!navigationLoaded && ParentMasterDetail != null)
                        ParentMasterDetail.IsPresented = !ParentMasterDetail.IsPresented;
                };
            }
        }

        /// <summary>
        /// Hides the page's Content, so assigning it fills mainContent through SetContent and
        /// leaves the layered grid untouched. The getter returns mainContent itself, not the view
        /// that was assigned.
        /// </summary>
        public View Content
        {
            get => mainContent;
            set => SetContent(value);
        }

        /// <summary>
        /// Replaces whatever content was there before. With hasScrollableView true, the view goes
        /// straight into mainContent so it is not nested in a second scroller; otherwise it is
        /// wrapped in pageContentScroll. The new padding target is only padded on the next
        /// ApplySmartPadding call, made by OnSizeAllocated, SetTitleBarHeight or a title layer
        /// resize.
        /// </summary>
        public void SetContent(View content, bool hasScrollableView = false)
        {
            mainContent.Children.Clear();
            // The theme background set in the constructor is dropped, so the caller's view decides
            // what shows behind the content.
            mainContent.BackgroundColor = Color.Transparent;
            ContentHasScrollableView = hasScrollableView;

            if (hasScrollableView)
            {
                mainContent.Children.Add(content);
                return;
            }

            pageContentScroll.Content = content;
            mainContent.Children.Add(pageContentScroll);
        }

        /// <summary>
        /// Hiding the bar also drops its height from the top padding computed by ApplySmartPadding
        /// and the Padding property, but only when one of those runs again.
        /// </summary>
        public bool SetTitleBarVisibility
        {
            get => titleBar.IsVisible;
            set { titleBar.IsVisible = value; }
        }

        /// <summary>
        /// Hides the base property so every colour change also reaches titleBar and elevationFrame.
        /// A transparent value removes the title bar height from the content's top padding on the
        /// next padding calculation.
        /// </summary>
        public new Color TitleBarBackgroundColor
        {
            get => base.TitleBarBackgroundColor;
            set
            {
                base.TitleBarBackgroundColor = value;
                titleBar.BackgroundColor = value;
                elevationFrame.BackgroundColor = value;
                
            }
        }

        /// <summary>
        /// Negative heights are ignored, but padding is recomputed either way. A call with -1
        /// therefore just re-applies the padding for the current bar.
        /// </summary>
        public void SetTitleBarHeight(double titleBarHeight)
        {
            if (titleBarHeight >= 0)
                titleBar.HeightRequest = titleBarHeight;

            ApplySmartPadding();
        }

        /// <summary>
        /// Returns the laid-out height, not the requested one. Xamarin.Forms reports -1 before the
        /// first layout pass.
        /// </summary>
        public double GetTitleBarHeight() => titleBar.Height;

        /// <summary>
        /// Insets for caller layers placed in the title area. The left side grows by the icon width
        /// while the icon is visible; for example, padding left 10 with a 40-wide icon gives a left
        /// inset of 50.
        /// </summary>
        public Thickness TitleAreaSafePadding
        {
            get
            {
                var thickness = Util.GetThickness(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarPadding);
                return new Thickness(thickness.Left + (PageIcon.IsVisible ? PageIcon.Width : 0), thickness.Top, thickness.Right, thickness.Bottom);
            }
        }

        /// <summary>
        /// Runs on every layout pass. The first pass wires the icon's click behaviour and the title
        /// alignment; every pass recomputes the title margin and the content padding, because icon
        /// width and bar height are only known after layout.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //must be called

            // Navigation is wired here, not in the constructor, because the page's place in the
            // navigation stack is settled by the time it is laid out.
            if (!navigationLoaded)
            {
                // More than one entry means a page sits below this one, so the icon becomes a back
                // arrow.
                if (Navigation.NavigationStack.Count> 1)
                {
                    PageIcon.Icon = IconSet.md_Arrow_Back;
                    PageIcon.IconClicked += (sender2, e2) =>
                    {
                        // Calls the base implementation directly, so this class's
                        // OnBackButtonPressed override, which closes popups first, is skipped
                        // here. The page is then popped with animation.
                        base.OnBackButtonPressed();
                        Navigation.PopAsync(true);
                    };
                }
                else
                {
                    PageIcon.IconClicked += (sender2, e2) =>
                    {
                        if (ParentMasterDetail != null)
                            ParentMasterDetail.IsPresented = !ParentMasterDetail.IsPresented;
                    };
                }

                navigationLoaded = true;
            }

            // The icon width is added to both sides so a centred title stays centred on the bar.
            // For example, padding 10 on each side with a 40-wide visible icon gives left and
            // right margins of 50.
            if (PageTitle.IsVisible)
            {
                var thickness = Util.GetThickness(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarPadding);
                PageTitle.Margin = new Thickness(thickness.Left + (PageIcon.IsVisible ? PageIcon.Width : 0), thickness.Top, thickness.Right + (PageIcon.IsVisible ? PageIcon.Width : 0), thickness.Bottom);

                if (!isLoaded)
                {
                    // The theme value is compared in lower case. Any value other than right or
                    // center, including an empty one, aligns the title to the start.
                    switch (Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarTextAlignment.ToLower())
                    {
                        case "right":
                            PageTitle.HorizontalOptions = LayoutOptions.EndAndExpand;
                            PageTitle.HorizontalTextAlignment = TextAlignment.End;
                            break;
                        case "center":
                            PageTitle.HorizontalOptions = LayoutOptions.CenterAndExpand;
                            PageTitle.HorizontalTextAlignment = TextAlignment.Center;
                            break;
                        case "left":
                        default:
                            PageTitle.HorizontalOptions = LayoutOptions.StartAndExpand;
                            PageTitle.HorizontalTextAlignment = TextAlignment.Start;
                            break;
                    }

                    isLoaded = true;
                }
            }

            // Called after the navigation setup so the padding uses the current bar height on
            // every layout pass.
            ApplySmartPadding();
        }
        /// <summary>
        /// Hides the page's Padding and applies it to the element that holds the content. The
        /// setter adds the title bar height to the top while the bar is visible and opaque, and the
        /// getter subtracts it again, so get returns what was set if the bar state has not changed.
        /// ApplySmartPadding overwrites this value with the theme default on the next layout pass
        /// or title bar change.
        /// </summary>
        public new Thickness Padding
        {
            get => ContentHasScrollableView ?
                new Thickness(mainContent.Padding.Left, mainContent.Padding.Top - ((titleBar.IsVisible && titleBar.BackgroundColor != Color.Transparent) ? titleBar.Height : 0), mainContent.Padding.Right, mainContent.Padding.Bottom) :
                new Thickness(pageContentScroll.Padding.Left, pageContentScroll.Padding.Top - ((titleBar.IsVisible && titleBar.BackgroundColor != Color.Transparent) ? titleBar.Height : 0), pageContentScroll.Padding.Right, pageContentScroll.Padding.Bottom);
            set
            {
                var newPadding = value;

                if(ContentHasScrollableView)
                    mainContent.Padding = new Thickness(newPadding.Left, newPadding.Top + ((titleBar.IsVisible && titleBar.BackgroundColor != Color.Transparent) ? titleBar.Height : 0), newPadding.Right, newPadding.Bottom);
                else
                    pageContentScroll.Padding = new Thickness(newPadding.Left, newPadding.Top + ((titleBar.IsVisible && titleBar.BackgroundColor != Color.Transparent) ? titleBar.Height : 0), newPadding.Right, newPadding.Bottom);
            }
        }

        /// <summary>
        /// Applies the theme's default padding to the content holder, pushing the top down by the
        /// bar height so content starts below the overlaid title bar. For example, a default top of
        /// 10 with a visible 56-high coloured bar gives a top of 66; a hidden or transparent bar
        /// leaves it at 10.
        /// </summary>
        void ApplySmartPadding()
        {
            var defaultPadding = Util.GetThickness(Theme.talrarelStyle.ContentPage.DefaultValues.Padding);
            if (ContentHasScrollableView)
                mainContent.Padding = new Thickness(defaultPadding.Left, defaultPadding.Top + ((titleBar.IsVisible && titleBar.BackgroundColor != Color.Transparent) ? titleBar.Height : 0), defaultPadding.Right, defaultPadding.Bottom);
            else
                pageContentScroll.Padding = new Thickness(defaultPadding.Left, defaultPadding.Top + ((titleBar.IsVisible && titleBar.BackgroundColor != Color.Transparent) ? titleBar.Height : 0), defaultPadding.Right, defaultPadding.Bottom);
        }

        /// <summary>
        /// Hides the page's Title so the custom label and the base page title always change
        /// together.
        /// </summary>
        public new string Title
        {
            get => PageTitle.Text;
            set
            {
                PageTitle.Text = value;
                base.Title = value;
            }
        }

        /// <summary>
        /// The ContentLayer value, and any value not listed, removes the view from pageContent.
        /// TitleLayer removes it from titleBar's own children.
        /// </summary>
        public void RemoveLayer(View layer, LayerType layerType = LayerType.ContentLayer)
        {
            switch (layerType)
            {
                case LayerType.TitleLayer:
                    titleBar.Children.Remove(layer);
                    break;
                case LayerType.ContentLayer:
                default:
                    pageContent.Children.Remove(layer);
                    break;
            }

            
        }

        /// <summary>
        /// Content layers go into the one cell of pageContent, so each new layer draws above
        /// everything added before it.
        /// </summary>
        public void AddLayer(View layer, LayerType layerType = LayerType.ContentLayer)
        {
            switch (layerType)
            {
                case LayerType.TitleLayer:
                    // Title layers are wrapped in a transparent frame with no elevation, so they
                    // add no second shadow inside the elevated title bar.
                    talrarelFrame wrapperFrame = new talrarelFrame()
                    {
                        Elevation = 0,
                        Padding = 0,
                        Margin = 0,
                        BackgroundColor = Color.Transparent,
                        Content = layer
                    };

                    titleLayerGrid.Children.Add(wrapperFrame, 0, 1, 0, 1);

                    // A title layer can change the bar's height once it has measured, so the
                    // content padding is recomputed each time the wrapper reports its dimensions.
                    wrapperFrame.OnDimensionApplied += (sender, e) =>
                    {
                        ApplySmartPadding();
                    };

                    break;
                case LayerType.ContentLayer:
                default:
                    pageContent.Children.Add(layer, 0, 1, 0, 1);
                    break;
            }
        }

        /// <summary>
        /// Records this page as the current one, which OnBackButtonPressed uses to find popups to
        /// close.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (talrarelConfigurations.CurrentPage != this)
            {
                talrarelConfigurations.CurrentPage = this;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The page clears the reference only if it still points to itself. If the next page's
            // OnAppearing has already run, that newer page stays registered.
            if (talrarelConfigurations.CurrentPage == this)
            {
                talrarelConfigurations.CurrentPage = null;
            }
        }

        /// <summary>
        /// Works on the registered current page, not necessarily this instance. It closes that
        /// page's topmost popup and returns true to consume the back press; with no popups, or no
        /// current page, the base behaviour runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (talrarelConfigurations.CurrentPage != null)
            {
                if (talrarelConfigurations.CurrentPage.activePopups.Count > 0)
                {
                    talrarelConfigurations.CurrentPage.ClosePopup(talrarelConfigurations.CurrentPage.activePopups[talrarelConfigurations.CurrentPage.activePopups.Count - 1]);
                    return true;
                }
                else
                    return base.OnBackButtonPressed();
            }
            else
                return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Forwards only isModal. The popup is always centred with the default overlay transparency
        /// of 90.
        /// </summary>
        public View DisplayPopup(View view, bool isModal=false, bool swipeToClose=true)
        {
            return ShowPopup(view, isModal);
        }

        /// <summary>
        /// Returns the popup grid, which callers pass to ClosePopup to dismiss it. The grid's
        /// children are always the overlay at index 0 and the content frame at index 1, and
        /// ClosePopup, HideLookup and ContextMenu index into them in that order.
        /// </summary>
        public View ShowPopup(View view, bool isModal = false, bool autoCenterPopup = true, int overlayTransparency=90)
        {
            Grid popupGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The overlay colour is built by putting the transparency percentage in front of a
            // fixed colour string given to Theme.GetColor. Its size is half the screen height in
            // both directions.
            talrarelImage popupBackgroundArea = new talrarelImage()
            {
                FillColor = Theme.GetColor(overlayTransparency.ToString()+"%#4a4a4a"),
                HeightRequest = ScreenSizeHelper.ScreenHeight / 2,
                WidthRequest = ScreenSizeHelper.ScreenHeight / 2,
                Opacity = 0.1
            };

            // On phones the overlay starts as a circle centred on the last touch point, and later
            // grows from there. With a screen height of 800 the circle is 400 across, offset by
            // 200 from the touch point in each direction.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                popupBackgroundArea.HorizontalOptions = LayoutOptions.Start;
                popupBackgroundArea.VerticalOptions = LayoutOptions.Start;

                popupBackgroundArea.Shape = Shapes.Circle;

                popupBackgroundArea.TranslationX = TouchX - (popupBackgroundArea.HeightRequest / 2);
                popupBackgroundArea.TranslationY = TouchY - (popupBackgroundArea.WidthRequest / 2);

                popupBackgroundArea.Opacity = 1;
            }
            else
            {
                popupBackgroundArea.HorizontalOptions = LayoutOptions.FillAndExpand;
                popupBackgroundArea.VerticalOptions = LayoutOptions.FillAndExpand;
            }

            talrarelFrame popupContent = new talrarelFrame()
            {
                Padding = 0
            };

            // Modal popups get no background tap handler. They close only through ClosePopup, the
            // back button or HideMenuAction.
            if (!isModal)
            {
                //add a tap gesture to the popup background Area
                TapGestureRecognizer popupBackgroundTapped = new TapGestureRecognizer();
                // Closes the popup when the overlay is tapped. Lookups slide out to the right and
                // other views shrink; on Android the animation starts after a Task.Yield. The grid
                // is then removed from the page and from activePopups, and actionAlert is cleared.
                popupBackgroundTapped.Tapped += async (sender, e) =>
                {
                    //animate to close the popup
                    _ = popupBackgroundArea.FadeTo(0, 250);

                    // This is an exact type match, so a subclass of talrarelLookupPage takes the
                    // plain popup path.
                    if (view.GetType() == typeof(talrarelLookupPage))
                    {
                        await popupContent.TranslateTo(ScreenSizeHelper.ScreenWidth, 0, 250);
                    }
                    else
                    {
                        if (Device.RuntimePlatform == Device.Android)
                            await Task.Yield();

                        await popupContent.ScaleTo(0.1, 250);
                    }

                    RemoveLayer(popupGrid);
                    activePopups.Remove(popupGrid);
                    actionAlert = null;
                };
                popupBackgroundArea.GestureRecognizers.Add(popupBackgroundTapped);
            }

            // A lookup is not placed itself: its Content is moved into the frame, and the frame
            // copies the lookup's alignment so it can sit against an edge.
            if (view.GetType() == typeof(talrarelLookupPage))
            {
                popupContent.HorizontalOptions = view.HorizontalOptions;
                popupContent.VerticalOptions = view.VerticalOptions;
                popupContent.Content = ((talrarelLookupPage)view).Content;

                if (((talrarelLookupPage)view).Content.BackgroundColor == Color.Transparent)
                {
                    popupContent.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.BackgroundColor);
                }

                // The lookup width is capped at 300. A non-positive screen width also gives 300,
                // and a width of 250 gives 250.
                if (ScreenSizeHelper.ScreenWidth <= 0)
                {
                    popupContent.WidthRequest = 300;
                }
                else
                {
                    popupContent.WidthRequest = ScreenSizeHelper.ScreenWidth > 300 ? 300 : ScreenSizeHelper.ScreenWidth;
                }
            }
            else
            {
                // Other views are shown as a rounded card, centred unless autoCenterPopup is
                // false, in which case the view's own alignment options are copied.
                popupContent.CornerRadius = 10;

                if (autoCenterPopup)
                {
                    popupContent.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    popupContent.VerticalOptions = LayoutOptions.CenterAndExpand;
                }
                else
                {
                    popupContent.HorizontalOptions = view.HorizontalOptions;
                    popupContent.VerticalOptions = view.VerticalOptions;
                }

                popupContent.Content = view;

                // A transparent view gets the theme background behind it, so it does not show the
                // page through it.
                if (view.BackgroundColor == Color.Transparent)
                {
                    popupContent.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.BackgroundColor);
                }

            }
            
            //add the popup layer to the parent layout
            AddLayer(popupGrid);

            popupGrid.Children.Add(popupBackgroundArea, 0, 1, 0, 1);
            popupGrid.Children.Add(popupContent, 0, 1, 0, 1);

            // Phone overlays grow to four times their size while moving back to the origin,
            // covering the screen. Other devices fade the full-size overlay in, and a lookup also
            // slides in from the right edge.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                _ = popupBackgroundArea.ScaleTo(4, 500);
                _ = popupBackgroundArea.TranslateTo(0, 0, 500);
            }
            else
            {
                if (view.GetType() == typeof(talrarelLookupPage))
                {
                    popupContent.TranslationX = ScreenSizeHelper.ScreenWidth;
                    popupContent.TranslateTo(0, 0, 500);
                }
                _ = popupBackgroundArea.FadeTo(1, 500);
            }

            // Added last, so it becomes the entry that the back button and HideMenuAction close
            // first.
            activePopups.Add(popupGrid);

            return popupGrid;
        }

        /// <summary>
        /// Expects the grid returned by ShowPopup; null is ignored. The whole grid fades over 400
        /// ms while its overlay (child 0) shrinks, or fades when animate is false. Removal happens
        /// only after that animation, and callers cannot await it.
        /// </summary>
        public async void ClosePopup(View popup, bool animate=true)
        {
            if (popup == null)
                return;

            popup.FadeTo(0, 400);

            if (animate)
                await ((Grid)popup).Children[0].ScaleTo(0.1, 250);
            else
                await ((Grid)popup).Children[0].FadeTo(0.1, 500);

            RemoveLayer(popup);

            activePopups.Remove(popup);
        }

        public void DisplayActionAlert(string message, ActionAlertTypes alertType, string positiveButtonCaption = "OK", Action actionOnPositiveButton = null,
            string negativeButtonCaption = "CANCEL", Action actionOnNegativeButton = null, bool isModal=false)
        {
            // Only one action alert at a time: while actionAlert holds a popup, further calls are
            // ignored. Blank captions fall back to OK and CANCEL.
            if (actionAlert == null)
            {
                // ActionAlertView takes the two actions before the two captions, unlike this
                // method's signature.
                actionAlert = DisplayPopup(ActionAlertView(message, alertType, actionOnPositiveButton, actionOnNegativeButton,
                    string.IsNullOrWhiteSpace(positiveButtonCaption) ? "OK" : positiveButtonCaption,
                    string.IsNullOrWhiteSpace(negativeButtonCaption) ? "CANCEL" : negativeButtonCaption), isModal);
            }
        }

        /// <summary>
        /// Builds a toast bar, adds it as a content layer, slides it in and animates an icon chosen
        /// by type. The toast is not put in activePopups, so the back button does not close it.
        /// Without waitAndShowOkButton it slides away after the configured number of seconds; with
        /// it, it stays until OK or the toast itself is tapped.
        /// </summary>
        public async void DisplayToast(string ToastMessage, ToastType type = ToastType.Information, string ToastHeading = "", bool waitAndShowOkButton = false)
        {
            //create toast UI
            talrarelStackLayout msgBox = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = Util.GetThickness("15.5.15.5"),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 10,
            };


            talrarelLabel ToastHeadingLabel = new talrarelLabel()
            {
                Text = ToastHeading,
                LabelType = LabelTypes.ItemTitle
            };

            talrarelLabel ToastMessageLabel = new talrarelLabel()
            {
                Text = ToastMessage,
                LabelType = LabelTypes.ItemSubTitle
            };

            talrarelStackLayout MsgTextLayout = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            talrarelLabel ToastOkButton = new talrarelLabel()
            {
                Text = " OK ",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center
            };

            talrarelStackLayout msgLayout = new talrarelStackLayout()
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            talrarelIcon animationIcon = new talrarelIcon("FontAwesome.otf")
            {
                IconBackgroundColor = Color.Transparent,
                IconSize = ToastHeadingLabel.FontSize * 2,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            //Set display properties based on platform
            if (Device.Idiom == TargetIdiom.Phone)
            {
                // On phones the toast spans the full width; elsewhere it stays centred at its
                // natural width.
                msgBox.HorizontalOptions = LayoutOptions.FillAndExpand;

            }

            // With no heading, the heading label is never added, and the message and icon are
            // centred vertically. The icon is then sized from the message font, twice its size,
            // instead of from the heading font.
            if (ToastHeading == "")
            {
                ToastMessageLabel.VerticalOptions = LayoutOptions.CenterAndExpand;

                animationIcon.IconSize = ToastMessageLabel.FontSize * 2;
                animationIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
            }
            else
            {
                MsgTextLayout.Children.Add(ToastHeadingLabel);
            }

            MsgTextLayout.Children.Add(ToastMessageLabel);

            msgBox.Children.Add(msgLayout);
            msgBox.Children.Add(MsgTextLayout);

            talrarelAnimator icon;
            talrarelAnimations iconAnimations;

            // The OK label raises ToastOkButtonClicked before the slide-out starts, so handlers
            // run while the toast is still shown.
            if (waitAndShowOkButton)
            {
                TapGestureRecognizer okClicked = new TapGestureRecognizer();
                ToastOkButton.GestureRecognizers.Add(okClicked);

                okClicked.Tapped += async (sender, e) =>
                {
                    ToastEventArgs args = new ToastEventArgs();
                    args.ToastHeading = ToastHeading;
                    args.ToastMessage = ToastMessage;

                    ToastOkButtonClicked?.Invoke(this, args);

                    await msgBox.TranslateTo(0, msgBox.Height, 250);
                    RemoveLayer(msgBox);
                };
                msgBox.Children.Add(ToastOkButton);
            }

            //add the toast layer to the masterLayout
            AddLayer(msgBox);

            // Each type sets the bar colour and an icon in msgLayout. Information beats, Warning
            // and Error shake (Error with its own timing values), Success runs the animator's
            // fixed Done animation, and Basic, like any unlisted type, shows a static icon.
            iconAnimations = new talrarelAnimations();
            //set the animation and color
            switch (type)
            {
                case ToastType.Information:
                    msgBox.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Info);
                    animationIcon.Icon = IconSet.md_Info_Outline;
                    icon = new talrarelAnimator(animationIcon)
                    {
                        HorizontalOptions = LayoutOptions.Start
                    };
                    icon.BackgroundColor = msgBox.BackgroundColor;
                    msgLayout.Children.Add(icon);
                    iconAnimations.StartBeatAnimation(icon.Icon, 1000);
                    break;
                case ToastType.Success:
                    msgBox.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Success);
                    // The Success animator is built from a fixed animation rather than from
                    // animationIcon, and animationIcon is assigned to it afterwards.
                    icon = new talrarelAnimator(talrarelAnimator.FixedAnimations.Done) { HorizontalOptions = LayoutOptions.Start };
                    icon.BackgroundColor = msgBox.BackgroundColor;
                    icon.Icon = animationIcon;
                    msgLayout.Children.Add(icon);
                    icon.RunFixedAnimation();
                    break;
                case ToastType.Warning:
                    msgBox.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Warning);
                    animationIcon.Icon = IconSet.fa_ExclamationTriangle;
                    icon = new talrarelAnimator(animationIcon) { HorizontalOptions = LayoutOptions.Start };
                    icon.BackgroundColor = msgBox.BackgroundColor;
                    msgLayout.Children.Add(icon);
                    iconAnimations.ShakeAnimation(icon.Icon);
                    break;
                case ToastType.Error:
                    msgBox.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Danger);
                    animationIcon.Icon = IconSet.fa_Exclamation;
                    icon = new talrarelAnimator(animationIcon) { HorizontalOptions = LayoutOptions.Start };
                    icon.BackgroundColor = msgBox.BackgroundColor;
                    msgLayout.Children.Add(icon);
                    iconAnimations.ShakeAnimation(icon.Icon, 250, 3, 25);
                    break;
                case ToastType.Basic:
                default:
                    msgBox.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.ScreenBackground);
                    animationIcon.Icon = IconSet.talrarel_Caldanex;
                    icon = new talrarelAnimator(animationIcon) { HorizontalOptions = LayoutOptions.Start };
                    icon.BackgroundColor = msgBox.BackgroundColor;
                    msgLayout.Children.Add(icon);
                    break;
            }

            // Text and icon colours are set after the switch, so every toast type uses the same
            // theme toast text colour.
            ToastHeadingLabel.TextColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.ToastTextColor);
            ToastMessageLabel.TextColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.ToastTextColor);
            animationIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.ToastTextColor);
            
            //Animate in the toast, 
            msgBox.TranslationY = msgBox.Height;
            // The bar starts offset by its current height and slides to an offset of 1 over 250
            // ms.
            _ = msgBox.TranslateTo(0, 1, 250);

            //gesture recognizer to close toast on tap
            TapGestureRecognizer msgTapped = new TapGestureRecognizer();
            // Tapping the toast moves it toward the last touch point while shrinking it, then
            // removes it.
            msgTapped.Tapped += async (sender, e) =>
            {
                _ = msgBox.TranslateTo(TouchX, TouchY, 250);
                await msgBox.ScaleTo(0.1, 250);

                RemoveLayer(msgBox);
            };
            msgBox.GestureRecognizers.Add(msgTapped);

            // A duration of 3, for example, waits 3000 ms before the slide-down.
            if (!waitAndShowOkButton)
            {
                //wait some seconds
                await Task.Delay(talrarelConfigurations.ToastDuration * 1000);
                await msgBox.TranslateTo(0, msgBox.Height, 250);

                RemoveLayer(msgBox);
            }
        }


        /// <summary>
        /// Builds the card shown by DisplayActionAlert: a message row with an icon and text above a
        /// right-aligned row of buttons. Both buttons close the alert through the shared
        /// actionAlert field.
        /// </summary>
        View ActionAlertView(string message, ActionAlertTypes alertType, Action actionOnPositiveButton, Action actionOnNegativeButton, string positiveButtonCaption, string negativeButtonCaption)
        {
            talrarelFrame content = new talrarelFrame()
            {
                CornerRadius = 5,
                Padding = 10
            };

            talrarelStackLayout stack = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Padding = 0
            };

            talrarelStackLayout messageStack = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = Util.GetThickness(Theme.talrarelStyle.Button.DefaultValues.Margin),
                Spacing = 5,
                BackgroundColor = Color.Transparent
            };

            talrarelStackLayout buttonStack = new talrarelStackLayout()
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Spacing = 1,
                Padding = 0
            };

            stack.Children.Add(messageStack);
            stack.Children.Add(buttonStack);

            talrarelIcon actionImage = new talrarelIcon("FontAwesome.otf")
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IconSize = 40,
                Padding = 0,
                IconPadding = 0
            };

            messageStack.Children.Add(actionImage);

            // Each listed alert type sets an icon and theme colour. Any other value leaves the
            // icon with no glyph set.
            switch (alertType)
            {
                case ActionAlertTypes.Question:
                    actionImage.Icon = IconSet.md_Help;
                    actionImage.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Info);
                    break;
                case ActionAlertTypes.Information:
                    actionImage.Icon = IconSet.md_Info;
                    actionImage.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Info);
                    break;
                case ActionAlertTypes.Error:
                    actionImage.Icon = IconSet.md_Error;
                    actionImage.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Danger);
                    break;
                case ActionAlertTypes.Warning:
                    actionImage.Icon = IconSet.md_Warning;
                    actionImage.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Warning);
                    break;
                case ActionAlertTypes.Success:
                    actionImage.Icon = IconSet.md_Check_Circle;
                    actionImage.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Success);
                    break;
            }

            talrarelLabel alertMessage = new talrarelLabel()
            {
                Text = message,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LabelType = LabelTypes.ItemTitle,
                Margin = 0
            };

            messageStack.Children.Add(alertMessage);

            // The negative button is shown only when a negative action is supplied. The positive
            // button is always shown.
            talrarelButton negativeButton = new talrarelButton()
            {
                Text = negativeButtonCaption,
                HorizontalOptions = LayoutOptions.End,
                IsVisible = actionOnNegativeButton == null ? false : true
            };

            // The alert is closed and actionAlert cleared before the action runs, so the action
            // can open a new alert without DisplayActionAlert ignoring it.
            negativeButton.Clicked += (o, e) =>
            {
                ClosePopup(actionAlert);
                actionAlert = null;
                actionOnNegativeButton?.Invoke();
            };

            buttonStack.Children.Add(negativeButton);

            talrarelButton positiveButton = new talrarelButton()
            {
                Text = positiveButtonCaption,
                IsPrimary = true,
                HorizontalOptions = LayoutOptions.End
            };

            positiveButton.Clicked += (o, e) =>
            {
                ClosePopup(actionAlert);
                actionAlert = null;
                actionOnPositiveButton?.Invoke();
            };

            buttonStack.Children.Add(positiveButton);

            content.Content = stack;

            return content;
        }

        /// <summary>
        /// Shows the lookup page as a non-modal popup aligned to the right edge at full height. The
        /// returned grid is kept in lookupview so HideLookup can dismiss it.
        /// </summary>
        internal void ShowLookup()
        {
            //display the lookup
            lookupPage.HorizontalOptions = LayoutOptions.End;
            lookupPage.VerticalOptions = LayoutOptions.FillAndExpand;

            lookupview = DisplayPopup(lookupPage);
        }

        /// <summary>
        /// Copies the lookup page's selections back to the lookup only when there is at least one,
        /// so an empty selection leaves the previous one in place. It then fades the grid and its
        /// overlay, slides the content frame (child 1) off to the right, and removes the grid after
        /// that slide ends.
        /// </summary>
        internal async void HideLookup()
        {
            //load up the selected items from lookup page
            if (lookup != null && lookupPage != null && lookupPage.SelectedItems.Count() > 0)
            {
                lookup.SelectedItems = lookupPage.SelectedItems;
            }

            //hide the lookup
            _ = lookupview.FadeTo(0, 250);
            _ = ((Grid)lookupview).Children[0].FadeTo(0, 250);
            await ((Grid)lookupview).Children[1].TranslateTo(ScreenSizeHelper.ScreenWidth, 0, 250);

            RemoveLayer(lookupview);
            activePopups.Remove(lookupview);
        }

        /// <summary>
        /// Chooses where AddLayer and RemoveLayer act: the main page grid or the title bar.
        /// </summary>
        public enum LayerType
        {
            ContentLayer,
            TitleLayer
        }

        /// <summary>
        /// Validation runs in talrarelBase on this page as a whole.
        /// </summary>
        public bool ValidateControls()
        {
            return talrarelBase.ValidateControls(this);
        }

        /// <summary>
        /// Setters are internal, so only this assembly fills in the heading and message.
        /// </summary>
        public class ToastEventArgs : EventArgs
        {
            public string ToastHeading { get; internal set; }

            public string ToastMessage { get; internal set; }
        }

        /// <summary>
        /// Builds a menu of items grouped by name and shows it as a popup near the last touch point
        /// on the owning page. The menu reports taps through Clicked and closes itself after a tap.
        /// </summary>
        public class ContextMenu
        {
            /// <summary>
            /// The page that hosts the menu popup and supplies the touch position.
            /// </summary>
            talrarelBaseContentPage3 _context;

            /// <summary>
            /// The popup grid from the last Show call. ContextMenu_OnDimensionApplied positions its
            /// content frame, and item taps close it.
            /// </summary>
            View _contextMenu;

            public event EventHandler<ContextMenuEventArgs> Clicked;

            public bool HasIcons { get; set; } = false;

            public List<ContextMenuItem> ContextMenuItems = new List<ContextMenuItem>();

            public ContextMenu(talrarelBaseContentPage3 context)
            {
                this._context = context;
            }

            /// <summary>
            /// Dividers belong to a group like other items and appear only when that group is
            /// shown.
            /// </summary>
            public void AddDivider(string menuGroup = "")
            {
                ContextMenuItem item = new ContextMenuItem(menuGroup);

                ContextMenuItems.Add(item);
            }

            public void AddContextMenuItem(string menuName, string menuCaption, IconSet menuIcon, string menuGroup = "", string menuDescription = "")
            {
                ContextMenuItem item = new ContextMenuItem(menuName, menuCaption, menuIcon, menuGroup, menuDescription);

                ContextMenuItems.Add(item);
            }

            public void AddContextMenuItem(ContextMenuItem contextMenuItem)
            {
                ContextMenuItems.Add(contextMenuItem);
            }

            /// <summary>
            /// Only items whose group matches menuGroup, ignoring case, are included; the default
            /// empty group shows items added without one. Theme values left blank keep the defaults
            /// here, and non-blank size values go through double.Parse.
            /// </summary>
            View GetMenu(string menuGroup = "")
            {
                ScrollView contextMenu = new ScrollView
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    BackgroundColor = Color.Transparent
                };

                talrarelStackLayout menuStack = new talrarelStackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0
                };

                contextMenu.Content = menuStack;

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.Padding))
                    menuStack.Padding = Util.GetThickness(Theme.talrarelStyle.ContentPage.ContextMenu.Padding);

                foreach (ContextMenuItem mi in ContextMenuItems.FindAll(item => item.Group.ToLower() == menuGroup.ToLower()))
                {
                    talrarelStackLayout menuItemStack = new talrarelStackLayout()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Padding = 10
                    };

                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.ItemPadding))
                        menuItemStack.Padding = Util.GetThickness(Theme.talrarelStyle.ContentPage.ContextMenu.ItemPadding);

                    // Dividers get no tap handler, so tapping one does nothing.
                    if (mi.isDivider)
                    {
                        talrarelBoxView divider = new talrarelBoxView()
                        {
                            DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider
                        };

                        menuItemStack.Children.Add(divider);
                    }
                    else
                    {
                        talrarelLabel caption = new talrarelLabel()
                        {
                            LabelType = LabelTypes.ItemTitle,
                            Margin = 0,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            Text = mi.Caption
                        };

                        talrarelIcon icon = new talrarelIcon("FontAwesome.otf")
                        {
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            Icon = mi.Icon,
                            Margin = 0,
                            Padding = 0,
                            IconBackgroundColor = Color.Transparent,
                            BackgroundColor = Color.Transparent
                        };

                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.CaptionTextSize))
                            caption.FontSize = double.Parse(Theme.talrarelStyle.ContentPage.ContextMenu.CaptionTextSize);

                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.CaptionTextColor))
                            caption.TextColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.ContextMenu.CaptionTextColor);

                        // Icons are added only when the menu's HasIcons is true. Their right
                        // padding equals the menu's left padding, leaving a gap before the
                        // caption.
                        if (HasIcons)
                        {
                            icon.IconPadding = new Thickness(0, 0, menuStack.Padding.Left, 0);

                            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.IconColor))
                                icon.IconColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.ContextMenu.IconColor);
                            else
                                icon.IconColor = caption.TextColor;

                            icon.FillColor = Color.Transparent;
                            icon.DotColor = Color.Transparent;

                            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.IconSize))
                                icon.IconSize = double.Parse(Theme.talrarelStyle.ContentPage.ContextMenu.IconSize);
                            else
                                icon.IconSize = caption.FontSize;


                            // This six-layer icon takes one theme colour per layer, indexes 1 to 6
                            // matching layers 0 to 5.
                            if (icon.Icon == IconSet.layered_RENTCafeLogo_6)
                            {
                                for (int i = 1; i <= 6; i++)
                                {
                                    icon.SetIconColor(Theme.GetRENTCafeColor(i), i - 1);
                                }
                            }

                            menuItemStack.Children.Add(icon);
                        }

                        if (!mi.HasIcon)//If the item doesn't have icon, just reset the color because don't want them to take up space
                            icon.IconColor = Color.Transparent;

                        // Items with a description stack the caption above it in a column; items
                        // without one put the caption straight in the row.
                        if (!string.IsNullOrWhiteSpace(mi.MenuDescription))
                        {
                            talrarelStackLayout captionStack = new talrarelStackLayout()
                            {
                                Padding = 0,
                                Margin = 0,
                                Spacing = 0,
                                BackgroundColor = Color.Transparent,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                            };

                            menuItemStack.Children.Add(captionStack);

                            caption.VerticalOptions = LayoutOptions.StartAndExpand;

                            captionStack.Children.Add(caption);

                            talrarelLabel description = new talrarelLabel()
                            {
                                LabelType = LabelTypes.ItemSubTitle,
                                Margin = 0,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                Text = mi.MenuDescription
                            };

                            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.DescriptionTextSize))
                                description.FontSize = double.Parse(Theme.talrarelStyle.ContentPage.ContextMenu.DescriptionTextSize);

                            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.DescriptionTextColor))
                                description.TextColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.ContextMenu.DescriptionTextColor);

                            captionStack.Children.Add(description);
                        }
                        else
                        {
                            menuItemStack.Children.Add(caption);
                        }

                        // An empty Name falls back to the caption. This value is what the Clicked
                        // event reports.
                        menuItemStack.Name = mi.Name == "" ? mi.Caption : mi.Name;

                        var tapped = new TapGestureRecognizer();
                        // Reports the tapped item, highlights and enlarges the stacks whose Name
                        // equals the item's Name, fades the rest, then closes the popup with a
                        // fade instead of a shrink. Every child of menuStack is a
                        // talrarelStackLayout, which the loop's cast depends on.
                        tapped.Tapped += (o, e) =>
                        {
                            ContextMenuEventArgs args = new ContextMenuEventArgs();
                            args.MenuItemName = menuItemStack.Name;

                            Clicked?.Invoke(this, args);

                            foreach (talrarelStackLayout ms in menuStack.Children)
                            {
                                if (ms.Name == mi.Name)
                                {
                                    ms.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Secondary);
                                    _ = ms.ScaleTo(1.2, 250);
                                }
                                else
                                    _ = ms.FadeTo(0, 100, Easing.Linear);

                            }

                            _context.ClosePopup(_contextMenu, false);
                        };

                        menuItemStack.GestureRecognizers.Add(tapped);
                    }


                    menuStack.Children.Add(menuItemStack);
                }

                // A blank or auto MaxHeight leaves the scroll view at its natural height; any
                // other value is parsed as a fixed height.
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.ContentPage.ContextMenu.MaxHeight) && Theme.talrarelStyle.ContentPage.ContextMenu.MaxHeight.ToLower() != "auto")
                    contextMenu.HeightRequest = double.Parse(Theme.talrarelStyle.ContentPage.ContextMenu.MaxHeight);


                return contextMenu;
            }

            /// <summary>
            /// Shows a non-modal, uncentred popup with an overlay transparency of 50. It then
            /// listens for the content frame, child 1 of the grid, to report its size so the menu
            /// can be placed at the touch point.
            /// </summary>
            public void Show(string menuGroup = "")
            {
                _contextMenu = _context.ShowPopup(GetMenu(menuGroup), false, false, 50);

                ((talrarelFrame)((Grid)_contextMenu).Children[1]).OnDimensionApplied += ContextMenu_OnDimensionApplied;

            }

            /// <summary>
            /// Moves the menu to the touch point, pulling it back in when it would run past the
            /// right or bottom edge. For example, with a touch X of 300, a width of 200 and a
            /// screen width of 400, X becomes 200. A dimension of zero or less leaves that axis
            /// unmoved.
            /// </summary>
            private void ContextMenu_OnDimensionApplied(object sender, talrarelFrame.DimensionArgs e)
            {
                double x = _context.TouchX;
                double y = _context.TouchY;

                if (x + e.Width > ScreenSizeHelper.ScreenWidth)
                    x -= (x + e.Width) - ScreenSizeHelper.ScreenWidth;

                if (y + e.Height > ScreenSizeHelper.ScreenHeight)
                    y -= (y + e.Height) - ScreenSizeHelper.ScreenHeight;

                if (e.Width > 0)
                    ((Grid)_contextMenu).Children[1].TranslationX = x;

                if (e.Height > 0)
                    ((Grid)_contextMenu).Children[1].TranslationY = y;

            }

            public class ContextMenuEventArgs : EventArgs
            {
                public string MenuItemName { get; internal set; }
            }

            /// <summary>
            /// One menu entry or divider. Group defaults to empty, which matches the default group
            /// used by Show.
            /// </summary>
            public class ContextMenuItem
            {
                public IconSet Icon { get; set; }

                public string Caption { get; set; }

                /// <summary>
                /// When false and the menu shows icons, the icon is drawn transparent.
                /// </summary>
                public bool HasIcon { get; set; } = true;

                public string Name { get; set; }

                public string Group { get; set; } = "";

                public string MenuDescription { get; set; }

                internal bool isDivider { get; set; } = false;

                public ContextMenuItem(string menuName, string menuCaption, IconSet menuIcon, string menuGroup = "", string menuDescription = "")
                {
                    Name = menuName;
                    Caption = menuCaption;
                    Group = menuGroup;
                    Icon = menuIcon;
                    MenuDescription = menuDescription;
                }

                /// <summary>
                /// Internal, so dividers are created only through AddDivider. They have no name,
                /// caption or icon.
                /// </summary>
                internal ContextMenuItem(string menuGroupForDivider)
                {
                    isDivider = true;
                    Group = menuGroupForDivider;
                }
            }
        }
    }
}
