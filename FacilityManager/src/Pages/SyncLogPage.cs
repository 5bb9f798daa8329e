/*
 * Shows stored sync log entries of one log type in a list, optionally limited to new ones, and
 * lets the user refresh, delete or open them. Each time the page appears it calls RefreshLogs,
 * which reads the logs through a lazily created SyncLogDAL, binds them as view models, keeps them
 * in shownLogs and marks them seen. DeleteLogs depends on shownLogs from the last refresh when
 * only new logs are shown. Tapping an entry opens the work order, PM or inspection page it points
 * to, but only if that object still exists locally.
 */
using System;
using System.Collections.Generic;
using FacilityManager.DAL;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.Views;
using FacilityManager.ViewModels;
using Xamarin.Forms;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace FacilityManager.Pages
{
    public class SyncLogPage : talrarelBaseContentPage
    {
        ListView mListView;
        LogTypeEnum LogType;
        SyncLogDAL _slDAL;
        /// <summary>
        /// Creates the DAL on first use and reuses that one instance for every later read, mark and
        /// delete on this page.
        /// </summary>
        SyncLogDAL slDAL
        {
            get
            {
                if (_slDAL == null)
                {
                    _slDAL = new SyncLogDAL();
                }
                return _slDAL;
            }
        }
        bool OnlyNewLogs;
        /// <summary>
        /// Holds the rows bound by the most recent RefreshLogs and stays null until the first
        /// refresh.
        /// </summary>
        List<SyncLog> shownLogs;
        public SyncLogPage(LogTypeEnum logType, bool onlyNew)
        {
            Title = Locale.syncLogs;
            OnlyNewLogs = onlyNew;

            SetUseSafeArea(this, true);
            LogType = logType;

            this.mListView = new ListView() { IsPullToRefreshEnabled = false };
            this.mListView.ItemTemplate = new DataTemplate(typeof(SyncLogListItemCell));
            this.mListView.SeparatorColor = Color.Gray;
            this.mListView.ItemSelected += LogClicked;
            this.Content = this.mListView;

            this.ToolbarItems.Clear();
            // iOS gets a single icon that opens an action sheet, while other platforms get two
            // overflow menu items; both lead to the same RefreshLogs and DeleteLogs methods.
            if(Device.RuntimePlatform == "iOS")
            {
                ToolbarItems.Add(new ToolbarItem()
                {
                    IconImageSource = "icon_more_dots.png",
                    Command = new Command(HandleMoreOptions),
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0
                });
            }
            else
            {
                ToolbarItem refreshLogsItem = new ToolbarItem()
                {
                    Text = Locale.refreshLogs,
                    Command = new Command(RefreshLogs),
                    Order = ToolbarItemOrder.Secondary
                };
                this.ToolbarItems.Add(refreshLogsItem);

                ToolbarItem deleteLogsItem = new ToolbarItem()
                {
                    Text = Locale.deleteLogs,
                    Command = new Command(DeleteLogs),
                    Order = ToolbarItemOrder.Secondary
                };
                this.ToolbarItems.Add(deleteLogsItem);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            RefreshLogs();
        }

        protected async void HandleMoreOptions()
        {
            // The action sheet returns the chosen button's text, so it is compared to the same
            // localized strings; cancelling or dismissing matches neither and does nothing.
            string action = await DisplayActionSheet(Locale.chooseAction, Locale.cancel, null, Locale.refreshLogs, Locale.deleteLogs);

            if(Locale.refreshLogs.Equals(action))
            {
                RefreshLogs();
            }
            else if (Locale.deleteLogs.Equals(action))
            {
                DeleteLogs();
            }
        }

        protected void RefreshLogs()
        {

            //get the logs from the DB.
            List<SyncLog> logs = slDAL.GetLogs(LogType, OnlyNewLogs);
            shownLogs = logs;

            //bind them to the view model.
            this.mListView.ItemsSource = SyncLogVM.GetSyncLogVMs(logs);

            // Marking happens after binding, so in "only new" mode the rows stay on screen now but
            // will not be returned by the next refresh.
            slDAL.MarkLogsSeen(logs);
        }

        protected async void DeleteLogs()
        {
            // The "all" wording is the default and stays in place for any log type other than
            // Insp, PM and WO.
            string msg = OnlyNewLogs ? Locale.confirm_deleteNewLogsAll : Locale.confirm_deleteLogsAll;
            switch (LogType)
            {
                case LogTypeEnum.Insp:
                    msg = OnlyNewLogs ? Locale.confirm_deleteNewLogsInsp : Locale.confirm_deleteLogsInsp;
                    break;
                case LogTypeEnum.PM:
                    msg = OnlyNewLogs ? Locale.confirm_deleteNewLogsPM : Locale.confirm_deleteLogsPM;
                    break;
                case LogTypeEnum.WO:
                    msg = OnlyNewLogs ? Locale.confirm_deleteNewLogsWO : Locale.confirm_deleteLogsWO;
                    break;
            }
            bool confirmation = await DisplayAlert(Locale.deleteLogs, msg, Locale.yes, Locale.cancel);
            if (!confirmation) { return; }

            //clear logs view so user knows we are updating
            this.mListView.ItemsSource = new List<SyncLog>();

            // Deletes whatever the query returns now, so logs arriving since the last refresh are
            // removed as well; in "only new" mode the shown rows are already marked seen, so they
            // are deleted separately.
            if (OnlyNewLogs && shownLogs != null) { slDAL.DeleteLogs(shownLogs); }
            slDAL.DeleteLogs(slDAL.GetLogs(LogType, OnlyNewLogs));


        }

        async void LogClicked(object sender, SelectedItemChangedEventArgs e)
        {
            SyncLogVM vm = e.SelectedItem as SyncLogVM;
            if (vm == null) { return; }
            // For each type the page opens only if the object is still present locally; otherwise
            // the tap has no effect.
            if (vm.ObjectType == LogTypeEnum.WO && new WorkOrderDAL().HasWorkOrder(vm.ObjectId))
            {
                await this.Navigation.PushAsync(new WOPage(vm.ObjectId, false));
            }
            else if (vm.ObjectType == LogTypeEnum.PM && new PMDAL().HasPM(vm.ObjectId))
            {
                await this.Navigation.PushAsync(new PMPage(vm.ObjectId));
            }
            else if (vm.ObjectType == LogTypeEnum.Insp && new InspectionDAL().HasInspection(vm.ObjectId))
            {
                await this.Navigation.PushAsync(new InspectionPage(vm.ObjectId));
            }
        }
    }
}
