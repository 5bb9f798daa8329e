/*
 * Builds a page that searches the server for closed PM records and lists them, with a collapsible
 * filter panel above a local text filter. SearchButton_Clicked reads the filters, fetches either
 * one PM by number or a filtered set, and keeps the raw records in PMs. It turns them into
 * WorkloadItemVM lists: WorkingSet holds every result and DisplaySet the subset still shown.
 * Typing in SearchBar narrows DisplaySet through ApplyFilter. Taps on list cells arrive through
 * MessagingCenter and open detail pages, using PMs to find the full record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FacilityManager.DAL;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Controls;
using FacilityManager.Utils;
using FacilityManager.ViewModels;
using FacilityManager.Views;
using Plugin.Connectivity;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using static FacilityManager.Utils.Common;
using Entry = Xamarin.Forms.Entry;
using ListView = Xamarin.Forms.ListView;
using Picker = Xamarin.Forms.Picker;
using Locale = FacilityManager.LocalizationResources.Locale;

namespace FacilityManager.Pages
{
    public class ClosedPMListPage : talrarelBaseContentPage
    {
        #region Expandable/Collapsable Header Filters
        talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// Created on first use and then reused, as are the two data access objects below.
        /// </summary>
        talrarelMobileStyleSheet talrarelStyle => _talrarelStyle ?? (_talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle);

        SetupDAL _setupDAL;
        SetupDAL SetupDAL => _setupDAL ?? (_setupDAL = new SetupDAL());

        PMDAL _pmDAL;
        PMDAL DAL => _pmDAL ?? (_pmDAL = new PMDAL());

        talrarelFrame FilterFrame;
        talrarelButton ExpandFilters;
        talrarelButton CollapseFilters;
        Grid HeaderFilters;
        Grid ReadOnlyFilters;
        Grid SearchBox;
        talrarelLabel FiltersText;
        Picker CreatedPicker;
        LookupControl PropertyLookup;
        Switch IncludeCompleted;
        Switch IncludeCancelled;
        Button SearchButton;
        Entry SearchBar;
        Entry NumFilter;
        talrarelLabel SearchCount;
        ListView PMListView;
        /// <summary>
        /// Raw records from the last successful search, used to find the full PM behind a tapped
        /// row.
        /// </summary>
        List<PM> PMs;
        /// <summary>
        /// WorkingSet is the full view-model list from the last search and DisplaySet the part of
        /// it passing the current search text; ApplyFilter reads one of them and replaces
        /// DisplaySet.
        /// </summary>
        List<WorkloadItemVM> WorkingSet, DisplaySet;
        #endregion

        #region Constructors
        public ClosedPMListPage() : base()
        {
            Title = Locale.closedPMs;

            On<iOS>().SetUseSafeArea(true);

            // Starts empty so the ACTION_CLICKED lookup has a list to search before any search has
            // run.
            PMs = new List<PM>();

            // These two calls must come before mainStack is filled, because they create
            // FilterFrame and SearchBox, which would otherwise still be null when added.
            InitHeaderFilters();
            InitSearchBox();

            // Starts with an empty source, and selection is off, so rows respond only through the
            // messages their cells send.
            PMListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(FMDashboardListItemCell)),
                HasUnevenRows = true,
                IsPullToRefreshEnabled = false,
                Margin = 0,
                ItemsSource = new List<WorkloadItemVM>(),
                SelectionMode = ListViewSelectionMode.None
            };

            var mainStack = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = 0
            };
            mainStack.Children.Add(FilterFrame);
            mainStack.Children.Add(SearchBox);
            mainStack.Children.Add(PMListView);

            Content = mainStack;
        }
        #endregion

        #region Overrides
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing here and unsubscribing in OnDisappearing means this page reacts to cell
            // taps only while it is on screen.
            MessagingCenter.Subscribe<FMDashboardListItemCell, WorkloadItemVM>(this, "ACTION_CLICKED", async (sender, vm) =>
            {
                if (vm != null)
                {
                    // Finds the full PM whose ID matches the tapped row among the last search
                    // results before opening its page.
                    await Navigation.PushAsync(new PMPage(PMs.FirstOrDefault(pm => pm.ID == vm.Id), true));
                }
            });

            MessagingCenter.Subscribe<FMDashboardListItemCell, WorkloadItemVM>(this, "NOTEBOOK_CLICKED", async (sender, vm) =>
            {
                if (vm != null)
                {
                    // Loads the tapped row's property by its PropertyId so its Notebook HTML can
                    // be shown.
                    var prop = SetupDAL.GetProperty(vm.PropertyId);
                    await Navigation.PushAsync(new HTMLViewerPage(Locale.propNotebook, prop.Notebook));
                }
            });
        }

        protected override void OnDisappearing()
        {
            // Removes both subscriptions made in OnAppearing, so the next appearance starts from a
            // clean state.
            MessagingCenter.Unsubscribe<FMDashboardListItemCell, WorkloadItemVM>(this, "ACTION_CLICKED");
            MessagingCenter.Unsubscribe<FMDashboardListItemCell, WorkloadItemVM>(this, "NOTEBOOK_CLICKED");
            base.OnDisappearing();
        }
        #endregion

        #region Filters
        private void InitHeaderFilters()
        {
            CollapseFilters = new talrarelButton
            {
                IsPrimary = true,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Text = EnumsHelper.GetDescription(IconSet.md_Keyboard_Arrow_Up).ToString(),
                FontFamily = MaterialIconsUtil.GetMIPlatformFontFamily(),
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                FontSize = 16,
                BackgroundColor = Color.Transparent
            };
            // The collapse button sits in the expanded header and the expand button in the
            // read-only summary, so only one of them is visible at a time.
            CollapseFilters.Clicked += CollapseFilters_Clicked;

            ExpandFilters = new talrarelButton
            {
                IsPrimary = true,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Text = EnumsHelper.GetDescription(IconSet.md_Keyboard_Arrow_Down).ToString(),
                FontFamily = MaterialIconsUtil.GetMIPlatformFontFamily(),
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                FontSize = 16,
                BackgroundColor = Color.Transparent
            };
            ExpandFilters.Clicked += ExpandFilters_Clicked;

            var timeLabel = new talrarelLabel
            {
                LabelType = LabelTypes.Caption,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = Locale.created_Uppercase
            };
            CreatedPicker = new Picker
            {
                Title = Locale.created_Uppercase,
                ItemsSource = GetTimePeriodOptions(),
                ItemDisplayBinding = new Binding("Name")
            };
            // Preselects the first period so a search can run at once; SearchButton_Clicked still
            // rejects a missing selection.
            CreatedPicker.SelectedIndex = 0;

            var propName = new talrarelLabel
            {
                LabelType = LabelTypes.Caption,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = Locale.prop
            };
            // Fills the lookup with every property when the page is built; only the first selected
            // item is used as a filter.
            PropertyLookup = new LookupControl(false, true)
            {
                Items = SetupDAL.GetProperties(),
                Placeholder = Locale.select_prop
            };

            var numLabel = new talrarelLabel
            {
                LabelType = LabelTypes.Caption,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = Locale.pmNum
            };
            NumFilter = new Entry
            {
                Placeholder = Locale.pmNum,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = "",
                Margin = new Thickness(5, 0, 0, 0),
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            var completedLabel = new talrarelLabel
            {
                LabelType = LabelTypes.Caption,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = Locale.includeCompleted
            };
            IncludeCompleted = new Switch()
            {
                HorizontalOptions = LayoutOptions.Start,
                IsToggled = true
            };
            // Keeps at least one of the two status switches on. With both on, turning off
            // Completed does nothing else, but turning off Cancelled afterwards forces Completed
            // back on. The lambda can refer to IncludeCancelled before it is assigned because it
            // only runs after both switches exist.
            IncludeCompleted.Toggled += (object sender, ToggledEventArgs e) =>
            {
                if (!IncludeCancelled.IsToggled && !IncludeCompleted.IsToggled)
                {
                    IncludeCancelled.IsToggled = true;
                }
            };
            var canceledLabel = new talrarelLabel
            {
                LabelType = LabelTypes.Caption,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = Locale.includeCanceled
            };
            IncludeCancelled = new Switch()
            {
                HorizontalOptions = LayoutOptions.Start,
                IsToggled = true
            };
            // Mirror of the rule above: turning off the last switch that is still on turns
            // Completed back on.
            IncludeCancelled.Toggled += (object sender, ToggledEventArgs e) =>
            {
                if (!IncludeCompleted.IsToggled && !IncludeCancelled.IsToggled)
                {
                    IncludeCompleted.IsToggled = true;
                }
            };
            // The star columns at both ends and in the middle take up the free width, which
            // centres the two label and switch pairs and spaces them apart.
            var clsdGrd = new Grid
            {
                ColumnDefinitions = 
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                ColumnSpacing = 5
            };
            clsdGrd.Children.Add(completedLabel, 1, 0);
            clsdGrd.Children.Add(IncludeCompleted, 2, 0);
            clsdGrd.Children.Add(canceledLabel, 4, 0);
            clsdGrd.Children.Add(IncludeCancelled, 5, 0);

            SearchButton = new talrarelButton
            {
                Margin = new Thickness(0, 0, 0, 5),
                IsPrimary = true,
                Text = Locale.search,
                TextColor = Color.White
            };
            SearchButton.Clicked += SearchButton_Clicked;

            HeaderFilters = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnSpacing = 16
            };

            // Add(view, column, row) places one cell, and Add(view, left, right, top, bottom)
            // spans cells, so the lookup, number entry, status grid and button stretch across
            // several columns.
            HeaderFilters.Children.Add(CollapseFilters, 2, 0);

            HeaderFilters.Children.Add(timeLabel, 0, 0);
            HeaderFilters.Children.Add(CreatedPicker, 1, 0);

            HeaderFilters.Children.Add(propName, 0, 1);
            HeaderFilters.Children.Add(PropertyLookup, 1, 3, 1, 2);

            HeaderFilters.Children.Add(clsdGrd, 0, 3, 2, 3);

            HeaderFilters.Children.Add(numLabel, 0, 3);
            HeaderFilters.Children.Add(NumFilter, 1, 3, 3, 4);

            HeaderFilters.Children.Add(SearchButton, 0, 3, 4, 5);

            FiltersText = new talrarelLabel
            {
                LabelType = LabelTypes.Caption
            };
            // Starts hidden; it shows a one-line summary of the filters in place of HeaderFilters
            // once the filters are collapsed.
            ReadOnlyFilters = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                IsVisible = false
            };

            ReadOnlyFilters.Children.Add(ExpandFilters, 1, 0);
            ReadOnlyFilters.Children.Add(FiltersText, 0, 0);

            // The frame stacks the editable filters and their summary, and the expand and collapse
            // handlers switch which one is visible.
            FilterFrame = new talrarelFrame
            {
                Margin = new Thickness(10),
                Padding = new Thickness(5),
                BorderThickness = 3,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    Children =
                    {
                        HeaderFilters,
                        ReadOnlyFilters
                    }
                }
            };
        }

        /// <summary>
        /// Builds the local search row, which stays hidden until a search returns at least one PM.
        /// </summary>
        private void InitSearchBox()
        {
            SearchBar = new Entry
            {
                Placeholder = Locale.search,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = "",
                Margin = new Thickness(5, 0, 0, 0),
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // The handler is attached after Text is set to "", so building the page triggers no
            // filtering.
            SearchBar.TextChanged += SearchEntry_TextChanged;

            SearchCount = new talrarelLabel
            {
                LabelType = LabelTypes.Caption,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = 10
            };

            // The count label gets one fifth of the row width and the search entry the other four
            // fifths.
            SearchBox = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }
                        },
                RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto }
                        },
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = 0,
                IsVisible = false
            };

            SearchBox.Children.Add(SearchCount, 0, 0);
            SearchBox.Children.Add(SearchBar, 1, 0);
        }
        #endregion

        #region Events
        /// <summary>
        /// Shows the editable filters again; the summary text is rebuilt the next time the panel
        /// collapses.
        /// </summary>
        void ExpandFilters_Clicked(object sender, EventArgs e)
        {
            ReadOnlyFilters.IsVisible = false;
            HeaderFilters.IsVisible = true;
        }

        void CollapseFilters_Clicked(object sender, EventArgs e)
        {
            // Reads the same controls that SearchButton_Clicked reads, so the summary describes
            // the filters currently set.
            var createdTimePeriod = CreatedPicker.SelectedItem as TimePeriodOption;
            var isCompleted = IncludeCompleted.IsToggled;
            var isCanceled = IncludeCancelled.IsToggled;
            var propFilter = (Property)PropertyLookup.GetSelectedItems().FirstOrDefault();
            var propName = propFilter == null ? "" : propFilter.Name;

            // A number in NumFilter overrides the other filters in the search, so the summary
            // shows only that number. For example "123" shows Locale.pmNum followed by 123, while
            // "12a" fails to parse and the period summary is shown.
            if (long.TryParse(NumFilter.Text, out long num))
            {
                FiltersText.Text = $"{Locale.pmNum}{num}";
            }
            else
            {
                // Joins the created period name, the completed and canceled fragments for each
                // switch that is on, and " at <property>" when a property is selected.
                FiltersText.Text = $"{Locale.created_Uppercase} {createdTimePeriod.Name}" +
                    $"{(isCompleted ? Locale.fltrHdr_completed : "")}" +
                    $"{(isCanceled ? Locale.fltrHdr_canceled : "")}" +
                    $"{(string.IsNullOrWhiteSpace(propName) ? "" : " " + Locale.at + " " + propName)}";
            }

            HeaderFilters.IsVisible = false;
            ReadOnlyFilters.IsVisible = true;
        }

        /// <summary>
        /// The button is disabled while the search runs; the finally block turns it back on,
        /// whether the search succeeds, returns early or throws.
        /// </summary>
        async void SearchButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                SearchButton.IsEnabled = false;

                var createdTimePeriod = CreatedPicker.SelectedItem as TimePeriodOption;
                // Checks run in order: a period must be selected, then a network connection must
                // be present, before any server call.
                if (createdTimePeriod == null)
                {
                    await DisplayAlert(Locale.err_err, Locale.searchBackDays, Locale.ok);
                    return;
                }

                if (!CrossConnectivity.Current.IsConnected)
                {
                    await DisplayAlert(Locale.err_noConn, Locale.err_rsn_searchPMNoConn, Locale.ok);
                    return;
                }

                var propFilter = PropertyLookup.GetSelectedItems().FirstOrDefault();
                // Stays "" when no property is selected and is passed that way to GetClosedPMs.
                string propId = "";

                if (propFilter != null)
                {
                    propId = propFilter.Id.ToString();
                }

                // A parsable number switches to a lookup of that single PM, ignoring the period,
                // status and property filters.
                if (long.TryParse(NumFilter.Text, out long pmNum))
                {
                    var pmResponse = await DAL.GetServerPM(pmNum);

                    // Cleared before the response is checked, so a PM that is not found leaves an
                    // empty list, which empties the list view and hides the search row further
                    // down.
                    PMs = new List<PM>();

                    if (pmResponse == null)
                    {
                        await DisplayAlert(Locale.err_err, Locale.err_unknown, Locale.ok);
                        return;
                    }
                    // An expired session shows a message and returns to the root page instead of
                    // showing results.
                    if (pmResponse.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    else if (pmResponse.Success && pmResponse.Item != null)
                    {
                        PMs.Add(pmResponse.Item);
                    }
                    else
                    {
                        // When the PM is not found, a toast is shown and execution continues, so
                        // the screen shows no results.
                        DisplayToast($"{Locale.pmNum}{pmNum.ToString()} not found.", ToastType.Warning, Locale.err_err);
                    }
                }
                else
                {
                    // Passes the period value, both switch states and the property id or "" to the
                    // server query.
                    var pmResponse = await DAL.GetClosedPMs(createdTimePeriod.Value, IncludeCompleted.IsToggled, IncludeCancelled.IsToggled, propId);

                    if (pmResponse.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }

                    // On failure this branch returns before PMs is changed, so the previous
                    // results stay on screen.
                    if (!pmResponse.Success)
                    {
                        await DisplayAlert(Locale.err_err, pmResponse.ErrorMessage, Locale.ok);
                        return;
                    }

                    PMs = pmResponse.Item;
                }

                // Both lists start as the full set built from PMs.
                WorkingSet = WorkloadItemVM.GetWorkloadItemVMsFromPMs(PMs);
                DisplaySet = WorkloadItemVM.GetWorkloadItemVMsFromPMs(PMs);

                PMListView.ItemsSource = DisplaySet;
                // Passes the shown count and the total count, which are equal right after a
                // search.
                SearchCount.Text = string.Format(Locale.of, DisplaySet.Count, DisplaySet.Count);
                // Runs after WorkingSet is set, because clearing non-empty text raises TextChanged
                // and ApplyFilter(true) then reads WorkingSet.
                SearchBar.Text = "";
                SearchBox.IsVisible = PMs.Count() > 0;

                // Close the header
                if (PMs.Count > 0)
                {
                    // Calls the collapse handler directly to show the summary; it ignores its
                    // sender and event arguments, so null is passed.
                    CollapseFilters_Clicked(null, null);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
            finally
            {
                CrossConnectivity.Dispose();
                SearchButton.IsEnabled = true;
            }
        }

        void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Null old or new text counts as "" so the lengths can be compared.
            var oldText = e.OldTextValue != null ? e.OldTextValue : "";
            var newText = e.NewTextValue != null ? e.NewTextValue : "";
            // Shorter or same-length text, such as deleting characters or replacing one, may let
            // back rows that were filtered out, so filtering restarts from WorkingSet. Longer text
            // filters only the rows still shown, so the code assumes added text can only narrow
            // the set. For example "pum" to "pump" filters DisplaySet, while "pump" to "pum"
            // filters WorkingSet.
            if (oldText.Length >= newText.Length)
            {
                ApplyFilter(true);
            }
            else
            {
                ApplyFilter();
            }
        }

        /// <summary>
        /// Rebuilds DisplaySet from the chosen source list and shows it, keeping WorkingSet
        /// unchanged as the full result set.
        /// </summary>
        void ApplyFilter(bool checkOriginalList = false)
        {
            // The source is cleared before the new list is assigned, so the list view picks up the
            // new list.
            PMListView.ItemsSource = null;

            // Search text is lowercased and split on space, comma, tab and newline. Neighbouring
            // separators leave empty strings, so "pump, roof" gives "pump", "" and "roof".
            var searchTerms = SearchBar.Text.ToLower().Split(new char[] { ' ', ',', '\t', '\n' }).ToList();
            DisplaySet = (checkOriginalList ? WorkingSet : DisplaySet).Where(vm => WorkloadItemVM.Filter(searchTerms, vm)).ToList();

            // Shows how many rows pass the filter out of all rows from the last search.
            SearchCount.Text = string.Format(Locale.of, DisplaySet.Count, WorkingSet.Count);
            PMListView.ItemsSource = DisplaySet;
        }
        #endregion
    }
}
