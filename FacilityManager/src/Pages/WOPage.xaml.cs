/*
 * Builds part of a work-order page and handles its actions. GetCompletionFrame lays out a panel of
 * attachment, notes and image icons with count badges and a photo strip, and stores those controls
 * in fields that later handlers update. BuildMaterialsItemFrame makes a bound three-column row for
 * a material item. The action methods push activity, note, attachment and photo pages, and child
 * pages report back through events (OnDidActivity, NoteAdded). Those events update WO and the
 * badges, or raise WOUpdated and pop back. Photo capture flows from ImagesBtnClicked through
 * permission checks into SaveImageAsync, once per image, which bumps WO.ImageCount, the badge and
 * the photo roll.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FacilityManager.Controls;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.IO;
using Locale = FacilityManager.LocalizationResources.Locale;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;

namespace FacilityManager.Pages {
    public partial class WOPage : talrarelBaseContentPage {

        /// <summary>
        /// Returns a bordered frame with a title frame above an open frame that holds the label,
        /// the icon grid and the photo roll. Each call creates and assigns the six badge and
        /// hit-box fields plus photoRoll, replacing earlier references, so handlers always update
        /// the controls from the latest build. Badge texts and hit-box enablement are read from WO
        /// and IsOnHold only at build time.
        /// </summary>
        private talrarelFrame GetCompletionFrame () {
            talrarelLabel headerLabel = new talrarelLabel () {
                TextColor = Color.FromHex (talrarelStyle.Variables.Colors.SecondaryText),
                FontSize = talrarelStyle.Variables.FontSizes.Large,
                Text = FacilityManager.LocalizationResources.Locale.attachmentsNotesImages
            };
            talrarelFrame titleFrame = new talrarelFrame () {
                Margin = 0,
                Padding = 16,
                BorderThickness = 1,
                BorderColor = Color.FromHex (talrarelStyle.Variables.Colors.Divider),
                Content = new talrarelStackLayout () {
                    Padding = 0,
                    Margin = 0,
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    Children = { headerLabel }
                }
            };

            // Left without content here; its stack of label, icon grid and photo roll is assigned
            // once the photo roll is filled.
            talrarelFrame openFrame = new talrarelFrame () {
                Padding = 16,
                Margin = 0,
                BorderThickness = 1,
                BorderColor = Color.FromHex (talrarelStyle.Variables.Colors.Divider)
            };

            talrarelLabel lblAttachments = new talrarelLabel () {
                TextColor = Color.FromHex (talrarelStyle.Variables.Colors.BaseText),
                FontSize = talrarelStyle.Variables.FontSizes.Small,
                Text = FacilityManager.LocalizationResources.Locale.viewAllAttachments
            };         
            // RotationY of 180 mirrors the glyph horizontally around its vertical axis.
            talrarelLabel lblArrow = new talrarelLabel () {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                RotationY = 180,
                Text = "\uF0C6",
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                FontSize = 36,
                TextColor = Color.FromHex (talrarelStyle.Variables.Colors.Info)
            }; 

            // The badge stays blank unless the count is positive; for example a count of 3 shows
            // "3" and a count of 0 shows "". Formatting with "{0}" passes the chosen string
            // through unchanged.
            AttachmentsBadge = new talrarelBadge (includeDropShadow : true) {
                VerticalOptions     = LayoutOptions.Start,
                HorizontalOptions   = LayoutOptions.End,
                TextColor           = Color.White,
                BoxColor            = Color.FromHex (talrarelStyle.Variables.Colors.Danger),
                BoxBorderThickness  = 0,
                CornerRadius        = 6,
                Opacity             = 1,
                Text                = string.Format("{0}", WO.AttachmentCount > 0 ? WO.AttachmentCount.ToString() : "")
            };
            // AttachmentsHitBox
            AttachmentsHitBox = new ContentView () {
                Margin = 0,
                Padding = 0,
                IsEnabled = !IsOnHold,
                GestureRecognizers = {
                    new TapGestureRecognizer () {
                        // Tapping opens the attachment list. The hit box is disabled when the work
                        // order was on hold at build time, so taps there do nothing.
                        Command = new Command (AttachmentsBtnClicked)
                    }
                }
            };
            // Five columns: the two outer star columns split the leftover width equally, which
            // centres the three auto-sized icon columns (1 to 3) between them.
            Grid grdAttachments = new Grid ();
            grdAttachments.ColumnDefinitions.Add (new ColumnDefinition () { Width = GridLength.Star });
            grdAttachments.ColumnDefinitions.Add (new ColumnDefinition () { Width = GridLength.Auto });
            grdAttachments.ColumnDefinitions.Add (new ColumnDefinition () { Width = GridLength.Auto });
            grdAttachments.ColumnDefinitions.Add (new ColumnDefinition () { Width = GridLength.Auto });
            grdAttachments.ColumnDefinitions.Add (new ColumnDefinition () { Width = GridLength.Star });
            grdAttachments.RowDefinitions.Add (new RowDefinition () { Height = GridLength.Star });
            grdAttachments.ColumnSpacing = 15;
            // Each icon column stacks its icon, badge and hit box in the same cell. Later children
            // draw on top, so adding the hit box last lets it cover the icon and badge and receive
            // the tap.
            grdAttachments.Children.Add (lblArrow, 1, 0);
            grdAttachments.Children.Add (AttachmentsBadge, 1, 0);
            grdAttachments.Children.Add (AttachmentsHitBox, 1, 0);

            talrarelLabel lblNotes = new talrarelLabel () {
                Text                = "\uF044",
                FontFamily          = FontAwesomeUtil.GetFAPlatformFontFamily(),
                HorizontalOptions   = LayoutOptions.Center,
                VerticalOptions     = LayoutOptions.Center,
                FontSize            = 36,
                TextColor           = Color.FromHex (talrarelStyle.Variables.Colors.Info)
            };     

           // Uses the same blank-when-not-positive rule as the other badges. HandleTechNotesAdded
           // later rewrites this text.
           NotesBadge = new talrarelBadge (includeDropShadow : true) {
                VerticalOptions     = LayoutOptions.Start,
                HorizontalOptions   = LayoutOptions.End,
                TextColor           = Color.White,
                BoxColor            = Color.FromHex (talrarelStyle.Variables.Colors.Danger),
                BoxBorderThickness  = 0,
                CornerRadius        = 6,
                Opacity             = 1,
                Text                = WO.TechnicianNotesCount > 0 ? WO.TechnicianNotesCount.ToString() : ""
            };
            // NotesHitBox
            NotesHitBox = new ContentView () {
                Margin = 0,
                Padding = 0,
                IsEnabled = !IsOnHold,
                GestureRecognizers = {
                    new TapGestureRecognizer () {
                        // Opens the technician notes page modally; the hit box is disabled for
                        // on-hold work orders, as with attachments.
                        Command = new Command (TechNotesBtnClicked)
                    }
                }
            };

            talrarelLabel lblImages = new talrarelLabel () {
                Text                = "\uF03E",
                FontFamily          = FontAwesomeUtil.GetFAPlatformFontFamily(),
                HorizontalOptions   = LayoutOptions.Center,
                VerticalOptions     = LayoutOptions.Center,
                FontSize            = 36,
                TextColor           = Color.FromHex (talrarelStyle.Variables.Colors.Info)
            };
           
           // SaveImageAsync rewrites this text after each saved photo.
           ImagesBadge = new talrarelBadge (includeDropShadow : true) {
                VerticalOptions     = LayoutOptions.Start,
                HorizontalOptions   = LayoutOptions.End,
                TextColor           = Color.White,
                BoxColor            = Color.FromHex (talrarelStyle.Variables.Colors.Danger),
                BoxBorderThickness  = 0,
                CornerRadius        = 6,
                Opacity             = 1,
                Text                = string.Format("{0}", WO.ImageCount > 0 ? WO.ImageCount.ToString() : "")
            };
            // ImagesHitBox
            ImagesHitBox = new ContentView () {
                Margin = 0,
                Padding = 0,
                IsEnabled = !IsOnHold,
                GestureRecognizers = {
                    new TapGestureRecognizer () {
                        // Starts the camera or gallery flow; disabled for on-hold work orders like
                        // the other hit boxes.
                        Command = new Command (ImagesBtnClicked)
                    }
                }
            };

            grdAttachments.Children.Add (lblNotes, 2, 0);
            grdAttachments.Children.Add (NotesBadge, 2, 0);
            grdAttachments.Children.Add (NotesHitBox, 2, 0);
            grdAttachments.Children.Add (lblImages, 3, 0);
            grdAttachments.Children.Add (ImagesBadge, 3, 0);
            grdAttachments.Children.Add (ImagesHitBox, 3, 0);

            // A fresh roll is made on every build, so existing photos are loaded again from
            // storage below.
            photoRoll = new FMPhotoRoll ();
            photoRoll.PhotoTapped += PhotoRoll_PhotoTapped;

            // Stored attachments are only queried when WO.ImageCount is positive; with a count of
            // zero the roll starts empty.
            if(WO.ImageCount > 0)
            {
                var data = new AttachmentDAL ();
                var attachmentList = data.GetAttachments (PointerTypeEnum.WorkOrder, WO.ID).ToList ();

                // Keeps only attachments whose file name DataFormat classifies as an image; every
                // other attachment type is dropped from the roll.
                var imagesOnly = attachmentList.Where (x => {
                    AttachmentTypeEnum type = DataFormat.GetAttachmentTypeFromFilename (x.FileName);
                    return type == AttachmentTypeEnum.Image;
                }).ToList ();
                photoRoll.AddPhotos (imagesOnly);

            }

            // The vertical order puts the caption first, then the icon row, then the photo strip.
            openFrame.Content = new talrarelStackLayout () {
                Padding = 0,
                Margin = 0,
                Orientation = StackOrientation.Vertical,
                Children = {
                    lblAttachments,
                    grdAttachments,
                    photoRoll
                }
            };

            return new talrarelFrame () {
                Padding = 0,
                BackgroundColor = Color.FromHex (talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex (talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = new talrarelStackLayout () {
                    Margin = 0,
                    Padding = 0,
                    Spacing = 0,
                    Children = {
                        titleFrame,
                        openFrame
                    }
                }
            };
        }
        /// <summary>
        /// Builds a 2x3 grid with header labels in row 0 and bound values in row 1, one column each
        /// for description, quantity and price. No BindingContext is set here, so the values come
        /// from whatever context the frame inherits or is given by its user.
        /// </summary>
        talrarelFrame BuildMaterialsItemFrame () {
            var pnlItem = new Grid () {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                    new RowDefinition () {
                        Height = GridLength.Auto
                    },
                    new RowDefinition () {
                        Height = GridLength.Auto
                    }
                },
                ColumnDefinitions = {
                    new ColumnDefinition () {
                        Width = GridLength.Star
                    },
                    new ColumnDefinition () {
                        Width = GridLength.Star
                    },
                    new ColumnDefinition () {
                        Width = GridLength.Star
                    }
                },
                RowSpacing = 0
            };

            var descHeader = new talrarelLabel () {
                LabelType = LabelTypes.SectionTitle,
                Text = Locale.itemDesc,
            };
            var descValue = new talrarelLabel () {
                LabelType = LabelTypes.SectionTitle,
                TextColor = Color.FromHex (talrarelStyle.Variables.Colors.BaseText)
            };
            // Binds by property name, so the bound object must expose ItemDescription; a missing
            // property leaves the label empty without an exception.
            descValue.SetBinding (talrarelLabel.TextProperty, "ItemDescription");
            pnlItem.Children.Add (descHeader, 0, 0);
            pnlItem.Children.Add (descValue, 0, 1);
            var qtyHeader = new talrarelLabel () {
                LabelType = LabelTypes.SectionTitle,
                Text = Locale.qty
            };
            var qtyValue = new talrarelLabel () {
                LabelType = LabelTypes.SectionTitle,
                TextColor = Color.FromHex (talrarelStyle.Variables.Colors.BaseText)
            };
            qtyValue.SetBinding (talrarelLabel.TextProperty, "Quantity");
            pnlItem.Children.Add (qtyHeader, 1, 0);
            pnlItem.Children.Add (qtyValue, 1, 1);
            var priceHeader = new talrarelLabel () {
                Text = Locale.price,
                LabelType = LabelTypes.SectionTitle
            };
            var priceValue = new talrarelLabel () {
                LabelType = LabelTypes.SectionTitle,
                TextColor = Color.FromHex (talrarelStyle.Variables.Colors.BaseText)
            };                        
            // C2 formats as currency with two decimals in the current culture, for example 12.5
            // shows as "$12.50" under en-US.
            priceValue.SetBinding (talrarelLabel.TextProperty, "UnitPrice",stringFormat:"{0:C2}");
            pnlItem.Children.Add (priceHeader, 2, 0);
            pnlItem.Children.Add (priceValue, 2, 1);
            return new talrarelFrame () {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex (talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = pnlItem
            };
        }

        /// <summary>
        /// Opens the activity page in reassign mode; HandleDidActivity handles its completion and
        /// pops back.
        /// </summary>
        async void RequestReassignment () {
            WOActivityPage reassignPage = new WOActivityPage (WOId, Locale.reassign);
            reassignPage.OnDidActivity += HandleDidActivity;
            await Navigation.PushAsync (reassignPage);
        }
        /// <summary>
        /// Same pattern as reassignment, with the hold activity title.
        /// </summary>
        async void PutOnHold () {
            WOActivityPage holdPage = new WOActivityPage (WOId, Locale.setHold);
            holdPage.OnDidActivity += HandleDidActivity;
            await Navigation.PushAsync (holdPage);
        }
        /// <summary>
        /// A WOId of zero or less is a work order that exists only on the device, so it is deleted
        /// locally and the page closes. Otherwise cancellation goes through the activity page like
        /// hold and reassign.
        /// </summary>
        async void CancelWO () {
            if (WOId <= 0) {
                //Brand new WO, delete this off of the device.
                DAL.Delete<WorkOrder> (WOId);
                // Closes the punch clock opened for this page so no open labor entry outlives the
                // discarded work order.
                if (PunchClockMode && NewLabor != null) {
                    SetupDAL.SetClockClosed (NewLabor);
                }
                // Listeners receive this page's WO object even though its record was just deleted.
                WOUpdated?.Invoke (this, new WOUpdatedEventArgs (WO));
                await Navigation.PopAsync ();
            } else {
                WOActivityPage cancelPage = new WOActivityPage (WOId, Locale.cancelWO);
                cancelPage.OnDidActivity += HandleDidActivity;
                await Navigation.PushAsync (cancelPage);
            }
        }
        /// <summary>
        /// Asks for confirmation first. On yes, closes any punch clock, then removes the work order
        /// and its related data through FullDelete.
        /// </summary>
        async void RemoveWO () {
            bool yes = await DisplayAlert (Locale.confirm, Locale.confirm_discardChanges, Locale.yes, Locale.cancel);
            if (yes) {
                if (PunchClockMode && NewLabor != null) {
                    SetupDAL.SetClockClosed (NewLabor);
                }
                //Pull this Work Order off of the device.
                var didDelete = DAL.FullDelete (WOId);
                // FullDelete returns a count; only a positive count is treated as success. Zero
                // keeps the page open and shows the delete error.
                if (didDelete > 0) {
                    WOUpdated?.Invoke (this, new WOUpdatedEventArgs (WO));
                    await Navigation.PopAsync ();
                } else {
                    await DisplayAlert (Locale.err_err, Locale.err_deleteWO, Locale.ok);
                }
            }
        }

        async void UpdateNotes () {
            // Passes the current problem description as starting text and the problem-description
            // title for the editor.
            UpdateNotePage notesPage = new UpdateNotePage (WO.ID, WO.ProblemDescription, Locale.problemDesc);
            notesPage.NoteAdded += HandleNotesUpdated;
            await Navigation.PushAsync (notesPage);
        }

        /// <summary>
        /// Runs when the note page saves. The in-memory WO takes the new text before the save, so
        /// it keeps the text whether or not the save reports an error. InitPage then rebuilds the
        /// page in both cases.
        /// </summary>
        async void HandleNotesUpdated (object sender, NotesSavedEventArgs e) {
            if (e != null) {
                WO.ProblemDescription = e.Notes;
                DALResponse<WorkOrder> resultsWO = DAL.SaveProblemDescription(WO.ID, e.Notes);
                if(!String.IsNullOrWhiteSpace(resultsWO.ErrorMessage))
                {
                    await DisplayAlert(Locale.err_err, resultsWO.ErrorMessage, Locale.ok);
                }

                InitPage (null);
            }
        }

        async void TechNotesBtnClicked()
        {
            // Pushed modally, so it returns via its own dismissal rather than this page's
            // navigation stack.
            UpdateTechNotesPage notesPage = new UpdateTechNotesPage (WO);
            notesPage.NoteAdded += HandleTechNotesAdded;
            await Navigation.PushModalAsync (notesPage);
        }
        /// <summary>
        /// Stores the returned notes and raises the count only when e.Added is true. Because the
        /// badge is set to the raw count, a count of 0 shows "0" here, whereas a fresh build would
        /// show a blank badge.
        /// </summary>
        void HandleTechNotesAdded(object sender, NotesSavedEventArgs e)
        {
            if (e != null) {
                WO.TechnicianNotes = e.Notes;
                if (e.Added)
                {
                    WO.TechnicianNotesCount = WO.TechnicianNotesCount + 1;
                }
                NotesBadge.Text = WO.TechnicianNotesCount.ToString();
            }
        }

        /// <summary>
        /// Called when an activity page (reassign, hold, cancel) finishes. A null argument is
        /// ignored and the page stays open.
        /// </summary>
        async void HandleDidActivity (object sender, WOUpdatedEventArgs e) {
            if (e == null) { return; }

            // In punch-clock mode, the clock opened for this page is closed first. Then the
            // returned work order's labors are checked for one that records that same clock.
            if (PunchClockMode && NewLabor != null) {
                SetupDAL.SetClockClosed (NewLabor);

                // A labor counts as matching when its start lies within one second of NewLabor's
                // start. For example, 10:00:00.4 and 10:00:00.9 differ by 0.5 s and match, while a
                // gap of 1.2 s does not. Labors without a start time never match.
                var wasClockOpened = e.WO.Labors.Any(l => {
                    if (l.ActualStartDateTime.HasValue) 
                    {
                        var timeDiff = (l.ActualStartDateTime.Value).Subtract(NewLabor.ActualStartDateTime.Value);
                        return Math.Abs(timeDiff.TotalSeconds) < 1;
                    }
                    return false;
                });
                
                if (wasClockOpened)
                {
                    DisplayToast(Locale.openClockClosed, ToastType.Information, Locale.attention);
                }
            }

            // Raises the update with this page's WO rather than e.WO, then leaves the page.
            WOUpdated?.Invoke (this, new WOUpdatedEventArgs (WO));
            await Navigation.PopAsync ();
        }

        /// <summary>
        /// Opens the attachment list for this work order by ID; the badge is not refreshed on
        /// return.
        /// </summary>
        async void AttachmentsBtnClicked () {
            // Navigate to the attachments page
            await Navigation.PushAsync (new AttachmentListPage (WOId));
        }

        /// <summary>
        /// Lets the user pick camera or gallery, checks the matching permission, gets one or more
        /// images, and saves each through SaveImageAsync behind a progress dialog. Any exception,
        /// including a failed save, lands in the catch block.
        /// </summary>
        async void ImagesBtnClicked()
        {
            FileStream reader = null;

            try {

                var cameraProvider = DependencyService.Get<IFMCameraProvider> (DependencyFetchTarget.GlobalInstance);
                
                FacilityManager.Interfaces.FMCameraResult newPhoto = null;

                // The action sheet returns the tapped button's text. Cancel or dismissal matches
                // neither option, so newPhoto stays null and nothing is saved.
                var choice = await DisplayActionSheet(Locale.photos, Locale.cancel, null, new string[]{Locale.addFromCamera, Locale.addFromGallery});
                if (Locale.addFromCamera.Equals(choice))
                {
                    // Camera
                    var hasCameraPermission = DependencyService.Get<IPermissions> (DependencyFetchTarget.GlobalInstance).CheckPermissionStatus (FMPermissionsEnum.Camera);
                    // When the camera permission is missing it is requested once; a refusal shows
                    // the no-permission alert and ends the flow.
                    if (!hasCameraPermission)
                    {
                        var results = await DependencyService.Get<IPermissions> (DependencyFetchTarget.GlobalInstance).RequestPermissionsAsync (FMPermissionsEnum.Camera);
                        if (!results)
                        {
                            await DisplayAlert (Locale.err_err, Locale.err_rsn_noPerm , Locale.ok);
                            return;
                        }
                    }

                    var hasLocationPermission = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                    // Location is only requested when its status is Unknown, and the result is not
                    // checked, so the picture is taken whether or not location is granted.
                    if (hasLocationPermission == PermissionStatus.Unknown)
                    {
                        await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    }

                    newPhoto = await cameraProvider.TakePicture();
                }
                else if (Locale.addFromGallery.Equals(choice)) 
                {
                    // Gallery
                    var hasStoragePermission = DependencyService.Get<IPermissions> (DependencyFetchTarget.GlobalInstance).CheckPermissionStatus (FMPermissionsEnum.Storage);
                    // The gallery path mirrors the camera path with the storage permission; a
                    // refused request ends the flow after an alert.
                    if (!hasStoragePermission)
                    {
                        var shouldProvideRationale = await DependencyService.Get<IPermissions> (DependencyFetchTarget.GlobalInstance).RequestPermissionsAsync (FMPermissionsEnum.Storage);
                        if (!shouldProvideRationale)
                        {
                            await DisplayAlert (Locale.err_err, Locale.err_rsn_noPerm , Locale.ok);
                            return;
                        }
                    }
                    newPhoto = await new FMGallery().ChoosePhoto();
                }

                if (newPhoto != null) {
                    ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
                    // A single result carries base64 data directly. A multiple result carries file
                    // paths that the camera provider converts to base64 one at a time.
                    if(!newPhoto.IsMultiple)
                    {
                        // SaveImageAsync returns false only when a login is required, after it has
                        // already navigated to the root page. The flow stops without further
                        // alerts.
                        if(!await SaveImageAsync(newPhoto.base64data)) { 
                            ActivityIndicator.HideActivityIndicatorDialog();
                            return;
                        }

                    } else {
                        if(newPhoto.FilePaths != null && newPhoto.FilePaths.Count > 0)
                        {
                            // Images are saved in order, and the loop stops at the first one that
                            // needs a login. Images saved before it stay saved and counted.
                            foreach (var filePath in newPhoto.FilePaths)
                            {
                                if(!await SaveImageAsync(cameraProvider.GetFileBase64String(filePath))) {
                                    ActivityIndicator.HideActivityIndicatorDialog();
                                    return;
                                }
                            }
                        } else {
                            // A multiple result with no paths just closes the progress dialog.
                            ActivityIndicator.HideActivityIndicatorDialog();
                            return;
                        }
                    }
                    ActivityIndicator.HideActivityIndicatorDialog();
                }

            } catch (Exception ex) {
                // Failed saves throw from SaveImageAsync and end up here, so the dialog is closed
                // and the error message is shown. Images saved earlier in the batch remain.
                ActivityIndicator.HideActivityIndicatorDialog();
                await DisplayAlert (Locale.err_err, ex.Message, Locale.ok);
            } finally {
                if (reader != null) { reader.Close (); }
            }
        }

        /// <summary>
        /// Builds a work-order attachment with a fresh ID and a unique photo_&lt;guid&gt;.jpg name,
        /// then saves it. There are three outcomes: login required returns false after navigating
        /// to root; success with an item updates the count, badge and roll and returns true;
        /// anything else throws with the DAL's error message for the caller to show.
        /// </summary>
        async Task<bool> SaveImageAsync(string imageBase64Data)
        {
            var attachDAL = new AttachmentDAL ();
            var newAttachment = new FacilityManager.Models.Attachment () {
                ID = attachDAL.GetNewAttachmentID (),
                ObjectType = PointerTypeEnum.WorkOrder,
                ObjectId = WO.ID,
                FileName = string.Format ("photo_{0}.jpg", Guid.NewGuid ().ToString ()),
                Data = imageBase64Data
            };

            var results = await attachDAL.SaveAttachment (newAttachment);
            if (results.AuthenticationRequired) 
            {
                // The progress dialog must close before the alert and navigation, because the
                // caller returns without closing it on a false result.
                ActivityIndicator.HideActivityIndicatorDialog();
                await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                await Navigation.PopToRootAsync();
                return false;
            }

            if(results.Success && results.Item != null)
            {
                // The count is incremented locally rather than re-read, so the badge stays in step
                // with each photo saved on this page; for example, 2 becomes 3 and the badge shows
                // "3".
                WO.ImageCount = WO.ImageCount + 1;
                ImagesBadge.Text = WO.ImageCount.ToString();
                photoRoll.AddPhoto(results.Item, -1);
            }
            else 
            {
                throw new Exception(results.ErrorMessage);
            }
            return true;
        }
    }
}
