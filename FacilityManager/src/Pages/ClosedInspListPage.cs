/*
 * Builds a page that searches the server for closed inspections by created period, status,
 * property, unit, tenant or inspection number, and lists the results. A collapsible filter panel
 * feeds SearchButton_Clicked, which loads inspections into Insps, wraps them as WorkloadItemVM
 * lists and, when any come back, collapses the panel into a one-line summary. The three lookups
 * narrow each other's item lists on every change and reapply earlier selections by Id. A text
 * entry then filters the loaded list locally, refining the current subset while the text grows and
 * restarting from the full set when it shrinks. Cell taps arrive through MessagingCenter
 * subscriptions that exist only while the page is showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FacilityManager.DAL;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.ViewModels;
using FacilityManager.Views;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using TALRAREL.Mobile.Controls;
using FacilityManager.Controls;
using Plugin.Connectivity;

namespace FacilityManager.Pages
{
    /// <summary>
    /// Insps holds the raw inspections from the last search and is where a tapped cell's inspection
    /// is looked up; WorkingSet is the full view-model list built from it, and DisplaySet is the
    /// filtered subset bound to the list view.
    /// </summary>
    public class ClosedInspListPage : talrarelBaseContentPage
    {
        private talrarelMobileStyleSheet _talrarelStyle;

        /// <summary>
        /// Reads the shared theme stylesheet once and caches it; both init methods use it for the
        /// info and divider colors.
        /// </summary>
        talrarelMobileStyleSheet talrarelStyle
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

        SetupDAL _setupDAL;
        /// <summary>
        /// Created on first use; supplies the property, unit and tenant lists for the lookups and
        /// the property behind the notebook action.
        /// </summary>
        SetupDAL SetupDAL
            => _setupDAL ?? (_setupDAL = new SetupDAL());

        InspectionDAL _inspDAL;
        /// <summary>
        /// Created on first use; used only by the two server searches in SearchButton_Clicked.
        /// </summary>
        InspectionDAL DAL
            => _inspDAL ?? (_inspDAL = new InspectionDAL());

        talrarelFrame FilterFrame;
        talrarelButton ExpandFilters, CollapseFilters;
        Grid HeaderFilters, ReadOnlyFilters, SearchBox;
        LookupControl PropertyLookup, UnitLookup, TenantLookup;
        Switch IncludeCompleted, IncludeCancelled;
        Button SearchButton;
        Entry SearchBar, NumFilter;
        talrarelLabel SearchCount, FiltersText;
        ListView InspectionListView;
        Picker CreatedPicker;
        List<Inspection> Insps;
        /// <summary>
        /// Both stay null until a search completes; ApplyFilter reads them, and it runs only from
        /// SearchBar, whose SearchBox stays hidden until a search returns at least one inspection.
        /// </summary>
        List<WorkloadItemVM> WorkingSet = null, DisplaySet = null;

        public ClosedInspListPage() :
            base(0L, "", "")
        {
            this.Title = Locale.closedInsps;
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            Insps = new List<Inspection>();

            // These must run before the layout below, because they create FilterFrame and
            // SearchBox, which would still be null when added at the end of the constructor.
            InitHeaderFilters();
            InitSearchBox();
            // The source starts empty and selection is off, so tapping a row selects nothing; cell
            // actions reach the page through the MessagingCenter messages subscribed in
            // OnAppearing.
            InspectionListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(FMDashboardListItemCell)),
                HasUnevenRows = true,
                IsPullToRefreshEnabled = false,
                Margin = new Thickness(0),
                ItemsSource = new List<WorkloadItemVM>(),
                SelectionMode = ListViewSelectionMode.None
            };

            var MasterLayout = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = 0,
            };

            MasterLayout.Children.Add(FilterFrame);
            MasterLayout.Children.Add(SearchBox);
            MasterLayout.Children.Add(InspectionListView);

            this.Content = MasterLayout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing here and unsubscribing in OnDisappearing keeps a page hidden under a
            // pushed page from reacting and keeps handlers from piling up on each appearance. The
            // tapped view model is matched to its inspection by ID in Insps; FirstOrDefault gives
            // null when none matches.
            MessagingCenter.Subscribe<FMDashboardListItemCell, WorkloadItemVM>(this, "ACTION_CLICKED", async (sender, vm) => {
                if (vm != null)
                    await Navigation.PushAsync(new InspectionPage(Insps.FirstOrDefault(insp => insp.ID == vm.Id), true));
            }, null);

            // Loads the tapped row's property by PropertyId and shows its Notebook HTML.
            MessagingCenter.Subscribe<FMDashboardListItemCell, WorkloadItemVM>(this, "NOTEBOOK_CLICKED", async (sender, vm) => {
                if (vm != null){
                    Property prop = SetupDAL.GetProperty(vm.PropertyId);
                    await Navigation.PushAsync(new HTMLViewerPage(Locale.propNotebook, prop.Notebook));
                }
            }, null);
        }

        protected override void OnDisappearing()
        {
            // Removes both handlers registered in OnAppearing, so the next appearance adds each
            // once again.
            MessagingCenter.Unsubscribe<FMDashboardListItemCell, WorkloadItemVM>(this, "ACTION_CLICKED");
            MessagingCenter.Unsubscribe<FMDashboardListItemCell, WorkloadItemVM>(this, "NOTEBOOK_CLICKED");
            base.OnDisappearing();
        }

        /// <summary>
        /// Builds the filter frame, which holds an editable filter grid and a one-row read-only
        /// summary; the expand and collapse handlers keep exactly one of the two visible.
        /// </summary>
        void InitHeaderFilters()
        {
            // The icon is the description text of an IconSet entry, drawn as a glyph in the
            // Material Icons font.
            CollapseFilters = new talrarelButton
            {
                IsPrimary = true,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Text = EnumsHelper.GetDescription(IconSet.md_Arrow_Upward).ToString(),
                FontFamily = FacilityManager.Utils.MaterialIconsUtil.GetMIPlatformFontFamily(),
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                FontSize = 16,
                BackgroundColor = Color.Transparent
            };
            CollapseFilters.Clicked += CollapseFilters_Clicked;

            ExpandFilters = new talrarelButton
            {
                IsPrimary = true,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Text = EnumsHelper.GetDescription(IconSet.md_Arrow_Downward).ToString(),
                FontFamily = FacilityManager.Utils.MaterialIconsUtil.GetMIPlatformFontFamily(),
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                FontSize = 16,
                BackgroundColor = Color.Transparent
            };
            ExpandFilters.Clicked += ExpandFilters_Clicked;

            var createdByLabel = new talrarelLabel
            {
                LabelType = LabelTypes.Caption,
                Text = Locale.created_Uppercase,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            // Options are shown by their Name, and index 0 is preselected so a search normally has
            // a time period.
            CreatedPicker = new Picker
            {
                Title = Locale.created_Uppercase,
                ItemsSource = Common.GetTimePeriodOptions(),
                ItemDisplayBinding = new Binding("Name")
            };
            // Setting the index after construction makes the first option the initial selection.
            CreatedPicker.SelectedIndex = 0;

            var propertiesLabel = new talrarelLabel
            {
                LabelType = LabelTypes.Caption,
                Text = Locale.prop,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            // Starts with every property; the property, unit and tenant lists are narrowed later
            // by the lookup change handlers.
            PropertyLookup = new LookupControl(false, true)
            {
                Items = SetupDAL.GetProperties(),
                Placeholder = Locale.select_prop
            };
            PropertyLookup.OnLookupAction += PropertyLookupChanged;

            var unitsLabel = new talrarelLabel()
            {
                LabelType = LabelTypes.Caption,
                Text = Locale.unit,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };

            UnitLookup = new LookupControl(false, true)
            {
                Placeholder = Locale.select_unit,
                Items = SetupDAL.GetUnits()
            };
            UnitLookup.OnLookupAction += UnitLookupChanged;

            var tenantsLabel = new talrarelLabel
            {
                LabelType = LabelTypes.Caption,
                Text = Locale.tenant,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            TenantLookup = new LookupControl(false, true)
            {
                Placeholder = Locale.select_lease,
                Items = SetupDAL.GetTenants()
            };
            TenantLookup.OnLookupAction += TenantLookupChanged;

            var numLabel = new talrarelLabel
            {
                LabelType = LabelTypes.Caption,
                Text = Locale.inspFullNum,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            // Any text here that parses as a long switches both the search and the summary to a
            // single inspection number, ignoring the other filters.
            NumFilter = new Entry()
            {
                Placeholder = Locale.inspFullNum,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = "",
                Margin = new Thickness(5, 0, 0, 0),
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            var inclCompletedLabel = new talrarelLabel
            {
                LabelType = LabelTypes.Caption,
                Text = Locale.includeCompleted,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            IncludeCompleted = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                IsToggled = true
            };
            // Keeps at least one status included: turning Completed off while Cancelled is already
            // off turns Cancelled back on.
            IncludeCompleted.Toggled += (sender, e) => {
                if (!IncludeCancelled.IsToggled && !IncludeCompleted.IsToggled)
                    IncludeCancelled.IsToggled = true;
            };

            var inclCanceledLabel = new talrarelLabel
            {
                LabelType = LabelTypes.Caption,
                Text = Locale.includeCanceled,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            IncludeCancelled = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                IsToggled = true
            };
            // Mirror of the Completed guard. The forced toggle raises the other switch's Toggled
            // event, but its condition is then false, so the two handlers do not loop.
            IncludeCancelled.Toggled += (sender, e) => {
                if (!IncludeCompleted.IsToggled && !IncludeCancelled.IsToggled)
                    IncludeCompleted.IsToggled = true;
            };

            // Star columns 0, 3 and 6 absorb the spare width, so the two label and switch pairs in
            // columns 1–2 and 4–5 sit evenly spaced across the row.
            var switchStack = new Grid()
            {
                ColumnDefinitions = {
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Star }
                },
                ColumnSpacing = 5
            };
            switchStack.Children.Add(inclCompletedLabel, 1, 0);
            switchStack.Children.Add(IncludeCompleted, 2, 0);
            switchStack.Children.Add(inclCanceledLabel, 4, 0);
            switchStack.Children.Add(IncludeCancelled, 5, 0);

            SearchButton = new talrarelButton
            {
                Margin = new Thickness(0, 0, 0, 5),
                IsPrimary = true,
                Text = Locale.search,
                TextColor = Color.White
            };
            SearchButton.Clicked += SearchButton_Clicked;

            // Labels take column 0 at their natural width; controls share the rest five to one
            // between columns 1 and 2, and column 2 also holds the collapse button in row 0. The
            // seven rows are period, property, unit, tenant, switches, number and search.
            HeaderFilters = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnSpacing = 16
            };

            // The collapse button shares row 0 with the period picker, which fills only column 1.
            HeaderFilters.Children.Add(CollapseFilters, 2, 0);

            HeaderFilters.Children.Add(createdByLabel, 0, 0);
            HeaderFilters.Children.Add(CreatedPicker, 1, 0);

            HeaderFilters.Children.Add(propertiesLabel, 0, 1);
            // The four-number Add takes left, right, top and bottom with exclusive ends, so 1, 3,
            // 1, 2 spans columns 1 and 2 within row 1.
            HeaderFilters.Children.Add(PropertyLookup, 1, 3, 1, 2);
            
            HeaderFilters.Children.Add(unitsLabel, 0, 2);
            HeaderFilters.Children.Add(UnitLookup, 1, 3, 2, 3);

            HeaderFilters.Children.Add(tenantsLabel, 0, 3);
            HeaderFilters.Children.Add(TenantLookup, 1, 3, 3, 4);
            
            // Spans all three columns of row 4.
            HeaderFilters.Children.Add(switchStack, 0, 3, 4, 5);

            HeaderFilters.Children.Add(numLabel, 0, 5);
            HeaderFilters.Children.Add(NumFilter, 1, 3, 5, 6);

            HeaderFilters.Children.Add(SearchButton, 0, 3, 6, 7);

            FiltersText = new talrarelLabel
            {
                LabelType = LabelTypes.Caption
            };

            // Hidden at first; shown only after the editor is collapsed, with the summary text
            // beside an expand button.
            ReadOnlyFilters = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto }
                },
                IsVisible = false
            };

            ReadOnlyFilters.Children.Add(ExpandFilters, 1, 0);
            ReadOnlyFilters.Children.Add(FiltersText, 0, 0);

            // Both grids sit stacked in one frame, so hiding either lets the other take its place.
            FilterFrame = new talrarelFrame()
            {
                Margin = 10,
                Padding = 5,
                BorderThickness = 3,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    Children = {
                        HeaderFilters,
                        ReadOnlyFilters
                    }
                }
            };
        }

        /// <summary>
        /// Builds the hidden row for local filtering: the count label takes one fifth of the width
        /// and the entry four fifths.
        /// </summary>
        void InitSearchBox()
        {
            SearchBar = new Entry()
            {
                Placeholder = Locale.search,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = "",
                Margin = new Thickness(5, 0, 0, 0),
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // Every edit reruns the local filter on the loaded results.
            SearchBar.TextChanged += SearchEntry_TextChanged;

            SearchCount = new talrarelLabel
            {
                LabelType = LabelTypes.Caption,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = 10
            };

            SearchBox = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }
                },
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                },
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = 0,
                IsVisible = false
            };

            SearchBox.Children.Add(SearchCount, 0, 0);
            SearchBox.Children.Add(SearchBar, 1, 0);
        }

        /// <summary>
        /// Shows the editor again; controls keep their values, so the user can adjust and search
        /// again.
        /// </summary>
        private void ExpandFilters_Clicked(object sender, EventArgs e)
        {
            ReadOnlyFilters.IsVisible = false;
            HeaderFilters.IsVisible = true;
        }

        /// <summary>
        /// Builds the summary from the current control values, then swaps the editor for the
        /// summary row. It is also called from the search handler with null arguments, which it
        /// does not read.
        /// </summary>
        private void CollapseFilters_Clicked(object sender, EventArgs e)
        {
            Common.TimePeriodOption picked = CreatedPicker.SelectedItem as Common.TimePeriodOption;
            bool includeCompleted = IncludeCompleted.IsToggled;
            bool includeCancelled = IncludeCancelled.IsToggled;

            //TENANT
            string tenantText = "";
            // Items in this lookup are the Tenant objects from SetupDAL, so the first selected
            // item is cast back to read its LastName; further selections are ignored.
            Tenant selectedTenant = (Tenant)TenantLookup.GetSelectedItems().FirstOrDefault();
            if (selectedTenant != null)
            {
                tenantText = selectedTenant.LastName;
            }

            string unitText = "";
            Unit selectedUnit = (Unit)UnitLookup.GetSelectedItems().FirstOrDefault();
            if (selectedUnit != null)
            {
                unitText = selectedUnit.Code;
            }

            Property selectedProp = (Property)PropertyLookup.GetSelectedItems().FirstOrDefault();
            string propText = selectedProp == null ? "" : selectedProp.Name;


            // A parseable number replaces the whole summary; for example, text "1234" gives the
            // localized number label followed by 1234.
            if (long.TryParse(NumFilter.Text, out long num))
            {
                FiltersText.Text = $"{Locale.inspFullNum}{num}";
            }
            else
            {
                // Each part is appended only when set; for example, only a property selected with
                // both switches on gives the created label, the period name, both status markers
                // and " at " plus the property name.
                FiltersText.Text = $"{Locale.created_Uppercase} {picked.Name}" +
                    (includeCompleted ? Locale.fltrHdr_completed : "") +
                    (includeCancelled ? Locale.fltrHdr_canceled : "") +
                    (string.IsNullOrWhiteSpace(propText) ? "" : $" {Locale.at} {propText}") +
                    (string.IsNullOrWhiteSpace(unitText) ? "" : $", {Locale.at} {unitText}") +
                    (string.IsNullOrWhiteSpace(tenantText) ? "" : $", {Locale.tenantIs} {tenantText}");
            }


            // Swap only after the text is set, so the summary row never shows stale text.
            HeaderFilters.IsVisible = false;
            ReadOnlyFilters.IsVisible = true;
        }

        /// <summary>
        /// The button stays disabled while a search is running so searches cannot overlap; the
        /// finally block re-enables it after every early return or exception.
        /// </summary>
        async void SearchButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                SearchButton.IsEnabled = false;

                Common.TimePeriodOption timePeriod = CreatedPicker.SelectedItem as Common.TimePeriodOption;

                // A period and a live connection are required before any server call; returning
                // here still runs the finally block.
                if (timePeriod == null)
                {
                    await DisplayAlert(Locale.err_err, Locale.searchBackDays, Locale.ok);
                    return;
                }
                else if (!CrossConnectivity.Current.IsConnected)
                {
                    await DisplayAlert(Locale.err_noConn, Locale.err_rsn_searchInspNoConn, Locale.ok);
                    return;
                }

                // Each selected lookup's Id is passed as a string, and an empty string when
                // nothing is selected.
                string unitId = "";
                Interfaces.IFMLookup selectedUnit = UnitLookup.GetSelectedItems().FirstOrDefault();
                if (selectedUnit != null)
                {
                    unitId = selectedUnit.Id.ToString();
                }
                string tenantId = "";
                Interfaces.IFMLookup selectedTenant = TenantLookup.GetSelectedItems().FirstOrDefault();
                if (selectedTenant != null)
                {
                    tenantId = selectedTenant.Id.ToString();
                }
                Interfaces.IFMLookup selectedProp = PropertyLookup.GetSelectedItems().FirstOrDefault();
                string propId = "";
                if (selectedProp != null)
                    propId = selectedProp.Id.ToString();

                // The number path fetches one inspection by its number and uses none of the other
                // filters.
                if (long.TryParse(NumFilter.Text, out long inspNum))
                {
                    DALResponse<Inspection> inspResponse = await DAL.GetServerInsp(inspNum);
                    // Insps is replaced with an empty list, so a not-found result leaves it empty.
                    Insps = new List<Inspection>();

                    if (inspResponse == null)
                    {
                        await DisplayAlert(Locale.err_err, Locale.err_unknown, Locale.ok);
                        return;
                    }

                    // An expired session alerts and pops to the root page instead of showing
                    // results. A failed or empty response only shows an error toast, so the code
                    // below then builds empty lists.
                    if (inspResponse.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }else if (inspResponse.Success && inspResponse.Item != null)
                        Insps.Add(inspResponse.Item);
                    else
                        DisplayToast(Locale.inspFullNum + inspNum.ToString() + " not found.", ToastType.Error, Locale.err_err);
                }
                else
                {
                    // The list path passes the period value, both switch states and the three id
                    // strings.
                    DALResponse<List<Inspection>> inspsResponse = await DAL.GetClosedInsps(timePeriod.Value, IncludeCompleted.IsToggled, IncludeCancelled.IsToggled, propId, unitId, tenantId);

                    // Expired sessions go to the root page; other failures show the server's error
                    // message and leave the current results on screen.
                    if (inspsResponse.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    else if (!inspsResponse.Success)
                    {
                        await DisplayAlert(Locale.err_err, inspsResponse.ErrorMessage, Locale.ok);
                        return;
                    }
                    Insps = inspsResponse.Item;
                }

                // Two separate lists are built from the same inspections: WorkingSet stays
                // complete while DisplaySet is what ApplyFilter narrows.
                WorkingSet = WorkloadItemVM.GetWorkloadItemVMsFromInsps(Insps);
                DisplaySet = WorkloadItemVM.GetWorkloadItemVMsFromInsps(Insps);
                InspectionListView.ItemsSource = DisplaySet;
                // Right after a search the shown and total counts are equal.
                SearchCount.Text = string.Format(Locale.of, DisplaySet.Count, DisplaySet.Count);
                // The lists are set before clearing, so if the entry held text, the TextChanged
                // this raises runs ApplyFilter(true) on the new WorkingSet.
                SearchBar.Text = "";
                // Local filtering is offered only when the search returned something.
                SearchBox.IsVisible = Insps.Count() > 0;

                // With results the panel collapses to its summary; an empty result leaves the
                // filters open for editing.
                if (Insps.Count > 0)
                    CollapseFilters_Clicked(null, null);
            }
            catch (Exception ex)
            {
                // Any exception during the search is shown as an alert with its message.
                await DisplayAlert(Locale.err_err, $"{ex.Message}", Locale.ok);
            }
            finally
            {
                CrossConnectivity.Dispose();
                SearchButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Longer text refines the current DisplaySet; shorter or equal-length text restarts from
        /// WorkingSet. For example, "ab" to "abc" refines, while "abc" to "ab" restarts. Null text
        /// values count as empty.
        /// </summary>
        private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var oldValue = e.OldTextValue != null ? e.OldTextValue : "";
            var newValue = e.NewTextValue != null ? e.NewTextValue : "";
            if (oldValue.Length < newValue.Length)
                ApplyFilter();
            else
                ApplyFilter(true);
        }

        /// <summary>
        /// A cancelled lookup changes nothing. Otherwise the unit and tenant lists are reloaded for
        /// the chosen property, or in full when it was cleared.
        /// </summary>
        private void PropertyLookupChanged(object sender, LookupEventArgs e)
        {
            if (e.DidCancel)
                return;

            Interfaces.IFMLookup lookup = PropertyLookup.GetSelectedItems().FirstOrDefault();
            List<Tenant> tenants;
            List<Unit> units;
            if (lookup != null)
            {
                tenants = SetupDAL.GetTenants(lookup.Id);
                units = SetupDAL.GetUnits(lookup.Id);
            }else
            {
                tenants = SetupDAL.GetTenants();
                units = SetupDAL.GetUnits();
            }

            // The current selection is read before Items is replaced and then reapplied by Id on
            // the new list.
            Interfaces.IFMLookup selectedUnit = UnitLookup.GetSelectedItems().FirstOrDefault();
            UnitLookup.Items = units;
            if (selectedUnit != null)
                UnitLookup.SetSelectedItems(new List<long> { selectedUnit.Id });

            Interfaces.IFMLookup selectedTenant = TenantLookup.GetSelectedItems().FirstOrDefault();
            TenantLookup.Items = tenants;
            if (selectedTenant != null)
                TenantLookup.SetSelectedItems(new List<long> { selectedTenant.Id });
        }

        /// <summary>
        /// A chosen unit limits the tenant list to the one tenant returned for that unit's Id, or
        /// to an empty list when none is returned; a cleared unit falls back to the property's
        /// tenants, or to all tenants.
        /// </summary>
        private void UnitLookupChanged(object sender, LookupEventArgs e)
        {
            if (e.DidCancel)
                return;

            Interfaces.IFMLookup lookup = UnitLookup.GetSelectedItems().FirstOrDefault();
            List<Tenant> tenants;
            if (lookup != null)
            {
                Tenant vacTenant = SetupDAL.GetTenant(lookup.Id);

                tenants = new List<Tenant>();

                if (vacTenant != null)
                {
                    tenants.Add(vacTenant);
                }
            }
            else
            {
                Interfaces.IFMLookup selectedProp = PropertyLookup.GetSelectedItems().FirstOrDefault();
                if (selectedProp != null)
                    tenants = SetupDAL.GetTenants(selectedProp.Id);
                else
                    tenants = SetupDAL.GetTenants();
            }

            // The same read, replace and reselect order as in PropertyLookupChanged.
            Interfaces.IFMLookup selectedTenant = TenantLookup.GetSelectedItems().FirstOrDefault();
            TenantLookup.Items = tenants;
            if (selectedTenant != null)
                TenantLookup.SetSelectedItems(new List<long> { selectedTenant.Id });
        }

        /// <summary>
        /// Reloads units for the selected property, or all units, then narrows them to the unit of
        /// the tenant's current lease when one exists.
        /// </summary>
        private void TenantLookupChanged(object sender, LookupEventArgs e)
        {
            if (e.DidCancel)
                return;

            Interfaces.IFMLookup propLookup = PropertyLookup.GetSelectedItems().FirstOrDefault();
            Tenant tenant = (Tenant)TenantLookup.GetSelectedItems().FirstOrDefault();

            List<Unit> units;

            if (propLookup != null)
            {
                units = SetupDAL.GetUnits(propLookup.Id);
            }
            else
            {
                units = SetupDAL.GetUnits();
            }

            //if tenant selected has lease information for current lease, select the unit
            if(tenant != null && tenant.LeaseInformation != null)
            {
                //lease that is current will have both from and to dates past, after, AND including
                var relevantLease = tenant.LeaseInformation
                    .Where(l => 
                        (((l.LeaseFromDate == null || l.LeaseFromDate <= DateTime.Now.Date) && (l.LeaseToDate == null || l.LeaseToDate >= DateTime.Now.Date))))
                    .FirstOrDefault();

                // Only the first lease current today is used; for example, a lease with no start
                // date that ended yesterday fails the end-date test and is skipped. If no listed
                // unit has the lease's UnitId, the unit list becomes empty.
                if(relevantLease != null )
                {
                    units = units.Where(u => u.ID == relevantLease.UnitId).ToList();
                }
            }

            // The unit selection is reapplied by Id after the list is replaced.
            Interfaces.IFMLookup selectedUnit = UnitLookup.GetSelectedItems().FirstOrDefault();
            UnitLookup.Items = units;
            if (selectedUnit != null)
                UnitLookup.SetSelectedItems(new List<long> { selectedUnit.Id });
        }

        /// <summary>
        /// Detaching the source first and reassigning it at the end makes the list view rebind to
        /// the new list.
        /// </summary>
        private void ApplyFilter(bool checkOriginalList = false)
        {
            InspectionListView.ItemsSource = null;

            // Terms are lowercased and split on spaces, commas, tabs and newlines without dropping
            // empties, so "Smith, 12" gives "smith", an empty string and "12", and every term is
            // passed to WorkloadItemVM.Filter.
            var searchTerms = SearchBar.Text.ToLower().Split(new[] { ' ', ',', '\t', '\n' }).ToList();

            // Filtering starts from WorkingSet when restarting and from the current DisplaySet
            // when refining; ToList gives DisplaySet a new list either way.
            DisplaySet = (checkOriginalList ? WorkingSet : DisplaySet).Where(vm => WorkloadItemVM.Filter(searchTerms, vm)).ToList();

            // The count compares the shown items with the full WorkingSet, such as 3 shown of 10.
            SearchCount.Text = string.Format(Locale.of, DisplaySet.Count, WorkingSet.Count);

            InspectionListView.ItemsSource = DisplaySet;
        }
    }
}
