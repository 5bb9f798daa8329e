/*
 * Shows a single equipment record as a scrolling stack of cards: a header, details, components, PM
 * templates with the next forecasted date, work history split into three tabs, user-defined
 * fields, warranties and attachments. The constructor calls InitPage, which runs the Get...Frame
 * builders. These create and store the view fields that later methods fill, so InitPage must run
 * before UpdateHeaderUI or UpdateDetailUI. Each time the page appears, GetData loads the equipment
 * into EQ and starts GetForecastedPMs, which stores ForecastedPMs and then calls UpdateDetailUI on
 * the main thread. UpdateHeaderUI covers the header, details, components, user-defined fields and
 * attachment counts. The component, recurrence, history and warranty cards each hold a spinner, a
 * list and a no-data label in one grid cell, and the code switches between them by visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using FacilityManager.DAL;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.ViewModels;
using FacilityManager.Views;
using FacilityManager.Interfaces;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using FacilityManager.Controls;
using Locale = FacilityManager.LocalizationResources.Locale;

namespace FacilityManager.Pages
{
    /// <summary>
    /// Page for one equipment item. It can be opened with an ID alone, in which case everything
    /// comes from the network, or with an Equipment already in hand, which is drawn right away and
    /// then refreshed.
    /// </summary>
    public class EquipmentPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Shared modal loading dialog, resolved through DependencyService in both constructors.
        /// GetData shows it, and UpdateHeaderUI and GetData hide it. ImageTapped resolves its own
        /// instance instead of using this field.
        /// </summary>
        IActivityIndicatorDialog ActivityIndicator;
        EquipmentDAL _dal;
        /// <summary>
        /// Created on first access and then reused, so GetEquipment and GetEquipmentUDFSetup both
        /// go through the same EquipmentDAL instance.
        /// </summary>
        EquipmentDAL DAL
        {
            get
            {
                if (_dal == null)
                    _dal = new EquipmentDAL();
                return _dal;
            }
        }
        private Theme.talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// Theme stylesheet read once from Theme.talrarelStyle and cached. Every frame builder
        /// reads its colours and font sizes from it.
        /// </summary>
        private Theme.talrarelMobileStyleSheet talrarelStyle
        {
            get
            {
                if (_talrarelStyle == null)
                    _talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle;
                return _talrarelStyle;
            }
        }
        /// <summary>
        /// Set by both constructors and never changed afterwards. OnAppearing and both refresh
        /// commands reload the equipment with this ID.
        /// </summary>
        private long EQID;
        /// <summary>
        /// Stays null after the ID constructor until the first successful GetData. GetData treats
        /// null as "nothing to show" and leaves the page if the fetch fails. Every Update method
        /// dereferences it without a check.
        /// </summary>
        private Equipment EQ;
        /// <summary>
        /// Null until GetForecastedPMs finishes. A failed fetch stores an empty list instead, so
        /// after that call UpdateDetailUI always sees a non-null value.
        /// </summary>
        private List<PM> ForecastedPMs;

        /// <summary>
        /// Header labels: the name in a large font, followed by four caption lines for location.
        /// UpdateHeaderUI hides each caption line whose text ends up empty.
        /// </summary>
        private talrarelLabel NameLabel;
        private talrarelLabel PropertyLabel;
        private talrarelLabel BuildingLabel;
        private talrarelLabel FloorLabel;
        private talrarelLabel UnitLabel;
        private talrarelLabel DescLabel;
        private talrarelLabel TypeLabel;
        private talrarelLabel InstallDateLabel;
        private talrarelLabel StartDateLabel;
        private talrarelLabel ManufacturerLabel;
        private talrarelLabel ModelLabel;
        private talrarelLabel SerialLabel;
        /// <summary>
        /// Views for the components card. They are created in GetComponentFrame and toggled between
        /// loading, list and failed states by UpdateHeaderUI and UpdateDetailUI.
        /// </summary>
        private EquipmentListItem ComponentListHeader;
        private CollectionView ComponentList;
        private ActivityIndicator ComponentsLoading;
        private talrarelLabel ComponentLoadFailed;
        /// <summary>
        /// Views for the recurrence card. NextRecurrenceStack sits in the card's title row and
        /// stays hidden until UpdateDetailUI runs.
        /// </summary>
        private CollectionView RecurrenceList;
        private ActivityIndicator RecurrencesLoading;
        private talrarelStackLayout NextRecurrenceStack;
        private talrarelLabel NextRecurrenceLabel;
        private talrarelLabel RecurrencesLoadFailed;
        /// <summary>
        /// Views for the history card. WOTab, PMTab and InspTab decide which of three EQ history
        /// lists WorkHistoryList shows.
        /// </summary>
        private CollectionView WorkHistoryList;
        private ActivityIndicator HistoryLoading;
        private talrarelStackLayout HistoryTabStack;
        private talrarelLabel WOTab;
        private talrarelLabel PMTab;
        private talrarelLabel InspTab;
        private talrarelLabel HistoryLoadFailed;
        /// <summary>
        /// The user-defined-field list and the warranty card views. UnderWarrantyIcon gets glyph
        /// text only while a warranty covers today.
        /// </summary>
        private CollectionView UDFList;
        private CollectionView WarrantyList;
        private ActivityIndicator WarrantiesLoading;
        private talrarelLabel UnderWarrantyIcon;
        private talrarelLabel WarrantyLoadFailed;
        /// <summary>
        /// Views for the attachments card. The badge and the tap area are visible only when at
        /// least one attachment is a document.
        /// </summary>
        private Grid ExtraButtonGrid;
        private FMPhotoRoll PhotoRoll;
        private talrarelBadge AttachmentsCountBadge;
        private ContentView AttachmentsHitbox;
        private talrarelLabel AttachmentsLoadFailed;

        /// <summary>
        /// Opens the page from an ID alone. EQ stays null, so the header is blank until
        /// OnAppearing's GetData completes.
        /// </summary>
        public EquipmentPage(long id)
        {
            Padding = new Thickness(0, 0, 0, 0);
            Title = Locale.equipment;
            On<iOS>().SetUseSafeArea(true);
            EQID = id;
            // Resolved before InitPage so that the dialog field is already set by the time any
            // Update method hides it.
            ActivityIndicator = DependencyService.Get<IActivityIndicatorDialog>();

            InitPage();
        }
        /// <summary>
        /// Opens the page with an equipment object already loaded, so the header and details appear
        /// before the network reload. eq must not be null, because eq.ID is read at once.
        /// </summary>
        public EquipmentPage(Equipment eq)
        {
            Padding = new Thickness(0, 0, 0, 0);
            Title = Locale.equipment;
            On<iOS>().SetUseSafeArea(true);
            EQ = eq;
            EQID = eq.ID;
            ActivityIndicator = DependencyService.Get<IActivityIndicatorDialog>();

            // InitPage must come first: UpdateHeaderUI writes to label fields that only InitPage's
            // builders create.
            InitPage();
            UpdateHeaderUI();
        }

        /// <summary>
        /// Reloads on every appearance, including the return from AttachmentListPage or
        /// AttachmentPage. It passes ignoreLocal as false, unlike the refresh commands.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            GetData(EQID);
        }

        /// <summary>
        /// Builds the whole view tree once. The header card is built here, then seven cards from
        /// the builder methods are stacked in a single-column grid inside a scroll view. The
        /// toolbar differs by platform.
        /// </summary>
        void InitPage()
        {
            // Header card layout: row 0 holds the name and row 1 holds the stacked location
            // captions.
            var contentGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star)}
                },
                RowSpacing = 0
            };

            // The name label uses the FontAwesome font family, so icon glyphs in the name text can
            // also render.
            NameLabel = new talrarelLabel
            {
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                FontSize = talrarelStyle.Variables.FontSizes.Largex,
                TextColor = Color.Black
            };

            PropertyLabel = CommonViewGenerators.GetCaptionStyleLabel();
            BuildingLabel = CommonViewGenerators.GetCaptionStyleLabel();
            FloorLabel = CommonViewGenerators.GetCaptionStyleLabel();
            UnitLabel = CommonViewGenerators.GetCaptionStyleLabel();

            var postNameLabelStackLayout = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0,
                Padding = 0,
                Margin = 0,
                Orientation = StackOrientation.Vertical,
                Children = {
                    PropertyLabel,
                    BuildingLabel,
                    FloorLabel,
                    UnitLabel
                }
            };
            contentGrid.Children.Add(NameLabel, 0, 0);
            contentGrid.Children.Add(postNameLabelStackLayout, 0, 1);

            var contentFrame = new talrarelFrame
            {
                Margin = 0,
                Padding = 16,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                Content = contentGrid,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
            };

            // Eight rows: the header and detail cards size to their content. The six list cards
            // share the remaining rows with star weights 2, 2, 3, 1.5, 2 and 2.5, in the same
            // order as the Children.Add calls below.
            var mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength (2, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength (2, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength (3, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength (1.5, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength (2, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength (2.5, GridUnitType.Star)}
                },
                RowSpacing = 10,
                Padding = new Thickness(10, 0, 10, 10)
            };

            // Rows 0 to 7 in order are header, details, components, PM templates, work history,
            // user-defined fields, warranties and attachments.
            mainGrid.Children.Add(contentFrame, 0, 0);
            mainGrid.Children.Add(GetDetailFrame(), 0, 1);
            mainGrid.Children.Add(GetComponentFrame(), 0, 2);
            mainGrid.Children.Add(GetRecurrenceListFrame(), 0, 3);
            mainGrid.Children.Add(GetWorkHistoryListFrame(), 0, 4);
            mainGrid.Children.Add(GetUDFFrame(), 0, 5);
            mainGrid.Children.Add(GetWarrantyListFrame(), 0, 6);
            mainGrid.Children.Add(GetAttachmentFrame(), 0, 7);

            // On iOS a primary toolbar icon opens an action sheet through HandleMoreOptions. Other
            // platforms get a secondary "refresh" item. Both paths end in GetData(EQID, true).
            if (Device.RuntimePlatform == Device.iOS)
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    IconImageSource = "icon_more_dots.png",
                    Command = new Command(HandleMoreOptions),
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0
                });
            }
            else
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = Locale.refresh,
                    Command = new Command(() => GetData(EQID, true)),
                    Order = ToolbarItemOrder.Secondary
                });
            }

            Content = new talrarelScrollView
            {
                Content = mainGrid
            };
        }

        /// <summary>
        /// Loads the equipment with the given ID and updates the page. A success replaces EQ and
        /// starts GetForecastedPMs. An auth failure sends the user back to the root page. Any other
        /// failure shows a toast and either leaves the page, when nothing is loaded yet, or redraws
        /// the details from the EQ already held. As an async void method it handles its own
        /// exceptions, and the finally block hides the dialog on every path.
        /// </summary>
        async void GetData(long id, bool ignoreLocal = false)
        {
            try
            {
                ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_loading);
                // ignoreLocal is passed straight to the DAL. Only the refresh commands set it to
                // true.
                DALResponse<Equipment> res = await DAL.GetEquipment(id, ignoreLocal);
                // An expired session ends the page: after the alert the whole navigation stack is
                // popped back to the root. The finally block still hides the dialog.
                if (res.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }
                if (res.Success)
                {
                    EQ = res.Item;
                    // This call is not awaited. GetData carries on to UpdateHeaderUI while the
                    // history, recurrence and warranty cards show their spinners, and
                    // GetForecastedPMs fills those cards later.
                    GetForecastedPMs();
                }
                else
                {
                    // The toast shows the DAL's error text. The empty third argument is passed as
                    // it stands.
                    DisplayToast(res.ErrorMessage, ToastType.Error, "");

                    // With no EQ there is nothing to draw. The dialog is hidden before the pop so
                    // it does not stay over the previous page.
                    if (EQ == null)
                    {
                        ActivityIndicator.HideActivityIndicatorDialog();
                        await Navigation.PopAsync();
                        return;
                    }
                    else
                        UpdateDetailUI();
                }

                // Marshalled to the main thread because the await above may have resumed on
                // another thread. This runs on success and on a failed refresh that still has
                // data.
                Device.BeginInvokeOnMainThread(() =>
                {
                    UpdateHeaderUI();
                });
                ActivityIndicator.HideActivityIndicatorDialog();
            }
            catch
            {
                // Any exception from the fetch or the UI updates ends in a generic error alert.
                // The page stays open.
                await DisplayAlert(Locale.err_err, Locale.err_unknown, Locale.ok);
            }
            finally
            {
                // Runs on every exit path, including the early returns above.
                ActivityIndicator.HideActivityIndicatorDialog();
            }
        }

        /// <summary>
        /// Loads forecasted PMs for the current EQ and then redraws the detail cards. It first
        /// resets the history, recurrence and warranty cards to their loading state, showing
        /// spinners and hiding lists, so a refresh looks the same as the first load. The components
        /// card is not reset here.
        /// </summary>
        async void GetForecastedPMs()
        {
            HistoryLoading.IsVisible = true;
            HistoryTabStack.IsVisible = false;
            WorkHistoryList.IsVisible = false;
            RecurrencesLoading.IsVisible = true;
            RecurrenceList.IsVisible = false;
            NextRecurrenceStack.IsVisible = false;
            WarrantiesLoading.IsVisible = true;
            WarrantyList.IsVisible = false;

            // Receives the EQ that GetData has just stored, so the forecast matches the record now
            // on screen.
            DALResponse<List<PM>> res = await new PMDAL().GetForecastedPMsForEquipment(EQ);
            // Handled the same way as in GetData: an alert, then a pop to the root page. In that
            // case UpdateDetailUI never runs and the spinners keep running until the page is gone.
            if (res.AuthenticationRequired)
            {
                await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                await Navigation.PopToRootAsync();
                return;
            }
            // A failed fetch becomes an empty list, not null. The recurrence card therefore still
            // counts as loaded, and only the next-recurrence date is missing.
            if (res.Success)
                ForecastedPMs = res.Item;
            else
                ForecastedPMs = new List<PM>();

            // UpdateDetailUI changes views, so it is marshalled to the main thread after the
            // await.
            Device.BeginInvokeOnMainThread(() =>
            {
                UpdateDetailUI();
            });
        }

        /// <summary>
        /// Copies EQ's header, detail, component, user-defined-field and attachment data into the
        /// views. It requires a non-null EQ and views created by InitPage. It ends by hiding the
        /// shared loading dialog.
        /// </summary>
        void UpdateHeaderUI()
        {
            NameLabel.Text = EQ.Name;
            // Builds the property line. Name "Main Site" with code "MS" gives "Main Site (MS)". A
            // name alone gives "Main Site". A code alone, or neither, gives "", which hides the
            // label below.
            if (!String.IsNullOrWhiteSpace(EQ.PropertyName) && !String.IsNullOrWhiteSpace(EQ.PropertyCode))
                PropertyLabel.Text = String.Format("{0} ({1})", EQ.PropertyName, EQ.PropertyCode);
            else if (!String.IsNullOrWhiteSpace(EQ.PropertyName))
                PropertyLabel.Text = String.Format("{0}", EQ.PropertyName);
            else
                PropertyLabel.Text = "";
            PropertyLabel.IsVisible = PropertyLabel.Text.Length > 0;
            // Each location line reads "<caption> - <code> " with a trailing space when the code
            // is present, and "" otherwise. The visibility check that follows relies on that "" so
            // that empty lines take no space.
            BuildingLabel.Text = !String.IsNullOrWhiteSpace(EQ.BuildingCode) ? String.Format("{0} - {1} ", Locale.building, EQ.BuildingCode) : "";
            BuildingLabel.IsVisible = BuildingLabel.Text.Length > 0;
            FloorLabel.Text = !String.IsNullOrWhiteSpace(EQ.FloorCode) ? String.Format("{0} - {1} ", Locale.floor, EQ.FloorCode) : "";
            FloorLabel.IsVisible = FloorLabel.Text.Length > 0;
            UnitLabel.Text = !String.IsNullOrWhiteSpace(EQ.UnitCode) ? String.Format("{0} - {1} ", Locale.unit, EQ.UnitCode) : "";
            UnitLabel.IsVisible = UnitLabel.Text.Length > 0;

            DescLabel.Text = !String.IsNullOrWhiteSpace(EQ.Description) ? EQ.Description : "";
            TypeLabel.Text = !String.IsNullOrWhiteSpace(EQ.EquipmentTypeName) ? EQ.EquipmentTypeName : "";
            // Nullable dates are formatted with the short date pattern ("d") of the current UI
            // culture. A missing date leaves the label blank.
            InstallDateLabel.Text = EQ.InstalledDate != null ? ((DateTime)EQ.InstalledDate).ToString("d", System.Globalization.CultureInfo.CurrentUICulture) : "";
            StartDateLabel.Text = EQ.StartDate != null ? ((DateTime)EQ.StartDate).ToString("d", System.Globalization.CultureInfo.CurrentUICulture) : "";
            ManufacturerLabel.Text = !String.IsNullOrWhiteSpace(EQ.Make) ? EQ.Make : "";
            ModelLabel.Text = !String.IsNullOrWhiteSpace(EQ.Model) ? EQ.Model : "";
            // Template equipment never shows a serial number, even when one is stored.
            SerialLabel.Text = !EQ.IsTemplate && !String.IsNullOrWhiteSpace(EQ.Serial) ? EQ.Serial : "";

            // The spinner is hidden whatever the outcome. The header and list appear only for a
            // non-null component list. The no-data label for null is set in UpdateDetailUI.
            ComponentList.ItemsSource = EQ.Components;
            ComponentsLoading.IsVisible = false;
            if (EQ.Components != null)
            {
                ComponentListHeader.IsVisible = true;
                ComponentList.IsVisible = true;
            }

            // The field captions come from the DAL's setup list, reduced to their UDFText, and are
            // paired with EQ's values by UDFVM.GetVMs.
            if (EQ.UserDefinedFields != null)
            {
                // This local shares its name with the UDFList field. The field is reached below
                // through this.UDFList.
                List<UDFVM> UDFList = UDFVM.GetVMs(DAL.GetEquipmentUDFSetup().Select(udf => udf.UDFText).ToList(), EQ.UserDefinedFields);
                if (UDFList.Count() > 0)
                {
                    // The UDF list uses a two-column grid layout, so the first two items form the
                    // top row. Both lose their separator, not just the first.
                    UDFList[0].ShowSeparator = false;
                    if (UDFList.Count() > 1)
                    {
                        UDFList[1].ShowSeparator = false;
                    }
                    // When no view models come back, ItemsSource is left as it was and the card
                    // keeps whatever it showed before.
                    this.UDFList.ItemsSource = UDFList;
                }
            }

            // Attachments are split by file name into documents and images. One attachment
            // classified as neither lands in neither list. Photos go to the photo roll. Documents
            // are counted on the badge, and the badge and tap area show only when that count is
            // above zero. For example, three PDFs and two images give a badge of "3" and two
            // photos.
            if (EQ.Attachments != null && EQ.Attachments.Count > 0)
            {
                List<Attachment> Documents = EQ.Attachments.Where(x => DataFormat.GetAttachmentTypeFromFilename(x.FileName) == AttachmentTypeEnum.File).ToList();
                List<Attachment> Photos = EQ.Attachments.Where(x => DataFormat.GetAttachmentTypeFromFilename(x.FileName) == AttachmentTypeEnum.Image).ToList();

                PhotoRoll.AddPhotos(Photos);

                AttachmentsCountBadge.Text = Documents.Count().ToString();
                AttachmentsCountBadge.IsVisible = Documents.Count() > 0;
                AttachmentsHitbox.IsVisible = Documents.Count() > 0;
            }
            else
            {
                // With no attachments both the badge and the tap area are hidden, so the icon
                // cannot be tapped.
                AttachmentsCountBadge.IsVisible = false;
                AttachmentsHitbox.IsVisible = false;
            }

            // This is also how the Equipment constructor's path, and GetData's success path, get
            // the dialog hidden.
            ActivityIndicator.HideActivityIndicatorDialog();
        }

        /// <summary>
        /// Switches each detail card from loading to either its list or its no-data label, based on
        /// which EQ collections are null. It runs after the forecast fetch, or after a failed
        /// refresh that still has an EQ. It hides spinners and shows content, but it never hides a
        /// no-data label that was shown earlier.
        /// </summary>
        void UpdateDetailUI()
        {
            ComponentsLoading.IsVisible = false;
            if (EQ.Components != null)
            {
                ComponentListHeader.IsVisible = true;
                ComponentList.IsVisible = true;
            }
            else
            {
                ComponentLoadFailed.IsVisible = true;
            }

            HistoryLoading.IsVisible = false;
            // The history card counts as loaded when any one of the three lists is non-null. The
            // first item of each non-empty list gets HideSeparator, so no line is drawn above the
            // top row.
            if (EQ.WorkOrderHistory != null || EQ.TaskHistory != null || EQ.InspectionHistory != null)
            {
                if (EQ.WorkOrderHistory != null && EQ.WorkOrderHistory.Count > 0)
                {
                    EQ.WorkOrderHistory[0].HideSeparator = true;
                }
                if (EQ.TaskHistory != null && EQ.TaskHistory.Count > 0)
                {
                    EQ.TaskHistory[0].HideSeparator = true;
                }
                if (EQ.InspectionHistory != null && EQ.InspectionHistory.Count > 0)
                {
                    EQ.InspectionHistory[0].HideSeparator = true;
                }
                // Every redraw switches the list back to work orders and colours WOTab as
                // selected. The tab closures' own selectedTab counter is not reset by this.
                WorkHistoryList.ItemsSource = EQ.WorkOrderHistory;
                HistoryTabStack.IsVisible = true;
                WorkHistoryList.IsVisible = true;

                SetTabSelectedColors(WOTab);
            }
            else
            {
                HistoryLoadFailed.IsVisible = true;
            }

            RecurrencesLoading.IsVisible = false;
            // The recurrence card counts as loaded when templates or forecasts are non-null. After
            // GetForecastedPMs, ForecastedPMs is never null, so this branch always applies there.
            if (EQ.PMTemplates != null || ForecastedPMs != null)
            {
                // The list shows the equipment's own templates followed by
                // EquipmentListPMTemplates. The second set is added only when the first has at
                // least one item. Otherwise ItemsSource keeps its previous value.
                if (EQ.PMTemplates != null && EQ.PMTemplates.Count > 0)
                {
                    List<PMTemplate> AllPMTemplates = new List<PMTemplate>();
                    AllPMTemplates.AddRange(EQ.PMTemplates);
                    if (EQ.EquipmentListPMTemplates != null)
                        AllPMTemplates.AddRange(EQ.EquipmentListPMTemplates);
                    // Every item is first set to true, so that only the top item ends up without a
                    // separator whatever value it had before.
                    AllPMTemplates.ForEach(pmt => pmt.ShowSeparator = true);
                    AllPMTemplates[0].ShowSeparator = false;
                    RecurrenceList.ItemsSource = AllPMTemplates;
                }

                if (ForecastedPMs != null && ForecastedPMs.Count > 0)
                {
                    // Picks the forecast with the earliest ScheduledDate. Forecasts two, five and
                    // nine days out give the two-day one. Its ScheduledDate is shown, but only
                    // when that PM's RecurrenceDate is set. Otherwise the label keeps its previous
                    // text.
                    PM NextScheduled = ForecastedPMs.OrderBy(fpm => fpm.ScheduledDate).First();
                    if (NextScheduled.RecurrenceDate != null)
                    {
                        NextRecurrenceLabel.Text = ((DateTime)NextScheduled.ScheduledDate).ToString("d", System.Globalization.CultureInfo.CurrentUICulture);
                    }
                }

                // The list and the next-recurrence stack are shown even when empty. The list's
                // EmptyView then shows the "no templates" text.
                RecurrenceList.IsVisible = true;
                NextRecurrenceStack.IsVisible = true;
            }
            else
            {
                RecurrencesLoadFailed.IsVisible = true;
            }

            WarrantiesLoading.IsVisible = false;
            if (EQ.Warranties != null)
            {
                WarrantyList.ItemsSource = EQ.Warranties;
                // A warranty covers today when its FromDate is on or before today and its ToDate
                // is null or on or after today. Only the date parts are compared, so both end days
                // count. A null FromDate becomes DateTime.MinValue and so counts as started. For
                // example, a warranty ending yesterday does not count, but one ending today does.
                // The empty string leaves the icon label blank.
                UnderWarrantyIcon.Text = EQ.Warranties.Any(w => w.FromDate.GetValueOrDefault().Date <= DateTime.Today &&
                    (w.ToDate == null || w.ToDate.Value.Date >= DateTime.Today)) ?
                    ((IconSet)548).GetDescription().ToString() : "";
                WarrantyList.IsVisible = true;
            }
            else
            {
                WarrantyLoadFailed.IsVisible = true;
            }

            // A null attachment list shows the no-data label. A non-null one, even if empty, shows
            // the icon row and the photo roll.
            if (EQ.Attachments != null)
            {
                ExtraButtonGrid.IsVisible = true;
                PhotoRoll.IsVisible = true;
            }
            else
            {
                AttachmentsLoadFailed.IsVisible = true;
            }
        }

        #region Lifecycle Child Generators
        /// <summary>
        /// Builds the details card: a title frame over a two-column grid of caption pairs. It
        /// creates the seven detail labels that UpdateHeaderUI later fills.
        /// </summary>
        talrarelFrame GetDetailFrame()
        {
            talrarelFrame labelFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = new talrarelStackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = 0,
                    Padding = 0,
                    Spacing = 0,
                    Children = {
                        new talrarelLabel
                        {
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText),
                            FontSize = talrarelStyle.Variables.FontSizes.Large,
                            Text = Locale.eqDetails
                        }
                    }
                }
            };

            DescLabel = CommonViewGenerators.GetCaptionStyleLabel();
            TypeLabel = CommonViewGenerators.GetCaptionStyleLabel();
            InstallDateLabel = CommonViewGenerators.GetCaptionStyleLabel();
            StartDateLabel = CommonViewGenerators.GetCaptionStyleLabel();
            ManufacturerLabel = CommonViewGenerators.GetCaptionStyleLabel();
            ModelLabel = CommonViewGenerators.GetCaptionStyleLabel();
            SerialLabel = CommonViewGenerators.GetCaptionStyleLabel();

            var detailGrid = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star},
                    new ColumnDefinition { Width = GridLength.Star },
                },
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                RowSpacing = 5,
                ColumnSpacing = 5
            };

            // This overload takes left, right, top and bottom, so the description spans both
            // columns of row 0. Every other pair fills one cell of rows 1 to 3.
            detailGrid.Children.Add(CommonViewGenerators.GetLabelledItemStack(Locale.desc, DescLabel, Color.Black), 0, 2, 0, 1);
            detailGrid.Children.Add(CommonViewGenerators.GetLabelledItemStack(Locale.eqType, TypeLabel, Color.Black), 0, 1);
            detailGrid.Children.Add(CommonViewGenerators.GetLabelledItemStack(Locale.manufacturer, ManufacturerLabel, Color.Black), 1, 1);
            detailGrid.Children.Add(CommonViewGenerators.GetLabelledItemStack(Locale.modelNum, ModelLabel, Color.Black), 0, 2);
            detailGrid.Children.Add(CommonViewGenerators.GetLabelledItemStack(Locale.serialNum, SerialLabel, Color.Black), 1, 2);
            detailGrid.Children.Add(CommonViewGenerators.GetLabelledItemStack(Locale.installedDate, InstallDateLabel, Color.Black), 0, 3);
            detailGrid.Children.Add(CommonViewGenerators.GetLabelledItemStack(Locale.maintStart, StartDateLabel, Color.Black), 1, 3);

            talrarelFrame detailFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = detailGrid
            };

            talrarelStackLayout mainStack = new talrarelStackLayout
            {
                Spacing = 0,
                Margin = 0,
                Padding = 0,
                Children = {
                    labelFrame,
                    detailFrame
                }
            };

            talrarelFrame mainFrame = new talrarelFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = mainStack
            };

            return mainFrame;
        }

        /// <summary>
        /// Builds the components card. Rows are the title, then a grid holding the header and the
        /// list. The spinner and the no-data label share the list's cell and start as the visible
        /// state.
        /// </summary>
        talrarelFrame GetComponentFrame()
        {
            talrarelFrame labelFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText),
                    FontSize = talrarelStyle.Variables.FontSizes.Large,
                    Margin = 0,
                    Padding = 0,
                    Text = Locale.componentPlural
                }
            };

            // The header row and the list row take star heights of 1 and 5.
            Grid mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength (5, GridUnitType.Star)},
                },
                RowSpacing = 0,
                Margin = 0,
                Padding = 0
            };

            // An EquipmentListItem built from the type caption acts as a column header. It stays
            // hidden until the component list is known to be non-null.
            ComponentListHeader = new EquipmentListItem(Locale.eqType)
            {
                IsVisible = false
            };

            // Starts with an empty list, so the EmptyView's "no components" text is what shows
            // when loaded data has no items. The list stays hidden until UpdateHeaderUI or
            // UpdateDetailUI shows it.
            ComponentList = new CollectionView
            {
                ItemTemplate = new DataTemplate(typeof(EquipmentListItem)),
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                Margin = 0,
                ItemsSource = new List<Equipment>(),
                EmptyView = new talrarelBaseContentView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = new talrarelLabel
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        Text = Locale.componentZero
                    }
                },
                HeightRequest = 50,
                IsVisible = false
            };

            mainGrid.Children.Add(ComponentListHeader, 0, 0);
            mainGrid.Children.Add(ComponentList, 0, 1);

            ComponentsLoading = new ActivityIndicator
            {
                Color = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 20
            };

            ComponentLoadFailed = new talrarelLabel
            {
                Text = Locale.noData,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = 0,
                Margin = 0,
                IsVisible = false
            };

            Grid loadingGrid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                RowSpacing = 0,
                Margin = 0,
                Padding = 0
            };
            // The list grid, spinner and no-data label all sit in row 1. Visibility, set by the
            // Update methods, decides which of them is seen.
            loadingGrid.Children.Add(labelFrame, 0, 0);
            loadingGrid.Children.Add(mainGrid, 0, 1);
            loadingGrid.Children.Add(ComponentsLoading, 0, 1);
            loadingGrid.Children.Add(ComponentLoadFailed, 0, 1);

            talrarelFrame mainFrame = new talrarelFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = loadingGrid
            };

            return mainFrame;
        }

        /// <summary>
        /// Builds the PM template card. Its title row also holds the right-aligned next-recurrence
        /// caption, which stays hidden until UpdateDetailUI shows it.
        /// </summary>
        talrarelFrame GetRecurrenceListFrame()
        {
            NextRecurrenceLabel = CommonViewGenerators.GetCaptionStyleLabel();
            NextRecurrenceLabel.HorizontalOptions = LayoutOptions.Center;
            NextRecurrenceStack = CommonViewGenerators.GetLabelledItemStack(Locale.nextRecurrence, NextRecurrenceLabel, Color.Black);
            NextRecurrenceStack.HorizontalOptions = LayoutOptions.End;
            NextRecurrenceStack.IsVisible = false;

            talrarelFrame labelFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = new talrarelStackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        new talrarelLabel
                        {
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText),
                            FontSize = talrarelStyle.Variables.FontSizes.Large,
                            Margin = 0,
                            Padding = 0,
                            Text = Locale.pmTemplatePlural
                        },
                        NextRecurrenceStack
                    }
                }
            };

            // Items are drawn with RecurrenceListItem. The initial empty list means a loaded but
            // empty template set shows the "no templates" EmptyView.
            RecurrenceList = new CollectionView
            {
                ItemTemplate = new DataTemplate(typeof(RecurrenceListItem)),
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                Margin = 10,
                ItemsSource = new List<PMTemplate>(),
                EmptyView = new talrarelBaseContentView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = new talrarelLabel
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        Text = Locale.pmTemplateZero
                    }
                },
                HeightRequest = 50,
                IsVisible = false
            };

            RecurrencesLoading = new ActivityIndicator
            {
                Color = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 20
            };

            RecurrencesLoadFailed = new talrarelLabel
            {
                Text = Locale.noData,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = 0,
                Margin = 0,
                IsVisible = false
            };

            Grid loadingGrid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                RowSpacing = 5,
                Margin = 0,
                Padding = 0
            };
            // As in the components card, the list, spinner and no-data label share row 1 and are
            // switched by visibility.
            loadingGrid.Children.Add(labelFrame, 0, 0);
            loadingGrid.Children.Add(RecurrenceList, 0, 1);
            loadingGrid.Children.Add(RecurrencesLoading, 0, 1);
            loadingGrid.Children.Add(RecurrencesLoadFailed, 0, 1);

            talrarelFrame mainFrame = new talrarelFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = loadingGrid
            };

            return mainFrame;
        }

        /// <summary>
        /// Builds the work history card. Below the title, a row of three tabs switches
        /// WorkHistoryList between EQ's work order, task and inspection histories.
        /// </summary>
        talrarelFrame GetWorkHistoryListFrame()
        {
            talrarelFrame labelFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText),
                    FontSize = talrarelStyle.Variables.FontSizes.Large,
                    Margin = 0,
                    Padding = 0,
                    Text = Locale.workHistory
                }
            };

            // Local to this builder and captured by the three tap closures: 0 is work orders, 1 is
            // PM tasks, 2 is inspections. It lets a tap on the tab already selected do nothing.
            int selectedTab = 0;

            // Starts in the selected colours, matching selectedTab = 0.
            WOTab = new talrarelLabel
            {
                Padding = 10,
                Text = Locale.wo,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                TextColor = Color.White
            };
            PMTab = new talrarelLabel
            {
                Padding = 10,
                Text = Locale.pm,
                TextColor = Color.Black
            };
            InspTab = new talrarelLabel
            {
                Padding = 10,
                Text = Locale.insp,
                TextColor = Color.Black
            };

            WOTab.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (selectedTab != 0)
                    {
                        // EQ is read when the tab is tapped, so each tab shows the lists from the
                        // latest load. A null list leaves the CollectionView with nothing to show.
                        WorkHistoryList.ItemsSource = EQ.WorkOrderHistory;
                        selectedTab = 0;
                        SetTabSelectedColors(WOTab);
                    }
                })
            });
            PMTab.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (selectedTab != 1)
                    {
                        // The PM tab shows EQ.TaskHistory.
                        WorkHistoryList.ItemsSource = EQ.TaskHistory;
                        selectedTab = 1;
                        SetTabSelectedColors(PMTab);
                    }
                })
            });
            InspTab.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (selectedTab != 2)
                    {
                        WorkHistoryList.ItemsSource = EQ.InspectionHistory;
                        selectedTab = 2;
                        SetTabSelectedColors(InspTab);
                    }
                })
            });

            // Each tab label sits in its own black-bordered frame. The row stays hidden until
            // UpdateDetailUI finds any history.
            HistoryTabStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Padding = 10,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Children =
                {
                    new talrarelFrame
                    {
                        Content = WOTab,
                        Padding = 0,
                        Margin = 0,
                        BorderColor = Color.Black,
                        BorderThickness = 1
                    },
                    new talrarelFrame
                    {
                        Content = PMTab,
                        Padding = 0,
                        Margin = 0,
                        BorderColor = Color.Black,
                        BorderThickness = 1
                    },
                    new talrarelFrame
                    {
                        Content = InspTab,
                        Padding = 0,
                        Margin = 0,
                        BorderColor = Color.Black,
                        BorderThickness = 1
                    }
                },
                IsVisible = false
            };

            // No initial ItemsSource is set. UpdateDetailUI and the tab closures assign it.
            WorkHistoryList = new CollectionView
            {
                ItemTemplate = new DataTemplate(typeof(WorkHistoryListItem)),
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                Margin = 0,
                EmptyView = new talrarelBaseContentView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = new talrarelLabel
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        Text = Locale.noData
                    }
                },
                HeightRequest = 50,
                IsVisible = false
            };

            HistoryLoading = new ActivityIndicator
            {
                Color = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 20
            };

            HistoryLoadFailed = new talrarelLabel
            {
                Text = Locale.noData,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = 0,
                Margin = 0,
                IsVisible = false
            };

            Grid loadingGrid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                RowSpacing = 0,
                Margin = 0,
                Padding = 0
            };
            loadingGrid.Children.Add(labelFrame, 0, 0);
            loadingGrid.Children.Add(HistoryTabStack, 0, 1);
            loadingGrid.Children.Add(WorkHistoryList, 0, 2);
            // The spinner and the no-data label span rows 1 and 2 (top 1, bottom 3), covering both
            // the tab row and the list while either is shown.
            loadingGrid.Children.Add(HistoryLoading, 0, 1, 1, 3);
            loadingGrid.Children.Add(HistoryLoadFailed, 0, 1, 1, 3);

            talrarelFrame mainFrame = new talrarelFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = loadingGrid
            };

            return mainFrame;
        }

        /// <summary>
        /// Builds the user-defined fields card. It has no spinner or no-data label of its own:
        /// until UpdateHeaderUI assigns items, the list's EmptyView text is what shows.
        /// </summary>
        talrarelFrame GetUDFFrame()
        {
            talrarelFrame labelFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText),
                    FontSize = talrarelStyle.Variables.FontSizes.Large,
                    Margin = 0,
                    Padding = 0,
                    Text = Locale.genInfo
                }
            };

            // Two columns of UDFListItem cells. This is why UpdateHeaderUI removes the separator
            // from the first two items.
            UDFList = new CollectionView
            {
                ItemsLayout = new GridItemsLayout(2, ItemsLayoutOrientation.Vertical),
                ItemTemplate = new DataTemplate(typeof(UDFListItem)),
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                Margin = 0,
                HeightRequest = 50,
                EmptyView = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = Locale.noData
                }
            };

            Grid mainGrid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                },
                RowSpacing = 0,
                Margin = 0,
                Padding = 0
            };
            mainGrid.Children.Add(labelFrame, 0, 0);
            mainGrid.Children.Add(UDFList, 0, 1);

            talrarelFrame mainFrame = new talrarelFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = mainGrid
            };

            return mainFrame;
        }

        /// <summary>
        /// Builds the warranty card. The title row carries UnderWarrantyIcon, and the usual list,
        /// spinner and no-data label share the body row.
        /// </summary>
        talrarelFrame GetWarrantyListFrame()
        {
            // Uses the FontAwesome family and the success colour. UpdateDetailUI gives it glyph
            // text only while a warranty covers today.
            UnderWarrantyIcon = new talrarelLabel
            {
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                LabelType = LabelTypes.Default,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Success),
                HorizontalOptions = LayoutOptions.End,
                FontSize = 18
            };
            // Tapping the icon shows the "under warranty" message in an alert with an empty title.
            UnderWarrantyIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await DisplayAlert("", Locale.underWarranty, Locale.ok);
                })
            });

            talrarelFrame labelFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = new talrarelStackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = 0,
                    Margin = 0,
                    Spacing = 0,
                    Children = {
                        new talrarelLabel
                        {
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText),
                            FontSize = talrarelStyle.Variables.FontSizes.Large,
                            Margin = 0,
                            Padding = 0,
                            Text = Locale.warrantyPlural
                        },
                        UnderWarrantyIcon
                    }
                }
            };

            // Items are drawn with WarrantyListItem. A loaded but empty warranty list shows the
            // "no warranties" EmptyView.
            WarrantyList = new CollectionView
            {
                ItemTemplate = new DataTemplate(typeof(WarrantyListItem)),
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                Margin = 0,
                ItemsSource = new List<Warranty>(),
                EmptyView = new talrarelBaseContentView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = new talrarelLabel
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        Text = Locale.warrantyZero
                    }
                },
                HeightRequest = 50,
                IsVisible = false
            };

            WarrantiesLoading = new ActivityIndicator
            {
                Color = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 20
            };

            WarrantyLoadFailed = new talrarelLabel
            {
                Text = Locale.noData,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = 0,
                Margin = 0,
                IsVisible = false
            };

            Grid loadingGrid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                RowSpacing = 0,
                Margin = 0,
                Padding = 0
            };
            loadingGrid.Children.Add(labelFrame, 0, 0);
            loadingGrid.Children.Add(WarrantyList, 0, 1);
            loadingGrid.Children.Add(WarrantiesLoading, 0, 1);
            loadingGrid.Children.Add(WarrantyLoadFailed, 0, 1);

            talrarelFrame mainFrame = new talrarelFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = loadingGrid
            };

            return mainFrame;
        }

        /// <summary>
        /// Builds the attachments card. Row 1 holds a centred icon with a count badge and a
        /// transparent tap area on top of it. Row 2 holds the photo roll. A no-data label spans
        /// both rows.
        /// </summary>
        talrarelFrame GetAttachmentFrame()
        {
            talrarelFrame labelFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText),
                    FontSize = talrarelStyle.Variables.FontSizes.Large,
                    Margin = 0,
                    Padding = 0,
                    Text = Locale.attachments
                }
            };

            // A FontAwesome glyph at size 36, mirrored horizontally by RotationY = 180.
            talrarelLabel PaperCaptureIcon = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                RotationY = 180,
                Text = "\xf0c6",
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                FontSize = 36,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info)
            };

            // Hidden until UpdateHeaderUI counts at least one document attachment and writes that
            // count here.
            AttachmentsCountBadge = new talrarelBadge(true)
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                BoxColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger),
                BoxBorderThickness = 0,
                CornerRadius = 6,
                Opacity = 1,
                IsVisible = false
            };

            // An empty ContentView in the same cell as the icon and badge. It is added after them
            // so it lies on top and receives the tap that opens AttachmentListPage.
            AttachmentsHitbox = new ContentView
            {
                Margin = 0,
                Padding = 0
            };

            AttachmentsHitbox.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(AttachmentsIconClicked)
            });

            // Star, auto and star columns centre the middle column, where the icon, badge and tap
            // area are all placed.
            ExtraButtonGrid = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                ColumnSpacing = 15
            };

            ExtraButtonGrid.Children.Add(PaperCaptureIcon, 1, 0);
            ExtraButtonGrid.Children.Add(AttachmentsCountBadge, 1, 0);
            ExtraButtonGrid.Children.Add(AttachmentsHitbox, 1, 0);

            // Image attachments are added to the roll in UpdateHeaderUI. A tap comes back through
            // PhotoRoll_PhotoTapped.
            PhotoRoll = new FMPhotoRoll();
            PhotoRoll.PhotoTapped += PhotoRoll_PhotoTapped;

            AttachmentsLoadFailed = new talrarelLabel
            {
                Text = Locale.noData,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = 0,
                Margin = 0,
                IsVisible = false
            };

            Grid loadingGrid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                RowSpacing = 0,
                Margin = 0,
                Padding = 0
            };
            loadingGrid.Children.Add(labelFrame, 0, 0);
            loadingGrid.Children.Add(ExtraButtonGrid, 0, 1);
            loadingGrid.Children.Add(PhotoRoll, 0, 2);
            // Spans rows 1 and 2, over both the icon row and the photo roll.
            loadingGrid.Children.Add(AttachmentsLoadFailed, 0, 1, 1, 3);

            talrarelFrame mainFrame = new talrarelFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = loadingGrid
            };

            return mainFrame;
        }
        #endregion

        /// <summary>
        /// Resets all three tabs to the plain style, then gives the selected style to the given
        /// tab, so exactly one tab is highlighted. The argument should be WOTab, PMTab or InspTab.
        /// </summary>
        void SetTabSelectedColors(talrarelLabel tab)
        {
            WOTab.BackgroundColor = Color.Transparent;
            WOTab.TextColor = Color.Black;
            PMTab.BackgroundColor = Color.Transparent;
            PMTab.TextColor = Color.Black;
            InspTab.BackgroundColor = Color.Transparent;
            InspTab.TextColor = Color.Black;

            tab.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Info);
            tab.TextColor = Color.White;
        }

        /// <summary>
        /// The iOS toolbar action. It offers a single "refresh" choice, and only that choice
        /// reloads, with ignoreLocal set to true. Calling Equals on the Locale string also handles
        /// a null result when the sheet is dismissed.
        /// </summary>
        async void HandleMoreOptions()
        {
            var buttonOptions = new List<string>();
            buttonOptions.Add(Locale.refresh);
            string action = await DisplayActionSheet(Locale.chooseAction, Locale.cancel, null, buttonOptions.ToArray());
            if (Locale.refresh.Equals(action))
            {
                GetData(EQID, true);
            }
        }

        /// <summary>
        /// Opens the document list for the current EQ. When the user comes back, OnAppearing
        /// reloads the equipment.
        /// </summary>
        async void AttachmentsIconClicked()
        {
            await Navigation.PushAsync(new AttachmentListPage(EQ));
        }

        /// <summary>
        /// Unpacks the tapped photo and its position in the roll. A tap with no attachment is
        /// ignored.
        /// </summary>
        private void PhotoRoll_PhotoTapped(object sender, FMPhotoRoll.PhotoRollEventArgs e)
        {
            Attachment attachment = e.Attachment;
            int photoIndex = e.PhotoIndex;

            if (attachment != null)
                ImageTapped(attachment, photoIndex);
        }

        /// <summary>
        /// Tapping a photo works in two steps. If its Data has not been downloaded, it is fetched
        /// and passed back to the roll at the same index. Once Data is present, a tap opens
        /// AttachmentPage for that attachment's ID. This method resolves its own dialog instance,
        /// and the finally block hides it on every path, skipping it when the resolved dialog is
        /// null.
        /// </summary>
        async void ImageTapped(Attachment attachment, int photoIndex)
        {
            IActivityIndicatorDialog activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();

            try
            {
                if (attachment.Data == null)
                {
                    AttachmentDAL attachmentDAL = new AttachmentDAL();
                    activityIndicator.ShowActivityIndicatorDialog(Locale.load_download);
                    DALResponse<Attachment> res = await attachmentDAL.GetAttachmentData(attachment);
                    // Hidden right after the download returns, so that every alert below appears
                    // without the dialog over it.
                    activityIndicator.HideActivityIndicatorDialog();

                    // A null response is reported as an unknown download error.
                    if (res == null)
                    {
                        await DisplayAlert(Locale.err_downloadAttachment, Locale.err_unknown, Locale.ok);
                        return;
                    }
                    if (res.AuthenticationRequired)
                    {
                        // Same expired-session handling as GetData: an alert, then a pop to the
                        // root page.
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    if (res.Success)
                    {
                        // The downloaded attachment goes back to the roll at the tapped index. The
                        // next tap on it then takes the Data branch and opens the full page.
                        PhotoRoll.AddPhoto(res.Item, photoIndex);
                    }
                    else
                    {
                        await DisplayAlert(Locale.err_downloadAttachment, res.ErrorMessage, Locale.ok);
                    }
                }
                else
                {
                    await Navigation.PushAsync(new AttachmentPage(attachment.ID));
                }
            }
            catch (Exception)
            {
                // Any exception in the download or the navigation ends in a generic error alert.
                await DisplayAlert(Locale.err_err, Locale.err_unknown, Locale.ok);
            }
            finally
            {
                if (activityIndicator != null)
                    activityIndicator.HideActivityIndicatorDialog();
            }
        }
    }
}
