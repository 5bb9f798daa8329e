using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Base page of the framework and the app. The page's own content is the first child of
    /// PageLayers; the slide menu (popups, lookups) and toasts are added above it in the same
    /// cell, so they cover the content.
    /// </summary>
    public class talrarelBaseContentPage : ContentPage, IMenuContainerPage
    {
        #region Variables

        View pageContent;
        Color titleBarBackgroundColor;
        IconSet titleBarNavIcon;

        //lookup control and the lookup panel it opened on this page
        internal talrarelLookup lookup;
        internal talrarelLookupPage lookupPage;

        /// <summary>
        /// The grid set as the page's content. Toasts are added to it by talrarelBase.
        /// </summary>
        internal Grid PageLayers { get; }

        #endregion

        #region Events

        /// <summary>
        /// Raised when SlideMenu is to be shown. A platform renderer that handles it shows the
        /// menu itself.
        /// </summary>
        public event EventHandler DisplaySlider;

        public event EventHandler PushNotificationEnabledPropertyChanged;

        #endregion

        #region Constructors

        public talrarelBaseContentPage() : this(0, "", "")
        {
        }

        /// <summary>
        /// When the app applies a theme, the page loads the given theme file (a blank name keeps
        /// the current one) and switches to the given variation when it is not blank.
        /// </summary>
        public talrarelBaseContentPage(long pageId, string themeFileName, string variationThemeName)
        {
            if (talrarelConfigurations.ApplyTheme)
            {
                Theme.SetTheme(pageId, themeFileName);

                if (!string.IsNullOrWhiteSpace(variationThemeName) && variationThemeName != talrarelConfigurations.DefaultThemeVariation)
                    talrarelConfigurations.DefaultThemeVariation = variationThemeName;
            }

            PageLayers = new Grid()
            {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            base.Content = PageLayers;

            titleBarBackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarBackgroundColor);

            // Without a platform slide handler the menu is shown over the page's content.
            ShowMenuAction = AddSlideMenu;
            HideMenuAction = RemoveSlideMenu;
        }

        #endregion

        #region Content and title bar

        /// <summary>
        /// The page's own content. It stays below any menu or toast.
        /// </summary>
        public new View Content
        {
            get => pageContent;
            set
            {
                if (pageContent != null)
                    PageLayers.Children.Remove(pageContent);

                pageContent = value;

                if (value != null)
                    PageLayers.Children.Insert(0, value);
            }
        }

        public talrarelMasterDetail ParentMasterDetail { get; set; }

        /// <summary>
        /// True for the pages a master-detail shows as its detail, with the menu icon.
        /// </summary>
        public bool IsDetailPage { get; set; }

        /// <summary>
        /// The page's own flag for its title bar, kept in step with the navigation bar by
        /// talrarelNavigationPage.SetHasNavigationBar.
        /// </summary>
        public bool IsVisibleTitleBar { get; set; } = true;

        /// <summary>
        /// Icon shown in the navigation bar next to the title.
        /// </summary>
        public IconSet TitleBarNavIcon
        {
            get => titleBarNavIcon;
            set
            {
                titleBarNavIcon = value;

                // The icon control picks the icon font from the icon's name.
                talrarelIcon icon = new talrarelIcon("FontAwesome.otf") { Icon = value };
                NavigationPage.SetTitleIconImageSource(this, new FontImageSource()
                {
                    Glyph = talrarelIcon.ToIconString(value),
                    FontFamily = icon.FontFamily,
                    Color = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarTextColor)
                });
            }
        }

        /// <summary>
        /// Starts with the theme's title bar colour. Setting it colours the bar of the navigation
        /// page that holds this page.
        /// </summary>
        public Color TitleBarBackgroundColor
        {
            get => titleBarBackgroundColor;
            set
            {
                titleBarBackgroundColor = value;

                if (Parent is NavigationPage navigationPage)
                    navigationPage.BarBackgroundColor = value;
            }
        }

        public void SetStatusBarVisibility(bool isVisible)
        {
            // Platforms without a status bar service leave the bar as it is.
            IStatusBar statusBar = DependencyService.Get<IStatusBar>();

            if (isVisible)
                statusBar?.ShowStatusBar();
            else
                statusBar?.HideStatusBar();
        }

        #endregion

        #region Slide menu

        public talrarelSlideMenuView SlideMenu { get; set; }
        public Action ShowMenuAction { get; set; }
        public Action HideMenuAction { get; set; }

        /// <summary>
        /// A platform renderer listening to DisplaySlider shows the menu; otherwise the page does.
        /// </summary>
        void ShowMenu()
        {
            if (DisplaySlider != null)
                DisplaySlider(this, EventArgs.Empty);
            else
                ShowMenuAction?.Invoke();
        }

        /// <summary>
        /// Places SlideMenu on the edge it slides in from; a full screen menu covers the page.
        /// </summary>
        void AddSlideMenu()
        {
            switch (SlideMenu.SliderOrientations)
            {
                case SliderOrientation.LeftToRight:
                    SlideMenu.HorizontalOptions = LayoutOptions.Start;
                    SlideMenu.VerticalOptions = LayoutOptions.Fill;
                    break;
                case SliderOrientation.RightToLeft:
                    SlideMenu.HorizontalOptions = LayoutOptions.End;
                    SlideMenu.VerticalOptions = LayoutOptions.Fill;
                    break;
                case SliderOrientation.TopToBottom:
                    SlideMenu.HorizontalOptions = LayoutOptions.Fill;
                    SlideMenu.VerticalOptions = LayoutOptions.Start;
                    break;
                case SliderOrientation.BottomToTop:
                default:
                    SlideMenu.HorizontalOptions = LayoutOptions.Fill;
                    SlideMenu.VerticalOptions = LayoutOptions.End;
                    break;
            }

            if (SlideMenu.IsFullScreen)
            {
                SlideMenu.HorizontalOptions = LayoutOptions.Fill;
                SlideMenu.VerticalOptions = LayoutOptions.Fill;
            }

            SlideMenu.Margin = new Thickness(SlideMenu.LeftMargin, 0, 0, 0);

            PageLayers.Children.Add(SlideMenu);
        }

        void RemoveSlideMenu()
        {
            if (SlideMenu != null)
                PageLayers.Children.Remove(SlideMenu);
        }

        /// <summary>
        /// Closes the slide menu. When it holds a lookup panel, the panel's selection goes to the
        /// lookup control first, if anything is selected.
        /// </summary>
        public void HideMenu()
        {
            if (SlideMenu != null && lookupPage != null && SlideMenu.Content == lookupPage.Content)
            {
                if (lookup != null && lookupPage.SelectedItems.Count() > 0)
                {
                    lookup.SelectedItems = lookupPage.SelectedItems;
                }
            }

            HideMenuAction?.Invoke();
        }

        /// <summary>
        /// Shows the view centred over a dimmed page as the slide menu, replacing any open one.
        /// Tapping the dimmed area closes it unless it is modal; with swipeToClose a downward
        /// swipe closes it.
        /// </summary>
        public View DisplayPopup(View view, bool isModal = false, bool swipeToClose = true)
        {
            Grid popupGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            BoxView popupBackgroundArea = new BoxView()
            {
                Color = Theme.GetColor("90%#4a4a4a"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            talrarelFrame popupContent = new talrarelFrame()
            {
                Padding = 0,
                CornerRadius = 10,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = view
            };

            // A transparent view gets the page background so the dimmed area does not show
            // through it.
            if (view.BackgroundColor == Color.Transparent)
                popupContent.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.BackgroundColor);

            if (!isModal)
            {
                TapGestureRecognizer popupBackgroundTapped = new TapGestureRecognizer();
                popupBackgroundTapped.Tapped += (sender, e) => HideMenu();
                popupBackgroundArea.GestureRecognizers.Add(popupBackgroundTapped);
            }

            if (swipeToClose)
            {
                SwipeGestureRecognizer popupSwiped = new SwipeGestureRecognizer() { Direction = SwipeDirection.Down };
                popupSwiped.Swiped += (sender, e) => HideMenu();
                popupGrid.GestureRecognizers.Add(popupSwiped);
            }

            popupGrid.Children.Add(popupBackgroundArea);
            popupGrid.Children.Add(popupContent);

            HideMenuAction?.Invoke();
            SlideMenu = new talrarelSliderPage(popupGrid, SliderOrientation.BottomToTop);
            ShowMenu();

            return SlideMenu;
        }

        /// <summary>
        /// Shows lookupPage, set up by the lookup control, as a panel sliding in from the right.
        /// HideMenu closes it.
        /// </summary>
        internal void ShowLookup()
        {
            HideMenuAction?.Invoke();
            SlideMenu = new talrarelSliderPage(lookupPage.Content, SliderOrientation.RightToLeft, isFullScreen: false);
            ShowMenu();
        }

        /// <summary>
        /// Back closes an open slide menu first and keeps the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (SlideMenu != null && PageLayers.Children.Contains(SlideMenu))
            {
                HideMenu();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        #endregion

        #region Toast, navigation and device

        /// <summary>
        /// Displays a toast at the bottom of the page.
        /// </summary>
        public void DisplayToast(string ToastMessage, ToastType type, string ToastHeading = "")
        {
            talrarelBase.DisplayToast(PageLayers, ToastMessage, type, ToastHeading);
        }

        /// <summary>
        /// Goes back to page. A page of the same type lower in the stack is replaced by it, and
        /// the pages between are dropped; with none, it goes in just below this page. Then this
        /// page is popped.
        /// </summary>
        public async Task PopToPage(Page page)
        {
            List<Page> stack = Navigation.NavigationStack.ToList();
            int index = stack.FindIndex(p => p.GetType() == page.GetType());

            Navigation.InsertPageBefore(page, this);

            if (index >= 0)
            {
                // The last page of the old stack is this page, which the pop removes.
                for (int i = index; i < stack.Count - 1; i++)
                {
                    Navigation.RemovePage(stack[i]);
                }
            }

            await Navigation.PopAsync();
        }

        /// <summary>
        /// Lists the stored attachments of the record in a popup; tapping one opens it in the
        /// document viewer.
        /// </summary>
        public void ShowAttachments(AttachmentObjectType objType, long objID)
        {
            talrarelStackLayout layoutAttachments = new talrarelStackLayout()
            {
                Padding = 10
            };

            layoutAttachments.Children.Add(new talrarelLabel()
            {
                Text = "Attachments",
                LabelType = LabelTypes.SectionTitle
            });

            int objectType = (int)objType;
            foreach (Attachment attachment in talrarelBaseDAL.Database.Table<Attachment>().Where(a => a.ObjectType == objectType && a.RecordId == objID).ToList())
            {
                talrarelLabel labelAttachment = new talrarelLabel()
                {
                    Text = System.IO.Path.GetFileName(attachment.FilePath),
                    LabelType = LabelTypes.ItemTitle
                };

                TapGestureRecognizer attachmentTapped = new TapGestureRecognizer();
                attachmentTapped.Tapped += async (sender, e) =>
                {
                    HideMenu();
                    await Navigation.PushModalAsync(new talrarelDocumentViewer(attachment.FilePath));
                };
                labelAttachment.GestureRecognizers.Add(attachmentTapped);

                layoutAttachments.Children.Add(labelAttachment);
            }

            DisplayPopup(layoutAttachments);
        }

        /// <summary>
        /// Takes a picture with the platform camera; a cancelled capture runs actionCancel.
        /// </summary>
        public async void ShowCamera(Action<CameraResult> actionOK, Action actionCancel)
        {
            CameraResult result = await DependencyService.Get<ICameraProvider>().TakePicture();

            if (result != null)
                actionOK?.Invoke(result);
            else
                actionCancel?.Invoke();
        }

        /// <summary>
        /// Tells the platform that the push notification setting has changed.
        /// </summary>
        public void TogglePushNotification()
        {
            PushNotificationEnabledPropertyChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
