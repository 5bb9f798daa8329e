/*
 * Shared layout and list logic for dashboard pages that show workload items, split into Mine, Team
 * and Unassigned lists that a subclass fills in RefreshVMLists. The constructor builds a filter
 * bar above a counted ListView. The filter bar holds the list-type tabs, a search entry and a sort
 * picker. Tab taps, search typing, sort changes and refreshes all end in Sort, which copies VMs
 * into a fresh ObservableCollection for the ListView. Search hides items by moving them from VMs
 * into VMTrashCan and brings them back from there, so the count label reads visible of visible
 * plus hidden. Cell action subscriptions through MessagingCenter exist only between OnAppearing
 * and OnDisappearing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using FacilityManager.Utils;
using FacilityManager.DAL;
using FacilityManager.Models;
using FacilityManager.ViewModels;
using FacilityManager.Views;
using FacilityManager.LocalizationResources;
using Xamarin.Forms;
using FacilityManager.Interfaces;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile;
using Xamarin;

namespace FacilityManager.Pages {
    /* Base Dashboard Page */
    public abstract class FMBaseDashboardPage : talrarelBaseContentPage {

        /// <summary>
        /// mListType starts as Mine, this enum's first member, because no constructor line assigns
        /// it; RefreshLocalLists also treats Mine as its fallback branch.
        /// </summary>
        public enum ListType {
            Mine,
            Team,
            Unassigned
        }

        // used to organize Work Orders, PMs, and CIs
        protected ListType mListType;
        /// <summary>
        /// After a tab switch VMs refers to the same list object as MyVMs, TeamVMs or
        /// UnassignedVMs, so the search filter's RemoveAt and Add calls change that source list as
        /// well.
        /// </summary>
        protected List<WorkloadItemVM> VMs = new List<WorkloadItemVM>();
        /// <summary>
        /// Holds the items the search filter took out of VMs; RestoreSearchTrash empties it back
        /// into VMs, and RefreshLocalLists replaces it with a new empty list.
        /// </summary>
        protected List<WorkloadItemVM> VMTrashCan = new List<WorkloadItemVM>();
        /// <summary>
        /// RefreshLocalLists reads MyVMs, TeamVMs and UnassignedVMs right after calling
        /// RefreshVMLists, and each tab click hands one of them to SwapLocalList.
        /// </summary>
        protected List<WorkloadItemVM> MyVMs = new List<WorkloadItemVM>();
        protected List<WorkloadItemVM> TeamVMs = new List<WorkloadItemVM>();
        protected List<WorkloadItemVM> UnassignedVMs = new List<WorkloadItemVM>();

        /// <summary>
        /// No line in this class assigns it; OnAppearing passes it to SyncLogDAL.GetNewSuccesses to
        /// choose which new sync successes are marked as seen.
        /// </summary>
        protected LogTypeEnum ViewableLogType;

        // Workload Button bar items
        private talrarelFrame FilterBar;
        /// <summary>
        /// The three tab frames are recoloured together by UpdateListTypeButtonUI, even when a tab
        /// was never added to WorkloadButtonStack.
        /// </summary>
        private talrarelFrame WorkloadButton;
        private talrarelFrame TeamWorkButton;
        private talrarelFrame UnassignedButton;
        private talrarelLabel WorkloadButtonText;
        private talrarelLabel TeamWorkButtonText;
        private talrarelLabel UnassignedButtonText;
        /// <summary>
        /// Shares one grid cell with SearchEntry and SortBar, so it is hidden whenever either of
        /// those is open.
        /// </summary>
        private talrarelStackLayout WorkloadButtonStack;

        // sort/search bar items
        private talrarelButton SearchBtn;
        /// <summary>
        /// Its IsVisible flag is what RefreshLocalLists and SwapLocalList use to decide whether a
        /// search is active.
        /// </summary>
        private Entry SearchEntry;
        private talrarelButton SortBtn;
        protected List<string> SortByChoices;
        private talrarelFrame SortBar;
        /// <summary>
        /// SortByPicker.SelectedIndex is cast straight to SortByEnum in Sort and SortBy_Selected,
        /// so the picker's items follow the enum's order.
        /// </summary>
        protected Picker SortByPicker;
        protected talrarelButton SortTypeBtn;
        /// <summary>
        /// SortType_Clicked flips this value and keeps it, the saved user setting, the SortTypeBtn
        /// glyph and the comparer direction in step.
        /// </summary>
        protected bool SortAsc;
        
        // ListView lists
        private talrarelStackLayout ListViewContent = new talrarelStackLayout();
        /// <summary>
        /// Sort replaces its ItemsSource rather than editing it, and each replacement triggers
        /// OnListViewPropertyChanged to refresh the count label.
        /// </summary>
        private ListView _listView;

        // search count for ListViews
        private talrarelLabel SearchCount;

        // ListView header info... like the Labor tab that has the Complete All button
        // abstract function called, impled in work order page class
        private View ListViewHeaderRight;

        // User Settings to modify definitions per user
        protected UserSettings UserSettings;

        /// <summary>
        /// Chooses the closed-items menu label and which of the WO, PM or CI sort fields in
        /// UserSettings the sort handlers write.
        /// </summary>
        private PointerTypeEnum PageType;

        protected IActivityIndicatorDialog ActivityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
        
        private FMTasksDAL taskDal;
        /// <summary>
        /// The DAL is created on first access; FullRefreshTasks is this class's only caller.
        /// </summary>
        private FMTasksDAL TaskDAL {
            get {
                if (taskDal == null) {
                    taskDal = new FMTasksDAL();
                }
                return taskDal;
            }
        }

        private SetupDAL setupDAL;
        /// <summary>
        /// The DAL is created on first access, which happens in the constructor when user settings
        /// are loaded; PullSetup builds its own separate SetupDAL.
        /// </summary>
        protected SetupDAL SetupDAL {
            get{
                if(setupDAL == null) {
                    setupDAL = new SetupDAL();
                }
                return setupDAL;
            }
        }

        private talrarelMobileStyleSheet talrarelStyle;
        /// <summary>
        /// The Theme's static style is read once and cached, so if Theme.talrarelStyle is later
        /// replaced, this page keeps the first value.
        /// </summary>
        protected talrarelMobileStyleSheet TalrarelStyle {
            get{
                if(talrarelStyle == null) {
                    talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle;
                }
                return talrarelStyle;
            }
        }
        
        

        

        /// <summary>
        /// User settings are loaded before the header views are built, so they are in place when
        /// SetSortChoices runs inside InitHeaderViews.
        /// </summary>
        public FMBaseDashboardPage(PointerTypeEnum pageType) :base(0,"","") {

            Title = Locale.myWorkload;
            
            UserSettings = SetupDAL.GetUserSettings();
            PageType = pageType;

            Padding = new Thickness(0, 0, 0, 0);

            //iOS has limited toolbar space, use ... popup menu
            if (Device.RuntimePlatform == Device.iOS) {
                
                // On iOS one toolbar icon opens HandleMoreOptions, which offers the same three
                // actions through an action sheet.
                ToolbarItems.Add(new ToolbarItem() { IconImageSource = "icon_more_dots.png", Command = new Command(HandleMoreOptions), Order = ToolbarItemOrder.Primary, Priority = 0 });

            } else {

                //Android has ... toolbar meatballmenu for the extra options
                if (PageType != PointerTypeEnum.WorkOrder || FMSession.CheckElementPermission(nameof(TaskPermissions.FM_WORKORDERSVIEWCLOSED))) {
                    // The closed-items entry always appears for PM and inspection pages, but for
                    // work orders only with FM_WORKORDERSVIEWCLOSED; HandleMoreOptions applies the
                    // same test.
                    ToolbarItems.Add(new ToolbarItem() {
                        Text = PageType == PointerTypeEnum.WorkOrder ? Locale.viewClosedWOs : PageType == PointerTypeEnum.PM ? Locale.viewClosedPMs : Locale.viewClosedInsps,
                        Command = new Command(ViewClosedItems),
                        Order = ToolbarItemOrder.Secondary
                    });
                }
                
                ToolbarItems.Add(new ToolbarItem() { Text = Locale.syncWork, Command = new Command(FullRefreshTasks), Order = ToolbarItemOrder.Secondary });
                ToolbarItems.Add(new ToolbarItem() { Text = Locale.pullSetup, Command = new Command(PullSetup), Order= ToolbarItemOrder.Secondary }); 
            }
            // InitHeaderViews runs before InitListViewContent, so any Sort triggered while the
            // picker is being set up finds _listView still null and only orders VMs.
            InitHeaderViews();
            InitListViewContent();


            // ListViewContent is read here only after InitListViewContent has replaced the empty
            // stack from its field initializer with the real list layout.
            var s = new talrarelStackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Spacing=0, Padding=0};
            s.Children.Add(FilterBar);
            s.Children.Add(ListViewContent);
            Content = s;
        }


        /// <summary>
        /// Reached through the NOTEBOOK_CLICKED message; it looks up the item's property by
        /// PropertyId and pushes that property's notebook HTML in a viewer page.
        /// </summary>
        private async void OnNotebookClicked(object sender, WorkloadItemVM vm) {
            var prop = SetupDAL.GetProperty(vm.PropertyId);
            await Navigation.PushAsync(new HTMLViewerPage(Locale.propNotebook, prop.Notebook));
        }


        /// <summary>
        /// Builds the filter bar: list-type tabs, the sort bar, and the search and sort buttons,
        /// all stacked in one grid so the click handlers can swap which one shows.
        /// </summary>
        protected void InitHeaderViews() {
            WorkloadButtonText = new talrarelLabel() { Text = Locale.workload, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 18, HorizontalOptions = LayoutOptions.Center, TextColor = Color.White, Margin = 0 };
            TeamWorkButtonText = new talrarelLabel() { Text = Locale.team, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 18, HorizontalOptions = LayoutOptions.Center, Margin = 0 };
            UnassignedButtonText = new talrarelLabel() { Text = Locale.unassigned, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 18, HorizontalOptions = LayoutOptions.Center, Margin = 0 };

            // The Mine tab starts in the Info colour; UpdateListTypeButtonUI switches the selected
            // tab to BarBackground once RefreshLocalLists runs in OnAppearing.
            WorkloadButton = new talrarelFrame { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, BackgroundColor = Color.FromHex(TalrarelStyle.Variables.Colors.Info), Content = WorkloadButtonText, GestureRecognizers = { new TapGestureRecognizer { Command = new Command(AssignedClicked) } }, Padding = 5 };
            TeamWorkButton = new talrarelFrame { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, BackgroundColor = Color.White, Content = TeamWorkButtonText, GestureRecognizers = { new TapGestureRecognizer { Command = new Command(TeamClicked) } }, Padding = 5 };
            UnassignedButton = new talrarelFrame { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, BackgroundColor = Color.White, Content = UnassignedButtonText, GestureRecognizers = { new TapGestureRecognizer { Command = new Command(UnassignedClicked) } }, Padding = 5 };

            WorkloadButtonStack = new talrarelStackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, Margin = 0, Spacing = 0, Padding = 5, Orientation = StackOrientation.Horizontal, IsVisible = false };
            WorkloadButtonStack.Children.Add(WorkloadButton);
            // The Mine tab is always added, but Team needs a positive TeamId and Unassigned needs
            // FM_SHOWUNASSIGNEDWORK, so a user with neither sees a single tab.
            if (FMSession.TeamId > 0) {
                WorkloadButtonStack.Children.Add(TeamWorkButton);
            }
            if (FMSession.CheckElementPermission(nameof(TaskPermissions.FM_SHOWUNASSIGNEDWORK))) {
                WorkloadButtonStack.Children.Add(UnassignedButton);
            }

            SortByPicker = new Picker() { Title = Locale.sortBy, Margin = 0 };
            // The handler is attached before SetSortChoices, so if that method sets SelectedIndex,
            // SortBy_Selected runs at once, saves the settings and sorts.
            SortByPicker.SelectedIndexChanged += SortBy_Selected;
            
            // The glyph follows SortAsc as it stands now; SortType_Clicked reapplies the same
            // choice after each flip.
            SortTypeBtn = new talrarelButton() { FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(), VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand, Text = SortAsc ? "\uF160" : "\uF161", FontSize = 18, TextColor = Color.Black, Margin = 0 };
            SortTypeBtn.Clicked += SortType_Clicked;
            // Star widths 4 and 1 give the picker four fifths of the row and the direction button
            // one fifth.
            Grid grid = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto},
                },
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(5,0,5,0),
            };
            grid.Children.Add(SortByPicker, 0, 0);
            grid.Children.Add(SortTypeBtn, 1, 0);

            // The sort bar stays hidden until SortBtnClicked opens it.
            SortBar = new talrarelFrame { Margin = 0, Padding = 0, BorderColor = Color.Transparent, BorderThickness = 0, IsVisible = false, Content = grid };
            SetSortChoices();

            FilterBar = new talrarelFrame { Margin = 0, Padding = 0, BorderColor = Color.FromHex(TalrarelStyle.Variables.Colors.Divider), BorderThickness = 1 };
            SearchBtn = new talrarelButton() { FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(), VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.End, Text = "\uF002", FontSize = 18, TextColor = Color.Black, BackgroundColor = Color.Transparent, Margin = 0 };
            SearchBtn.Clicked += SearchBtnClicked;
            SortBtn = new talrarelButton() { FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(), VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start, Text = "\uF0DC", FontSize = 18, TextColor = Color.Black, BackgroundColor = Color.Transparent, Margin = 0 };
            SortBtn.Clicked += SortBtnClicked;

            // Two equal star columns hold the sort button on the left and the search button on the
            // right, filling the narrow right column of grid3.
            Grid grid2 = new Grid {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto},
                    },
                Margin = 0,
            };
            grid2.Children.Add(SortBtn, 0, 0);
            grid2.Children.Add(SearchBtn, 1, 0);

            // Text starts as an empty string rather than unset, because ApplyFilter calls
            // SearchEntry.Text.ToLower directly.
            SearchEntry = new Entry {   Placeholder = Locale.search, 
                                        HorizontalOptions = LayoutOptions.FillAndExpand, 
                                        VerticalOptions = LayoutOptions.Center, 
                                        Text = "", 
                                        IsVisible = false,
                                        Margin = new Thickness(5, 0, 0, 0),
                                        
                                        Keyboard = Keyboard.Create(KeyboardFlags.None)};

            var grid3 = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                                    {
                                                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                                                },
                RowDefinitions =
                                    {
                                                    new RowDefinition { Height = GridLength.Auto },
                                                                },
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = 0
            };

            // The tab stack, search entry and sort bar all sit in column 0, row 0 and overlap. The
            // click handlers keep at most one of them visible: the tabs by default, and search or
            // sort while open.
            WorkloadButtonStack.IsVisible = true;
            SearchEntry.IsVisible = false;
            grid3.Children.Add(SearchEntry, 0, 0);
            grid3.Children.Add(WorkloadButtonStack, 0, 0);
            grid3.Children.Add(SortBar, 0, 0);
            // The button pair sits in column 1 and stays visible in every mode, so the user can
            // always close search or sort.
            grid3.Children.Add(grid2, 1, 0);

            FilterBar.Content = grid3;
        }

        /// <summary>
        /// GetListViewHeaderRightView is called from the base constructor, before any subclass
        /// constructor body has run, so subclass fields set there are not yet assigned.
        /// </summary>
        protected void InitListViewContent() {
            ListViewHeaderRight = GetListViewHeaderRightView();
            
            SearchCount = new talrarelLabel { LabelType = LabelTypes.Heading, HorizontalOptions = LayoutOptions.StartAndExpand, Margin = 10};
            var horzStack = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, Padding = 0, Margin = 0 };
            horzStack.Children.Add(SearchCount);
            horzStack.Children.Add(ListViewHeaderRight);
            
            var countFrame = new talrarelFrame { Content = horzStack, Padding = 0, Margin = 0, BorderColor = Color.FromHex(TalrarelStyle.Variables.Colors.Divider), BorderThickness = 1, BackgroundColor = Color.White };

            // Cells are recycled between rows, and pull-to-refresh runs the same full sync as the
            // toolbar's sync entry.
            _listView = new ListView(ListViewCachingStrategy.RecycleElement) {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(FMDashboardListItemCell)),
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                RefreshCommand = new Command(FullRefreshTasks),
                Margin = 0,
                ItemsSource = new List<WorkloadItemVM>()
            };
            _listView.PropertyChanged += OnListViewPropertyChanged;
            _listView.ItemSelected += OnItemSelected;
            // Clearing the selection lets the same row be tapped again. Setting SelectedItem to
            // null raises ItemSelected once more, so OnItemSelected also receives events with a
            // null item.
            _listView.ItemSelected += (object sender, SelectedItemChangedEventArgs e) => _listView.SelectedItem = null; //null after
            
            var listViewFrame = new talrarelFrame {
                Content = _listView,
                Padding = 1,
                Margin = 0,
                BorderColor = Color.FromHex(TalrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var listViewStack = new talrarelStackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 10, 10, 0) };
            listViewStack.Children.Add(countFrame);
            listViewStack.Children.Add(listViewFrame);
            listViewStack.Spacing = 0;
            ListViewContent = listViewStack;
        }

        /// <summary>
        /// With 3 items visible and 5 hidden by search, activeCount is 3 and total is 8, and both
        /// are passed into the Locale.of format.
        /// </summary>
        private void SetSearchCountText() {

            var activeCount = VMs.Count;
            var total = activeCount + VMTrashCan.Count;

            SearchCount.Text = string.Format(Locale.of, activeCount, total);
        }
        /// <summary>
        /// Called once, while the list header is built in the base constructor.
        /// </summary>
        protected abstract View GetListViewHeaderRightView();
        /// <summary>
        /// Runs at the start of each RefreshLocalLists call, which then points VMs at the MyVMs,
        /// TeamVMs or UnassignedVMs list for the current tab.
        /// </summary>
        protected abstract void RefreshVMLists();
        
        /// <summary>
        /// The trash list is replaced, not restored, so counts start from whatever RefreshVMLists
        /// produced. VMs then points at the current tab's list and is either re-filtered against
        /// the open search text or simply sorted.
        /// </summary>
        protected void RefreshLocalLists() {
            this.VMTrashCan = new List<WorkloadItemVM>();
            this.RefreshVMLists();
            if(this.mListType == ListType.Unassigned) {
                VMs = UnassignedVMs;
            }else if(this.mListType == ListType.Team) {
                VMs = TeamVMs;
            }else {
                VMs = MyVMs;
            }
            // This is what first gives the tabs their selected and unselected colours on each
            // appearance.
            UpdateListTypeButtonUI();

            // Both branches end in Sort, because ApplyFilter calls Sort itself, so ItemsSource is
            // always republished.
            if(SearchEntry.IsVisible && !string.IsNullOrEmpty(SearchEntry.Text)) {
                ApplyFilter();
            }else {
                Sort();
            }
        }
        /// <summary>
        /// RestoreSearchTrash runs before VMs is reassigned, so hidden items go back into the list
        /// VMs still refers to, the previous tab's list, before switching.
        /// </summary>
        protected void SwapLocalList(List<WorkloadItemVM> vms) {
            RestoreSearchTrash();
            VMs = vms;
            if(SearchEntry.IsVisible && !string.IsNullOrEmpty(SearchEntry.Text)) {
                ApplyFilter();
            }else {
                Sort();
            }
        }


        protected override void OnAppearing() {
            base.OnAppearing();
            // Handlers are keyed to this page instance; the matching Unsubscribe calls in
            // OnDisappearing stop this page from reacting to cell messages while another page is
            // on top.
            MessagingCenter.Subscribe<FMDashboardListItemCell, WorkloadItemVM>(this, "ACTION_CLICKED", (sender, vm) => {
                OnActionClicked(sender, vm);
            });
            MessagingCenter.Subscribe<FMDashboardListItemCell, WorkloadItemVM>(this, "NOTEBOOK_CLICKED", (sender, vm) => {
                OnNotebookClicked(sender, vm);
            });
            // Lists are rebuilt on every appearance, so edits made on pushed pages show up when
            // the user navigates back.
            RefreshLocalLists();

            var dal = new SyncLogDAL();
            // New sync successes of this page's log type are marked seen each time the page
            // appears.
            dal.MarkLogsSeen(dal.GetNewSuccesses(ViewableLogType));
        }
        protected override void OnDisappearing() {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<FMDashboardListItemCell, WorkloadItemVM>(this, "ACTION_CLICKED");
            MessagingCenter.Unsubscribe<FMDashboardListItemCell, WorkloadItemVM>(this, "NOTEBOOK_CLICKED");
        }

        /// <summary>
        /// Also receives the null-item event raised when the selection is cleared after each tap.
        /// </summary>
        protected abstract void OnItemSelected(object sender, SelectedItemChangedEventArgs e);
        protected abstract void OnActionClicked(object sender, WorkloadItemVM vm);
        /// <summary>
        /// Shows the refresh spinner and disables the list while SyncRework runs; alerts on failure
        /// or exception; and then rebuilds local lists from stored data. An expired login instead
        /// alerts and pops to the root page without rebuilding.
        /// </summary>
        protected async void FullRefreshTasks() {
            _listView.IsRefreshing = true;
            _listView.IsEnabled = false;
            DALResponse<FMTasks> response = null;
            try {
                response = await TaskDAL.SyncRework();
                if (response.AuthenticationRequired) {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    //login page will refresh when we access it from here
                    await Navigation.PopToRootAsync();
                    return;
                }
                // A NotAttempted response gives neither an alert nor a queue clear, but the local
                // lists are still rebuilt below.
                if (!response.NotAttempted) {
                    if (!response.Success) {
                        await DisplayAlert(Locale.err_err, response.ErrorMessage, Locale.ok);
                    } else {
                        //clear indicators because we pulled down full list
                        var qdal = new SyncQueueDAL();
                        qdal.ClearSyncQueue();
                    }
                }
            }catch(Exception e) {
                await DisplayAlert(Locale.err_err, e.Message, Locale.ok);
            }
            // This also runs after a failed sync or an exception, so the list always shows the
            // locally stored data.
            RefreshLocalLists();
            _listView.IsEnabled = true;
            _listView.IsRefreshing = false;

        }
        /// <summary>
        /// Unlike FullRefreshTasks, this has no NotAttempted check and does not rebuild the local
        /// lists afterwards; only login expiry and errors are reported.
        /// </summary>
        protected async void PullSetup() {
            try {
                SetupDAL dal = new SetupDAL();
                var response = await dal.PullSetup();
                if (response.AuthenticationRequired) {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    //login page will refresh when we access it from here
                    await Navigation.PopToRootAsync();
                    return;
                }
                if (!response.Success) {
                    await DisplayAlert(Locale.err_pullSetup, response.ErrorMessage, Locale.ok);
                }
            }catch(Exception e) {
                await DisplayAlert(Locale.err_err, e.Message, Locale.ok);
            }
        }

        /// <summary>
        /// Tapping the tab that is already selected does nothing, which avoids a needless restore
        /// and re-sort.
        /// </summary>
        private void AssignedClicked() {
            if(this.mListType != ListType.Mine) {
                this.mListType = ListType.Mine;
                UpdateListTypeButtonUI();
                SwapLocalList(this.MyVMs);
            }
        }
        private void TeamClicked() {
            if (this.mListType != ListType.Team) {
                this.mListType = ListType.Team;
                UpdateListTypeButtonUI();
                SwapLocalList(this.TeamVMs);
            }
        }

        private void UnassignedClicked() {
            if (this.mListType != ListType.Unassigned) {
                this.mListType = ListType.Unassigned;
                UpdateListTypeButtonUI();
                SwapLocalList(this.UnassignedVMs);
            }
        }
        /// <summary>
        /// The selected tab gets the BarBackground colour with white text; the other two are reset
        /// to white with black text.
        /// </summary>
        private void UpdateListTypeButtonUI() {
            if(this.mListType == ListType.Mine) {
                WorkloadButton.BackgroundColor = Color.FromHex(TalrarelStyle.Variables.Colors.BarBackground);
                WorkloadButtonText.TextColor = Color.White;

                TeamWorkButton.BackgroundColor = Color.White;
                TeamWorkButtonText.TextColor = Color.Black;

                UnassignedButton.BackgroundColor = Color.White;
                UnassignedButtonText.TextColor = Color.Black;
            }else if(this.mListType == ListType.Team) {
                WorkloadButton.BackgroundColor = Color.White;
                WorkloadButtonText.TextColor = Color.Black;

                TeamWorkButton.BackgroundColor = Color.FromHex(TalrarelStyle.Variables.Colors.BarBackground);
                TeamWorkButtonText.TextColor = Color.White;

                UnassignedButton.BackgroundColor = Color.White;
                UnassignedButtonText.TextColor = Color.Black;

            }else {
                WorkloadButton.BackgroundColor = Color.White;
                WorkloadButtonText.TextColor = Color.Black;

                TeamWorkButton.BackgroundColor = Color.White;
                TeamWorkButtonText.TextColor = Color.Black;

                UnassignedButton.BackgroundColor = Color.FromHex(TalrarelStyle.Variables.Colors.BarBackground);
                UnassignedButtonText.TextColor = Color.White;
            }
            
        }



        /// <summary>
        /// A second tap on search closes it through SetFilterBarContentFilter, which clears the
        /// text and shows every item again.
        /// </summary>
        private void SearchBtnClicked(object sender, EventArgs e) {
            //textView already visible, treat as accept button being clicked
            if (SearchEntry.IsVisible) {
                SetFilterBarContentFilter();
            } else {
                ToggleSearchEntry(true);
                ToggleSortBar(false);
                WorkloadButtonStack.IsVisible = false;
            }
        }
        /// <summary>
        /// Opening sort hides search and the tabs; a second tap closes it the same way search
        /// closes.
        /// </summary>
        private void SortBtnClicked(object sender, EventArgs e) {
            //sort visible, treat as accept button being clicked
            if (SortBar.IsVisible) {
                SetFilterBarContentFilter();
            } else {
                ToggleSearchEntry(false);
                ToggleSortBar(true);
                WorkloadButtonStack.IsVisible = false;
            }
        }

        /// <summary>
        /// Hiding the search entry first unhooks TextChanged, so clearing Text does not set off a
        /// filter pass. Hidden items are then restored, and ApplyFilter runs with empty text, which
        /// also re-sorts and republishes the list.
        /// </summary>
        protected void SetFilterBarContentFilter() {
            ToggleSearchEntry(false);
            ToggleSortBar(false);
            SearchEntry.Text = "";
            RestoreSearchTrash();
            ApplyFilter();
            WorkloadButtonStack.IsVisible = true;
        }
        /// <summary>
        /// The open state is marked by Info-coloured text on a DisabledText background, and closing
        /// resets the button to black on transparent.
        /// </summary>
        private void ToggleSortBar(bool activate) {
            if (activate) {
                SortBar.IsVisible = true;
                SortBtn.TextColor = Color.FromHex(TalrarelStyle.Variables.Colors.Info);
                SortBtn.BackgroundColor = Color.FromHex(TalrarelStyle.Variables.Colors.DisabledText);
            } else {
                SortBar.IsVisible = false;
                SortBtn.TextColor = Color.Black;
                SortBtn.BackgroundColor = Color.Transparent;
            }
        }
        /// <summary>
        /// TextChanged is attached only while the entry is visible, so typing filters live and
        /// programmatic text changes made while hidden do not.
        /// </summary>
        private void ToggleSearchEntry(bool activate) {
            if (activate) {
                SearchEntry.IsVisible = true;
                SearchBtn.TextColor = Color.FromHex(TalrarelStyle.Variables.Colors.Info);
                SearchBtn.BackgroundColor = Color.FromHex(TalrarelStyle.Variables.Colors.DisabledText);
                SearchEntry.TextChanged += SearchEntry_TextChanged;
            } else {
                SearchEntry.IsVisible = false;
                SearchBtn.TextColor = Color.Black;
                SearchBtn.BackgroundColor = Color.Transparent;
                SearchEntry.TextChanged -= SearchEntry_TextChanged;
            }
        }

        /// <summary>
        /// Walks backward so each RemoveAt leaves the indexes still to be visited in place.
        /// Restored items are appended unsorted, and every caller sorts afterwards.
        /// </summary>
        private void RestoreSearchTrash() {
            for(var x = VMTrashCan.Count-1; x >= 0; x--) {
                var vm = VMTrashCan[x];
                VMTrashCan.RemoveAt(x);
                VMs.Add(vm);
            }
        }
        /* run filter on VMs, or VMTrashcan if checkTrashcan is true*/
        private void ApplyFilter(bool checkTrashcan = false) {

            // Clearing ItemsSource detaches the list while VMs is edited. Both this assignment and
            // the one in Sort raise the ItemsSource change that updates the count label.
            _listView.ItemsSource = null;

            // For example "Pump, room 2" becomes ["pump", "", "room", "2"], because the comma and
            // the following space each split, leaving an empty term between them.
            List<string> filterArray = SearchEntry.Text.ToLower().Split(new char[] { ' ', ',', '\t', '\n' }).ToList();

            // Every call in this class uses the default false, so the trash branch only runs if a
            // subclass asks for it.
            if (checkTrashcan) {
                for (int x = VMTrashCan.Count - 1; x >= 0; x--) {
                    WorkloadItemVM vm = VMTrashCan[x];
                    if (WorkloadItemVM.Filter(filterArray, vm)) {
                        VMTrashCan.RemoveAt(x);
                        VMs.Add(vm);
                    }
                }
            } else {
                // Walks backward so removing an item does not shift the indexes still to be
                // checked.
                for (int x = VMs.Count-1; x >= 0; x--) {
                    WorkloadItemVM vm = VMs[x];
                    if (!WorkloadItemVM.Filter(filterArray, vm)) {
                        //outside the filter string, etst to Trashcan
                        VMs.RemoveAt(x);
                        VMTrashCan.Add(vm);
                    }
                }
            }
            Sort();
        }

        private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e) {
            // Null old or new text counts as empty. So going from "pum" to "pump" only rechecks
            // VMs, while "pump" to "pum" or "pump" to "fans" restores everything first.
            string oldText = e.OldTextValue != null ? e.OldTextValue : "";
            string newText = e.NewTextValue != null ? e.NewTextValue : "";
            // A shorter or same-length search may be a different term, so all hidden items are
            // restored and the whole list is filtered again; a longer one can only hide more, so
            // only VMs is rechecked.
            if (oldText.Length >= newText.Length) {
                RestoreSearchTrash();
            }
            ApplyFilter();
        }

        /// <summary>
        /// The event fires on every ItemsSource assignment, including the null set in ApplyFilter,
        /// so the count updates twice per filter pass.
        /// </summary>
        private void OnListViewPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "ItemsSource") {
                this.SetSearchCountText();
            }
        }

        /// <summary>
        /// The iOS replacement for the Android overflow menu. It compares the answer by calling
        /// Equals on the label strings, so a null answer matches nothing and no action runs.
        /// </summary>
        protected async void HandleMoreOptions() {

            var options = new List<string>();

            var viewClosedOption = PageType == PointerTypeEnum.WorkOrder ? Locale.viewClosedWOs : PageType == PointerTypeEnum.PM ? Locale.viewClosedPMs : Locale.viewClosedInsps;

            if (PageType != PointerTypeEnum.WorkOrder || FMSession.CheckElementPermission(nameof(TaskPermissions.FM_WORKORDERSVIEWCLOSED))) {
                options.Add(viewClosedOption);
            }

            options.Add(Locale.syncWork);
            options.Add(Locale.pullSetup);

            var answer = await DisplayActionSheet(Locale.chooseAction, Locale.cancel, null, options.ToArray());

            if (viewClosedOption.Equals(answer)) {
                ViewClosedItems();
            }else if (Locale.syncWork.Equals(answer)) {
                FullRefreshTasks();
            }else if (Locale.pullSetup.Equals(answer)) {
                PullSetup();
            }
        }
        /// <summary>
        /// Reached from the Android overflow entry or the iOS action sheet.
        /// </summary>
        protected abstract void ViewClosedItems();

        /// <summary>
        /// Stores the picked index in the sort field for this page type and persists it. A page
        /// type other than CI, PM or WorkOrder is still sorted but saves nothing.
        /// </summary>
        protected void SortBy_Selected(object sender, EventArgs e) {
            if (PageType == PointerTypeEnum.CommInspection) {
                UserSettings.CISortBy = (SortByEnum)SortByPicker.SelectedIndex;
            } else if (PageType == PointerTypeEnum.PM) {
                UserSettings.PMSortBy = (SortByEnum)SortByPicker.SelectedIndex;
            } else if (PageType == PointerTypeEnum.WorkOrder) {
                UserSettings.WOSortBy = (SortByEnum)SortByPicker.SelectedIndex;
            }
            SetupDAL.UpdateUserSettings(UserSettings);
            Sort();
        }

        /// <summary>
        /// Flips the direction, saves it in the field for this page type, swaps the button glyph,
        /// and re-sorts.
        /// </summary>
        protected void SortType_Clicked(object sender, EventArgs e) {

            SortAsc = !SortAsc;
            if (PageType == PointerTypeEnum.CommInspection) {
                UserSettings.CISortAsc = SortAsc;
            } else if (PageType == PointerTypeEnum.PM) {
                UserSettings.PMSortAsc = SortAsc;
            } else if (PageType == PointerTypeEnum.WorkOrder) {
                UserSettings.WOSortAsc = SortAsc;
            }
            SetupDAL.UpdateUserSettings(UserSettings);

            SortTypeBtn.Text = SortAsc ? "\uF160" : "\uF161";

            Sort();
        }

        protected void Sort() {
            // ItemsSource receives a copy of VMs, so later changes to VMs do not show until the
            // next Sort.
            VMs.Sort(new WorkloadItemVMComparer(sortBy: (SortByEnum)SortByPicker.SelectedIndex, ascending: SortAsc));
            //if RE-sorting is needed, can't just use '.Sort()' here, we need to set the ListView to null then back again, 
            // otherwise the Presented list doesn't resort
            if (_listView != null) { 
                _listView.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<WorkloadItemVM>(VMs);
            }
        }
        /// <summary>
        /// Called from the base constructor through InitHeaderViews, after SortByPicker and
        /// SortTypeBtn exist but before the ListView is created.
        /// </summary>
        protected abstract void SetSortChoices();
    }
}
