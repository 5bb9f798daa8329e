/*
 * Completes the current employee's part of a work order from the page. The handler validates the
 * order, totals the employee's logged labor hours plus any running punch clock, and asks for
 * confirmation. On confirm it closes the clock labor, merging it into a placeholder labor when one
 * exists, marks the employee's labors completed, and saves the order. Only a save that returns an
 * item closes the clock, raises WOUpdated and pops the page; the button stays disabled meanwhile
 * and is re-enabled afterwards unless the order is on hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Models;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace FacilityManager.Pages
{
    public partial class WOPage : talrarelBaseContentPage
    {
        async void LogCompletionHoursBtnClicked(object sender, EventArgs e)
        {
            try
            {
                // Null when the sender is not a Button, in which case the enable and disable steps
                // are skipped.
                var gradientBtn = sender as Button;
                //Null check for Work order should be done here, all the other fields null check should be done while making the web service call
                var strError = IsValidToComplete();
                if (!string.IsNullOrEmpty(strError))
                {
                    await DisplayAlert(Locale.err_err, strError, Locale.ok);
                }
                else
                {
                    if (gradientBtn != null)//Disable the button until the response comes to prevent double clicks from hitting
                        gradientBtn.IsEnabled = false;

                    // Declared outside the try so the catch can hide the dialog if it was shown.
                    IActivityIndicatorDialog dialog = null;

                    try
                    {
                        // Materialized now so the loop below completes exactly the labors counted
                        // here, even after the labor list changes.
                        var currentLabors = WO.Labors
                        .Where(l => l.EmployeeId == FMSession.Employee.ID)
                        .ToList();

                        var hrs = currentLabors.Sum(l => l.Quantity);

                        //Calc time to add for active punch clock
                        var punchClockTime = 0.0;
                        var endTime = DateTime.Now;
                        var clockStillRunning = false;
                        // Running clock time is elapsed minutes over 60, rounded to two places:
                        // started 10:00, now 11:35 gives 95 / 60 = 1.5833, so 1.58 hours.
                        if (PunchClockMode && NewLabor != null)
                        {
                            punchClockTime = Decimal.ToDouble(
                            Decimal.Round(
                            ((decimal)endTime.Subtract(NewLabor.ActualStartDateTime.Value).TotalMinutes)
                            / 60,
                            2));

                            hrs += punchClockTime;
                        }

                        // The singular text is used only when hrs is exactly 1 and the zero text
                        // only at exactly 0, so 1.58 picks plural; hrs goes in as the fourth
                        // format argument after the ID, category and subcategory.
                        var result = await DisplayAlert(Locale.woTY, string.Format(Locale.woNum + "{0}{1}{2}\n\n" + (hrs == 1 ? Locale.confirm_hrsLoggedSingular : hrs == 0 ? Locale.confirm_hrsLoggedZero : Locale.confirm_hrsLoggedPlural),
                                                 WO.ID,
                                                 string.IsNullOrWhiteSpace(WO.Category) ? string.Empty : "\n" + WO.Category,
                                                 string.IsNullOrWhiteSpace(WO.Subcategory) ? string.Empty : " - " + WO.Subcategory,
                                                 hrs),
                            Locale.complete,
                            Locale.cancel);

                        // Cancel skips every change; the finally block still re-enables the
                        // button.
                        if (result)
                        {
                            dialog = DependencyService.Get<IActivityIndicatorDialog>();
                            dialog.ShowActivityIndicatorDialog(Locale.load_completeWO);

                            // Only a clock that has run at least one minute gets a finish time and
                            // its rounded quantity; clockStillRunning then triggers the notice
                            // after a good save.
                            if (PunchClockMode && NewLabor != null &&
                                NewLabor?.ActualStartDateTime != null &&
                                endTime.Subtract(NewLabor.ActualStartDateTime.Value).TotalMinutes >= 1.0)
                            {
                                NewLabor.ActualFinishDateTime = endTime;
                                NewLabor.Quantity = punchClockTime;
                                clockStillRunning = true;

                                //See if this labor got synced already
                                var syncedLabor = wo.Labors.FirstOrDefault(l =>
                                                                    l.ActualStartDateTime == null &&
                                                                    l.ActualFinishDateTime == null &&
                                                                    l.Quantity == 0.0 &&
                                                                    l.EmployeeId == FMSession.Employee.ID &&
                                                                    !l.IsCompleted &&
                                                                    !l.IsDeleted);
                                // A labor for this employee with no times, zero quantity and not
                                // completed or deleted takes over the clock's times, quantity and
                                // skill, and the clock labor is removed from the list and deleted
                                // so the time appears once.
                                if (syncedLabor != null)
                                {
                                    syncedLabor.ActualStartDateTime = NewLabor.ActualStartDateTime;
                                    syncedLabor.ActualFinishDateTime = NewLabor.ActualFinishDateTime;
                                    syncedLabor.Quantity = NewLabor.Quantity;
                                    syncedLabor.IsModified = true;
                                    syncedLabor.SkillId = NewLabor.SkillId;
                                    syncedLabor.SkillName = NewLabor.SkillName;

                                    //remove the clock labor
                                    wo.Labors.Remove(NewLabor);
                                    DAL.Delete(NewLabor);
                                }
                            }

                            //complete the current users labor(s)
                            foreach (
                                var item in
                                    currentLabors)
                            {
                                item.IsCompleted = true;
                            }
                            WO.MyWorkCompleted = true;

                            // The clock is closed and the caller told only after this save; if it
                            // fails, the labors and MyWorkCompleted stay set in memory and the
                            // page stays open.
                            DALResponse<WorkOrder> response = await DAL.SaveWorkOrder(WO, true, true);
                            // On an expired login the dialog is hidden, the user is sent to the
                            // root page and nothing is reported to the caller.
                            if (response.AuthenticationRequired)
                            {
                                dialog.HideActivityIndicatorDialog();
                                await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                                await this.Navigation.PopToRootAsync();
                                return;
                            }
                            else if (response.Item != null)
                            {
                                //Stop running clock
                                if (PunchClockMode && NewLabor != null)
                                {
                                    // SetClockClosed gets the clock labor even when it was merged
                                    // and deleted above.
                                    SetupDAL.SetClockClosed(NewLabor);
                                    RunningClockStack.IsVisible = false;

                                    if (clockStillRunning)
                                    {
                                        DisplayToast(Locale.openClockClosed, ToastType.Information, Locale.attention);
                                    }
                                }

                                //Pass back to calling page 
                                WOUpdated?.Invoke(this, new WOUpdatedEventArgs(WO));
                                dialog.HideActivityIndicatorDialog();
                                await this.Navigation.PopAsync();
                            }
                            else
                            {
                                dialog.HideActivityIndicatorDialog();
                                await DisplayAlert(Locale.err_err, response.ErrorMessage, Locale.ok);
                            }
                        }

                        currentLabors = null;
                    }
                    catch (Exception ex)
                    {
                        // dialog is still null when the failure came before confirmation.
                        if (dialog != null)
                            dialog.HideActivityIndicatorDialog();
                        await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
                    }
                    finally
                    {
                        // Runs on every exit, including cancel and the login return, re-enabling
                        // the button only while the order is not on hold.
                        if (gradientBtn != null)
                            gradientBtn.IsEnabled = !IsOnHold;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from validation and the validation alert, which happen before
                // the button is disabled.
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
        }
    }
}
