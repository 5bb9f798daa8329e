/*
 * Work-order dashboard built on the shared dashboard base. It fills the assigned, team and
 * unassigned lists from the work-order data layer, optionally adds an add-new button, and decides
 * what tapping an item's action does. For orders assigned to the current user in certain statuses,
 * the action first saves the order as In Progress, with On Hold asking for confirmation, and only
 * then opens its detail page; other orders open directly. A busy flag stops overlapping action
 * handling, and sort choices come from stored user settings.
 */
using System;
using System.Collections.Generic;
using FacilityManager.DAL;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.ViewModels;
using Xamarin.Forms;

namespace FacilityManager.Pages
{
    public class WODashboardPage : FMBaseDashboardPage
    {
		DAL.WorkOrderDAL woDal;
        /// <summary>
        /// Created on first access and reused for the life of the page.
        /// </summary>
        protected DAL.WorkOrderDAL WODAL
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

        /// <summary>
        /// On Hold is listed here too, but its own confirmation branch is checked first, so this
        /// list only decides the remaining statuses.
        /// </summary>
        List<string> StatusesToTransition = new List<string>() { STATUS_CALL, STATUS_SCHEDULED, STATUS_ON_HOLD, STATUS_REQUEST_REASSIGNMENT, STATUS_WEB};
        
        private Button AddNewButton;

        const string STATUS_CALL = "Call";
        const string STATUS_IN_PROGRESS = "In Progress";
        const string STATUS_ON_HOLD = "On Hold";
        const string STATUS_REQUEST_REASSIGNMENT = "Request Reassignment";
        const string STATUS_SCHEDULED = "Scheduled";
        const string STATUS_WEB = "Web";
		
		/// <summary>
		/// Set when OnActionClicked starts handling a tap and cleared in its finally block.
		/// </summary>
		private bool IsHandlingAction = false;

		public WODashboardPage() : base(PointerTypeEnum.WorkOrder)
        {
            this.Title = Locale.woFull;
            this.ViewableLogType = LogTypeEnum.WO;
        }

        protected override void RefreshVMLists()
        {
            // Each list is rebuilt from a fresh data-layer query on every refresh.
            this.MyVMs = WorkloadItemVM.GetWorkloadItemVMFromWOs(this.WODAL.GetAssignedWorkOrders());
            this.TeamVMs = WorkloadItemVM.GetWorkloadItemVMFromWOs(this.WODAL.GetTeamWorkOrders());
            this.UnassignedVMs = WorkloadItemVM.GetWorkloadItemVMFromWOs(this.WODAL.GetUnassignedWorkOrders());
        }

        protected override View GetListViewHeaderRightView()
        {
            // Without the permission an empty StackLayout is returned so the header still gets a
            // view, and AddNewButton stays null.
            if (FMSession.CheckElementPermission("FM_WORKORDERSADDNEW"))
            {
                this.AddNewButton = new Button()
                {
                    Text = Locale.addNew+" \uF055",
                    FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                    TextColor = Color.FromHex(TalrarelStyle.Variables.Colors.Info),
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent,
                    Margin = 10
                };
                this.AddNewButton.Clicked += AddNewBtnClicked;
                return this.AddNewButton;
            }
            else
            {
                return new StackLayout();
            }           
        }

        protected override async void OnActionClicked(object sender, WorkloadItemVM vm)
        {
			// The flag is set before the first await, so a tap arriving while an earlier one is
			// still awaiting returns here.
			if (IsHandlingAction) { return; } //stops multiple button presses from going through
			try
			{

				IsHandlingAction = true;

				// Orders not assigned to the current user open without any status change.
				if (!vm.IsAssignedToMe)
				{
                    ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_loading);

                    await this.Navigation.PushAsync(new WOPage(vm.Id));

                    ActivityIndicator.HideActivityIndicatorDialog();
                    return;
				}

				if (vm.Status == STATUS_ON_HOLD)
				{
					// Choosing cancel leaves the order unchanged and opens nothing.
					bool tookWO = await this.DisplayAlert(Locale.confirm, Locale.confirm_continueWO, Locale.cntinue, Locale.cancel);
					if (tookWO)
					{
						ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_loading);
						WorkOrder wo = this.WODAL.GetWorkOrder(vm.Id);
						wo.Status = STATUS_IN_PROGRESS;
                        // The reason is emptied together with the status change before saving.
                        wo.Reason = "";

						var response = await this.WODAL.SaveWorkOrder(wo, trySync: true);
						// The authentication check comes before the result check, so an expired
						// token sends the user back to the root page instead of showing a save
						// error.
						if (response.AuthenticationRequired)
						{
							await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok); //make sure user is logged in
							await this.Navigation.PopToRootAsync(); //should automatically take us to login page
							return;
						}
						// A null Item means the save did not succeed; the error message is shown
						// and no page is opened.
						if (response.Item != null)
							await this.Navigation.PushAsync(new WOPage(vm.Id));
						else
							//couldn't save
							await this.DisplayAlert(Locale.err_err, response.ErrorMessage, Locale.ok);

						ActivityIndicator.HideActivityIndicatorDialog();
					}
				}
				else if (StatusesToTransition.Contains(vm.Status))
				{
					// Example: a Scheduled order tapped by its assignee is saved as In Progress
					// with an empty reason, then its WOPage opens.
					ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_loading);
					WorkOrder wo = this.WODAL.GetWorkOrder(vm.Id);
					wo.Status = STATUS_IN_PROGRESS;
					wo.Reason = "";
					var response = await this.WODAL.SaveWorkOrder(wo, trySync: true);
					if (response.AuthenticationRequired)
					{
						await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok); //make sure user is logged in
						await this.Navigation.PopToRootAsync(); //should automatically take us to login page
						return;
					}
					if (response.Item != null)
						await this.Navigation.PushAsync(new WOPage(vm.Id));
					else
						//couldn't save
						await this.DisplayAlert(Locale.err_err, response.ErrorMessage, Locale.ok);

                    ActivityIndicator.HideActivityIndicatorDialog();
				}
				else
				{
                    // Any status outside the list, such as In Progress, opens directly.
                    ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_loading);

                    await this.Navigation.PushAsync(new WOPage(vm.Id));

                    ActivityIndicator.HideActivityIndicatorDialog();
				}
			}
			catch (Exception ex)
			{
				// An exception can skip the hide call inside the try, so the dialog is hidden here
				// before the alert.
				ActivityIndicator.HideActivityIndicatorDialog();
				await this.DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
			}
			finally
			{
				// Cleared after returns and exceptions alike, so the next tap is handled.
				IsHandlingAction = false;
			}
		}

        protected override async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            WorkloadItemVM vm = e.SelectedItem as WorkloadItemVM;
            // Row selection opens WOPage with a second argument of true, unlike the action path,
            // and never changes status.
            if (vm != null)
                await this.Navigation.PushAsync(new WOPage(vm.Id, true));
        }

        async void AddNewBtnClicked(object sender, EventArgs e)
        {
			try
			{
				// Disabled while the push is awaited to block repeated taps; finally re-enables it
				// even if the push throws.
				this.AddNewButton.IsEnabled = false;

				await this.Navigation.PushAsync(new NewWOPage(null));
			}
			finally
			{
				this.AddNewButton.IsEnabled = true;
			}
        }

        protected override async void ViewClosedItems()
        {
            await this.Navigation.PushAsync(new ClosedWOListPage());
        }

        async void ViewLogs()
        {
            // Uses the log type set in the constructor.
            await this.Navigation.PushAsync(new SyncLogPage(this.ViewableLogType, false));
        }

        protected override void SetSortChoices()
        {
            SortByChoices = new List<string>() {
                Locale.woFullNum,
                Locale.location,
				Locale.createdDate,
                Locale.scheduledDate,
                Locale.dueDate,
                Locale.category,
                Locale.status,
                Locale.priority
            };
            SortByPicker.ItemsSource = SortByChoices;
            // The stored sort setting is cast to an index, so its numeric values must follow the
            // order of SortByChoices above.
            SortByPicker.SelectedIndex = (int)UserSettings.WOSortBy;
            SortAsc = UserSettings.WOSortAsc;
        }


    }
}
