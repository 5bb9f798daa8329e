/*
 * Searches the server for closed work orders and lists them, with a local text filter over the
 * results. The user picks a creation period, whether to include completed and cancelled orders, a
 * property and a tenant, or instead types one work order number, which takes precedence over the
 * other filters. After a search that returns rows, the filter panel collapses to a one-line
 * summary and a search box is inserted above the list. The text filter moves row view models
 * between the shown list and a hidden list, and the count label reads both lists. Tapping a row's
 * action or notebook opens another page; those taps arrive as messages, which this page listens
 * for only while it is visible.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using TALRAREL.Mobile.Controls;
using Plugin.Connectivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using FacilityManager.Controls;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.ViewModels;
using FacilityManager.Views;

using LocRes = FacilityManager.LocalizationResources.Locale;
using Entry = Xamarin.Forms.Entry;
using ListView = Xamarin.Forms.ListView;
using Picker = Xamarin.Forms.Picker;

namespace FacilityManager.Pages
{
    public class ClosedWOListPage : TALRAREL.Mobile.Views.talrarelBaseContentPage
    {
        #region Variables

        private TALRAREL.Mobile.Utils.Theme.talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// Reads the shared theme style sheet on first access and reuses that reference afterwards;
        /// colors for buttons and frame borders come from it.
        /// </summary>
        private TALRAREL.Mobile.Utils.Theme.talrarelMobileStyleSheet talrarelStyle
        {
            get
            {
                if (_talrarelStyle == null)
                {
                    _talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle;
                }

                return _talrarelStyle;
            }
        }

        private SetupDAL _setupDAL;
        /// <summary>
        /// Created on first use and then kept for the page's lifetime; the constructor loads
        /// tenants and properties through it, and later handlers reuse the same instance to rebuild
        /// the tenant list and fetch a property's notebook.
        /// </summary>
        private SetupDAL SetupDAL
        {
            get
            {
                if (_setupDAL == null)
                {
                    _setupDAL = new SetupDAL();
                }

                return _setupDAL;
            }
        }

        private talrarelFrame HeaderFrame;
        private talrarelButton CollapseFilters;
        /// <summary>
        /// HeaderFilters and ReadOnlyFilters take turns as the single child of the header frame's
        /// stack layout; the expand and collapse handlers swap them.
        /// </summary>
        private Grid HeaderFilters;
        private Grid ReadOnlyFilters;
        /// <summary>
        /// Built by InitSearchBox but only placed in the page content while the filters are
        /// collapsed and the last search returned rows.
        /// </summary>
        private Grid SearchBox;

        private talrarelLabel FiltersText;
        private talrarelButton ExpandFilters;
        private Picker CreatedPicker;
        private LookupControl PropertyLookup;
        private LookupControl TenantLookup;
        private Switch IncludeCompleted;
        private Switch IncludeCancelled;
        private Button SearchButton;
        private Entry SearchBar;
        private Entry WoNumFilter;

        private talrarelFrame ListViewHeaderFrame;
        private talrarelLabel SearchCount;
        private ListView WorkOrderListView;

        /// <summary>
        /// Raw work orders from the last search; OnActionClicked looks rows up here by ID, and the
        /// expand and collapse handlers use its count to decide whether the search box is in the
        /// content.
        /// </summary>
        private List<WorkOrder> MyWOs;
        /// <summary>
        /// Rows currently shown; it is the ListView's ItemsSource after each search and filter
        /// pass.
        /// </summary>
        private List<WorkloadItemVM> MyWOVMs;
        /// <summary>
        /// Rows hidden by the text filter; rows are moved, not copied, between this list and
        /// MyWOVMs, so the two together hold every row of the last search.
        /// </summary>
        private List<WorkloadItemVM> VMTrashCan = new List<WorkloadItemVM>();

        #endregion

        #region Constructors

        public ClosedWOListPage() : base()
        {
            Title = LocRes.closedWOs;
            // Keeps the page inside the iOS safe area so the header is not drawn under the status
            // bar or the screen's rounded corners.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            MyWOs = new List<WorkOrder>();
            MyWOVMs = new List<WorkloadItemVM>();

            CollapseFilters = new talrarelButton
            {
                IsPrimary = true,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,

                Text = TALRAREL.Mobile.Utils.EnumsHelper.GetDescription(TALRAREL.Mobile.Utils.IconSet.md_Keyboard_Arrow_Up).ToString(),
                FontFamily = MaterialIconsUtil.GetMIPlatformFontFamily(),
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                FontSize = 16,
                BackgroundColor = Color.Transparent,
                Padding = 0
            };
            // The collapse button sits inside the editable filter grid, so it is only reachable
            // while the filters are expanded.
            CollapseFilters.Clicked += CollapseFilters_Clicked;

            var createdLabel = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption,
                Text = LocRes.created_Uppercase
            };
            CreatedPicker = new Picker
            {
                Title = LocRes.created_Uppercase,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = Common.GetTimePeriodOptions(),
                ItemDisplayBinding = new Binding("Name")
            };
            // Preselects the first period so a search can run without touching the picker; the
            // search handler still rejects a null selection.
            CreatedPicker.SelectedIndex = 0;

            var tenantLabel = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption,
                Text = LocRes.tenant
            };
            // Starts with every tenant; PropertyLookup_OnLookupAction narrows this list once a
            // property is chosen.
            TenantLookup = new LookupControl(false, true)
            {
                Placeholder = LocRes.select_lease,
                Items = SetupDAL.GetTenants()
            };

            var propLabel = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption,
                Text = LocRes.prop
            };
            PropertyLookup = new LookupControl(false, true)
            {
                Placeholder = LocRes.select_prop
            };
            var props = SetupDAL.GetProperties();
            PropertyLookup.Items = props;
            PropertyLookup.IsEnabled = true;
            // Choosing a property rebuilds the tenant list so that only tenants of that property
            // can be picked.
            PropertyLookup.OnLookupAction += PropertyLookup_OnLookupAction;

            var woNumLabel = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption,
                Text = LocRes.woFullNum
            };
            WoNumFilter = new Entry
            {
                Placeholder = LocRes.woFullNum,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = "",
                Margin = new Thickness(5, 0, 0, 0),
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            var completedLbl = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption,
                Text = LocRes.includeCompleted
            };
            IncludeCompleted = new Switch()
            {
                Margin = 0,
                HorizontalOptions = LayoutOptions.Start,
                IsToggled = true
            };
            // Keeps at least one of the two switches on: turning off the last one turns the other
            // back on. For example, with Completed on and Cancelled off, switching Completed off
            // sets Cancelled on; that raises Cancelled's handler, which finds one switch on and
            // changes nothing more.
            IncludeCompleted.Toggled += (object sender, ToggledEventArgs e) =>
            {
                if (IncludeCancelled.IsToggled == false && IncludeCompleted.IsToggled == false)
                {
                    IncludeCancelled.IsToggled = true;
                }
            };
            var cancelLbl = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption,
                Text = LocRes.includeCanceled
            };
            IncludeCancelled = new Switch()
            {
                Margin = 0,
                HorizontalOptions = LayoutOptions.Start,
                IsToggled = true
            };
            // Mirror of the Completed handler, so neither switch can be the last one turned off.
            IncludeCancelled.Toggled += (object sender, ToggledEventArgs e) =>
            {
                if (IncludeCompleted.IsToggled == false && IncludeCancelled.IsToggled == false)
                {
                    IncludeCompleted.IsToggled = true;
                }
            };

            // Four auto columns keep the labels and switches packed to the left, and the trailing
            // star column takes any leftover width.
            var switchStack = new Grid()
            {
                ColumnSpacing = 5,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                }
            };
            switchStack.Children.Add(completedLbl, 0, 0);
            switchStack.Children.Add(IncludeCompleted, 1, 0);
            switchStack.Children.Add(cancelLbl, 2, 0);
            switchStack.Children.Add(IncludeCancelled, 3, 0);

            SearchButton = new talrarelButton
            {
                Margin = new Thickness(0, 0, 0, 5),
                IsPrimary = true,
                Text = LocRes.search,
                TextColor = Color.White
            };
            SearchButton.Clicked += SearchButton_Clicked;

            // Three columns: labels in an auto column, then fields in a 5-star column and a 1-star
            // column, the narrow one also holding the collapse button in row 0; one auto row each
            // for period, property, tenant, switches, work order number and the search button.
            HeaderFilters = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnSpacing = 16
            };
            HeaderFilters.Children.Add(CollapseFilters, 2, 0);
            HeaderFilters.Children.Add(createdLabel, 0, 0);
            HeaderFilters.Children.Add(CreatedPicker, 1, 0);

            HeaderFilters.Children.Add(propLabel, 0, 1);
            // This overload takes left, right, top and bottom edges, so the lookup spans columns 1
            // and 2 of row 1 and fills both field columns.
            HeaderFilters.Children.Add(PropertyLookup, 1, 3, 1, 2);

            HeaderFilters.Children.Add(tenantLabel, 0, 2);
            HeaderFilters.Children.Add(TenantLookup, 1, 3, 2, 3);

            // The switch row spans all three columns, from column 0 up to edge 3.
            HeaderFilters.Children.Add(switchStack, 0, 3, 3, 4);

            HeaderFilters.Children.Add(woNumLabel, 0, 4);
            HeaderFilters.Children.Add(WoNumFilter, 1, 3, 4, 5);

            HeaderFilters.Children.Add(SearchButton, 0, 3, 5, 6);

            ExpandFilters = new talrarelButton
            {
                IsPrimary = true,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,

                Text = TALRAREL.Mobile.Utils.EnumsHelper.GetDescription(TALRAREL.Mobile.Utils.IconSet.md_Keyboard_Arrow_Down).ToString(),
                FontFamily = MaterialIconsUtil.GetMIPlatformFontFamily(),
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                FontSize = 16,
                BackgroundColor = Color.Transparent
            };
            ExpandFilters.Clicked += ExpandFilters_Clicked;

            FiltersText = new talrarelLabel
            {
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption
            };
            // Collapsed view: the summary text takes the star column and the expand button the
            // auto column at the right.
            ReadOnlyFilters = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            ReadOnlyFilters.Children.Add(ExpandFilters, 1, 0);
            ReadOnlyFilters.Children.Add(FiltersText, 0, 0);

            // Must run before any search, because the search handler clears SearchBar.Text and the
            // collapse handler inserts SearchBox.
            InitSearchBox();

            // The inner stack layout always holds exactly one child, starting with the editable
            // filters; the expand and collapse handlers both replace the child at index 0.
            HeaderFrame = new talrarelFrame()
            {
                Margin = 10,
                Padding = 5,
                BorderThickness = 3,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                Content = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    Children =
                     {
                         HeaderFilters
                     }
                }
            };

            // Starts with an empty list; every search and every filter pass replaces ItemsSource.
            WorkOrderListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(FMDashboardListItemCell)),
                HasUnevenRows = true,
                IsPullToRefreshEnabled = false,
                Margin = 0,
                ItemsSource = new List<WorkloadItemVM>()
            };
            // Clears the selection at once so rows never stay highlighted; row actions come
            // through the cells' messages instead of selection.
            WorkOrderListView.ItemSelected += (sender, e) =>
            {
                WorkOrderListView.SelectedItem = null;
            };
            // The row count label is refreshed each time ItemsSource is assigned.
            WorkOrderListView.PropertyChanged += OnListViewPropertyChanged;

            SearchCount = new talrarelLabel
            {
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = 10
            };

            // Hidden until a search returns at least one row, so an empty result shows no count.
            ListViewHeaderFrame = new talrarelFrame
            {
                Content = SearchCount,
                Padding = 0,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                BackgroundColor = Color.White,
                IsVisible = false
            };

            talrarelStackLayout WOList = new talrarelStackLayout
            {
                Spacing = 0,
                Padding = 0,
                Margin = 0,
                Children =
                {
                    ListViewHeaderFrame,
                    WorkOrderListView
                }
            };

            Content = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = 0,
                Children =
                {
                    HeaderFrame,
                    WOList
                }
            };
        }

        #endregion

        #region Overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing here and unsubscribing in OnDisappearing means taps are handled only
            // while this page is on screen, and returning to it does not leave a duplicate
            // subscription behind.
            MessagingCenter.Subscribe<FMDashboardListItemCell, WorkloadItemVM>(this,
                "ACTION_CLICKED", (sender, vm) =>
                {
                    OnActionClicked(sender, vm);
                });
            MessagingCenter.Subscribe<FMDashboardListItemCell, WorkloadItemVM>(this,
                "NOTEBOOK_CLICKED", (sender, vm) =>
                {
                    OnNotebookClicked(sender, vm);
                });
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<FMDashboardListItemCell, WorkloadItemVM>(this,
                "ACTION_CLICKED");
            MessagingCenter.Unsubscribe<FMDashboardListItemCell, WorkloadItemVM>(this,
                "NOTEBOOK_CLICKED");
            base.OnDisappearing();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Puts the editable filters back in the header frame. When results exist, the collapse
        /// handler will have inserted SearchBox at content index 1, so removing index 1 takes it
        /// out again: [HeaderFrame, SearchBox, WOList] becomes [HeaderFrame, WOList]. This pairing
        /// relies on MyWOs not changing between collapse and expand.
        /// </summary>
        private void ExpandFilters_Clicked(object sender, EventArgs e)
        {
            ((HeaderFrame.Content as StackLayout).Children as IList<View>).RemoveAt(0);
            (HeaderFrame.Content as StackLayout).Children.Add(HeaderFilters);
            if (MyWOs.Count() > 0)
            {
                (Content as talrarelStackLayout).Children.RemoveAt(1);
            }
        }

        /// <summary>
        /// Builds a one-line summary of the current filters, swaps it in for the editable grid,
        /// and, when there are results, inserts the search box between the header and the list.
        /// </summary>
        private void CollapseFilters_Clicked(object sender, EventArgs e)
        {
            var selectedTimePeriod = CreatedPicker.SelectedItem as Common.TimePeriodOption;
            var includeCompleted = IncludeCompleted.IsToggled;
            var includeCancelled = IncludeCancelled.IsToggled;
            string tenLastName = "";
            var selectedTenant = TenantLookup.GetSelectedItems().FirstOrDefault() as Tenant;
            if (selectedTenant != null)
            {
                tenLastName = selectedTenant.LastName;
            }
            var selectedProp = PropertyLookup.GetSelectedItems().FirstOrDefault() as Property;
            var selectedPropName = selectedProp == null ? "" : selectedProp.Name;
            long woNum;
            // Uses the same parse test as the search handler, so the summary matches the search
            // that ran: a number that parses shows only the work order number, while empty or
            // non-numeric text falls back to the full filter description.
            if (long.TryParse(WoNumFilter.Text, out woNum))
            {
                FiltersText.Text = $"{LocRes.woFullNum}{woNum}";
            }
            else
            {
                // Joins the created label and period name, the completed and cancelled fragments
                // when their switches are on, then the property name and the tenant's last name,
                // each only when it is not blank.
                FiltersText.Text = $"{LocRes.created_Uppercase} {selectedTimePeriod.Name}{(includeCompleted ? LocRes.fltrHdr_completed : "")}" +
                $"{(includeCancelled ? LocRes.fltrHdr_canceled : "")}{(string.IsNullOrWhiteSpace(selectedPropName) ? "" : " " + LocRes.at + " " + selectedPropName)}" +
                $"{(string.IsNullOrWhiteSpace(tenLastName) ? "" : " " + LocRes.tenantIs + " " + tenLastName)}";
            }
            ((HeaderFrame.Content as StackLayout).Children as IList<View>).RemoveAt(0);
            (HeaderFrame.Content as StackLayout).Children.Add(ReadOnlyFilters as View);

            // Inserted at index 1 so the search box sits between the header frame and the list.
            if (MyWOs.Count() > 0)
            {
                (Content as talrarelStackLayout).Children.Insert(1, SearchBox);
            }
        }

        /// <summary>
        /// Runs one server search from the current filters, replaces the results, resets the text
        /// filter and collapses the filters when rows come back. The button is disabled for the
        /// duration so a second search cannot start while the first is awaited.
        /// </summary>
        private async void SearchButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                SearchButton.IsEnabled = false;
                var selectedTimePeriod = CreatedPicker.SelectedItem as Common.TimePeriodOption;
                // The picker can lose its selection; a period is needed for the list search, so
                // the handler stops here before any server call.
                if (selectedTimePeriod == null)
                {
                    await DisplayAlert(LocRes.err_err, LocRes.searchBackDays, LocRes.ok);
                    return;
                }
                // Checks connectivity first so an offline device gets a specific message instead
                // of a failed request.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await DisplayAlert(LocRes.err_noConn, LocRes.err_rsn_searchWONoConn, LocRes.ok);
                    return;
                }
                // Each ID stays an empty string when nothing is selected in its lookup and is
                // passed that way to the list search.
                string tenantId = "";
                var selectedTenant = TenantLookup.GetSelectedItems().FirstOrDefault();
                if (selectedTenant != null)
                {
                    tenantId = selectedTenant.Id.ToString();
                }
                var selectedProperty = PropertyLookup.GetSelectedItems().FirstOrDefault();
                string propertyId = "";
                if (selectedProperty != null)
                {
                    propertyId = selectedProperty.Id.ToString();
                }
                long woNum;
                // A number that parses switches to a single work order lookup and ignores period,
                // switches, property and tenant.
                if (long.TryParse(WoNumFilter.Text, out woNum))
                {
                    var woResponse = await new WorkOrderDAL().GetServerWorkOrder(woNum);
                    // Cleared before the response is checked, so a null or not-found response
                    // still ends with an empty result list.
                    MyWOs = new List<WorkOrder>();
                    if (woResponse == null)
                    {
                        await DisplayAlert(LocRes.err_err, LocRes.err_unknown, LocRes.ok);
                    }
                    else if (woResponse.AuthenticationRequired)
                    {
                        // An expired session sends the user back to the root page; the return
                        // skips the list update, while the finally block still runs.
                        await DisplayAlert(LocRes.tokenExpired, LocRes.loginRedirect, LocRes.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    else if (woResponse.Success)
                    {
                        MyWOs.Add(woResponse.Item);
                    }
                    else
                    {
                        // A not-found number only shows a warning toast; the empty MyWOs then
                        // clears the list below.
                        DisplayToast($"{LocRes.woFullNum}{woNum} not found.", TALRAREL.Mobile.Controls.ToastType.Warning, LocRes.err_err);
                    }
                }
                else
                {
                    // List search with all filters; the switch states are read here, when the
                    // search runs, not when the summary was built.
                    var responseWOs = await new WorkOrderDAL().GetClosedWorkOrders(selectedTimePeriod.Value, IncludeCompleted.IsToggled,
                        IncludeCancelled.IsToggled, tenantId, propertyId);
                    if (responseWOs.AuthenticationRequired)
                    {
                        await DisplayAlert(LocRes.tokenExpired, LocRes.loginRedirect, LocRes.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    else if (!responseWOs.Success)
                    {
                        // A failed list search returns before any list update, so the previous
                        // results and filter state are kept.
                        await DisplayAlert(LocRes.err_err, responseWOs.ErrorMessage, LocRes.ok);
                        return;
                    }
                    MyWOs = responseWOs.Item;
                }
                // Rebuilds the rows from the new work orders; assigning ItemsSource refreshes the
                // count through OnListViewPropertyChanged.
                MyWOVMs = WorkloadItemVM.GetWorkloadItemVMFromWOs(MyWOs);
                WorkOrderListView.ItemsSource = MyWOVMs;
                // Reset before the search text is cleared, because clearing a non-empty SearchBar
                // raises TextChanged, which restores the hidden list into MyWOVMs; an old hidden
                // list would otherwise put rows from the previous search into the new results.
                VMTrashCan = new List<WorkloadItemVM>();
                SearchBar.Text = "";

                if (MyWOs.Count > 0)
                {
                    // Called directly with null arguments; the search button lives in the expanded
                    // grid, so the filters are expanded when this runs.
                    CollapseFilters_Clicked(null, null);
                    ListViewHeaderFrame.IsVisible = true;
                }
                else
                {
                    ListViewHeaderFrame.IsVisible = false;
                }
            }
            catch (Exception excp)
            {
                await DisplayAlert(LocRes.err_err, excp.Message, LocRes.ok);
            }
            finally
            {
                // Runs on every exit, including the early returns, so the search button is always
                // enabled again.
                CrossConnectivity.Dispose();
                SearchButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Opens the work order page for the tapped row by matching the row's Id against the work
        /// orders of the last search.
        /// </summary>
        private async void OnActionClicked(object sender, WorkloadItemVM vm)
        {
            if (MyWOs != null)
            {
                await Navigation.PushAsync(new WOPage(
                    MyWOs.FirstOrDefault((wo) => { return wo.ID == vm.Id; }), false));
            }
        }

        /// <summary>
        /// The search icon first unhides every row and then filters the whole list again with the
        /// current text.
        /// </summary>
        private void SearchBarBtnClicked(object sender, EventArgs e)
        {
            RestoreSearchTrash();
            ApplyFilter();
        }

        /// <summary>
        /// Shows the visible count against the total of visible and hidden rows; with 3 shown and 7
        /// hidden, the format string receives 3 and 10.
        /// </summary>
        private void SetSearchCountText()
        {
            int locCountVisible = MyWOVMs.Count;
            int locCountTotal = locCountVisible + VMTrashCan.Count;
            SearchCount.Text = string.Format(LocRes.of, locCountVisible, locCountTotal);
        }

        /// <summary>
        /// Builds the text filter row: the entry takes four fifths of the width and the icon button
        /// one fifth.
        /// </summary>
        private void InitSearchBox()
        {
            //search button
            var buttonSearchFilter = new talrarelButton
            {
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "\uf002", //fa-search
                FontSize = 18,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                Margin = 0
            };
            // Tapping the icon triggers a full filter pass; typing filters as the text changes.
            buttonSearchFilter.Clicked += SearchBarBtnClicked;

            //search entry
            SearchBar = new Entry
            {
                Placeholder = LocRes.search,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = "",
                Margin = new Thickness(5, 0, 0, 0),
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // Typing filters the current results locally without a server call.
            SearchBar.TextChanged += SearchEntry_TextChanged;

            SearchBox = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(4, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto }
                },
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = 0
            };
            SearchBox.Children.Add(SearchBar, 0, 0);
            SearchBox.Children.Add(buttonSearchFilter, 1, 0);
        }

        /// <summary>
        /// Walks backwards so RemoveAt never shifts an index that is still to be visited; restored
        /// rows are appended to the end of MyWOVMs, so after a filter cycle rows can appear in a
        /// different order than the search returned them.
        /// </summary>
        private void RestoreSearchTrash()
        {
            for (int i = VMTrashCan.Count - 1; i >= 0; i--)
            {
                var wovm = VMTrashCan[i];
                VMTrashCan.RemoveAt(i);
                MyWOVMs.Add(wovm);
            }
        }

        /// <summary>
        /// Filters in place by moving rows between MyWOVMs and VMTrashCan. With the default
        /// argument, shown rows that fail the terms are hidden; with true, hidden rows that match
        /// are shown again.
        /// </summary>
        private void ApplyFilter(bool checkTrashcan = false)
        {
            // Setting ItemsSource to null first means the later assignment of the same list
            // instance counts as a change, so the ListView redraws and the count label updates.
            WorkOrderListView.ItemsSource = null;
            // Terms are lower-cased and split on spaces, commas, tabs and newlines; "Pump, roof"
            // becomes "pump", "" and "roof", since the comma and the space leave an empty entry
            // between them.
            var searchTerms = SearchBar.Text.ToLower().Split(new char[] { ' ', ',', '\t', '\n' }).ToList();

            if (checkTrashcan)
            {
                //check trashcan
                for (int i = VMTrashCan.Count - 1; i >= 0; i--)
                {
                    var wovm = VMTrashCan[i];
                    if (WorkloadItemVM.Filter(searchTerms, wovm))
                    {
                        VMTrashCan.RemoveAt(i);
                        MyWOVMs.Add(wovm);
                    }
                }
            }
            else
            {
                //check workloads
                for (int j = MyWOVMs.Count - 1; j >= 0; j--)
                {
                    var wovm = MyWOVMs[j];
                    if (!WorkloadItemVM.Filter(searchTerms, wovm))
                    {
                        MyWOVMs.RemoveAt(j);
                        VMTrashCan.Add(wovm);
                    }
                }
            }

            WorkOrderListView.ItemsSource = MyWOVMs;
        }

        private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Null old or new text is treated as empty so the length comparison below works on the
            // first change and after the text is cleared.
            var oldVal = e.OldTextValue == null ? "" : e.OldTextValue;
            var newVal = e.NewTextValue == null ? "" : e.NewTextValue;
            // When the text gets shorter or stays the same length, it may be a different term, so
            // all hidden rows are restored and the whole list is filtered again. When the text
            // gets longer, it can only become stricter, so only the shown rows are checked.
            if (oldVal.Length >= newVal.Length)
            {
                RestoreSearchTrash();
            }
            ApplyFilter();
        }

        private void OnListViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only ItemsSource changes refresh the count; other property changes on the list are
            // ignored.
            if (e.PropertyName == "ItemsSource")
            {
                SetSearchCountText();
            }
        }

        /// <summary>
        /// Unless the lookup was cancelled, rebuilds the tenant choices from all tenants, keeping
        /// only those whose PropertyId matches the chosen property, or all of them when no property
        /// is chosen. The tenant selected before the change is reapplied by its Id after the items
        /// are replaced.
        /// </summary>
        private void PropertyLookup_OnLookupAction(object sender, LookupEventArgs e)
        {
            if (!e.DidCancel)
            {
                var selectedProp = PropertyLookup.GetSelectedItems().FirstOrDefault();
                long selectedPropId = -1;
                List<Tenant> tenantsInProp = SetupDAL.GetTenants();
                if (selectedProp != null)
                {
                    selectedPropId = selectedProp.Id;
                    tenantsInProp = tenantsInProp.Where((t) => t.PropertyId == selectedPropId).ToList();
                }
                var selectedTenant = TenantLookup.GetSelectedItems().FirstOrDefault();
                TenantLookup.Items = tenantsInProp;
                if (selectedTenant != null)
                {
                    TenantLookup.SetSelectedItems(new List<long>() { selectedTenant.Id });
                }
            }
        }

        private async void OnNotebookClicked(object sender, WorkloadItemVM vm)
        {
            // The notebook is read from the locally stored property with the row's PropertyId and
            // shown as HTML on a new page.
            var property = SetupDAL.GetProperty(vm.PropertyId);
            await Navigation.PushAsync(new HTMLViewerPage(LocRes.propNotebook, property.Notebook));
        }

        #endregion
    }
}
