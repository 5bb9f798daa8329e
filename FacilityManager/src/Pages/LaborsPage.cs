/*
 * Shows the labor entries of one work order, PM or commercial inspection that are assigned to the
 * signed-in employee, and saves them back through the matching data access class. The constructor
 * loads the work item once and splits its labors into a displayed list for the current employee
 * and a reserve list for everyone else. It then builds a header row whose columns depend on punch
 * clock mode. The collection view binds straight to the displayed list, so saving sends whatever
 * state those same objects hold. After a successful save the two lists are merged and raised
 * through the event that matches the work type, and the page pops itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.Views;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using Xamarin.Forms;
namespace FacilityManager.Pages {
    public class LaborsPage:talrarelBaseContentPage {
        /// <summary>
        /// Only one of these three events fires per save, chosen by WorkType. Each carries WorkId
        /// and the merged list of reserve and displayed labors, cast to that work type's labor
        /// class.
        /// </summary>
        public event EventHandler<BatchWOLaborUpdatedEventArgs> WOLaborsUpdated;
        public event EventHandler<BatchPMLaborUpdatedEventArgs> PMLaborsUpdated;
        public event EventHandler<BatchInspectionLaborUpdatedEventArgs> CILaborsUpdated;

        /// <summary>
        /// WorkId and WorkType are set once in the constructor and later decide which DAL
        /// SaveBtnClicked calls and which event it raises.
        /// </summary>
        long WorkId;
        PointerTypeEnum WorkType;
        /// <summary>
        /// Labors assigned to the current employee, sorted by finish time. This same list instance
        /// is the CollectionView's ItemsSource and is the only list sent to the save call.
        /// </summary>
        List<ILaborVM> DisplayLabors;
        /// <summary>
        /// Labors assigned to anyone else. They are never shown or saved here, only re-attached to
        /// the event payload so subscribers get the full set.
        /// </summary>
        List<ILaborVM> ReserveLabors;
        talrarelStackLayout ContentStack;
        CollectionView LaborList;
        talrarelButton SaveBtn;
        talrarelButton CancelBtn;
        /// <summary>
        /// Starts as Landscape because that enum member is 0, and it is read only on Android in
        /// OnSizeAllocated.
        /// </summary>
        Orientation LastOrientation;

        TALRAREL.Mobile.Utils.Theme.talrarelMobileStyleSheet _talrarelStyle = null;
        /// <summary>
        /// Resolved from the shared theme on first read and cached for the page's lifetime.
        /// </summary>
        TALRAREL.Mobile.Utils.Theme.talrarelMobileStyleSheet talrarelStyle { get {
                if (_talrarelStyle == null) { _talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle; }
                return _talrarelStyle;
            } }

        SetupDAL setupDal;
        /// <summary>
        /// Each DAL below is created on first use and reused afterwards. The constructor touches
        /// SetupDAL and at most one of the three work DALs.
        /// </summary>
        SetupDAL SetupDAL
        {
            get
            {
                if (setupDal == null)
                { setupDal = new SetupDAL(); }
                return setupDal;
            }
        }
        WorkOrderDAL woDal;
        WorkOrderDAL WODAL
        {
            get
            {
                if (woDal == null)
                { woDal = new WorkOrderDAL(); }
                return woDal;
            }
        }

        PMDAL pmDal;
        PMDAL PMDAL
        {
            get
            {
                if (pmDal == null)
                { pmDal = new PMDAL(); }
                return pmDal;
            }
        }

        InspectionDAL ciDal;
        InspectionDAL CIDAL
        {
            get
            {
                if (ciDal == null)
                { ciDal = new InspectionDAL(); }
                return ciDal;
            }
        }

        bool? _punchClockMode;
        /// <summary>
        /// Evaluated once and cached. It is the negation of the disable permission: if
        /// CheckElementPermission returns false for that element, punch clock mode is on.
        /// </summary>
        bool PunchClockMode
        {
            get
            {
                if (_punchClockMode == null)
                {
                    _punchClockMode = !FMSession.CheckElementPermission("FM_DISABLELABORPUNCHCLOCKMODE");
                }
                return (bool)_punchClockMode;
            }
        }

        /// <summary>
        /// readOnly only disables the save button; the list and its item views are built the same
        /// way either way.
        /// </summary>
        public LaborsPage(PointerTypeEnum workType, long workId, bool readOnly = false) : base(0, "", "") {
            Padding = 0;

            WorkType = workType;
            WorkId = workId;
            var empId = FMSession.Employee.ID;

            DisplayLabors = new List<ILaborVM>();
            ReserveLabors = new List<ILaborVM>();
            List<ILaborVM> all = new List<ILaborVM>();
            List<Skill> skills = null;

            // Only these three work types load anything. Any other type leaves the lists empty and
            // skills null, so the page shows an empty list and a header without a skill column.
            if (workType == PointerTypeEnum.WorkOrder) {
                var wo = WODAL.GetWorkOrder(workId);
                if (wo != null) {
                    skills = SetupDAL.GetSkills(wo.PropertyId);
                    if (wo.Labors != null) {
                        // Each labor is stamped with its parent's PropertyId before being added,
                        // so item views and saves see the property without reloading the parent.
                        wo.Labors.ForEach(l => { l.PropId = wo.PropertyId; });
                        all.AddRange(wo.Labors);
                    }
                }
            } else if (workType == PointerTypeEnum.PM) {
                var pm = PMDAL.GetPM(workId);
                if (pm != null) {
                    skills = SetupDAL.GetSkills(pm.PropertyId);
                    if (pm.Labors != null) {
                        pm.Labors.ForEach(l => { l.PropId = pm.PropertyId; });
                        all.AddRange(pm.Labors);
                    }
                }
            } else if (workType == PointerTypeEnum.CommInspection) {
                var ci = CIDAL.GetInspection(workId);
                if (ci != null) {
                    skills = SetupDAL.GetSkills(ci.PropertyId);
                    if (ci.Labors != null) {
                        ci.Labors.ForEach(l => { l.PropId = ci.PropertyId; });
                        all.AddRange(ci.Labors);
                    }
                }
            }

            // A labor is displayed only when its LaborAssignedToId equals the signed-in employee's
            // ID; every other labor goes to the reserve list.
            foreach (var l in all) {
                if (l.LaborAssignedToId == empId) {
                    DisplayLabors.Add(l);
                }
                else {
                    ReserveLabors.Add(l);
                }
            }

            // Labors with no finish time sort first, then by ascending finish time. For finish
            // times of 10:00, null and 09:00, the order becomes null, 09:00, 10:00.
            DisplayLabors.Sort((l, r) => {
                if (l.LaborFinishDateTime == null) return r.LaborFinishDateTime == null ? 0 : -1;
                if (r.LaborFinishDateTime == null) return 1;
                return l.LaborFinishDateTime.Value.CompareTo(r.LaborFinishDateTime.Value);
            });

            // Keeps the content inside the iOS safe area.
            On<iOS>().SetUseSafeArea(true);
            Title = LocalizationResources.Locale.laborLogged;
            Grid headerGrid;
            // Punch clock mode gets four equal columns: date, start, finish and total hours.
            if (PunchClockMode)
            {
                headerGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    ColumnSpacing = 16
                };
                headerGrid.Children.Add(new talrarelLabel() { LabelType = TALRAREL.Mobile.Utils.LabelTypes.BoldText, Text = LocalizationResources.Locale.date }, 0, 0);
                var startStack = new talrarelStackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Children = { new talrarelLabel() { LabelType = TALRAREL.Mobile.Utils.LabelTypes.BoldText, Text = LocalizationResources.Locale.start } },
                };
                var finishStack = new talrarelStackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Children = { new talrarelLabel() { LabelType = TALRAREL.Mobile.Utils.LabelTypes.BoldText, Text = LocalizationResources.Locale.finish } },
                };
                // The red asterisk marks start and finish as required only for work orders when
                // the validation options demand actual labor times.
                if (SetupDAL.GetWorkOrderValidationOptions().ActualLaborTimesRequired && WorkType == PointerTypeEnum.WorkOrder)
                {
                    startStack.Children.Add(new talrarelLabel() { Text = "*", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger) });
                    finishStack.Children.Add(new talrarelLabel() { Text = "*", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger) });
                }
                headerGrid.Children.Add(startStack, 1, 0);
                headerGrid.Children.Add(finishStack, 2, 0);
                headerGrid.Children.Add(new talrarelLabel() { LabelType = TALRAREL.Mobile.Utils.LabelTypes.BoldText, Text = LocalizationResources.Locale.totalHours }, 3, 0);                
            }
            else
            {
                headerGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    ColumnSpacing = 16
                };
                headerGrid.Children.Add(new talrarelLabel() { LabelType = TALRAREL.Mobile.Utils.LabelTypes.BoldText, Text = LocalizationResources.Locale.hours }, 0, 0);
                // The skill column header appears only when the property has more than one skill.
                // When skills is null because the work item was not found, it is treated like
                // none, and column 1 stays empty.
                if (skills != null && skills.Count > 1) {
                    headerGrid.Children.Add(new talrarelLabel() { LabelType = TALRAREL.Mobile.Utils.LabelTypes.BoldText, Text = LocalizationResources.Locale.skill }, 1, 0);
                }
                var dateStack = new talrarelStackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Children = { new talrarelLabel() { LabelType = TALRAREL.Mobile.Utils.LabelTypes.BoldText, Text = LocalizationResources.Locale.date } },
                };
                // Same rule as in punch clock mode, but here only the date column is marked as
                // required.
                if (SetupDAL.GetWorkOrderValidationOptions().ActualLaborTimesRequired && WorkType == PointerTypeEnum.WorkOrder)
                {
                    dateStack.Children.Add(new talrarelLabel() { Text = "*", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger) });
                }
                headerGrid.Children.Add(dateStack, 2, 0);
            }

            // MeasureAllItems sizes each row on its own, since the item template can differ in
            // height per labor.
            LaborList = new CollectionView
            {
                ItemsSource = DisplayLabors,
                ItemsLayout = LinearItemsLayout.Vertical,
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                ItemTemplate = new DataTemplate(typeof(LaborCollectionViewItem)),
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            CancelBtn = new talrarelButton {
                IsPrimary = true,
                Text = LocalizationResources.Locale.cancel,
                BackgroundColor = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Warning),
            };
            CancelBtn.Clicked += CancelBtnClicked;
            SaveBtn = new talrarelButton {
                IsPrimary = true,
                Text = LocalizationResources.Locale.save,
                BackgroundColor = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Success),
            };
            SaveBtn.Clicked += SaveBtnClicked;
            // Disabling here lasts only until a save attempt, because SaveBtnClicked re-enables
            // the button in its finally block.
            if (readOnly) {
                SaveBtn.IsEnabled = false;
            }

            ContentStack = new talrarelStackLayout {
                Orientation = StackOrientation.Vertical,
                Padding = 16,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                Children = {
                    headerGrid,
                    LaborList,
                },
            };
            // In punch clock mode no save button is added, so this page offers no save action in
            // that mode.
            if (PunchClockMode == false)
            {
                ContentStack.Children.Add(SaveBtn);
            }
            Content = ContentStack;
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            // Tracks orientation changes on Android only. With LastOrientation starting at
            // Landscape, a first portrait layout only records Portrait. A later turn to landscape
            // then detaches and re-attaches ContentStack once, and turning back records Portrait
            // again.
            if (Device.RuntimePlatform == "Android") {
                if (width > height && LastOrientation == Orientation.Portrait) {
                    // This is a trick to get the Android list view to refresh
                    Content = null;
                    Content = ContentStack;
                    LastOrientation = Orientation.Landscape;
                }
                else if (width < height && LastOrientation == Orientation.Landscape) {
                    LastOrientation = Orientation.Portrait;
                }
            }
        }

        /// <summary>
        /// Leaves without saving and raises no event; nothing here undoes edits already made to the
        /// displayed labor objects.
        /// </summary>
        async void CancelBtnClicked(object sender, System.EventArgs e) {
            await Navigation.PopAsync();
        }

        async void SaveBtnClicked(object sender, System.EventArgs e) {
            // The dialog is shown before the save and hidden in finally, whatever the outcome.
            var activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
            try {
                activityIndicator.ShowActivityIndicatorDialog(LocalizationResources.Locale.load_save);
                // Disabled during the save so a second tap cannot send the same batch twice;
                // finally turns it back on.
                SaveBtn.IsEnabled = false;
                if (WorkType == PointerTypeEnum.WorkOrder) {
                    // The foreach casts each displayed item to Labor. An item of another type
                    // throws and is reported by the catch below.
                    foreach (Labor l in DisplayLabors) {
                        // Calculate start from finish and hours, if possible
                        if (l.Quantity > 0 && l.ActualFinishDateTime != null) {
                            l.ActualStartDateTime = l.ActualFinishDateTime.GetValueOrDefault().AddHours(-1 * l.Quantity);
                        }
                    }
                    // The result is read in order: a required login shows an alert and pops to the
                    // root page; a non-null Item means success; anything else shows the returned
                    // error message and keeps the page open.
                    var res = await WODAL.SaveLabors(DisplayLabors.Cast<Labor>().ToList());
                    if (res.AuthenticationRequired) {
                        await DisplayAlert(LocalizationResources.Locale.tokenExpired, LocalizationResources.Locale.loginRedirect, LocalizationResources.Locale.ok);
                        await Navigation.PopToRootAsync();
                    }
                    else if (res.Item != null) {
                        // Merge updated reserve labors with updated display labors
                        var all = ReserveLabors.Union(DisplayLabors).ToList();
                        // Subscribers are notified before the page pops, so they receive the list
                        // while this page is still on the navigation stack.
                        WOLaborsUpdated?.Invoke(this, new BatchWOLaborUpdatedEventArgs(WorkId, all.Cast<Labor>().ToList()));
                        await Navigation.PopAsync();
                    }
                    else {
                        await DisplayAlert(LocalizationResources.Locale.err_err, res.ErrorMessage, LocalizationResources.Locale.ok);
                    }
                }
                else if (WorkType == PointerTypeEnum.PM) {
                    // PM labors are sent as entered; no start time is derived for them.
                    var res = await PMDAL.SavePMLabors(DisplayLabors.Cast<PMLabor>().ToList());
                    if (res.AuthenticationRequired) {
                        await DisplayAlert(LocalizationResources.Locale.tokenExpired, LocalizationResources.Locale.loginRedirect, LocalizationResources.Locale.ok);
                        await Navigation.PopToRootAsync();
                    }
                    else if (res.Item != null) {
                        // Merge updated reserve labors with updated display labors
                        var all = ReserveLabors.Union(DisplayLabors).ToList();
                        PMLaborsUpdated?.Invoke(this, new BatchPMLaborUpdatedEventArgs(WorkId, all.Cast<PMLabor>().ToList()));
                        await Navigation.PopAsync();
                    }
                    else {
                        await DisplayAlert(LocalizationResources.Locale.err_err, res.ErrorMessage, LocalizationResources.Locale.ok);
                    }
                }
                else if (WorkType == PointerTypeEnum.CommInspection) {
                    // Inspection labors follow the same result handling as PM labors and raise
                    // CILaborsUpdated on success.
                    var res = await CIDAL.SaveInspectionLabors(DisplayLabors.Cast<InspectionLabor>().ToList());
                    if (res.AuthenticationRequired) {
                        await DisplayAlert(LocalizationResources.Locale.tokenExpired, LocalizationResources.Locale.loginRedirect, LocalizationResources.Locale.ok);
                        await Navigation.PopToRootAsync();
                    }
                    else if (res.Item != null) {
                        // Merge updated reserve labors with updated display labors
                        var all = ReserveLabors.Union(DisplayLabors).ToList();
                        CILaborsUpdated?.Invoke(this, new BatchInspectionLaborUpdatedEventArgs(WorkId, all.Cast<InspectionLabor>().ToList()));
                        await Navigation.PopAsync();
                    }
                    else {
                        await DisplayAlert(LocalizationResources.Locale.err_err, res.ErrorMessage, LocalizationResources.Locale.ok);
                    }
                }
            }
            catch (Exception ex) {
                await DisplayAlert(LocalizationResources.Locale.err_err, ex.Message, LocalizationResources.Locale.ok);
            }
            finally {
                SaveBtn.IsEnabled = true;
                activityIndicator?.HideActivityIndicatorDialog();
            }
        }

        /// <summary>
        /// Used only to remember the last Android orientation between size allocations.
        /// </summary>
        enum Orientation
        {
            Landscape = 0,
            Portrait = 1,
        }
    }
}
