/*
 * A form page that creates an ad hoc task under either an inspection detail or a PM detail. Each
 * constructor records which kind of parent it got, loads the matching list of forms, builds the UI
 * and binds it to that detail. The entries therefore write straight into the detail, and picking a
 * form copies its id onto the detail and rebuilds the detail's OTM data. Saving goes through the
 * DAL for the parent kind. Success raises AdhocTaskAdded and closes the page, an expired login
 * returns to the root page, and any other failure shows the error and keeps the form open.
 */
using FacilityManager.DAL;
using FacilityManager.Models;
using FacilityManager.Utils;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using Entry = Xamarin.Forms.Entry;
using Picker = Xamarin.Forms.Picker;

namespace FacilityManager.Pages
{
    public class AddTaskPage : talrarelBaseContentPage
    {
        private InspectionDAL _inspDal;
        /// <summary>
        /// Created on first use, so a page built for a PM detail never constructs an InspectionDAL.
        /// </summary>
        private InspectionDAL InspDAL
        {
            get
            {
                if (_inspDal == null)
                {
                    _inspDal = new InspectionDAL();
                }
                return _inspDal;
            }
        }

        private PMDAL _pmDal;
        /// <summary>
        /// Created lazily like InspDAL; only the PM branch of SaveBtnClicked touches it.
        /// </summary>
        private PMDAL PMDAL
        {
            get
            {
                if (_pmDal == null)
                {
                    _pmDal = new PMDAL();
                }
                return _pmDal;
            }
        }

        /// <summary>
        /// Kept as a field so SaveBtnClicked can disable it while a save is in progress.
        /// </summary>
        private talrarelButton SaveButton;
        
        /// <summary>
        /// Selects which of InspDetail or PMDetail is live. The other stays null, and every branch
        /// in this page chooses by this value, so the two must agree.
        /// </summary>
        private PointerTypeEnum ParentType;
        private InspectionDetail InspDetail;
        private PMDetail PMDetail;
        /// <summary>
        /// Loaded in the constructor before GetAddTaskFrame runs, because the picker's ItemsSource
        /// and its initial selection both read this list.
        /// </summary>
        private List<OneToManyForm> FormsList;

        private talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// Read from Theme.talrarelStyle once and then reused for every colour lookup while the
        /// frames are built.
        /// </summary>
        private talrarelMobileStyleSheet talrarelStyle
        {
            get
            {
                if (_talrarelStyle == null)
                {
                    _talrarelStyle = Theme.talrarelStyle;
                }

                return _talrarelStyle;
            }
        }

        /// <summary>
        /// Raised only after a successful save, carrying the parent kind and the ID of the item the
        /// DAL returned.
        /// </summary>
        public event EventHandler<AdhocTaskAddedEventArgs> AdhocTaskAdded;

        /// <summary>
        /// Order matters here: InspDetail, ParentType and FormsList must all be set before
        /// GetAddTaskFrame, which reads them. The binding context is assigned last, so every
        /// binding resolves against the detail.
        /// </summary>
        public AddTaskPage(InspectionDetail detail)
            : base(0, "", "")
        {
            On<iOS>().SetUseSafeArea(true);
            Padding = 0;

            InspDetail = detail;
            ParentType = PointerTypeEnum.CommInspectionDetail;

            SetupDAL _dal = new SetupDAL();
            FormsList = _dal.GetInspectionForms();

            Content = GetAddTaskFrame();
            Content.BindingContext = InspDetail;
        }

        /// <summary>
        /// Mirrors the inspection constructor, but uses the PM forms list and binds to the PM
        /// detail.
        /// </summary>
        public AddTaskPage(PMDetail detail)
            : base(0, "", "")
        {
            On<iOS>().SetUseSafeArea(true);
            Padding = 0;

            PMDetail = detail;
            ParentType = PointerTypeEnum.PMDetail;

            SetupDAL _dal = new SetupDAL();
            FormsList = _dal.GetPMForms();

            Content = GetAddTaskFrame();
            Content.BindingContext = PMDetail;
        }

        /// <summary>
        /// Stacks three frames: a caption, the detail fields and a button bar. The outer frame
        /// fills and expands, so the button bar can sit at the bottom.
        /// </summary>
        private talrarelFrame GetAddTaskFrame()
        {
            var captionFrame = new talrarelFrame
            {
                Margin = 0,
                Padding = 16,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                Content = new talrarelLabel()
                {
                    LabelType = LabelTypes.SectionTitle,
                    Text = LocalizationResources.Locale.createAdHocTask
                }
            };

            var descEntry = new talrarelLabel()
            {
                LabelType = LabelTypes.SmallBoldLabel,
                Text = LocalizationResources.Locale.desc
            };

            var descEntryValue = new Entry()
            {
                TextColor = Color.Black,
                FontSize = 14,
                Placeholder = LocalizationResources.Locale.desc,
                MaxLength = 128
            };
            // Entry.Text binds two-way by default, so typing writes Description directly into
            // whichever detail is the binding context, even before Save is pressed.
            descEntryValue.SetBinding(Entry.TextProperty, "Description");

            var cautionEntry = new talrarelLabel()
            {
                LabelType = LabelTypes.SmallBoldLabel,
                Text = LocalizationResources.Locale.caution
            };

            var cautionEntryValue = new Entry()
            {
                TextColor = Color.Black,
                FontSize = 14,
                Placeholder = LocalizationResources.Locale.caution,
                HeightRequest = 50
            };
            cautionEntryValue.SetBinding(Entry.TextProperty, "Caution");

            var instructionsEntry = new talrarelLabel()
            {
                LabelType = LabelTypes.SmallBoldLabel,
                Text = LocalizationResources.Locale.instructions
            };

            var instructionsEntryValue = new Entry()
            {
                TextColor = Color.Black,
                FontSize = 14,
                Placeholder = LocalizationResources.Locale.instructions,
                HeightRequest = 50
            };
            instructionsEntryValue.SetBinding(Entry.TextProperty, "Instructions");

            var formEntry = new talrarelLabel()
            {
                LabelType = LabelTypes.SmallBoldLabel,
                Text = LocalizationResources.Locale.form
            };

            var formPicker = new Picker()
            {
                Title = LocalizationResources.Locale.form,
                ItemsSource = FormsList
            };

            // On iOS this makes SelectedIndexChanged fire only when the picker is dismissed, not
            // while the wheel is being scrolled.
            formPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            
            if (ParentType == PointerTypeEnum.CommInspectionDetail)
            {
                // FindIndex returns -1 when no form's id equals the detail's current form id, for
                // example on a new detail, and the picker then starts with nothing selected.
                formPicker.SelectedIndex = FormsList.FindIndex(f => f.asusrddfId == InspDetail.AsusrddfId);
            }
            else if (ParentType == PointerTypeEnum.PMDetail)
            {
                formPicker.SelectedIndex = FormsList.FindIndex(f => f.asusrddfId == PMDetail.AsusrddfId);
            }

            // Attached after the initial SelectedIndex is set, so preselecting the current form
            // does not overwrite the detail's existing OTM data.
            formPicker.SelectedIndexChanged += (sender, e) =>
            {
                var onetomanyForm = formPicker.SelectedItem as OneToManyForm;
                // SelectedItem is null when the index is -1, so clearing the selection leaves the
                // detail unchanged.
                if (onetomanyForm != null)
                {
                    if (ParentType == PointerTypeEnum.CommInspectionDetail)
                    {
                        InspDetail.AsusrddfId = onetomanyForm.asusrddfId;
                        // The form object comes from FormsList itself, so stamping the detail ID
                        // onto it changes the list entry. GetOTMData then builds its data from
                        // that stamped form.
                        onetomanyForm.detailId = InspDetail.ID;
                        InspDetail.OTMData = OneToManyData.GetOTMData(onetomanyForm);
                    }
                    else if (ParentType == PointerTypeEnum.PMDetail)
                    {
                        PMDetail.AsusrddfId = onetomanyForm.asusrddfId;
                        onetomanyForm.detailId = PMDetail.ID;
                        PMDetail.OTMData = OneToManyData.GetOTMData(onetomanyForm);
                    }
                }
            };

            var detailFrame = new talrarelFrame()
            {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderThickness = 1,
                Content = new talrarelStackLayout()
                {
                    Padding = 0,
                    Margin = 0,
                    Children =
                    {
                        { descEntry},
                        { descEntryValue},
                        { cautionEntry},
                        { cautionEntryValue},
                        { instructionsEntry},
                        { instructionsEntryValue},
                        { formEntry},
                        { formPicker},
                    }
                }
            };

            SaveButton = new talrarelButton
            {
                IsPrimary = true,
                Text = LocalizationResources.Locale.save,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily()
            };
            SaveButton.Clicked += SaveBtnClicked;

            var closeBtn = new talrarelButton
            {
                IsPrimary = true,
                Text = LocalizationResources.Locale.cancel,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily()
            };
            closeBtn.Clicked += CancelBtnClicked;

            // Children are listed Save first, but the column numbers place Cancel on the left
            // (column 0) and Save on the right (column 1).
            var btnGrid = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Star },
                    new ColumnDefinition {Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Star }
                },
                Margin = new Thickness(40, 0),
                ColumnSpacing = 20,
                Children =
                {
                    {SaveButton, 1,0 },
                    { closeBtn,0,0}
                }
            };

            // EndAndExpand pushes the button bar to the bottom of the outer stack when the fields
            // leave spare height.
            var buttonFrame = new talrarelFrame
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                Content = btnGrid
            };

            return new talrarelFrame()
            {
                Padding = 0,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    Children =
                    {
                        {captionFrame },
                        {detailFrame },
                        {buttonFrame }
                    }
                }
            };
        }

        /// <summary>
        /// Disables Save for the whole call so a second tap cannot start a duplicate save. The
        /// button is re-enabled at the end only on paths that do not return early.
        /// </summary>
        private async void SaveBtnClicked(object sender, EventArgs e)
        {
            SaveButton.IsEnabled = false;

            if (ParentType == PointerTypeEnum.CommInspectionDetail)
            {
                var response = await InspDAL.SaveInspectionDetail(InspDetail);
                // When the login has expired, the page alerts, pops to the root and returns
                // without re-enabling the button, since the page has left the stack.
                if (response.AuthenticationRequired)
                {
                    //show message
                    await DisplayAlert(LocalizationResources.Locale.tokenExpired, LocalizationResources.Locale.loginRedirect, LocalizationResources.Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }

                // A null Item means the save failed; the DAL's ErrorMessage is shown and the page
                // stays open so the user can retry.
                if (response.Item == null)
                {
                    //failed to save, show error
                    await DisplayAlert(LocalizationResources.Locale.err_save, response.ErrorMessage, LocalizationResources.Locale.ok);
                }
                else
                {
                    // The event fires before PopAsync, so subscribers receive the new ID while
                    // this page is still on the navigation stack.
                    AdhocTaskAdded?.Invoke(this, new AdhocTaskAddedEventArgs(PointerTypeEnum.CommInspectionDetail, response.Item.ID));
                    await Navigation.PopAsync();
                }
            }
            else if (ParentType == PointerTypeEnum.PMDetail)
            {
                var response = await PMDAL.SavePMDetail(PMDetail);
                if (response.AuthenticationRequired)
                {
                    //show message
                    await DisplayAlert(LocalizationResources.Locale.tokenExpired, LocalizationResources.Locale.loginRedirect, LocalizationResources.Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }

                if (response.Item == null)
                {
                    //failed to save, show error
                    await DisplayAlert(LocalizationResources.Locale.err_save, response.ErrorMessage, LocalizationResources.Locale.ok);
                }
                else
                {
                    AdhocTaskAdded?.Invoke(this, new AdhocTaskAddedEventArgs(PointerTypeEnum.PMDetail, response.Item.ID));
                    await Navigation.PopAsync();
                }
            }

            // Reached after a failed save, which makes retry possible, and also after a successful
            // pop.
            SaveButton.IsEnabled = true;
        }

        private async void CancelBtnClicked(object sender, EventArgs e)
        {
            // Leaves without saving, but any text already typed has been written into the bound
            // detail through the two-way bindings and stays there.
            await Navigation.PopAsync();
        }

    }
}
