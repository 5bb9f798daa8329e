/*
 * Shows a search screen where the user picks properties and a date range, starting from the filter
 * saved under "fm_default_filter". Pressing search builds a new TaskFilter from the controls and
 * syncs tasks with it. It then saves that filter under the same description and raises DidFilter
 * with it. Finally it closes the page. The clear link resets only the controls, and nothing is
 * stored until a search succeeds. A busy dialog covers the whole search and is hidden whether the
 * sync succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FacilityManager.Controls;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using FacilityManager.Utils;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using Xamarin.Forms;
using LayoutOptions = Xamarin.Forms.LayoutOptions;

namespace FacilityManager.Pages
{
    public class FilterPage : talrarelBaseContentPage
    {
        private LookupControl PropertyLookup;
        private talrarelDatePicker FromDatePicker;
        private talrarelDatePicker ToDatePicker;
        /// <summary>
        /// Raised only after both the sync and the save have succeeded, and it carries the filter
        /// that was just built.
        /// </summary>
        public event EventHandler<FilterEventArgs> DidFilter;

        /// <summary>
        /// Used only to seed the controls. The search handler builds a new filter instead of
        /// changing this one.
        /// </summary>
        TaskFilter MyFilter;

        public FilterPage() : base(0L, "", "")
        {
            Title = LocalizationResources.Locale.search;
            Padding = 16;
            BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground);

            // Reads the filter by the same description that the search handler saves under, so the
            // page reopens with the last searched values. When none exists, a blank filter gets an
            // empty id list so that the Contains check below never runs against null.
            MyFilter = new TaskFilterDAL().GetTaskFilter("fm_default_filter");
            if (MyFilter == null)
            {
                MyFilter = new TaskFilter();
                MyFilter.PropIds = new List<Int64>();
                MyFilter.PropIdsDeliminatedString = "";
            }

            SetupDAL setupDAL = new SetupDAL();
            List<Property> properties = setupDAL.GetProperties();
            // Marks each property selected when its ID is in the saved list before the list is
            // given to the lookup. For example, saved ids [3, 7] against properties 3, 5 and 7
            // select 3 and 7.
            foreach (Property prop in properties)
            {
                prop.IsSelected = MyFilter.PropIds.Contains(prop.ID);
            }

            PropertyLookup = new LookupControl(multiSelect: true, showClearButton: true)
            {
                Items = properties,
            };

            var clearLabel = new talrarelLabel
            {
                Text = LocalizationResources.Locale.clear,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                FontSize = 12
            };
            clearLabel.Margin = 0;
            clearLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            clearLabel.VerticalOptions = LayoutOptions.Center;
            clearLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(ClearBtnClicked)
            });

            var heading = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Children = {
                    new talrarelLabel { LabelType = LabelTypes.SectionSubTitle, Text = LocalizationResources.Locale.filters},clearLabel
                }
            };

            var PropertyLookupContainer = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 2,
                Children =
                {
                    new talrarelLabel { LabelType = LabelTypes.Caption, Text = LocalizationResources.Locale.prop },
                    PropertyLookup
                }
            };

            FromDatePicker = new talrarelDatePicker();
            ToDatePicker = new talrarelDatePicker();
            // The dates come straight from the saved filter. A newly created blank filter passes
            // on whatever defaults TaskFilter gives them.
            FromDatePicker.Date = MyFilter.FromDate;
            ToDatePicker.Date = MyFilter.ToDate;

            var FromDateContainer = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 2,
                Children =
                {
                    new talrarelLabel { LabelType = LabelTypes.Caption, Text = LocalizationResources.Locale.fromDate },
                    FromDatePicker
                }
            };

            var ToDateContainer = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 2,
                Children =
                {
                    new talrarelLabel { LabelType = LabelTypes.Caption, Text = LocalizationResources.Locale.toDate },
                    ToDatePicker
                }
            };

            talrarelButton SearchBtn = new talrarelButton();

            SearchBtn.IsPrimary = true;
            SearchBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
            SearchBtn.CornerRadius = 20;
            SearchBtn.Text = LocalizationResources.Locale.search;
            SearchBtn.TextColor = Color.White;
            SearchBtn.FontSize = 16;

            SearchBtn.Clicked += SearchBtnClicked;

            var generalContainer = new talrarelStackLayout()
            {
                Padding = 0,
                Margin = 0,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    heading,
                    PropertyLookupContainer,
                    FromDateContainer,
                    ToDateContainer,
                    SearchBtn,
                }
            };

            Content = generalContainer;
        }

        /// <summary>
        /// Nothing awaits this event handler. An exception rethrown here therefore leaves through
        /// the UI context, not through a caller.
        /// </summary>
        private async void SearchBtnClicked(object sender, EventArgs e)
        {
            IActivityIndicatorDialog activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
            activityIndicator.ShowActivityIndicatorDialog(LocalizationResources.Locale.load_data);

            try
            {
                // PropIds takes the Id of each item currently selected in the lookup. Description
                // is fixed, which ties this filter to the one the constructor loads.
                TaskFilter filter = new TaskFilter
                {
                    ToDate = ToDatePicker.Date,
                    FromDate = FromDatePicker.Date,
                    PropIds = PropertyLookup.GetSelectedItems().Select(p => p.Id).ToList(),
                    Description = "fm_default_filter",
                };

                FMTasksDAL taskDAL = new FMTasksDAL();
                // The sync runs before the save. If it throws, the stored filter stays as it was,
                // DidFilter is not raised and the page stays open.
                await taskDAL.SyncTasks(filter);

                TaskFilterDAL filterDAL = new TaskFilterDAL();
                filterDAL.SaveFilter(filter);

                DidFilter?.Invoke(this, new FilterEventArgs(filter));
                // The dialog is hidden before popping so that it does not remain over the page
                // underneath.
                activityIndicator.HideActivityIndicatorDialog();
                await Navigation.PopAsync();
            }
            catch
            {
                // Hides the dialog on any failure, then rethrows the same exception with its stack
                // intact.
                activityIndicator.HideActivityIndicatorDialog();
                throw;
            }
        }

        /// <summary>
        /// Resets only the on-screen values. The saved filter keeps its old contents until the next
        /// successful search overwrites it.
        /// </summary>
        private void ClearBtnClicked()
        {
            ToDatePicker.Date = null;
            FromDatePicker.Date = null;
            PropertyLookup.Clear();
        }
    }
}
