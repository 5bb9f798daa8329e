/*
 * Shows one preventive-maintenance record (PM) and lets the assigned employee step through its
 * tasks, set a pass, fail or corrected result on each, attach notes, photos and work orders, log
 * labor, then set an overall result and complete the PM. The PM is loaded lazily through PMDAL and
 * cached in the pm field. InitPage builds the header card, the footer buttons and BodyFrame, whose
 * Content is swapped between the safety-information, task, list and completion frames.
 * CurrentDetailIndex is shared state that every task handler reads to find the task on screen.
 * Handlers change the PM in memory, and SaveBtnClicked or CompleteBtnClicked persist it through
 * SavePM after IsValidToSave passes. In punch-clock mode NewLabor holds the running clock from
 * StartBtnClicked until a stop, reassignment, completion or discard closes it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FacilityManager.Controls;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.Views;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using SignaturePad.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Controls;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using Attachment = FacilityManager.Models.Attachment;
using Locale = FacilityManager.LocalizationResources.Locale;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;

namespace FacilityManager.Pages
{
    /// <summary>
    /// One page instance serves one PM. It passes zero and empty strings to the shared base page,
    /// and both constructors build the whole view tree at once.
    /// </summary>
    public class PMPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Status strings compared with PM.Status and written to the PM and to new work orders.
        /// Call is the status given to a work order created from a failed task.
        /// </summary>
        private const string STATUS_CALL = "Call";
        private const string STATUS_COMPLETED = "Completed";
        private const string STATUS_CANCELED = "Canceled";

        /// <summary>
        /// The spinner is created by GetLaborFrame and toggled by the labor handlers. Those
        /// handlers therefore rely on a labor frame having been built before the user can reach
        /// them.
        /// </summary>
        ActivityIndicator UpdateActivityIndicator = null;
        PMDAL dal;
        /// <summary>
        /// Created on first use and reused for the life of the page. The other lazy properties
        /// below follow the same pattern.
        /// </summary>
        PMDAL DAL
        {
            get
            {
                if (dal == null)
                {
                    dal = new PMDAL();
                }
                return dal;
            }
        }
        /// <summary>
        /// Id of the PM on show. Either constructor sets it once, and it is used for reloads, new
        /// labor entries, the sync log, new tasks and full deletion.
        /// </summary>
        private long PMId;
        /// <summary>
        /// Busy dialog resolved from the dependency service when the page object is created. Field
        /// initializers run before the constructor body, so it exists before InitPage. Save, labor
        /// and image handlers share it.
        /// </summary>
        protected IActivityIndicatorDialog ActivityIndicator = DependencyService.Get<IActivityIndicatorDialog>();

        /// <summary>
        /// True while BodyFrame shows a task frame rather than the grouped list.
        /// ToggleViewBtnClicked flips it and ListViewDetailClicked sets it back to true. The
        /// safety-information and completion frames leave it unchanged.
        /// </summary>
        bool IsShowingTaskView = true;
        PM pm;
        /// <summary>
        /// When pm is null, the PM is read from the DAL by PMId and cached. Code that sets pm to
        /// null (InitPage with no argument) or to a fresh copy (after a save) changes what every
        /// later access returns. Views already built keep references to the PMDetail objects of the
        /// earlier copy.
        /// </summary>
        PM PM
        {
            get
            {
                if (pm == null)
                {
                    pm = DAL.GetPM(PMId);
                }
                return pm;
            }
        }
        talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// Keeps a reference to the shared theme style sheet. Every color and font size on the page
        /// is read from its Variables.
        /// </summary>
        talrarelMobileStyleSheet talrarelStyle
        {
            get
            {
                if (_talrarelStyle == null)
                {
                    _talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle;
                }
                return _talrarelStyle;
            }
        }

        SetupDAL setupDal;
        SetupDAL SetupDAL
        {
            get
            {
                if (setupDal == null)
                {
                    setupDal = new SetupDAL();
                }
                return setupDal;
            }
        }

        /// <summary>
        /// Read once from setup data. It supplies the default labor hour that the hours picker
        /// selects on build and after each Add.
        /// </summary>
        MobileDefaultOptions mMobileDefaultOptions;
        MobileDefaultOptions MobileDefaultOptions
        {
            get
            {
                if (mMobileDefaultOptions == null)
                {
                    mMobileDefaultOptions = SetupDAL.GetMobileDefaultOptions();
                }
                return mMobileDefaultOptions;
            }
        }

        /// <summary>
        /// Read once per page. Its flags switch the individual rules in IsValidToSave on or off.
        /// </summary>
        PMDefaultOptions mPMDefaultOptions;
        PMDefaultOptions PMDefaultOptions
        {
            get
            {
                if (mPMDefaultOptions == null)
                {
                    mPMDefaultOptions = SetupDAL.GetPMDefaultOptions();
                }
                return mPMDefaultOptions;
            }
        }

        bool? _punchClockMode;
        bool PunchClockMode
        {
            get
            {
                if (!_punchClockMode.HasValue)
                {
                    // Punch-clock mode is on unless the session has the element that disables it.
                    // The value is read once per page instance.
                    _punchClockMode = !FMSession.CheckElementPermission("FM_DISABLELABORPUNCHCLOCKMODE");
                }
                return _punchClockMode.Value;
            }
        }

        /// <summary>
        /// Set only by the second constructor. When true, the footer, labor frame, image tap target
        /// and most menu actions are left out, and the task buttons are disabled.
        /// </summary>
        private bool ReadOnly;

        /// <summary>
        /// Compares the PM's assignee with the session employee. It reads PM on each call, so after
        /// the pickup reload it reflects the new assignee.
        /// </summary>
        bool IsAssignedToMe
        {
            get
            {
                return PM.EmployeeAssignedId == FMSession.Employee.ID;
            }
        }

        /// <summary>
        /// An assignee id of 0 means nobody holds the PM. This and IsAssignedToMe can both be false
        /// when the PM belongs to another employee, and several checks treat that case differently
        /// from the unassigned one.
        /// </summary>
        bool IsUnassigned
        {
            get
            {
                return PM.EmployeeAssignedId == 0;
            }
        }

        /// <summary>
        /// Container whose Content is replaced each time the user moves between frames. The frame
        /// builders return new views on every call, so no frame view is reused.
        /// </summary>
        talrarelFrame BodyFrame;
        /// <summary>
        /// Zero-based index into PM.Details of the task on screen. Every task handler reads it, so
        /// it has to match the frame shown. InitPage does not reset it, so the rebuild after pickup
        /// keeps the same task.
        /// </summary>
        int CurrentDetailIndex = 0;
        talrarelLabel ToggleViewButton;
        /// <summary>
        /// Choices for the continue-on picker. InitAdhocRecurrenceOptions builds them once from the
        /// constructor, and they are not rebuilt when tasks are added later.
        /// </summary>
        List<RecurrenceModel> AdhocRecurrenceOptions;
        /// <summary>
        /// Footer buttons created in InitPage. Save and Complete share one grid cell, and the frame
        /// builders decide which of the two is visible.
        /// </summary>
        talrarelButton SaveButton, PickupButton, CompleteButton;
        talrarelLabel Count;
        /// <summary>
        /// Per-task result buttons, recreated by every GetTaskFrame call. The SetBtnUI methods and
        /// click handlers act on the set from the frame built last.
        /// </summary>
        talrarelButton PassBtn, FailBtn, CorrectedBtn;
        talrarelLabel CreateWOButton;
        talrarelButton ViewWOButton;
        talrarelButton CompletionPassBtn, CompletionFailBtn;
        /// <summary>
        /// Badges of the frame built last. The note, image and delete handlers update them directly
        /// instead of rebuilding the frame.
        /// </summary>
        talrarelBadge DocumentsBadge, NotesBadge, ImagesBadge;
        /// <summary>
        /// Photo strip of the current task frame. Saves, downloads, edits and deletes update it in
        /// place by index.
        /// </summary>
        FMPhotoRoll photoRoll;

        /// <summary>
        /// Raised after labor changes, completion and discard so the caller can refresh. The
        /// argument carries this page's current PM object.
        /// </summary>
        public event EventHandler<PMUpdatedEventArgs> PMUpdated;

        /// <summary>
        /// The running punch-clock entry for this user, or null when no clock runs. InitPage and
        /// StartBtnClicked set it, and a successful stop clears it. Reassignment, completion and
        /// discard close it without clearing it.
        /// </summary>
        PMLabor NewLabor;
        /// <summary>
        /// Labor controls recreated by each GetLaborFrame call. The punch-clock handlers update the
        /// instances from the latest build.
        /// </summary>
        talrarelStackLayout RunningClockStack;
        talrarelLabel RunningClockStartLabel, LaborHeaderLabel;
        /// <summary>
        /// Copied from the skill picker in its change handler. Manual hours take their rate
        /// description and pay and charge rates from it, and the clock entry takes its rate
        /// description.
        /// </summary>
        Skill SelectedSkill;
        List<Skill> SkillsList = new List<Skill>();
        talrarelButton ViewLaborButton, PunchClockButton;
        /// <summary>
        /// Last value chosen in the hours picker. Zero means nothing usable is selected, and
        /// UpdateBtnClicked then does nothing.
        /// </summary>
        double HoursSelected;
        Picker SkillsPicker, HoursPicker;

        /// <summary>
        /// Builds the page from an id, so the PM is loaded lazily on the first PM access inside
        /// InitAdhocRecurrenceOptions. ReadOnly stays false on this path. The item is marked seen
        /// in the sync log before the page is built.
        /// </summary>
        public PMPage(long id) : base(0, "", "")
        {
            PMId = id;
            Title = Locale.pm;
            iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
            Padding = 0;
            (new SyncLogDAL()).MarkItemSeen(LogTypeEnum.PM, id);
            // Must run before InitPage, because GetTaskFrame binds the continue-on picker to
            // AdhocRecurrenceOptions. The same order appears in the other constructor.
            InitAdhocRecurrenceOptions();
            InitPage();
        }

        /// <summary>
        /// Uses the given PM object without a reload, and InitPage(pm) keeps it as the cached copy.
        /// pm must not be null, because its ID is read first.
        /// </summary>
        public PMPage(PM pm, bool readOnly = false) : base(0, "", "")
        {
            PMId = pm.ID;
            this.pm = pm;
            Title = Locale.pm;
            iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
            Padding = 0;
            this.ReadOnly = readOnly;
            (new SyncLogDAL()).MarkItemSeen(LogTypeEnum.PM, PMId);
            InitAdhocRecurrenceOptions();
            InitPage(pm);
        }

        /// <summary>
        /// Setting pm to the argument resets the cached PM. With no argument, as after pickup, the
        /// next PM access reloads from the DAL, so the page rebuilds from stored data.
        /// </summary>
        void InitPage(PM initPM = null)
        {
            pm = initPM;

            // An unfinished, not-deleted entry for this user counts as the running clock, so Stop
            // is shown when the page reopens.
            if (PunchClockMode)
            {
                NewLabor = PM.Labors.FirstOrDefault(l => l.PersonId == FMSession.Employee.ID && !l.FinishDateTime.HasValue && !l.IsDeleted);
            }

            // Skills of the PM's property feed the skill picker in the labor frame. They are
            // reloaded each time InitPage runs.
            SkillsList = SetupDAL.GetSkills(PM.PropertyId);

            // InitPage can run again after pickup, so the old toolbar items are cleared first to
            // avoid duplicates.
            if (ToolbarItems.Count > 0)
            {
                ToolbarItems.Clear();
            }

            // iOS gets one button that opens an action sheet. Other platforms get secondary menu
            // items. The conditions here must match MoreOptionsBtnClicked.
            if (Device.RuntimePlatform == Device.iOS)
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    IconImageSource = "icon_more_dots.png",
                    Command = new Command(MoreOptionsBtnClicked),
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0
                });
            }
            else
            {
                ToolbarItems.Add(new ToolbarItem { Text = Locale.viewContacts, Command = new Command(OpenContactsPage), Order = ToolbarItemOrder.Secondary });

                // Assign is offered when the user has a team, the PM is theirs or unassigned, the
                // page is writable and the assign permission is held. MoreOptionsBtnClicked
                // repeats this test for iOS.
                if (FMSession.TeamId > 0 && (IsAssignedToMe || IsUnassigned) && !ReadOnly && FMSession.CheckElementPermission("FM_ASSIGNWORK"))
                {
                    ToolbarItems.Add(new ToolbarItem { Text = Locale.assignTo, Command = new Command(AssignToTeamMember), Order = ToolbarItemOrder.Secondary });
                }

                if (IsAssignedToMe && !ReadOnly)
                {
                    ToolbarItems.Add(new ToolbarItem { Text = Locale.signature, Command = new Command(SignatureBtnClicked), Order = ToolbarItemOrder.Secondary});
                }

                if (!ReadOnly)
                {
                    // Discard runs RemovePM, which asks for confirmation and then deletes the PM's
                    // local copy.
                    ToolbarItems.Add(new ToolbarItem { Text = Locale.discardChanges, Command = new Command(RemovePM), Order = ToolbarItemOrder.Secondary});
                }
            }

            // Top card layout: equipment name and description, PM number and due date, recurrence
            // names, property name with an optional notebook link, then model and serial.
            var body = new talrarelFrame { BackgroundColor = Color.White, Padding = 16, Margin = 0, BorderThickness = 1, BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider) };
            var taskInfo = new talrarelStackLayout { Orientation = StackOrientation.Vertical, Padding = 0, Margin = 0 };

            // Five auto-height rows in column 0 hold name, description, title, recurrence list and
            // property footer. Column 1, row 0 holds the notes and view-toggle icons.
            var headerInfo = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }, ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } }, RowSpacing = 0 };
            var name = PM.EquipmentName;
            var description = PM.EquipmentDescription;
            // A PM without a recurrence date shows DateTime.MinValue formatted as a short date.
            var datestring = string.Format("{0} {1}", Locale.due, PM.RecurrenceDate.GetValueOrDefault().ToString("d", CultureInfo.CurrentUICulture));
            // Example: PM 42 gives the pmNum label, then 42 and a colon, then the due label and
            // the short date in the UI culture.
            var title = $"{Locale.pmNum}{PM.ID}: {datestring}";
            headerInfo.Children.Add(new talrarelLabel { FontSize = 16, Text = name, Margin = 0, TextColor = Color.Black }, 0, 0);
            headerInfo.Children.Add(new talrarelLabel { FontSize = 12, Text = description, Margin = 0, TextColor = Color.Gray }, 0, 1);
            headerInfo.Children.Add(new talrarelLabel { Margin = 0, FontSize = 14, TextColor = Color.Black, Text = title }, 0, 2);

            // Lists each distinct recurrence name used by template tasks. Ad-hoc tasks (id 0) are
            // left out.
            var details = PM.Details.Where(d => d.PMTemplateRecurrenceId > 0).Select(d => d.PMTemplateRecurrenceName).Distinct();
            var detailsString = string.Join(", ", details);
            headerInfo.Children.Add(new talrarelLabel { FontSize = 12, TextColor = Color.Black, Text = detailsString }, 0, 3);

            // Tapping opens the PM-level technician notes in a modal page. HandleTechNotesAdded
            // stores the text that comes back.
            var techNotesBtn = new talrarelLabel { FontSize = 24, Text = "\uF044", FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(), Margin = 0, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info), HorizontalTextAlignment = TextAlignment.Center };
            techNotesBtn.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(TechNotesBtnClicked) });

            // Starts on the grid icon, which matches IsShowingTaskView being true.
            // ToggleViewBtnClicked and ListViewDetailClicked keep the icon in step with the view.
            ToggleViewButton = new talrarelLabel { FontSize = 20, FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(), Margin = 0, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info), HorizontalTextAlignment = TextAlignment.Center, Text = EnumsHelper.GetDescription(TALRAREL.Mobile.Utils.IconSet.fa_ThLarge).ToString() };
            ToggleViewButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(ToggleViewBtnClicked) });

            var headerBtns = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = 0, Padding = 0, Spacing = 16 };
            headerBtns.Children.Add(techNotesBtn);
            headerBtns.Children.Add(ToggleViewButton);

            headerInfo.Children.Add(headerBtns, 1, 0);

            var footer = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, Margin = 0, Padding = 0, Spacing = 10 };
            footer.Children.Add(new talrarelLabel { FontSize = 12, TextColor = Color.Black, Text = PM.PropertyName });

            // The notebook icon appears only when the property record exists and has notebook
            // text. Tapping it opens that text in an HTML viewer page.
            var pmProp = SetupDAL.GetProperty(PM.PropertyId);

            if (pmProp != null && !string.IsNullOrWhiteSpace(pmProp.Notebook))
            {
                var notebook = new talrarelLabel
                {
                    FontFamily = MaterialIconsUtil.GetMIPlatformFontFamily(),
                    FontSize = 18,
                    TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                    Text = EnumsHelper.GetDescription(TALRAREL.Mobile.Utils.IconSet.md_Description).ToString(),
                    Padding = 0,
                    Margin = 0
                };
                notebook.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        await Navigation.PushAsync(new HTMLViewerPage(Locale.propNotebook, pmProp.Notebook));
                    })
                });
                footer.Children.Add(notebook);
            }

            headerInfo.Children.Add(footer, 0, 4);

            taskInfo.Children.Add(headerInfo);

            // Model and serial fill columns from the left. With both, model takes column 0 and
            // serial column 1. With only a serial, it takes column 0. Row 0 holds the caption and
            // row 1 the value.
            var equipmentInfo = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }, ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star } }, RowSpacing = 0 };

            if (!string.IsNullOrWhiteSpace(PM.EquipmentModel))
            {
                equipmentInfo.Children.Add(new talrarelLabel { LabelType = LabelTypes.ItemSubTitle, Text = Locale.modelNum }, 0, 0);
                equipmentInfo.Children.Add(new talrarelLabel { LabelType = LabelTypes.ItemSubTitle, TextColor = Color.Black, Text = PM.EquipmentModel }, 0, 1);
                if (!string.IsNullOrWhiteSpace(PM.EquipmentSerial))
                {
                    equipmentInfo.Children.Add(new talrarelLabel { LabelType = LabelTypes.ItemSubTitle, Text = Locale.serialNum }, 1, 0);
                    equipmentInfo.Children.Add(new talrarelLabel { LabelType = LabelTypes.ItemSubTitle, TextColor = Color.Black, Text = PM.EquipmentSerial }, 1, 1);
                }
            }
            else if (!string.IsNullOrWhiteSpace(PM.EquipmentSerial))
            {
                equipmentInfo.Children.Add(new talrarelLabel { LabelType = LabelTypes.ItemSubTitle, Text = Locale.serialNum }, 0, 0);
                equipmentInfo.Children.Add(new talrarelLabel { LabelType = LabelTypes.ItemSubTitle, TextColor = Color.Black, Text = PM.EquipmentSerial }, 0, 1);
            }

            taskInfo.Children.Add(equipmentInfo);
            body.Content = taskInfo;

            // The footer buttons have to exist before GetInformationFrame and GetTaskFrame run,
            // because both set their visibility.
            SaveButton = new talrarelButton { Text = Locale.save, IsPrimary = true };
            SaveButton.Clicked += SaveBtnClicked;

            PickupButton = new talrarelButton { Text = Locale.pickup, IsPrimary = true };
            PickupButton.Clicked += PickupBtnClicked;

            // Complete starts hidden, and only GetCompletionFrame makes it visible. Its enabled
            // state is fixed here from assignment and read-only mode, and CompleteBtnClicked
            // re-enables it in its finally block.
            CompleteButton = new talrarelButton { IsPrimary = true, Text = Locale.complete, IsVisible = false, IsEnabled = (IsAssignedToMe && !ReadOnly) };
            CompleteButton.Clicked += CompleteBtnClicked;

            var buttonsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = GridLength.Star}
                },
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto}
                }
            };
            var footerFrame = new talrarelFrame { Padding = 16, Margin = 0, BackgroundColor = Color.White, BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider), VerticalOptions = LayoutOptions.EndAndExpand, BorderThickness = 1 };
            // Unassigned PMs get Pickup in place of Save. An assigned PM, including one held by
            // another employee, gets Save.
            if (IsUnassigned)
            {
                if (FMSession.CheckElementPermission("FM_PICKUPUNASSIGNEDWORK"))
                {
                    buttonsGrid.Children.Add(PickupButton, 0, 0);
                }
                else
                {
                    // A user who cannot pick up unassigned work gets no footer action. Complete is
                    // still added but hidden.
                    buttonsGrid.IsVisible = false;
                }
            }
            else
            {
                buttonsGrid.Children.Add(SaveButton, 0, 0);
                // Save is disabled in read-only mode. The footer is also left out of the page in
                // that mode.
                SaveButton.IsEnabled = !ReadOnly;
            }

            // Complete shares cell 0,0 with Save or Pickup. The frame builders show one and hide
            // the other: completion frame shows Complete, all other frames show Save.
            buttonsGrid.Children.Add(CompleteButton, 0, 0);

            footerFrame.Content = buttonsGrid;

            // Safety information comes before the first task when any custom field has text. OK on
            // that screen moves on to the task frame.
            View taskDetailsFrame = GetInformationFrame();
            if (taskDetailsFrame == null)
            {
                taskDetailsFrame = GetTaskFrame();
            }
            BodyFrame = new talrarelFrame { Margin = 0, Padding = 10, Content = taskDetailsFrame };

            // Only BodyFrame scrolls. The header card stays above it, and the footer comes after
            // it in the outer stack.
            var bodyScroll = new ScrollView { Padding = 0, Margin = 0, Content = BodyFrame };

            var content = new talrarelStackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            content.Children.Add(body);
            content.Children.Add(bodyScroll);
            // A read-only page gets no footer, so neither Save, Pickup nor Complete can be
            // reached.
            if (!ReadOnly)
            {
                content.Children.Add(footerFrame);
            }
            Content = content;
        }

        /// <summary>
        /// The page locks to portrait while shown and releases the lock when it goes away.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<IDeviceOrientation>().SetPortrait();
        }

        protected override void OnDisappearing()
        {
            DependencyService.Get<IDeviceOrientation>().SetFullUser();
            base.OnDisappearing();
        }

        private void InitAdhocRecurrenceOptions()
        {
            // Only tasks built from a template recurrence (id > 0) contribute. The same rule
            // repeated across many tasks collapses to a single picker entry through
            // RecurrenceComparer.
            AdhocRecurrenceOptions = PM.Details.Where(d => d.PMTemplateRecurrenceId > 0)
                                 .Select(d => new RecurrenceModel
                                 {
                                     TemplateRecurrenceId = d.PMTemplateRecurrenceId,
                                     TemplateRecurrenceName = d.PMTemplateRecurrenceName,
                                     TemplateRecurrenceRule = d.PMTemplateRecurrenceRule
                                 })
                                 .Distinct(new RecurrenceComparer())
                                 .ToList();

            // ToList never returns null, so only the count matters here. An empty list gets no
            // placeholder, and the continue-on picker in GetTaskFrame is then disabled.
            if (AdhocRecurrenceOptions != null && AdhocRecurrenceOptions.Count > 0)
            {
                // Now is read once, so every rule shares the same ten-year limit.
                var baseDate = DateTime.Now;
                var startOfBaseDate = baseDate.Date;
                foreach (var r in AdhocRecurrenceOptions)
                {
                    // Each template recurrence rule is expanded from the PM's due date to find the
                    // next date the task would run. For daily or coarser rules the start is cut to
                    // midnight, so the time of day on the due date does not shift which day comes
                    // up. Hourly or finer rules keep the full timestamp.
                    var rp = new RecurrencePattern(r.TemplateRecurrenceRule);
                    var startDate = PM.RecurrenceDate.GetValueOrDefault();
                    if (rp.Frequency > Ical.Net.FrequencyType.Hourly)
                    {
                        startDate = startDate.Date;
                    }
                    // Two occurrences are enough. The first falls on the start itself, and the
                    // exception date below removes it, so at most one later occurrence is left.
                    // For example, with a weekly rule and a due date of day 1, the occurrences are
                    // day 1 (excluded) and day 8, and day 8 is shown.
                    rp.Count = 2;
                    // The calendar event only exists to expand the rule. It is not stored or
                    // shown.
                    var e = new CalendarEvent
                    {
                        DtStart = new CalDateTime(startDate),
                        RecurrenceRules = new List<RecurrencePattern>() { rp },
                    };
                    e.ExceptionDates.Add(new CalDateTime(startDate));
                    // The search window runs from the due date to ten years past today. A rule
                    // whose second occurrence lands beyond that yields nothing, and its
                    // NextOccurrence stays null.
                    var occurrences = e.GetOccurrences(new CalDateTime(startDate)).TakeWhile(o => o.Period.StartTime.Value <= startOfBaseDate.AddYears(10));
                    // Any is checked first so that First does not throw when the window yields
                    // nothing.
                    if (occurrences.Any())
                    {
                        var nextOccurrence = occurrences.First().Period.StartTime.Date;
                        // Kept as text because the picker shows NextOccurrence directly. Month
                        // names follow the current culture.
                        r.NextOccurrence = nextOccurrence.ToString(@"MMMM dd, yyyy");
                    }
                }
                // Index 0 is a "don't continue" entry with TemplateRecurrenceId 0. Every picker
                // index is therefore one more than its position in the distinct-rule list. Picking
                // this entry writes 0 into the task's continue id.
                AdhocRecurrenceOptions.Insert(0, new RecurrenceModel { NextOccurrence = Locale.dontContinue });
            }
        }

        /// <summary>
        /// Picker item for continue-on. The placeholder has id 0, a null name and rule, and only
        /// NextOccurrence set.
        /// </summary>
        class RecurrenceModel
        {
            public long TemplateRecurrenceId { get; set; }
            public string TemplateRecurrenceName { get; set; }
            public string TemplateRecurrenceRule { get; set; }
            public string NextOccurrence { get; set; }
        }

        /// <summary>
        /// Two entries are equal when id, name and rule text all match. The hash XORs the id
        /// (truncated to int) with the name and rule hashes, so equal entries always hash alike.
        /// </summary>
        class RecurrenceComparer : IEqualityComparer<RecurrenceModel>
        {
            public bool Equals(RecurrenceModel x, RecurrenceModel y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x == null || y == null) return false;
                return x.TemplateRecurrenceId == y.TemplateRecurrenceId
                    && string.Equals(x.TemplateRecurrenceName, y.TemplateRecurrenceName)
                    && x.TemplateRecurrenceRule.Equals(y.TemplateRecurrenceRule);
            }

            public int GetHashCode(RecurrenceModel recurrence)
            {
                if (recurrence == null) return 0;

                int hashName = recurrence.TemplateRecurrenceName == null ? 0 : recurrence.TemplateRecurrenceName.GetHashCode();
                int hashRule = recurrence.TemplateRecurrenceRule.GetHashCode();

                // Worked example: id 5, name hash 100 and rule hash 7 give 5 ^ 100 ^ 7 = 97 ^ 7 =
                // 102. An id above the int range keeps only its low 32 bits in the cast.
                return (int)recurrence.TemplateRecurrenceId ^ hashName ^ hashRule;
            }
        }

        /// <summary>
        /// Checks every task against the PM default option flags and shows one alert that lists all
        /// failures. It returns false if any rule fails. Nothing is saved here, and a null Details
        /// list passes.
        /// </summary>
        async Task<bool> IsValidToSave()
        {
            // errors holds numbered per-task messages and errors2 holds page-level messages. They
            // are joined separately when the alert text is built.
            var errors = new List<string>();
            var errors2 = new List<string>();
            if (PM.Details != null)
            {
                for (var i = 0; i < PM.Details.Count; i++)
                {
                    PMDetail d = PM.Details[i];
                    // These rules only apply to tasks marked Fail. Tasks marked Corrected are
                    // never held to the note, photo or work-order requirements.
                    if (PMDefaultOptions.failedDetailRequiresNote && d.Result == DetailResultEnum.Fail && d.NotesCount == 0)
                    {
                        // Formats receive the 1-based task number, so the task at index 2 is
                        // reported as 3.
                        errors.Add(string.Format(Locale.err_rsn_failedDetailRequiresNote, i + 1));
                    }
                    if (PMDefaultOptions.failedDetailRequiresPhoto && d.Result == DetailResultEnum.Fail && d.ImageCount == 0)
                    {
                        errors.Add(string.Format(Locale.err_rsn_failedDetailRequiresPhoto, i + 1));
                    }
                    if (PMDefaultOptions.failedDetailRequiresWO && d.Result == DetailResultEnum.Fail && d.WorkOrderId == 0)
                    {
                        errors.Add(string.Format(Locale.err_rsn_failedDetailRequiresWO, i + 1));
                    }
                    // Page-level rules go into errors2 and are checked with Contains, so each
                    // message appears once however many tasks trigger it. Per-task messages in
                    // errors carry the 1-based task number and may repeat.
                    if (PMDefaultOptions.cantPassIfFailedDetail && PM.Result == ResultEnum.Pass && d.Result == DetailResultEnum.Fail && !errors2.Contains(Locale.err_rsn_cantPassIfFailedDetail))
                    {
                        errors2.Add(Locale.err_rsn_cantPassIfFailedDetail);
                    }
                    if (PMDefaultOptions.cantPassIfWOCreated && PM.Result == ResultEnum.Pass && d.WorkOrderId != 0 && !errors2.Contains(Locale.err_rsn_cantPassIfWOCreated))
                    {
                        errors2.Add(Locale.err_rsn_cantPassIfWOCreated);
                    }
                    // With this flag on, setting an overall pass or fail while any task is still
                    // unset is blocked. It fires once however many tasks are unset.
                    if (PMDefaultOptions.cantSetResultIfDetailUnresolved && PM.Result != ResultEnum.Unset && d.Result == DetailResultEnum.Unset && !errors2.Contains(Locale.err_rsn_cantSetResultIfDetailUnset))
                    {
                        errors2.Add(Locale.err_rsn_cantSetResultIfDetailUnset);
                    }
                    if (d.OTMData != null)
                    {
                        // Required custom fields are only enforced once the task or the overall PM
                        // has a result. An untouched PM with blank required fields still saves.
                        if (d.Result != DetailResultEnum.Unset || PM.Result != ResultEnum.Unset)
                        {
                            foreach (var otm in d.OTMData)
                            {
                                // A task with several blank required fields adds the same numbered
                                // message once per field.
                                if (otm.ColumnRequired && string.IsNullOrWhiteSpace(otm.Value))
                                {
                                    errors.Add(string.Format(Locale.err_rsn_detailRequiresFields, i + 1));
                                }
                            }
                        }
                    }
                }
            }
            // Example: with only page-level errors the first join is empty, so the alert text
            // starts with a newline.
            if (errors.Count > 0 || errors2.Count > 0)
            {
                // Per-task messages come first and page-level messages after them, separated by a
                // newline.
                await DisplayAlert(Locale.err_err, string.Join("\n", errors) + "\n" + string.Join("\n", errors2), Locale.ok);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reassigns the PM to another team member picked from an action sheet, closes this user's
        /// running clock, saves with sync, then leaves the page. Errors thrown along the way are
        /// shown in an alert.
        /// </summary>
        private async void AssignToTeamMember()
        {
            try
            {
                // A missing team ends the method without any message.
                var team = new TeamDAL().GetTeam(FMSession.TeamId);
                if (team == null)
                {
                    return;
                }

                // The current user is left off the list, so a PM cannot be reassigned to its own
                // assignee.
                var selectedEmployeeName = await DisplayActionSheet(Locale.reassignTo, Locale.cancel, null, team.Employees.Where(e => e.EmployeeId != FMSession.Employee.ID).Select(e => e.EmployeeName).ToArray());
                // The cancel text and a dismissed sheet (null) both stop here before anything
                // changes.
                if (selectedEmployeeName == null || Locale.cancel.Equals(selectedEmployeeName))
                {
                    return;
                }

                // Employees are matched by display name. If two team members share a name, the
                // first one in the list gets the PM.
                var employeeId = team.Employees.First(e => e.EmployeeName.Equals(selectedEmployeeName)).EmployeeId;
                // Assignee id and name change in memory before the save. On a failed save the page
                // keeps these new values.
                PM.EmployeeAssignedId = employeeId;
                PM.EmployeeName = selectedEmployeeName;

                var openClockClosed = false;
                if (PunchClockMode && NewLabor != null)
                {
                    if (NewLabor.LaborStartDateTime.HasValue)
                    {
                        // When the running clock is closed, hours are rounded to two decimals. For
                        // example, 95 minutes gives 95/60 = 1.5833, shown as 1.58. The subtraction
                        // uses StartDateTime while the guard checks LaborStartDateTime.
                        var diff = DateTime.Now - NewLabor.StartDateTime.Value;
                        var totalMinutes = new decimal(diff.TotalMinutes);
                        // Under one minute the open entry is dropped from PM.Labors instead of
                        // being saved as zero hours.
                        if (totalMinutes >= 1)
                        {
                            NewLabor.LaborFinishDateTime = DateTime.Now;
                            NewLabor.Hours = Convert.ToDouble(decimal.Round(totalMinutes / 60, 2));
                            openClockClosed = true;
                        }
                        else
                        {
                            PM.Labors.Remove(NewLabor);
                        }
                    }
                }

                // Both flags are true, unlike the Save button, which passes trySync false.
                ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
                // The PM is saved with the new assignee before the local clock is marked closed.
                // If the save fails the method returns early and the clock stays open locally.
                var resp = await DAL.SavePM(PM, isModified: true, trySync: true);
                ActivityIndicator.HideActivityIndicatorDialog();

                // An expired sign-in sends the user to the root page. The same pattern follows
                // every save on this page.
                if (resp.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }
                else if (resp.Item == null)
                {
                    await DisplayAlert(Locale.err_err, resp.ErrorMessage, Locale.ok);
                    return;
                }

                // The clock is marked closed whether the entry was finished or dropped above. The
                // toast only appears when real time was recorded.
                if (PunchClockMode && NewLabor != null)
                {
                    SetupDAL.SetClockClosed(NewLabor);
                    if (openClockClosed)
                    {
                        DisplayToast(Locale.openClockClosed, ToastType.Warning, Locale.attention);
                    }
                }

                // After reassignment the page is popped, since the PM no longer belongs to this
                // user.
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
        }

        /// <summary>
        /// Moves within PM.Details by rebuilding the task frame. The index never goes past the last
        /// task.
        /// </summary>
        private void MoveCarouselForwards()
        {
            // Forward from the last task opens the completion frame, but only for the assignee.
            // For anyone else it does nothing.
            if (CurrentDetailIndex < PM.Details.Count - 1)
            {
                CurrentDetailIndex++;
                BodyFrame.Content = GetTaskFrame();
            }
            else if (IsAssignedToMe)
            {
                BodyFrame.Content = GetCompletionFrame();
            }
        }

        /// <summary>
        /// Steps back one task. At index 0 it does nothing, and GetTaskFrame leaves the back arrow
        /// out there.
        /// </summary>
        private void MoveCarouselBackwards()
        {
            if (CurrentDetailIndex > 0)
            {
                CurrentDetailIndex--;
                BodyFrame.Content = GetTaskFrame();
            }
        }

        /// <summary>
        /// Builds the safety-information screen from the PM's five custom fields, each shown as
        /// label, dash, value. It returns null when all of them are blank, so InitPage goes
        /// straight to the first task.
        /// </summary>
        private talrarelFrame GetInformationFrame()
        {
            var custom1 = PM.CustomField1;
            var custom2 = PM.CustomField2;
            var custom3 = PM.CustomField3;
            var custom4 = PM.CustomField4;
            var custom5 = PM.CustomField5;
            // String concatenation treats null fields as empty, so this is true only when every
            // field is null or whitespace.
            if (string.IsNullOrWhiteSpace(custom1 + custom2 + custom3 + custom4 + custom5))
            {
                return null;
            }

            var safetyInfoLabel = new talrarelFrame { Margin = 0, Padding = 16, BorderThickness = 1, BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider), Content = new talrarelLabel { LabelType = LabelTypes.SectionSubTitle, Text = Locale.safetyInfo } };

            var safetyInfo = new talrarelFrame { Margin = 0, Padding = 16, BorderThickness = 1, BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider) };
            var safetyInfoStack = new talrarelStackLayout { Margin = 0, Padding = 0 };
            if (!string.IsNullOrWhiteSpace(custom1))
            {
                safetyInfoStack.Children.Add(new talrarelLabel { LabelType = LabelTypes.ItemSubTitle, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.BaseText), Text = $"{PM.CustomLabel1} - {custom1}" });
            }
            if (!string.IsNullOrWhiteSpace(custom2))
            {
                safetyInfoStack.Children.Add(new talrarelLabel { LabelType = LabelTypes.ItemSubTitle, Text = $"{PM.CustomLabel2} - {custom2}", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.BaseText) });
            }
            if (!string.IsNullOrWhiteSpace(custom3))
            {
                safetyInfoStack.Children.Add(new talrarelLabel { LabelType = LabelTypes.ItemSubTitle, Text = $"{PM.CustomLabel3} - {custom3}", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.BaseText) });
            }
            if (!string.IsNullOrWhiteSpace(custom4))
            {
                safetyInfoStack.Children.Add(new talrarelLabel { LabelType = LabelTypes.ItemSubTitle, Text = $"{PM.CustomLabel4} - {custom4}", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.BaseText) });
            }
            if (!string.IsNullOrWhiteSpace(custom5))
            {
                safetyInfoStack.Children.Add(new talrarelLabel { LabelType = LabelTypes.ItemSubTitle, Text = $"{PM.CustomLabel5} - {custom5}", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.BaseText) });
            }
            var okDetailsBtn = new talrarelButton { IsPrimary = true, BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success), TextColor = Color.White, HorizontalOptions = LayoutOptions.Center, Text = Locale.ok, FontSize = 18, Padding = new Thickness(50, 5) };
            // OK rebuilds the task frame at CurrentDetailIndex, which is 0 on first open.
            okDetailsBtn.Clicked += (object sender, EventArgs e) =>
            {
                BodyFrame.Content = GetTaskFrame();
            };
            safetyInfoStack.Children.Add(okDetailsBtn);
            safetyInfo.Content = safetyInfoStack;

            // Gives the footer the same state as the task frame, so Save shows while safety
            // information is on screen.
            SaveButton.IsVisible = true;
            CompleteButton.IsVisible = false;
            var frame = new talrarelFrame { Padding = 0, BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground), BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider), BorderThickness = 1, Content = new talrarelStackLayout { Margin = 0, Padding = 0, Spacing = 0, Children = { safetyInfoLabel, safetyInfo } } };
            // A frame is returned only when at least one field added a label. In practice the OK
            // button is always added, so this is never null at this point.
            return safetyInfoStack.Children.Count > 0 ? frame : null;
        }

        /// <summary>
        /// Builds the view for the task at CurrentDetailIndex. It holds a header with group and
        /// equipment info, a description with a position counter, instructions and caution rows
        /// that can be toggled, custom fields and a continue-on picker. Below those come the result
        /// buttons, work-order links, document, note and photo icons with badges, navigation
        /// arrows, the photo roll and the labor frame. It reassigns the shared button, badge and
        /// photo-roll fields.
        /// </summary>
        talrarelStackLayout GetTaskFrame()
        {
            try
            {
                var detail = PM.Details[CurrentDetailIndex];
                // Each ']' in the notes counts as one note. The count is recomputed each time the
                // frame is built and overwrites the stored value.
                detail.NotesCount = string.IsNullOrEmpty(detail.Notes) ? 0 : NoteCountRegex.Matches(detail.Notes).Count;

                var groupTitle = new talrarelLabel { LabelType = LabelTypes.SectionSubTitle, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Large, Text = detail.GroupName };

                // Add task shows only for the assignee on a writable page. Its tap opens
                // AddTaskPage for the current task's group.
                var addNewTaskLabel = new talrarelLabel { Text = $"{Locale.addTask} \uF055", FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(), TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info), FontSize = 14, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.EndAndExpand, IsVisible = IsAssignedToMe && !ReadOnly };
                addNewTaskLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(AddTaskClicked) });

                var instructionsRow = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } }, RowDefinitions = { new RowDefinition { Height = GridLength.Auto } }, ColumnSpacing = 0 };
                instructionsRow.Children.Add(groupTitle, 1, 0);
                instructionsRow.Children.Add(addNewTaskLabel, 2, 0);

                // The info icon and a tap on the group title show the same alert. It lists only
                // the description, model and serial lines that are not blank.
                if (!string.IsNullOrWhiteSpace(detail.EquipmentDescription) || !string.IsNullOrWhiteSpace(detail.EquipmentSerial) || !string.IsNullOrWhiteSpace(detail.EquipmentModel))
                {
                    var equipmentDescriptionLabel = new talrarelLabel { FontSize = 18, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info), Text = "\uF05A", FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(), Margin = new Thickness(0, 0, 5, 0) };
                    equipmentDescriptionLabel.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async () =>
                        {
                            await DisplayAlert("", $"{(string.IsNullOrWhiteSpace(detail.EquipmentDescription) ? "" : Locale.desc + ": " + detail.EquipmentDescription + "\n")}{(string.IsNullOrWhiteSpace(detail.EquipmentModel) ? "" : Locale.modelNum + ": " + detail.EquipmentModel + "\n")}{(string.IsNullOrWhiteSpace(detail.EquipmentSerial) ? "" : Locale.serialNum + ": " + detail.EquipmentSerial + "\n")}", Locale.ok);
                        })
                    });
                    groupTitle.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async () =>
                        {
                            await DisplayAlert("", $"{(string.IsNullOrWhiteSpace(detail.EquipmentDescription) ? "" : Locale.desc + ": " + detail.EquipmentDescription + "\n")}{(string.IsNullOrWhiteSpace(detail.EquipmentModel) ? "" : Locale.modelNum + ": " + detail.EquipmentModel + "\n")}{(string.IsNullOrWhiteSpace(detail.EquipmentSerial) ? "" : Locale.serialNum + ": " + detail.EquipmentSerial + "\n")}", Locale.ok);
                        })
                    });
                    instructionsRow.Children.Add(equipmentDescriptionLabel, 0, 0);
                }

                var groupInformation = new StackLayout { Padding = 16, Margin = 0, Spacing = 0 };
                groupInformation.Children.Add(instructionsRow);
                if (!string.IsNullOrWhiteSpace(detail.EquipmentDescription))
                {
                    groupInformation.Children.Add(new talrarelLabel { FontSize = 12, Margin = 0, TextColor = Color.Gray, Text = detail.EquipmentDescription, LineBreakMode = LineBreakMode.TailTruncation });
                }

                var taskInformationFrame = new talrarelFrame { Margin = 0, Padding = 0, BorderThickness = 1, BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider), Content = groupInformation };

                var taskDetailsFrame = new talrarelFrame { Margin = 0, Padding = 16, BorderThickness = 1, BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider) };
                var taskDescription = new talrarelLabel { LabelType = LabelTypes.SectionSubTitle, FontSize = 18, Text = detail.Description };
                // Locale.of is a format with {0} for the 1-based position and {1} for the task
                // count.
                Count = new talrarelLabel { LabelType = LabelTypes.ItemSubTitle, Text = string.Format("(" + Locale.of + ")", CurrentDetailIndex + 1, PM.Details.Count) };
                var taskHeaderInfo = new talrarelStackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 0 };
                taskHeaderInfo.Children.Add(taskDescription);
                taskHeaderInfo.Children.Add(Count);

                var taskInformation = new talrarelStackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 16 };
                taskInformation.Children.Add(taskHeaderInfo);

                var taskInstructions = new talrarelLabel { LabelType = LabelTypes.ItemSubTitle, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.BaseText), Text = detail.Instructions };
                var instructionsIcon = new talrarelLabel { FontSize = 18, VerticalOptions = LayoutOptions.Start, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info), Text = "\uF05A", FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(), Margin = 0 };
                var ColumnSpacing = 5;
                var instructionsRow2 = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star } }, ColumnSpacing = ColumnSpacing };
                // Tapping the row hides or shows the instruction text. The icon stays in place, so
                // the row can be tapped again.
                instructionsRow2.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        taskInstructions.IsVisible = !taskInstructions.IsVisible;
                    })
                });
                instructionsRow2.Children.Add(instructionsIcon, 0, 0);
                instructionsRow2.Children.Add(taskInstructions, 1, 0);

                var taskCaution = new talrarelLabel { Text = detail.Caution, LabelType = LabelTypes.ItemSubTitle, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.BaseText) };
                var cautionIcon = new talrarelLabel { FontSize = 18, VerticalOptions = LayoutOptions.Start, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning), Text = "\uF06A", FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(), Margin = 0 };
                var cautionRow = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star } }, ColumnSpacing = ColumnSpacing };
                // Same toggle as the instructions row, applied to the caution text.
                cautionRow.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        taskCaution.IsVisible = !taskCaution.IsVisible;
                    })
                });
                cautionRow.Children.Add(cautionIcon, 0, 0);
                cautionRow.Children.Add(taskCaution, 1, 0);

                CustomDataView otmDataViews = null;
                // Custom data fields are only editable for an assigned, writable PM. Otherwise
                // they are not shown at all.
                if (detail.OTMData != null && detail.OTMData.Count > 0 && !ReadOnly && !IsUnassigned)
                {
                    otmDataViews = new CustomDataView(detail.OTMData);
                }

                StackLayout continueStack = null;
                // Only ad-hoc tasks (no template detail id) offer a continue-on choice.
                if (detail.PMTemplateDetailId <= 0)
                {
                    var continueOnLabel = new talrarelLabel { Text = Locale.continueOn, LabelType = LabelTypes.ItemSubTitle };
                    // Labels come from NextOccurrence, so the placeholder shows the don't-continue
                    // text and the others their next date. An option whose next date was not found
                    // shows a blank entry.
                    var continueOnPicker = new Picker { Title = Locale.continueOn, ItemsSource = AdhocRecurrenceOptions, ItemDisplayBinding = new Binding($"{nameof(RecurrenceModel.NextOccurrence)}"), IsEnabled = AdhocRecurrenceOptions != null && AdhocRecurrenceOptions.Count > 0 };
                    iOSSpecific.Picker.SetUpdateMode(continueOnPicker.On<iOS>(), iOSSpecific.UpdateMode.WhenFinished);
                    if (detail.ContinueTaskPMTemplateRecurrenceId > 0)
                    {
                        // FindIndex runs against the list that includes the placeholder at index
                        // 0. A stored id that no longer matches any option gives -1, which leaves
                        // the picker unselected.
                        continueOnPicker.SelectedIndex = AdhocRecurrenceOptions.FindIndex(r => r.TemplateRecurrenceId == detail.ContinueTaskPMTemplateRecurrenceId);
                    }
                    // The task's continue id is written as soon as the selection changes. On iOS,
                    // WhenFinished means this fires only when the picker is dismissed, not while
                    // it scrolls.
                    continueOnPicker.SelectedIndexChanged += (object sender, EventArgs e) =>
                    {
                        var recurrence = continueOnPicker.SelectedItem as RecurrenceModel;
                        if (recurrence != null)
                        {
                            // Choosing the placeholder writes 0, which clears the task's continue
                            // id.
                            detail.ContinueTaskPMTemplateRecurrenceId = recurrence.TemplateRecurrenceId;
                        }
                    };
                    continueStack = new talrarelStackLayout { Orientation = StackOrientation.Vertical, Margin = 0, Padding = 0, HorizontalOptions = LayoutOptions.FillAndExpand };
                    continueStack.Children.Add(continueOnLabel);
                    continueStack.Children.Add(continueOnPicker);
                }

                // Only an unassigned or read-only PM disables the result buttons. A PM held by
                // another employee keeps them enabled.
                PassBtn = new talrarelButton { IsPrimary = true, Text = Locale.pass, TextColor = Color.White, BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success), FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily() };
                if (IsUnassigned || ReadOnly)
                {
                    PassBtn.IsEnabled = false;
                }
                PassBtn.Clicked += PassBtnClicked;

                FailBtn = new talrarelButton { IsPrimary = true, Text = Locale.fail, TextColor = Color.White, BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger), FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily() };
                if (IsUnassigned || ReadOnly)
                {
                    FailBtn.IsEnabled = false;
                }
                FailBtn.Clicked += FailBtnClicked;

                CorrectedBtn = new talrarelButton { IsPrimary = true, Text = Locale.corrected, TextColor = Color.White, BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning), FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily() };
                if (IsUnassigned || ReadOnly)
                {
                    CorrectedBtn.IsEnabled = false;
                }
                CorrectedBtn.Clicked += CorrectedBtnClicked;

                CreateWOButton = new talrarelLabel { Text = "\uF055 " + Locale.createWO, FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(), TextColor = Color.CornflowerBlue, FontSize = 12, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                CreateWOButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(CreateWOBtnClicked) });
                CreateWOButton.Margin = 5;
                if (IsUnassigned || ReadOnly)
                {
                    CreateWOButton.IsEnabled = false;
                }

                // View WO starts hidden. The result branch below decides whether it shows.
                ViewWOButton = new talrarelButton { IsVisible = false, HorizontalOptions = LayoutOptions.Center, Text = Locale.viewWO, IsPrimary = false };
                ViewWOButton.Clicked += ViewWOBtnClicked;

                // A linked work order missing from local storage leaves View WO greyed out, but
                // still visible.
                if (detail.WorkOrderId != 0)
                {
                    // The work order is looked up in local storage only to decide whether View WO
                    // can be pressed.
                    var woDal = new WorkOrderDAL();
                    var wo = woDal.GetWorkOrder(detail.WorkOrderId);
                    if (wo == null)
                    {
                        ViewWOButton.IsEnabled = false;
                        ViewWOButton.TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DisabledText);
                    }
                }

                // The result picks the button styling. The SetBtnUI methods read
                // PM.Details[CurrentDetailIndex], which is this same task.
                if (detail.Result == DetailResultEnum.Corrected)
                {
                    SetBtnUICorrected();
                }
                else if (detail.Result == DetailResultEnum.Fail)
                {
                    SetBtnUIFail();
                }
                else if (detail.Result == DetailResultEnum.Pass)
                {
                    SetBtnUIPass();
                }
                else
                {
                    // An unset task never shows Create WO. View WO appears only if a work order is
                    // already linked.
                    PassBtn.Text = Locale.pass;
                    FailBtn.Text = Locale.fail;
                    CorrectedBtn.Text = Locale.corrected;
                    if (detail.WorkOrderId != 0)
                    {
                        ViewWOButton.IsVisible = true;
                        CreateWOButton.IsVisible = false;
                    }
                    else
                    {
                        ViewWOButton.IsVisible = false;
                        CreateWOButton.IsVisible = false;
                    }
                }

                // Pass, Fail and Corrected sit in three equal columns of one row.
                var btnGrid = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star } }, RowDefinitions = { new RowDefinition { Height = GridLength.Star } }, Margin = 0, ColumnSpacing = 5 };
                btnGrid.Children.Add(PassBtn, 0, 0);
                btnGrid.Children.Add(FailBtn, 1, 0);
                btnGrid.Children.Add(CorrectedBtn, 2, 0);

                // The icon is mirrored by a 180-degree turn about its vertical axis.
                var documentIcon = new talrarelLabel { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, RotationY = 180, Text = "\uF0C6", FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(), FontSize = 36, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info), Margin = 5 };

                // The badge sums documents and attachments and is blank when the total is zero.
                DocumentsBadge = new talrarelBadge(true) { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, TextColor = Color.White, BoxColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger), BoxBorderThickness = 0, CornerRadius = 6, Opacity = 1, Text = (detail.DocumentCount + detail.AttachmentCount) > 0 ? $"{detail.DocumentCount + detail.AttachmentCount}" : "" };

                var documentsFrame = new ContentView { Margin = 0, Padding = 0 };
                documentsFrame.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(DocumentsBtnClicked) });

                var notesIcon = new talrarelLabel { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Text = "\uF044", FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(), FontSize = 36, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info), Margin = 5 };

                NotesBadge = new talrarelBadge(true) { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, TextColor = Color.White, BoxColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger), BoxBorderThickness = 0, CornerRadius = 6, Opacity = 1, Text = detail.NotesCount > 0 ? detail.NotesCount.ToString() : "" };

                var notesFrame = new ContentView { Margin = 0, Padding = 0 };
                notesFrame.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(NotesBtnClicked) });

                var imageIcon = new talrarelLabel { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Text = "\uF03E", FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(), FontSize = 36, TextColor = (ReadOnly ? Color.FromHex(talrarelStyle.Variables.Colors.DisabledText) : Color.FromHex(talrarelStyle.Variables.Colors.Info)), Margin = 5 };

                ImagesBadge = new talrarelBadge(true) { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, TextColor = Color.White, BoxColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger), BoxBorderThickness = 0, CornerRadius = 6, Opacity = 1, Text = $"{(detail.ImageCount > 0 ? detail.ImageCount.ToString() : "")}" };

                var imageFrame = new ContentView { Margin = 0, Padding = 0 };
                imageFrame.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(ImageBtnClicked) });

                var arrowForwards = new talrarelLabel { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Text = "\uE5CC", FontFamily = MaterialIconsUtil.GetMIPlatformFontFamily(), FontSize = 36, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DisabledText), Margin = 5 };
                arrowForwards.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(NextDetailBtnClicked) });

                var arrowBackward = new talrarelLabel { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Text = "\uE5CB", FontFamily = MaterialIconsUtil.GetMIPlatformFontFamily(), FontSize = 36, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DisabledText), Margin = 5 };
                arrowBackward.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(PrevDetailBtnClicked) });

                // Five columns hold the back arrow at 0, documents, notes and images in the three
                // auto columns, and the forward arrow at 4. The star columns keep the icons
                // centered even when an arrow is left out.
                var actionsGrid = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star } }, RowDefinitions = { new RowDefinition { Height = GridLength.Star } }, ColumnSpacing = 5 };
                if (CurrentDetailIndex > 0)
                {
                    actionsGrid.Children.Add(arrowBackward, 0, 0);
                }
                // Icon, badge and tap target share one cell. The transparent frame is added last
                // so it sits on top and receives the tap.
                actionsGrid.Children.Add(documentIcon, 1, 0);
                actionsGrid.Children.Add(DocumentsBadge, 1, 0);
                actionsGrid.Children.Add(documentsFrame, 1, 0);
                actionsGrid.Children.Add(notesIcon, 2, 0);
                actionsGrid.Children.Add(NotesBadge, 2, 0);
                actionsGrid.Children.Add(notesFrame, 2, 0);
                actionsGrid.Children.Add(imageIcon, 3, 0);
                actionsGrid.Children.Add(ImagesBadge, 3, 0);
                // In read-only mode the image tap target is left out, so the greyed icon cannot be
                // tapped.
                if (!ReadOnly)
                {
                    actionsGrid.Children.Add(imageFrame, 3, 0);
                }
                // The forward arrow is hidden on the last task unless the completion frame can
                // open, so it never shows without doing anything.
                if (CurrentDetailIndex != PM.Details.Count - 1 || (!ReadOnly && IsAssignedToMe))
                {
                    actionsGrid.Children.Add(arrowForwards, 4, 0);
                }

                // A new roll is created for every frame, so PhotoTapped is attached once per roll.
                photoRoll = new FMPhotoRoll();
                photoRoll.PhotoTapped += PhotoRoll_PhotoTapped;

                if (detail.ImageCount > 0)
                {
                    var attachmentDAL = new AttachmentDAL();
                    // Only attachments whose filename maps to an image type go into the roll.
                    var attachments = attachmentDAL.GetAttachments(PointerTypeEnum.PMDetail, detail.ID).ToList().Where(x => DataFormat.GetAttachmentTypeFromFilename(x.FileName) == AttachmentTypeEnum.Image).ToList();
                    photoRoll.AddPhotos(attachments);
                }

                if (!string.IsNullOrWhiteSpace(detail.Instructions))
                {
                    taskInformation.Children.Add(instructionsRow2);
                }
                if (!string.IsNullOrWhiteSpace(detail.Caution))
                {
                    taskInformation.Children.Add(cautionRow);
                }
                if (otmDataViews != null)
                {
                    taskInformation.Children.Add(otmDataViews);
                }
                if (continueStack != null)
                {
                    taskInformation.Children.Add(continueStack);
                }
                taskInformation.Children.Add(btnGrid);
                // Create and view work-order links are added only with their permissions. Their
                // visibility was already set above from the task result.
                if (FMSession.CheckElementPermission("FM_CREATEWOONFAILEDPMDETAIL"))
                {
                    taskInformation.Children.Add(CreateWOButton);
                }
                if (FMSession.CheckElementPermission("FM_VIEWWOONFAILEDPMDETAIL"))
                {
                    taskInformation.Children.Add(ViewWOButton);
                }
                taskInformation.Children.Add(actionsGrid);
                taskInformation.Children.Add(photoRoll);
                taskDetailsFrame.Content = taskInformation;

                // Task and list frames show Save. The completion frame switches to Complete.
                SaveButton.IsVisible = true;
                CompleteButton.IsVisible = false;
                // One bordered card holds the task header frame above the task details frame.
                var task = new talrarelFrame { Padding = 0, BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground), BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider), BorderThickness = 1, Content = new talrarelStackLayout { Margin = 0, Padding = 0, Spacing = 0, Children = { taskInformationFrame, taskDetailsFrame } } };
                var body = new talrarelStackLayout { Margin = 0, Spacing = 10, Padding = 0, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Children = { task } };

                // Labor entry is shown only for an assigned, writable PM.
                if (!IsUnassigned && !ReadOnly)
                {
                    // GetLaborFrame replaces the shared labor controls, so each task frame build
                    // also resets the clock and hours widgets.
                    body.Children.Add(GetLaborFrame());
                }

                return body;
            }
            catch (Exception)
            {
                // Any exception, such as indexing an empty Details list, gives an empty layout
                // instead of being thrown.
                return new talrarelStackLayout();
            }
        }

        /// <summary>
        /// Builds the labor card. The header shows this user's total hours and a view-labor button.
        /// Below it comes either an hours picker with Add (manual mode) or a Start or Stop punch
        /// clock, plus a skill picker when there is more than one skill. It replaces the shared
        /// labor control fields, so the handlers act on the last card built.
        /// </summary>
        talrarelFrame GetLaborFrame()
        {
            LaborHeaderLabel = new talrarelLabel { TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Large, Text = Locale.labor, Margin = 16 };
            ViewLaborButton = new talrarelButton { IsPrimary = true, Text = Locale.viewLabor + " \uF06E", FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(), TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info), FontSize = 14, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.Transparent };
            ViewLaborButton.Clicked += ViewLaborClicked;
            var laborHeaderLayout = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, Padding = 0, Margin = 0, Spacing = 16 };
            laborHeaderLayout.Children.Add(LaborHeaderLabel);
            // The view-labor button is only added for open PMs. CalculateLaborHours then toggles
            // it on or off depending on whether this user has any hours.
            if (!ReadOnly & !IsUnassigned && PM.Status != STATUS_COMPLETED && PM.Status != STATUS_CANCELED)
            {
                laborHeaderLayout.Children.Add(ViewLaborButton);
            }
            var laborHeader = new talrarelFrame { Margin = 0, Padding = 0, BorderThickness = 1, BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider), Content = laborHeaderLayout };

            // Must run after LaborHeaderLabel and ViewLaborButton exist, because it writes to
            // both.
            CalculateLaborHours();

            var scheduledLaborFrame = new talrarelFrame { Padding = 16, Margin = 0, BorderThickness = 1, BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider) };
            // Three columns: the hours or clock label on the left, the skill picker in the middle,
            // the action button on the right. Row 0 holds captions and row 1 holds controls.
            var scheduledLaborCallout = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } }, RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }, ColumnSpacing = 5 };

            // The change handler is attached before any index is set in code, so a default or
            // clock skill chosen below also updates SelectedSkill.
            SkillsPicker = new Picker { Title = Locale.select_skill, ItemsSource = SkillsList, ItemDisplayBinding = new Binding("LookupLabel") };
            iOSSpecific.Picker.SetUpdateMode(SkillsPicker.On<iOS>(), iOSSpecific.UpdateMode.WhenFinished);
            SkillsPicker.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                SelectedSkill = (Skill)SkillsPicker.SelectedItem;
            };
            // The skill picker only appears when there is more than one skill. With exactly one,
            // it is still selected in code, so SelectedSkill is set.
            var showSkills = SkillsList != null && SkillsList.Count > 1;
            if (SkillsList != null && SkillsList.Count > 0)
            {
                // FindIndex gives -1 when no skill is marked default, which leaves nothing
                // selected.
                SkillsPicker.SelectedIndex = SkillsList.FindIndex(s => s.IsDefault);
            }
            if (showSkills)
            {
                scheduledLaborCallout.Children.Add(SkillsPicker, 1, 1);
            }

            // Manual mode offers an hours picker and an Add button. Punch-clock mode offers Start
            // or Stop with a start-time label.
            if (!PunchClockMode)
            {
                var addHoursLabel = new talrarelLabel { Text = Locale.hours, LabelType = LabelTypes.ItemSubTitle };
                List<double> hours = new List<double>();
                // This builds 0 to 13 hours in quarter steps, 53 values. A quarter is exact in
                // binary, so the loop reaches 13 without drift.
                for (double i = 0; i <= 13; i += .25)
                    hours.Add(i);
                // Items are doubles, and the change handler casts SelectedItem back to double.
                HoursPicker = new Picker { Title = Locale.hours, ItemsSource = hours };
                iOSSpecific.Picker.SetUpdateMode(HoursPicker.On<iOS>(), iOSSpecific.UpdateMode.WhenFinished);
                HoursPicker.SelectedIndexChanged += (object sender, EventArgs e) =>
                {
                    HoursSelected = (double)HoursPicker.SelectedItem;
                };
                // The default hour is selected by value. If it is not a multiple of 0.25 or lies
                // above 13, nothing is selected and HoursSelected stays 0.
                HoursPicker.SelectedItem = (double)MobileDefaultOptions.LaborHour;

                talrarelButton addBtn = new talrarelButton { IsPrimary = true, BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Info), Text = Locale.add, TextColor = Color.White };
                // Add goes to UpdateBtnClicked, which saves the hours as a labor entry.
                addBtn.Clicked += UpdateBtnClicked;

                scheduledLaborCallout.Children.Add(addHoursLabel, 0, 0);
                scheduledLaborCallout.Children.Add(HoursPicker, 0, 1);
                scheduledLaborCallout.Children.Add(addBtn, 2, 1);
            }
            else
            {
                if (NewLabor != null)
                {
                    // A running clock's skill takes precedence over the default skill picked
                    // above.
                    if (!string.IsNullOrWhiteSpace(NewLabor.LaborSkillName) && SkillsList != null)
                    {
                        SkillsPicker.SelectedIndex = SkillsList.FindIndex(s => s.Name == NewLabor.LaborSkillName);
                    }
                }

                // The handler attached below matches the label. Start and Stop later swap
                // handlers, so only one of them is attached at a time.
                PunchClockButton = new talrarelButton { IsPrimary = true };

                RunningClockStartLabel = new talrarelLabel { FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start };
                RunningClockStack = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Start, Spacing = 5 };
                RunningClockStack.Children.Add(new talrarelLabel { Padding = new Thickness(5, 0, 0, 0), Text = Locale.started + ":" });
                RunningClockStack.Children.Add(RunningClockStartLabel);
                // Reopening the page with a running clock shows Stop and the start time. Otherwise
                // it shows Start and hides the time row.
                if (NewLabor != null)
                {
                    PunchClockButton.Text = Locale.stop;
                    PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger);
                    PunchClockButton.Clicked += StopBtnClicked;
                    // Argument 1 is the short date in the UI culture, followed by the 12-hour time
                    // with AM/PM taken from argument 0.
                    RunningClockStartLabel.Text = string.Format("{1} {0:hh}:{0:mm} {0:tt}", NewLabor.LaborStartDateTime.Value, NewLabor.LaborStartDateTime.Value.ToString("d", CultureInfo.CurrentUICulture));
                }
                else
                {
                    PunchClockButton.Text = Locale.start;
                    PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
                    PunchClockButton.Clicked += StartBtnClicked;
                    RunningClockStack.IsVisible = false;
                }

                if (!showSkills)
                {
                    // Grid.Add(view, left, right, top, bottom) uses exclusive right and bottom
                    // edges. Without a skill picker the clock label spans columns 0–1 of row 1.
                    // With a picker it spans columns 1–2 of row 0, above the picker.
                    scheduledLaborCallout.Children.Add(RunningClockStack, 0, 2, 1, 2);
                }
                else
                {
                    scheduledLaborCallout.Children.Add(RunningClockStack, 1, 3, 0, 1);
                }
                scheduledLaborCallout.Children.Add(PunchClockButton, 2, 1);
            }

            // A new spinner is made for each labor card. It starts hidden, and the labor handlers
            // show it during their work.
            UpdateActivityIndicator = new ActivityIndicator { IsRunning = true, IsVisible = false, Color = Color.White };

            scheduledLaborFrame.Content = scheduledLaborCallout;
            // The card stacks the header and the entry controls, inside a bordered frame using the
            // cell background.
            var list = new talrarelStackLayout { Orientation = StackOrientation.Vertical, Margin = 0, Padding = 0, Spacing = 0, Children = { laborHeader } };
            list.Children.Add(scheduledLaborFrame);

            var previousLabor = new talrarelFrame { Padding = 0, BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground), BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider), BorderThickness = 1, Content = list };
            return previousLabor;
        }

        /// <summary>
        /// Opens the labor list for this PM. Edits made there come back through
        /// HandleBatchLaborsUpdated.
        /// </summary>
        async void ViewLaborClicked(object sender, EventArgs e)
        {
            var page = new LaborsPage(PointerTypeEnum.PM, PMId, readOnly: ReadOnly);
            page.PMLaborsUpdated += HandleBatchLaborsUpdated;
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Replaces the PM's labor list with the one from the labor page, refreshes the header
        /// total and notifies listeners. No save happens here.
        /// </summary>
        void HandleBatchLaborsUpdated(object sender, BatchPMLaborUpdatedEventArgs e)
        {
            PM.Labors = e.Labors;
            CalculateLaborHours();
            this.PMUpdated?.Invoke(this, new PMUpdatedEventArgs(this.PM));
        }

        /// <summary>
        /// Totals the current user's hours, writes the total into the labor header, and shows the
        /// view button only when the total is above zero. Example: entries of 1.5 and 0.25 hours
        /// give 1.75.
        /// </summary>
        double CalculateLaborHours()
        {
            var totalHours = 0.0;
            if (PM.Labors != null)
            {
                // The total counts only the current employee's entries, including ones marked
                // deleted.
                totalHours = PM.Labors.Where(l => l.PersonId == FMSession.Employee.ID).Sum(l => l.Hours);
            }
            // LaborHeaderLabel must already exist. GetLaborFrame creates it before calling here,
            // so this is never called before the first labor frame is built.
            LaborHeaderLabel.Text = Locale.laborHrs + ": " + totalHours;
            // The null checks cover a labor card built without the view button field having been
            // created yet.
            if (totalHours > 0 && ViewLaborButton != null)
            {
                ViewLaborButton.IsVisible = true;
            }
            else if (ViewLaborButton != null)
            {
                ViewLaborButton.IsVisible = false;
            }
            return totalHours;
        }

        /// <summary>
        /// Handles Add in manual mode. It adds the picked hours to an open zero-hour entry of this
        /// user, or to a new one, stamps the finish time and saves with sync. On success it resets
        /// the pickers and reloads this user's labor.
        /// </summary>
        private async void UpdateBtnClicked(object sender, EventArgs e)
        {
            var myEmployee = FMSession.Employee;
            var updateBtn = sender as Button;
            if (updateBtn != null)
            {
                updateBtn.IsEnabled = false;
                // The button is disabled and the spinner shown while the save runs, and finally
                // reverses both.
                UpdateActivityIndicator.IsVisible = true;
            }
            try
            {
                // With nothing picked, HoursSelected is 0 and this returns. The finally block
                // still re-enables the button.
                if (HoursSelected <= 0)
                {
                    return;
                }
                var skillStr = "";
                if (SelectedSkill != null)
                {
                    skillStr = SelectedSkill.Name;
                }

                // A finished-less, zero-hour entry for this user is topped up instead of creating
                // a second row. Otherwise a new entry gets a locally generated id.
                var labor = PM.Labors.Where(l => !l.FinishDateTime.HasValue && l.Hours <= 0 && l.PersonId == myEmployee.ID).FirstOrDefault();
                if (labor == null)
                {
                    // GetNewPMLaborID supplies a local id. The new entry is not added to PM.Labors
                    // here, and the reload after a successful save brings it in.
                    labor = new PMLabor { ID = DAL.GetNewPMLaborID(), PersonId = myEmployee.ID, PersonName = myEmployee.Name, PMId = PMId, Hours = 0.0 };
                }
                // Hours add onto any existing value. A reused entry with 0 hours ends up with
                // exactly the picked amount.
                labor.Hours = labor.Hours + HoursSelected;
                labor.RateDescription = skillStr;
                // A finish time marks the entry as done, so the next Add does not reuse it and
                // creates another entry.
                labor.FinishDateTime = DateTime.Now;
                // Without a skill, pay and charge rates keep whatever the entry already had.
                if (SelectedSkill != null)
                {
                    labor.PayRate = SelectedSkill.PayAmount;
                    labor.ChargeRate = SelectedSkill.BillAmount;
                }
                ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
                var resp = await DAL.SavePMLabor(labor, true);
                ActivityIndicator.HideActivityIndicatorDialog();

                if (resp.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }
                else if (resp.Item != null)
                {
                    // Resets the hours picker to the default. Afterwards HoursSelected equals the
                    // default whenever the default is in the list.
                    HoursPicker.SelectedItem = (double)MobileDefaultOptions.LaborHour;
                    // With no skills at all, index 0 is set on an empty picker. Otherwise the
                    // default skill is chosen, or -1 when none is marked default.
                    SkillsPicker.SelectedIndex = (SkillsList == null || SkillsList.Count == 0) ? 0 : SkillsList.FindIndex(s => s.IsDefault);

                    // PM.Labors is reloaded and narrowed to this user's entries, so other people's
                    // labor drops out of the in-memory PM.
                    PM.Labors = DAL.GetPM(PMId).Labors.Where(l => l.PersonId == FMSession.Employee.ID).ToList();

                    // Recomputes the header total from the reloaded list before listeners are
                    // told.
                    CalculateLaborHours();

                    this.PMUpdated?.Invoke(this, new PMUpdatedEventArgs(this.PM));
                }
                else
                {
                    // A response without an item becomes an exception, so the catch shows the
                    // server message.
                    throw new Exception(resp.ErrorMessage);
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
        /// Builds the grouped list view. Each group name gets a section, and each task line is
        /// colored and prefixed by its result. Tapping a line jumps to that task.
        /// </summary>
        talrarelFrame GetListView()
        {
            var scrollCallout = new ScrollView();
            var workflowsCallout = new talrarelStackLayout();
            // GroupBy keeps the order in which group names first appear in Details, and tasks keep
            // their order within each group.
            var groups = PM.Details.GroupBy(t => t.GroupName);
            foreach (var group in groups)
            {
                var groupTasks = new talrarelStackLayout { Orientation = StackOrientation.Vertical, Spacing = 10 };

                var groupTitle = new talrarelLabel { FontSize = 18, Text = group.Key, Margin = new Thickness(0, 10) };
                groupTasks.Children.Add(groupTitle);

                var tasks = group.ToList();
                foreach (var task in tasks)
                {
                    var taskText = "";
                    var resultColor = Color.FromHex(talrarelStyle.Variables.Colors.Info);
                    if (task.Result == DetailResultEnum.Pass)
                    {
                        // Pass and Corrected share a check glyph and differ only by color. Unset
                        // tasks get no glyph and the info color.
                        taskText = $"\uF00C ";
                        resultColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
                    }
                    else if (task.Result == DetailResultEnum.Fail)
                    {
                        taskText = $"\uF00D ";
                        resultColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger);
                    }
                    else if (task.Result == DetailResultEnum.Corrected)
                    {
                        taskText = $"\uF00C ";
                        resultColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning);
                    }
                    var taskTitle = new talrarelLabel { Text = taskText + task.Description, TextColor = resultColor, FontSize = 14, FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily() };
                    var tapTaskIndex = new TapGestureRecognizer
                    {
                        CommandParameter = PM.Details.IndexOf(task),
                        Command = new Command<object>(ListViewDetailClicked),
                    };
                    taskTitle.GestureRecognizers.Add(tapTaskIndex);
                    groupTasks.Children.Add(taskTitle);
                }

                var spaceSepBox = new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 10, 0, 0),
                    Color = Color.FromHex("#e9e9e9")
                };

                groupTasks.Children.Add(spaceSepBox);

                workflowsCallout.Children.Add(groupTasks);
            }

            scrollCallout.Content = workflowsCallout;

            // The list view shows Save in the footer, like the task frames.
            SaveButton.IsVisible = true;
            CompleteButton.IsVisible = false;
            var frame = new talrarelFrame { BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground), Padding = 16, Margin = 0, BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider), BorderThickness = 1, Content = scrollCallout };

            return frame;
        }

        /// <summary>
        /// Builds the final screen where the assignee sets the overall result. It switches the
        /// footer from Save to Complete and adds the labor card on writable pages.
        /// </summary>
        talrarelStackLayout GetCompletionFrame()
        {
            var confirm = new talrarelLabel { LabelType = LabelTypes.SectionSubTitle, Text = Locale.ty };

            var headerFrame = new talrarelFrame { Margin = 0, Padding = 16, BorderThickness = 1, BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider), Content = new talrarelStackLayout { Margin = 0, Padding = 0, Spacing = 0, Orientation = StackOrientation.Horizontal, Children = { confirm } } };

            var passFailFrame = new talrarelFrame { Margin = 0, Padding = 16, BorderThickness = 1, BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider) };

            var confirmResponse = new talrarelLabel { Text = Locale.overallPassFail, LabelType = LabelTypes.SectionSubTitle };
            var passFailText = new talrarelLabel { Text = Locale.pmWorkTY, LabelType = LabelTypes.ItemSubTitle, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.BaseText) };

            CompletionFailBtn = new talrarelButton { IsPrimary = true, Text = Locale.fail, TextColor = Color.White, BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger), FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily() };
            // Both overall buttons are disabled for anyone other than the assignee and on
            // read-only pages. Their click handlers check assignment again.
            if (!IsAssignedToMe || ReadOnly)
            {
                CompletionFailBtn.IsEnabled = false;
            }
            CompletionFailBtn.Clicked += CompletionFailBtnClicked;

            CompletionPassBtn = new talrarelButton { IsPrimary = true, Text = Locale.pass, TextColor = Color.White, BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success), FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily() };
            if (!IsAssignedToMe || ReadOnly)
            {
                CompletionPassBtn.IsEnabled = false;
            }
            CompletionPassBtn.Clicked += CompletionPassBtnClicked;

            // The chosen result shows a glyph in place of its label. An unset result shows both
            // labels.
            if (PM.Result == ResultEnum.Fail)
            {
                CompletionFailBtn.Text = "\uF00D";
                CompletionPassBtn.Text = Locale.pass;
            }
            else if (PM.Result == ResultEnum.Pass)
            {
                CompletionPassBtn.Text = "\uF00C";
                CompletionFailBtn.Text = Locale.fail;
            }
            else
            {
                CompletionPassBtn.Text = Locale.pass;
                CompletionFailBtn.Text = Locale.fail;
            }

            // Fail is placed in the left column and Pass in the right.
            var btnGrid = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star } }, RowDefinitions = { new RowDefinition { Height = GridLength.Star } }, Margin = new Thickness(40, 20), ColumnSpacing = 20 };
            btnGrid.Children.Add(CompletionPassBtn, 1, 0);
            btnGrid.Children.Add(CompletionFailBtn, 0, 0);

            var passFailStack = new talrarelStackLayout { Margin = 0, Padding = 0, Orientation = StackOrientation.Vertical, Children = { confirmResponse, passFailText, btnGrid } };
            passFailFrame.Content = passFailStack;

            // From here on Complete replaces Save until another frame builder swaps them back.
            SaveButton.IsVisible = false;
            CompleteButton.IsVisible = true;
            var frame = new talrarelFrame { Padding = 0, BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground), BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider), BorderThickness = 1, Content = new talrarelStackLayout { Margin = 0, Padding = 0, Spacing = 0, Children = { headerFrame, passFailFrame } } };

            var body = new talrarelStackLayout { Margin = 0, Spacing = 10, Padding = 0, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Children = { frame } };

            if (!ReadOnly)
            {
                body.Children.Add(GetLaborFrame());
            }

            return body;
        }

        /// <summary>
        /// Starts this user's punch clock. It asks for confirmation when other clocks run, reuses
        /// or creates an open entry and saves it. It then marks the clock open locally and switches
        /// the button to Stop.
        /// </summary>
        private async void StartBtnClicked(object sender, EventArgs e)
        {
            var myEmployee = FMSession.Employee;

            // The button is disabled while the start runs. Each exit path re-enables it.
            UpdateActivityIndicator.IsVisible = true;
            PunchClockButton.IsEnabled = false;
            try
            {
                // If clocks are already running elsewhere, the user is warned and must confirm
                // before another one starts. Answering no restores the Start button.
                var runningClocks = SetupDAL.GetRunningClocks();
                // GetRunningClocks returns the warning text to show, and empty means no clock is
                // running.
                if (!string.IsNullOrEmpty(runningClocks))
                {
                    if (!await DisplayAlert(Locale.warning, runningClocks, Locale.yes, Locale.no))
                    {
                        PunchClockButton.IsEnabled = true;
                        PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
                        return;
                    }
                }

                // An unfinished entry for this user is reused before a new one is created. This
                // keeps one open clock per person per PM.
                NewLabor = PM.Labors.FirstOrDefault(l => l.PersonId == FMSession.Employee.ID && !l.FinishDateTime.HasValue && !l.IsDeleted);
                if (NewLabor == null)
                {
                    // The new entry joins PM.Labors before the save, so totals and later lookups
                    // see it.
                    NewLabor = new PMLabor { ID = DAL.GetNewPMLaborID(), PersonId = myEmployee.ID, PersonName = myEmployee.Name, PMId = PMId, Hours = 0.0, StartDateTime = DateTime.Now };
                    PM.Labors.Add(NewLabor);
                }
                else if (!NewLabor.StartDateTime.HasValue)
                {
                    NewLabor.StartDateTime = DateTime.Now;
                }
                // Without a selected skill, the entry's rate description is left as it is.
                if (SelectedSkill != null)
                {
                    NewLabor.RateDescription = SelectedSkill.Name;
                }

                ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
                // SavePMLabor is called with false here and true when stopping or adding hours.
                // The clock is only marked open after this save succeeds.
                var resp = await DAL.SavePMLabor(NewLabor, false);

                if (resp.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }
                else if (resp.Item == null)
                {
                    // The catch below re-enables the button in its Start color. NewLabor and any
                    // entry added above stay in memory.
                    throw new Exception(resp.ErrorMessage);
                }

                // Records the open clock locally. Stop, reassignment, completion and discard close
                // this record.
                SetupDAL.SetClockOpen(NewLabor);
                // Same start-time format as GetLaborFrame.
                RunningClockStartLabel.Text = string.Format("{1} {0:hh}:{0:mm} {0:tt}", NewLabor.LaborStartDateTime.Value, NewLabor.LaborStartDateTime.Value.ToString("d", CultureInfo.CurrentUICulture));
                RunningClockStack.IsVisible = true;
                PunchClockButton.IsEnabled = true;
                PunchClockButton.Text = Locale.stop;
                PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger);
                // The old handler is detached before the new one is attached. Without this, a
                // single tap would run both start and stop.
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
        /// Stops the running clock. It works out the hours from start to now and moves them onto a
        /// blank placeholder row if one exists. It then saves with sync, closes the clock and swaps
        /// the button back to Start.
        /// </summary>
        private async void StopBtnClicked(object sender, EventArgs e)
        {
            // When the clock started under a minute ago, the toast is shown and nothing is saved.
            // The button stays on Stop.
            if (NewLabor?.StartDateTime != null)
            {
                // Clock running long enough to count?
                if ((DateTime.Now - NewLabor.StartDateTime.Value).TotalMinutes < 1)
                {
                    DisplayToast(Locale.err_invalidTime, ToastType.Error, Locale.attention);
                    return;
                }
            }

            UpdateActivityIndicator.IsVisible = true;
            PunchClockButton.IsEnabled = false;
            try
            {
                NewLabor.FinishDateTime = DateTime.Now;
                var diff = NewLabor.FinishDateTime.Value - NewLabor.StartDateTime.Value;
                var totalMinutes = new decimal(diff.TotalMinutes);
                // Example: 2 hours 10 minutes is 130 minutes, and 130 / 60 = 2.1666…, rounded to
                // 2.17.
                NewLabor.Hours = Convert.ToDouble(decimal.Round(totalMinutes / 60, 2));

                // This looks for a placeholder row for this person: no start, no finish, zero
                // hours, not deleted. If one exists, the clock's times and hours move onto it and
                // the local clock entry is deleted, so only one row is saved.
                var labor = PM.Labors.FirstOrDefault(l => !l.StartDateTime.HasValue
                                                               && !l.FinishDateTime.HasValue
                                                               && l.Hours == 0
                                                               && l.PersonId == FMSession.Employee.ID
                                                               && !l.IsDeleted);
                // The placeholder row takes the clock's start, finish and hours and is flagged
                // modified, so the saved row is the existing one.
                if (labor != null)
                {
                    labor.StartDateTime = NewLabor.StartDateTime;
                    labor.FinishDateTime = NewLabor.FinishDateTime;
                    labor.Hours = NewLabor.Hours;
                    labor.IsModified = true;
                    // The placeholder takes LaborSkillName from the clock entry, not the skill
                    // currently selected in the picker.
                    labor.RateDescription = NewLabor.LaborSkillName;

                    // NewLabor still holds the removed object, so SetClockClosed below still
                    // receives it.
                    PM.Labors.Remove(NewLabor);
                    DAL.Delete(NewLabor);
                }
                else
                {
                    labor = NewLabor;
                }

                ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
                // Saved with sync, like manual hours.
                var resp = await DAL.SavePMLabor(labor, true);
                if (resp.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }
                else if (resp.Item != null)
                {
                    // The clock is marked closed only after the server accepts the entry. On a
                    // failed save it stays open and the button stays on Stop.
                    SetupDAL.SetClockClosed(NewLabor);
                    CalculateLaborHours();
                    this.PMUpdated?.Invoke(this, new PMUpdatedEventArgs(this.PM));

                    // The button returns to Start only after a successful save.
                    PunchClockButton.IsEnabled = true;
                    PunchClockButton.Text = Locale.start;
                    PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
                    // Same handler swap as in StartBtnClicked, in the other direction.
                    PunchClockButton.Clicked -= StopBtnClicked;
                    PunchClockButton.Clicked += StartBtnClicked;

                    // The entry from the server replaces the local one, so later totals use the
                    // saved values.
                    PM.Labors.Remove(labor);
                    PM.Labors.Add(resp.Item);
                    // Clearing NewLabor means the next Start looks for an open entry or creates a
                    // fresh one.
                    NewLabor = null;
                    RunningClockStack.IsVisible = false;
                }
                else
                {
                    throw new Exception(resp.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                PunchClockButton.IsEnabled = true;
                // On failure the button stays on Stop in the danger color, so the user can retry.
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
        /// Validates, then saves the whole PM without sync and reloads it. The button is disabled
        /// while this runs, and finally enables it again.
        /// </summary>
        private async void SaveBtnClicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            try
            {
                if (btn != null)
                {
                    btn.IsEnabled = false;
                }
                var isValid = await IsValidToSave();
                if (!isValid)
                {
                    return;
                }
                // Only the local save path runs here, since trySync is false.
                var resp = await DAL.SavePM(PM, isModified: true, trySync: false);

                // A null response is treated as a failed save with a generic message.
                if (resp == null)
                {
                    await DisplayAlert(Locale.err_err, Locale.err_save, Locale.ok);
                    return;
                }
                else if (resp.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }
                else if (resp.Item == null)
                {
                    await DisplayAlert(Locale.err_err, resp.ErrorMessage, Locale.ok);
                    return;
                }
                else
                {
                    // After a successful save the PM is reloaded so the page holds the stored
                    // copy.
                    pm = DAL.GetPM(PMId);
                    await DisplayAlert(Locale.saved, "", Locale.ok);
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
            finally
            {
                if (btn != null)
                {
                    btn.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Assigns an unassigned PM to the current user, saves without sync and rebuilds the page
        /// through InitPage. The rebuilt page shows Save in place of Pickup and enables the task
        /// buttons.
        /// </summary>
        private async void PickupBtnClicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            try
            {
                if (btn != null)
                {
                    btn.IsEnabled = false;
                }
                DALResponse<PM> resp = null;
                // When the PM is no longer unassigned, resp stays null and the generic save error
                // is shown.
                if (IsUnassigned)
                {
                    // This local pm shadows the field. The fresh copy is saved, and InitPage
                    // reloads afterwards.
                    var pm = DAL.GetPM(PMId);
                    if (pm != null)
                    {
                        pm.EmployeeAssignedId = FMSession.Employee.ID;
                        // Picking up also sets the scheduled date to the moment of pickup.
                        pm.ScheduledDate = DateTime.Now;
                    }
                    resp = await DAL.SavePM(pm, isModified: true, trySync: false);
                }
                if (resp == null)
                {
                    await DisplayAlert(Locale.err_err, Locale.err_save, Locale.ok);
                    return;
                }
                else if (resp.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }
                else if (resp.Item == null)
                {
                    await DisplayAlert(Locale.err_err, resp.ErrorMessage, Locale.ok);
                    return;
                }
                else
                {
                    await DisplayAlert(Locale.success, Locale.pickedUpPM, Locale.ok);
                    // InitPage with no argument clears pm, so the PM is read again. A new
                    // BodyFrame opens at the safety information or at the current task.
                    InitPage();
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
            finally
            {
                if (btn != null)
                {
                    btn.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Requires an overall result, then validates and closes any running clock. It marks the PM
        /// completed with the current time, saves with sync, notifies listeners and pops the page.
        /// </summary>
        async void CompleteBtnClicked(object sender, EventArgs e)
        {
            IActivityIndicatorDialog activityIndicator = null;
            try
            {
                // The button stays disabled until one of the exit paths enables it again.
                CompleteButton.IsEnabled = false;
                // An overall pass or fail is required before completion. Validation runs only
                // after that.
                if (PM.Result != ResultEnum.Unset)
                {
                    var isValid = await IsValidToSave();
                    if (!isValid)
                    {
                        return;
                    }
                    // Held in a local so the catch hides the dialog only if it was shown.
                    activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
                    activityIndicator.ShowActivityIndicatorDialog(Locale.load_completePM);
                    var openClockClosed = false;

                    // An open clock is closed the same way as on reassignment, using the rounding
                    // to two decimals.
                    if (PunchClockMode && NewLabor != null)
                    {
                        // Closing follows AssignToTeamMember: at least one minute records hours,
                        // and less drops the entry.
                        if (NewLabor.LaborStartDateTime.HasValue)
                        {
                            var diff = DateTime.Now - NewLabor.StartDateTime.Value;
                            var totalMinutes = new decimal(diff.TotalMinutes);
                            if (totalMinutes >= 1)
                            {
                                NewLabor.LaborFinishDateTime = DateTime.Now;
                                NewLabor.Hours = Convert.ToDouble(decimal.Round(totalMinutes / 60, 2));
                                openClockClosed = true;
                            }
                            else
                            {
                                PM.Labors.Remove(NewLabor);
                            }
                        }
                    }

                    // Status and completed date are set before the save. If the save fails, these
                    // in-memory values stay as set.
                    PM.Status = STATUS_COMPLETED;
                    PM.CompletedDate = DateTime.Now;
                    var resp = await DAL.SavePM(PM, true, true);
                    activityIndicator.HideActivityIndicatorDialog();
                    if (resp == null)
                    {
                        await DisplayAlert(Locale.err_err, Locale.err_save, Locale.ok);
                        return;
                    }
                    else if (resp.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    else if (resp.Item == null)
                    {
                        await DisplayAlert(Locale.err_err, resp.ErrorMessage, Locale.ok);
                        return;
                    }
                    else
                    {
                        // The saved message is awaited before the clock is closed and the page
                        // leaves.
                        await DisplayAlert(Locale.saved, "", Locale.ok);

                        if (PunchClockMode && NewLabor != null)
                        {
                            // The clock is marked closed only after the server accepts the
                            // completed PM.
                            SetupDAL.SetClockClosed(NewLabor);
                            if (openClockClosed)
                            {
                                DisplayToast(Locale.openClockClosed, ToastType.Warning, Locale.attention);
                            }
                        }

                        // Listeners are told before the page pops so the calling list can refresh.
                        this.PMUpdated?.Invoke(this, new PMUpdatedEventArgs(this.PM));
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    // Without an overall result the user gets a status-required message and the
                    // page stays.
                    await DisplayAlert(Locale.err_err, Locale.err_rsn_statusReqPM, Locale.ok);
                }
                CompleteButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                if (activityIndicator != null)
                {
                    activityIndicator.HideActivityIndicatorDialog();
                }
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
                CompleteButton.IsEnabled = true;
            }
            finally
            {
                CompleteButton.IsEnabled = true;
            }
        }

        private void CompletionPassBtnClicked(object sender, EventArgs e)
        {
            // Non-assignees cannot change the overall result, even if the buttons were enabled.
            if (!IsAssignedToMe)
            {
                return;
            }
            // Only the button text and the in-memory result change. Complete saves them.
            CompletionPassBtn.Text = "\uF00C";
            CompletionFailBtn.Text = Locale.fail;
            PM.Result = ResultEnum.Pass;
        }

        private void CompletionFailBtnClicked(object sender, EventArgs e)
        {
            if (!IsAssignedToMe)
            {
                return;
            }
            CompletionPassBtn.Text = Locale.pass;
            CompletionFailBtn.Text = "\uF00D";
            PM.Result = ResultEnum.Fail;
        }

        /// <summary>
        /// Switches BodyFrame between the grouped list and the task at CurrentDetailIndex, and
        /// keeps the icon in step with IsShowingTaskView.
        /// </summary>
        void ToggleViewBtnClicked()
        {
            if (IsShowingTaskView)
            {
                BodyFrame.Content = GetListView();
                ToggleViewButton.Text = EnumsHelper.GetDescription(TALRAREL.Mobile.Utils.IconSet.fa_ListUl).ToString();
                IsShowingTaskView = false;
            }
            else
            {
                BodyFrame.Content = GetTaskFrame();
                ToggleViewButton.Text = EnumsHelper.GetDescription(TALRAREL.Mobile.Utils.IconSet.fa_ThLarge).ToString();
                IsShowingTaskView = true;
            }
        }

        /// <summary>
        /// The argument is the boxed index set as CommandParameter in GetListView.
        /// </summary>
        void ListViewDetailClicked(object index)
        {
            // Jumping from the list always returns to task view and resets the toggle icon.
            CurrentDetailIndex = (int)index;
            BodyFrame.Content = GetTaskFrame();
            IsShowingTaskView = true;
            ToggleViewButton.Text = EnumsHelper.GetDescription(TALRAREL.Mobile.Utils.IconSet.fa_ThLarge).ToString();
        }

        /// <summary>
        /// Opens the signature page for this PM with an empty name and the tenant signature type.
        /// </summary>
        async void SignatureBtnClicked()
        {
            await Navigation.PushAsync(new SignaturePage(PointerTypeEnum.PM, PMId, "", SignatureTypeEnum.Tenant));
        }

        /// <summary>
        /// A single compiled instance is shared by all pages.
        /// </summary>
        static Regex NoteCountRegex = new Regex("]");
        /// <summary>
        /// Prepares a blank task in the current task's group and equipment with a local id, then
        /// opens AddTaskPage. HandleTaskAdded receives the result.
        /// </summary>
        async void AddTaskClicked()
        {
            var detail = PM.Details[CurrentDetailIndex];
            // The new task takes the highest Order in the current group. That group always
            // contains the current task, so Max never sees an empty set.
            var maxOrder = PM.Details.Where(d => d.GroupName.Equals(detail.GroupName)).Max(d => d.Order);

            // Example: if the group's tasks have Order 1, 2 and 3, the new task gets 3, the same
            // value as the last one.
            var newDetail = new PMDetail { ID = DAL.GetNewPMDetailId(), PMId = PM.ID, GroupName = detail.GroupName, EquipmentId = detail.EquipmentId, Order = maxOrder };

            var viewpage = new AddTaskPage(newDetail);
            viewpage.AdhocTaskAdded += HandleTaskAdded;
            await Navigation.PushAsync(viewpage);
        }

        private void HandleTaskAdded(object sender, AdhocTaskAddedEventArgs e)
        {
            if (e != null && e.Type == PointerTypeEnum.PMDetail)
            {
                // The task is reloaded from storage to get every field. It goes in right after the
                // current task, and only the counter is refreshed. The frame shown is not rebuilt.
                var newDetail = DAL.GetPMDetail(e.Id); //So we get all details required
                PM.Details.Insert(CurrentDetailIndex + 1, newDetail);
                // Example: at index 1 with five tasks, the counter arguments go from 2 and 5 to 2
                // and 6.
                Count.Text = string.Format("(" + Locale.of + ")", CurrentDetailIndex + 1, PM.Details.Count);
            }
        }

        /// <summary>
        /// Clears the continue id of the task at CurrentDetailIndex by setting it to 0.
        /// </summary>
        void ContinueOnPickerSelectionChanged(object sender, EventArgs e)
        {
            PM.Details[CurrentDetailIndex].ContinueTaskPMTemplateRecurrenceId = 0;
        }

        /// <summary>
        /// Styles the result buttons for a passed task and hides Create WO. View WO stays visible
        /// when a work order is linked.
        /// </summary>
        void SetBtnUIPass()
        {
            PassBtn.Text = "\uF00C";
            FailBtn.Text = Locale.fail;
            CorrectedBtn.Text = Locale.corrected;
            // The selected result is shown with a check or cross glyph and a background darkened
            // by 0.125 luminosity. The other buttons revert to their plain colors.
            PassBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success).AddLuminosity(-0.125);
            FailBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger);
            CorrectedBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning);
            CreateWOButton.IsVisible = false;
            if (PM.Details[CurrentDetailIndex].WorkOrderId != 0)
            {
                ViewWOButton.IsVisible = true;
            }
            else
            {
                ViewWOButton.IsVisible = false;
            }
        }

        /// <summary>
        /// Fail styling. It offers Create WO when the task has no work order, and View WO when it
        /// has one.
        /// </summary>
        void SetBtnUIFail()
        {
            PassBtn.Text = Locale.pass;
            FailBtn.Text = "\uF00D";
            CorrectedBtn.Text = Locale.corrected;
            PassBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
            FailBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger).AddLuminosity(-0.125);
            CorrectedBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning);
            if (PM.Details[CurrentDetailIndex].WorkOrderId != 0)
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

        /// <summary>
        /// Corrected styling. Work-order links follow the same rule as Fail.
        /// </summary>
        void SetBtnUICorrected()
        {
            PassBtn.Text = Locale.pass;
            FailBtn.Text = Locale.fail;
            CorrectedBtn.Text = "\uF00C";
            PassBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
            FailBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger);
            CorrectedBtn.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning).AddLuminosity(-0.125);
            if (PM.Details[CurrentDetailIndex].WorkOrderId != 0)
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

        /// <summary>
        /// Only Pass moves to the next task. Fail and Corrected stay on the current task so a note,
        /// photo or work order can be added.
        /// </summary>
        void PassBtnClicked(object sender, EventArgs e)
        {
            // The styling is applied before the result is stored, and both happen before the frame
            // changes.
            var detail = PM.Details[CurrentDetailIndex];

            SetBtnUIPass();
            detail.Result = DetailResultEnum.Pass;

            // Passing the last task opens the completion frame, but only for the assignee.
            MoveCarouselForwards();
        }

        /// <summary>
        /// The result is held in memory until Save or Complete.
        /// </summary>
        void FailBtnClicked(object sender, EventArgs e)
        {
            var detail = PM.Details[CurrentDetailIndex];
            SetBtnUIFail();
            detail.Result = DetailResultEnum.Fail;
        }

        void CorrectedBtnClicked(object sender, EventArgs e)
        {
            var detail = PM.Details[CurrentDetailIndex];
            SetBtnUICorrected();
            detail.Result = DetailResultEnum.Corrected;
        }

        /// <summary>
        /// Builds a new work order filled in from the PM and the current task, then opens the
        /// create page. HandleWOCreated links the result back to the task.
        /// </summary>
        private async void CreateWOBtnClicked()
        {
            var detail = PM.Details[CurrentDetailIndex];
            // The brief description is cut to its first 35 characters, for example "PM#12, Roof,
            // Inspect flashing and drain" becomes the first 35 characters of that text.
            var briefDescription = Locale.pmNum + PM.ID + ", " + detail.GroupName + ", " + detail.Description;
            // For example, a 50-character text keeps its first 35 characters and drops the other
            // 15.
            if (briefDescription.Length > 35)
            {
                briefDescription = briefDescription.Substring(0, 35);
            }

            var woDal = new WorkOrderDAL();
            // The new id is also written into the equipment cross-reference, so both records share
            // it.
            var newWOId = woDal.GetNewWorkOrderID();
            var wo = new WorkOrder
            {
                ID = newWOId,
                PropertyId = pm.PropertyId,
                PropertyName = pm.PropertyName,
                BuildingId = pm.EquipmentBuildingId,
                FloorId = pm.EquipmentFloorId,
                UnitId = pm.EquipmentUnitId,
                TechnicianNotes = detail.Notes,
                PMDetailSourceId = detail.ID,
                Category = pm.Category,
                CallerName = FMSession.Employee.FullName,
                BriefDescription = briefDescription,
                ProblemDescription = Locale.createdFromPMNum + " " + PM.ID + ", " + Locale.group + ": " + detail.GroupName + ", " + Locale.task + ": " + detail.Description,
                Status = STATUS_CALL,
                WOOriginCode = "XP",
                WOOriginDesc = "Mobile FM Planned Maintenance",
                EquipmentList = new List<EquipmentWOXref>
                {
                    new EquipmentWOXref
                    {
                        // Task-level equipment overrides the PM's equipment. The PM's equipment
                        // becomes the parent name only when the task points at a different piece.
                        EquipmentId = detail.EquipmentId > 0 ? detail.EquipmentId : PM.EquipmentId,
                        EquipmentName = detail.EquipmentId > 0 ? detail.EquipmentName : PM.EquipmentName,
                        ParentEquipmentName = (detail.EquipmentId != PM.EquipmentId && detail.EquipmentId > 0) ? pm.EquipmentName : "",
                        EquipmentDescription = detail.EquipmentId > 0 ? detail.EquipmentDescription : PM.EquipmentDescription,
                        WorkOrderId = newWOId
                    }
                }
            };
            // Codes are looked up only for locations that are set (id > 0).
            if (wo.BuildingId > 0)
            {
                wo.BuildingCode = SetupDAL.GetCodeForBuilding(wo.BuildingId);
            }
            if (wo.FloorId > 0)
            {
                wo.FloorCode = SetupDAL.GetCodeForFloor(wo.FloorId);
            }
            if (wo.UnitId > 0)
            {
                wo.UnitCode = SetupDAL.GetCodeForUnit(wo.UnitId);
            }

            // The create page reports back through WOCreated, and the id is linked in
            // HandleWOCreated.
            var createPages = new NewWOPage(wo);
            createPages.WOCreated += HandleWOCreated;
            await Navigation.PushAsync(createPages);
        }

        /// <summary>
        /// Opens the linked work order, read-only when this page is.
        /// </summary>
        async void ViewWOBtnClicked(object sender, EventArgs e)
        {
            if (PM.Details[CurrentDetailIndex].WorkOrderId != 0)
            {
                var page = new WOPage(PM.Details[CurrentDetailIndex].WorkOrderId, this.ReadOnly);
                await Navigation.PushAsync(page);
            }
        }

        /// <summary>
        /// Runs when the create page reports a new id. An id of 0 leaves the buttons as they are.
        /// </summary>
        void HandleWOCreated(object sender, WOCreatedEventArgs e)
        {
            var detail = PM.Details[CurrentDetailIndex];
            // The new work order id is written to the task at the current index when the event
            // fires.
            detail.WorkOrderId = e.woId;

            if (detail.WorkOrderId != 0)
            {
                ViewWOButton.IsVisible = true;
                CreateWOButton.IsVisible = false;
            }
        }

        /// <summary>
        /// Opens any work order by id in editable mode.
        /// </summary>
        private async void ViewWOBtnClicked(long woId)
        {
            await Navigation.PushAsync(new WOPage(woId, false));
        }

        /// <summary>
        /// Opens the attachment list for the current task.
        /// </summary>
        private async void DocumentsBtnClicked()
        {
            await Navigation.PushAsync(new AttachmentListPage(PM.Details[CurrentDetailIndex]));
        }

        /// <summary>
        /// Opens PM-level notes in a modal page. HandleTechNotesAdded stores the returned text on
        /// the PM.
        /// </summary>
        private async void TechNotesBtnClicked()
        {
            var createView = new UpdateTechNotesPage(PM, this.ReadOnly);
            createView.NoteAdded += HandleTechNotesAdded;
            await Navigation.PushModalAsync(createView);
        }

        /// <summary>
        /// Only the in-memory PM is updated, so the text goes out with the next PM save.
        /// </summary>
        void HandleTechNotesAdded(object sender, NotesSavedEventArgs e)
        {
            if (e != null)
            {
                PM.TechnicianNotes = e.Notes;
            }
        }

        /// <summary>
        /// Opens the same notes page for the current task's notes.
        /// </summary>
        private async void NotesBtnClicked()
        {
            var createView = new UpdateTechNotesPage(PM.Details[CurrentDetailIndex], this.ReadOnly);
            createView.NoteAdded += HandleNotesAdded;
            await Navigation.PushModalAsync(createView);
        }

        /// <summary>
        /// Stores the returned notes text and raises the count by one when a note was added. Unlike
        /// GetTaskFrame, the badge shows the number even when it is 0.
        /// </summary>
        void HandleNotesAdded(object sender, NotesSavedEventArgs e)
        {
            var detail = PM.Details[CurrentDetailIndex];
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
        /// Asks for camera or gallery, then checks and requests the matching permission. It saves
        /// each returned image as an attachment of the current task through SaveImageAsync.
        /// </summary>
        private async void ImageBtnClicked()
        {
            FileStream reader = null;
            try
            {
                var detail = PM.Details[CurrentDetailIndex];
                // The camera provider is also used to read files when the result holds multiple
                // paths.
                var cameraProvider = DependencyService.Get<IFMCameraProvider>();
                FMCameraResult result = null;

                var action = await DisplayActionSheet(
                    Locale.photos,
                    Locale.cancel,
                    null, new string[] { Locale.addFromCamera, Locale.addFromGallery }
                );

                // An action sheet that is dismissed or cancelled matches neither option, so result
                // stays null and nothing is saved.
                if (Locale.addFromCamera.Equals(action))
                {
                    var cameraHasPerm = DependencyService.Get<IPermissions>().CheckPermissionStatus(FMPermissionsEnum.Camera);
                    if (!cameraHasPerm)
                    {
                        var hasPerm = await DependencyService.Get<IPermissions>().RequestPermissionsAsync(FMPermissionsEnum.Camera);
                        if (!hasPerm)
                        {
                            await DisplayAlert(Locale.err_err, Locale.err_rsn_noPerm, Locale.ok);
                            return;
                        }
                    }

                    // Location permission is only requested when its status is unknown. The camera
                    // opens whatever the answer.
                    var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                    if (status == PermissionStatus.Unknown)
                    {
                        await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    }
                    result = await cameraProvider.TakePicture();
                }
                else if (Locale.addFromGallery.Equals(action))
                {
                    // The gallery path checks storage permission.
                    var cameraHasPerm = DependencyService.Get<IPermissions>().CheckPermissionStatus(FMPermissionsEnum.Storage);
                    if (!cameraHasPerm)
                    {
                        var hasPerm = await DependencyService.Get<IPermissions>().RequestPermissionsAsync(FMPermissionsEnum.Storage);
                        if (!hasPerm)
                        {
                            await DisplayAlert(Locale.err_err, Locale.err_rsn_noPerm, Locale.ok);
                            return;
                        }
                    }
                    // Gallery picks can return several files, and those come back as file paths.
                    var gallery = new FMGallery();
                    result = await gallery.ChoosePhoto();
                }
                if (result != null)
                {
                    ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
                    // A single result carries base64 data. Multiple results carry file paths that
                    // are read one by one. The first failed save stops the rest, and photos
                    // already saved are kept.
                    if (!result.IsMultiple)
                    {
                        var saveSuccess = await SaveImageAsync(result.base64data, detail);
                        if (!saveSuccess)
                        {
                            ActivityIndicator.HideActivityIndicatorDialog();
                            return;
                        }
                    }
                    else
                    {
                        // A multiple result with no paths ends without saving anything.
                        if (result.FilePaths == null || result.FilePaths.Count == 0)
                        {
                            ActivityIndicator.HideActivityIndicatorDialog();
                            return;
                        }
                        foreach (var uri in result.FilePaths)
                        {
                            var saveSuccess = await SaveImageAsync(cameraProvider.GetFileBase64String(uri), detail);
                            if (!saveSuccess)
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
                // Hides the dialog again in finally, which covers both early returns and
                // exceptions.
                ActivityIndicator.HideActivityIndicatorDialog();
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
        /// <summary>
        /// Saves one base64 image as a new attachment on the given task. On success it raises the
        /// image count, updates the badge and adds the photo to the roll. It returns false after an
        /// expired sign-in sends the user to root, and throws with the server message on any other
        /// failure.
        /// </summary>
        async Task<bool> SaveImageAsync(string imageBase64Data, PMDetail detail)
        {
            var attachmentDAL = new AttachmentDAL();
            // A GUID gives each photo a unique file name.
            var attachment = new Attachment { ID = attachmentDAL.GetNewAttachmentID(), ObjectType = PointerTypeEnum.PMDetail, ObjectId = detail.ID, FileName = $"photo_{Guid.NewGuid().ToString()}.jpg", Data = imageBase64Data };

            // The attachment is sent with its data. Its id comes from GetNewAttachmentID just
            // above.
            var resp = await attachmentDAL.SaveAttachment(attachment);

            if (resp.AuthenticationRequired)
            {
                ActivityIndicator.HideActivityIndicatorDialog();
                await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                await Navigation.PopToRootAsync();
                return false;
            }
            else if (resp.Success && resp.Item != null)
            {
                // The count and badge are raised only after the server returns the saved item.
                detail.ImageCount++;
                // Reads the count through CurrentDetailIndex. When called from ImageBtnClicked,
                // that is the same task as detail.
                ImagesBadge.Text = PM.Details[CurrentDetailIndex].ImageCount.ToString();
                photoRoll.AddPhoto(resp.Item);
            }
            else
            {
                throw new Exception(resp.ErrorMessage);
            }
            return true;
        }

        void NextDetailBtnClicked()
        {
            MoveCarouselForwards();
        }

        void PrevDetailBtnClicked()
        {
            MoveCarouselBackwards();
        }

        /// <summary>
        /// Builds the iOS action sheet at tap time, using the same conditions as the Android menu
        /// in InitPage, then runs the one action picked.
        /// </summary>
        private async void MoreOptionsBtnClicked()
        {
            var options = new List<string>();

            options.Add(Locale.viewContacts);

            if (FMSession.TeamId > 0 && (IsAssignedToMe || IsUnassigned) && !ReadOnly && FMSession.CheckElementPermission("FM_ASSIGNWORK"))
            {
                options.Add(Locale.assignTo);
            }

            if (IsAssignedToMe && !ReadOnly)
            {
                options.Add(Locale.signature);
            }

            if (!ReadOnly)
            {
                options.Add(Locale.discardChanges);
            }

            // Cancel or dismissal matches no option, so nothing runs.
            var action = await DisplayActionSheet(Locale.chooseAction, Locale.cancel, null, options.ToArray());

            if (Locale.viewContacts.Equals(action))
            {
                OpenContactsPage();
            }
            else if (Locale.assignTo.Equals(action))
            {
                AssignToTeamMember();
            }
            else if (Locale.signature.Equals(action))
            {
                SignatureBtnClicked();
            }
            else if (Locale.discardChanges.Equals(action))
            {
                RemovePM();
            }
        }

        /// <summary>
        /// Opens contact lookup for the PM's property, with 0 as the second argument.
        /// </summary>
        async void OpenContactsPage()
        {
            var contactsPage = new ContactLookupPage(PM.PropertyId, 0);
            await Navigation.PushAsync(contactsPage);
        }

        /// <summary>
        /// Discards local changes by deleting the PM fully from local storage after confirmation,
        /// then notifies listeners and leaves the page.
        /// </summary>
        private async void RemovePM()
        {
            // Declining leaves the PM and any running clock unchanged.
            var discard = await DisplayAlert(Locale.confirm, Locale.confirm_discardChanges, Locale.yes, Locale.cancel);
            if (discard)
            {
                if (PunchClockMode && NewLabor != null)
                {
                    // A running clock is marked closed locally before the PM is removed, so it no
                    // longer shows as running.
                    SetupDAL.SetClockClosed(NewLabor);
                }
                // FullDelete returns a count. Anything above zero is treated as removed, and
                // listeners are told before popping.
                var success = DAL.FullDelete(PMId);
                if (success > 0)
                {
                    this.PMUpdated?.Invoke(this, new PMUpdatedEventArgs(this.PM));
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert(Locale.err_err, Locale.err_deletePM, Locale.ok);
                }
            }
        }

        /// <summary>
        /// Only taps that carry an attachment are handled. photoIndex is the roll position used for
        /// replacement in place.
        /// </summary>
        private void PhotoRoll_PhotoTapped(object sender, FMPhotoRoll.PhotoRollEventArgs e)
        {
            var attachment = e.Attachment;
            var photoIndex = e.PhotoIndex;
            if (attachment != null)
            {
                ImageTapped(attachment, photoIndex);
            }
        }

        private async void ImageTapped(Attachment attachment, int photoIndex)
        {
            try
            {
                DALResponse<Attachment> resp;
                // Attachments without Data are only downloaded on the first tap. The roll entry is
                // replaced in place, and a second tap opens the edit, view and delete choices.
                if (attachment.Data == null)
                {
                    // A separate dialog instance from the dependency service is used for the
                    // download.
                    var activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
                    var attachmentDAL = new AttachmentDAL();
                    activityIndicator.ShowActivityIndicatorDialog(Locale.load_download);
                    resp = await attachmentDAL.GetAttachmentData(attachment);
                    activityIndicator.HideActivityIndicatorDialog();

                    if (resp == null)
                    {
                        await DisplayAlert(Locale.err_downloadAttachment, Locale.err_unknown, Locale.ok);
                        return;
                    }
                    else if (resp.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    else if (resp.Success)
                    {
                        // The downloaded copy replaces the placeholder at the same index, and the
                        // tap ends there.
                        photoRoll.AddPhoto(resp.Item, photoIndex);
                        return;
                    }
                    else
                    {
                        await DisplayAlert(Locale.err_downloadAttachment, resp.ErrorMessage, Locale.ok);
                        return;
                    }
                }
                else
                {
                    var action = await DisplayActionSheet(
                        Locale.whichToDo,
                        Locale.cancel,
                        null, new string[] { Locale.edit, Locale.view, Locale.delete });

                    // Cancel matches none of the three, and the method ends.
                    if (action == Locale.edit)
                    {
                        var page = new ImageAnnotationPage(attachment);
                        // An edited image replaces the same roll slot.
                        page.ImageUpdated += (sender, args) => {
                            photoRoll.AddPhoto(args.Attachment, photoIndex);
                        };
                        await Navigation.PushAsync(page);
                        return;
                    }
                    else if (action == Locale.view)
                    {
                        // View opens the attachment page by id.
                        await Navigation.PushAsync(new AttachmentPage(attachment.ID));
                        return;
                    }
                    else if (action == Locale.delete)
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
        /// Confirms using the file name, deletes through the DAL, and on success removes the roll
        /// entry and lowers the count.
        /// </summary>
        private async void DeleteImage(Attachment attachment, int photoIndex)
        {
            var attachmentDAL = new AttachmentDAL();
            try
            {
                var confirm = await DisplayAlert(Locale.confirm_deletePhoto, attachment.FileName, Locale.yes, Locale.no);
                if (confirm)
                {
                    ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_delete);
                    var success = await attachmentDAL.DeleteAttachment(attachment);
                    ActivityIndicator.HideActivityIndicatorDialog();
                    if (success)
                    {
                        // The roll entry is removed by index, so it has to match the position the
                        // tap reported.
                        photoRoll.RemovePhoto(photoIndex);
                        // The local count drops only after the server confirms the delete. The
                        // badge goes blank at zero.
                        PM.Details[CurrentDetailIndex].ImageCount--;
                        var imagesCount = PM.Details[CurrentDetailIndex].ImageCount;
                        if (imagesCount > 0)
                        {
                            ImagesBadge.Text = imagesCount.ToString();
                        }
                        else
                        {
                            ImagesBadge.Text = "";
                        }
                        return;
                    }
                    else
                    {
                        await DisplayAlert(Locale.err_err, Locale.err_deleteAttachment, Locale.ok);
                        return;
                    }
                }
            }
            catch
            {
                // Any exception here is reported as a connection problem.
                await DisplayAlert(Locale.err_download, Locale.err_rsn_chckConn, Locale.ok);
            }
        }
    }
}
