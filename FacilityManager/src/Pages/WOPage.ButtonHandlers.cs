/*
 * Handles the work order page's buttons and the events that come back from its subpages. Subpages
 * for UDFs, labors and materials report back through events, and their handlers write into the
 * shared WO model, refresh part of the page and raise WOUpdated. Labor is recorded either as a
 * lump of selected hours (UpdateBtnClicked) or as a punch clock (StartBtnClicked). Picking up or
 * reopening saves a labor or the work order, then calls InitPage. Every save checks
 * AuthenticationRequired first; when it is set, the user is alerted and the page stack pops to
 * root. A labor save on a work order in web, call or scheduled status also re-reads the stored
 * work order, sets it to in progress and saves it.
 */
using FacilityManager.Models;
using FacilityManager.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using TALRAREL.Mobile.Controls;
using Plugin.Connectivity;
using System.Globalization;
using FacilityManager.LocalizationResources;

namespace FacilityManager.Pages
{
    public partial class WOPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Reached from the action sheet in HandleMoreOptions. Opens the signature page for this
        /// work order, with an empty third argument and the tenant signature type.
        /// </summary>
        private async void SignatureBtnClicked()
        {
            await Navigation.PushAsync(new SignaturePage(PointerTypeEnum.WorkOrder, WOId, "", SignatureTypeEnum.Tenant));
        }

        private async void MemoBtnClicked()
        {

            await Navigation.PushAsync(new MemosPage(WOId));
        }

        /// <summary>
        /// The UDFsUpdated handler is attached before the push, so values edited on the subpage
        /// come back to this page.
        /// </summary>
        private async void EditUDFClicked(object sender, EventArgs e)
        {
            WOUDFPage page = new WOUDFPage(WOId);
            page.UDFsUpdated += HandleUDFsUpdated;
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Replaces the work order's UDF values as a whole and rebuilds the frame content, so the
        /// page shows exactly the values the subpage sent.
        /// </summary>
        private void HandleUDFsUpdated(object sender, UDFUpdatedEventArgs e)
        {
            WO.UserDefinedFields = e.Values;
            UDFFrame.Content = GetUDFFrameContent();
        }

        /// <summary>
        /// The labor list is read-only when this page is read-only or the user lacks the edit-labor
        /// permission.
        /// </summary>
        private async void ViewLaborClicked(object sender, EventArgs e)
        {
            //WORK ORDER LABORS
            LaborsPage page = new LaborsPage(PointerTypeEnum.WorkOrder, WOId, ReadOnly || !FMSession.CheckElementPermission("FM_WORKORDERSEDITLABOR"));
            page.WOLaborsUpdated += HandleBatchLaborsUpdated;
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Takes the subpage's labor list as the new list, recalculates the hour totals and raises
        /// WOUpdated so listeners see the changed labors.
        /// </summary>
        private void HandleBatchLaborsUpdated(object sender, BatchWOLaborUpdatedEventArgs e)
        {
            WO.Labors = e.Labors;
            CalculateLaborHours();
		    WOUpdated?.Invoke(this, new WOUpdatedEventArgs(WO));
        }

        /// <summary>
        /// Adds HoursSelected hours for the current employee to a reused or new labor and saves it.
        /// Afterwards it resets the pickers and reloads this employee's labors from the stored work
        /// order.
        /// </summary>
        private async void UpdateBtnClicked(object sender, EventArgs e)
        {
            Employee myEmployee = FMSession.Employee;

            // When the sender is not a Button, disabling the button and showing the indicator are
            // skipped, here and in the finally block alike.
            Button updateBtn = sender as Button;
            if (updateBtn != null)
            {
                updateBtn.IsEnabled = false;
                UpdateActivityIndicator.IsVisible = true;
            }

            try
            {
                // Zero or negative hours return at once. The finally block still runs and
                // re-enables the button.
                if (HoursSelected <= 0)
                    return;

                string skillName = "";
                long skillId = 0;

                // With no skill selected, the labor is saved with skill ID 0 and an empty skill
                // name.
                if (SelectedSkill != null)
                {
                    skillId = SelectedSkill.ID;
                    skillName = SelectedSkill.Name;
                }

                // First choice is an open placeholder for this employee. That is a row with no
                // actual start or finish, a quantity of zero or less, and neither completed nor
                // deleted, like the rows PickupWO and ReopenBtnClicked create without actual
                // times.
                Labor l = WO.Labors.Where(x => (!x.ActualStartDateTime.HasValue) && (!x.ActualFinishDateTime.HasValue) && x.Quantity <= 0 && x.EmployeeId == myEmployee.ID && (!x.IsCompleted) && (!x.IsDeleted)).FirstOrDefault();

                //CUSTOM SOLUTION TO GROUP LABOR ON SAME DAY
                if (!new DAL.SetupDAL().GetMobileDefaultOptions().SeparateWOLabors && l == null)
                {
                    // The first match in list order wins. Rows with no finish time, or one on
                    // another date, never match.
                    foreach(Labor mLab in WO.Labors)
                    {
                        if (!mLab.ActualFinishDateTime.HasValue)
                            continue;

                        if (mLab.ActualFinishDateTime.GetValueOrDefault().Date != DateTime.Now.Date)
                            continue;

                        if (mLab.SkillId != skillId)
                            continue;

                        if (mLab.EmployeeId != myEmployee.ID)
                            continue;

                        if (mLab.IsCompleted)
                            continue;

                        if (mLab.IsDeleted)
                            continue;

                        l = mLab;
                        break;
                    }
                }

                // When neither search found a row, a new labor with a fresh ID and quantity 0 is
                // built.
                if (l == null)
                {
                    l = new Models.Labor
                    {
                        ID = DAL.GetNewLaborID(),
                        EmployeeId = myEmployee.ID,
                        EmployeeName = myEmployee.Name,
                        WorkOrderId = WOId,
                        Quantity = 0,
                    };
                }

                // Hours add up, and the start time is worked back from the finish. Example: 1.5
                // existing hours plus 2 selected gives Quantity 3.5. With a finish of 14:00, the
                // start becomes 10:30.
                l.Quantity += HoursSelected;
                l.SkillName = skillName;
                l.SkillId = skillId;
                l.ActualFinishDateTime = DateTime.Now;
                l.ActualStartDateTime = l.ActualFinishDateTime.GetValueOrDefault().AddHours(-1 * l.Quantity);

                // When the work order is not assigned to the current user, the labor is saved as
                // completed.
                if (!IsAssignedToMe)
                    l.IsCompleted = true;

                ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
                DALResponse<Models.Labor> response = await DAL.SaveLabor(l, true);

                // The dialog is hidden here before returning, because the user is sent back to the
                // root page.
                if (response.AuthenticationRequired)
                {
                    ActivityIndicator.HideActivityIndicatorDialog();
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }

                if (response.Item != null)
                {
                    // Only web, call or scheduled work orders move to in progress. Other statuses
                    // are left as they are.
                    if (WO.Status == STATUS_WEB || WO.Status == STATUS_CALL || WO.Status == STATUS_SCHEDULED)
                    {
                        WorkOrder updateWO = DAL.GetWorkOrder(WOId);
                        updateWO.Status = STATUS_IN_PROGRESS;
                        DALResponse<WorkOrder> woResponse = await DAL.SaveWorkOrder(updateWO, isModified: true, trySync: true);

                        if (woResponse.AuthenticationRequired)
                        {
                            ActivityIndicator.HideActivityIndicatorDialog();
                            await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                            await Navigation.PopToRootAsync();
                            return;
                        }

                        if (woResponse.Item != null)
                        {
                            // The ID is replaced only on Success, but the returned status is
                            // copied whenever an item came back.
                            if (woResponse.Success)
                            {
                                WOId = woResponse.Item.ID;
                                WO.ID = WOId;
                            }
                            WO.Status = woResponse.Item.Status;

                            await DisplayAlert(Locale.success, Locale.updatedLabor, Locale.ok);
                        }
                        else
                        {
                            // With no work order item, the user is told the status change failed.
                            // The labor save has already gone through.
                            await DisplayAlert(Locale.err_updateStatus, Locale.err_rsn_checkReqFields, Locale.ok);
                        }

                    }


                    // Resets the hours picker to the default labor hour and the skill picker to
                    // the default skill. An empty list gives index 0, and no default skill gives
                    // FindIndex's -1, which leaves the picker with no selection.
                    HoursPicker.SelectedItem = (double)MobileDefaultOptions.LaborHour;
                    SkillsPicker.SelectedIndex = (SkillsList == null || SkillsList.Count == 0) ? 0 : SkillsList.FindIndex(s => s.IsDefault);

                    // Reloads labors from the stored work order and keeps only the current
                    // employee's. From here on, WO.Labors holds just this user's entries.
                    WO.Labors = DAL.GetWorkOrder(WOId).Labors.Where(x => x.EmployeeId == FMSession.Employee.ID).ToList();
                    CalculateLaborHours();
				    WOUpdated?.Invoke(this, new WOUpdatedEventArgs(WO));

                    return;
                }

                // A null labor item turns into an exception carrying the DAL's error message, so
                // the catch block shows it.
                throw new Exception(response.ErrorMessage);
            }
            catch (Exception ex)
            {
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
            finally
            {
                // Runs on every exit, including the early return for zero hours and the
                // authentication return, so the button and indicators are always restored.
                if (updateBtn != null)
                {
                    updateBtn.IsEnabled = true;
                    UpdateActivityIndicator.IsVisible = false;
                }

                ActivityIndicator.HideActivityIndicatorDialog();
            }
        }

        /// <summary>
        /// Starts a punch clock: creates a labor that begins now with quantity 0, saves it, marks
        /// it as the open clock and turns the button into a red stop button.
        /// </summary>
        private async void StartBtnClicked(object sender, EventArgs e)
        {
            Employee myEmployee = FMSession.Employee;
            UpdateActivityIndicator.IsVisible = true;
            PunchClockButton.IsEnabled = false;

            try
            {
                // A non-empty text means other clocks are running. It is shown as the warning, and
                // answering no restores the green button and stops here.
                string openClocks = SetupDAL.GetRunningClocks();

                if (!string.IsNullOrEmpty(openClocks))
                {
                    if (!await DisplayAlert(Locale.warning, openClocks, Locale.yes, Locale.no))
                    {
                        PunchClockButton.IsEnabled = true;
                        PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
                        return;
                    }
                }

                // The labor is kept in NewLabor and added to WO.Labors before it is saved.
                NewLabor = new Models.Labor
                {
                    ID = DAL.GetNewLaborID(),
                    EmployeeId = myEmployee.ID,
                    EmployeeName = myEmployee.Name,
                    WorkOrderId = WOId,
                    Quantity = 0,
                    ActualStartDateTime = DateTime.Now
                };

                //ADD LABOR TO LIST
                WO.Labors.Add(NewLabor);

                if (SelectedSkill != null)
                {
                    NewLabor.SkillName = SelectedSkill.Name;
                    NewLabor.SkillId = SelectedSkill.ID;
                }

                ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
                // Saved with false as the second argument, where UpdateBtnClicked and PickupWO
                // pass true.
                DALResponse<Models.Labor> response = await DAL.SaveLabor(NewLabor, false);

                if (response.AuthenticationRequired)
                {
                     await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                     await Navigation.PopToRootAsync();
                     return;
                }

                // The status change matches UpdateBtnClicked: web, call or scheduled go to in
                // progress, and WOId and WO.ID change only on Success.
                if (response.Item != null)
                {
                    if (WO.Status == STATUS_WEB || WO.Status == STATUS_CALL || WO.Status == STATUS_SCHEDULED)
                    {
                        WorkOrder updateWO = DAL.GetWorkOrder(WOId);
                        updateWO.Status = STATUS_IN_PROGRESS;
                        DALResponse<WorkOrder> woResponse = await DAL.SaveWorkOrder(updateWO, isModified: true, trySync: true);

                        if (woResponse.Item != null)
                        {
                            if (woResponse.Success)
                            {
                                WOId = woResponse.Item.ID;
                                WO.ID = WOId;
                            }
                            WO.Status = woResponse.Item.Status;

                            await DisplayAlert(Locale.success, Locale.updatedLabor, Locale.ok);
                        }
                        else
                        {
                            await DisplayAlert(Locale.err_updateStatus, Locale.err_rsn_checkReqFields, Locale.ok);
                        }

                    }
                }
                else
                {
                    // A null labor item becomes an exception. The catch block then restores the
                    // green start button, and the handler stays StartBtnClicked.
                    throw new Exception(response.ErrorMessage);
                }

                // Records NewLabor as the open clock, and only after a successful save.
                SetupDAL.SetClockOpen(NewLabor);

                // Shows the start as a short date in the current UI culture, then a 12-hour time;
                // for example, 14:05 shows as "02:05 PM" in an English culture. It reads
                // LaborStartDateTime.Value, so that value must be set by now.
                RunningClockStartLabel.Text = $"{NewLabor.LaborStartDateTime.Value.ToString("d", CultureInfo.CurrentUICulture)} {NewLabor.LaborStartDateTime.Value:hh}:{NewLabor.LaborStartDateTime.Value:mm} {NewLabor.LaborStartDateTime.Value:tt}";
                RunningClockStack.IsVisible = true;

                PunchClockButton.IsEnabled = true;
                PunchClockButton.Text = Locale.stop;
                PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger);
                // The handler is swapped, not only the text, so the same button now stops the
                // clock. AddLabor has to swap it back.
                PunchClockButton.Clicked -= StartBtnClicked;
                PunchClockButton.Clicked += AddLabor;
            }
            catch (Exception ex)
            {
                // The button goes back to green and enabled. The handler swap only happens after
                // success, so a retry runs StartBtnClicked again.
                PunchClockButton.IsEnabled = true;
                PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
            finally
            {
                UpdateActivityIndicator.IsVisible = false;
                ActivityIndicator.HideActivityIndicatorDialog();
            }
        }

        /// <summary>
        /// Picks up the work order for the current employee by saving a labor scheduled to start
        /// now. Call or web work orders may then move to scheduled, and the page is re-initialised
        /// through InitPage.
        /// </summary>
        private async void PickupWO()
        {
            Interfaces.IActivityIndicatorDialog activityIndicator = DependencyService.Get<Interfaces.IActivityIndicatorDialog>();

            try
            {
                activityIndicator.ShowActivityIndicatorDialog(Locale.load_pickupWO);
                Models.Labor l = new Models.Labor
                {
                    ID = DAL.GetNewLaborID(),
                    EmployeeId = FMSession.Employee.ID,
                    WorkOrderId = WOId,
                    ScheduledStartDateTime = DateTime.Now
                };

                DALResponse<Models.Labor> response = await DAL.SaveLabor(l, true);

                if (response.AuthenticationRequired)
                {
                     activityIndicator.HideActivityIndicatorDialog();
                     await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                     await Navigation.PopToRootAsync();
                     return;
                }

                if (response.Item != null)
                {
                    // WOId is taken from the saved labor's work order ID, before any status
                    // change.
                    WOId = response.Item.WorkOrderId;


                    // Only call or web work orders move to scheduled, and not when
                    // DisableStatusAutoChangeToScheduled is set. Other statuses skip straight to
                    // InitPage.
                    if (WO.Status == STATUS_CALL || WO.Status == STATUS_WEB)
                    {
                        if (!WODefaultOptions.DisableStatusAutoChangeToScheduled)
                        {
                            WorkOrder updateWO = DAL.GetWorkOrder(WOId);
                            updateWO.Status = STATUS_SCHEDULED;
                            DALResponse<WorkOrder> woResponse = await DAL.SaveWorkOrder(updateWO, isModified: true, trySync: true);

                            if (woResponse.AuthenticationRequired)
                            {
                                 activityIndicator.HideActivityIndicatorDialog();
                                 await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                                 await Navigation.PopToRootAsync();
                                 return;
                            }

                            if (woResponse.Item != null)
                            {
                                if (woResponse.Success)
                                {
                                    // Only WOId is updated here. WO.ID and WO.Status are left for
                                    // InitPage to rebuild from.
                                    WOId = woResponse.Item.ID;
                                }

                                await DisplayAlert(Locale.success, Locale.pickedUpWO, Locale.ok);
                            }
                            else
                            {
                                await DisplayAlert(Locale.err_updateStatus, Locale.err_rsn_checkReqFields, Locale.ok);
                            }
                        }
                    }

                    InitPage(null);
                    return;
                }

                // A null labor item turns into the localized pickup error, which the catch block
                // then shows.
                throw new Exception(Locale.err_pickupWO);
            }
            catch (Exception ex)
            {
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
            finally
            {
                activityIndicator.HideActivityIndicatorDialog();
            }
        }

        /// <summary>
        /// Pickup needs a confirmation when the work order is on hold. PickupWO is async void and
        /// is not awaited, so this handler returns while the pickup is still running.
        /// </summary>
        private async void PickupBtnClicked(object sender, EventArgs e)
        {
            if (!IsOnHold)
            {
                PickupWO();
            }
            else
            {
                if (await DisplayAlert(Locale.confirm, Locale.confirm_continueWO, Locale.cntinue, Locale.cancel))
                {
                    PickupWO();
                }
            }
        }

        /// <summary>
        /// Reopens the work order. It sets the status to in progress, adds an empty labor for the
        /// current employee, and saves the whole work order with trySync.
        /// </summary>
        private async void ReopenBtnClicked(object sender, EventArgs e)
        {
            talrarelButton reopenBtn = sender as talrarelButton;
            Interfaces.IActivityIndicatorDialog activityIndicator = null;

            try
            {
                if (reopenBtn != null)
                    reopenBtn.IsEnabled = false;

                activityIndicator = DependencyService.Get<Interfaces.IActivityIndicatorDialog>();
                activityIndicator.ShowActivityIndicatorDialog(Locale.load_reopenWO);

                WO.Status = STATUS_IN_PROGRESS;
                Models.Labor l = new Models.Labor
                {
                    ID = DAL.GetNewLaborID(),
                    EmployeeId = FMSession.Employee.ID,
                    WorkOrderId = WOId
                };
                // The new labor has no times or quantity, so UpdateBtnClicked will later pick it
                // up as a placeholder.
                WO.Labors.Add(l);

                DALResponse<Models.WorkOrder> response = await DAL.SaveWorkOrder(WO, isModified: true, trySync: true);
                if (response.AuthenticationRequired)
                {
                     activityIndicator.HideActivityIndicatorDialog();
                     await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                     await Navigation.PopToRootAsync();
                     return;
                }

                // On success the page becomes editable, is re-initialised, and WOUpdated is raised
                // with the updated WO.
                if (response.Item != null)
                {
                    WOId = response.Item.ID;
                    ReadOnly = false;
                    InitPage(null);
				    WOUpdated?.Invoke(this, new WOUpdatedEventArgs(WO));
                    return;
                }

                // A null item shows the DAL's error message without throwing. The finally block
                // then re-enables the button.
                await DisplayAlert(Locale.err_reopenWO, response.ErrorMessage, Locale.ok);

            }
            catch (Exception ex)
            {
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
            finally
            {
                activityIndicator.HideActivityIndicatorDialog();

                if (reopenBtn != null)
                    reopenBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// ID 0 opens the material page for a new material.
        /// </summary>
        private async void AddMaterialBtnClicked(object sender, EventArgs e)
        {
            MaterialPage page = new MaterialPage(WOId, 0);
            page.MaterialSaved += HandleMaterialSaved;
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Opens an existing material. The unboxing cast needs id to be a boxed long, which is what
        /// the tap recognizer built in OnCollectionChanged passes as mat.ID.
        /// </summary>
        private async void MaterialClicked(object id)
        {
            MaterialPage page = new MaterialPage(WOId, (long)id);
            page.MaterialSaved += HandleMaterialSaved;
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Merges a saved material into both WO.Materials and the page's Materials collection,
        /// matching on ID. An unknown ID is added to both. A known one gets its fields copied and
        /// is removed from both when it is marked deleted.
        /// </summary>
        private void HandleMaterialSaved(object sender, MaterialSavedEventArgs e)
        {
            Models.Material savedMat = e.Material;

            Models.Material mat = WO.Materials.FirstOrDefault(m => m.ID == savedMat.ID);

            if (mat == null)
            {
                WO.Materials.Add(savedMat);
                Materials.Add(savedMat);
            }
            else
            {
                mat.ItemTypeId = savedMat.ItemTypeId;
                mat.ItemDescription = savedMat.ItemDescription;
                mat.Quantity = savedMat.Quantity;
                mat.UnitPrice = savedMat.UnitPrice;
                mat.IsDeleted = savedMat.IsDeleted;

                if (mat.IsDeleted)
                {
                    WO.Materials.Remove(mat);
                    Materials.Remove(mat);
                }
            }

            // WOUpdated is raised on every path, including adds, edits and deletions.
            WOUpdated?.Invoke(this, new WOUpdatedEventArgs(WO));
        }

        /// <summary>
        /// Keeps MaterialsStack in step with collection changes by adding one frame for each new
        /// material and removing the frame of each removed one.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Models.Material mat in e.NewItems)
                {
                    talrarelFrame matFrame = BuildMaterialsItemFrame();
                    matFrame.BindingContext = mat;

                    // Frames can only be tapped open while the work order is neither completed nor
                    // canceled and the user has the edit-material permission.
                    if ((!IsCompletedOrCanceled) && FMSession.CheckElementPermission("FM_WORKORDERSEDITMATERIAL"))
                    {
                        TapGestureRecognizer labTapRec = new TapGestureRecognizer
                        {
                            CommandParameter = mat.ID,
                            Command = new Command(MaterialClicked)
                        };

                        matFrame.GestureRecognizers.Add(labTapRec);
                    }

                    MaterialsStack.Children.Add(matFrame);
                }
            }

            if (e.OldItems != null)
            {
                foreach (Models.Material mat in e.OldItems)
                {
                    // The frame is found by its BindingContext being the very same material
                    // object, and First needs such a frame to exist.
                    View removeMatRow = MaterialsStack.Children.Where(item => item.BindingContext == mat).First();
                    MaterialsStack.Children.Remove(removeMatRow);
                }
            }
        }

        /// <summary>
        /// Builds the action sheet from the current state and permissions. Cancel-work-order is
        /// always offered, and discard-changes only when the page is not read-only.
        /// </summary>
        private async void HandleMoreOptions()
        {
            List<string> optionList = new List<string>();
            if (IsAssignedToMe && !IsRequestReassignment)
                optionList.Add(Locale.reassign);

            optionList.Add(Locale.viewContacts);

            if (IsAssignedToMe && !IsOnHold)
                optionList.Add(Locale.setHold);

            if (FMSession.TeamId > 0 && FMSession.CheckElementPermission("FM_ASSIGNWORK"))
                optionList.Add(Locale.assignTo);

            if (IsAssignedToMe && WO.ID > 0 && !ReadOnly && FMSession.CheckElementPermission("FM_WORKORDERSSIGNATURE"))
                optionList.Add(Locale.signature);

            if (FMSession.CheckElementPermission("FM_WORKORDERMEMO"))
                optionList.Add(Locale.memos);

            optionList.Add(Locale.cancelWO);

            if (!ReadOnly)
                optionList.Add(Locale.discardChanges);

            // The chosen text is compared with the same localized labels used to build the list.
            // Dismissing the sheet or choosing the cancel button matches none, and a null action
            // is handled because Equals is called on the label.
            string action = await DisplayActionSheet(Locale.chooseAction, Locale.cancel, null, optionList.ToArray());

            if (Locale.reassign.Equals(action))
                RequestReassignment();
            else if (Locale.viewContacts.Equals(action))
                OpenContactsPage();
            else if (Locale.setHold.Equals(action))
                PutOnHold();
            else if (Locale.assignTo.Equals(action))
                Reassign();
            else if (Locale.signature.Equals(action))
                SignatureBtnClicked();
            else if (Locale.memos.Equals(action))
                MemoBtnClicked();
            else if (Locale.cancelWO.Equals(action))
                CancelWO();
            else if (Locale.discardChanges.Equals(action))
                RemoveWO();
        }

        /// <summary>
        /// Fills the vendor section. The vendor is fetched only when the work order has a positive
        /// vendor ID and a non-blank vendor name; otherwise the no-vendor text is shown with phone
        /// and email hidden.
        /// </summary>
        private async void SetVendorContact()
        {
            Models.Vendor vendor = null;
            if (WO.VendorId > 0 && !string.IsNullOrWhiteSpace(WO.VendorName))
            {
                try
                {
                    DALResponse<Models.Vendor> response = await new DAL.VendorDAL().GetVendor(WO.VendorId);

                    // On authentication failure it returns before touching any vendor labels.
                    if (response.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    else if (response.Success)
                    {
                        vendor = response.Item;
                    }
                    else
                    {
                        await DisplayAlert(Locale.err_err, response.ErrorMessage, Locale.ok);
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
                }

                // A null vendor here means the fetch failed or threw. The label then shows the
                // pull-vendor error, and phone and email are hidden.
                if (vendor != null)
                {
                    VendorLabel.Text = vendor.Name;

                    // Falls back to the second phone number only when the first is null. An empty
                    // first number is kept, so the phone row is hidden.
                    string phoneNumber = vendor.PhoneNumber1 != null ? vendor.PhoneNumber1 : vendor.PhoneNumber2;
                    if (!string.IsNullOrWhiteSpace(phoneNumber))
                        VendorPhoneLabel.Text = Common.FormatPhoneNumber(phoneNumber);
                    VendorPhoneStack.IsVisible = !string.IsNullOrWhiteSpace(phoneNumber);

                    string email = vendor.Email;
                    if (!string.IsNullOrWhiteSpace(email))
                        VendorEmailLabel.Text = email;
                    VendorEmailStack.IsVisible = !string.IsNullOrWhiteSpace(email);
                }
                else
                {
                    VendorLabel.Text = Locale.err_pullVendorData;
                    VendorPhoneStack.IsVisible = false;
                    VendorEmailStack.IsVisible = false;
                }

            }
            else
            {
                VendorLabel.Text = Locale.noVendor;
                VendorPhoneStack.IsVisible = false;
                VendorEmailStack.IsVisible = false;
            }
        }




    }
}
