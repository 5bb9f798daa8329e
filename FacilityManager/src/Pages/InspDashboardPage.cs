/*
 * Provides the inspections dashboard on top of a shared dashboard base page. It fills the three
 * workload lists (mine, team, unassigned) from the inspection data-access object and supplies the
 * header button, sort choices and item handlers that the base calls back into. When the current
 * user taps the action on a scheduled inspection assigned to them, it is first saved as in
 * progress and then opened; in other cases it opens directly. A flag ignores further taps while an
 * action is still running.
 */
using System;
using System.Collections.Generic;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.DAL;
using FacilityManager.ViewModels;
using Ical.Net.DataTypes;
using ical = Ical.Net;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace FacilityManager.Pages {
  public class InspDashboardPage : FMBaseDashboardPage {
    #region Constants
    /// <summary>
    /// vm.Status is matched against these strings with exact, case-sensitive Equals, so they must
    /// equal the stored status text.
    /// </summary>
    private const String STATUS_IN_PROGRESS = "In Progress";
    private const String STATUS_SCHEDULED = "Scheduled";
    #endregion

    #region Member Variables
    private Button AddNewButton;
    #endregion

    #region Properties
    private InspectionDAL inspDal;
    protected InspectionDAL InspDAL {
      get {
        if (inspDal == null) {
          inspDal = new InspectionDAL();
        }
        return inspDal;
      }
    }

    /// <summary>
    /// Set for the whole of OnActionClicked, so taps arriving during its awaits return at once; it
    /// is cleared in finally, whichever path was taken.
    /// </summary>
    private Boolean IsHandlingAction;

    #endregion

    public InspDashboardPage() : base(PointerTypeEnum.CommInspection) {
      Title = Locale.inspections;
      ViewableLogType = LogTypeEnum.Insp;
    }

    #region Overridden Methods
    /// <summary>
    /// Users without the add-new permission get an empty layout, so the header slot still receives
    /// a view.
    /// </summary>
    protected override View GetListViewHeaderRightView() {
      if (FMSession.CheckElementPermission("FM_INSPECTIONADDNEW")) {
        AddNewButton = new Button {
          Text = Locale.addNew + " \uf055",
          FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
          TextColor = Color.FromHex(TalrarelStyle.Variables.Colors.Info),
          FontSize = 14,
          HorizontalOptions = LayoutOptions.EndAndExpand,
          VerticalOptions = LayoutOptions.CenterAndExpand,
          BackgroundColor = Color.Transparent,
          Margin = 10
        };
        AddNewButton.Clicked += AddNewBtnClicked;
        return AddNewButton;
      }
      return new StackLayout();
    }

    /// <summary>
    /// Each refresh replaces all three lists with newly built view models.
    /// </summary>
    protected override void RefreshVMLists() {
      MyVMs = WorkloadItemVM.GetWorkloadItemVMsFromInsps(InspDAL.GetAssignedInspections(null));
      TeamVMs = WorkloadItemVM.GetWorkloadItemVMsFromInsps(InspDAL.GetTeamInspections());
      UnassignedVMs = WorkloadItemVM.GetWorkloadItemVMsFromInsps(InspDAL.GetUnassignedInspections());
    }

    /// <summary>
    /// The button stays disabled through the connectivity check and navigation. The finally block
    /// re-enables it on every path, including the offline early return.
    /// </summary>
    private async void AddNewBtnClicked(Object sender, EventArgs e) {
      try {
        AddNewButton.IsEnabled = false;
        if (!CrossConnectivity.Current.IsConnected) {
          await DisplayAlert(Locale.alert, Locale.err_connForInsp, Locale.ok);
          return;  //  exit
        }
        await Navigation.PushAsync(new NewInspectionPage());
      } catch (Exception ex) {
        await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
      } finally {
        CrossConnectivity.Dispose();
        AddNewButton.IsEnabled = true;
      }
    }

    /// <summary>
    /// Example: a vm that is assigned to me with status "Scheduled" is loaded, set to "In Progress"
    /// and saved. A null response shows a save error and stays put. An expired token alerts and
    /// pops to root. A null Item shows the server's ErrorMessage. Otherwise the inspection page
    /// opens.
    /// </summary>
    protected override async void OnActionClicked(Object sender, WorkloadItemVM vm) {
      //  confirm inspection is assigned to me
      // if scheduled ->in progress and open new insp screen
      if (IsHandlingAction) { return; }
      try {
        IsHandlingAction = true;
        if (vm.IsAssignedToMe) {
          if (vm.Status.Equals(STATUS_SCHEDULED)) {
            Inspection inspection = InspDAL.GetInspection(vm.Id);
            inspection.Status = STATUS_IN_PROGRESS;
            ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_loading);
            DALResponse<Inspection> saveResponse = await InspDAL.SaveInspection(inspection, true, false);
            ActivityIndicator.HideActivityIndicatorDialog();
            if (saveResponse == null) {
              await DisplayAlert(Locale.err_err, Locale.err_save, Locale.ok);
            } else {
              if (saveResponse.AuthenticationRequired) {
                await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                await Navigation.PopToRootAsync();
                return;
              }
              if (saveResponse.Item == null) {
                await DisplayAlert(Locale.err_err, saveResponse.ErrorMessage, Locale.ok);
              } else {
                await Navigation.PushAsync(new InspectionPage(vm.Id));
              }
            }
          } else {
            await Navigation.PushAsync(new InspectionPage(vm.Id));
          }
        } else {
          await Navigation.PushAsync(new InspectionPage(vm.Id));
        }
      } catch (Exception ex) {
        // The exception is discarded, and the inspection page is still opened, so a failed status
        // update does not block viewing.
        _ = ex;
        await Navigation.PushAsync(new InspectionPage(vm.Id));
      } finally {
        IsHandlingAction = false;
      }
    }

    protected override async void OnItemSelected(Object sender, SelectedItemChangedEventArgs e) {
    }

    protected override async void ViewClosedItems() {
      await Navigation.PushAsync(new ClosedInspListPage());
    }

    protected override void SetSortChoices() {
      SortByChoices = new List<String>() {
        Locale.inspFullNum,
        Locale.location,
        Locale.createdDate,
        Locale.scheduledDate,
        Locale.dueDate,
        Locale.category,
        Locale.status
      };
      SortByPicker.ItemsSource = SortByChoices;
      // The stored setting is cast to an index, so its enum order must match the order of
      // SortByChoices above.
      SortByPicker.SelectedIndex = (int)UserSettings.CISortBy;
      SortAsc = UserSettings.CISortAsc;
    }
    #endregion

  }
}
