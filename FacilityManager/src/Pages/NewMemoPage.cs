/*
 * Shows a form for writing a new memo against a work order, or for viewing an existing one
 * read-only. The constructor loads the work order and either finds the memo by ID in its Memos
 * list or starts a new one linked by ObjectRef. It then builds the date, time, memo-type and notes
 * fields. Save and delete both write the shared Memo through the work-order DAL, raise MemoSaved
 * and pop the page. When memoId is positive every input is disabled, and the toolbar items and the
 * Save/Cancel bar are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FacilityManager.DAL;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace FacilityManager.Pages
{
    public class NewMemoPage : TALRAREL.Mobile.Views.talrarelBaseContentPage
    {
        WorkOrderDAL dal;

        /// <summary>
        /// Created on first access and then reused for the life of the page, so GetWorkOrder,
        /// SaveMemo and DeleteMemo all go through one instance.
        /// </summary>
        WorkOrderDAL DAL
        {
            get
            {
                if (dal == null)
                    dal = new WorkOrderDAL();

                return dal;
            }
        }

        SetupDAL setupDal;
        /// <summary>
        /// Lazily created like DAL and used only to load the memo-type list in the constructor.
        /// </summary>
        SetupDAL SetupDAL
        {
            get
            {
                if (setupDal == null)
                    setupDal = new SetupDAL();

                return setupDal;
            }
        }

        Theme.talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// Caches Theme.talrarelStyle on first read; the page uses it for the notes asterisk colour
        /// and the background of the main layout.
        /// </summary>
        Theme.talrarelMobileStyleSheet talrarelStyle
        {
            get
            {
                if (_talrarelStyle == null)
                    _talrarelStyle = Theme.talrarelStyle;

                return _talrarelStyle;
            }
        }

        WorkOrder WO;
        Memos Memo;
        List<MemoType> MemoTypes;
        MemoType SelectedMemoType;
        /// <summary>
        /// Picker position of the chosen type, copied into Memo.EventIndex on save; it keeps its
        /// default of 0 until the picker sets it.
        /// </summary>
        int SelectedMemoTypeIndex;

        // Controls
        Editor NotesEditor;
        talrarelDatePicker MemoDatePicker;
        talrarelTimePicker MemoTimePicker;
        talrarelButton SaveButton;
        talrarelButton CancelButton;

        /// <summary>
        /// Raised after a successful save with the item the server returned, and after a delete
        /// with the local memo marked deleted.
        /// </summary>
        public event EventHandler<MemoSavedEventArgs> MemoSaved;

        public NewMemoPage(long WOID, long memoId = 0)
        {
            Title = Locale.memo;
            (this as Xamarin.Forms.Page).Padding = 0;

            /* Keep the page content within the safe area */
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            WO = DAL.GetWorkOrder(WOID);
            // A positive or negative memoId searches the work order's memos; 0 means a new memo
            // whose ObjectRef points at the work order.
            if (memoId != 0)
            {
                Memo = WO.Memos.FirstOrDefault(m => m.ID == memoId);
            }
            else
            {
                Memo = new Memos { ObjectRef = WOID };
            }

            MemoTypes = SetupDAL.GetMemoTypes();
            // With no types from setup, one entry with ID 0 and an empty Value keeps the picker
            // non-empty; choosing it saves the same as choosing nothing.
            if (MemoTypes == null || MemoTypes.Count == 0)
            {
                MemoTypes = new List<MemoType>();
                MemoTypes.Add(new MemoType { ID = 0, Value = "" });
            }

            /* NavBar */
            if (ToolbarItems.Count > 0)
                ToolbarItems.Clear();

            // An existing memo gets no toolbar items; iOS gets a dots icon that opens an action
            // sheet, and other platforms get a secondary menu item that starts the delete
            // directly.
            if (memoId > 0)
            {
                /* Existing memo. Dont show NavBar buttons. */
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Icon = "icon_more_dots.png",
                    Command = new Command(HandleMoreOptions),
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0
                });
            }
            else
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = Locale.deleteMemo,
                    Command = new Command(DeleteBtnClicked),
                    Order = ToolbarItemOrder.Secondary
                });
            }

            /* Memo date */
            var dateLbl = new talrarelLabel { Text = Locale.date, LabelType = LabelTypes.BoldText };
            MemoDatePicker = new talrarelDatePicker { Margin = 0, Padding = 0, IsRequired = true };
            MemoDatePicker.IsEnabled = memoId > 0 ? false : true;
            // The date and time pickers are both seeded from the one UDate value, or from the
            // current moment for a new memo; save joins them back into a single value.
            if (Memo.UDate != null)
            {
                MemoDatePicker.Date = Memo.UDate;
            }
            else
            {
                MemoDatePicker.Date = DateTime.Now;
            }

            MemoTimePicker = new talrarelTimePicker { Margin = 0, Padding = 0, IsRequired = true };
            MemoTimePicker.IsEnabled = memoId > 0 ? false : true;
            if (Memo.UDate != null)
            {
                MemoTimePicker.Time = Memo.UDate.GetValueOrDefault().TimeOfDay;
            }
            else
            {
                MemoTimePicker.Time = DateTime.Now.TimeOfDay;
            }

            var dateTimeSl = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, Children = { MemoDatePicker, MemoTimePicker } };


            /* Memo type */
            var memoTypeLbl = new talrarelLabel { Text = Locale.memoType, LabelType = LabelTypes.BoldText };
            var memoTypePicker = new Picker
            {
                Title = Locale.select_memoType,
                ItemsSource = MemoTypes,
                ItemDisplayBinding = new Binding("Value"),
                IsEnabled = MemoTypes.Count > 0 && !(memoId > 0)
            };

            // Preselects the type whose Value matches the stored description text; if none
            // matches, SelectedItem is null and SelectedMemoType stays null.
            if (Memo.EventDescription != null)
            {
                memoTypePicker.SelectedItem = MemoTypes.FirstOrDefault(it => it.Value == Memo.EventDescription);
                SelectedMemoTypeIndex = memoTypePicker.SelectedIndex;
                SelectedMemoType = memoTypePicker.SelectedItem as MemoType;
            }

            // On iOS, SelectedIndexChanged fires only when the wheel is dismissed, not on each
            // scroll step.
            iOSSpecific.Picker.SetUpdateMode(memoTypePicker.On<iOS>(), iOSSpecific.UpdateMode.WhenFinished);
            // Keeps the index and the type object in step so save can write both.
            memoTypePicker.SelectedIndexChanged += (sender, e) =>
            {
                SelectedMemoTypeIndex = memoTypePicker.SelectedIndex;
                var typeSelected = memoTypePicker.SelectedItem as MemoType;
                if (typeSelected != null)
                    SelectedMemoType = typeSelected;
                else
                    SelectedMemoType = null;
            };
            /* End memo type */


            /* Memo Notes */
            var notesLbl = new talrarelLabel { Text = Locale.notes, LabelType = LabelTypes.BoldText, };
            // The asterisk in the warning colour marks notes as required; ValidateFields is what
            // enforces it.
            var notesSl = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = {notesLbl,
                            new talrarelLabel { Text = "*", TextColor=Xamarin.Forms.Color.FromHex(talrarelStyle.Variables.Colors.Warning)  },
                }
            };

            // Starts from Memo.Text, which is null for a new memo, and grows as text is typed, up
            // to 4000 characters.
            NotesEditor = new Editor { TextColor = Color.Black, FontSize = 14, MaxLength = 4000, AutoSize = EditorAutoSizeOption.TextChanges, Text = Memo.Text };
            NotesEditor.IsEnabled = memoId > 0 ? false : true;
            // An existing memo's notes are both disabled and read-only, so they can only be
            // viewed.
            NotesEditor.IsReadOnly = memoId > 0 ? true : false;

            /* Buttons */
            SaveButton = new talrarelButton { IsPrimary = true, Text = Locale.save, TextColor = Color.White, BackgroundColor = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Success), FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily() };
            SaveButton.Clicked += SaveBtnClicked;

            CancelButton = new talrarelButton { IsPrimary = true, Text = Locale.cancel, TextColor = Color.White, BackgroundColor = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Danger), FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily() };

            CancelButton.Clicked += CancelBtnClicked;

            //Grid to hold the Cancel & Save buttons
            var btnGrid = new Grid();
            btnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            btnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            btnGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            btnGrid.Margin = new Thickness(40, 0, 40, 0);
            btnGrid.ColumnSpacing = 20;

            // Cancel takes the left column and Save the right; each column gets an equal star
            // share of the width.
            btnGrid.Children.Add(SaveButton, 1, 0);
            btnGrid.Children.Add(CancelButton, 0, 0);

            //Frame to contain the btnGrid layout
            var nvlBackground = new talrarelFrame { VerticalOptions = LayoutOptions.EndAndExpand, Padding = 16, Margin = 0, BorderColor = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Divider), BorderThickness = 1, BackgroundColor = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.CellBackground), Content = btnGrid };


            //StackLayout that contains all the memo fields
            var displayStackLayout = new talrarelStackLayout { Padding = 16, Margin = 0, Orientation = StackOrientation.Vertical, Children = { dateLbl, dateTimeSl, memoTypeLbl, memoTypePicker, notesSl, NotesEditor } };

            //Scroll layout that holds the memo fields
            var scrollLayout = new ScrollView { VerticalOptions = LayoutOptions.Start, Padding = 0, Margin = 0, Content = displayStackLayout };

            //Main parent layout that hold all layouts defined above
            var mainStackLayout = new talrarelStackLayout { Margin = 0, Padding = 0, Spacing = 0, BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground), Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, Children = { scrollLayout } };

            // The Save/Cancel frame is only attached for new memos, so an existing memo has no
            // save path from this page.
            if (memoId <= 0) // Hide action buttons for an existing memo (memoId > 0)
                mainStackLayout.Children.Add(nvlBackground);

            Content = mainStackLayout;

        }

        /// <summary>
        /// The sheet offers one option; Cancel or dismissing it returns text that does not equal
        /// deleteMemo, so nothing happens.
        /// </summary>
        async void HandleMoreOptions()
        {
            var action = Locale.chooseAction;
            List<string> buttons = new List<string>();
            buttons.Add(Locale.deleteMemo);

            var selectedButton = await DisplayActionSheet(action, Locale.cancel, null, buttons.ToArray());
            if (Locale.deleteMemo.Equals(selectedButton))
                DeleteBtnClicked();
        }

        async void CancelBtnClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Only the notes are checked: null or empty text fails and shows an alert, while text made
        /// only of spaces passes.
        /// </summary>
        async System.Threading.Tasks.Task<bool> ValidateFields()
        {
            var pass = true;
            if (string.IsNullOrEmpty(NotesEditor.Text))
            {
                pass = false;
            }

            if (!pass)
                await DisplayAlert(Locale.err_err, Locale.cannotSaveMemo, Locale.ok);

            return pass;
        }

        /// <summary>
        /// Copies every field from the controls into the shared Memo, saves it, and reports the
        /// outcome by navigating away or showing an alert.
        /// </summary>
        async void SaveBtnClicked(object sender, EventArgs e)
        {
            if (!await ValidateFields())
                return;

            try
            {
                // Disabled while the save is awaited so a second tap cannot send it twice; the
                // finally block turns it back on on every path.
                SaveButton.IsEnabled = false;

                Memo.TableConstant = 25;
                Memo.Text = NotesEditor.Text;

                // No selection, or the empty fallback type, is stored as an empty description with
                // index 0.
                if (SelectedMemoType == null || String.IsNullOrEmpty(SelectedMemoType.Value))
                {
                    Memo.EventDescription = "";
                    Memo.EventIndex = 0;
                }
                else
                {
                    Memo.EventDescription = SelectedMemoType.Value;
                    Memo.EventIndex = SelectedMemoTypeIndex;
                }

                Memo.PropertyId = WO.PropertyId;
                Memo.UnitId = WO.UnitId;

                // Keeps only the calendar day from the date picker and adds the time picker's
                // offset; for example, a date at midnight plus 14:30 gives that day at 14:30.
                Memo.UDate = Convert.ToDateTime(MemoDatePicker.Date).Date.Add(MemoTimePicker.Time.Value);

                // The session employee is stamped only on new memos, so an edited memo keeps the
                // employee it already has.
                if (Memo.ID <= 0)
                {
                    Memo.EmployeeId = FMSession.Employee.ID;
                }

                var response = await DAL.SaveMemo(Memo);

                // An expired login shows a notice and returns to the root page without raising
                // MemoSaved.
                if (response.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }
                else if (response.Item != null)
                {
                    MemoSaved?.Invoke(this, new MemoSavedEventArgs(response.Item));
                    await Navigation.PopAsync();
                }
                else
                {
                    // Anything other than a returned item or an auth failure shows the server's
                    // error message and leaves the page open for another try.
                    await DisplayAlert(Locale.err_err, response.ErrorMessage, Locale.ok);
                }
            }
            catch (Exception ex)
            {
                // A thrown error shows only its message; the page stays open, with the edited
                // values still in Memo.
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
            finally
            {
                SaveButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// After the user confirms, the memo is flagged IsDeleted. An ID of 0 or less goes to
        /// DeleteMemo, and any other ID is saved with the flag set. MemoSaved is then raised with
        /// the local memo and the page pops; the save response is not checked.
        /// </summary>
        async void DeleteBtnClicked()
        {
            var response = await DisplayAlert(Locale.confirm, Locale.confirm_deleteMemo, Locale.yes, Locale.cancel);

            if (response)
            {
                Memo.IsDeleted = true;
                if (Memo.ID <= 0)
                {
                    DAL.DeleteMemo(Memo.ID);
                }
                else
                {
                    await DAL.SaveMemo(Memo);
                }

                MemoSaved?.Invoke(this, new MemoSavedEventArgs(Memo));
                await Navigation.PopAsync();
            }
        }
    }
}
