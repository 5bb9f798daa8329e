/*
 * Lists the user's teams and switches the session to the one the user taps, after that team's
 * tasks load successfully. When the page appears it pulls setup data if none is stored locally and
 * then cancels any pending server check. Picking the current team opens the landing page directly.
 * Picking another team fetches its tasks, clears the changed items in the sync queue, and then
 * stores the new team ID in both the session and the persisted application properties. An expired
 * token on either path shows an alert and returns to the navigation root.
 */
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace FacilityManager.Pages
{
    public class TeamDashboardPage : talrarelBaseContentPage
    {
        talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// Reads the shared theme style once and caches it in the field for later access.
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

        ListView mListView;

        public TeamDashboardPage(List<Team> teams)
        {
            Title = Locale.teams;
            NavigationPage.SetHasBackButton(this, false);
            SetUseSafeArea(this, true);

            this.mListView = new ListView() { IsPullToRefreshEnabled = false };
            this.mListView.ItemsSource = teams;
            this.mListView.ItemTemplate = new DataTemplate(typeof(TextCell));
            this.mListView.ItemTemplate.SetBinding(TextCell.TextProperty, "Name");
            // Sets one fixed text color on the template, so every cell uses black whatever the
            // theme.
            this.mListView.ItemTemplate.SetValue(TextCell.TextColorProperty, Color.Black);
            this.mListView.ItemSelected += Listview_ItemSelected;
            this.Content = this.mListView;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {

                //pull setup
                SetupDAL setupDAL = new SetupDAL();
                // Setup is only pulled from the server when none is stored locally, so later
                // appearances skip the network call.
                if (!setupDAL.SetupExists())
                {
                    DALResponse<Setup> setupResponse = await setupDAL.PullSetup();
                    if (setupResponse.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await this.Navigation.PopToRootAsync();
                        // Returning here also skips cancelling the server check below.
                        return;
                    }
                    else if (!setupResponse.Success)
                    {
                        // Any other failure only shows the error, and the page stays usable with
                        // the team list.
                        await DisplayAlert(Locale.err_pullSetup, setupResponse.ErrorMessage, Locale.ok);
                    }
                }

                // The null-conditional leaves this as a no-op when no server check is pending.
                FMSession.ServerCheck?.Cancel();
            }
            catch (Exception ex)
            {
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so together with the hidden back
            // button the user cannot leave this page by going back.
            return true;
        }

        private async void Listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            IActivityIndicatorDialog activityIndicator = null;

            try
            {
                Team selectedTeam = e.SelectedItem as Team;
                // Clearing the selection right away lets the same row be tapped again; it also
                // raises ItemSelected a second time with a null item, which the null check below
                // ignores.
                this.mListView.SelectedItem = null;
                if (selectedTeam != null)
                {
                    //same team
                    if (selectedTeam.ID == FMSession.TeamId)
                    {
                        await this.Navigation.PushAsync(new LandingPage());
                        return;
                    }

                    FMTasksDAL tasksDAL = new FMTasksDAL();

                    activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
                    activityIndicator.ShowActivityIndicatorDialog(Locale.load_teamData);

                    DALResponse<FMTasks> taskResponse = await tasksDAL.GetTasks(selectedTeam.ID, false);

                    activityIndicator.HideActivityIndicatorDialog();
                    // Setting the reference to null stops the finally block from hiding the
                    // indicator a second time; if GetTasks throws, the reference is still set, so
                    // finally hides it.
                    activityIndicator = null;

                    if (taskResponse.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await this.Navigation.PopToRootAsync();
                        return;
                    }
                    else if (taskResponse.Success)
                    {
                        SyncQueueDAL syncQueueDAL = new SyncQueueDAL();
                        // Pending changed items are cleared only after the new team's tasks have
                        // loaded, so a failed load leaves the current team and its queued changes
                        // as they were.
                        syncQueueDAL.ClearChangedItems();
                        FMSession.TeamId = selectedTeam.ID;
                        // Saving the ID in application properties keeps the chosen team after the
                        // app restarts.
                        Application.Current.Properties["TeamId"] = FMSession.TeamId;
                        await Application.Current.SavePropertiesAsync();
                        await this.Navigation.PushAsync(new LandingPage());
                    }
                    else
                    {
                        await DisplayAlert(Locale.err_err, taskResponse.ErrorMessage, Locale.ok);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
            finally
            {
                if (activityIndicator != null)
                {
                    activityIndicator.HideActivityIndicatorDialog();
                }
                if (this.mListView != null)
                {
                    this.mListView.SelectedItem = null;
                }
            }
        }
    }
}
