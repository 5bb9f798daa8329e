/*
 * Shows one inspection and lets the assigned employee work through it. The screen has a header
 * with template, number, date and property, and a body that swaps between a grouped list of tasks,
 * a single-task view and a final pass/fail view. A bottom bar holds Save, Pickup or Complete. Each
 * body view is rebuilt from scratch into BodyFrame from the lazily loaded Inspection and the
 * shared DetailIndex, so handlers change the model and then regenerate the view. Labor is logged
 * either as picked hours or as a start/stop punch clock held in NewLabor, and InspectionUpdated
 * tells listeners after labor changes, completion or deletion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using FacilityManager.Controls;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.Views;
using Picker = Xamarin.Forms.Picker;
using ScrollView = Xamarin.Forms.ScrollView;
using Label = Xamarin.Forms.Label;
using Button = Xamarin.Forms.Button;

namespace FacilityManager.Pages
{
    public class InspectionPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Status values compared against Inspection.Status. Completed and Canceled hide the
        /// view-labor link, Completed switches the header date text, and Call is the status given
        /// to work orders created from a detail.
        /// </summary>
        const string STATUS_CALL = "Call";
        const string STATUS_COMPLETED = "Completed";
        const string STATUS_CANCELED = "Canceled";
        /// <summary>
        /// Created on first use by the DAL property, so every inspection read and save on the page
        /// goes through this one instance.
        /// </summary>
        InspectionDAL dal;
        InspectionDAL DAL
        {
            get
            {
                if (dal == null)
                    dal = new InspectionDAL();
                return dal;
            }
        }
        /// <summary>
        /// Set by both constructors and used to reload the inspection, create labor records, open
        /// related pages and delete the inspection.
        /// </summary>
        long InspectionId;
        /// <summary>
        /// Backing field for Inspection. InitPage sets it to the passed object or to null, and
        /// SaveBtnClicked replaces it after a save. While it is null, the next read of Inspection
        /// loads the record from the DAL by InspectionId.
        /// </summary>
        Inspection inspection;
        Inspection Inspection
        {
            get
            {
                if (inspection == null)
                    inspection = DAL.GetInspection(InspectionId);
                return inspection;
            }
        }

        SetupDAL setupDal;
        SetupDAL SetupDAL
        {
            get
            {
                if (setupDal == null)
                    setupDal = new SetupDAL();
                return setupDal;
            }
        }

        /// <summary>
        /// Fetched once and cached. Its LaborHour value is the initial selection of the hours
        /// picker and the value the picker returns to after hours are added.
        /// </summary>
        MobileDefaultOptions mMobileDefaultOptions;
        MobileDefaultOptions MobileDefaultOptions
        {
            get
            {
                if (mMobileDefaultOptions == null)
                    mMobileDefaultOptions = new SetupDAL().GetMobileDefaultOptions();
                return mMobileDefaultOptions;
            }
        }

        /// <summary>
        /// Fetched once and cached. Its flags switch on the individual rules that IsValidToSave
        /// checks before saving or completing.
        /// </summary>
        CommInspectionDefaultOptions mCommInspectionDefaultOptions;
        CommInspectionDefaultOptions CommInspectionDefaultOptions
        {
            get
            {
                if(mCommInspectionDefaultOptions == null)
                    mCommInspectionDefaultOptions = SetupDAL.GetCommInspectionDefaultOptions();
                return mCommInspectionDefaultOptions;
            }
        }

        /// <summary>
        /// Null until first read, then fixed for the page's lifetime. Punch-clock mode is on unless
        /// the session grants the FM_DISABLELABORPUNCHCLOCKMODE element permission; granting it
        /// switches labor entry to the hours picker and Add button.
        /// </summary>
        bool? _punchClockMode;
        bool PunchClockMode
        {
            get
            {
                if (!_punchClockMode.HasValue)
                {
                    _punchClockMode = !FMSession.CheckElementPermission("FM_DISABLELABORPUNCHCLOCKMODE");
                }

                return _punchClockMode.Value;
            }
        }

        /// <summary>
        /// True when the current session employee is the assignee. It gates adding tasks,
        /// completion, signatures, the overall result buttons and reaching the completion view.
        /// </summary>
        bool IsAssignedToMe
        {
            get
            {
                return Inspection.EmployeeAssignedId == FMSession.Employee.ID;
            }
        }

        /// <summary>
        /// An assignee ID of zero means nobody holds the inspection. Such inspections get a Pickup
        /// button, disabled result buttons and no labor panel.
        /// </summary>
        bool IsUnassigned
        {
            get
            {
                return Inspection.EmployeeAssignedId == 0;
            }
        }

        /// <summary>
        /// Index into Inspection.Details of the task shown in the task view. Every per-detail
        /// handler reads it, so it must point at a valid entry whenever GetTaskFrame or one of
        /// those handlers runs.
        /// </summary>
        int DetailIndex;
        /// <summary>
        /// True after the toggle button switched to the task view; ToggleViewBtnClicked reads it to
        /// decide which view to build next.
        /// </summary>
        bool IsShowingTaskView;
        talrarelLabel ToggleViewButton;
        /// <summary>
        /// Set only by the second constructor. When true, editing controls are disabled or left out
        /// and the bottom button bar is not added at all.
        /// </summary>
        bool ReadOnly;
        talrarelFrame BodyFrame;
        /// <summary>
        /// Pickup or Save shares grid cell (0,0) of the bottom bar with CompleteButton. The frame
        /// builders flip their IsVisible so that only one of them shows at a time.
        /// </summary>
        talrarelButton SaveButton, PickupButton, CompleteButton;
        Label Count;
        Image PrimaryImage;
        talrarelButton CreateWOButton;
        talrarelButton ViewWOButton;
        talrarelBadge ImagesBadge, NotesBadge, DocumentsBadge;
        talrarelButton PassBtn, FailBtn, NABtn, CompletionPassBtn, CompletionFailBtn;
        /// <summary>
        /// Recreated by every GetTaskFrame call. Image saves, downloads and deletes update this
        /// roll, which always belongs to the detail currently shown.
        /// </summary>
        FMPhotoRoll photoRoll;
        /// <summary>
        /// Skills for the inspection's property, loaded in InitPage and used as the item source of
        /// the skill picker.
        /// </summary>
        List<Skill> SkillsList = new List<Skill>();

        talrarelMobileStyleSheet talrarelStyle;
        ActivityIndicator UpdateActivityIndicator;
        protected IActivityIndicatorDialog _activityIndicator;
        /// <summary>
        /// Resolved once from the dependency service. Handlers show this dialog around saves and
        /// hide it either right after the await or in a finally block.
        /// </summary>
        protected IActivityIndicatorDialog ActivityIndicator
        {
            get
            {
                if (_activityIndicator == null)
                    _activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
                return _activityIndicator;
            }
        }

        /// <summary>
        /// The current employee's open punch-clock labor (no finish time, not deleted), or null
        /// when no clock is running. InitPage finds it, StartBtnClicked sets it and StopBtnClicked
        /// clears it.
        /// </summary>
        InspectionLabor NewLabor;
        talrarelStackLayout RunningClockStack;
        talrarelLabel RunningClockStartLabel;
        /// <summary>
        /// Raised with the current Inspection after labor changes, completion and deletion so that
        /// other pages can refresh their copies.
        /// </summary>
        public event EventHandler<InspectionUpdatedEventArgs> InspectionUpdated;

        talrarelLabel LaborHeaderLabel;
        Skill SelectedSkill;
        talrarelButton ViewLaborButton;
        talrarelButton PunchClockButton;
        /// <summary>
        /// Written only by the hours picker's SelectedIndexChanged handler; UpdateBtnClicked adds
        /// this many hours to the labor record.
        /// </summary>
        double HoursSelected;
        Picker SkillsPicker, HoursPicker;

        /// <summary>
        /// Opens an inspection by ID. The record is loaded from the DAL on its first access inside
        /// InitPage, and ReadOnly stays false.
        /// </summary>
        public InspectionPage(long id) : base()
        {
            talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle;
            this.InspectionId = id;
            this.Title = Locale.inspection;

            On<iOS>().SetUseSafeArea(true);
            this.Padding = 0;
            InitPage();
        }

        /// <summary>
        /// Starts from an inspection that is already loaded. InitPage keeps that object as the
        /// cached copy instead of reading it again.
        /// </summary>
        public InspectionPage(Inspection insp, bool readOnly = false) : base()
        {
            talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle;
            this.InspectionId = insp.ID;
            this.Title = Locale.inspection;

            On<iOS>().SetUseSafeArea(true);
            this.Padding = 0;
            this.ReadOnly = readOnly;
            InitPage(insp);
        }

        /// <summary>
        /// Builds the whole page. Besides the constructors, PickupBtnClicked calls it with no
        /// argument after a pickup. That clears the cached inspection so it is reread from the DAL
        /// with the new assignee, and the toolbar, header and buttons are rebuilt for that state.
        /// </summary>
        void InitPage(Inspection initInsp = null)
        {
            // Records the inspection in the sync log through MarkItemSeen before anything else
            // loads.
            new SyncLogDAL().MarkItemSeen(LogTypeEnum.Insp, InspectionId);
            inspection = initInsp;
            // The field is set first, so this read of Inspection either returns the passed object
            // or loads the record by ID.
            SkillsList = SetupDAL.GetSkills(Inspection.PropertyId);

            // Resumes a clock left running. The current employee's unfinished, undeleted labor
            // becomes NewLabor, so the labor frame shows Stop and the original start time.
            if (PunchClockMode)
            {
                NewLabor = Inspection.Labors.FirstOrDefault(l => l.PersonId == FMSession.Employee.ID 
                                                                && !l.FinishDateTime.HasValue
                                                                && !l.IsDeleted);
            }

            // Clearing prevents duplicate toolbar items when InitPage runs again after a pickup.
            if (ToolbarItems.Count > 0)
            {
                ToolbarItems.Clear();
            }

            // iOS gets a single more-options item. Its action sheet in MoreOptionsBtnClicked
            // offers the same choices as the secondary items added on other platforms. The
            // visibility conditions are written in both places and must be kept alike.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                this.ToolbarItems.Add(new ToolbarItem()
                {
                    IconImageSource = "icon_more_dots.png",
                    Command = new Command(MoreOptionsBtnClicked),
                    Order = ToolbarItemOrder.Primary
                });
            } else {
                this.ToolbarItems.Add(new ToolbarItem()
                {
                    Text = Locale.viewContacts,
                    Command = new Command(OpenContactsPage),
                    Order = ToolbarItemOrder.Secondary,
                });

                // Assign is offered only when the session has a team, the inspection is mine or
                // unassigned, the page is editable and FM_ASSIGNWORK is granted.
                if (FMSession.TeamId > 0 && (IsAssignedToMe || IsUnassigned) && !ReadOnly && FMSession.CheckElementPermission("FM_ASSIGNWORK"))
                {
                    this.ToolbarItems.Add(new ToolbarItem()
                    {
                        Text = Locale.assignTo,
                        Command = new Command(AssignToTeamMember),
                        Order = ToolbarItemOrder.Secondary,
                    });
                }

                var signatureToolbarItem = new ToolbarItem()
                {
                    Text = Locale.signature,
                    Command = new Command(SignatureBtnClicked),
                    Order = ToolbarItemOrder.Secondary
                };
                // Signature needs the assignee, the FM_INSPECTIONSIGNATURE permission and an
                // editable page. It also needs no setup list, a non-empty setup list or existing
                // signatures, so an empty setup list with no signatures hides it.
                if (IsAssignedToMe && FMSession.CheckElementPermission("FM_INSPECTIONSIGNATURE") && !ReadOnly && (Inspection.SignatureSetup == null || Inspection.SignatureSetup.Count > 0 || Inspection.Signatures.Count > 0))
                {
                    this.ToolbarItems.Add(signatureToolbarItem);
                }

                var removeToolbarItem = new ToolbarItem()
                {
                    Text = Locale.discardChanges,
                    Command = new Command(RemoveInspection),
                    Order = ToolbarItemOrder.Secondary
                };
                if (!ReadOnly)
                {
                    this.ToolbarItems.Add(removeToolbarItem);
                }
            }

            // Frame
            talrarelFrame frame = new talrarelFrame
            {
                BackgroundColor = Color.White,
                Padding = 16,
                Margin = 0,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
            };

            talrarelStackLayout mainStackH = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Margin = 0
            };

            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowSpacing = 0
            };

            // Suffix for the header line. An open inspection with a recurrence date shows the
            // localized due word and its short date, and a completed one shows the Completed
            // constant and its completion date. Otherwise the suffix stays empty. For open
            // inspection 42 the line reads '<inspection label> #42: <due label> <short date>'.
            string dueDate = string.Empty;

            if (!this.Inspection.Status.Equals(STATUS_COMPLETED) && this.Inspection.RecurrenceDate.HasValue)
            {
                dueDate = $": {Locale.due} {Inspection.RecurrenceDate.GetValueOrDefault().ToString("d", CultureInfo.CurrentUICulture)}";
            }
            else if(Inspection.Status.Equals(STATUS_COMPLETED))
            {
                if(Inspection.CompletedDate.HasValue)
                    dueDate = $": {STATUS_COMPLETED} {Inspection.CompletedDate.GetValueOrDefault().ToString("d", CultureInfo.CurrentUICulture)}";
            }

            string dateString = $"{Locale.inspection} #{Inspection.ID}{dueDate}";

            talrarelStackLayout propertyStackV = new talrarelStackLayout
            {
                Margin = 0,
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Spacing = 10,
                Children = {
                    new talrarelLabel{
                        FontSize = 12,
                        TextColor = Color.Black,
                        Text = Inspection.PropertyName,
                        Padding = 0,
                        Margin = 0
                    }
                }
            };

            // Property record for the notebook icon. The icon is added only when the property
            // exists and its notebook text is not blank, and tapping it opens that HTML in a
            // viewer page.
            var inspProp = SetupDAL.GetProperty(Inspection.PropertyId);

            if (inspProp?.Notebook != null && !string.IsNullOrWhiteSpace(inspProp.Notebook))
            {
                var notebookFAIcon = new talrarelLabel
                {
                    FontFamily = MaterialIconsUtil.GetMIPlatformFontFamily(),
                    FontSize = 18,
                    TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                    Text = EnumsHelper.GetDescription(IconSet.md_Assignment).ToString(),
                    Padding = 0,
                    Margin = 0
                };
                notebookFAIcon
                    .GestureRecognizers
                    .Add(new TapGestureRecognizer {
                        Command = new Command(async () =>
                        {
                            await Navigation.PushAsync(new HTMLViewerPage(Locale.propNotebook, inspProp.Notebook));
                        }),
                    });
                propertyStackV.Children.Add(notebookFAIcon);
            }

            talrarelStackLayout propertyStackH = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Children = { propertyStackV }
            };

            // The building code line appears only when the inspection is tied to a building, that
            // is when its ID is above zero.
            if (Inspection.BuildingId > 0)
            {
                propertyStackH.Children.Add(new talrarelLabel
                {
                    FontSize = 12,
                    TextColor = Color.Black,
                    Text = Inspection.BuildingCode,
                    Padding = 0,
                    Margin = 0
                });
            }

            // Opens the inspection-level technician notes editor, as opposed to the per-detail
            // notes link in the task view.
            var techNotesBtn = new talrarelLabel
            {
                FontSize = 24,
                Text = "\uF044",
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Margin = 0,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                HorizontalTextAlignment = TextAlignment.End
            };
            techNotesBtn.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(TechNotesBtnClicked)
            });

            // Switches BodyFrame between the list view and the task view; its chevron glyph shows
            // which view is current.
            ToggleViewButton = new talrarelLabel
            {
                FontSize = 20,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = EnumsHelper.GetDescription(IconSet.fa_ChevronRight).ToString(),
                Margin = 0,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                HorizontalTextAlignment = TextAlignment.End
            };
            ToggleViewButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(ToggleViewBtnClicked)
            });

            var generalInfoButtonStackView = new StackLayout
            {
                Margin = 0,
                Padding = 0,
                Orientation = StackOrientation.Horizontal,
                Spacing = 16
            };
            generalInfoButtonStackView.Children.Add(techNotesBtn);
            generalInfoButtonStackView.Children.Add(ToggleViewButton);

            // Header grid layout: template name, number/date line and property stack fill column
            // 0, rows 0 to 2. The notes and toggle buttons sit in column 1 of row 0.
            grid.Children.Add(new talrarelLabel
            {
                FontSize = 16,
                Text = Inspection.CommInspectionTemplateName,
                Margin = 0,
                TextColor = Color.Black
            }, 0, 0);

            grid.Children.Add(new talrarelLabel
            {
                FontSize = 14,
                TextColor = Color.Black,
                Text = dateString
            }, 0, 1);

            grid.Children.Add(propertyStackH, 0, 2);
            grid.Children.Add(generalInfoButtonStackView, 1, 0);

            mainStackH.Children.Add(grid);
            frame.Content = mainStackH;

            // Body frame
            BodyFrame = new talrarelFrame{ Padding = 10, Margin = 0 };

            // Scroll view
            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.Start,
                Padding = 0,
                Margin = 0,
                Content = BodyFrame
            };

            // The bottom buttons must exist before GetListViewFrame runs further down, because
            // that method sets the visibility of SaveButton and CompleteButton.
            SaveButton = new talrarelButton
            {
                Text = Locale.save,
                IsPrimary = true
            };
            SaveButton.Clicked += SaveBtnClicked;

            PickupButton = new talrarelButton
            {
                Text = Locale.pickup,
                IsPrimary = true
            };
            PickupButton.Clicked += PickupBtnClicked;

            // Hidden until GetCompletionFrame shows it, and enabled only for the assignee on an
            // editable page.
            CompleteButton = new talrarelButton
            {
                Text = Locale.complete,
                IsPrimary = true,
                IsVisible = false,
                IsEnabled = IsAssignedToMe && !ReadOnly
            };
            CompleteButton.Clicked += CompleteBtnClicked;

            Grid bottomBtnsGridV = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var bottomBtnsFrameV = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BackgroundColor = Color.White,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                VerticalOptions = LayoutOptions.EndAndExpand,
                BorderThickness = 1
            };

            // Unassigned inspections show Pickup when FM_PICKUPUNASSIGNEDWORK is granted; without
            // it the whole grid is hidden. Assigned ones show Save, which is disabled when the
            // page is read-only.
            if(IsUnassigned)
            {
                if(FMSession.CheckElementPermission("FM_PICKUPUNASSIGNEDWORK"))
                    bottomBtnsGridV.Children.Add(PickupButton, 0, 0);
                else
                    bottomBtnsGridV.IsVisible = false;
            }
            else
            {
                bottomBtnsGridV.Children.Add(SaveButton, 0, 0);
                SaveButton.IsEnabled = !ReadOnly;
            }

            // Placed in the same cell as Pickup or Save; their visibility decides which one is
            // seen.
            bottomBtnsGridV.Children.Add(CompleteButton, 0, 0);
            bottomBtnsFrameV.Content = bottomBtnsGridV;

            // The page always opens in the list view.
            BodyFrame.Content = GetListViewFrame();

            talrarelStackLayout bottomStack = new talrarelStackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { frame, scrollView }
            };

            // Read-only pages get no bottom button bar.
            if (!ReadOnly) bottomStack.Children.Add(bottomBtnsFrameV);

            Content = bottomStack;
        }

        /// <summary>
        /// Locks the device to portrait while this page is shown; OnDisappearing hands orientation
        /// back to the user's setting.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Xamarin.Forms.DependencyService.Get<IDeviceOrientation>().SetPortrait();
        }

        protected override void OnDisappearing()
        {
            Xamarin.Forms.DependencyService.Get<IDeviceOrientation>().SetFullUser();
            base.OnDisappearing();
        }

        /// <summary>
        /// Builds the view for Inspection.Details[DetailIndex]: title row, instructions, caution,
        /// custom fields, primary photo, result buttons, work-order buttons, quick links and photo
        /// roll, plus the labor panel for assignees. Result buttons, badges and the photo roll are
        /// stored in fields, so each call replaces the controls that the handlers later update.
        /// Returns null when the entry at DetailIndex is null.
        /// </summary>
        talrarelStackLayout GetTaskFrame()
        {
            InspectionDetail detail = Inspection.Details[DetailIndex];

            if (detail == null)
                return null;

            talrarelLabel titleLabel = new talrarelLabel
            {
                LabelType = LabelTypes.SectionSubTitle,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText),
                FontSize = talrarelStyle.Variables.FontSizes.Large,
                Text = detail.GroupName,
            };


            // NotesCount is recomputed from the note text as the number of ']' characters it
            // contains. Text with two of them gives 2, and empty or null text gives 0.
            // IsValidToSave relies on this count for the note-required rule.
            Regex rg = new Regex(@"]");
            detail.NotesCount = string.IsNullOrEmpty(detail.Notes) ? 0 : rg.Matches(detail.Notes).Count;

            // The add-task link is shown only to the assignee on an editable page.
            var addLabel = new talrarelLabel
            {
                Text = Locale.addTask + " \uF055",
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                FontSize = 14,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = IsAssignedToMe && !ReadOnly
            };
            addLabel.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(AddTaskBtnClicked) });

            // Title row layout: optional equipment icon in column 0, group name in column 1 and
            // the add-task link in column 2.
            var titleRowGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto }
                },
                ColumnSpacing = 0
            };


            titleRowGrid.Children.Add(titleLabel, 1, 0);
            titleRowGrid.Children.Add(addLabel, 2, 0);

            // Equipment details are offered only when at least one of description, serial or model
            // is non-blank. Tapping the icon or the title shows one line per non-blank field, in
            // the order description, model, serial. A detail with only a description and a serial
            // shows two lines.
            if (!string.IsNullOrWhiteSpace(detail.EquipmentDescription) ||
                !string.IsNullOrWhiteSpace(detail.EquipmentSerial) ||
                !string.IsNullOrWhiteSpace(detail.EquipmentModel))
            {
                var equipmentIcon = new talrarelLabel
                {
                    FontSize = 18,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                    Text = "\uF05A",
                    FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                    Margin = new Thickness(0, 0, 5, 0)
                };
                equipmentIcon.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        await DisplayAlert("", (string.IsNullOrWhiteSpace(detail.EquipmentDescription)
                                    ? ""
                                    : Locale.desc + ": " + detail.EquipmentDescription + "\n") +
                                (string.IsNullOrWhiteSpace(detail.EquipmentModel)
                                    ? ""
                                    : Locale.modelNum + ": " + detail.EquipmentModel + "\n") +
                                (string.IsNullOrWhiteSpace(detail.EquipmentSerial)
                                    ? ""
                                    : Locale.serialNum + ": " + detail.EquipmentSerial + "\n"), Locale.ok);
                    })
                });
                titleLabel.GestureRecognizers.Add(new TapGestureRecognizer() {
                    Command = new Command(async () =>
                {
                    await DisplayAlert("", (string.IsNullOrWhiteSpace(detail.EquipmentDescription)
                        ? ""
                        : Locale.desc + ": " + detail.EquipmentDescription + "\n") +
                    (string.IsNullOrWhiteSpace(detail.EquipmentModel)
                        ? ""
                        : Locale.modelNum + ": " + detail.EquipmentModel + "\n") +
                    (string.IsNullOrWhiteSpace(detail.EquipmentSerial)
                        ? ""
                        : Locale.serialNum + ": " + detail.EquipmentSerial + "\n"), Locale.ok);
                }) });
                titleRowGrid.Children.Add(equipmentIcon, 0, 0);
            }


            StackLayout titleStackV = new StackLayout
            {
                Margin = 0,
                Padding = 16,
                Spacing = 0,
                Children = {
                    titleRowGrid
                }
            };

            // The equipment description also appears under the title, truncated at the tail when
            // too long.
            if (!string.IsNullOrWhiteSpace(detail.EquipmentDescription))
            {
                var equipment_desc_lbl = new talrarelLabel
                {
                    Text = detail.EquipmentDescription,
                    FontSize = 12,
                    Margin = 0,
                    TextColor = Color.Gray,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                titleStackV.Children.Add(equipment_desc_lbl);
            }

            talrarelFrame titleFrame = new talrarelFrame
            {
                Margin = 0,
                Padding = 0,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                Content = titleStackV
            };

            talrarelFrame bodyFrame = new talrarelFrame
            {
                Margin = 0,
                Padding = 16,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
            };

            Label titleLabel2 = new talrarelLabel
            {
                LabelType = LabelTypes.SectionSubTitle,
                Text = detail.Description,
            };

            // Position text filled by the localized format with the one-based index and the total;
            // the third of ten details passes 3 and 10. HandleTaskAdded refreshes it when a task
            // is inserted.
            Count = new talrarelLabel
            {
                Text = string.Format("(" + Locale.of + ")", DetailIndex + 1, Inspection.Details.Count),
                TextColor = Color.Gray,
                FontSize = 14,
            };

            talrarelStackLayout titleStackH = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = { titleLabel2, Count }
            };

            // holder for anything that changes with detail
            talrarelStackLayout innerStackView = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { titleStackH }
            };

            // Instructions sit beside an icon, and a tap anywhere in the header grid toggles the
            // text's visibility. The grid is added further down only when the instructions are
            // non-blank; caution below works the same way.
            Label instructions = new talrarelLabel
            {
                Text = detail.Instructions,
                LabelType = LabelTypes.Default,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.BaseText),
            };
            Label hideInstructionsIcon = new talrarelLabel
            {
                FontSize = 18,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                Text = "\uF05A",
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Margin = 0
            };
            Grid instructionsHeaderGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto }
                },
                ColumnSpacing = 5,
                GestureRecognizers =
                {
                    new TapGestureRecognizer()
                    {
                        Command = new Command(()=>
                        {
                            instructions.IsVisible = !instructions.IsVisible;
                        })
                    }
                }
            };
            instructionsHeaderGrid.Children.Add(hideInstructionsIcon, 0, 0);
            instructionsHeaderGrid.Children.Add(instructions, 1, 0);

            Label caution = new talrarelLabel
            {
                Text = detail.Caution,
                LabelType = LabelTypes.Default,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.BaseText),
            };
            Label hideCautionIcon = new talrarelLabel
            {
                FontSize = 18,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning),
                Text = "\uF06A",
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Margin = 0
            };
            Grid cautionHeaderGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto }
                },
                ColumnSpacing = 5,
                GestureRecognizers =
                {
                    new TapGestureRecognizer()
                    {
                        Command = new Command(()=>
                        {
                            caution.IsVisible = !caution.IsVisible;
                        })
                    }
                }
            };
            cautionHeaderGrid.Children.Add(hideCautionIcon, 0, 0);
            cautionHeaderGrid.Children.Add(caution, 1, 0);

            CustomDataView customDataView = null;

            // Custom fields are shown only when present, the page is editable and the inspection
            // has an assignee.
            if (detail.OTMData != null && detail.OTMData.Count > 0 && !ReadOnly && !IsUnassigned)
            {
                customDataView = new CustomDataView(detail.OTMData);
            }

            PrimaryImage = null;
            // The primary photo is decoded from base64 every time the image source opens its
            // stream, not once up front.
            if (!string.IsNullOrWhiteSpace(detail.PrimaryPhotoBase64Data))
            {
                PrimaryImage = new Image { HeightRequest = 100, Source = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(detail.PrimaryPhotoBase64Data))), Aspect = Aspect.AspectFit };
            }

            talrarelStackLayout doneStack = null;
            // Details with a template detail ID of zero or below are ad-hoc tasks. They get a Done
            // switch whose value DoneToggled writes back to the detail.
            if (detail.CommInspectionTemplateDetailId <= 0)
            {
                var done = new Switch
                {
                    VerticalOptions = LayoutOptions.Center,
                    IsToggled = detail.AdHocTaskDone
                };
                done.Toggled += DoneToggled;
                doneStack = new talrarelStackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children = { 
                        new talrarelLabel{ 
                            VerticalOptions = LayoutOptions.Center,
                            LabelType = LabelTypes.Default,
                            Text = Locale.done
                        },
                        done
                    }
                };
            }

            // Result buttons are always created, but they are enabled and wired only when the
            // inspection has an assignee and the page is editable. Fail and NA follow the same
            // rule.
            PassBtn = new talrarelButton
            {
                IsPrimary = true,
                Text = Locale.pass,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily() // make sure check is fa
            };
            PassBtn.IsEnabled = false;
            if (!IsUnassigned && !ReadOnly)
            {
                PassBtn.IsEnabled = true;
                PassBtn.Clicked += PassBtnClicked;
            }

            FailBtn = new talrarelButton
            {
                IsPrimary = true,
                Text = Locale.fail,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily() // make sure check is fa
            };
            FailBtn.IsEnabled = false;
            if (!IsUnassigned && !ReadOnly)
            {
                FailBtn.IsEnabled = true;
                FailBtn.Clicked += FailBtnClicked;
            }

            NABtn = new talrarelButton
            {
                IsPrimary = true,
                Text = Locale.na,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("707070"),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily() // make sure check is fa
            };
            NABtn.IsEnabled = false;
            if (!IsUnassigned && !ReadOnly)
            {
                NABtn.IsEnabled = true;
                NABtn.Clicked += NaBtnClicked;
            }

            // Visibility of the create and view work-order buttons is set later by the SetBtnUI
            // methods. Here only enabling and the click handler depend on assignment and read-only
            // state.
            CreateWOButton = new talrarelButton
            {
                Text = "\uF055 " + Locale.createWO,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                HorizontalOptions = LayoutOptions.Center,
                BorderWidth = 0,
                BorderColor = Color.White,
                BackgroundColor = Color.White,
                TextColor = Color.CornflowerBlue
            };
            CreateWOButton.IsEnabled = false;
            if (IsUnassigned || ReadOnly)
            {
                CreateWOButton.IsEnabled = false;
            }
            else
            {
                CreateWOButton.IsEnabled = true;
                CreateWOButton.Clicked += CreateWOBtnClicked;
            }

            ViewWOButton = new talrarelButton
            {
                Text = Locale.viewWO,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                BorderWidth = 0,
                BorderColor = Color.White,
                BackgroundColor = Color.White,
                TextColor = Color.CornflowerBlue
            };
            ViewWOButton.Clicked += ViewWOBtnClicked;
            // When the linked work order is not in local storage, View keeps the visibility given
            // by the result rules but is disabled and greyed.
            if (detail.WorkOrderId != 0)
            {
                var wo = new WorkOrderDAL().GetWorkOrder(detail.WorkOrderId);
                if (wo == null)
                {
                    ViewWOButton.IsEnabled = false;
                    ViewWOButton.TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DisabledText);
                }
            }

            Grid resultsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Star },
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Star }
                },
                ColumnSpacing = 20,
                Margin = new Thickness(40, 20)
            };
            resultsGrid.Children.Add(PassBtn, 0, 0);
            resultsGrid.Children.Add(FailBtn, 1, 0);
            resultsGrid.Children.Add(NABtn, 2, 0);

            // documents icon
            var documentsIcon = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                RotationY = 180,
                Text = "\uF0C6",
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                FontSize = 36,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                Margin = 5
            };

            // attachments badge
            DocumentsBadge = new talrarelBadge(true)
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.White,
                BoxColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger),
                BoxBorderThickness = 0,
                CornerRadius = 6,
                Opacity = 1
            };

            // The badge shows documents plus attachments, or nothing at zero; 2 documents and 1
            // attachment give '3'.
            DocumentsBadge.Text = String.Format("{0}", (detail.DocumentCount + detail.AttachmentCount > 0 ? (detail.DocumentCount + detail.AttachmentCount).ToString() : ""));

            // documents btn
            var documentBtn = new ContentView
            {
                Margin = 0,
                Padding = 0,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(DocumentsBtnClicked)
                    }
                }
            };

            // notes icon
            var notesIcon = new talrarelLabel
            {
                Text = "\uF044",
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 36,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                Margin = 5
            };

            NotesBadge = new talrarelBadge(true)
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.White,
                BoxColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger),
                BoxBorderThickness = 0,
                CornerRadius = 6,
                Opacity = 1,
                Text = detail.NotesCount > 0 ? detail.NotesCount.ToString() : ""
            };
            // notes btn
            var notesStack = new ContentView
            {
                Margin = 0,
                Padding = 0,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(NotesBtnClicked)
                    }
                }
            };

            // images icon
            var imagesIcon = new talrarelLabel
            {
                Text = "\uF03E",
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                FontSize = 36,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ReadOnly
                    ? Color.FromHex(talrarelStyle.Variables.Colors.DisabledText)
                    : Color.FromHex(talrarelStyle.Variables.Colors.Info),
                Margin = 5
            };

            // images badge
            ImagesBadge = new talrarelBadge(true)
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.White,
                BoxColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger),
                BoxBorderThickness = 0,
                CornerRadius = 6,
                Opacity = 1
            };
            ImagesBadge.Text = string.Format("{0}", (detail.ImageCount > 0 ? detail.ImageCount.ToString() : ""));

            // images button
            var imageBtn = new ContentView()
            {
                Margin = 0,
                Padding = 0,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(ImageBtnClicked)
                    }  
                }
            };

            var nextDetailBtn = new Label
            {
                Text = "\uE5CC",
                FontFamily = MaterialIconsUtil.GetMIPlatformFontFamily(),
                FontSize = 36,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(NextBtnClicked)
                    }
                },
                Margin = 5
            };

            var previousDetailBtn = new Label
            {
                Text = "\uE5CB",
                FontFamily = MaterialIconsUtil.GetMIPlatformFontFamily(),
                FontSize = 36,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(PrevBtnClicked)
                    }
                },
                Margin = 5
            };

            // Five columns: previous arrow, documents, notes, images, next arrow. Each quick link
            // puts icon, badge and a transparent tap area in one cell. The tap area is added last,
            // so it lies on top and receives the taps.
            Grid quicklinksGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Star }
                },
                ColumnSpacing =5
            };

            // The previous arrow is left out on the first detail.
            if(DetailIndex > 0)
                quicklinksGrid.Children.Add(previousDetailBtn, 0, 0);

            quicklinksGrid.Children.Add(documentsIcon, 1, 0);
            quicklinksGrid.Children.Add(DocumentsBadge, 1, 0);
            quicklinksGrid.Children.Add(documentBtn, 1, 0);

            quicklinksGrid.Children.Add(notesIcon, 2, 0);
            quicklinksGrid.Children.Add(NotesBadge, 2, 0);
            quicklinksGrid.Children.Add(notesStack, 2, 0);

            quicklinksGrid.Children.Add(imagesIcon, 3, 0);
            quicklinksGrid.Children.Add(ImagesBadge, 3, 0);
            // Read-only pages get no tap area, so the greyed images link cannot be used there.
            if (!ReadOnly)
                quicklinksGrid.Children.Add(imageBtn, 3, 0);

            // The next arrow shows on every detail but the last. On the last detail it shows only
            // when the assignee, on an editable page, can move on to the completion view.
            if(DetailIndex != Inspection.Details.Count - 1 || (!ReadOnly && IsAssignedToMe))
                quicklinksGrid.Children.Add(nextDetailBtn, 4, 0);

            // photo roll
            photoRoll = new FMPhotoRoll();
            photoRoll.PhotoTapped += PhotoRoll_PhotoTapped;
            // Attachments are read only when the detail reports images, and only files whose name
            // maps to an image type go into the roll.
            if(detail.ImageCount > 0)
            {
                var attachmentDAL = new AttachmentDAL();
                var photos = attachmentDAL.GetAttachments(PointerTypeEnum.CommInspectionDetail, detail.ID).ToList();
                var images = photos.Where(x => DataFormat.GetAttachmentTypeFromFilename(x.FileName) == AttachmentTypeEnum.Image).ToList();
                photoRoll.AddPhotos(images);
            }

            // The inner stack is filled in display order: title, instructions, caution, custom
            // fields, photo, results, done switch, work-order buttons, quick links, photo roll.
            if (!string.IsNullOrWhiteSpace(detail.Instructions))
            {
                innerStackView.Children.Add(instructionsHeaderGrid);
            }

            if (!string.IsNullOrWhiteSpace(detail.Caution))
            {
                innerStackView.Children.Add(cautionHeaderGrid);
            }

            if(customDataView != null)
            {
                innerStackView.Children.Add(customDataView);
            }

            if(PrimaryImage != null)
            {
                innerStackView.Children.Add(PrimaryImage);
            }

            innerStackView.Children.Add(resultsGrid);

            if(doneStack != null)
            {
                innerStackView.Children.Add(doneStack);
            }
            
            // Work-order buttons are placed only when their element permissions are granted; the
            // SetBtnUI methods still set their visibility either way.
            if (FMSession.CheckElementPermission("FM_CREATEWOONFAILEDINSPDETAIL"))
            {
                innerStackView.Children.Add(CreateWOButton);
            }

            if (FMSession.CheckElementPermission("FM_VIEWWOONFAILEDINSPDETAIL"))
            {
                innerStackView.Children.Add(ViewWOButton);
            }

            innerStackView.Children.Add(quicklinksGrid);
            innerStackView.Children.Add(photoRoll);

            // Highlights the stored result, and a detail with no result gets the plain labels.
            if (detail.Result == DetailResultEnum.Fail)
            {
                SetBtnUIFail();
            }
            else if (detail.Result == DetailResultEnum.Pass)
            {
                SetBtnUIPass();
            }
            else if (detail.Result == DetailResultEnum.NA)
            {
                SetBtnUINA();
            }
            else
            {
                SetBtnUIDefault();
            }

            bodyFrame.Content = innerStackView;

            // The task view shows Save and never Complete.
            SaveButton.IsVisible = true;
            CompleteButton.IsVisible = false;

            talrarelFrame innerFrame = new talrarelFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = new talrarelStackLayout
                {
                    Spacing = 0,
                    Margin = 0,
                    Padding = 0,
                    Children = { titleFrame, bodyFrame }
                }
            };

            talrarelStackLayout taskFrame = new talrarelStackLayout
            {
                Margin = 0,
                Spacing = 10,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                   innerFrame
                }
            };
            
            // Labor entry appears under the task only for an assigned inspection on an editable
            // page.
            if(!IsUnassigned && !ReadOnly)
                taskFrame.Children.Add(GetLaborFrame());
            
            return taskFrame;
        }

        /// <summary>
        /// Builds the labor panel used by both the task and completion views, replacing the labor
        /// header, pickers and clock controls stored in fields. In picker mode it offers hours plus
        /// Add; in punch-clock mode it offers Start or Stop wired to the current NewLabor.
        /// LaborHeaderLabel must be created before CalculateLaborHours runs, because that method
        /// writes the running total into it.
        /// </summary>
        talrarelFrame GetLaborFrame()
        {
            LaborHeaderLabel = new talrarelLabel
            {
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText),
                FontSize = talrarelStyle.Variables.FontSizes.Large,
                Text = Locale.labor,
                Margin = 16
            };

            ViewLaborButton = new talrarelButton
            {
                IsPrimary = true,
                Text = $"{Locale.viewLabor} \uF06E",
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                FontSize = 14,
                BackgroundColor = Color.Transparent
            };
            ViewLaborButton.Clicked += ViewLaborClicked;

            var titleStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Margin = 0,
                Spacing = 16,
                Children = { 
                    LaborHeaderLabel
                }
            };

            // The view-labor link is added only for editable, assigned inspections that are
            // neither completed nor canceled. CalculateLaborHours then hides it when the employee
            // has no hours.
            if(!ReadOnly & !IsUnassigned && Inspection.Status != STATUS_COMPLETED && Inspection.Status != STATUS_CANCELED)
                titleStack.Children.Add(ViewLaborButton);

            var titleFrame = new talrarelFrame
            {
                Padding = 0,
                Margin = 0,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                Content = titleStack
            };

            CalculateLaborHours();

            var bodyFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
            };

            // Three columns by two rows. The hours label and picker go in column 0, the skill
            // picker in column 1 of row 1, and Add or Start/Stop in column 2 of row 1.
            var bodyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Auto }
                },
                ColumnSpacing = 5
            };

            SkillsPicker = new Picker
            {
                Title = Locale.select_skill,
                ItemsSource = SkillsList,
                ItemDisplayBinding = new Binding("LookupLabel"),
            };
            SkillsPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            // The handler is attached before the initial selection, so that selection also sets
            // SelectedSkill.
            SkillsPicker.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                SelectedSkill = (Skill)SkillsPicker.SelectedItem;
            };
            // More than one skill means the skill picker is shown. The same flag decides where the
            // running-clock line is placed.
            var SkillsTaskInListCount = SkillsList != null && SkillsList.Count > 1;
            if(SkillsList != null && SkillsList.Count > 0)
            {
                // Preselects the default skill. When no skill is marked as default, FindIndex
                // yields -1 and nothing is selected.
                SkillsPicker.SelectedIndex = SkillsList.FindIndex(s => s.IsDefault);
            }
            
            // A single skill is not shown as a picker, but it is still preselected, and so becomes
            // SelectedSkill, if it is the default.
            if (SkillsList != null && SkillsList.Count > 1)
            {
                bodyGrid.Children.Add(SkillsPicker, 1, 1);
            }

            if (!PunchClockMode)
            {
                talrarelLabel hoursHeaderLabel = new talrarelLabel{
                    Text = Locale.hours,
                    LabelType = LabelTypes.Default
                };

                // Quarter-hour steps from 0 to 13 inclusive, 53 values. The loop comparison is
                // exact because 0.25 is representable in binary.
                List<double> hoursArray = new List<double>();
                for (double h = 0; h <= 13; h = h + 0.25)
                {
                    hoursArray.Add(h);
                }

                HoursPicker = new Picker
                {
                    Title = Locale.hours,
                    ItemsSource = hoursArray,
                };
                HoursPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
                HoursPicker.SelectedIndexChanged += (object sender, EventArgs e) =>
                {
                    HoursSelected = (double)HoursPicker.SelectedItem;
                };
                // Setting the default fires SelectedIndexChanged, which seeds HoursSelected from
                // MobileDefaultOptions.LaborHour.
                HoursPicker.SelectedItem = (double)MobileDefaultOptions.LaborHour;

                var addLaborBtn = new talrarelButton
                {
                    IsPrimary = true,
                    Text = Locale.add,
                    BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                    TextColor = Color.White
                };
                addLaborBtn.Clicked += UpdateBtnClicked;

                bodyGrid.Children.Add(hoursHeaderLabel, 0, 0);
                bodyGrid.Children.Add(HoursPicker, 0, 1);
                bodyGrid.Children.Add(addLaborBtn, 2, 1);
            } else
            {
                
                // A running clock's skill, matched by name, overrides the default skill selection.
                if (NewLabor != null 
                && !string.IsNullOrWhiteSpace(NewLabor.LaborSkillName)
                && SkillsList != null)
                {
                    SkillsPicker.SelectedIndex = SkillsList.FindIndex(s => s.Name == NewLabor.LaborSkillName);
                }

                PunchClockButton = new talrarelButton
                {
                    IsPrimary = true
                };

                RunningClockStartLabel = new talrarelLabel{
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start
                };

                RunningClockStack = new talrarelStackLayout{
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Start,
                    Spacing = 5,
                    Children = {
                        new talrarelLabel{
                            Padding = new Thickness(5, 0, 0, 0),
                            Text = $"{Locale.started}:"
                        },
                        RunningClockStartLabel
                    }
                };

                // A running clock shows Stop and its start time as the short date followed by
                // hh:mm and the culture's AM/PM designator, such as '<short date> 02:05 PM' for
                // 14:05. Otherwise Start is shown and the started line is hidden. Only one of the
                // two click handlers is attached at a time.
                if (NewLabor != null)
                {
                    PunchClockButton.Text = Locale.stop;
                    PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger);
                    PunchClockButton.Clicked += StopBtnClicked;
                    RunningClockStartLabel.Text = string.Format("{1} {0:hh}:{0:mm} {0:tt}", NewLabor.LaborStartDateTime.Value, NewLabor.LaborStartDateTime.Value.ToString("d", CultureInfo.CurrentUICulture));
                }
                else
                {
                    PunchClockButton.Text = Locale.start;
                    PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
                    PunchClockButton.Clicked += StartBtnClicked;
                    RunningClockStack.IsVisible = false;
                }
                
                // When the skill picker occupies row 1, column 1, the started line spans columns 1
                // and 2 of row 0. Without the picker it spans columns 0 and 1 of row 1.
                if(!SkillsTaskInListCount)
                    bodyGrid.Children.Add(RunningClockStack, 0, 2, 1, 2);
                else
                    bodyGrid.Children.Add(RunningClockStack, 1, 3, 0, 1);

                bodyGrid.Children.Add(PunchClockButton, 2, 1);
            }

            UpdateActivityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = false,
                Color = Color.White
            };

            bodyFrame.Content = bodyGrid;

            var containerStack = new talrarelStackLayout
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                Children = {
                titleFrame,
                bodyFrame
            }
            };

            return new talrarelFrame
            {
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Padding = 0,
                Content = containerStack
            };
        }

        /// <summary>
        /// Opens the labor list for this inspection and routes that page's batch update event to
        /// HandleBatchLaborsUpdated.
        /// </summary>
        async void ViewLaborClicked(object sender, EventArgs e)
        {
            LaborsPage detailsPage = new LaborsPage(PointerTypeEnum.CommInspection, this.InspectionId, ReadOnly);
            detailsPage.CILaborsUpdated += HandleBatchLaborsUpdated;
            await Navigation.PushAsync(detailsPage);
        }

        /// <summary>
        /// Replaces the labor list with the one returned by the labor page, refreshes the total and
        /// notifies listeners.
        /// </summary>
        void HandleBatchLaborsUpdated(object sender, BatchInspectionLaborUpdatedEventArgs e)
        {
            Inspection.Labors = e.Labors;
            CalculateLaborHours();
            InspectionUpdated?.Invoke(this, new InspectionUpdatedEventArgs(this.Inspection));
        }

        /// <summary>
        /// Sums Hours over the current employee's labors and writes 'label: total' to the labor
        /// header. The view-labor link is shown only when the total is above zero. Labors of 1.5
        /// and 0.25 hours for me and 2 hours for someone else give 1.75. Relies on LaborHeaderLabel
        /// having been built by GetLaborFrame.
        /// </summary>
        double CalculateLaborHours()
        {
            double hours = 0;

            if (Inspection.Labors != null)
            {
                hours = Inspection.Labors.Where(l => l.PersonId == FMSession.Employee.ID).Sum(l => l.Hours);
            }

            LaborHeaderLabel.Text = Locale.laborHrs + ": " + hours.ToString();

            if(hours > 0 && ViewLaborButton != null)
            {
                ViewLaborButton.IsVisible = true;
            } else if(ViewLaborButton != null)
            {
                ViewLaborButton.IsVisible = false;
            }

            return hours;
        }

        /// <summary>
        /// Add button in picker mode. It adds HoursSelected to the employee's open labor with no
        /// hours, or to a new one with a fresh local ID, and stamps the finish time. It sets the
        /// rate description and rates from the selected skill and saves. On success it resets both
        /// pickers and reloads this employee's labors.
        /// </summary>
        async void UpdateBtnClicked(object sender, EventArgs e)
        {
            Employee myEmployee = FMSession.Employee;
            var updateBtn = sender as Button;

            if (updateBtn != null)
            {
                updateBtn.IsEnabled = false;
                UpdateActivityIndicator.IsVisible = true;
            }

            try
            {
                // Zero hours saves nothing. The early return still passes through finally, which
                // re-enables the button.
                if (HoursSelected <= 0)
                {
                    return;
                }

                string skillName = "";
                if (SelectedSkill != null)
                {
                    skillName = SelectedSkill.Name;
                }

                // Reuses an open, hour-less labor of this employee; with none, a new one starts at
                // zero hours. Picking 1.25 then gives a new labor of 1.25 hours.
                InspectionLabor newLabor = Inspection.Labors.Where(l => !l.FinishDateTime.HasValue
                                                                        && l.Hours <= 0
                                                                        && l.PersonId ==  myEmployee.ID).FirstOrDefault();

                if (newLabor == null)
                {
                    newLabor = new InspectionLabor
                    {
                        ID = DAL.GetNewInspectionLaborID(),
                        PersonId = myEmployee.ID,
                        PersonName = myEmployee.Name,
                        CommInspectionId = InspectionId,
                        Hours = 0
                    };
                }

                newLabor.Hours += HoursSelected;
                newLabor.RateDescription = skillName;
                // Stamping the finish time closes the labor, so the open-labor lookups on this
                // page no longer match it.
                newLabor.FinishDateTime = DateTime.Now;
                if (SelectedSkill != null)
                {
                    newLabor.PayRate = SelectedSkill.PayAmount;
                    newLabor.ChargeRate = SelectedSkill.BillAmount;
                }

                ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
                DALResponse<InspectionLabor> insptResponse = await DAL.SaveInspectionLabor(newLabor, true);
                ActivityIndicator.HideActivityIndicatorDialog();

                // Expired login: the user is told and sent back to the root page without further
                // changes.
                if (insptResponse.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }

                if (insptResponse.Item != null)
                {
                    HoursPicker.SelectedItem = (double)MobileDefaultOptions.LaborHour;
                    // Resets the skill picker to the default skill; an empty list sets index 0.
                    SkillsPicker.SelectedIndex = SkillsList == null || SkillsList.Count == 0
                        ? 0
                        : SkillsList.FindIndex(s => s.IsDefault);

                    // Rereads the stored inspection and keeps only this employee's labors in the
                    // cached list before recalculating the total.
                    var updatedInspection = DAL.GetInspection(InspectionId);

                    Inspection.Labors = updatedInspection.Labors.Where(l => l.PersonId == FMSession.Employee.ID).ToList();
                    CalculateLaborHours();
                    InspectionUpdated?.Invoke(this, new InspectionUpdatedEventArgs(this.Inspection));
                }
                else
                {
                    // A missing item is turned into an exception so that the catch shows its error
                    // message.
                    throw new Exception(insptResponse.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
            finally
            {
                if (updateBtn != null)
                {
                    updateBtn.IsEnabled = true;
                    UpdateActivityIndicator.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Builds the list view: one section per GroupName in order of first appearance. Each
        /// section lists its details with a result glyph and colour: Pass success, Fail danger, NA
        /// black, unset info. Tapping an entry opens that detail in the task view. Like the task
        /// view, it shows Save and hides Complete.
        /// </summary>
        talrarelFrame GetListViewFrame()
        {
            ScrollView scrollView = new ScrollView();
            talrarelStackLayout stackContainer = new talrarelStackLayout();
            IEnumerable<IGrouping<string, InspectionDetail>> groups = Inspection.Details.GroupBy(t => t.GroupName);

            foreach (IGrouping<string, InspectionDetail> group in groups)
            {
                talrarelStackLayout groupStack = new talrarelStackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 10
                };
                talrarelLabel groupLabel = new talrarelLabel
                {
                    FontSize = 18,
                    Text = group.Key,
                    Margin = new Thickness(0, 10)
                };
                groupStack.Children.Add(groupLabel);

                foreach (InspectionDetail detail in group.ToList())
                {
                    // default is in progress
                    string iconGlyph = "";
                    var color = Color.FromHex(talrarelStyle.Variables.Colors.Info);
                    if (detail.Result == DetailResultEnum.Pass)
                    {
                        iconGlyph = "\uF00C ";
                        color = Color.FromHex(talrarelStyle.Variables.Colors.Success);
                    }
                    else if (detail.Result == DetailResultEnum.Fail)
                    {
                        iconGlyph = "\uF00D ";
                        color = Color.FromHex(talrarelStyle.Variables.Colors.Danger);
                    }
                    else if (detail.Result == DetailResultEnum.NA)
                    {
                        iconGlyph = EnumsHelper.GetDescription(IconSet.fa_Minus).ToString() + " ";
                        color = Color.Black;
                    }

                    talrarelLabel descLabel = new talrarelLabel
                    {
                        Text = iconGlyph + detail.Description,
                        TextColor = color,
                        FontSize = 14,
                        FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                        GestureRecognizers =
                            {
                                new TapGestureRecognizer
                                {
                                    // The parameter is the position in the full Details list, not
                                    // within the group, so ListViewDetailClicked can use it
                                    // directly as DetailIndex.
                                    CommandParameter = Inspection.Details.IndexOf(detail),
                                    Command = new Command<object>(ListViewDetailClicked)
                                }
                            }
                    };
                    groupStack.Children.Add(descLabel);
                }

                BoxView boxView = new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 10, 0, 0),
                    Color = Color.FromHex("#e9e9e9")
                };
                groupStack.Children.Add(boxView);

                stackContainer.Children.Add(groupStack);
            }


            scrollView.Content = stackContainer;
            
            SaveButton.IsVisible = true;
            CompleteButton.IsVisible = false;

            var innerFrame = new talrarelFrame
            {
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = scrollView
            };

            return innerFrame;
        }

        /// <summary>
        /// Builds the final step: overall pass/fail buttons bound to Inspection.Result and, on
        /// editable pages, the labor panel. It shows Complete instead of Save, so this is the view
        /// from which the inspection can be completed.
        /// </summary>
        talrarelStackLayout GetCompletionFrame()
        {
            talrarelLabel thankYouLabel = new talrarelLabel
            {
                LabelType = LabelTypes.SectionSubTitle,
                Text = Locale.ty
            };

            var titleFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                Content = new talrarelStackLayout
                {
                    Padding = 0,
                    Margin = 0,
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        thankYouLabel
                    }
                }
            };

            var resultsFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
            };

            talrarelLabel labelOverallPassFail = new talrarelLabel
            {
                LabelType = LabelTypes.SectionSubTitle,
                Text = Locale.overallPassFail
            };

            talrarelLabel labelPassFailBlurb = new talrarelLabel
            {
                Text = Locale.inspectionWorkTY,
                LabelType = LabelTypes.Default,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.BaseText),
            };

            CompletionFailBtn = new talrarelButton
            {
                IsPrimary = true,
                Text = Locale.fail,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily() // make sure check is fa
            };
            // The overall result can be chosen only by the assignee on an editable page. Otherwise
            // both buttons are disabled and get no handlers.
            if (!IsAssignedToMe || ReadOnly)
            {
                CompletionFailBtn.IsEnabled = false;
            }
            else
            {
                CompletionFailBtn.IsEnabled = true;
                CompletionFailBtn.Clicked += CompletionFailBtnClicked;
            }

            CompletionPassBtn = new talrarelButton
            {
                IsPrimary = true,
                Text = Locale.pass,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily() // make sure check is fa
            };
            if (!IsAssignedToMe || ReadOnly)
            {
                CompletionPassBtn.IsEnabled = false;
            }
            else
            {
                CompletionPassBtn.IsEnabled = true;
                CompletionPassBtn.Clicked += CompletionPassBtnClicked;
            }

            // The chosen result replaces its button text with a glyph, and the other button keeps
            // its label.
            if (Inspection.Result == ResultEnum.Fail)
            {
                CompletionFailBtn.Text = "\uF00D";
                CompletionPassBtn.Text = Locale.pass;
            }
            else if (Inspection.Result == ResultEnum.Pass)
            {
                CompletionPassBtn.Text = "\uF00C";
                CompletionFailBtn.Text = Locale.fail;
            }
            else
            {
                CompletionPassBtn.Text = Locale.pass;
                CompletionFailBtn.Text = Locale.fail;
            }

            Grid resultsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Star }
                },
                ColumnSpacing = 20,
                Margin = new Thickness(40, 20)
            };
            // Fail ends up in the left column and Pass in the right, even though Pass is added
            // first.
            resultsGrid.Children.Add(CompletionPassBtn, 1, 0);
            resultsGrid.Children.Add(CompletionFailBtn, 0, 0);

            SaveButton.IsVisible = false;
            CompleteButton.IsVisible = true;

            resultsFrame.Content = new talrarelStackLayout
            {
                Padding = 0,
                Margin = 0,
                Orientation = StackOrientation.Vertical,
                Children = {
                    labelOverallPassFail,
                    labelPassFailBlurb,
                    resultsGrid
                }
            };

            talrarelFrame bodyFrame = new talrarelFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = new talrarelStackLayout
                {
                    Margin = 0,
                    Padding = 0,
                    Spacing = 0,
                    Children = {
                        titleFrame,
                        resultsFrame
                    }
                }
            };

            var completionStack = new talrarelStackLayout
            {
                Margin = 0,
                Spacing = 10,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                   bodyFrame
                }
            };

            if(!ReadOnly)
                completionStack.Children.Add(GetLaborFrame());

            return completionStack;
        }

        /// <summary>
        /// Starts the punch clock. If SetupDAL reports other running clocks, the user must confirm
        /// first. It reuses the employee's open labor, giving it a start time if it has none, or
        /// creates one started now and adds it. After saving it records the clock as open, shows
        /// the start time and swaps the button to Stop.
        /// </summary>
        async void StartBtnClicked(object sender, EventArgs e)
        {
            Employee myEmployee = FMSession.Employee;
            UpdateActivityIndicator.IsVisible = true;
            PunchClockButton.IsEnabled = false;
            try
            {
                string runningClockMessage = SetupDAL.GetRunningClocks();
                if(!string.IsNullOrEmpty(runningClockMessage))
                {
                    // Declining the warning restores the Start button, and finally still hides
                    // both indicators.
                    if(!await DisplayAlert(Locale.warning, runningClockMessage, Locale.yes, Locale.no))
                    {
                        PunchClockButton.IsEnabled = true;
                        PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
                        return;
                    }
                }

                NewLabor = Inspection.Labors.FirstOrDefault(l => l.PersonId == FMSession.Employee.ID
                                                                && !l.FinishDateTime.HasValue
                                                                && !l.IsDeleted);

                if (NewLabor == null)
                {
                    NewLabor = new InspectionLabor
                    {
                        ID = DAL.GetNewInspectionLaborID(),
                        PersonId = myEmployee.ID,
                        PersonName = myEmployee.Name,
                        CommInspectionId = InspectionId,
                        Hours = 0,
                        StartDateTime = DateTime.Now
                    };

                    // The new labor joins the cached list, so StopBtnClicked and later lookups can
                    // find it.
                    Inspection.Labors.Add(NewLabor);
                } else if(!NewLabor.StartDateTime.HasValue)
                {
                    NewLabor.StartDateTime = DateTime.Now;
                }

                // The selected skill's name becomes the labor's rate description; with no skill
                // selected the existing description is kept.
                if (SelectedSkill != null)
                {
                    NewLabor.RateDescription = SelectedSkill.Name;
                }

                ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
                // Saved with false as the second argument, whereas the stop and add-hours paths
                // pass true.
                var laborResponse = await DAL.SaveInspectionLabor(NewLabor, false);

                if (laborResponse.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }

                if (laborResponse.Item == null)
                {
                    throw new Exception(laborResponse.ErrorMessage);
                }

                SetupDAL.SetClockOpen(NewLabor);
                
                RunningClockStartLabel.Text = string.Format("{1} {0:hh}:{0:mm} {0:tt}", NewLabor.LaborStartDateTime.Value, NewLabor.LaborStartDateTime.Value.ToString("d", CultureInfo.CurrentUICulture));
                RunningClockStack.IsVisible = true;

                PunchClockButton.IsEnabled = true;
                PunchClockButton.Text = Locale.stop;
                PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger);
                // The handlers are swapped rather than added, so one tap runs exactly one of Start
                // or Stop.
                PunchClockButton.Clicked -= StartBtnClicked;
                PunchClockButton.Clicked += StopBtnClicked;
            }
            catch (Exception ex)
            {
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
        /// Stops the punch clock; less than one minute after the start it only shows a warning
        /// toast. Otherwise it sets the finish time and hours, merges into a matching placeholder
        /// labor if one exists and saves. It then records the clock as closed, refreshes the total,
        /// notifies listeners, swaps the button back to Start and puts the saved item in place of
        /// the local record.
        /// </summary>
        async void StopBtnClicked(object sender, EventArgs e)
        {
            if (NewLabor?.StartDateTime != null)
            {
                var now = DateTime.Now;
                if (now.Subtract(NewLabor.StartDateTime.Value).TotalMinutes < 1)
                {
                    DisplayToast(Locale.err_invalidTime, ToastType.Warning, Locale.attention);
                    return;
                }
            }
            
            Employee myEmployee = FMSession.Employee;
            UpdateActivityIndicator.IsVisible = true;
            PunchClockButton.IsEnabled = false;

            try
            {
                NewLabor.FinishDateTime = DateTime.Now;
                // Hours are minutes divided by 60, rounded to two decimals in decimal arithmetic;
                // 95 minutes gives 1.58.
                decimal minutes = new decimal(NewLabor.FinishDateTime.Value.Subtract(NewLabor.StartDateTime.Value).TotalMinutes);
                NewLabor.Hours = Decimal.ToDouble(Decimal.Round((minutes / 60), 2));

                // A placeholder is an undeleted labor of this employee with no start, no finish
                // and zero hours. When one is found it receives the clock's times, hours and
                // skill, and NewLabor is removed from the list and passed to DAL.Delete, so only
                // one record is saved.
                var localLabor = Inspection.Labors.FirstOrDefault(l => l.PersonId == FMSession.Employee.ID
                                                                    && l.StartDateTime == null
                                                                    && l.Hours == 0
                                                                    && !l.FinishDateTime.HasValue
                                                                    && !l.IsDeleted);
                if(localLabor != null)
                {
                    localLabor.StartDateTime = NewLabor.StartDateTime;
                    localLabor.FinishDateTime = NewLabor.FinishDateTime;
                    localLabor.Hours = NewLabor.Hours;
                    localLabor.IsModified = true;
                    localLabor.RateDescription = NewLabor.LaborSkillName;
                    
                    Inspection.Labors.Remove(NewLabor);
                    DAL.Delete(NewLabor);
                } else
                {
                    localLabor = NewLabor;
                }

                ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
                DALResponse<InspectionLabor> laborResponse = await DAL.SaveInspectionLabor(localLabor, true);
                if (laborResponse.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }

                if (laborResponse.Item != null)
                {
                    SetupDAL.SetClockClosed(NewLabor);

                    // Update the local showing Labors
                    CalculateLaborHours();

                    // Notify any open Inspection to update
                    InspectionUpdated?.Invoke(this, new InspectionUpdatedEventArgs(this.Inspection));

                    PunchClockButton.IsEnabled = true;
                    PunchClockButton.Text = Locale.start;
                    PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
                    PunchClockButton.Clicked -= StopBtnClicked;
                    PunchClockButton.Clicked += StartBtnClicked;

                    // The item returned by the save takes the local record's place in the cached
                    // list.
                    Inspection.Labors.Remove(localLabor);
                    Inspection.Labors.Add(laborResponse.Item);

                    NewLabor = null;
                    RunningClockStack.IsVisible = false;
                }
                else
                {
                    throw new Exception(laborResponse.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                PunchClockButton.IsEnabled = true;
                PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger);
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
            finally
            {
                UpdateActivityIndicator.IsVisible = false;
                ActivityIndicator.HideActivityIndicatorDialog();
            }
        }

        /// <summary>
        /// Writes the ad-hoc Done switch value to the detail currently shown.
        /// </summary>
        void DoneToggled(object sender, ToggledEventArgs e)
        {
            Inspection.Details[DetailIndex].AdHocTaskDone = e.Value;
        }

        /// <summary>
        /// The four SetBtnUI methods label and shade the result buttons for the current result and
        /// set the work-order button visibility. View appears whenever the detail has a work order,
        /// and Create appears only for a failed detail without one.
        /// </summary>
        void SetBtnUIDefault()
        {
            PassBtn.Text = Locale.pass;
            FailBtn.Text = Locale.fail;
            NABtn.Text = Locale.na;
            CreateWOButton.IsVisible = false;

            if (Inspection.Details[DetailIndex].WorkOrderId != 0)
            {
                ViewWOButton.IsVisible = true;
            }
            else
            {
                ViewWOButton.IsVisible = false;
            }
        }

        void SetBtnUIPass()
        {
            PassBtn.Text = "\uF00C";
            FailBtn.Text = Locale.fail;
            // The chosen result is shaded darker by lowering its luminosity by 0.125, and the
            // other two keep their base colours.
            PassBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success).AddLuminosity(-0.125);
            FailBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger);
            NABtn.BackgroundColor = Color.FromHex("707070");
            CreateWOButton.IsVisible = false;

            if (Inspection.Details[DetailIndex].WorkOrderId != 0)
            {
                ViewWOButton.IsVisible = true;
            }
            else
            {
                ViewWOButton.IsVisible = false;
            }
        }

        void SetBtnUIFail()
        {
            FailBtn.Text = "\uF00D";
            PassBtn.Text = Locale.pass;
            PassBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
            FailBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger).AddLuminosity(-0.125);
            NABtn.BackgroundColor = Color.FromHex("707070");

            if (Inspection.Details[DetailIndex].WorkOrderId != 0)
            {
                ViewWOButton.IsVisible = true;
                CreateWOButton.IsVisible = false;
            }
            else
            {
                ViewWOButton.IsVisible = false;
                CreateWOButton.IsVisible = true;
            }
        }

        void SetBtnUINA()
        {
            FailBtn.Text = Locale.fail;
            PassBtn.Text = Locale.pass;
            NABtn.Text = EnumsHelper.GetDescription(IconSet.fa_Minus).ToString();
            PassBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
            FailBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger);
            NABtn.BackgroundColor = Color.FromHex("707070").AddLuminosity(-0.125);
            CreateWOButton.IsVisible = false;

            if (Inspection.Details[DetailIndex].WorkOrderId != 0)
            {
                ViewWOButton.IsVisible = true;
            }
            else
            {
                ViewWOButton.IsVisible = false;
            }
        }

        /// <summary>
        /// Pass and NA record the result and move on to the next detail. Fail records it but stays,
        /// leaving Create WO, notes and photos reachable for that detail.
        /// </summary>
        void PassBtnClicked(object sender, EventArgs e)
        {
            SetBtnUIPass();
            Inspection.Details[DetailIndex].Result = DetailResultEnum.Pass;
            NextBtnClicked();
        }

        void FailBtnClicked(object sender, EventArgs e)
        {
            SetBtnUIFail();
            Inspection.Details[DetailIndex].Result = DetailResultEnum.Fail;
        }

        void NaBtnClicked(object sender, EventArgs e)
        {
            SetBtnUINA();
            Inspection.Details[DetailIndex].Result = DetailResultEnum.NA;
            NextBtnClicked();
        }

        /// <summary>
        /// iOS counterpart of the secondary toolbar items. It builds the same options under the
        /// same conditions and runs the matching action. The action sheet returns the chosen text,
        /// so choices are matched against the localized strings; cancel or dismissal matches
        /// nothing.
        /// </summary>
        async void MoreOptionsBtnClicked()
        {
            var menuOptions = new List<string>();

            menuOptions.Add(Locale.viewContacts);

            if (FMSession.TeamId > 0 && (IsAssignedToMe || IsUnassigned) && !ReadOnly && FMSession.CheckElementPermission("FM_ASSIGNWORK"))
            {
                menuOptions.Add(Locale.assignTo);
            }

            if (IsAssignedToMe && FMSession.CheckElementPermission("FM_INSPECTIONSIGNATURE") && (Inspection.SignatureSetup == null || Inspection.SignatureSetup.Count > 0 || Inspection.Signatures.Count > 0) && !ReadOnly)
            {
                menuOptions.Add(Locale.signature);
            }

            if (!ReadOnly)
            {
                menuOptions.Add(Locale.discardChanges);
            }

            string selectedOption = await DisplayActionSheet(
                Locale.chooseAction,
                Locale.cancel,
                null,
                menuOptions.ToArray()
            );

            if (Locale.viewContacts.Equals(selectedOption))
            {
                OpenContactsPage();
            }
            else if (Locale.assignTo.Equals(selectedOption))
            {
                AssignToTeamMember();
            }
            else if (Locale.signature.Equals(selectedOption))
            {
                SignatureBtnClicked();
            }
            else if (Locale.discardChanges.Equals(selectedOption))
            {
                RemoveInspection();
            }
        }

        /// <summary>
        /// Without a signature setup it opens the signature page directly, reusing the type of a
        /// single existing signature or else the Tenant type. With setups it opens the list page.
        /// Each signature saved there is merged into Inspection.Signatures, replacing one of the
        /// same type or being appended.
        /// </summary>
        async void SignatureBtnClicked()
        {
            if (Inspection.SignatureSetup == null || Inspection.SignatureSetup.Count == 0)
            {
                if (Inspection.Signatures.Count == 1)
                {
                    await Navigation.PushAsync(new SignaturePage(PointerTypeEnum.CommInspection, this.InspectionId, "", Inspection.Signatures[0].SignatureType));
                }
                else
                {
                    await Navigation.PushAsync(new SignaturePage(PointerTypeEnum.CommInspection, this.InspectionId, "", SignatureTypeEnum.Tenant));
                }
            }
            else
            {
                SignatureListPage listPage = new SignatureListPage(PointerTypeEnum.CommInspection, this.InspectionId);
                listPage.SignatureSaved += (o, e) =>
                {
                    if (Inspection.Signatures != null)
                    {
                        if (Inspection.Signatures.Count == 0 || Inspection.Signatures.FirstOrDefault(s => s.SignatureType == e.Signature.SignatureType) == null)
                        {
                            Inspection.Signatures.Add(e.Signature);
                        }
                        else
                        {
                            var overwriteIndex = Inspection.Signatures.FindIndex(s => s.SignatureType == e.Signature.SignatureType);
                            Inspection.Signatures[overwriteIndex] = e.Signature;
                        }
                    }
                };
                await Navigation.PushAsync(listPage);
            }
        }

        /// <summary>
        /// Seeds a new detail with a fresh local ID and the current detail's group and location,
        /// with Order equal to the highest Order in that group. HandleTaskAdded inserts it after
        /// the current detail once the add page reports it.
        /// </summary>
        async void AddTaskBtnClicked()
        {
            var currentDetail = Inspection.Details[DetailIndex];

            var addTask = new AddTaskPage(new InspectionDetail()
            {
                ID = DAL.GetNewInspectionDetailId(),
                CommInspectionId = currentDetail.CommInspectionId,
                GroupName = currentDetail.GroupName,
                BuildingId = currentDetail.BuildingId,
                FloorId = currentDetail.FloorId,
                UnitId = currentDetail.UnitId,
                EquipmentId = currentDetail.EquipmentId,
                Order = Inspection.Details.Where(d => d.GroupName.Equals(currentDetail.GroupName)).Max(d => d.Order)
            });
            addTask.AdhocTaskAdded += HandleTaskAdded;

            await Navigation.PushAsync(addTask);
        }

        /// <summary>
        /// Prefills a new work order from the current detail and opens the creation page;
        /// HandleWOCreated stores the created ID on the detail.
        /// </summary>
        async void CreateWOBtnClicked(object sender, EventArgs e)
        {
            var currentDetail = Inspection.Details[DetailIndex];

            // If the inspInspeciton Detail is tied to an equipment, create an equipment xref for the WO
            List<EquipmentWOXref> equipments = null;
            long woId = new WorkOrderDAL().GetNewWorkOrderID();

            if (currentDetail.EquipmentId > 0)
            {
                equipments = new List<EquipmentWOXref>() {
                    new EquipmentWOXref {
                        EquipmentId = currentDetail.EquipmentId,
                        EquipmentName = currentDetail.EquipmentName,
                        EquipmentDescription = currentDetail.EquipmentDescription,
                        ParentEquipmentName = currentDetail.ParentEquipmentId > 0 ? currentDetail.ParentEquipmentName : "",
                        WorkOrderId = woId
                    }
                };
            }

            // Location falls back from the detail to its equipment, then to the parent equipment,
            // then to the inspection, taking the first value above zero. With no detail building
            // and an equipment building of 7, building 7 is used. Floor has no inspection fallback
            // and may end at zero.
            long buildingId = currentDetail.BuildingId > 0
                ? currentDetail.BuildingId
                : currentDetail.EquipmentBuildingId > 0 ? currentDetail.EquipmentBuildingId :
                currentDetail.ParentEquipmentBuildingId > 0 ? currentDetail.ParentEquipmentBuildingId : Inspection.BuildingId;

            long floorId = currentDetail.FloorId > 0
                ? currentDetail.FloorId
                : currentDetail.EquipmentFloorId > 0 ? currentDetail.EquipmentFloorId : currentDetail.ParentEquipmentFloorId;

            long unitId = currentDetail.UnitId > 0
                ? currentDetail.UnitId
                : currentDetail.EquipmentUnitId > 0 ? currentDetail.EquipmentUnitId :
                currentDetail.ParentEquipmentUnitId > 0 ? currentDetail.ParentEquipmentUnitId : Inspection.UnitId;

            // The brief description is cut to its first 35 characters.
            string descPrefill = Locale.inspNum + Inspection.ID + ", " + currentDetail.GroupName + ", " + currentDetail.Description;
            if (descPrefill.Length > 35)
            {
                descPrefill = descPrefill.Substring(0, 35);
            }

            // The origin code and description mark the work order as created from a mobile
            // inspection, and Status uses the Call constant.
            WorkOrder prefill = new WorkOrder
            {
                ID = woId,
                PropertyId = Inspection.PropertyId,
                PropertyName = Inspection.PropertyName,
                BuildingId = buildingId,
                FloorId = floorId,
                UnitId = unitId,
                TenantId = Inspection.TenantId,
                TenantName = Inspection.TenantName,
                TechnicianNotes = currentDetail.Notes,
                CommInspectionDetailSourceId = currentDetail.ID,
                Category = Inspection.Category,
                CallerName = FMSession.Employee.FullName,
                BriefDescription = descPrefill,
                ProblemDescription = Locale.createdFromInspNum + Inspection.ID + ", " +
                        Locale.group + ": " + currentDetail.GroupName + ", " +
                        Locale.task + ": " + currentDetail.Description,
                Status = STATUS_CALL,
                WOOriginCode = "XI",
                WOOriginDesc = "Mobile FM Inspection",
                EquipmentList = equipments
            };

            // Codes are looked up only for IDs above zero.
            if (buildingId > 0)
            {
                prefill.BuildingCode = SetupDAL.GetCodeForBuilding(prefill.BuildingId);
            }

            if (floorId > 0)
            {
                prefill.FloorCode = SetupDAL.GetCodeForFloor(prefill.FloorId);
            }

            if (unitId > 0)
            {
                prefill.UnitCode = SetupDAL.GetCodeForUnit(prefill.UnitId);
            }

            NewWOPage newWOPage = new NewWOPage(prefill);
            newWOPage.WOCreated += HandleWOCreated;
            await Navigation.PushAsync(newWOPage);

        }

        /// <summary>
        /// Storing the ID and reapplying the fail layout hides Create and shows View for this
        /// detail.
        /// </summary>
        void HandleWOCreated(object sender, WOCreatedEventArgs e)
        {
            Inspection.Details[DetailIndex].WorkOrderId = e.woId;
            SetBtnUIFail();
        }

        async void ViewWOBtnClicked(object sender, EventArgs e)
        {
            if (Inspection.Details[DetailIndex].WorkOrderId != 0)
            {
                WOPage page = new WOPage(Inspection.Details[DetailIndex].WorkOrderId, ReadOnly);
                await Navigation.PushAsync(page);
            }
        }

        /// <summary>
        /// Only inspection-detail additions are handled. The stored detail is read and inserted
        /// right after the current one, and the position text is refreshed. The view stays on the
        /// same detail, and the next arrow reaches the new one.
        /// </summary>
        void HandleTaskAdded(object sender, AdhocTaskAddedEventArgs e)
        {
            if (e != null)
            {
                if (e.Type == PointerTypeEnum.CommInspectionDetail)
                {
                    var newDetail = DAL.GetInspectionDetail(e.Id);
                    Inspection.Details.Insert(DetailIndex + 1, newDetail);

                    Count.Text = string.Format("(" + Locale.of + ")", DetailIndex + 1, Inspection.Details.Count);
                }
            }
        }

        async void DocumentsBtnClicked()
        {
            await Navigation.PushAsync(new AttachmentListPage(Inspection.Details[DetailIndex]));
        }

        /// <summary>
        /// Edits the inspection-level technician notes in a modal page; HandleTechNotesAdded copies
        /// the saved text back.
        /// </summary>
        async void TechNotesBtnClicked()
        {
            UpdateTechNotesPage updateNextPage = new UpdateTechNotesPage(Inspection, ReadOnly);
            updateNextPage.NoteAdded += HandleTechNotesAdded;
            await Navigation.PushModalAsync(updateNextPage);
        }

        void HandleTechNotesAdded(object sender, NotesSavedEventArgs e)
        {
            if (e != null)
            {
                Inspection.TechnicianNotes = e.Notes;
            }
        }

        async void NotesBtnClicked()
        {
            UpdateTechNotesPage updateNextPage = new UpdateTechNotesPage(Inspection.Details[DetailIndex], ReadOnly);
            updateNextPage.NoteAdded += HandleNoteAdded;
            await Navigation.PushModalAsync(updateNextPage);
        }

        /// <summary>
        /// Copies the saved notes to the current detail. The badge count rises only when the editor
        /// reports that a note was added.
        /// </summary>
        void HandleNoteAdded(object sender, NotesSavedEventArgs e)
        {
            InspectionDetail detail = Inspection.Details[DetailIndex];
            if (e != null)
            {
                detail.Notes = e.Notes;
                if (e.Added)
                {
                    detail.NotesCount++;
                }
                NotesBadge.Text = detail.NotesCount.ToString();
            }
        }

        /// <summary>
        /// Adds photos to the current detail from camera or gallery after the needed permission is
        /// granted. The camera path also requests location permission when its status is still
        /// Unknown. One photo, or each of several file paths, goes through SaveImageAsync, stopping
        /// at the first that returns false. Exceptions show an alert, and finally always hides the
        /// progress dialog.
        /// </summary>
        async void ImageBtnClicked()
        {
            var mDetail = Inspection.Details[DetailIndex];
            try
            {
                var cameraProvider = DependencyService.Get<IFMCameraProvider>();
                FMCameraResult result = null;

                string selectedOption = await DisplayActionSheet(
                    Locale.photos,
                    Locale.cancel,
                    null,
                    new string[] { Locale.addFromCamera, Locale.addFromGallery }
                );

                if (Locale.addFromCamera.Equals(selectedOption))
                {
                    if (!DependencyService.Get<IPermissions>().CheckPermissionStatus(FMPermissionsEnum.Camera))
                    {
                        if (!await DependencyService.Get<IPermissions>().RequestPermissionsAsync(new FMPermissionsEnum[] { FMPermissionsEnum.Camera }))
                        {
                            await DisplayAlert(Locale.err_err, Locale.err_rsn_noPerm, Locale.ok);
                            return;
                        }
                    }

                    if (await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>() == Xamarin.Essentials.PermissionStatus.Unknown)
                    {
                        await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                    }

                    result = await cameraProvider.TakePicture();
                }
                else if (Locale.addFromGallery.Equals(selectedOption))
                {
                    if (!DependencyService.Get<IPermissions>().CheckPermissionStatus(FMPermissionsEnum.Storage))
                    {
                        if (!await DependencyService.Get<IPermissions>().RequestPermissionsAsync(new FMPermissionsEnum[] { FMPermissionsEnum.Storage }))
                        {
                            await DisplayAlert(Locale.err_err, Locale.err_rsn_noPerm, Locale.ok);
                            return;
                        }
                    }
                    var fmGallery = new FMGallery();
                    result = await fmGallery.ChoosePhoto();
                }

                if (result != null)
                {
                    ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);

                    // A single result carries its own base64 data, while a multiple result carries
                    // file paths that the camera provider converts.
                    if (!result.IsMultiple)
                    {
                        if (!await SaveImageAsync(result.base64data, mDetail))
                        {
                            ActivityIndicator.HideActivityIndicatorDialog();
                            return;
                        }
                    }
                    else
                    {
                        // A multiple result with no paths saves nothing.
                        if (result.FilePaths == null || result.FilePaths.Count <= 0)
                        {
                            ActivityIndicator.HideActivityIndicatorDialog();
                            return;
                        }

                        foreach (var path in result.FilePaths)
                        {
                            if (!await SaveImageAsync(cameraProvider.GetFileBase64String(path), mDetail))
                            {
                                ActivityIndicator.HideActivityIndicatorDialog();
                                return;
                            }
                        }
                    }

                    ActivityIndicator.HideActivityIndicatorDialog();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
            finally
            {
                ActivityIndicator.HideActivityIndicatorDialog();
            }
        }

        /// <summary>
        /// Uploads one base64 image as an attachment of the detail, named 'photo_&lt;guid&gt;.jpg'
        /// with a random GUID. On success it bumps the image count, updates the badge and adds the
        /// photo to the roll. On expired login it hides the dialog, returns to the root page and
        /// returns false. Any other failure throws the error message for the caller's catch.
        /// </summary>
        async Task<bool> SaveImageAsync(string imageBase64Data, InspectionDetail detail)
        {
            var attachmentDAL = new AttachmentDAL();
            var newAttachment = new Attachment
            {
                ID = attachmentDAL.GetNewAttachmentID(),
                ObjectType = PointerTypeEnum.CommInspectionDetail,
                ObjectId = detail.ID,
                FileName = string.Format("photo_{0}.jpg", Guid.NewGuid().ToString()),
                Data = imageBase64Data
            };

            var attachmentResponse = await attachmentDAL.SaveAttachment(newAttachment);

            if (attachmentResponse.AuthenticationRequired)
            {
                ActivityIndicator.HideActivityIndicatorDialog();
                await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                await Navigation.PopToRootAsync();
                return false;
            }

            if (attachmentResponse.Success && attachmentResponse.Item != null)
            {
                detail.ImageCount += 1;
                ImagesBadge.Text = Inspection.Details[DetailIndex].ImageCount.ToString();
                photoRoll.AddPhoto(attachmentResponse.Item);
            }
            else
            {
                throw new Exception(attachmentResponse.ErrorMessage);
            }

            return true;
        }

        /// <summary>
        /// Moves forward one detail and rebuilds the task view. Past the last detail the assignee
        /// gets the completion view, and anyone else stays where they are.
        /// </summary>
        void NextBtnClicked()
        {
            if (DetailIndex < Inspection.Details.Count - 1)
            {
                DetailIndex++;
                // need to reset the inner view
                BodyFrame.Content = GetTaskFrame();
            }
            else if(IsAssignedToMe)
            {
                BodyFrame.Content = GetCompletionFrame();
            }
        }

        /// <summary>
        /// Moves back one detail; on the first detail it does nothing.
        /// </summary>
        void PrevBtnClicked()
        {
            if (DetailIndex > 0)
            {
                DetailIndex--;
                BodyFrame.Content = GetTaskFrame();
            }
        }

        /// <summary>
        /// Toggles BodyFrame between the list view and the task view, rebuilding the target view
        /// each time and setting the chevron to match.
        /// </summary>
        void ToggleViewBtnClicked()
        {
            if (IsShowingTaskView)
            {
                BodyFrame.Content = GetListViewFrame();
                ToggleViewButton.Text = EnumsHelper.GetDescription(IconSet.fa_ChevronRight).ToString();
                IsShowingTaskView = false;
            }
            else
            {
                BodyFrame.Content = GetTaskFrame();
                ToggleViewButton.Text = EnumsHelper.GetDescription(IconSet.fa_ChevronDown).ToString();
                IsShowingTaskView = true;
            }
        }

        /// <summary>
        /// Opens the tapped detail from the list; the parameter is its index in Details.
        /// </summary>
        void ListViewDetailClicked(object index)
        {
            DetailIndex = (int)index;
            BodyFrame.Content = GetTaskFrame();
            ToggleViewButton.Text = EnumsHelper.GetDescription(IconSet.fa_ChevronDown).ToString();
        }

        void BackClicked(object sender, EventArgs e)
        {
            BodyFrame.Content = GetTaskFrame();
            ToggleViewButton.Text = EnumsHelper.GetDescription(IconSet.fa_ChevronDown).ToString();
        }

        /// <summary>
        /// Checks every detail against the enabled CommInspectionDefaultOptions rules and shows one
        /// alert listing all problems, then returns false. Per-detail messages carry the one-based
        /// detail number, and inspection-wide messages are added once each. With both rules
        /// enabled, a failed detail 3 without notes or photo yields two lines for detail 3.
        /// </summary>
        async Task<bool> IsValidToSave()
        {
            // validate details
            var detailErrors = new List<string>();
            var errors = new List<string>();
            if (Inspection.Details != null)
            {
                for (int i = 0; i < Inspection.Details.Count; i++)
                {
                    var detail = Inspection.Details[i];

                    if (CommInspectionDefaultOptions.failedDetailRequiresNote && detail.Result == DetailResultEnum.Fail && detail.NotesCount == 0)
                    {
                        detailErrors.Add(string.Format(Locale.err_rsn_failedDetailRequiresNote, i + 1));
                    }
                    if (CommInspectionDefaultOptions.failedDetailRequiresPhoto && detail.Result == DetailResultEnum.Fail && detail.ImageCount == 0)
                    {
                        detailErrors.Add(string.Format(Locale.err_rsn_failedDetailRequiresPhoto, i + 1));
                    }
                    if (CommInspectionDefaultOptions.failedDetailRequiresWO && detail.Result == DetailResultEnum.Fail && detail.WorkOrderId == 0)
                    {
                        detailErrors.Add(string.Format(Locale.err_rsn_failedDetailRequiresWO, i + 1));
                    }
                    // These rules also look at the overall result: they fire only for a Pass or
                    // for any set result. The Contains check keeps each message to a single entry.
                    if (CommInspectionDefaultOptions.cantPassIfFailedDetail && Inspection.Result == ResultEnum.Pass && detail.Result == DetailResultEnum.Fail && !errors.Contains(Locale.err_rsn_cantPassIfFailedDetail))
                    {
                        errors.Add(Locale.err_rsn_cantPassIfFailedDetail);
                    }
                    if (CommInspectionDefaultOptions.cantPassIfWOCreated && Inspection.Result == ResultEnum.Pass && detail.WorkOrderId != 0 && detail.Result != DetailResultEnum.NA && !errors.Contains(Locale.err_rsn_cantPassIfWOCreated))
                    {
                        errors.Add(Locale.err_rsn_cantPassIfWOCreated);
                    }
                    if (CommInspectionDefaultOptions.cantSetResultIfDetailUnresolved && Inspection.Result != ResultEnum.Unset && detail.Result == DetailResultEnum.Unset && !errors.Contains(Locale.err_rsn_cantSetResultIfDetailUnset))
                    {
                        errors.Add(Locale.err_rsn_cantSetResultIfDetailUnset);
                    }
                    // Required custom fields are checked unless the detail is NA, and only once
                    // the detail or the whole inspection has a result. Each empty required field
                    // adds a line.
                    if (detail.OTMData != null && detail.Result != DetailResultEnum.NA)
                    {
                        if (detail.Result != DetailResultEnum.Unset || Inspection.Result != ResultEnum.Unset)
                        {
                            foreach (var item in detail.OTMData)
                            {
                                if (item.ColumnRequired && string.IsNullOrWhiteSpace(item.Value))
                                {
                                    detailErrors.Add(string.Format(Locale.err_rsn_detailRequiresFields, i + 1));
                                }
                            }
                        }
                    }
                }
            }
            if (detailErrors.Count > 0 || errors.Count > 0)
            {
                // Detail messages and inspection-wide messages are each joined by newlines, with
                // one more newline between the two groups.
                await DisplayAlert(Locale.err_err, string.Join("\n", detailErrors) + "\n" + string.Join("\n", errors), Locale.ok);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates, then saves the inspection without completing it, and on success replaces the
        /// cached copy with a fresh read. The button is disabled while this runs, and finally
        /// re-enables it and hides the dialog on every path.
        /// </summary>
        async void SaveBtnClicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            try
            {
                if (btn != null)
                {
                    btn.IsEnabled = false;
                }

                if (!await IsValidToSave())
                {
                    return;
                }

                ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
                // Passes false as the third argument, while completion and reassignment pass true.
                DALResponse<Inspection> response = await DAL.SaveInspection(Inspection, true, false);

                if(response == null)
                {
                    await DisplayAlert(Locale.err_err, Locale.err_save, Locale.ok);
                    return;
                }

                if (response.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }

                if(response.Item == null)
                {
                    await DisplayAlert(Locale.err_err, response.ErrorMessage, Locale.ok);
                    return;
                }

                inspection = DAL.GetInspection(InspectionId);
                await DisplayAlert(Locale.saved, "", Locale.ok);

                if (btn != null)
                {
                    btn.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
                if (btn != null)
                {
                    btn.IsEnabled = true;
                }
            }
            finally
            {
                ActivityIndicator.HideActivityIndicatorDialog();
                if (btn != null)
                {
                    btn.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Assigns an unassigned inspection to the current employee with a scheduled date of now,
        /// saving a freshly read copy rather than the cached one. On success InitPage rebuilds the
        /// page, which rereads the inspection and so shows the assigned layout.
        /// </summary>
        async void PickupBtnClicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            try
            {
                if (btn != null)
                {
                    btn.IsEnabled = false;
                }

                DALResponse<Inspection> response = null;
                if (IsUnassigned)
                {
                    var insp = DAL.GetInspection(InspectionId);
                    if (insp != null)
                    {
                        insp.EmployeeAssignedId = FMSession.Employee.ID;
                        insp.ScheduledDate = DateTime.Now;
                    }
                    response = await DAL.SaveInspection(insp, true, false);
                }

                // The response stays null when the inspection already has an assignee, and that
                // case shows the generic save error.
                if(response == null)
                {
                    await DisplayAlert(Locale.err_err, Locale.err_save, Locale.ok);
                }
                else
                {
                    if (response.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }

                    if(response.Item == null)
                    {
                        await DisplayAlert(Locale.err_err, response.ErrorMessage, Locale.ok);
                    }
                    else
                    {
                        await DisplayAlert(Locale.success, Locale.pickedUpInsp, Locale.ok);
                        InitPage();
                    }
                }

                if (btn != null)
                {
                    btn.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
                if (btn != null)
                {
                    btn.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Completes the inspection. It requires an overall result and must pass IsValidToSave and
        /// the signature check. It closes any running clock, sets status Completed with the current
        /// time and saves with completion. On success it closes the clock record, notifies
        /// listeners and leaves the page.
        /// </summary>
        async void CompleteBtnClicked(object sender, EventArgs e)
        {
            try
            {
                CompleteButton.IsEnabled = false;
                if (Inspection.Result != ResultEnum.Unset)
                {
                    if (!await IsValidToSave())
                    {
                        return;
                    }

                    // Check Required Signatures exist
                    bool missingRequiredSignature = false;
                    // Each mandatory setup needs a signature of the same type with non-blank data.
                    // With a mandatory Tenant setup and only a technician signature, the check
                    // fails and completion stops.
                    if(Inspection.SignatureSetup != null)
                    {
                        foreach(SignatureSetup setup in Inspection.SignatureSetup)
                        {
                            if(setup.IsMandatory)
                            {
                                if(Inspection.Signatures != null && Inspection.Signatures.Count > 0)
                                {
                                    Signature sig = Inspection.Signatures.FirstOrDefault(s => s.SignatureType == setup.Type);
                                    if(sig == null || string.IsNullOrWhiteSpace(sig.SignatureData))
                                    {
                                        missingRequiredSignature = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    missingRequiredSignature = true;
                                    break;
                                }
                            }
                        }
                    }
                    if(missingRequiredSignature)
                    {
                        await DisplayAlert(Locale.err_err, Locale.err_rsn_checkReqSignatures, Locale.ok);
                        return;
                    }

                    ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_completeInsp);

                    // If there's a running clock, then it needs to be closed off
                    bool openClockClosed = false;
                    // A running clock of at least one minute is finished, with hours rounded to
                    // two decimals (95 minutes gives 1.58). A shorter one is dropped from the
                    // labor list instead of being saved.
                    if (PunchClockMode && NewLabor != null && NewLabor.LaborStartDateTime.HasValue)
                    {
                        decimal minutes = new decimal(DateTime.Now.Subtract(NewLabor.StartDateTime.Value).TotalMinutes);
                        if(minutes >= 1) {
                            NewLabor.LaborFinishDateTime = DateTime.Now;
                            NewLabor.Hours = Decimal.ToDouble(Decimal.Round((minutes / 60), 2));
                            openClockClosed = true;
                        }
                        else
                        {
                            Inspection.Labors.Remove(NewLabor);
                        }
                    }

                    // Set Completed and Save
                    Inspection.Status = STATUS_COMPLETED;
                    Inspection.CompletedDate = DateTime.Now;
                    DALResponse<Inspection> response = await DAL.SaveInspection(Inspection, true, true);
                    ActivityIndicator.HideActivityIndicatorDialog();

                    if(response == null)
                    {
                        await DisplayAlert(Locale.err_err, Locale.err_save, Locale.ok);
                        return;
                    }
                    
                    if (response.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }

                    if(response.Item == null)
                    {
                        await DisplayAlert(Locale.err_err, response.ErrorMessage, Locale.ok);
                        return;
                    }

                    await DisplayAlert(Locale.saved, "", Locale.ok);
                    // The clock record is closed only after a successful save, and the toast tells
                    // the user that the open clock was ended for them.
                    if (PunchClockMode && NewLabor != null)
                    {
                        SetupDAL.SetClockClosed(NewLabor);
                        if (openClockClosed)
                        {
                            DisplayToast(Locale.openClockClosed, ToastType.Information, Locale.attention);
                        }
                    }

                    InspectionUpdated?.Invoke(this, new InspectionUpdatedEventArgs(this.Inspection));
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert(Locale.err_err, Locale.err_rsn_statusReqInsp, Locale.ok);
                }

                CompleteButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                ActivityIndicator.HideActivityIndicatorDialog();
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
                CompleteButton.IsEnabled = true;
            }
            finally
            {
                CompleteButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Overall result setters for the completion view. Each marks its own button with a glyph
        /// and restores the other button's label, and neither does anything unless the current
        /// employee is the assignee.
        /// </summary>
        void CompletionPassBtnClicked(object sender, EventArgs e)
        {
            if (!IsAssignedToMe) return;

            CompletionPassBtn.Text = "\uF00C";
            CompletionFailBtn.Text = Locale.fail;
            Inspection.Result = ResultEnum.Pass;
        }

        void CompletionFailBtnClicked(object sender, EventArgs e)
        {
            if (!IsAssignedToMe) return;

            CompletionPassBtn.Text = Locale.pass;
            CompletionFailBtn.Text = "\uF00D";
            Inspection.Result = ResultEnum.Fail;
        }

        /// <summary>
        /// Reassigns the inspection to another member of the session's team, chosen by name from an
        /// action sheet that excludes the current employee. A running clock is closed or dropped as
        /// on completion, the inspection is saved and the page closes. With duplicate names, the
        /// first member with that name is used.
        /// </summary>
        async void AssignToTeamMember()
        {
            try
            {
                var team = new FacilityManager.DAL.TeamDAL().GetTeam(FMSession.TeamId);
                if (team == null)
                {
                    return;
                }
                var selected = await DisplayActionSheet(
                Locale.reassignTo,
                Locale.cancel,
                null,
                team.Employees.Where(e => e.EmployeeId != FMSession.Employee.ID).Select(e => e.EmployeeName).ToArray());

                var selectedEmployeeName = selected;
                // Dismissing the sheet gives null and cancel returns the cancel text; both stop
                // here without changes.
                if (selectedEmployeeName == null || Locale.cancel.Equals(selectedEmployeeName))
                {
                    return;
                }
                var selectedEmployeeID = team.Employees.First(e => e.EmployeeName.Equals(selectedEmployeeName)).EmployeeId;

                // Make the assignment
                Inspection.EmployeeAssignedId = selectedEmployeeID;
                Inspection.EmployeeName = selectedEmployeeName;

                bool openClockClosed = false;
                if (PunchClockMode && NewLabor != null && NewLabor.LaborStartDateTime.HasValue)
                {
                    decimal minutes = new decimal(DateTime.Now.Subtract(NewLabor.StartDateTime.Value).TotalMinutes);
                    if(minutes >= 1) {
                        NewLabor.LaborFinishDateTime = DateTime.Now;
                        NewLabor.Hours = Decimal.ToDouble(Decimal.Round((minutes / 60), 2));
                        openClockClosed = true;
                    }
                    else
                    {
                        Inspection.Labors.Remove(NewLabor);
                    }
                }

                ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
                // Saved with the same arguments as completion.
                DALResponse<Inspection> response = await DAL.SaveInspection(Inspection, true, true);
                ActivityIndicator.HideActivityIndicatorDialog();

                if (response.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }

                if (response.Item == null)
                {
                    await DisplayAlert(Locale.err_err, response.ErrorMessage, Locale.ok);
                    return;
                }

                if (PunchClockMode && NewLabor != null)
                {
                    SetupDAL.SetClockClosed(NewLabor);
                    if (openClockClosed)
                    {
                        DisplayToast(Locale.openClockClosed, ToastType.Information, Locale.attention);
                    }
                }

                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
        }

        async void OpenContactsPage()
        {
            await Navigation.PushAsync(new ContactLookupPage(Inspection.PropertyId, Inspection.TenantId));
        }

        /// <summary>
        /// After confirmation it closes any running clock record and fully deletes the inspection
        /// locally. A positive count notifies listeners and closes the page; zero shows an error.
        /// </summary>
        async void RemoveInspection()
        {
            if(await DisplayAlert(Locale.confirm, Locale.confirm_discardChanges, Locale.yes, Locale.cancel))
            {
                if (PunchClockMode && NewLabor != null)
                {
                    SetupDAL.SetClockClosed(NewLabor);
                }
                if (DAL.FullDelete(this.InspectionId) > 0)
                {
                    InspectionUpdated?.Invoke(this, new InspectionUpdatedEventArgs(this.Inspection));
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert(Locale.err_err, Locale.err_deleteInsp, Locale.ok);
                }
            }
        }

        /// <summary>
        /// Forwards taps on photos that have an attachment to ImageTapped, together with their roll
        /// position.
        /// </summary>
        void PhotoRoll_PhotoTapped(object sender, FMPhotoRoll.PhotoRollEventArgs e)
        {
            var attachment = e.Attachment;
            var photoIndex = e.PhotoIndex;

            if(attachment != null)
            {
                ImageTapped(attachment, photoIndex);
            }
        }

        /// <summary>
        /// A photo without data is downloaded and put back at its position in the roll. A photo
        /// that has data offers edit, view or delete. Edit replaces it at the same position through
        /// ImageUpdated, view opens the attachment page and delete goes to DeleteImage.
        /// </summary>
        async void ImageTapped(Attachment attachment, int photoIndex)
        {
            try
            {
                if (attachment.Data == null)
                {
                    var activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
                    var attachmentDAL = new AttachmentDAL();
                    activityIndicator.ShowActivityIndicatorDialog(Locale.load_download);
                    var response = await attachmentDAL.GetAttachmentData(attachment);
                    activityIndicator.HideActivityIndicatorDialog();

                    if(response == null)
                    {
                        await DisplayAlert(Locale.err_downloadAttachment, Locale.err_unknown, Locale.ok);
                        return;
                    }

                    if (response.AuthenticationRequired)
                    {
                        await this.DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    if(response.Success)
                    {
                        photoRoll.AddPhoto(response.Item, photoIndex);
                    } else
                    {
                        await DisplayAlert(Locale.err_downloadAttachment, response.ErrorMessage, Locale.ok);
                    }
                }
                else
                {
                    string selectedOption = await DisplayActionSheet(
                                            Locale.whichToDo,
                                            Locale.cancel,
                                            null,
                                            new string[] { Locale.edit, Locale.view, Locale.delete }
                                        );

                    if (selectedOption == Locale.edit)
                    {
                        ImageAnnotationPage imgEditPage = new ImageAnnotationPage(attachment);
                        imgEditPage.ImageUpdated += (System.Object sender, ImageUpdatedEventArgs args) => {
                            // replace with updated image
                            photoRoll.AddPhoto(args.Attachment, photoIndex);
                        };
                        await Navigation.PushAsync(imgEditPage);
                    }
                    else if (selectedOption == Locale.view)
                    {
                        await Navigation.PushAsync(new AttachmentPage(attachment.ID));
                    }
                    else if (selectedOption == Locale.delete)
                    {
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
        /// After confirmation it deletes the attachment, removes it from the roll and lowers the
        /// detail's image count. The badge shows the new count, or is blank at zero.
        /// </summary>
        async void DeleteImage(Attachment attachment, int photoIndex)
        {
            AttachmentDAL attachmentDAL = new AttachmentDAL();
            try
            {
                if (await DisplayAlert(Locale.confirm_deletePhoto, attachment.FileName, Locale.yes, Locale.no))
                {
                    ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_delete);
                    var response = await attachmentDAL.DeleteAttachment(attachment);
                    ActivityIndicator.HideActivityIndicatorDialog();

                    if (response)
                    {
                        photoRoll.RemovePhoto(photoIndex);
                        inspection.Details[DetailIndex].ImageCount -= 1;
                        var newImageCount = inspection.Details[DetailIndex].ImageCount;
                        if (newImageCount > 0)
                        {
                            ImagesBadge.Text = newImageCount.ToString();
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
                await DisplayAlert(Locale.err_download, Locale.err_rsn_chckConn, Locale.ok);
            }
        }

    }
}
