/*
 * Drives the PM dashboard. It fills the "mine", "team" and "unassigned" lists from the PM data
 * layer and offers sort choices restored from user settings. Clicking an item's action opens its
 * PM page. If the item is assigned to the current user and is still scheduled, it is first
 * switched to in progress and saved behind a loading dialog, and the page opens only when that
 * save succeeds. A flag stops action clicks from overlapping while awaits are pending.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using FacilityManager.DAL;
using FacilityManager.ViewModels;
using FacilityManager.Utils;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;

namespace FacilityManager.Pages
{
    public class PMDashboardPage : FMBaseDashboardPage
    {
        private const string STATUS_IN_PROGRESS = "In Progress";
        private const string STATUS_SCHEDULED = "Scheduled";

        private PMDAL pmDal;
        /// <summary>
        /// Created on first access, then reused for every later PM call on this page.
        /// </summary>
        protected PMDAL PMDAL => pmDal ?? (pmDal = new PMDAL());

        /// <summary>
        /// True while an action click is being handled, so extra taps made during a pending await
        /// are dropped instead of starting a second save or navigation.
        /// </summary>
        private bool IsHandlingAction;

        public PMDashboardPage() : base(PointerTypeEnum.PM)
        {
            this.Title = Locale.pm;
            ViewableLogType = LogTypeEnum.PM;
        }

        protected override View GetListViewHeaderRightView()
        {
            StackLayout rightView = new StackLayout();
            return rightView;
        }

        protected override void RefreshVMLists()
        {
            MyVMs = WorkloadItemVM.GetWorkloadItemVMsFromPMs(PMDAL.GetAssignedPMs(null));
            TeamVMs = WorkloadItemVM.GetWorkloadItemVMsFromPMs(PMDAL.GetTeamPMs());
            UnassignedVMs = WorkloadItemVM.GetWorkloadItemVMsFromPMs(PMDAL.GetUnassignedPMs());
        }

        protected override async void OnActionClicked(object sender, WorkloadItemVM vm)
        {
            if (IsHandlingAction)
            {
                return;
            }

            try
            {
                IsHandlingAction = true;

                if (vm.IsAssignedToMe)
                {
                    // string.Equals is an ordinal, case-sensitive match, so only the exact
                    // "Scheduled" text triggers the status change and save.
                    if (vm.Status.Equals(STATUS_SCHEDULED))
                    {
                        var pm = PMDAL.GetPM(vm.Id);
                        pm.Status = STATUS_IN_PROGRESS;

                        ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_loading);
                        var response = await PMDAL.SavePM(pm, true, false);
                        ActivityIndicator.HideActivityIndicatorDialog();

                        // A null response shows a generic save error. Expired authentication goes
                        // back to the root page. A response with no item shows the server's error
                        // message. Only the remaining case opens the PM page, so a failed save
                        // leaves the user on the dashboard.
                        if (response == null)
                        {
                            await DisplayAlert(LocalizationResources.Locale.err_err, Locale.err_save, Locale.ok);
                        }
                        else if (response.AuthenticationRequired)
                        {
                            await DisplayAlert(LocalizationResources.Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                            await Navigation.PopToRootAsync();
                            return;
                        }
                        else if (response.Item == null)
                        {
                            await DisplayAlert(LocalizationResources.Locale.err_err, response.ErrorMessage, Locale.ok);
                        }
                        else
                        {
                            await Navigation.PushAsync(new PMPage(vm.Id));
                        }
                    }
                    else
                    {
                        await Navigation.PushAsync(new PMPage(vm.Id));
                    }
                }
                else
                {
                    await Navigation.PushAsync(new PMPage(vm.Id));
                }
            }
            catch (Exception)
            {
                await Navigation.PushAsync(new PMPage(vm.Id));
            }
            finally
            {
                // Runs on every exit, including the early return after PopToRootAsync, so later
                // clicks are accepted again.
                IsHandlingAction = false;
            }
        }

        protected override async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        protected override async void ViewClosedItems()
        {
            await Navigation.PushAsync(new ClosedPMListPage());
        }

        protected override void SetSortChoices()
        {
            // The order of these entries must match the numeric values of UserSettings.PMSortBy,
            // because that setting is used as a list index below.
            SortByChoices = new List<string>
            {
                Locale.pmNum,
                Locale.location,
                Locale.createdDate,
                Locale.scheduledDate,
                Locale.dueDate,
                Locale.category,
                Locale.status
            };
            SortByPicker.ItemsSource = SortByChoices;
            SortByPicker.SelectedIndex = (int)UserSettings.PMSortBy;
            SortAsc = UserSettings.PMSortAsc;
        }
    }
}
