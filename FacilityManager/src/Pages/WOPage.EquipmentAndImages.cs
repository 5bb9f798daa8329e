/*
 * Handles the equipment, scanning, validation and photo sections of the work order page. Choosing
 * equipment switches the section into edit mode, which loads the property's equipment list once;
 * saving sends the work order with a single equipment link and rebinds the list from the server's
 * reply. A QR scan pushes a modal scanner whose result selects a matching item in the lookup.
 * Photo taps download missing image data on the first tap, then offer edit, view or delete, with
 * deletion keeping the image count badge in step.
 */
using FacilityManager.Controls;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using ZXing.Net.Mobile.Forms;
using Locale = FacilityManager.LocalizationResources.Locale;

namespace FacilityManager.Pages
{
    public partial class WOPage : talrarelBaseContentPage
    {

        /// <summary>
        /// Saves the chosen equipment as the work order's only equipment link, then always leaves
        /// edit mode through the finally block.
        /// </summary>
        async void EquipmentSaveButtonClicked(object sender, EventArgs args)
        {
            // Skips the save when nothing changed: selected 0 with an empty list, or selected 42
            // while the first link already holds 42. Selecting 17 against 42 goes on to save.
            if ((SelectedEquipment == 0 && WO.EquipmentList.Count == 0) || (WO.EquipmentList.Count > 0 && SelectedEquipment == WO.EquipmentList.First().EquipmentId))
            {
                SwitchEditingEquipment();
                return;
            }

            // The current list is kept so it can be put back if the save fails or throws.
            List<EquipmentWOXref> origEQList = WO.EquipmentList;
            long id = 0;

            ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
            try
            {
                // The existing link's ID is carried into the replacement entry; with no existing
                // link it stays 0.
                if (WO.EquipmentList.Count > 0) { id = WO.EquipmentList[0].ID; }

                if (SelectedEquipment != 0)
                {
                    WO.EquipmentList = new List<EquipmentWOXref>()
                    {
                        new EquipmentWOXref(){ EquipmentId = SelectedEquipment, ID = id },
                    };
                }
                else
                {
                    // A selection of 0 with an existing link sends an entry with EquipmentId 0 in
                    // place of a real item.
                    WO.EquipmentList = new List<EquipmentWOXref>()
                    {
                        new EquipmentWOXref(){ EquipmentId = 0, ID = id },
                    };
                }
                // An expired token hides the indicator, tells the user and returns to the root
                // page; success rebinds the list and button from the returned work order.
                DALResponse<WorkOrder> response = await DAL.SaveWorkOrder(WO, true, true);
                if (response.AuthenticationRequired)
                {
                    ActivityIndicator.HideActivityIndicatorDialog();
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }
                else
                {
                    if (response.Success)
                    {
                        // The work order returned by the save is stored in wo before the list and
                        // button are refreshed from WO.
                        wo = response.Item;
                        EquipmentList.ItemsSource = WO.EquipmentList;
                        // With a linked item the button shows only the edit icon; with none it
                        // shows the add label and plus icon.
                        AddEditEquipmentButton.Text = WO.EquipmentList.Count > 0 ? EnumsHelper.GetDescription(IconSet.fa_Edit).ToString() : Locale.addEquipment + " " + EnumsHelper.GetDescription(IconSet.fa_Plus).ToString();
                    }
                    else
                    {
                        WO.EquipmentList = origEQList; //user MAY not have seen an error msg. Need to make sure they dont get re-prompted.
                    }
                }
            }
            catch (Exception ex)
            {
                WO.EquipmentList = origEQList;
            }
            finally
            {
                SwitchEditingEquipment();
            }
            // Runs after the finally block, so the indicator also closes after a failed or thrown
            // save.
            ActivityIndicator.HideActivityIndicatorDialog();
            return;
        }

        /// <summary>
        /// Flips edit mode and sets each control's visibility to match, hiding the read-only list
        /// while the lookup, scan and save controls are shown.
        /// </summary>
        void SwitchEditingEquipment()
        {
            EditingEquipment = !EditingEquipment;
            CancelEditEquipmentButton.IsVisible = EditingEquipment;
            AddEditEquipmentButton.IsVisible = !EditingEquipment;
            EquipmentLookup.IsVisible = EditingEquipment;
            ScanBarcodeButton.IsVisible = EditingEquipment;
            EquipmentSaveButton.IsVisible = EditingEquipment;
            EquipmentList.IsVisible = !EditingEquipment;
            // The frame stays visible outside edit mode only when there is equipment to list.
            EqBodyFrame.IsVisible = EditingEquipment || WO.EquipmentList.Count() > 0;
            if (EditingEquipment)
            {
                // The lookup is filled from the server only the first time it is empty, so
                // reopening edit mode reuses the loaded items.
                if (EquipmentLookup.Items == null || EquipmentLookup.Items.Count() == 0)
                {
                    PullEquipmentLookupData();
                }
            }
        }

        /// <summary>
        /// Asks for camera permission only when it is not already granted, and opens the scanner
        /// only if permission ends up granted.
        /// </summary>
        async void ScanBtnClicked()
        {
            var permissions = DependencyService.Get<IPermissions>();
            bool permGranted = true;

            if (!permissions.CheckPermissionStatus(FMPermissionsEnum.Camera))
            {
                permGranted = await permissions.RequestPermissionsAsync(FMPermissionsEnum.Camera);
            }
            if (permGranted)
            {
                await Navigation.PushModalAsync(ScannerPage);
            }
        }

        void _OnScanResult(ZXing.Result result)
        {
            // Scanning is stopped first so the scanner does not report further results while the
            // page is closing.
            ScannerPage.IsScanning = false;
            // Closing the modal and showing alerts run on the main thread.
            Device.InvokeOnMainThreadAsync(async () =>
            {
                await Navigation.PopModalAsync(false);
                if (result.Text != null)
                {
                    try
                    {
                        // The QR text is read as JSON describing an Equipment; only its ID is
                        // used.
                        Equipment eq = JsonConvert.DeserializeObject<Equipment>(result.Text);
                        // The scanned item is accepted only if it is among the lookup items loaded
                        // for this property; otherwise the user is told it cannot be added.
                        if (EquipmentLookup.Items.Any(e => e.Id == eq.ID))
                        {
                            SelectedEquipment = eq.ID;
                            EquipmentLookup.SetSelectedItems(new List<long> { eq.ID });
                        }
                        else
                        {
                            await DisplayAlert(Locale.err_addEQtoWO, Locale.err_invalidEq, Locale.ok);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Text that is not valid equipment JSON lands here and is reported as an
                        // invalid code.
                        await DisplayAlert(Locale.err_err, Locale.err_invalidqr, Locale.ok);
                    }
                }
            });
        }

        async void EquipmentSelected(object sender, EquipmentWOXref item)
        {
            // When the link has a parent name, the parent equipment is opened instead of the
            // linked item itself.
            long eqId = (!string.IsNullOrWhiteSpace(item.ParentEquipmentName) ? item.ParentEquipmentId : item.EquipmentId);
            await Navigation.PushAsync(new EquipmentPage(eqId));
        }

        async void OpenContactsPage()
        {
            await Navigation.PushAsync(new ContactLookupPage(WO.PropertyId, WO.TenantId));
        }

        /// <summary>
        /// Fills the equipment lookup for the work order's property, trying the server first and
        /// the local store second.
        /// </summary>
        async void PullEquipmentLookupData()
        {
            EquipmentDAL eqDAL = new EquipmentDAL();
            try
            {
                ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_loading);
                DALResponse<List<Equipment>> response = await eqDAL.GetEquipmentListServer(WO.PropertyId, new List<long>(), false);
                if (response.AuthenticationRequired)
                {
                    ActivityIndicator.HideActivityIndicatorDialog();
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }
                if (!response.Success)
                {
                    // A local list counts as success only when it holds at least one item, so an
                    // empty local store shows the load error.
                    response.Item = await eqDAL.GetEquipmentListLocal(WO.PropertyId, new List<long>(), false);
                    response.Success = response.Item.Count > 0;
                }

                if (!response.Success || response.Item == null)
                {
                    ActivityIndicator.HideActivityIndicatorDialog();
                    await DisplayAlert(Locale.err_err, Locale.err_pullEQList, Locale.ok);
                    return;
                }

                EquipmentLookup.Items = response.Item;

                // Items already linked to the work order are preselected so the lookup opens on
                // the current choice.
                if (WO.EquipmentList.Count > 0)
                {
                    EquipmentLookup.SetSelectedItems(WO.EquipmentList.Select(x => x.EquipmentId).ToList());
                }

                ActivityIndicator.HideActivityIndicatorDialog();
            }
            catch (Exception ex)
            {
                ActivityIndicator.HideActivityIndicatorDialog();
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
        }

        /// <summary>
        /// Returns an empty string when the work order may be completed, otherwise the message for
        /// the first check that fails: tech notes, then labor times, then required user-defined
        /// fields.
        /// </summary>
        string IsValidToComplete()
        {

            var woValidationOptions = SetupDAL.GetWorkOrderValidationOptions();

            if (woValidationOptions.TechNotesRequired)
            {
                if (string.IsNullOrEmpty(WO.TechnicianNotes))
                {
                    return Locale.err_rsn_techNotesReq;
                }
            }
            if (woValidationOptions.ActualLaborTimesRequired)
            {
                // Only the current employee's labor entries that are not deleted are counted.
                var userLabors = WO.Labors.Where(labor => labor.EmployeeId == FMSession.Employee.ID && !labor.IsDeleted);
                var startFinishRequired = userLabors.Where(labor => labor.ActualFinishDateTime == null || labor.ActualStartDateTime == null);

                // Fails when that employee has no labor, or when any entry lacks a start or
                // finish; two entries with one missing its finish time fail.
                if (userLabors.Count() == 0 || startFinishRequired.Count() > 0)
                {
                    return Locale.err_rsn_actualLaborTimesRequired;
                }
            }
            // Each option at index i is matched with the field value at the same index in
            // UserDefinedFields.
            for (int i = 0; i < MobileDefaultOptions.UDFOptions.Count; i++)
            {
                if (MobileDefaultOptions.UDFOptions[i].isRequired && string.IsNullOrWhiteSpace(WO.UserDefinedFields[i]))
                {
                    return Locale.err_rsn_checkReqUDFFields;
                }
            }

            return string.Empty;
        }

        private void PhotoRoll_PhotoTapped(object sender, FMPhotoRoll.PhotoRollEventArgs e)
        {
            var args = e as FMPhotoRoll.PhotoRollEventArgs;
            var att = args.Attachment;
            var photoIndex = args.PhotoIndex;

            // Taps on slots without an attachment are ignored.
            if (att != null)
            {
                ImageTapped(att, photoIndex);
            }
        }

        /// <summary>
        /// A first tap on a photo whose data is not loaded downloads it into the same slot; later
        /// taps offer edit, view or delete.
        /// </summary>
        async void ImageTapped(Attachment attachment, int photoIndex)
        {
            try
            {
                if (attachment.Data == null)
                {
                    var activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
                    AttachmentDAL attachmentDAL = new AttachmentDAL();

                    activityIndicator.ShowActivityIndicatorDialog(Locale.load_download);
                    var response = await attachmentDAL.GetAttachmentData(attachment);
                    activityIndicator.HideActivityIndicatorDialog();

                    if (response == null)
                    {
                        await DisplayAlert(Locale.err_downloadAttachment, Locale.err_unknown, Locale.ok);
                        return;
                    }
                    else if (response.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    else if (response.Success)
                    {
                        // The downloaded attachment is placed at the tapped index.
                        photoRoll.AddPhoto(response.Item, photoIndex);
                    }
                    else
                    {
                        await DisplayAlert(Locale.err_downloadAttachment, response.ErrorMessage, Locale.ok);
                    }
                }
                else
                {
                    var selection = await DisplayActionSheet(Locale.whichToDo, Locale.cancel, null, Locale.edit, Locale.view, Locale.delete);

                    if (selection == Locale.edit)
                    {
                        var page = new ImageAnnotationPage(attachment);
                        // The annotation page reports the edited image through this event, which
                        // puts it back at the same index.
                        page.ImageUpdated += delegate (object sender, ImageUpdatedEventArgs args)
                        {
                            photoRoll.AddPhoto(args.Attachment, photoIndex);
                        };

                        await Navigation.PushAsync(page);
                    }
                    else if (selection == Locale.view)
                    {
                        await Navigation.PushAsync(new AttachmentPage(attachment.ID));
                    }
                    else if (selection == Locale.delete)
                    {
                        // Deletion asks for its own confirmation before anything is removed.
                        DeleteImage(attachment, photoIndex);
                    }
                }
            }
            catch
            {
                await DisplayAlert(Locale.err_err, Locale.err_unknown, Locale.ok);
            }
        }

        /// <summary>
        /// Deletes the attachment after the user confirms, and on success removes it from the photo
        /// roll and updates the count badge.
        /// </summary>
        private async void DeleteImage(Attachment attachment, int photoIndex)
        {
            var attachmentDAL = new AttachmentDAL();
            try
            {
                // The file name is shown in the prompt so the user can see which photo is being
                // deleted.
                bool confirm = await DisplayAlert(Locale.confirm_deletePhoto, attachment.FileName, Locale.yes, Locale.no);
                if (confirm)
                {
                    ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_delete);
                    bool success = await attachmentDAL.DeleteAttachment(attachment);
                    ActivityIndicator.HideActivityIndicatorDialog();

                    if (success)
                    {
                        photoRoll.RemovePhoto(photoIndex);
                        // The badge shows the remaining count and is cleared when it reaches zero
                        // or less, so one photo deleted from one leaves a blank badge.
                        WO.ImageCount -= 1;
                        if (WO.ImageCount > 0)
                        {
                            ImagesBadge.Text = WO.ImageCount.ToString();
                        }
                        else
                        {
                            ImagesBadge.Text = "";
                        }
                    }
                    else
                    {
                        await DisplayAlert(Locale.err_err, Locale.err_deleteAttachment, Locale.ok);
                    }
                }
            }
            catch
            {
                // A thrown error is reported as a connection problem.
                await DisplayAlert(Locale.err_download, Locale.err_rsn_chckConn, Locale.ok);
            }
        }
    }
}
