/*
 * Shows a modal page for reading and changing the technician notes of one record, which may be a
 * work order, PM detail, inspection detail, PM or inspection. Each constructor stores that record
 * and its current notes in OrigText, then builds the form, which reads OrigText and ReadOnly. The
 * user either types a new entry, which is stamped and placed above the old text, or switches into
 * edit mode to rewrite the old text directly; IsEditing decides which of the two editors is live
 * and which text is saved. Save posts a Note through the data-access call that matches the stored
 * record, raises NoteAdded with the notes the server returned, and closes the modal.
 */
using FacilityManager.DAL;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using System;
using FacilityManager.Utils;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Views;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Controls;
using static TALRAREL.Mobile.Utils.Theme;
using FacilityManager.Controls;

namespace FacilityManager.Pages
{
    /// <summary>
    /// Each constructor sets exactly one of the five record fields below, and SaveBtnClicked checks
    /// them in a fixed order to choose the data-access call.
    /// </summary>
    public class UpdateTechNotesPage : talrarelBaseContentPage
    {
        private PMDetail PMDetail = null;
        private InspectionDetail InspDetail = null;
        private WorkOrder WO = null;
        private PM PM = null;
        private Inspection Inspection = null;
        /// <summary>
        /// Notes as they were when the page opened. Edit mode restores them on undo, and a new
        /// entry is placed above them on save.
        /// </summary>
        string OrigText = "";
        talrarelButton SaveButton;
        talrarelButton CancelButton;
        /// <summary>
        /// Tappable label that switches between the edit and undo states. It appears only when the
        /// user has the notes permission and the page is not read-only.
        /// </summary>
        talrarelLabel EditUndoButton;
        Editor ExistingNotes;
        Editor NoteEditor;
        /// <summary>
        /// ReadOnly is fixed by the constructor before the form is built. IsEditing starts false
        /// and changes only in EditUndoBtnClicked.
        /// </summary>
        bool ReadOnly = false;
        bool IsEditing = false;
        /// <summary>
        /// Runs the permission check each time it is read. The form reads it once, when it sets the
        /// edit label's visibility.
        /// </summary>
        private bool CanEditNotes { get { return FMSession.CheckElementPermission("FM_EDITNOTES"); } }

        /// <summary>
        /// Raised after a successful save with the notes the server returned, an ID that is 0
        /// unless the server returned a different record, and a flag that is true when a new entry
        /// was added rather than the old text rewritten.
        /// </summary>
        public event EventHandler<NotesSavedEventArgs> NoteAdded;

        /// <summary>
        /// Builds the whole page: a header bar, two equal-height editor frames, and a button bar.
        /// It also assigns the control fields that the click handlers use later, so it must run
        /// before any handler fires.
        /// </summary>
        private StackLayout GetUpdateNoteForm()
        {
            var TechNoteHeader = new Label
            {
                TextColor = Color.White,
                FontSize = talrarelStyle.Variables.FontSizes.Large,
                Text = Locale.notes,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 5)
            };

            // Top-bar close icon, drawn as a glyph in the Font Awesome font family. Tapping it
            // closes the page without saving.
            var CancelButtonTopBar = new Label
            {
                Text = "\uF00D",
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                TextColor = Color.White,
                FontSize = 24,
                GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            // Uses the parameterless CancelBtnClicked overload, because a Command
                            // calls an Action with no arguments.
                            Command = new Command(CancelBtnClicked)
                        }
                    },
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 5)
            };
            var HeaderLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { CancelButtonTopBar, TechNoteHeader },
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.BarBackground)
            };

            EditUndoButton = new talrarelLabel
            {
                IsVisible = CanEditNotes && !ReadOnly,
                FontSize = 14,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = IconSet.fa_PencilSquare.GetDescription().ToString() + " " + Locale.edit,
                Margin = 0,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                HorizontalTextAlignment = TextAlignment.End,
                GestureRecognizers = { new TapGestureRecognizer { Command = new Command(EditUndoBtnClicked) } }
            };

            // Holds the existing notes. It starts read-only with the screen background so it looks
            // locked, and EditUndoBtnClicked changes both settings.
            ExistingNotes = new Editor
            {
                FontSize = talrarelStyle.Variables.FontSizes.Small,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Text = OrigText,
                IsReadOnly = true,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.ScreenBackground)
            };

            var EditFrame = new talrarelFrame
            {
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.White,
                Padding = 16,
                Margin = 0,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children = { EditUndoButton, ExistingNotes }
                }
            };   

            // Editor for a new entry. On a read-only page it is locked and given the screen
            // background, like the locked existing-notes editor.
            NoteEditor = new Editor
            {
                FontSize = talrarelStyle.Variables.FontSizes.Small,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Placeholder = Locale.addNote,
                IsReadOnly = ReadOnly
            };

            if (ReadOnly)
            {
                NoteEditor.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.ScreenBackground);                
            }

            var EditorFrame = new talrarelFrame
            {
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.White,
                Padding = 16,
                Margin = 0,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                Content= new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children = {
                        new Label { Text = Locale.addNote },
                        NoteEditor
                    }
                }

            };

            
            // Two Star rows share the height equally, so the new-entry frame (row 0, on top) and
            // the existing-notes frame (row 1) each take half of the space left between the header
            // and the buttons.
            var Editors = new Grid
            {
                Margin = 0,
                Padding = 0,
                RowDefinitions =
                {
                    new RowDefinition{ Height=GridLength.Star},
                    new RowDefinition { Height=GridLength.Star }
                },
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Editors.Children.Add(EditorFrame, 0, 0);
            Editors.Children.Add(EditFrame, 0, 1);

            SaveButton = new talrarelButton
            {
                IsPrimary = true,
                Text = Locale.save,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily()
            };
            // The bottom Cancel button is wired through its Clicked event, so it uses the (sender,
            // EventArgs) overload. The top-bar icon goes through a Command instead.
            SaveButton.Clicked += new EventHandler(SaveBtnClicked);

            CancelButton = new talrarelButton
            {
                IsPrimary = true,
                Text = Locale.cancel,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily()
            };
            CancelButton.Clicked += new EventHandler(CancelBtnClicked);

            var btnLayout = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width=GridLength.Star },
                    new ColumnDefinition { Width=GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height=GridLength.Auto }
                },
                Margin = new Thickness(40, 0),
                ColumnSpacing = 20
            };

            // A read-only page shows only Cancel, in the right-hand column, so it keeps the place
            // Save has on an editable page. An editable page shows Cancel on the left and Save on
            // the right.
            if (ReadOnly)
            {
                btnLayout.Children.Add(CancelButton, 1, 0);
            }
            else
            {
                btnLayout.Children.Add(CancelButton, 0, 0);
                btnLayout.Children.Add(SaveButton, 1, 0);
            }

            var BtnFrame = new talrarelFrame
            {
                VerticalOptions = LayoutOptions.End,
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                Content = btnLayout
            };

            var _stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { HeaderLayout, Editors, BtnFrame }
            };
            return _stackLayout;
        }

        /// <summary>
        /// This constructor never sets ReadOnly, so a work order's notes always open as editable. A
        /// null work order fails here with a NullReferenceException.
        /// </summary>
        public UpdateTechNotesPage(WorkOrder wo) : base(0, "", "")
        {
            OrigText = wo.TechnicianNotes;
            WO = wo;
            Padding = 0;

            // Keeps the page content out of the iOS status bar and notch areas, since Padding is
            // set to 0 just above.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            // The form is built last because GetUpdateNoteForm reads OrigText and ReadOnly, which
            // must already hold this record's values.
            this.Content = GetUpdateNoteForm();
        }

        public UpdateTechNotesPage(PMDetail detail, bool readOnly = false) : base(0, "", "")
        {
            OrigText = detail.Notes;
            PMDetail = detail;
            Padding = 0;
            ReadOnly = readOnly;

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            this.Content = GetUpdateNoteForm();
        }

        public UpdateTechNotesPage(InspectionDetail detail, bool readOnly = false) : base(0, "", "")
        {
            OrigText = detail.Notes;
            InspDetail = detail;
            Padding = 0;
            ReadOnly = readOnly;

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            this.Content = GetUpdateNoteForm();
        }
        public UpdateTechNotesPage(PM pm, bool readOnly = false) : base(0, "", "")
        {
            OrigText = pm.TechnicianNotes;
            PM = pm;
            Padding = 0;
            ReadOnly = readOnly;

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            this.Content = GetUpdateNoteForm();
        }
        public UpdateTechNotesPage(Inspection insp, bool readOnly = false) : base(0, "", "")
        {
            OrigText = insp.TechnicianNotes;
            Inspection = insp;
            Padding = 0;
            ReadOnly = readOnly;

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            this.Content = GetUpdateNoteForm();
        }

        /// <summary>
        /// Handler for the Command on the top-bar icon. It closes the modal without saving and does
        /// not raise NoteAdded.
        /// </summary>
        async void CancelBtnClicked()
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Switches between adding a new entry and rewriting the existing text. Only one of the two
        /// editors is writable at a time, so the save logic always knows which text to send.
        /// </summary>
        void EditUndoBtnClicked()
        {
            // Undo: puts back OrigText, discarding any rewrite, and unlocks the new-entry editor.
            if(IsEditing)
            {
                EditUndoButton.Text = IconSet.fa_PencilSquare.GetDescription().ToString() + " " + Locale.edit;
                ExistingNotes.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.ScreenBackground);
                ExistingNotes.IsReadOnly = true;
                ExistingNotes.Text = OrigText;
                NoteEditor.BackgroundColor = Color.Transparent;
                NoteEditor.IsReadOnly = false;
            }
            else
            {
                // Entering edit mode clears and locks the new-entry editor, so its text cannot
                // also be saved, and unlocks the existing notes.
                EditUndoButton.Text = IconSet.fa_Undo.GetDescription().ToString() + " " + Locale.undo;
                NoteEditor.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.ScreenBackground);
                NoteEditor.IsReadOnly = true;
                NoteEditor.Text = "";
                ExistingNotes.BackgroundColor = Color.Transparent;
                ExistingNotes.IsReadOnly = false;
            }
            IsEditing = !IsEditing;
        }

        /// <summary>
        /// Handler for the bottom Cancel button. It behaves the same as the top-bar icon.
        /// </summary>
        async void CancelBtnClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Builds a Note from whichever editor is active, sends it through the data-access call for
        /// the stored record, and handles three outcomes: session expired, success, or error.
        /// </summary>
        async void SaveBtnClicked(object sender, EventArgs e)
        {
            // In append mode an empty new entry saves nothing. In edit mode the check is skipped,
            // so the whole existing text is sent even if it is unchanged or empty.
            if (!IsEditing && string.IsNullOrEmpty(NoteEditor.Text)) return;
            try
            {
                // Disabled while the request is in progress so that repeated taps do not send
                // duplicate saves. The finally block turns it back on.
                SaveButton.IsEnabled = false;
                Note note = new Note();
                if(IsEditing)
                {
                    // Edit mode replaces the stored notes with the rewritten text as it is, with
                    // no stamp added.
                    note.Notes = ExistingNotes.Text;
                }
                else
                {
                    string newNote = NoteEditor.Text.Trim();
                    // The new entry gets a header with the employee's full name and the local time
                    // in MM/dd/yyyy hh:mm tt format on its own line, followed by the trimmed text.
                    string noteText = $"[{FMSession.Employee.FullName} {DateTime.Now.ToString("MM/dd/yyyy hh:mm tt")}]\n{newNote}";
                    // Older notes go below the new entry after a blank line, so the newest entry
                    // is first. A null or whitespace-only OrigText adds nothing.
                    if (!string.IsNullOrWhiteSpace(OrigText))
                    {
                        noteText += $"\n\n{OrigText}";
                    }
                    note.Notes = noteText;
                }
                
                if (WO != null)
                {
                    WorkOrderDAL dao = new WorkOrderDAL();
                    DALResponse<WorkOrder> response = await dao.SaveTechnicianNotes(WO.ID, note);

                    // When the session has expired, the user is told and taken back to the root
                    // page. NoteAdded is not raised and the note is not resent.
                    if (response.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    else if (response.Item != null)
                    {
                        // The returned ID is passed on only when it differs from the one sent. For
                        // example, if the server returns ID 57 for work order 42, the event
                        // carries 57; if it returns 42, the event carries 0.
                        long newWOId = response.Item.ID != WO.ID ? response.Item.ID : 0;
                        // The event carries the notes returned by the server, not the local text,
                        // so listeners see what was actually stored.
                        NoteAdded?.Invoke(this, new NotesSavedEventArgs(response.Item.TechnicianNotes, newWOId, !IsEditing));
                        await Navigation.PopModalAsync();
                    }
                    else
                        throw new Exception(response.ErrorMessage);
                }
                else if (PMDetail != null)
                {
                    PMDAL dao = new PMDAL();
                    DALResponse<PMDetail> response = await dao.SavePMDetailNote(PMDetail.ID, note);

                    if (response.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    else if (response.Item != null)
                    {
                        // The same ID comparison as for work orders, applied to the PM detail's
                        // ID.
                        long newWOId = response.Item.ID != PMDetail.ID ? response.Item.ID : 0;
                        NoteAdded?.Invoke(this, new NotesSavedEventArgs(response.Item.Notes, newWOId, !IsEditing));
                        await Navigation.PopModalAsync();
                    }
                    else
                        throw new Exception(response.ErrorMessage);
                }
                else if (InspDetail != null)
                {
                    InspectionDAL dao = new InspectionDAL();
                    DALResponse<InspectionDetail> response = await dao.SaveInspectionDetailNote(InspDetail.ID, note);

                    if (response.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    else if (response.Item != null)
                    {
                        long newWOId = response.Item.ID != InspDetail.ID ? response.Item.ID : 0;
                        NoteAdded?.Invoke(this, new NotesSavedEventArgs(response.Item.Notes, newWOId, !IsEditing));
                        await Navigation.PopModalAsync();
                    }
                    else
                        throw new Exception(response.ErrorMessage);
                }
                else if (PM != null)
                {
                    PMDAL dao = new PMDAL();
                    DALResponse<PM> response = await dao.SavePMTechNotes(PM.ID, note);

                    if (response.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    else if (response.Item != null)
                    {
                        // PM saves always report ID 0 in the event.
                        NoteAdded?.Invoke(this, new NotesSavedEventArgs(response.Item.TechnicianNotes, 0, !IsEditing));
                        await Navigation.PopModalAsync();
                    }
                    else
                        throw new Exception(response.ErrorMessage);
                }
                else if (Inspection != null)
                {
                    InspectionDAL dao = new InspectionDAL();
                    DALResponse<Inspection> response = await dao.SaveInspectionTechNotes(Inspection.ID, note);

                    if (response.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    else if (response.Item != null)
                    {
                        // Inspection saves always report ID 0, as PM saves do.
                        NoteAdded?.Invoke(this, new NotesSavedEventArgs(response.Item.TechnicianNotes, 0, !IsEditing));
                        await Navigation.PopModalAsync();
                    }
                    else
                        throw new Exception(response.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an error message the server returned in place of an item,
                // is shown in an alert and the page stays open so the user can try again.
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
            finally
            {
                // This runs on every path, including the session-expired return and after the page
                // has been closed.
                SaveButton.IsEnabled = true;
            }
        }
    }
}
