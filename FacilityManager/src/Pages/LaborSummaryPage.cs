/*
 * Builds a page that lists the signed-in user's labor entries for a chosen date range, grouped by
 * day, with a running hours total. A search tap runs FetchData, which loads assigned tasks,
 * gathers labor rows from the work-order, PM and inspection data layers, and passes them to
 * GroupByDay to build one collapsible group per calendar day. Cells and group headers talk back
 * through MessagingCenter while the page is visible. Opening a labor's work item pushes a detail
 * page whose update event feeds HandleLaborsChanged, which merges the changed labors and regroups
 * them while keeping each day's expanded state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using DatePicker = Xamarin.Forms.DatePicker;
using ListView = Xamarin.Forms.ListView;

namespace FacilityManager.Pages
{
    public class LaborSummaryPage : talrarelBaseContentPage
    {
        private enum ViewTypeEnum
        {
            Day,
            Week
        }


        // UI FIELDS
        ListView LaborList;
        talrarelFrame ListFrame;
        talrarelFrame HeaderFrame;
        DatePicker FromDatePicker;
        DatePicker ToDatePicker;
        // LOCAL FIELDS
        private DateTime SelectedFromDate
        {
            get
            {
                var iosHack = FromDatePicker.Date;
                return FromDatePicker.Date;
            }
        }
        private DateTime SelectedToDate
        {
            get
            {
                var iosHack = ToDatePicker.Date;
                return ToDatePicker.Date;
            }
        }
        talrarelLabel TotalHoursLabel;
        talrarelLabel TotalHourCountLabel;
        talrarelButton CollapseButton;
        talrarelButton ExpandButton;
        talrarelButton SearchButton;
        (DateTime? start, DateTime? end) LastLoadedDates;
        /// <summary>
        /// Tasks from the last successful FetchData; OnLinkClicked falls back to these records when
        /// the local data layer has no copy of the work item.
        /// </summary>
        AssignedTasks Tasks;

        /// <summary>
        /// One group per day of the loaded range; null until the first successful search, and
        /// replaced or refilled in place by later loads.
        /// </summary>
        ObservableCollection<ListGrouping<ILaborVM>> WorkingSet;

        private talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// Resolved from the shared theme on first access and cached in the backing field.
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

        // DAL
        WorkOrderDAL woDal;
        /// <summary>
        /// The three data-layer properties each create their instance on first use and reuse it for
        /// every later call.
        /// </summary>
        WorkOrderDAL WODAL
        {
            get
            {
                if (woDal == null)
                {
                    woDal = new WorkOrderDAL();
                }

                return woDal;
            }
        }
        PMDAL pmDal;
        PMDAL PMDAL
        {
            get
            {
                if (pmDal == null)
                {
                    pmDal = new PMDAL();
                }

                return pmDal;
            }
        }
        InspectionDAL ciDal;
        InspectionDAL CIDAL
        {
            get
            {
                if (ciDal == null)
                {
                    ciDal = new InspectionDAL();
                }

                return ciDal;
            }
        }


        /// <summary>
        /// Lays out a two-row grid: the date header sizes to its content and the labor list takes
        /// the remaining height.
        /// </summary>
        public LaborSummaryPage()
        {
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            Title = Locale.reviewLabor;

            Grid layout = new Grid
            {
                Padding = 15,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                RowSpacing = 0
            };

            layout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });

            layout.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            layout.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Star
            });

            // These must run before the Children.Add calls below, because they create HeaderFrame
            // and ListFrame.
            InitDateHeader();
            InitListFrame();

            layout.Children.Add(HeaderFrame, 0, 0);
            layout.Children.Add(ListFrame, 0, 1);

            Content = layout;
        }

        /// <summary>
        /// Builds the header: from/to date pickers with tappable calendar icons, a search button,
        /// the hours total, and the collapse/expand-all buttons.
        /// </summary>
        private void InitDateHeader()
        {
            FromDatePicker = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MinimumDate = DateTime.Today.AddYears(-1),
                FontSize = 14,
                Margin = 0
            };
            // Defaults the range to the last seven days; the to-picker keeps its default date.
            // Both pickers accept dates back to one year before today.
            FromDatePicker.Date = DateTime.Today.AddDays(-7);
            FromDatePicker.DateSelected += DatePickerWatch;
            var fromIcon = new talrarelLabel
            {
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = IconSet.fa_Calendar.GetDescription().ToString(),
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 5, 0),
                Padding = 0
            };
            // Tapping the calendar icon opens the picker, since the icon is drawn over the
            // picker's cell.
            fromIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(()=>
                {
                    FromDatePicker.Focus();
                })
            });

            ToDatePicker = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MinimumDate = DateTime.Today.AddYears(-1),
                FontSize = 14,
                Margin = 0
            };
            ToDatePicker.DateSelected += DatePickerWatch;
            var toIcon = new talrarelLabel
            {
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = IconSet.fa_Calendar.GetDescription().ToString(),
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 5, 0),
				Padding = 0
            };
            toIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ToDatePicker.Focus();
                })
            });

            TotalHoursLabel = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 18,
                TextColor = Color.Black,
                Text = Locale.totalHours,
				Padding = 0,
				Margin = 0
            };
            // Holds the summed hours that GroupByDay writes after each regroup.
            TotalHourCountLabel = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 18,
                Text = "0",
				Padding = 0,
				Margin = 0
            };

            var totalHours = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 5,
                Children = {
                    TotalHoursLabel,
                    TotalHourCountLabel
                },
                Margin = 0,
                Padding = 0
            };

            CollapseButton = new talrarelButton
            {
                CornerRadius = 5,
                BorderColor = Color.Black,
                BorderWidth = 1,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = IconSet.fa_MinusSquare.GetDescription().ToString(),
                TextColor = Color.Black,
                Padding = 0,
                Margin = 0,
                IsVisible = false
            };
            // Collapse and expand act on every day group; both buttons stay hidden until FetchData
            // has filled WorkingSet, so these handlers never run against a null set.
            CollapseButton.Clicked += (object sender, EventArgs e) =>
            {
                foreach (ListGrouping<ILaborVM> group in WorkingSet)
                {
                    group.SetExpanded(false);
                }
            };

            ExpandButton = new talrarelButton
            {
                CornerRadius = 5,
                BorderColor = Color.Black,
                BorderWidth = 1,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = IconSet.fa_PlusSquare.GetDescription().ToString(),
                TextColor = Color.Black,
                Padding = 0,
                Margin = 0,
                IsVisible = false
            };
            ExpandButton.Clicked += (object sender, EventArgs e) =>
            {
                foreach (ListGrouping<ILaborVM> group in WorkingSet)
                {
                    group.SetExpanded(true);
                }
            };

            SearchButton = new talrarelButton
            {
                IsPrimary = true,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = IconSet.fa_Search.GetDescription().ToString(),
                FontSize = 16
            };
            // Searches only with the current picker dates; DatePickerWatch disables this button
            // while the range is invalid.
            SearchButton.Clicked += (object sender, EventArgs e) =>
            {
                FetchData();
            };

            // Three columns at a 2:2:1 width ratio hold the from date, the to date and the search
            // button; the label row is half the height of the picker row.
            Grid dates = new Grid
            {
                Margin = 0,
                Padding = 5,
                ColumnSpacing = 10,
                ColumnDefinitions = {
                    new ColumnDefinition{
                        Width = new GridLength(2, GridUnitType.Star)
                    },
                    new ColumnDefinition{
                        Width = new GridLength(2, GridUnitType.Star)
                    },
                    new ColumnDefinition{
                        Width = GridLength.Star
                    }
                },
                RowDefinitions = {
                    new RowDefinition{
                        Height = new GridLength(.5, GridUnitType.Star)
                    },
                    new RowDefinition{
                        Height = GridLength.Star
                    }
                },
                RowSpacing = 0
            };
            dates.Children.Add(new talrarelLabel { Text = Locale.fromDate, TextColor = Color.FromHex("#808080"), Margin = 0, Padding = 0 }, 0, 0);
            dates.Children.Add(new talrarelLabel { Text = Locale.toDate, TextColor = Color.FromHex("#808080"), Margin = 0, Padding = 0 }, 1, 0);

            // The icon and picker share a cell, and the icon is end-aligned, so it sits over the
            // right edge of the picker.
            dates.Children.Add(fromIcon, 0, 1);
            dates.Children.Add(FromDatePicker, 0, 1);

            dates.Children.Add(toIcon, 1, 1);
            dates.Children.Add(ToDatePicker, 1, 1);

            dates.Children.Add(SearchButton, 2, 1);

            Grid actionButtons = new Grid
            {
                Margin = 0,
                Padding = 5,
                ColumnSpacing = 10,
                ColumnDefinitions = {
                    new ColumnDefinition{
                        Width = new GridLength(8, GridUnitType.Star)
                    },
                    new ColumnDefinition{
                        Width = new GridLength(1, GridUnitType.Star)
                    },
                    new ColumnDefinition{
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                },
                RowDefinitions = {
                    new RowDefinition{
                        Height = GridLength.Star
                    }
                }
            };

            // The total spans columns 0 through 2, so the collapse and expand buttons in columns 1
            // and 2 sit on top of it.
            actionButtons.Children.Add(totalHours, 0, 3, 0, 1);
            actionButtons.Children.Add(CollapseButton, 1, 0);
            actionButtons.Children.Add(ExpandButton, 2, 0);

            HeaderFrame = new talrarelFrame
            {
                Margin = 0,
                Padding = 0,
                Content = new talrarelStackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 5,
                    Padding = 0,
                    Margin = 0,
                    Children = {
                        dates,
                        actionButtons
                    }
                }
            };
        }

        /// <summary>
        /// Builds the grouped list; each group renders with LaborSummaryGroupingHeader and each
        /// labor with LaborSummaryCell.
        /// </summary>
        private void InitListFrame()
        {
            // WorkingSet is still null here, so the list starts empty until FetchData assigns
            // ItemsSource.
            LaborList = new ListView
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(LaborSummaryCell)),
                GroupHeaderTemplate = new DataTemplate(typeof(LaborSummaryGroupingHeader)),
                VerticalOptions = LayoutOptions.FillAndExpand,
                SelectionMode = ListViewSelectionMode.None,
                IsGroupingEnabled = true,
                ItemsSource = WorkingSet,
                SeparatorVisibility = SeparatorVisibility.None
            };

            ListFrame = new talrarelFrame
            {
                Content = LaborList,
                Padding = 5,
                Margin = 0,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// Subscriptions live only while the page is visible; OnDisappearing removes them, so taps
        /// are not handled while a detail page covers this one.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Subscribe<LaborSummaryCell, ILaborVM>(this, "WORK_LINK_CLICKED", (sender, vm) =>
            {
                OnLinkClicked(vm);
            });
            MessagingCenter.Subscribe<LaborSummaryGroupingHeader, string>(this, "HEADER_CLICKED", (sender, date) =>
            {
                // The group is found by comparing its Subtitle with that of the tapped header's
                // binding context. The string payload is ignored, and First throws if no group
                // matches.
                var group = WorkingSet.First(l => l.Subtitle == ((ListGrouping<ILaborVM>)sender.BindingContext).Subtitle);
                group.SetExpanded(!group.Expanded);
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<LaborSummaryCell, ILaborVM>(this, "WORK_LINK_CLICKED");
            MessagingCenter.Unsubscribe<LaborSummaryGroupingHeader, string>(this, "HEADER_CLICKED");
        }


        /// <summary>
        /// Opens the detail page for the labor's work item. The item is read-only when the local
        /// data layer lacks it or when its status marks it finished.
        /// </summary>
        private async void OnLinkClicked(ILaborVM labor)
        {
            // The loading dialog stays up until the pushed page has finished navigating, and it is
            // hidden on every branch, including an unmatched WorkType.
            var activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
            activityIndicator.ShowActivityIndicatorDialog(Locale.load_loading);
            var disable = false;
            if (labor.WorkType == PointerTypeEnum.WorkOrder)
            {
                WorkOrder wo = new WorkOrderDAL().GetWorkOrder(labor.WorkId);

                // Falls back to the copy from the last search; First throws if that copy is also
                // missing.
                if (wo == null)
                {
                    wo = Tasks.WorkOrders.First(w => w.ID == labor.WorkId);
                    disable = true;
                }

                // Work orders use the status text "Work Completed", while PMs and inspections
                // below use "Completed".
                if (wo.Status == "Work Completed")
                {
                    disable = true;
                }

                WOPage page = new WOPage(wo, disable);
                // Subscribing here lets edits made on the detail page flow back into this list
                // through HandleLaborsChanged.
                page.WOUpdated += HandleWOUpdated;
                await Navigation.PushAsync(page);
            }
            else if (labor.WorkType == PointerTypeEnum.PM)
            {
                PM pm = new PMDAL().GetPM(labor.WorkId);

                if (pm == null)
                {
                    pm = Tasks.PlannedMaintenance.First(p => p.ID == labor.WorkId);
                    disable = true;
                }

                if (pm.Status == "Completed")
                {
                    disable = true;
                }

                PMPage page = new PMPage(pm, disable);
                page.PMUpdated += HandlePMUpdated;
                await Navigation.PushAsync(page);
            }
            else if (labor.WorkType == PointerTypeEnum.CommInspection)
            {
                Inspection inspection = new InspectionDAL().GetInspection(labor.WorkId);

                if (inspection == null)
                {
                    inspection = Tasks.CommInspections.First(c => c.ID == labor.WorkId);
                    disable = true;
                }

                if (inspection.Status == "Completed")
                {
                    disable = true;
                }

                InspectionPage page = new InspectionPage(inspection, disable);
                page.InspectionUpdated += HandleInspectionUpdated;
                await Navigation.PushAsync(page);
            }
            activityIndicator.HideActivityIndicatorDialog();
        }

        /// <summary>
        /// Loads tasks for the picked range, then rebuilds the grouped list from the labor rows of
        /// all three work types.
        /// </summary>
        private async void FetchData()
        {
            var activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
            activityIndicator.ShowActivityIndicatorDialog(Locale.load_loading);

            // The first await is the network load, and each early exit below hides the loading
            // dialog before it shows an alert.
            DALResponse<AssignedTasks> res = await new FMTasksDAL().GetTasksForWeek(SelectedFromDate, SelectedToDate);

            // An expired session shows an alert and returns to the root page without touching the
            // current list.
            if (res.AuthenticationRequired)
            {
                activityIndicator.HideActivityIndicatorDialog();
                await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                await Navigation.PopToRootAsync();
                return;
            }
            if (!res.Success)
            {
                activityIndicator.HideActivityIndicatorDialog();
                await DisplayAlert(Locale.err_err, res.ErrorMessage, Locale.ok);
                return;
            }

            // Kept so OnLinkClicked can open items that the local data layer does not hold.
            Tasks = res.Item;

            // Each data layer picks the labor rows in the range for its own task list, and the
            // results are concatenated in work-order, PM, inspection order.
            List<ILaborVM> workingList = new List<ILaborVM>();
            workingList.AddRange(WODAL.GetLaborsWithDescriptionsForDateRange(Tasks.WorkOrders, SelectedFromDate, SelectedToDate));
            workingList.AddRange(PMDAL.GetLaborsWithDescriptionsForDateRange(Tasks.PlannedMaintenance, SelectedFromDate, SelectedToDate));
            workingList.AddRange(CIDAL.GetLaborsWithDescriptionsForDateRange(Tasks.CommInspections, SelectedFromDate, SelectedToDate));

            // GroupByDay and the update handlers read this range, so it must be set before
            // grouping.
            LastLoadedDates.start = SelectedFromDate;
            LastLoadedDates.end = SelectedToDate;
            // Replaces the collection wholesale, so the list's ItemsSource must be reassigned on
            // the next line.
            WorkingSet = new ObservableCollection<ListGrouping<ILaborVM>>(GroupByDay(workingList));

            LaborList.ItemsSource = WorkingSet;

            activityIndicator.HideActivityIndicatorDialog();
            // Shown only now, because their handlers iterate WorkingSet.
            CollapseButton.IsVisible = true;
            ExpandButton.IsVisible = true;
        }


        /// <summary>
        /// Builds one group for every day of LastLoadedDates, including days with no labor. It also
        /// writes the total hours of all grouped labors to TotalHourCountLabel.
        /// </summary>
        private List<ListGrouping<ILaborVM>> GroupByDay(List<ILaborVM> flatList)
        {
            var result = new List<ListGrouping<ILaborVM>>();

            double totalHours = 0;

            // LINQ OrderBy is stable, so the second sort puts work orders first, PMs next and
            // every other type last, while keeping WorkId order within each type.
            var groupedByDay = flatList
                                        .OrderBy(l => l.WorkId)
                                        .OrderBy(l => l.WorkType == PointerTypeEnum.WorkOrder ? -1 : l.WorkType == PointerTypeEnum.PM ? 0 : 1)
                                        .GroupBy(labor =>
                                        {
                                            // Groups by finish date, or by start date when there
                                            // is no finish date. That fallback casts to Labor, so
                                            // any item without a finish date must be a Labor with
                                            // a start date.
                                            return labor.LaborFinishDateTime.HasValue ? labor.LaborFinishDateTime.Value.Date : ((Labor)labor).ActualStartDateTime.Value.Date;
                                        });

            // Inclusive day walk: from Mon 1st to Mon 8th gives 8 groups. Labors whose day lies
            // outside the range are dropped and are not counted in the total.
            for (var date = LastLoadedDates.start.Value; date.Date <= LastLoadedDates.end.Value; date = date.AddDays(1))
            {
                // Each group gets the day name and the short date in the current culture; the
                // header binds Title and Subtitle, and the HEADER_CLICKED handler matches on
                // Subtitle.
                ListGrouping<ILaborVM> group = new ListGrouping<ILaborVM>(date.ToString("dddd", System.Globalization.CultureInfo.CurrentCulture), "",
                                                                          date.ToString("d", System.Globalization.CultureInfo.CurrentCulture),
                                                                          true, false);

                var items = groupedByDay.FirstOrDefault(actual => actual.Key.Date == date.Date);
                if (items != null)
                {
                    group.OriginalItems.AddRange(items.ToList());
                    // Adds that day's hours to the running total, and DefaultIfEmpty keeps Sum
                    // well defined.
                    totalHours += items.Select(l => l.LaborHours).DefaultIfEmpty(0).Sum();
                }

                result.Add(group);
            }
            // hide first separator
            result[0].ShowSeparator = false;

            // Formats to at most two decimals: 8 becomes "8", 7.5 stays "7.5", and 7.333 becomes
            // "7.33".
            TotalHourCountLabel.Text = totalHours.ToString("0.##");

            return result;
        }


        /// <summary>
        /// Runs on every picker change and turns the search button on only for an ordered range of
        /// at most 31 days.
        /// </summary>
        private async void DatePickerWatch(object sender, DateChangedEventArgs e)
        {
            // Both checks test the same ordering, so the same date on both pickers passes.
            if (SelectedToDate < SelectedFromDate || SelectedFromDate > SelectedToDate)
            {
                await DisplayAlert(Locale.err_err, Locale.err_rsn_dateRangeOrder, Locale.ok);
                SearchButton.IsEnabled = false;
            }
            else if (SelectedToDate.Subtract(SelectedFromDate).Days > 31)
            {
                // Counts whole days between the pickers: Jan 1 to Feb 1 is 31 days and allowed,
                // while Jan 1 to Feb 2 is 32 days and rejected.
                await DisplayAlert(Locale.err_err, Locale.err_rsn_dateRangeTooBig, Locale.ok);
                SearchButton.IsEnabled = false;
            }
            else
            {
                SearchButton.IsEnabled = true;
            }
        }
        /// <summary>
        /// Keeps only the current employee's labors whose finish date, or start date when
        /// unfinished, falls in the loaded range, then merges them.
        /// </summary>
        private void HandleWOUpdated(object sender, WOUpdatedEventArgs e)
        {
            HandleLaborsChanged(e.WO.Labors.Where(
                l => l.LaborAssignedToId == FMSession.Employee.ID
                    && (
                        l.LaborFinishDateTime.HasValue || l.ActualStartDateTime.HasValue
                    )
                    && (
                        (l.LaborFinishDateTime.HasValue ? l.LaborFinishDateTime.Value.Date : l.ActualStartDateTime.Value.Date) >= LastLoadedDates.start.Value.Date
                    )
                    && (
                        (l.LaborFinishDateTime.HasValue ? l.LaborFinishDateTime.Value.Date : l.ActualStartDateTime.Value.Date) <= LastLoadedDates.end.Value.Date
                    )
            ).Select(
                l=>{
                    // Sets the description shown in the cell, matching what the work-order data
                    // layer supplies on a fresh load.
                    l.WorkDescription = e.WO.BriefDescription;
                    return (ILaborVM)l;
                }
            ).ToList());
        }

        /// <summary>
        /// PM labors need a finish date, and only that date is checked against the loaded range.
        /// </summary>
        private void HandlePMUpdated(object sender, PMUpdatedEventArgs e)
        {
            HandleLaborsChanged(e.PM.Labors.Where(
                l => l.LaborAssignedToId == FMSession.Employee.ID
                    && (
                        l.LaborFinishDateTime.HasValue
                    )
                    && (
                        (l.LaborFinishDateTime.Value.Date >= LastLoadedDates.start.Value.Date)
                    )
                    && (
                        (l.LaborFinishDateTime.Value.Date <= LastLoadedDates.end.Value.Date)
                    )
            ).Select(
                l => {
                    l.WorkDescription = e.PM.EquipmentName;
                    return (ILaborVM)l;
                }
            ).ToList());
        }

        /// <summary>
        /// Same filter as PMs, with the inspection template name as the description.
        /// </summary>
        private void HandleInspectionUpdated(object sender, InspectionUpdatedEventArgs e)
        {
            HandleLaborsChanged(e.Inspection.Labors.Where(
                l => l.LaborAssignedToId == FMSession.Employee.ID
                && (
                    l.LaborFinishDateTime.HasValue
                )
                    && (
                        (l.LaborFinishDateTime.Value.Date >= LastLoadedDates.start.Value.Date)
                    )
                    && (
                        (l.LaborFinishDateTime.Value.Date <= LastLoadedDates.end.Value.Date)
                    )
            ).Select(
                l => {
                    l.WorkDescription = e.Inspection.CommInspectionTemplateName;
                    return (ILaborVM)l;
                }
            ).ToList());
        }

        /// <summary>
        /// Merges updated labors into the current groups and regroups, keeping the list bound to
        /// the same collection.
        /// </summary>
        private void HandleLaborsChanged(List<ILaborVM> list)
        {
            // Flattens the current groups back into one list of labors.
            var newList = WorkingSet.SelectMany(group => group.OriginalItems).ToList();
            foreach (var updated in list)
            {
                // A labor is matched by work type plus labor id; a match is replaced in place, and
                // anything unmatched is appended.
                var existed = newList.FirstOrDefault(l => l.WorkType == updated.WorkType && l.LaborId == updated.LaborId);
                if (existed != null)
                {
                    var position = newList.IndexOf(existed);
                    newList[position] = updated;
                }
                else
                {
                    newList.Add(updated);
                }
            }

            // Regrouping uses the same LastLoadedDates range, so the new groups line up one-to-one
            // with these saved states by index.
            var expandStatuses = WorkingSet.Select(l => l.Expanded).ToList();
            var groupedList = GroupByDay(newList);

            // Clearing and refilling the existing collection lets the bound list observe the
            // change without a new ItemsSource.
            WorkingSet.Clear();
            for (var i = 0; i<groupedList.Count; i++)
            {
                WorkingSet.Add(groupedList[i]);
                WorkingSet[i].SetExpanded(expandStatuses[i]);
            }
        }
    }
}
