/*
 * Handles two labor actions on the work order page: handing the work order to another team member,
 * and stopping the punch clock to record elapsed labor. Reassign closes any running clock labor
 * and marks the current employee's labors completed or deleted. It then adds a blank labor for the
 * chosen employee, may move the status to scheduled, saves the whole work order and leaves the
 * page. AddLabor converts the running NewLabor into hours, merges it into a blank placeholder
 * labor if one exists, saves that single labor, and switches the punch clock button back to start.
 * Both paths return to the root page when the save response asks for authentication.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FacilityManager.DAL;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.Views;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Views;
using Locale = FacilityManager.LocalizationResources.Locale;

namespace FacilityManager.Pages
{
    public partial class WOPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Being async void, nothing can await or observe this method, so every failure is caught
        /// inside it and shown as an alert.
        /// </summary>
        private async void Reassign()
        {
            try
            {
                var team = new TeamDAL().GetTeam(FMSession.TeamId);

                // Without a team for the session there is nobody to reassign to, so the action
                // ends without any message.
                if (team == null)
                    return;

                // The current employee is left out of the choices, and the sheet returns the
                // chosen name, or null or the cancel text when dismissed.
                var selectedEmployeeName = await DisplayActionSheet(LocalizationResources.Locale.reassignTo,
                    LocalizationResources.Locale.cancel, null, team.Employees.Where(employee => employee.EmployeeId != FMSession.Employee.ID).Select(employee => employee.EmployeeName).ToArray());

                if (selectedEmployeeName == null || LocalizationResources.Locale.cancel.Equals(selectedEmployeeName))
                    return;

                // The name is mapped back to an ID by the first match, so two employees with the
                // same name both resolve to whichever is listed first.
                var employeeId = team.Employees.First(employee => employee.EmployeeName.Equals(selectedEmployeeName)).EmployeeId;
                var closedClock = false;

                // Ends punch clock before reassigning the WO
                if (PunchClockMode && NewLabor != null)
                {
                    // The clock is marked closed before deciding whether to keep or drop its
                    // labor, so no running clock is left behind either way.
                    SetupDAL.SetClockClosed(NewLabor);
                    if (NewLabor?.ActualStartDateTime != null &&
                        DateTime.Now.Subtract(NewLabor.ActualStartDateTime.Value).TotalMinutes >= 1)
                    {
                        // Hours are rounded to two decimals. For example, a start at 10:00 stopped
                        // at 11:20 gives 80 minutes, and 80 / 60 = 1.333, which rounds to 1.33.
                        NewLabor.ActualFinishDateTime = DateTime.Now;
                        var totalMinutes = NewLabor.ActualFinishDateTime.Value.Subtract(NewLabor.ActualStartDateTime.Value).TotalMinutes;
                        NewLabor.Quantity = Convert.ToDouble(Decimal.Round((decimal)totalMinutes / 60, 2));
                        // Only a clock labor that is kept sets this flag, which later triggers the
                        // warning toast.
                        closedClock = true;
                    }
                    else
                    {
                        // Quantity calc. is minutes-based. If the labor wasn't closed with a valid minutes elapsed, remove it
                        WO.Labors.Remove(NewLabor);
                    }
                }

                // The list is snapshotted after the clock handling, so a kept clock labor with a
                // quantity is marked completed here. Blank labors are flagged deleted but stay in
                // the list.
                var employeeLaborList = WO.Labors.Where(labor => labor.EmployeeId.Equals(FMSession.Employee.ID)).ToList();

                foreach (var labor in employeeLaborList)
                {
                    // Deleting an employee labor that has neither quantity nor times assigned
                    if (labor.Quantity <= 0 && labor.ActualStartDateTime.GetValueOrDefault() == default(DateTime) &&
                                                labor.ActualFinishDateTime.GetValueOrDefault() == default(DateTime))
                    {
                        labor.IsDeleted = true;
                        continue;
                    }

                    // Otherwise, set it as completed
                    labor.IsCompleted = true;
                }

                // The new labor has a quantity of 0 and no actual times, which is the blank shape
                // AddLabor treats as a placeholder when this employee stops a clock.
                var newLabor = new Labor()
                {
                    ID = DAL.GetNewLaborID(),
                    EmployeeId = employeeId,
                    EmployeeName = selectedEmployeeName,
                    WorkOrderId = this.WOId,
                    Quantity = 0,
                    ScheduledStartDateTime = DateTime.Now
                };

                WO.Labors.Add(newLabor);

                // Only update the status of WOs that are still in call or web status
                if (WO.Status == STATUS_CALL || WO.Status == STATUS_WEB)
                {
                    // Auto-change of WO status when assigned to another employee can be disabled
                    if (!WODefaultOptions.DisableStatusAutoChangeToScheduled)
                        WO.Status = STATUS_SCHEDULED;
                }

                ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);

                var response = await DAL.SaveWorkOrder(WO, true, true);
                ActivityIndicator.HideActivityIndicatorDialog();

                // An expired token shows an alert and returns to the root page instead of just
                // popping this one.
                if (response.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }

                // A null Item means the save failed. The user stays on the page, and the changes
                // already made to WO in memory remain.
                if (response.Item == null)
                {
                    await DisplayAlert(LocalizationResources.Locale.err_err, response.ErrorMessage, LocalizationResources.Locale.ok);
                }
                else
                {
                    // The toast only tells the user that a running clock was closed as part of the
                    // reassignment.
                    if (closedClock)
                        DisplayToast(LocalizationResources.Locale.openClockClosed, ToastType.Warning, LocalizationResources.Locale.attention);

                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(LocalizationResources.Locale.err_err, ex.Message, LocalizationResources.Locale.ok);
            }
        }

        /// <summary>
        /// Stops the running punch clock. It is unhooked from the button on success in favour of
        /// StartBtnClicked.
        /// </summary>
        private async void AddLabor(object sender, EventArgs e)
        {
            if (NewLabor?.ActualStartDateTime != null)
            {
                // Less than a minute of elapsed time is refused with a toast, and the clock keeps
                // running.
                if (DateTime.Now.Subtract(NewLabor.ActualStartDateTime.Value).TotalMinutes < 1)
                {
                    DisplayToast(Locale.err_invalidTime, ToastType.Error, LocalizationResources.Locale.attention);
                    return;
                }
            }

            // The button is disabled to block a second tap during the save. Both the success and
            // error paths enable it again.
            UpdateActivityIndicator.IsVisible = true;
            PunchClockButton.IsEnabled = false;

            try
            {
                // When the work order is not assigned to the current user, the recorded labor is
                // closed as completed.
                if (!IsAssignedToMe)
                    NewLabor.IsCompleted = true;

                NewLabor.ActualFinishDateTime = DateTime.Now;
                var totalMinutes = (decimal)NewLabor.ActualFinishDateTime.Value.Subtract(NewLabor.ActualStartDateTime.Value).TotalMinutes;

                // For example, 95 minutes gives 95 / 60 = 1.5833, which is stored as 1.58 hours.
                NewLabor.Quantity = Convert.ToDouble(Decimal.Round(totalMinutes / 60, 2));

                var existingLabor = WO.Labors.FirstOrDefault(l => l.ActualStartDateTime == default &&
                                                                  l.ActualFinishDateTime == default &&
                                                                  l.Quantity == 0 &&
                                                                  l.EmployeeId == FMSession.Employee.ID &&
                                                                  !l.IsCompleted &&
                                                                  !l.IsDeleted);

                // This means this punch in attempt was generated at bootup, therefore 
                // we need to use the previously generated labor on the app launch this
                // way we use the existing labor's guid instead of creating a new one
                if (existingLabor != null)
                {
                    // The placeholder takes the clock's times, quantity and skill and is marked
                    // modified. NewLabor is then dropped from the list and from the DAL, so only
                    // the placeholder's ID survives.
                    existingLabor.ActualStartDateTime = NewLabor.ActualStartDateTime;
                    existingLabor.ActualFinishDateTime = NewLabor.ActualFinishDateTime;
                    existingLabor.Quantity = NewLabor.Quantity;
                    existingLabor.IsModified = true;
                    existingLabor.SkillId = NewLabor.SkillId;
                    existingLabor.SkillName = NewLabor.SkillName;
                    existingLabor.IsCompleted = NewLabor.IsCompleted;
                    WO.Labors.Remove(NewLabor);
                    DAL.Delete<Labor>(NewLabor);
                }

                var laborToSave = existingLabor ?? NewLabor;

                ActivityIndicator.ShowActivityIndicatorDialog(LocalizationResources.Locale.load_save);
                var response = await DAL.SaveLabor(laborToSave, true);

                if (response.AuthenticationRequired)
                {
                    await DisplayAlert(LocalizationResources.Locale.tokenExpired, LocalizationResources.Locale.loginRedirect, LocalizationResources.Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }

                // Turning a failed save into an exception sends it through the catch block, which
                // resets the button and shows the error.
                if (response.Item == null)
                    throw new Exception(response.ErrorMessage);

                // The clock is marked closed only after a successful save, so a failed save leaves
                // it open for another attempt.
                SetupDAL.SetClockClosed(NewLabor);

                // Totals are recalculated and listeners told about the change before the button
                // returns to its start state.
                CalculateLaborHours();
                WOUpdated?.Invoke(this, new WOUpdatedEventArgs(WO));

                PunchClockButton.IsEnabled = true;
                PunchClockButton.Text = LocalizationResources.Locale.start;
                PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
                // The old handler is removed before the new one is added, so the next tap starts a
                // new clock instead of stopping again.
                PunchClockButton.Clicked -= AddLabor;
                PunchClockButton.Clicked += StartBtnClicked;

                // The labor that was saved (the filled placeholder or the new one) is swapped for
                // the saved copy returned by the server.
                WO.Labors.Remove(laborToSave);
                WO.Labors.Add(response.Item);

                // Clearing NewLabor means the next start builds a fresh labor, and the running
                // clock display is hidden.
                NewLabor = null;
                RunningClockStack.IsVisible = false;
            }
            catch (Exception ex)
            {
                // On error, NewLabor keeps its start time, so pressing again recalculates from the
                // same start with a new finish time.
                PunchClockButton.IsEnabled = true;
                PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger);
                await DisplayAlert(LocalizationResources.Locale.err_err, ex.Message, LocalizationResources.Locale.ok);
            }
            finally
            {
                // This runs on every exit, including the authentication return, so neither
                // indicator stays visible.
                UpdateActivityIndicator.IsVisible = false;
                ActivityIndicator.HideActivityIndicatorDialog();
            }
        }
    }
}
