/*
 * Builds a note editor above a bar with Cancel and Save buttons. The constructor stores the id and
 * creates the Editor, and SaveBtnClicked reads both later, so the caller must keep the page
 * instance it subscribed to. Save sends the editor's current text and that id to NoteAdded
 * subscribers, then pops the page. Cancel only pops the page.
 */
using FacilityManager.LocalizationResources;
using FacilityManager.Utils;
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace FacilityManager.Pages
{
    /// <summary>
    /// Edits one note text and hands it back through NoteAdded; this page stores nothing itself.
    /// </summary>
    public class UpdateNotePage : talrarelBaseContentPage
    {
        talrarelButton SaveButton;
        talrarelButton CancelButton;
        Editor NoteEditor;
        /// <summary>
        /// Only echoed back in the event arguments, so the subscriber can tell which record the
        /// edited text belongs to.
        /// </summary>
        long mId;

        /// <summary>
        /// Subscribe after constructing the page and before pushing it, because Save is the only
        /// place that raises this event.
        /// </summary>
        public event EventHandler<NotesSavedEventArgs> NoteAdded;

        public UpdateNotePage(long id, string existingNotes, string title)
        {
            // Blank or whitespace title falls back to the generic notes title.
            Title = string.IsNullOrWhiteSpace(title) ? Locale.notes : title;
            this.Padding = 0;

            SetUseSafeArea(this, true);
            mId = id;
            // Starts with the existing text, so a subscriber receives the whole edited note rather
            // than only the added part.
            this.NoteEditor = new Editor()
            {
                FontSize = talrarelStyle.Variables.FontSizes.Small,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Text = existingNotes
            };
            // FillAndExpand on both the editor and its frame lets the editor take whatever height
            // the bottom button bar leaves free.
            talrarelFrame noteEditorFrame = new talrarelFrame()
            {
                Content = NoteEditor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Padding = 16,
                Margin = 5,
                BorderThickness = 2,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
            };

            this.SaveButton = new talrarelButton()
            {
                IsPrimary = true,
                Text = Locale.save,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily()
            };
            this.SaveButton.Clicked += SaveBtnClicked;

            this.CancelButton = new talrarelButton()
            {
                IsPrimary = true,
                Text = Locale.cancel,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily()
            };
            this.CancelButton.Clicked += CancelBtnClicked;

            // The two star columns give both buttons equal width inside the 40-unit side margins,
            // with 20 units between them.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Star}
                },
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                Margin = new Thickness(40, 0),
                ColumnSpacing = 20
            };
            // Cancel sits in the left column and Save in the right, whatever the order they are
            // added.
            grid.Children.Add(SaveButton, 1, 0);
            grid.Children.Add(CancelButton, 0, 0);

            // VerticalOptions End keeps this bar at the bottom of the stack under the expanding
            // editor frame.
            talrarelFrame controlFrame = new talrarelFrame()
            {
                Content = grid,
                VerticalOptions = LayoutOptions.End,
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground)
            };

            var stackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { noteEditorFrame, controlFrame }
            };
            Content = stackLayout;
        }

        async void CancelBtnClicked(object sender, EventArgs e)
        {
            // Leaves without raising NoteAdded, so the caller's stored note stays as it was.
            await this.Navigation.PopAsync();
        }

        async void SaveBtnClicked(object sender, EventArgs e)
        {
            try
            {
                if (NoteAdded != null)
                {
                    // Raised before popping so subscribers get the text while this page is still
                    // on the stack; with no subscriber the edit is discarded.
                    NoteAdded(this, new NotesSavedEventArgs(NoteEditor.Text, mId, false));
                }
                // Runs only after every subscriber has returned, because the handlers are invoked
                // synchronously.
                await this.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // An exception from a subscriber or from PopAsync lands here, and the page then
                // stays open.
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
        }
    }
}
