/*
 * Builds the workload landing page in code: a sync panel on top, then up to three count panels for
 * work orders, PMs and inspections, each placed only when the session grants that page permission.
 * The counts and the sync summary come from lazily created DAL objects and are redrawn by
 * UpdateUIText, which runs after setup pulls, after syncs and whenever FMTasksDAL or
 * ServerDifferenceTask publishes a MessagingCenter message. OnAppearing makes sure setup data
 * exists, then schedules a full sync for five minutes after the last server ping. Tapping the sync
 * panel or choosing the full sync menu entry runs a sync sooner and cancels that pending one. The
 * sync header's text doubles as state: it holds the sync label when idle and the cancel label
 * while a progress-reporting sync runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using FacilityManager.DAL;
using Xamarin.Essentials;
using System.Threading.Tasks;
using FacilityManager.Utils;
using System.Net.Http;
using TALRAREL.Mobile.Views;
using TALRAREL.Mobile.Utils;
using FacilityManager.LocalizationResources;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Controls;
using FacilityManager.Tasks;
using System.Threading;
using FacilityManager.Models;
using Plugin.Connectivity;
using Newtonsoft.Json;
using ZXing.Net.Mobile.Forms;
using FacilityManager.Interfaces;
using Timer = System.Timers.Timer;
using Locale = FacilityManager.LocalizationResources.Locale;

namespace FacilityManager.Pages
{
    /// <summary>
    /// Every control is built in code. The label, stack and frame fields are kept so that
    /// UpdateUIText and the MessagingCenter handlers can rewrite their text and visibility after
    /// construction.
    /// </summary>
    public class LandingPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Holds the progress message label above the progress bar, in the third row of the sync
        /// panel.
        /// </summary>
        StackLayout StackLayoutSyncProgress;
        /// <summary>
        /// Hidden until a SyncStarted message arrives. It is hidden again when a progress update is
        /// negative or when UpdateSyncHeaderText(true) runs.
        /// </summary>
        ProgressBar SyncProgressBar;
        /// <summary>
        /// Shows the device and server change summary built by GetSyncText.
        /// </summary>
        talrarelLabel lblSyncCount;
        /// <summary>
        /// HandleSyncFrameClicked compares this text against Locale.cancelSync and Locale.syncWork
        /// to decide whether a tap cancels or starts a sync.
        /// </summary>
        talrarelLabel lblSyncHeader;
        talrarelLabel lblSyncProgressLabel;
        /// <summary>
        /// Large number of assigned work orders. The PM and inspection panels have matching fields
        /// below.
        /// </summary>
        talrarelLabel lblWOAssignedCount;
        /// <summary>
        /// Receives the team and unassigned labels only when their conditions hold in InitWOFrame.
        /// The labels exist even when they are not added.
        /// </summary>
        talrarelStackLayout StackWOTeamUnassignedCounts;
        talrarelLabel lblWOTeamCount;
        talrarelLabel lblWOUnassignedCount;

        talrarelLabel lblPMAssignedCount;
        talrarelStackLayout StackPMTeamUnassignedCounts;
        talrarelLabel lblPMTeamCount;
        talrarelLabel lblPMUnassignedCount;

        talrarelLabel lblInspectionAssignedCount;
        talrarelStackLayout StackInspectionTeamUnassignedCounts;
        talrarelLabel lblInspectionTeamCount;
        talrarelLabel lblInspectionUnassignedCount;
        /// <summary>
        /// Overlaid on the work order count. It shows how many new successful sync logs exist and
        /// is hidden when that number is zero.
        /// </summary>
        talrarelBadge Badge_NewWOCount;
        /// <summary>
        /// Recomputed in UpdateUIText from SyncLogDAL.GetNewSuccesses.
        /// </summary>
        int NumNewLogs = 0;
        /// <summary>
        /// Created anew on each OnAppearing. FullRefreshTasks and OnDisappearing cancel it, which
        /// stops the delayed sync from starting.
        /// </summary>
        private CancellationTokenSource DelayedSyncTaskSource;
        /// <summary>
        /// Created once in the constructor and pushed modally for every scan, so the result handler
        /// is attached only once.
        /// </summary>
        private ZXingScannerPage ScannerPage;

        private Theme.talrarelMobileStyleSheet _talrarelStyle;
        private FMTasksDAL _tasksDAL;
        private InspectionDAL _inspDAL;
        private PMDAL _pmDAL;
        private WorkOrderDAL _woDAL;

        talrarelFrame SyncFrame;
        talrarelFrame WOFrame;
        talrarelFrame PMFrame;
        talrarelFrame InspFrame;

        /// <summary>
        /// Resolved through DependencyService when the page instance is created and used around
        /// setup pulls and dashboard navigation.
        /// </summary>
        private IActivityIndicatorDialog ActivityIndicator = DependencyService.Get<IActivityIndicatorDialog>();

        /// <summary>
        /// Cached on first read so every Init method uses the same stylesheet instance.
        /// </summary>
        private Theme.talrarelMobileStyleSheet talrarelStyle => _talrarelStyle ?? (_talrarelStyle = Theme.talrarelStyle);
        /// <summary>
        /// Each DAL is created on first use and reused. Syncing and CancelSync therefore go through
        /// the same FMTasksDAL instance.
        /// </summary>
        private FMTasksDAL TasksDAL => _tasksDAL ?? (_tasksDAL = new FMTasksDAL());
        private InspectionDAL InspDAL => _inspDAL ?? (_inspDAL = new InspectionDAL());
        private PMDAL PMDAL => _pmDAL ?? (_pmDAL = new PMDAL());
        private WorkOrderDAL WODAL => _woDAL ?? (_woDAL = new WorkOrderDAL());

        /// <summary>
        /// Builds the toolbar, the panel grid and the scanner, and subscribes to the three sync
        /// messages. The delayed sync and setup checks are left to OnAppearing.
        /// </summary>
        public LandingPage() : base()
        {
            Title = Locale.workload;

            On<iOS>().SetUseSafeArea(true);
            
            // With one team or none there is nowhere to go back to: the back button is hidden, and
            // OnBackButtonPressed turns a hardware back press into a logout prompt.
            TeamDAL teamDAL = new TeamDAL();
            if (teamDAL.GetTeamsLocal().Count <= 1)
                Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);

            // iOS gets a single icon that opens an action sheet through HandleMoreOptions. Other
            // platforms list the same actions as secondary overflow items.
            if (Device.RuntimePlatform == Device.iOS)
                ToolbarItems.Add(new ToolbarItem() { IconImageSource = "icon_more_dots.png", Command = new Command(HandleMoreOptions), Order = ToolbarItemOrder.Primary, Priority = 0 });
            else
            {
                ToolbarItems.Add(new ToolbarItem() { Text = Locale.reviewLabor, Command = new Command(ReviewLabors), Order = ToolbarItemOrder.Secondary });
                ToolbarItems.Add(new ToolbarItem() { Text = Locale.reviewMaterials, Command = new Command(ReviewMaterials), Order = ToolbarItemOrder.Secondary });
                ToolbarItems.Add(new ToolbarItem() { Text = Locale.lookUpContacts, Command = new Command(LookupContacts), Order = ToolbarItemOrder.Secondary });
                ToolbarItems.Add(new ToolbarItem() { Text = Locale.viewEQList, Command = new Command(ViewEquipmentList), Order = ToolbarItemOrder.Secondary });
                ToolbarItems.Add(new ToolbarItem() { Text = Locale.scanEQ, Command = new Command(ScanEquipmentCode), Order = ToolbarItemOrder.Secondary });
                ToolbarItems.Add(new ToolbarItem() { Text = Locale.pullSetup, Command = new Command(PullSetup), Order = ToolbarItemOrder.Secondary });
                // The menu full sync uses the non-progress SyncTasks path, unlike a tap on the
                // sync panel.
                ToolbarItems.Add(new ToolbarItem() { Text = Locale.fullSync, Command = new Command(async () => await FullRefreshTasks(false)), Order = ToolbarItemOrder.Secondary });
                ToolbarItems.Add(new ToolbarItem() { Text = Locale.viewSyncLogs, Command = new Command(ViewLogs), Order = ToolbarItemOrder.Secondary });
                ToolbarItems.Add(new ToolbarItem() { Text = Locale.logOut, Command = new Command(DoLogOut), Order = ToolbarItemOrder.Secondary });
            }

            // Row 0 sizes to the sync panel. Rows 1 to 3 split the rest equally, and a row nobody
            // is placed in stays empty.
            Grid MainGrid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                },
                Padding = 16,
                RowSpacing = 8
            };

            // All four frames are built, and every count label assigned, even for panels that are
            // never added. UpdateUIText writes to all of them unconditionally.
            InitSyncFrame();
            InitWOFrame();
            InitPMFrame();
            InitInspFrame();

            MainGrid.Children.Add(SyncFrame, 0, 0);
            // The next free row. Granted panels stack without gaps: if only PM and inspections are
            // allowed, PM lands in row 1, inspections in row 2, and row 3 is left empty.
            int rowCnt = 1;

            if (FMSession.CheckPagePermission("app.workorders"))
            {
                MainGrid.Children.Add(WOFrame, 0, rowCnt);
                rowCnt++;
            }

            if (FMSession.CheckPagePermission("app.pm"))
            {
                MainGrid.Children.Add(PMFrame, 0, rowCnt);
                rowCnt++;
            }

            if (FMSession.CheckPagePermission("app.comminspections"))
            {
                MainGrid.Children.Add(InspFrame, 0, rowCnt);
                rowCnt++;
            }

            // The scanner page is prepared up front. ScanEquipmentCode only pushes it after the
            // camera permission check passes.
            ScannerPage = CommonViewGenerators.GetQRScannerPage(Locale.helpScanner);
            ScannerPage.OnScanResult += _OnScanResult;

            // The bar is reset to 0 before the new message shows, so a new sync never starts from
            // the previous run's fill. UI changes are posted to the main thread whichever thread
            // sends the message.
            MessagingCenter.Subscribe<FMTasksDAL, FMTasksDAL.SyncProgressUpdate>(this, "SyncStarted", async (sender, progressUpdate) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    SyncProgressBar.IsVisible = true;
                    await SyncProgressBar.ProgressTo(0, 250, Easing.CubicOut);
                    lblSyncProgressLabel.Text = progressUpdate.Message;
                    UpdateUIText();
                });
            }); ;

            // Progress is treated as a 0 to 1 fraction for ProgressTo. Any negative value marks
            // the end of reporting.
            MessagingCenter.Subscribe<FMTasksDAL, FMTasksDAL.SyncProgressUpdate>(this, "SyncProgressUpdate", async (sender, progressUpdate) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    lblSyncProgressLabel.Text = progressUpdate.Message;
                    // The bar is only animated to full if it had moved past 0. A sync that never
                    // reported progress hides the bar without a flash. For example, at 0.4 the bar
                    // fills to 1, waits 250 ms, then hides.
                    if (progressUpdate.Progress < 0)
                    {
                        //Pause for a moment to show progress at 100%
                        if (SyncProgressBar.Progress > 0)
                        {
                            await SyncProgressBar.ProgressTo(1, 250, Easing.Linear);
                            await Task.Delay(250);
                        }
                        
                        SyncProgressBar.IsVisible = false;
                    }
                    else
                    {
                        SyncProgressBar.IsVisible = true;
                        // The bar is made visible again here too, in case updates arrive without a
                        // preceding SyncStarted.
                        await SyncProgressBar.ProgressTo(progressUpdate.Progress, 250, Easing.Linear);
                    }

                    UpdateUIText();
                });
            });

            // Returns the header to its idle text and shows the last server ping time. This is
            // what ends the cancel state started by FullRefreshTasks(true).
            MessagingCenter.Subscribe<FMTasksDAL>(this, "SyncFinished", (sender) =>
            {
                Device.BeginInvokeOnMainThread(() => UpdateSyncHeaderText(true));
            });

            // Starts the shared server check only if FMSession has none, so creating another
            // LandingPage does not start a second one.
            StartServerDifferenceTask();

            // Scrolling keeps every panel reachable when the rows do not fit the screen.
            Content = new Xamarin.Forms.ScrollView
            {
                Content = MainGrid
            };
        }

        #region Frames
        /// <summary>
        /// Builds the sync panel: heading with divider, change summary, then progress message and
        /// bar. Tapping anywhere on the frame toggles between starting and cancelling a sync.
        /// </summary>
        private void InitSyncFrame()
        {
            SyncFrame = new talrarelFrame
            {
                Margin = 0,
                Padding = 16,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderThickness = 3,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            Grid syncGrid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnSpacing = 0,
                RowSpacing = 5
            };

            // Resets the new-log count before any badge exists; UpdateUIText sets the real value
            // later.
            NumNewLogs = 0;

            // Starts with Locale.syncWork, so the first tap on the panel starts a sync.
            lblSyncHeader = new talrarelLabel
            {
                LabelType = LabelTypes.Heading,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.BaseText),
                Text = Locale.syncWork,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            talrarelStackLayout headerStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Children =
                {
                    new talrarelStackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Margin = 0,
                        Padding = 0,
                        Children = { lblSyncHeader }
                    },
                    new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Color = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
                    }
                }
            };

            lblSyncCount = new talrarelLabel
            {
                FontSize = 14,
                Text = "",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DarkPrimary),
                VerticalOptions = LayoutOptions.Center
            };

            // Stays hidden until a sync reports progress.
            SyncProgressBar = new ProgressBar { IsVisible = false };

            lblSyncProgressLabel = new talrarelLabel
            {
                FontSize = 14,
                Text = "",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Primary),
                VerticalOptions = LayoutOptions.Center
            };

            StackLayoutSyncProgress = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = { lblSyncProgressLabel, SyncProgressBar }
            };

            syncGrid.Children.Add(headerStack, 0, 0);
            syncGrid.Children.Add(lblSyncCount, 0, 1);
            syncGrid.Children.Add(StackLayoutSyncProgress, 0, 2);

            SyncFrame.Content = syncGrid;
            // Errors raised by the tap are swallowed inside HandleSyncFrameClicked, so a failed
            // tap leaves the page unchanged.
            SyncFrame.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await HandleSyncFrameClicked()) });
        }

        /// <summary>
        /// Builds the work order panel: heading across two columns, count with badge on the left,
        /// view button on the right, team and unassigned counts across the bottom.
        /// </summary>
        private void InitWOFrame()
        {
            WOFrame = new talrarelFrame
            {
                Margin = 0,
                Padding = 16,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
            };

            Grid woGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            talrarelStackLayout headerStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Children =
                {
                    new talrarelLabel
                    {
                        LabelType = LabelTypes.Heading,
                        TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Primary),
                        Text = Locale.wosFull,
                        FontSize = 24,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    },
                    new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Color = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
                    }
                }
            };

            lblWOAssignedCount = new talrarelLabel
            {
                FontSize = 52,
                Text = "0",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DarkPrimary),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = 0,
                Padding = 0
            };

            lblWOTeamCount = new talrarelLabel
            {
                FontSize = 14,
                Text = $"{Locale.team}: 0",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DarkPrimary),
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            lblWOUnassignedCount = new talrarelLabel
            {
                FontSize = 14,
                Text = $"{Locale.unassigned}: 0",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DarkPrimary),
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            StackWOTeamUnassignedCounts = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Margin = 0,
                Padding = 0
            };

            // Uses the same TeamId > 0 test as UpdateUIText, so only labels that are shown get
            // refreshed with team counts.
            if (FMSession.TeamId > 0)
                StackWOTeamUnassignedCounts.Children.Add(lblWOTeamCount);

            // Unassigned counts appear only with the FM_SHOWUNASSIGNEDWORK element permission. The
            // same check guards their refresh in UpdateUIText.
            if (FMSession.CheckElementPermission("FM_SHOWUNASSIGNEDWORK"))
                StackWOTeamUnassignedCounts.Children.Add(lblWOUnassignedCount);

            // Corner radius differs by platform: 8 on iOS, 20 elsewhere. The negative right
            // padding pushes the badge past the count's edge.
            Badge_NewWOCount = new talrarelBadge(true)
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.White,
                BoxColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger),
                BoxBorderThickness = 0,
                CornerRadius = Device.RuntimePlatform == Device.iOS ? 8 : 20,
                Opacity = 1,
                Padding = new Thickness(0, 10, -10, 0)
            };
            // Opens the sync log page with its second argument true, unlike ViewLogs, which passes
            // false.
            Badge_NewWOCount.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(ViewNewLogs) });

            // One auto-sized cell holds both the count and the badge. The badge's Start and End
            // options place it over the top right of the number.
            Grid countGrid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto } },
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                VerticalOptions = LayoutOptions.Center
            };
            // Added before the badge so the badge is drawn on top of the count.
            countGrid.Children.Add(lblWOAssignedCount, 0, 0);
            countGrid.Children.Add(Badge_NewWOCount, 0, 0);

            talrarelButton btnGo = new talrarelButton
            {
                VerticalOptions = LayoutOptions.Center,
                IsPrimary = true,
                TextColor = Color.White,
                FontSize = 24,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Primary),
                Text = Locale.view,
                Padding = 10
            };
            btnGo.Clicked += WoGoClicked;

            // Grid.Children.Add(view, left, right, top, bottom) makes the heading span columns 0
            // to 1 of row 0. The bottom stack likewise spans both columns of row 2.
            woGrid.Children.Add(headerStack, 0, 2, 0, 1);
            woGrid.Children.Add(countGrid, 0, 1);
            woGrid.Children.Add(btnGo, 1, 1);
            woGrid.Children.Add(StackWOTeamUnassignedCounts, 0, 2, 2, 3);

            WOFrame.Content = woGrid;
        }

        /// <summary>
        /// Same layout as the work order panel, but with no badge: the count label goes straight
        /// into the grid.
        /// </summary>
        private void InitPMFrame()
        {
            PMFrame = new talrarelFrame
            {
                Margin = 0,
                Padding = 16,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            talrarelStackLayout headerStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Children =
                {
                    new talrarelLabel
                    {
                        LabelType = LabelTypes.Heading,
                        TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Primary),
                        Text = Locale.pm,
                        FontSize = 24,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    },
                    new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Color = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
                    }
                }
            };

            lblPMAssignedCount = new talrarelLabel
            {
                FontSize = 52,
                Text = "0",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DarkPrimary),
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0
            };

            lblPMTeamCount = new talrarelLabel
            {
                FontSize = 14,
                Text = $"{Locale.team}: 0",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DarkPrimary),
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            lblPMUnassignedCount = new talrarelLabel
            {
                FontSize = 14,
                Text = $"{Locale.unassigned}: 0",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DarkPrimary),
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            StackPMTeamUnassignedCounts = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Margin = 0,
                Padding = 0
            };

            if (FMSession.TeamId > 0)
                StackPMTeamUnassignedCounts.Children.Add(lblPMTeamCount);

            if (FMSession.CheckElementPermission("FM_SHOWUNASSIGNEDWORK"))
                StackPMTeamUnassignedCounts.Children.Add(lblPMUnassignedCount);

            talrarelButton btnGo = new talrarelButton
            {
                VerticalOptions = LayoutOptions.Center,
                IsPrimary = true,
                TextColor = Color.White,
                FontSize = 24,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Primary),
                Text = Locale.view,
                Padding = 10
            };
            btnGo.Clicked += PMGoClicked;

            Grid pmGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            pmGrid.Children.Add(headerStack, 0, 2, 0, 1);
            pmGrid.Children.Add(lblPMAssignedCount, 0, 1);
            pmGrid.Children.Add(btnGo, 1, 1);
            pmGrid.Children.Add(StackPMTeamUnassignedCounts, 0, 2, 2, 3);

            PMFrame.Content = pmGrid;
        }

        /// <summary>
        /// Same layout as the PM panel. Only the view button's padding differs, being set on the
        /// right side only.
        /// </summary>
        private void InitInspFrame()
        {
            InspFrame = new talrarelFrame
            {
                Margin = 0,
                Padding = 16,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            talrarelStackLayout headerStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Children =
                {
                    new talrarelLabel
                    {
                        LabelType = LabelTypes.Heading,
                        TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Primary),
                        Text = Locale.inspections,
                        FontSize = 24,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    },
                    new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Color = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
                    }
                }
            };

            lblInspectionAssignedCount = new talrarelLabel
            {
                FontSize = 52,
                Text = "0",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DarkPrimary),
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0
            };

            lblInspectionTeamCount = new talrarelLabel
            {
                FontSize = 14,
                Text = $"{Locale.team}: 0",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DarkPrimary),
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            lblInspectionUnassignedCount = new talrarelLabel
            {
                FontSize = 14,
                Text = $"{Locale.unassigned}: 0",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.DarkPrimary),
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            StackInspectionTeamUnassignedCounts = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Margin = 0,
                Padding = 0
            };

            if (FMSession.TeamId > 0)
                StackInspectionTeamUnassignedCounts.Children.Add(lblInspectionTeamCount);

            if (FMSession.CheckElementPermission("FM_SHOWUNASSIGNEDWORK"))
                StackInspectionTeamUnassignedCounts.Children.Add(lblInspectionUnassignedCount);

            // Padding is applied to the right edge only, unlike the uniform 10 on the other two
            // view buttons.
            talrarelButton btnGo = new talrarelButton
            {
                VerticalOptions = LayoutOptions.Center,
                IsPrimary = true,
                TextColor = Color.White,
                FontSize = 24,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Primary),
                Text = Locale.view,
                Padding = new Thickness(0, 0, 10, 0)
            };
            btnGo.Clicked += InspGoClicked;

            Grid inspGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            inspGrid.Children.Add(headerStack, 0, 2, 0, 1);
            inspGrid.Children.Add(lblInspectionAssignedCount, 0, 1);
            inspGrid.Children.Add(btnGo, 1, 1);
            inspGrid.Children.Add(StackInspectionTeamUnassignedCounts, 0, 2, 2, 3);

            InspFrame.Content = inspGrid;
        }
        #endregion

        /// <summary>
        /// Refreshes setup data on request from the menu. Because the method is async void, every
        /// failure is turned into an alert inside the method instead of escaping.
        /// </summary>
        private async void PullSetup()
        {
            try
            {
                SetupDAL setupDAL = new SetupDAL();
                DALResponse<Setup> setupPull = await setupDAL.PullSetup();

                // An expired token sends the user back to the root page, where login happens. Any
                // other failure shows the server's message and leaves the page open.
                if (setupPull.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }
                else if (!setupPull.Success)
                {
                    await DisplayAlert(Locale.err_pullSetup, setupPull.ErrorMessage, Locale.ok);
                }
            }
            catch (Exception e)
            {
                await DisplayAlert(Locale.err_err, e.Message, Locale.ok);
            }
        }

        #region Page Events
        /// <summary>
        /// Runs only after the user confirms. If mobile status updates are enabled and the device
        /// is offline, it stops before anything is cleared. Otherwise it clears the token, stops
        /// the server check and sync messages, and makes a fresh login page the root.
        /// </summary>
        private async void DoLogOut()
        {
            if (await DisplayAlert(null, Locale.confirm_logout, Locale.yes, Locale.no))
            {
                try
                {
                    //Try to update status to unavailable
                    if (new SetupDAL().GetSetupBase().EnableMobileUserStatusUpdate)
                    {
                        // Logout is refused while offline because the unavailable status could not
                        // be sent. Nothing has been cleared at this point, so the session stays
                        // intact.
                        if(!CrossConnectivity.Current.IsConnected)
                        {
                            await DisplayAlert(Locale.err_connReq, Locale.err_logout, Locale.ok);
                            return;
                        }
                        // The status update's result is discarded; logout continues whatever it
                        // returns.
                        _ = await Common.UpdateMobileStatusUnavailable();
                    }

                    //Change session state to not logged in
                    FMSession.AccessToken = null;

                    //Stop Server Difference Checking
                    EndServerDifferenceTask();

                    //Stop any syncing and trigger all BLL objects that need syncing
                    TasksDAL.CancelSync();
                    // The three unsubscribes match the constructor's subscriptions, so this page
                    // stops reacting to sync messages once it is gone.
                    MessagingCenter.Unsubscribe<FMTasksDAL, FMTasksDAL.SyncProgressUpdate>(this, "SyncProgressUpdate");
                    MessagingCenter.Unsubscribe<FMTasksDAL, FMTasksDAL.SyncProgressUpdate>(this, "SyncStarted");
                    MessagingCenter.Unsubscribe<FMTasksDAL>(this, "SyncFinished");

                    //Reset the value so a network check is performed on the login
                    talrarelLoginPage.ForceLogOut();

                    // Also removes the persisted copy of the token held in
                    // Application.Current.Properties, not only the in-memory session value.
                    Xamarin.Forms.Application.Current.Properties.Remove("AccessToken");

                    //log out before leaving to avoid page lag
                    LoginPage loginPage = new LoginPage();
                    // Inserting the login page before the current first page makes it the new
                    // root. PopToRootAsync then removes everything above it, this page included.
                    Navigation.InsertPageBefore(loginPage, Navigation.NavigationStack.First());

                    await Navigation.PopToRootAsync();
                }
                catch (Exception e)
                {
                    await DisplayAlert(Locale.err_err, e.Message, Locale.ok);
                }
                finally
                {
                    // Runs after the offline early return as well as after success or failure, but
                    // never when the user declines the prompt.
                    CrossConnectivity.Dispose();
                }
            }
        }

        /// <summary>
        /// On iOS this replaces the overflow toolbar items. The chosen title is compared against
        /// the same localized strings used for the buttons; cancel or dismissal matches none of
        /// them.
        /// </summary>
        private async void HandleMoreOptions()
        {
            string action = await DisplayActionSheet(Locale.chooseAction, Locale.cancel, null, Locale.reviewLabor, Locale.reviewMaterials, Locale.lookUpContacts, Locale.viewEQList, Locale.scanEQ, Locale.pullSetup, Locale.fullSync, Locale.viewSyncLogs, Locale.logOut);
            // Equals is called on the locale string, so a null result from a dismissed sheet
            // compares as false instead of throwing.
            if (Locale.reviewLabor.Equals(action))
            {
                ReviewLabors();
            }
            if (Locale.reviewMaterials.Equals(action))
            {
                ReviewMaterials();
            }
            else if (Locale.lookUpContacts.Equals(action))
            {
                LookupContacts();
            }
            else if (Locale.pullSetup.Equals(action))
            {
                PullSetup();
            }
            else if (Locale.fullSync.Equals(action))
            {
                await FullRefreshTasks(false);
            }
            else if (Locale.viewSyncLogs.Equals(action))
            {
                ViewLogs();
            }
            else if (Locale.viewEQList.Equals(action))
            {
                ViewEquipmentList();
            }
            else if (Locale.scanEQ.Equals(action))
            {
                ScanEquipmentCode();
            }
            else if (Locale.logOut.Equals(action))
            {
                DoLogOut();
            }
        }
        #endregion

        #region Sync Handling
        /// <summary>
        /// The header text decides the action: the cancel label cancels the running sync, the sync
        /// label starts a progress-reporting sync, and any other text does nothing.
        /// </summary>
        private async Task HandleSyncFrameClicked()
        {
            try
            {
                if (Locale.cancelSync.Equals(lblSyncHeader.Text))
                {
                    TasksDAL.CancelSync();
                }
                else if (Locale.syncWork.Equals(lblSyncHeader.Text))
                {
                    await FullRefreshTasks(true);
                }
            }
            catch(Exception)
            {
                //No op, this is just to help user
                //Don't throw error, could be confusing if we can't sync for some reason
            }
        }

        /// <summary>
        /// Runs a full sync. When useNew is true, it uses the progress-reporting NewSync and
        /// switches the header to its cancel state first; a sync that fails resets it. Otherwise it
        /// calls SyncTasks and resets the header once that returns. On success the local sync
        /// queue is cleared. Whatever the outcome, every sync log is marked seen and the counts
        /// are redrawn.
        /// </summary>
        private async Task FullRefreshTasks(bool useNew)
        {
            // Stays null if the sync call throws; the catch then reports the exception message
            // instead.
            DALResponse<FMTasks> refreshTasksResponse = null;

            try
            {

                // Cancelling the delayed sync scheduled in OnAppearing keeps it from starting a
                // second sync after this one.
                DelayedSyncTaskSource.Cancel();

                if (useNew)
                {
                    // The header switches to cancel before awaiting, so a tap while NewSync runs
                    // reaches CancelSync.
                    UpdateSyncHeaderText(false);
                    refreshTasksResponse = await TasksDAL.NewSync(0);
                }
                else
                {
                    // This path reports no progress, so the header is reset here as soon as the
                    // call returns instead of waiting for SyncFinished.
                    refreshTasksResponse = await TasksDAL.SyncTasks(null);
                    UpdateSyncHeaderText(true);
                }

                // Checked in order: an expired token returns to the root page. A response flagged
                // NotAttempted skips both the error alert and the queue clearing.
                if (refreshTasksResponse.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }
                else if (!refreshTasksResponse.NotAttempted)
                {
                    if (!refreshTasksResponse.Success)
                    {
                        // A sync that could not start (no connection) sends no SyncFinished, so the
                        // header is reset here and a later tap can sync again.
                        UpdateSyncHeaderText(true);
                        await DisplayAlert(Locale.err_err, refreshTasksResponse.ErrorMessage, Locale.ok);
                        return;
                    }

                    SyncQueueDAL queueDAL = new SyncQueueDAL();
                    // The local sync queue is cleared only after an attempted sync that succeeded.
                    queueDAL.ClearSyncQueue();
                }
            }
            catch (Exception e)
            {
                await DisplayAlert(Locale.err_err, e.Message, Locale.ok);
            }
            finally
            {
                // Runs on every exit, including the early returns. Logs are marked seen before
                // UpdateUIText so the badge count read next reflects that marking.
                SyncLogDAL logDAL = new SyncLogDAL();
                logDAL.MarkLogsSeen(logDAL.GetLogs(LogTypeEnum.All, true));
                UpdateUIText();
            }
        }

        /// <summary>
        /// With stop true the panel goes idle: bar hidden, last server ping in short time format
        /// (for example 2:05 PM under en-US, blank if never pinged), and header back to the sync
        /// label. With stop false the message is cleared and the header becomes the cancel label.
        /// </summary>
        private void UpdateSyncHeaderText(bool stop)
        {
            if (stop)
            {
                SetupDAL setupDAL = new SetupDAL();
                DateTime? serverDT = setupDAL.GetSetupBase().LastServerPing;
                SyncProgressBar.IsVisible = false;
                lblSyncProgressLabel.Text = $"{Locale.lastUpdated}: {(serverDT.HasValue ? serverDT.Value.ToString("t") : "")}";
                lblSyncHeader.Text = Locale.syncWork;
            }
            else
            {
                lblSyncProgressLabel.Text = "";
                lblSyncHeader.Text = Locale.cancelSync;
            }
        }
        /// <summary>
        /// Builds a device line and, when needed, a server line. (0, 0) gives the zero text only.
        /// (1, 0) gives the singular device text. (3, 2) gives the plural device text, a newline,
        /// then the plural server text. Negative device counts fall into the zero case.
        /// </summary>
        private string GetSyncText(long totalItemsToSyncCount, long changedItemsOnServer)
        {
            string syncText;
            if (totalItemsToSyncCount < 1)
            {
                syncText = Locale.changesOnDeviceZero;
            }
            else if (totalItemsToSyncCount == 1)
            {
                syncText = string.Format(Locale.changesOnDeviceSingular, totalItemsToSyncCount);
            }
            else
            {
                syncText = string.Format(Locale.changesOnDevicePlural, totalItemsToSyncCount);
            }

            // The server line is omitted entirely when nothing changed there; exactly 1 uses the
            // singular form.
            if (changedItemsOnServer > 0)
            {
                syncText += $"\n{string.Format(changedItemsOnServer > 1 ? Locale.changesOnServerPlural : Locale.changesOnServerSingular, changedItemsOnServer)}";
            }

            return syncText;
        }

        /// <summary>
        /// Rereads every count from the DALs and rewrites the labels, the sync summary and the
        /// badge. It sets control properties directly, so callers on other threads wrap it in
        /// Device.BeginInvokeOnMainThread.
        /// </summary>
        private void UpdateUIText()
        {
            lblWOAssignedCount.Text = WODAL.AssignedCount.ToString();
            lblPMAssignedCount.Text = PMDAL.AssignedCount.ToString();
            lblInspectionAssignedCount.Text = InspDAL.AssignedCount.ToString();
            // Team and unassigned text is refreshed under the same conditions that added those
            // labels in the Init methods.
            if(FMSession.TeamId > 0)
            {
                lblWOTeamCount.Text = $"{Locale.team}: {WODAL.TeamCount.ToString()}";
                lblPMTeamCount.Text = $"{Locale.team}: {PMDAL.TeamCount.ToString()}";
                lblInspectionTeamCount.Text = $"{Locale.team}: {InspDAL.TeamCount.ToString()}";
            }

            if (FMSession.CheckElementPermission("FM_SHOWUNASSIGNEDWORK"))
            {
                lblWOUnassignedCount.Text = $"{Locale.unassigned}: {WODAL.UnassignedCount.ToString()}";
                lblPMUnassignedCount.Text = $"{Locale.unassigned}: {PMDAL.UnassignedCount.ToString()}";
                lblInspectionUnassignedCount.Text = $"{Locale.unassigned}: {InspDAL.UnassignedCount.ToString()}";
            }

            // Items changed on the server come from the sync queue; everything else counted here
            // is local data not yet sent.
            int changedServerQueueCount = new SyncQueueDAL().GetChangedItems().Count();
            int dirtyWorkOrders = WODAL.GetDirtyWorkOrders().Count();
            int dirtyPMs = PMDAL.GetDirtyPMs().Count();
            int dirtyInspections = InspDAL.GetDirtyInspections().Count();
            int dirtyAttachments = new AttachmentDAL().GetDirtyAttachments().Count();
            // Sum of the four dirty counts. For example 2 work orders, 1 PM, 0 inspections and 3
            // attachments give 6, which selects the plural device text.
            int deviceOnlyWork = (dirtyPMs + dirtyInspections + dirtyWorkOrders + dirtyAttachments);

            lblSyncCount.Text = GetSyncText(deviceOnlyWork, changedServerQueueCount);

            // Drives the badge on the work order panel, which is hidden when no new successful
            // logs exist.
            NumNewLogs = new SyncLogDAL().GetNewSuccesses(LogTypeEnum.All).Count();
            Badge_NewWOCount.Text = NumNewLogs.ToString();
            Badge_NewWOCount.IsVisible = NumNewLogs > 0;
        }

        /// <summary>
        /// Subscribes to LogUpdate, makes sure setup exists and is current, redraws the counts,
        /// then schedules the delayed sync. An expired token returns early, so no delayed sync is
        /// scheduled in that case.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            SetupDAL setupDAL = new SetupDAL();
            try
            {
                // Subscribed on every appearance and removed in OnDisappearing, so
                // ServerDifferenceTask triggers at most one redraw per message.
                MessagingCenter.Subscribe<ServerDifferenceTask>(this, "LogUpdate", (sender) => Device.BeginInvokeOnMainThread(() => UpdateUIText()));

                // Missing setup is pulled first. The ShouldPullNewSetup check below still runs
                // afterwards and decides on its own whether to pull again.
                if (!setupDAL.SetupExists())
                {
                    ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_getSetup);
                    DALResponse<Setup> setupPull = await setupDAL.PullSetup();

                    if (setupPull.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    else if (!setupPull.Success)
                    {
                        await DisplayAlert(Locale.err_pullSetup, setupPull.ErrorMessage, Locale.ok);
                    }
                }

                if (setupDAL.ShouldPullNewSetup())
                {
                    //Pull Setup just to be safe
                    ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_getSetup);
                    DALResponse<Setup> setupPull = await setupDAL.PullSetup();

                    if (setupPull.AuthenticationRequired)
                    {
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    else if (!setupPull.Success)
                    {
                        await DisplayAlert(Locale.err_pullSetup, setupPull.ErrorMessage, Locale.ok);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from either pull is reported with the same setup-missing message,
                // not the exception text.
                await DisplayAlert(Locale.err_err, Locale.err_rsn_setupDNE, Locale.ok);
            }
            finally
            {
                // Runs on every path, including the auth returns, so the indicator is always
                // hidden and the counts redrawn.
                ActivityIndicator.HideActivityIndicatorDialog();
                UpdateUIText();
            }

            //Kick off a delayed sync task - this gives us time to work with simple search requests before syncing / locking the whole thing down
            DelayedSyncTaskSource = new CancellationTokenSource();
            // Passing the token to Task.Run means the body never starts if cancellation comes
            // first.
            _ = Task.Run(async () =>
            {
                // Waits until five minutes after the last server ping. With a ping at 10:02 and
                // now 10:04, it waits three minutes then syncs. With no ping, or five or more
                // minutes gone, it syncs right away.
                DateTime? serverDT = setupDAL.GetSetupBase().LastServerPing;
                DateTime now = DateTime.Now;
                if (serverDT != null && now < serverDT.Value.AddMinutes(5))
                {
                    try
                    {
                        // A cancelled delay throws TaskCanceledException, which ends the task
                        // without syncing.
                        await Task.Delay(serverDT.Value.AddMinutes(5) - now, DelayedSyncTaskSource.Token);
                    }
                    catch (TaskCanceledException) { return; }
                }

                // Catches cancellation that arrives after the delay ends or when no delay was
                // needed. FullRefreshTasks(true) then runs on the main thread because it updates
                // controls.
                if(!DelayedSyncTaskSource.IsCancellationRequested)
                    Device.BeginInvokeOnMainThread(() => FullRefreshTasks(true));
            }, DelayedSyncTaskSource.Token);
        }

        /// <summary>
        /// Runs when another page is pushed on top as well as when this one leaves. A running sync
        /// and any pending delayed sync are both stopped.
        /// </summary>
        protected override async void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<ServerDifferenceTask>(this, "LogUpdate");
            TasksDAL.CancelSync(); //Might have already done this by going to an entity...don't think it hurts anything though
            DelayedSyncTaskSource?.Cancel();
            DelayedSyncTaskSource?.Dispose();
            base.OnDisappearing();
        }

        /// <summary>
        /// User shouldn't be able to trigger logout to avoid stuck sessions...This is a programmatic thing
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // With one team or none, the back press is consumed and a logout prompt is shown
            // instead. Otherwise the sync is cancelled and the sync subscriptions removed before
            // default back handling.
            TeamDAL teamDAL = new TeamDAL();
            if (teamDAL.GetTeamsLocal().Count <= 1)
            {
                // DoLogOut asks for confirmation, so declining leaves the user on this page.
                Device.BeginInvokeOnMainThread(DoLogOut);
                return true;
            }

            TasksDAL.CancelSync();
            MessagingCenter.Unsubscribe<FMTasksDAL, FMTasksDAL.SyncProgressUpdate>(this, "SyncProgressUpdate");
            MessagingCenter.Unsubscribe<FMTasksDAL, FMTasksDAL.SyncProgressUpdate>(this, "SyncStarted");
            MessagingCenter.Unsubscribe<FMTasksDAL>(this, "SyncFinished");

            return base.OnBackButtonPressed();
        }
        #endregion

        #region Navigation
        /// <summary>
        /// The indicator covers construction and push of the dashboard and is hidden once PushAsync
        /// completes. The other two dashboard handlers follow the same pattern.
        /// </summary>
        private async void WoGoClicked(object sender, EventArgs e)
        {
            ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_loading);
            await Navigation.PushAsync(new WODashboardPage());
            ActivityIndicator.HideActivityIndicatorDialog();
        }

        private async void PMGoClicked(object sender, EventArgs e)
        {
            ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_loading);
            await Navigation.PushAsync(new PMDashboardPage());
            ActivityIndicator.HideActivityIndicatorDialog();
        }

        private async void InspGoClicked(object sender, EventArgs e)
        {
            ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_loading);
            await Navigation.PushAsync(new InspDashboardPage());
            ActivityIndicator.HideActivityIndicatorDialog();
        }

        /// <summary>
        /// Opens the sync log page with false as its second argument; ViewNewLogs passes true.
        /// </summary>
        private async void ViewLogs()
        {
            await Navigation.PushAsync(new SyncLogPage(LogTypeEnum.All, false));
        }
        private async void ReviewLabors()
        {
            await Navigation.PushAsync(new LaborSummaryPage());
        }
        private async void ReviewMaterials()
        {
            await Navigation.PushAsync(new MaterialSummaryPage());
        }
        private async void LookupContacts()
        {
            await Navigation.PushAsync(new ContactLookupPage());
        }
        private async void ViewNewLogs()
        {
            await Navigation.PushAsync(new SyncLogPage(LogTypeEnum.All, true));
        }
        #endregion

        #region Server Difference Task
        /// <summary>
        /// The task lives on FMSession, not on the page, so one instance is shared across page
        /// instances. It is built with a one-minute TimeSpan and started only if none exists.
        /// </summary>
        private void StartServerDifferenceTask()
        {
            if(FMSession.ServerCheck == null)
            {
                FMSession.ServerCheck = new ServerDifferenceTask(TimeSpan.FromMinutes(1));
                FMSession.ServerCheck.Start();
            }
        }

        /// <summary>
        /// Clearing the reference after cancelling lets a later StartServerDifferenceTask create a
        /// fresh instance.
        /// </summary>
        private void EndServerDifferenceTask()
        {
            FMSession.ServerCheck?.Cancel();
            FMSession.ServerCheck = null;
        }

        /// <summary>
        /// Checks the camera permission and asks for it if missing. The shared scanner page is
        /// shown modally only when permission is granted; a refusal simply does nothing.
        /// </summary>
        private async void ScanEquipmentCode()
        {
            IPermissions permissions = DependencyService.Get<IPermissions>();
            bool hasPermissions = true;
            if (!permissions.CheckPermissionStatus(FMPermissionsEnum.Camera))
            {
                hasPermissions = await permissions.RequestPermissionsAsync(FMPermissionsEnum.Camera);
            }

            if (hasPermissions)
            {
                await Navigation.PushModalAsync(ScannerPage);
            }
        }

        private async void ViewEquipmentList()
        {
            await Navigation.PushAsync(new EquipmentListPage());
        }

        /// <summary>
        /// Managed scan code in json
        /// </summary>
        /// <param name="result"></param>
        private void _OnScanResult(ZXing.Result result)
        {
            // The scan result is handled on the main thread. The scanner modal is closed without
            // animation before any equipment page is pushed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopModalAsync(false);

                if (result.Text != null)
                {
                    try
                    {
                        // The QR text is read as JSON for an Equipment. Text that is not valid
                        // JSON, or JSON that yields null, throws and ends in the invalid QR alert.
                        Equipment scannedEq = JsonConvert.DeserializeObject<Equipment>(result.Text);

                        // A positive parent id opens the parent equipment by id. Otherwise a
                        // non-empty parent name is looked up locally by name. Only when neither is
                        // set does the scanned equipment itself open.
                        if (scannedEq.ParentEquipmentId > 0)
                        {
                            await Navigation.PushAsync(new EquipmentPage(scannedEq.ParentEquipmentId));
                            return;
                        }
                        else if(!string.IsNullOrEmpty(scannedEq.ParentEquipmentName))
                        {
                            EquipmentDAL eqDAL = new EquipmentDAL();
                            Equipment parentEquipment = eqDAL.GetEquipmentByName(scannedEq.ParentEquipmentName);
                            if(parentEquipment != null)
                            {
                                await Navigation.PushAsync(new EquipmentPage(parentEquipment));
                                return;
                            }
                            else
                            {
                                // A named parent missing from local data shows a warning toast
                                // instead of opening anything.
                                DisplayToast(Locale.err_scanComponent, ToastType.Warning, Locale.attention);
                                return;
                            }
                        }

                        await Navigation.PushAsync(new EquipmentPage(scannedEq));
                        return;
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(Locale.err_err, Locale.err_invalidqr, Locale.ok);
                    }
                }
            });
        }
        #endregion
    }
}
