/*
 * Backs a work order screen. The page keeps a work order id and a read-only flag, and reads the
 * work order, data access objects, option sets, style and punch-clock setting through cached
 * properties that load on first use and then reuse the result. Status and assignment checks are
 * worked out from the loaded work order's Status text and Labors list each time they are read.
 * Both constructors set the same page basics and then hand over to InitPage, passing either the
 * supplied work order or null. While the page is visible, it listens for equipment item selections
 * sent through MessagingCenter.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

using DLToolkit.Forms.Controls;
using FacilityManager.Controls;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.Views;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using ZXing.Net.Mobile.Forms;
using Plugin.Connectivity;
using ListView = Xamarin.Forms.ListView;
using Picker = Xamarin.Forms.Picker;

namespace FacilityManager.Pages {
    public partial class WOPage : talrarelBaseContentPage {
        /// <summary>
        /// Status values are compared with exact, case-sensitive string equality against WO.Status,
        /// so these must match the stored text character for character.
        /// </summary>
        const String STATUS_CALL = "Call";
        const String STATUS_CANCELED = "Canceled";
        const String STATUS_IN_PROGRESS = "In Progress";
        const String STATUS_ON_HOLD = "On Hold";
        const String STATUS_REQUEST_REASSIGNMENT = "Request Reassignment";
        const String STATUS_SCHEDULED = "Scheduled";
        const String STATUS_WEB = "Web";
        const String STATUS_COMPLETED = "Work Completed";

        const String CAT_HVAC = "HVAC";
        const String CAT_ELECTRICAL = "Electrical";
        const String CAT_PLUMBING = "Plumbing";

        #region Attributes
        /// <summary>
        /// Set once by the constructor. The WO property uses it to load the work order whenever no
        /// instance is cached.
        /// </summary>
        private long WOId;
        private bool ReadOnly;
        private ActivityIndicator UpdateActivityIndicator;
        private MobileDefaultOptions mMobileDefaultOptions;
        /// <summary>
        /// Loaded once from a new SetupDAL on first read and kept for the life of the page, so
        /// later changes to the stored options are not picked up here.
        /// </summary>
        private MobileDefaultOptions MobileDefaultOptions {
            get {
                if (mMobileDefaultOptions == null)
                    mMobileDefaultOptions = new SetupDAL().GetMobileDefaultOptions();

                return mMobileDefaultOptions;
            }
        }

        private WorkOrderDefaultOptions mWODefaultOptions;
        private WorkOrderDefaultOptions WODefaultOptions {
            get {
                if (mWODefaultOptions == null)
                    mWODefaultOptions = new SetupDAL().GetWorkOrderDefaultOptions();

                return mWODefaultOptions;
            }
        }
        private WorkOrderDAL dal;
        private WorkOrderDAL DAL {
            get {
                if (dal == null)
                    dal = new WorkOrderDAL();

                return dal;
            }
        }
        private SetupDAL setupDal;
        private SetupDAL SetupDAL {
            get {
                if (setupDal == null)
                    setupDal = new SetupDAL();

                return setupDal;
            }
        }
        private AutocompleteDAL acDal;
        private AutocompleteDAL ACDAL {
            get {
                if (acDal == null)
                    acDal = new AutocompleteDAL();

                return acDal;
            }
        }
        /// <summary>
        /// Cached work order. While it is null, reading WO fetches it from DAL by WOId, so the
        /// first read may go to storage and later reads return the same object.
        /// </summary>
        private WorkOrder wo;
        private WorkOrder WO {
            get {
                if (wo == null)
                    wo = this.DAL.GetWorkOrder(WOId);

                return wo;
            }
        }
        private TALRAREL.Mobile.Utils.Theme.talrarelMobileStyleSheet _talrarelStyle;
        private TALRAREL.Mobile.Utils.Theme.talrarelMobileStyleSheet talrarelStyle {
            get {
                if (_talrarelStyle == null)
                    _talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle;

                return _talrarelStyle;
            }
        }
        /// <summary>
        /// Null means not yet checked. Punch-clock mode is on unless the session grants the
        /// FM_DISABLELABORPUNCHCLOCKMODE element permission, and that check runs only once per
        /// page.
        /// </summary>
        private bool? _punchClockMode;
        private bool PunchClockMode {
            get {
                if (!_punchClockMode.HasValue)
                    _punchClockMode = !FMSession.CheckElementPermission("FM_DISABLELABORPUNCHCLOCKMODE");

                return _punchClockMode.Value;
            }
        }
        private bool IsOnHold {
            get {
                return WO.Status.Equals(STATUS_ON_HOLD);
            }
        }
        private bool IsRequestReassignment {
            get {
                return WO.Status.Equals(STATUS_REQUEST_REASSIGNMENT);
            }
        }
        private bool IsAssignedToMe {
            get {
                if (WO.Labors == null)
                    return false;

                // A labor counts when it belongs to the session employee and is neither completed
                // nor deleted. A labor whose clock is running (start set, finish empty) counts
                // only if its ID is zero or more. Example: with start set, no finish and ID -1,
                // that labor is ignored; the same labor with ID 5 makes this true.
                return WO.Labors.Any(l => (l.EmployeeId == FMSession.Employee.ID) && (!l.IsCompleted) && (!l.IsDeleted) && (!(l.ActualStartDateTime.HasValue && !l.ActualFinishDateTime.HasValue) || l.ID >= 0)); // Any Labors assigned to this User in this WorkOrder and the labor is not completed
            }
        }
        private bool IsUnassigned {
            get {
                // A null list and an empty list both count as unassigned. IsAssignedToMe also
                // returns false for a null list.
                return (WO.Labors == null || WO.Labors.Count == 0); // The WorkOrder doesn't have any Labor data
            }
        }
        private bool IsCompletedOrCanceled {
            get {
                // True only for the completed or canceled status text; every other status, On Hold
                // included, gives false.
                return WO.Status.Equals(STATUS_COMPLETED) || WO.Status.Equals(STATUS_CANCELED);
            }
        }

        private ObservableCollection<Material> Materials { get; set; }
        #endregion

        #region UI Attributes
        /// <summary>
        /// Resolved through DependencyService when the page instance is created.
        /// </summary>
        private IActivityIndicatorDialog ActivityIndicator = DependencyService.Get<IActivityIndicatorDialog>();

        private talrarelFrame UDFFrame;
        private talrarelStackLayout MaterialsStack;

        private Labor NewLabor = null;
        private talrarelStackLayout RunningClockStack;
        private talrarelLabel RunningClockStartLabel;
        private talrarelLabel LaborHeaderLabel;
        private Skill SelectedSkill;
        private talrarelButton ViewLaborButton, PunchClockButton;
        /// <summary>
        /// Stays at zero until an hour value is chosen.
        /// </summary>
        private double HoursSelected = 0;

        List<Skill> SkillsList = new List<Skill>();
        Picker SkillsPicker, HoursPicker;
        talrarelButton EditUDFButton;

        talrarelStackLayout VendorPhoneStack, VendorEmailStack;
        LookupControl VendorLookup;
        talrarelLabel VendorLabel, VendorPhoneLabel, VendorEmailLabel;

        ZXingScannerPage ScannerPage;
        ListView EquipmentList;
        LookupControl EquipmentLookup;
        talrarelFrame EqBodyFrame;
        Grid EqBody;
        talrarelLabel ScanBarcodeButton, AddEditEquipmentButton, CancelEditEquipmentButton;
        talrarelButton EquipmentSaveButton;
        Boolean EditingEquipment = false;
        Int64 SelectedEquipment;

        private talrarelBadge AttachmentsBadge, NotesBadge, ImagesBadge;

        private ContentView NotesHitBox;
        private ContentView AttachmentsHitBox;
        private ContentView ImagesHitBox;

        private FMPhotoRoll photoRoll;
        #endregion

        public event EventHandler<WOUpdatedEventArgs> WOUpdated;

        /// <summary>
        /// Opens by id only. InitPage gets null, so any read of WO fetches the work order by this
        /// id.
        /// </summary>
        public WOPage(long id, bool readOnly = false) : base() {
            Padding = new Thickness(0, 0, 0, 0);
            WOId = id;
            ReadOnly = readOnly;
            Title = LocalizationResources.Locale.woFull;

            // Keeps content inside the iOS safe area so it is not drawn under the status bar or
            // home indicator.
            this.On<iOS>().SetUseSafeArea(true);
            InitPage(null);
        }

        /// <summary>
        /// Opens from a work order that is already loaded. It must be non-null because its ID is
        /// read first. The object itself goes to InitPage, while WOId keeps the id for any later
        /// load through WO.
        /// </summary>
        public WOPage(WorkOrder wo, bool readOnly = false) : base() {
            Padding = new Thickness(0, 0, 0, 0);
            WOId = wo.ID;
            ReadOnly = readOnly;
            Title = LocalizationResources.Locale.woFull;

            this.On<iOS>().SetUseSafeArea(true);
            InitPage(wo);
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // Subscribed here and removed in OnDisappearing, so EquipmentSelected handles
            // ITEM_SELECTED messages only while the page is on screen.
            MessagingCenter.Subscribe<EquipmentListItemCell, EquipmentWOXref>(this, "ITEM_SELECTED", EquipmentSelected);
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<EquipmentListItemCell, EquipmentWOXref>(this, "ITEM_SELECTED");
        }

    }
}
