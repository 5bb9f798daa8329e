/*
 * Shows the materials recorded on work orders within a chosen date range, grouped into one
 * collapsible section per calendar day, with a total quantity and an optional item-type filter.
 * The constructor builds a header of date and item-type filters above a grouped list. Pressing
 * Search calls FetchData, which loads work orders for the range, records that range, and builds
 * two sets of day groups: one unfiltered and one filtered, which is bound to the list. Changing
 * the item type refilters from the unfiltered set without reloading. Tapping a material opens its
 * work order, and that page's update event merges changed materials back in. Most handlers assume
 * a successful search has already run, since the loaded range, WorkingSet and DisplaySet are all
 * unset before it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using FacilityManager.Utils;
using System.Globalization;
using FacilityManager.Views;

namespace FacilityManager.Pages
{
    public class MaterialSummaryPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Compared against WorkOrder.Status in OnLinkClicked; a work order in either status is
        /// opened with the second WOPage argument set to true.
        /// </summary>
        public const string COMPLETED_WORKORDER = "Work Completed";
        public const string CANCELED = "Canceled";
        
        ListView MaterialList;
        talrarelFrame ListFrame;
        talrarelFrame HeaderFrame;
        Picker ItemTypePicker;
        DatePicker FromDatePicker;
        DatePicker ToDatePicker;
        talrarelStackLayout TotalQuantityStack;
        talrarelLabel TotalQuantityCountLabel;
        talrarelButton CollapseButton;
        talrarelButton ExpandButton;
        talrarelButton SearchButton;
        
        (DateTime? fromDate, DateTime? toDate) LastLoadedDates;
        /// <summary>
        /// Current item-type filter. Null or an ID of -1 means no filtering, as
        /// FilterBySelectedItemType shows.
        /// </summary>
        ItemType SelectedItem;
        /// <summary>
        /// Work orders from the last successful search, used by OnLinkClicked as a fallback when a
        /// work order cannot be fetched again.
        /// </summary>
        List<WorkOrder> WorkOrderSet;
        /// <summary>
        /// Day groups built from every loaded material, ignoring the item-type filter, so the
        /// filter can be changed or reapplied without a new request.
        /// </summary>
        List<ListGrouping<Material>> WorkingSet;
        /// <summary>
        /// Filtered day groups bound to MaterialList. FetchData replaces it with a new collection;
        /// later changes clear and refill it in place.
        /// </summary>
        ObservableCollection<ListGrouping<Material>> DisplaySet;
        
        /// <summary>
        /// Read live from the pickers, so these can differ from LastLoadedDates once the user
        /// changes a date without searching again.
        /// </summary>
        DateTime SelectedFromDate => FromDatePicker.Date;
        DateTime SelectedToDate => ToDatePicker.Date;
        
        private talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// Theme style sheet fetched once on first use and then cached for the page.
        /// </summary>
        private talrarelMobileStyleSheet talrarelStyle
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
        
        private SetupDAL setupdal;
        /// <summary>
        /// Created on first use and reused for the page's lifetime.
        /// </summary>
        SetupDAL SetupDAL
        {
            get
            {
                if (setupdal == null)
                {
                    setupdal = new SetupDAL();
                }
                return setupdal;
            }
        }
        
        private WorkOrderDAL dal;
        /// <summary>
        /// Created on first use and reused; OnLinkClicked constructs its own WorkOrderDAL instead
        /// of using this one.
        /// </summary>
        WorkOrderDAL DAL
        {
            get
            {
                if (dal == null)
                {
                    dal = new WorkOrderDAL();
                }
                return dal;
            }
        }

        public MaterialSummaryPage() : base(0, "", "")
        {
            iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
            
            // initialize my title
            Title = LocalizationResources.Locale.reviewMaterials;

            Grid mainGrid = new Grid()
            {
                Padding = 15,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                RowSpacing = 0
            };

            mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            // Row 0 sizes to the filter header, which shrinks when collapsed, and row 1 gives the
            // list all remaining height.
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            
            // Each Init method assigns the frame field it builds, so both must run before the
            // frames are added to the grid.
            InitDateHeader();
            InitListFrame();
            
            mainGrid.Children.Add(HeaderFrame, 0, 0);
            mainGrid.Children.Add(ListFrame, 0, 1);

            Content = mainGrid;
        }

        /// <summary>
        /// Method to initialize the filter header and the header frame
        /// </summary>
        void InitDateHeader()
        {
            #region Expanded Filter Inputs
            
            Grid expandedFilterGrid = new Grid()
            {
                Margin = 5.0,
                ColumnSpacing = 10
            };
            
            // Three columns in 2:3:1 proportion for labels, pickers and the filter icon, and four
            // equal rows for from date, to date, item type and the Search button.
            expandedFilterGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            expandedFilterGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            expandedFilterGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            expandedFilterGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            expandedFilterGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            expandedFilterGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            expandedFilterGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            
            // Hidden at start; it and expandedFilterGrid swap visibility when either is tapped, so
            // only one is shown at a time.
            Grid collapsedFilterGrid = new Grid()
            {
                Margin = 5.0,
                ColumnSpacing = 10,
                IsVisible = false
            };
            
            collapsedFilterGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) });
            collapsedFilterGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            collapsedFilterGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            
            FromDatePicker = new DatePicker()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MinimumDate = DateTime.Today.AddYears(-1),
                FontSize = 14,
                Margin = 0
            };
            // The initial date is set before DatePickerWatch is attached, so the handler does not
            // run during construction, while SearchButton does not exist yet.
            FromDatePicker.Date = DateTime.Today.AddDays(-7);
            FromDatePicker.DateSelected += DatePickerWatch;
            
            // Placed in the same cell as FromDatePicker and aligned to the end; a tap on it moves
            // focus to that picker.
            talrarelLabel calendarIcon = new talrarelLabel()
            {
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = EnumsHelper.GetDescription(IconSet.fa_Calendar).ToString(),
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                HorizontalOptions = LayoutOptions.End,
                Padding = 0,
                Margin = new Thickness(0,0,5,0)
            };
            calendarIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => FromDatePicker.Focus())
            });
            
            ToDatePicker = new DatePicker()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MinimumDate = DateTime.Today.AddYears(-1),
                FontSize = 14,
                Margin = 0
            };
            ToDatePicker.DateSelected += DatePickerWatch;
            
            talrarelLabel secondCalendarIcon = new talrarelLabel()
            {
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = EnumsHelper.GetDescription(IconSet.fa_Calendar).ToString(),
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0,0,5,0),
                Padding = 0
            };
            secondCalendarIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => ToDatePicker.Focus())
            });
            
            // Item types from all visible groups flattened into one list, with duplicates removed
            // as ItemTypeComparer judges them.
            List<ItemType> items = SetupDAL.GetVisibleItemTypeGroupsByProperties().SelectMany(l => l.ItemTypes).Distinct(new ItemTypeComparer()).ToList();
            // Two fixed entries go at the top. Index 0 is a blank entry with ID -1, which
            // FilterBySelectedItemType treats as no filter, and index 1 has ID 0, which matches
            // materials whose ItemTypeId is 0.
            items.Insert(0, new ItemType(){ID = -1, Description = ""});
            items.Insert(1, new ItemType(){ID = 0, Description = LocalizationResources.Locale.noItemType});

            ItemTypePicker = new Picker()
            {
                Margin = 0,
                Title = LocalizationResources.Locale.select_itemType,
                ItemDisplayBinding = new Binding("Description"),
                ItemsSource = items
            };
            
            // The chosen item type is kept in Application.Current.Properties under this key, so it
            // carries over when the page is created again.
            if (Application.Current.Properties.ContainsKey("MaterialSummarySelectedItemType")
                && Application.Current.Properties["MaterialSummarySelectedItemType"] != null)
            {
                SelectedItem = (ItemType)Application.Current.Properties["MaterialSummarySelectedItemType"];
                // If the saved ID is no longer in the visible item types, nothing is selected.
                ItemTypePicker.SelectedItem = items.FirstOrDefault(it => it.ID == SelectedItem.ID);
                // Reassigned so SelectedItem is the instance from the current list, or null when
                // there is no match, rather than the stored object.
                SelectedItem = ItemTypePicker.SelectedItem as ItemType;
            }
            
            // On iOS, WhenFinished makes the selection event fire once the picker is dismissed,
            // not while scrolling through it.
            iOSSpecific.Picker.SetUpdateMode(ItemTypePicker.On<iOS>(), iOSSpecific.UpdateMode.WhenFinished);
            // Refilters WorkingSet in memory instead of calling FetchData, so a new item type
            // needs no request and keeps the last loaded range even if the pickers now show other
            // dates. The choice is stored before the WorkingSet check, so it is kept even before
            // the first search.
            ItemTypePicker.SelectedIndexChanged += (sender, e) =>
            {
                SelectedItem = ItemTypePicker.SelectedItem as ItemType;
                Application.Current.Properties["MaterialSummarySelectedItemType"] = SelectedItem;
                if (WorkingSet != null)
                {
                    IEnumerable<Material> flatList = WorkingSet.SelectMany(lg => lg.OriginalItems);
                    // This GroupByDay call also sets TotalQuantityCountLabel to the total for the
                    // new filter.
                    List<ListGrouping<Material>> freshList = new List<ListGrouping<Material>>(GroupByDay(FilterBySelectedItemType(flatList)));
                    // Copies each day's expanded state by index before clearing, so the rebuilt
                    // groups keep it. This relies on the fresh list having the same number of days
                    // as the old one, which holds because both are built from the last loaded range.
                    List<bool> expandedAttribute = DisplaySet.Select(l => l.Expanded).ToList();
                    // Cleared and refilled rather than replaced, so MaterialList keeps showing the
                    // same collection.
                    DisplaySet.Clear();
                    for (int i = 0; i < freshList.Count; i++)
                    {
                        DisplaySet.Add(freshList[i]);
                        DisplaySet[i].SetExpanded(expandedAttribute[i]);
                    }
                }
            };
            
            SearchButton = new talrarelButton()
            {
                IsPrimary = true,
                Text = LocalizationResources.Locale.search,
                FontSize = 16
            };
            // FetchData is not awaited; it reports its own failures by alert.
            SearchButton.Clicked += (sender, e) => FetchData();
            
            talrarelLabel filterText = new talrarelLabel()
            {
                Padding = new Thickness(0, 5, 5, 5),
                LabelType = LabelTypes.BoldText
            };
            
            // A tap on the expanded grid hides it and shows the one-line summary in
            // collapsedFilterGrid.
            expandedFilterGrid.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    collapsedFilterGrid.IsVisible = true;
                    expandedFilterGrid.IsVisible = false;
                    // With an item type described as Paint, the summary is Paint, then the
                    // lowercase created word and both dates in the UI culture's short format. With
                    // no item type or the blank entry, it starts with the capitalized word
                    // instead.
                    filterText.Text = $"{(!string.IsNullOrEmpty(SelectedItem?.Description) ? $"{((ItemType)ItemTypePicker.SelectedItem).Description} {LocalizationResources.Locale.created_Lowercase}" : $"{LocalizationResources.Locale.created_Uppercase}")} {FromDatePicker.Date.ToString("d", CultureInfo.CurrentUICulture)} - {ToDatePicker.Date.ToString("d", CultureInfo.CurrentUICulture)}.";
                })
            });
            
            // A tap on the summary brings back the full filters; the summary text is rebuilt on
            // each collapse.
            collapsedFilterGrid.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    collapsedFilterGrid.IsVisible = false;
                    expandedFilterGrid.IsVisible = true;
                })
            });

            expandedFilterGrid.Children.Add(new talrarelLabel()
            {
                Text = LocalizationResources.Locale.fromDate,
                TextColor = Color.FromHex("#808080"),
                Padding = 0,
                Margin = 0
            }, 0, 0);
            expandedFilterGrid.Children.Add(FromDatePicker, 1, 0);
            // Added after the picker, so the icon is drawn over it in the shared cell.
            expandedFilterGrid.Children.Add(calendarIcon, 1, 0);
            expandedFilterGrid.Children.Add(new talrarelLabel()
            {
                Text = LocalizationResources.Locale.toDate,
                TextColor = Color.FromHex("#808080"),
                Padding = 0,
                Margin = 0
            }, 0, 1);
            expandedFilterGrid.Children.Add(ToDatePicker, 1, 1);
            expandedFilterGrid.Children.Add(secondCalendarIcon, 1, 1);
            expandedFilterGrid.Children.Add(new talrarelLabel()
            {
                Text = LocalizationResources.Locale.itemType,
                TextColor = Color.FromHex("#808080"),
                Padding = 0,
                Margin = 0
            }, 0, 2);
            expandedFilterGrid.Children.Add(ItemTypePicker, 1, 2);
            // Spans columns 0 through 2 of row 3, because the right and bottom arguments are
            // exclusive.
            expandedFilterGrid.Children.Add(SearchButton, 0, 3, 3, 4);

            expandedFilterGrid.Children.Add(new talrarelLabel()
            {
                Padding = 5,
                Margin = 0,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = EnumsHelper.GetDescription(IconSet.fa_Filter).ToString(),
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontSize = 16
            }, 2, 0);
            
            collapsedFilterGrid.Children.Add(new talrarelLabel()
            {
                Padding = 5,
                Margin = 0,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = EnumsHelper.GetDescription(IconSet.fa_AngleDown).ToString(),
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontSize = 16
            }, 1, 0);
            collapsedFilterGrid.Children.Add(filterText, 0, 0);
            
            #endregion

            // Both grids share one stack layout, so whichever is hidden takes no space.
            HeaderFrame = new talrarelFrame()
            {
                BorderColor = Color.Black,
                BorderThickness = 2,
                Content = new talrarelStackLayout()
                {
                    Padding = 0,
                    Margin = 0,
                    Children =
                    {
                        expandedFilterGrid,
                        collapsedFilterGrid
                    }
                }
            };
        }
        
        /// <summary>
        /// Method to initialize the list view and the list view frame
        /// </summary>
        void InitListFrame()
        {
            // DisplaySet is still null here; FetchData later assigns the real collection to
            // ItemsSource.
            MaterialList = new ListView()
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(MaterialSummaryCell)),
                GroupHeaderTemplate = new DataTemplate(typeof(MaterialSummaryGroupingHeader)),
                VerticalOptions = LayoutOptions.FillAndExpand,
                SelectionMode = ListViewSelectionMode.None,
                IsGroupingEnabled = true,
                ItemsSource = DisplaySet,
                SeparatorVisibility = SeparatorVisibility.None
            };

            talrarelLabel totalQuantityIcon = new talrarelLabel()
            {
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 18,
                TextColor = Color.Black,
                Text = LocalizationResources.Locale.totalQuantity,
                Padding = 0,
                Margin = 0
            };
            TotalQuantityCountLabel = new talrarelLabel()
            {
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 18,
                Text = "0",
                Padding = 0,
                Margin = 0
            };
            // Hidden until the first successful search, like both buttons, because their contents
            // and handlers depend on data loaded there.
            TotalQuantityStack = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 5,
                Children = { totalQuantityIcon, TotalQuantityCountLabel },
                Margin = 0,
                Padding = 0,
                IsVisible = false
            };
            
            CollapseButton = new talrarelButton()
            {
                CornerRadius = 5,
                BorderColor = Color.Black,
                BorderWidth = 1,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = EnumsHelper.GetDescription(IconSet.fa_ArrowCircleOUp).ToString(),
                TextColor = Color.Black,
                Padding = 0,
                Margin = 0,
                IsVisible = false
            };
            // Acts on DisplaySet, which is null before the first search; the button stays hidden
            // until FetchData has set it.
            CollapseButton.Clicked += (sender, e) =>
            {
                foreach(ListGrouping<Material> grouping in DisplaySet)
                {
                    grouping.SetExpanded(false);
                }
            };
            
            ExpandButton = new talrarelButton()
            {
                CornerRadius = 5,
                BorderColor = Color.Black,
                BorderWidth = 1,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = EnumsHelper.GetDescription(IconSet.fa_ArrowCircleODown).ToString(),
                TextColor = Color.Black,
                Padding = 0,
                Margin = 0,
                IsVisible = false
            };
            ExpandButton.Clicked += (sender, e) =>
            {
                foreach (ListGrouping<Material> grouping in DisplaySet)
                {
                    grouping.SetExpanded(true);
                }
            };
            
            Grid mainGrid = new Grid()
            {
                Margin = 0,
                Padding = 5,
                ColumnSpacing = 10
            };
            
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            // The total spans all three columns and is centered, while the two buttons sit in
            // columns 1 and 2 of the same row.
            mainGrid.Children.Add(TotalQuantityStack, 0, 3, 0, 1);
            mainGrid.Children.Add(CollapseButton, 1, 0);
            mainGrid.Children.Add(ExpandButton, 2, 0);
            
            ListFrame = new talrarelFrame()
            {
                Content = new talrarelStackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 10,
                    Children = { mainGrid, MaterialList }
                },
                Padding = 5,
                Margin = 0,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed on appearing and removed on disappearing, so no cell or header messages
            // reach this page while a pushed WOPage covers it. Returning subscribes again.
            MessagingCenter.Subscribe<MaterialSummaryCell, Material>(this, "WORK_LINK_CLICKED", (sender, m) => OnLinkClicked(m));
            MessagingCenter.Subscribe<MaterialSummaryGroupingHeader, string>(this, "GROUPING_HEADER_CLICKED", (sender, date) =>
            {
                // Headers are matched to groups by Subtitle rather than by reference; First throws
                // InvalidOperationException when no group in DisplaySet matches.
                ListGrouping<Material> selected = DisplaySet.First(l => l.Subtitle == (sender.BindingContext as ListGrouping<Material>).Subtitle);
                selected.SetExpanded(!selected.Expanded);
            });
        }
        
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<MaterialSummaryCell, Material>(this, "WORK_LINK_CLICKED");
            MessagingCenter.Unsubscribe<MaterialSummaryGroupingHeader, string>(this, "GROUPING_HEADER_CLICKED");
        }

        /// <summary>
        /// Opens the work order of a tapped material. The second WOPage argument is true when the
        /// work order is completed, canceled, or could not be fetched again.
        /// </summary>
        async void OnLinkClicked(Material mat)
        {
            IActivityIndicatorDialog activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
            activityIndicator.ShowActivityIndicatorDialog(LocalizationResources.Locale.load_loading);
            
            bool isCanceledOrDeleted = false;

            WorkOrder workOrder = new WorkOrderDAL().GetWorkOrder(mat.WorkOrderId);
            if(workOrder == null)
            {
                // in case user is offline
                workOrder = WorkOrderSet.First(w => w.ID == mat.WorkOrderId);
                isCanceledOrDeleted = true;
            }
            
            if (workOrder.Status == COMPLETED_WORKORDER || workOrder.Status == CANCELED)
            {
                isCanceledOrDeleted = true;
            }
            
            WOPage page = new WOPage(workOrder, isCanceledOrDeleted);
            // Edits made on WOPage come back through this event to HandleWOUpdated, which merges
            // them into both sets.
            page.WOUpdated += HandleWOUpdated;
            
            await Navigation.PushAsync(page);
            // The loading dialog stays up until the push has finished.
            activityIndicator.HideActivityIndicatorDialog();
        }

        async void FetchData()
        {
            IActivityIndicatorDialog activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
            activityIndicator.ShowActivityIndicatorDialog(LocalizationResources.Locale.load_loading);

            DALResponse<List<WorkOrder>> result = await DAL.GetWOsWithMaterialsForDateRange(SelectedFromDate, SelectedToDate);
            // When the session has expired, the loading dialog is hidden before navigating to the
            // root.
            if (result.AuthenticationRequired)
            {
                activityIndicator.HideActivityIndicatorDialog();
                await DisplayAlert(LocalizationResources.Locale.tokenExpired,
                                   LocalizationResources.Locale.loginRedirect,
                                   LocalizationResources.Locale.ok);
                await Navigation.PopToRootAsync();
                return;
            }
            
            // On any other failure no field has been changed yet, so the previous results stay on
            // screen.
            if (!result.Success)
            {
                activityIndicator.HideActivityIndicatorDialog();
                await DisplayAlert(LocalizationResources.Locale.err_err,
                                      result.ErrorMessage,
                                       LocalizationResources.Locale.ok);
                return;
            }
            WorkOrderSet = result.Item;
            
            // Every material from every returned work order, in one sequence.
            IEnumerable<Material> flatList = WorkOrderSet.SelectMany(wo => wo.Materials);
            
            // The range is recorded only after a successful load. GroupByDay builds its days from
            // it, and HandleWOUpdated uses it, not the current picker dates, to decide which
            // changed materials belong here.
            LastLoadedDates.fromDate = SelectedFromDate;
            LastLoadedDates.toDate = SelectedToDate;
            
            // The first GroupByDay call keeps every material in WorkingSet and the second builds
            // the filtered display. Each call sets TotalQuantityCountLabel, so the label ends with
            // the filtered total: 10 units loaded with 4 of the selected type shows 4.
            WorkingSet = GroupByDay(flatList);
            DisplaySet = new ObservableCollection<ListGrouping<Material>>(GroupByDay(FilterBySelectedItemType(flatList)));
            // A new collection was created, so ItemsSource must be reassigned.
            MaterialList.ItemsSource = DisplaySet;
            
            activityIndicator.HideActivityIndicatorDialog();
            
            CollapseButton.IsVisible = true;
            ExpandButton.IsVisible = true;
            TotalQuantityStack.IsVisible = true;
        }
        
        /// <summary>
        /// Null input gives an empty list. With SelectedItem null or ID -1 every material passes;
        /// with ID 0 only materials whose ItemTypeId is 0 pass; otherwise only those with the
        /// matching ID pass.
        /// </summary>
        List<Material> FilterBySelectedItemType(IEnumerable<Material> mats)
        {
            if (mats == null)
            {
                return new List<Material>();
            }

            return
                mats.Where(m => SelectedItem != null && SelectedItem.ID != -1 ? m.ItemTypeId == SelectedItem.ID : true)
                    .ToList();
        }
        
        /// <summary>
        /// Turns materials into one group per day of the last loaded range and, as a side effect,
        /// writes their summed quantity to TotalQuantityCountLabel.
        /// </summary>
        List<ListGrouping<Material>> GroupByDay(IEnumerable<Material> flatList)
        {
            List<ListGrouping<Material>> list = new List<ListGrouping<Material>>();
            double totalQuantity = 0;
            // Ordering by WorkOrderId before GroupBy keeps each day's materials in work-order
            // order, because GroupBy keeps source order within a group. Each material is placed by
            // its creation time converted to local time.
            IEnumerable<IGrouping<DateTime, Material>> intermediate =
                flatList.OrderBy(m => m.WorkOrderId)
                    .GroupBy(m => m.CreatedDateUTC.ToLocalTime().Date);
            
            // Builds one group for every calendar day from the loaded From date to the loaded To date,
            // inclusive, even when a day has no materials. For example, with From on the 1st and
            // To on the 7th there are always seven groups. Empty days still show as headers.
            for (DateTime currentDate = LastLoadedDates.fromDate.Value; currentDate.Date <= LastLoadedDates.toDate.Value; currentDate = currentDate.AddDays(1))
            {
                // The group shows the weekday name and the short date in the current culture.
                ListGrouping<Material> day = new ListGrouping<Material>(currentDate.ToString("dddd", CultureInfo.CurrentCulture), "",
                    currentDate.ToString("d", CultureInfo.CurrentCulture), true, false);
                // Materials whose local date falls outside the range match no day and are left out
                // of both the list and the total.
                IGrouping<DateTime, Material> matchedDate = intermediate.FirstOrDefault(actual => actual.Key.Date == currentDate.Date);
                if (matchedDate != null)
                {
                    day.OriginalItems.AddRange(matchedDate.ToList());
                    totalQuantity += matchedDate.Select(l => l.Quantity).DefaultIfEmpty().Sum();
                }
                list.Add(day);
            }

            // The list is never empty here, because a search runs only with To on or after From.
            // Only the first day hides its separator.
            list[0].ShowSeparator = false;
            // Formatted with at most two decimals: 12.5 shows as 12.5, 3.456 as 3.46 and 4 as 4.
            TotalQuantityCountLabel.Text = totalQuantity.ToString("0.##");;
            return list;
        }
        
        /// <summary>
        /// Checks the range whenever either picker changes and enables Search only for a valid one;
        /// the alert is awaited before Search is disabled. From the 1st of a 31-day month to the
        /// 1st of the next is 31 days and passes, giving 32 day groups, and one more day fails.
        /// </summary>
        async void DatePickerWatch(object sender, DateChangedEventArgs e)
        {
            if (SelectedToDate < SelectedFromDate || SelectedFromDate > SelectedToDate)
            {
                await DisplayAlert(LocalizationResources.Locale.err_err,
                                   LocalizationResources.Locale.err_rsn_dateRangeOrder,
                                   LocalizationResources.Locale.ok);
                SearchButton.IsEnabled = false;
            }
            else if (SelectedToDate.Subtract(SelectedFromDate).Days > 31)
            {
                await DisplayAlert(LocalizationResources.Locale.err_err,
                                   LocalizationResources.Locale.err_rsn_dateRangeTooBig, 
                                   LocalizationResources.Locale.ok);
                SearchButton.IsEnabled = false;
            }
            else
            {
                SearchButton.IsEnabled = true;
            }
        }
        
        /// <summary>
        /// Keeps only the work order's materials whose UTC creation date lies in the last loaded
        /// range, then merges them.
        /// </summary>
        void HandleWOUpdated(object sender, WOUpdatedEventArgs e)
        {
            HandleMatsChanged(e.WO.Materials.Where(m => m.CreatedDateUTC.Date >= LastLoadedDates.fromDate.Value.Date
                                                        && m.CreatedDateUTC.Date <= LastLoadedDates.toDate.Value.Date)
                                                        .ToList());
        }
        
        /// <summary>
        /// A changed material is matched to a loaded one by WorkOrderId and exact CreatedDateUTC. A
        /// match is replaced in place and anything else is appended, then both sets are rebuilt
        /// from the merged list.
        /// </summary>
        void HandleMatsChanged(List<Material> list)
        {
            List<Material> flatList = WorkingSet.SelectMany(group => group.OriginalItems).ToList();
            foreach(Material updated in list)
            {
                Material original = flatList.FirstOrDefault(m => m.WorkOrderId == updated.WorkOrderId && m.CreatedDateUTC == updated.CreatedDateUTC);
                if (original != null)
                {
                    int index = flatList.IndexOf(original);
                    flatList[index] = updated;
                }
                else
                {
                    flatList.Add(updated);
                }
            }
            // Expanded states are captured before regrouping and reapplied by day index. The last
            // loaded range gives the same number of days as DisplaySet.
            List<bool> expandedAttribute = DisplaySet.Select(l => l.Expanded).ToList();
            // As in FetchData, the second GroupByDay call leaves TotalQuantityCountLabel with the
            // filtered total.
            WorkingSet = GroupByDay(flatList);
            List<ListGrouping<Material>> freshList = new List<ListGrouping<Material>>(GroupByDay(FilterBySelectedItemType(flatList)));
            // Cleared and refilled rather than replaced, so MaterialList keeps showing the same
            // collection.
            DisplaySet.Clear();
            for(int i = 0; i < freshList.Count; i++)
            {
                DisplaySet.Add(freshList[i]);
                DisplaySet[i].SetExpanded(expandedAttribute[i]);
            }
        }
    }
}
