/*
 * Builds and runs a form page for creating a work order. The constructor prepares or takes a
 * WorkOrder, loads default and validation options, and assembles the header, body sections and
 * save footer while only a spinner is shown. LoadLocationData then fetches properties, buildings,
 * floors, units and tenants on a background task and swaps in the real layout on the main thread.
 * Choosing an entry in any location lookup runs SetLookupLists, which refilters the dependent
 * lists through GetBuildings, GetFloors, GetUnits and GetTenants and re-selects what still
 * applies. SaveBtnClicked validates, copies selections into WO, saves through WorkOrderDAL, raises
 * WOCreated and replaces this page with the saved work order's page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker;
using UpdateMode = Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Views;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using FacilityManager.Controls;
using FacilityManager.DAL;
using FacilityManager.Utils;
using FacilityManager.LocalizationResources;

namespace FacilityManager.Pages
{
    /// <summary>
    /// Holds one WorkOrder, WO, for the page's lifetime; every section reads from it or writes into
    /// it, and SaveBtnClicked sends it to WorkOrderDAL.
    /// </summary>
    public class NewWOPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Status values written to WO: Call for a work order created here, Scheduled when the save
        /// assigns labor to the current employee.
        /// </summary>
        const string STATUS_CALL = "Call";
        const string STATUS_SCHEDULED = "Scheduled";

        ActivityIndicator activityIndicator;
        talrarelFrame Header;
        ScrollView BodyScroll;
        talrarelFrame Footer;

        /// <summary>
        /// GetDataTask is non-null only while LoadLocationData's background load runs;
        /// LoadLocationData checks it so a second load does not start, and its finally block clears
        /// it. DataTaskTokenSource lets OnDisappearing stop that load.
        /// </summary>
        Task GetDataTask;
        CancellationTokenSource DataTaskTokenSource;

        /// <summary>
        /// The five location lookups exist only when GetLocationFrame ran, which happens for work
        /// orders with no inspection or PM source. Otherwise they stay null, which is why
        /// IsValidToSave and SaveBtnClicked null-check them. The priority, category and subcategory
        /// lookups come from GetDetailFrame, which is always built.
        /// </summary>
        LookupControl PropertyLookup;
        LookupControl UnitLookup;
        LookupControl TenantLookup;
        LookupControl FloorLookup;
        LookupControl BuildingLookup;
        LookupControl PriorityLookup;
        LookupControl CategoryLookup;
        LookupControl SubcategoryLookup;

        /// <summary>
        /// Complete lists as returned by SetupDAL; the filter methods at the end of the class
        /// always select from these.
        /// </summary>
        List<Property> AllProperties;
        List<Building> AllBuildings;
        List<Floor> AllFloors;
        List<Unit> AllUnits;
        List<Tenant> AllTenants;

        /// <summary>
        /// Current filtered lists shown in the lookups, rebuilt from the All lists whenever a
        /// location choice changes; Subcategories holds the entries of the chosen category.
        /// </summary>
        List<Building> Buildings;
        List<Floor> Floors;
        List<Unit> Units;
        List<Tenant> Tenants;
        List<Subcategory> Subcategories;

        /// <summary>
        /// Created by the section builders and read again later: the icon by the priority handler,
        /// the switches by SaveBtnClicked. AssignToMeSwitch stays null without the FM_ASSIGNTOME
        /// permission.
        /// </summary>
        Label PriorityIcon;
        Switch TenantResponsibleSwitch;
        Switch OkToEnterSwitch;
        Switch AssignToMeSwitch;
        /// <summary>
        /// Loaded once in the constructor and reused. The UDF options decide the UDF section and
        /// its required fields. The work order defaults set OK to enter and whether assigning to
        /// self changes the status.
        /// </summary>
        MobileDefaultOptions MobileDefaultOptions;
        WorkOrderDefaultOptions WODefaultOptions;

        WorkOrderDAL wodal;
        /// <summary>
        /// Created on first use and kept for the page's lifetime, so the same instance serves ID
        /// generation and saving.
        /// </summary>
        WorkOrderDAL WODAL
        {
            get
            {
                if (wodal == null)
                {
                    wodal = new WorkOrderDAL();
                }
                return wodal;
            }
        }

        SetupDAL setupDAL;
        /// <summary>
        /// Lazily created like WODAL and shared by every options and list fetch on the page.
        /// </summary>
        SetupDAL SetupDAL
        {
            get
            {
                if (setupDAL == null)
                {
                    setupDAL = new SetupDAL();
                }
                return setupDAL;
            }
        }

        talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// Caches the shared theme style sheet on first access; every themed color and font size on
        /// the page is read through it.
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

        WorkOrder WO;

        /// <summary>
        /// With no work order passed in, a new one is created with a fresh ID from WODAL and status
        /// Call; a passed-in one is edited as is.
        /// </summary>
        public NewWOPage(WorkOrder wo = null) : base(0, "", "")
        {
            Title = Locale.addWO;
            // Keeps the page content inside the iOS safe area so it is not drawn under the status
            // bar or notch.
            On<iOS>().SetUseSafeArea(true);

            if (wo == null)
            {
                WO = new WorkOrder
                {
                    ID = WODAL.GetNewWorkOrderID(),
                    Status = STATUS_CALL
                };
            }
            else
            {
                WO = wo;
            }

            // Seven empty slots are prepared so the UDF handlers and IsValidToSave can write and
            // read WO.UserDefinedFields by index without the list being null.
            if (WO.UserDefinedFields == null)
            {
                WO.UserDefinedFields = new List<string> { "", "", "", "", "", "", "" };
            }

            // Fetched before any section is built because GetDetailFrame, GetUDFFrame and the body
            // conditions below read these options.
            MobileDefaultOptions = SetupDAL.GetMobileDefaultOptions();
            WODefaultOptions = SetupDAL.GetWorkOrderDefaultOptions();
            
            var pageStack = new talrarelStackLayout
            {
                Padding = 0,
                Spacing = 0,
                Margin = 0,
                Orientation = StackOrientation.Vertical
            };

            // Two auto-height rows: the page title, then the first equipment item's name when the
            // work order carries equipment.
            Grid header = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    },
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = GridLength.Star
                    }
                },
                RowSpacing = 0,
                Margin = 0
            };
            header.Children.Add(
                new Label
                {
                    FontSize = talrarelStyle.Variables.FontSizes.Large,
                    TextColor = Color.Black,
                    Text = Locale.addWO
                },
                0,
                0
            );
            // The second header row is added only when the equipment list is non-null and
            // non-empty, and it shows only the first item's name.
            if (WO.EquipmentList != null && WO.EquipmentList.Count > 0)
            {
                header.Children.Add(
                    new Label
                    {
                        FontSize = talrarelStyle.Variables.FontSizes.Medium,
                        TextColor = Color.Black,
                        Text = WO.EquipmentList[0].EquipmentName
                    },
                    0,
                    1
                );
            }

            pageStack.Children.Add(header);

            Header = new talrarelFrame
            {
                Margin = 0,
                Padding = 16,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                Content = pageStack,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
            };

            var body = new StackLayout() { Orientation = StackOrientation.Vertical };
            body.Margin = new Thickness(15, 5, 15, 5);
            body.BackgroundColor = Color.LightGray;
            body.Spacing = 5;

            // Location and contact sections appear only for work orders that come from neither an
            // inspection detail nor a PM detail; the same test in LoadLocationData decides whether
            // location data is fetched.
            if (WO.CommInspectionDetailSourceId == 0 && WO.PMDetailSourceId == 0)
            {
                body.Children.Add(GetLocationFrame());
                body.Children.Add(GetContactFrame());
            }
            
            body.Children.Add(GetDetailFrame());
            
            // The UDF section is added only when at least one option is selected; a null or empty
            // option list skips it.
            if (MobileDefaultOptions.UDFOptions != null && MobileDefaultOptions.UDFOptions.Count > 0)
            {
                if (MobileDefaultOptions.UDFOptions.Any(o => o.isSelected))
                {
                    body.Children.Add(GetUDFFrame());
                }
            }

            // The assign-to-me section depends on the session's element permission, not on the
            // work order.
            if (FMSession.CheckElementPermission("FM_ASSIGNTOME"))
            {
                body.Children.Add(GetAssignToMeFrame());
            }

            BodyScroll = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = body,
                Padding = new Thickness(0, 0, 0, 15)
            };

            var btnSave = new talrarelButton
            {
                IsPrimary = true,
                VerticalOptions = LayoutOptions.Center,
                Text = Locale.addWO,
                BackgroundColor = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Success)
            };

            // The footer button's only action is SaveBtnClicked.
            btnSave.Clicked += SaveBtnClicked;

            Footer = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BackgroundColor = Color.White,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = btnSave,
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            // Setting the binding context on body lets the bound entries in the contact and detail
            // sections inherit WO, so text typed there lands directly in CallerName,
            // BriefDescription and the other bound properties.
            body.BindingContext = WO;

            // Until location data is ready the page shows only this spinner; Header, BodyScroll
            // and Footer are built above but attached later by LoadLocationData.
            activityIndicator = new ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0,35,0,0) };
            Content = new talrarelStackLayout
            {
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                Children =
                {
                    activityIndicator
                }
            };

            // Called last so every lookup it fills already exists.
            LoadLocationData();
        }
        
        /// <summary>
        /// Fetches the location lists on a thread-pool task, then fills the lookups and shows the
        /// full layout from the main thread. Work orders from an inspection or PM skip the fetch
        /// and get the layout at once. If a load is already in flight (GetDataTask set), neither
        /// branch runs.
        /// </summary>
        protected async void LoadLocationData()
        {
            if (WO.CommInspectionDetailSourceId == 0 && WO.PMDetailSourceId == 0 && GetDataTask == null)
            {
                // A new token source per load; OnDisappearing cancels it.
                DataTaskTokenSource = new CancellationTokenSource();
                var token = DataTaskTokenSource.Token;
                try
                {
                    GetDataTask = Task.Run(() => {
                        // Cancellation is checked between fetches, so a fetch already running
                        // completes before the load stops. The resulting
                        // OperationCanceledException is caught below and the page keeps its
                        // spinner.
                        token.ThrowIfCancellationRequested();
                        AllProperties = SetupDAL.GetProperties();

                        token.ThrowIfCancellationRequested();
                        AllBuildings = SetupDAL.GetBuildings();

                        token.ThrowIfCancellationRequested();
                        AllFloors = SetupDAL.GetFloors();

                        token.ThrowIfCancellationRequested();
                        AllUnits = SetupDAL.GetUnits();

                        token.ThrowIfCancellationRequested();
                        AllTenants = SetupDAL.GetTenants();

                        token.ThrowIfCancellationRequested();
                        // Unless PropertyLookup already has a selection, these three filters
                        // return empty lists because they require a property; Tenants gets the
                        // full list.
                        Buildings = GetBuildings();

                        Floors = GetFloors();

                        Units = GetUnits();

                        Tenants = AllTenants;

                        // Lookup items, selections and Content are UI state, so they are set
                        // through the main thread.
                        Device.BeginInvokeOnMainThread(() => {
                            PropertyLookup.Items = AllProperties;
                            BuildingLookup.Items = Buildings;
                            FloorLookup.Items = Floors;
                            UnitLookup.Items = Units;
                            TenantLookup.Items = Tenants;

                            // Existing IDs on a passed-in work order are re-selected; a zero or
                            // negative ID leaves that lookup as it is.
                            if (WO.PropertyId > 0)
                            {
                                SetId(PropertyLookup, WO.PropertyId);
                            }

                            if (WO.BuildingId > 0)
                            {
                                SetId(BuildingLookup, WO.BuildingId);
                            }

                            if (WO.FloorId > 0)
                            {
                                SetId(FloorLookup, WO.FloorId);
                            }

                            if (WO.UnitId > 0)
                            {
                                SetId(UnitLookup, WO.UnitId);
                            }

                            // Each lookup is enabled only when its list has entries, so lists left
                            // empty by the missing property selection start disabled.
                            SetPickersIsEnabled();

                            activityIndicator.IsRunning = false;

                            Content = new talrarelStackLayout
                            {
                                Padding = 0,
                                Margin = 0,
                                Spacing = 0,
                                Children =
                                {
                                    Header,
                                    BodyScroll,
                                    Footer
                                }
                            };
                        });
                    });
                    // Awaiting the task lets a cancellation exception thrown inside it surface in
                    // this catch.
                    await GetDataTask;
                }
                catch (OperationCanceledException)
                {

                }
                finally
                {
                    // Cleared in every outcome so a later call can start a new load.
                    GetDataTask = null;
                }
            }
            else if (GetDataTask == null)
            {
                // No location data is needed, so the spinner is stopped and the full layout is
                // shown immediately.
                activityIndicator.IsRunning = false;
                Content = new talrarelStackLayout
                {
                    Padding = 0,
                    Margin = 0,
                    Spacing = 0,
                    Children =
                    {
                        Header,
                        BodyScroll,
                        Footer
                    }
                };
            }
        }
        
        /// <summary>
        /// Cancelling stops the background load at its next checkpoint when the page leaves the
        /// screen; once the load has finished, it has no effect.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (DataTaskTokenSource != null)
            {
                DataTaskTokenSource.Cancel();
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// A null list counts as empty. Disabled lookups get the theme's DisabledText color as
        /// background, enabled ones white.
        /// </summary>
        void SetPickersIsEnabled()
        {
            PropertyLookup.IsEnabled = AllProperties != null && AllProperties.Count > 0;
            BuildingLookup.IsEnabled = Buildings != null && Buildings.Count > 0;
            FloorLookup.IsEnabled = Floors != null && Floors.Count > 0;
            UnitLookup.IsEnabled = Units != null && Units.Count > 0;
            TenantLookup.IsEnabled = Tenants != null && Tenants.Count > 0;

            PropertyLookup.BackgroundColor = PropertyLookup.IsEnabled ? Color.White : Color.FromHex(talrarelStyle.Variables.Colors.DisabledText);
            BuildingLookup.BackgroundColor = BuildingLookup.IsEnabled ? Color.White : Color.FromHex(talrarelStyle.Variables.Colors.DisabledText);
            FloorLookup.BackgroundColor = FloorLookup.IsEnabled ? Color.White : Color.FromHex(talrarelStyle.Variables.Colors.DisabledText);
            UnitLookup.BackgroundColor = UnitLookup.IsEnabled ? Color.White : Color.FromHex(talrarelStyle.Variables.Colors.DisabledText);
            TenantLookup.BackgroundColor = TenantLookup.IsEnabled ? Color.White : Color.FromHex(talrarelStyle.Variables.Colors.DisabledText);
        }

        /// <summary>
        /// Cascades a change in one location lookup to the others. Going down the hierarchy
        /// (property, building, floor, unit, tenant), it refilters the lower lists; choosing a unit
        /// or tenant fills in higher levels that are still empty. Selections are read with IdToSet
        /// and restored with SetId, and SetPickersIsEnabled runs at the end for every branch.
        /// </summary>
        void SetLookupLists(string changedType)
        {
            // A new property invalidates everything below it, so the lower lookups are set to ID 0
            // before their lists are rebuilt for the new property.
            if (changedType == "Property")
            {
                SetId(BuildingLookup, 0);
                SetId(FloorLookup, 0);
                SetId(UnitLookup, 0);
                SetId(TenantLookup, 0);

                Buildings = GetBuildings();
                BuildingLookup.Items = Buildings;

                Floors = GetFloors();
                FloorLookup.Items = Floors;

                Units = GetUnits();
                UnitLookup.Items = Units;

                Tenants = GetTenants();
                TenantLookup.Items = Tenants;
            }
            else if (changedType == "Building")
            {
                // Current selections are captured first, -1 meaning none, because replacing Items
                // may drop them. Example: floor 12 is selected and the building changes; Floors is
                // rebuilt for the new building and SetId asks FloorLookup to select 12 again. A
                // captured -1 is ignored by SetId.
                var floorId = IdToSet(FloorLookup);
                var unitId = IdToSet(UnitLookup);
                var tenantId = IdToSet(TenantLookup);
                
                Floors = GetFloors();
                FloorLookup.Items = Floors;

                Units = GetUnits();
                UnitLookup.Items = Units;
                
                Tenants = GetTenants();
                TenantLookup.Items = Tenants;

                SetId(FloorLookup, floorId);
                SetId(UnitLookup, unitId);
                SetId(TenantLookup, tenantId);
            }
            else if (changedType == "Floor")
            {
                // Same capture, rebuild and restore pattern as for a building, one level lower.
                var unitId = IdToSet(UnitLookup);
                var tenantId = IdToSet(TenantLookup);

                Units = GetUnits();
                UnitLookup.Items = Units;

                Tenants = GetTenants();
                TenantLookup.Items = Tenants;

                SetId(UnitLookup, unitId);
                SetId(TenantLookup, tenantId);
            }
            else if (changedType == "Unit")
            {
                // Works upward: the chosen unit supplies building and floor when those lookups are
                // still empty.
                var selectedUnit = UnitLookup.GetSelectedItems().FirstOrDefault() as Unit;

                if (IdToSet(BuildingLookup) < 0 && selectedUnit != null)
                {
                    Buildings = GetBuildings();
                    BuildingLookup.Items = Buildings;
                    SetId(BuildingLookup, selectedUnit.BuildingId);
                }
                
                if (IdToSet(FloorLookup) < 0 && selectedUnit != null)
                {
                    Floors = GetFloors();
                    FloorLookup.Items = Floors;
                    SetId(FloorLookup, selectedUnit.FloorId);
                }

                // Tenants are refiltered to those with a lease on the chosen unit that is current
                // today.
                Tenants = GetTenants();
                TenantLookup.Items = Tenants;

                // If no tenant is chosen, the first tenant of the refiltered list is picked.
                // Example: unit 40 has tenants 7 and 9 with current leases and no tenant is
                // selected, so tenantId goes from -1 to 7. With an empty list it stays -1 and
                // SetId does nothing.
                if (selectedUnit != null)
                {
                    var tenantId = IdToSet(TenantLookup);
                    if (tenantId < 0)
                    {
                        var tenant = Tenants.FirstOrDefault();
                        if (tenant != null)
                        {
                            tenantId = tenant.ID;
                        }
                    }
                    SetId(TenantLookup, tenantId);
                }
            }
            else if (changedType == "Tenant")
            {
                // Works upward from the tenant: the property comes from the tenant, and building,
                // floor and unit come from the lease that is current today.
                var selectedTenant = TenantLookup.GetSelectedItems().FirstOrDefault() as Tenant;

                if (selectedTenant != null)
                {
                    // A lease is current when today lies between its from and to dates; a null
                    // date leaves that side open. The first match is used.
                    var relevantLease = selectedTenant.LeaseInformation.Where(
                        l => 
                            (l.LeaseFromDate == null || l.LeaseFromDate <= DateTime.Now.Date) &&
                            (l.LeaseToDate == null || l.LeaseToDate >= DateTime.Now.Date)
                    ).FirstOrDefault();

                    // Tracks whether this branch set the property or the unit, either of which
                    // changes the tenant filter.
                    var unitHasBeenSet = false;
                    
                    // Only an empty property lookup is filled from the tenant; an existing choice
                    // is kept.
                    if (IdToSet(PropertyLookup) < 0) { SetId(PropertyLookup, selectedTenant.PropertyId); unitHasBeenSet = true; }

                    if (relevantLease != null)
                    {
                        var unit = AllUnits.Where(u => u.ID == relevantLease.UnitId).FirstOrDefault();
                        if (unit != null)
                        {
                            var floor = AllFloors.Where(f => f.ID == unit.FloorId).FirstOrDefault();
                            var building = AllBuildings.Where(b => b.ID == unit.BuildingId).FirstOrDefault();

                            // Building and floor are set from the lease's unit whether or not they
                            // were already chosen, each after its list is rebuilt.
                            if (building != null) 
                            {
                                Buildings = GetBuildings();
                                BuildingLookup.Items = Buildings;
                                SetId(BuildingLookup, building.ID); 
                            }

                            if (floor != null) 
                            {
                                Floors = GetFloors();
                                FloorLookup.Items = Floors;
                                SetId(FloorLookup, floor.ID); 
                            }

                            // The unit is filled in only when none is chosen.
                            if (IdToSet(UnitLookup) < 0) 
                            {
                                Units = GetUnits();
                                UnitLookup.Items = Units;
                                SetId(UnitLookup, unit.ID);
                                unitHasBeenSet = true;
                            } 
                        }
                    }

                    // The tenant list is refreshed only when this branch changed the property or
                    // the unit.
                    if (unitHasBeenSet)
                    {
                        Tenants = GetTenants();
                        TenantLookup.Items = Tenants;
                    }
                }
            }
            SetPickersIsEnabled();
        }

        /// <summary>
        /// Builds the user-defined fields section. Each selected UDF option gets a label, with a
        /// warning-colored asterisk when required, and either a text entry or a picker whose
        /// changes are written straight into WO.UserDefinedFields.
        /// </summary>
        talrarelFrame GetUDFFrame()
        {
            var sectionLabel = new Label { 
                Margin = new Thickness(16,0), 
                Text = Locale.genInfo, 
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), 
                FontSize = talrarelStyle.Variables.FontSizes.Large 
            };
            
            var sectionDivider = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.Gray
            };

            var sectionStack = new talrarelStackLayout { Orientation = StackOrientation.Vertical, Padding = new Thickness(16,0,16,16), Margin = 0 };

            // counter is the option's position in UDFOptions and advances for unselected options
            // too, so slot i in WO.UserDefinedFields matches option i, as IsValidToSave expects.
            // Example: options A (not selected), B and C give B slot 1 and C slot 2.
            var counter = 0;

            if (MobileDefaultOptions.UDFOptions != null)
            {
                foreach (var opt in MobileDefaultOptions.UDFOptions)
                {
                    if (opt.isSelected)
                    {
                        var lbl = new Label { Text = opt.UDFText, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };
                        var lblStack = new talrarelStackLayout { Orientation = StackOrientation.Horizontal };
                        lblStack.Children.Add(lbl);
                        if (opt.isRequired) { lblStack.Children.Add(new talrarelLabel { Text = "*", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning) }); }
                        var lblView = new talrarelStackLayout { Orientation = StackOrientation.Horizontal };
                        lblView.Children.Add(lblStack);

                        sectionStack.Children.Add(lblStack);
                        sectionStack.Children.Add(lblView);

                        // Copied into a per-iteration local so each handler keeps its own slot;
                        // the handlers run later, after counter has moved on.
                        int i = counter;
                        if (opt.isTextBox)
                        {
                            // Text UDF values are limited to 30 characters.
                            var udf = new FMEntry
                            { 
                                Margin = 0,
                                Padding = 0,
                                MaxLength = 30,
                                FontSize = 18
                            };
                            udf.ValueChanged += (object sender, TALRAREL.Mobile.Controls.ValueChangedEventArgs e) =>
                            {
                                WO.UserDefinedFields[i] = e.NewValue;
                            };

                            sectionStack.Children.Add(udf);
                        }
                        else // ListItem
                        {
                            var udf = new Picker { 
                                ItemsSource = opt.UDFListItems
                            };
                            udf.SelectedIndexChanged += (object sender, EventArgs e) => 
                            {
                                // The picker's chosen string is stored as the UDF value.
                                WO.UserDefinedFields[i] = (string)(sender as Picker).SelectedItem;
                            };
                            // On iOS the selection event fires when the user finishes with the
                            // picker rather than while scrolling through items.
                            udf.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);

                            sectionStack.Children.Add(udf);
                        }
                    }
                    counter++;
                }
            }
            var sectionLabelStack = new talrarelStackLayout { Orientation = StackOrientation.Vertical, Margin = 0, Padding = new Thickness(0, 16, 0, 0) };
            sectionLabelStack.Children.Add(sectionLabel);
            sectionLabelStack.Children.Add(sectionDivider);
            
            var frame = new talrarelFrame 
                { 
                    Content =  new talrarelStackLayout 
                    { 
                        Orientation = StackOrientation.Vertical, 
                        Margin = 0, 
                        Padding = 0,
                        Children = {
                            sectionLabelStack,
                            sectionStack
                        }
                    },
                    BackgroundColor = Color.White,
                    Margin = 0,
                    BorderThickness = 1,
                    BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
                };

            
            return frame;
        }

        /// <summary>
        /// Builds the location section and creates the five lookups. Empty lists are set first so
        /// the filters and SetPickersIsEnabled see non-null lists before LoadLocationData replaces
        /// them. Each lookup's action, unless cancelled, runs SetLookupLists with that lookup's
        /// level.
        /// </summary>
        talrarelFrame GetLocationFrame()
        {
            AllProperties = new List<Property>();
            AllBuildings = new List<Building>();
            AllFloors = new List<Floor>();
            AllUnits = new List<Unit>();
            AllTenants = new List<Tenant>();
            Buildings = AllBuildings;
            Floors = AllFloors;
            Units = AllUnits;
            Tenants = AllTenants;

            var propLabel = new Label { Text = Locale.prop, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };
            var propReq = new talrarelStackLayout { Orientation = StackOrientation.Horizontal };
            propReq.Children.Add(propLabel);
            // Property is the only location field marked required, matching the property check in
            // IsValidToSave.
            propReq.Children.Add(new talrarelLabel { Text = "*", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning) });


            var buildingLabel = new Label { Text = Locale.building, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };
            var floorLabel = new Label { Text = Locale.floor, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };
            var unitLabel = new Label { Text = Locale.unit, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };
            var tenantLabel = new Label { Text = Locale.lease, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };

            PropertyLookup = new LookupControl(false, true) { 
                Placeholder = Locale.select_prop
            };

            BuildingLookup = new LookupControl(false, true) { 
                Placeholder = Locale.select_building
            };

            FloorLookup = new LookupControl(false, true) { 
                Placeholder = Locale.select_floor
            };

            UnitLookup = new LookupControl(false, true) { 
                Placeholder = Locale.select_unit
            };

            TenantLookup = new LookupControl(false, true) { 
                Placeholder = Locale.select_lease
            };

            // A cancelled lookup leaves lists and selections untouched.
            PropertyLookup.OnLookupAction += (object sender, LookupEventArgs e) => {
                if (!e.DidCancel)
                {
                    SetLookupLists("Property");
                }
            };

            BuildingLookup.OnLookupAction += (object sender, LookupEventArgs e) => {
                if (!e.DidCancel)
                {
                    SetLookupLists("Building");
                }
            };

            FloorLookup.OnLookupAction += (object sender, LookupEventArgs e) => {
                if (!e.DidCancel)
                {
                    SetLookupLists("Floor");
                }
            };

            UnitLookup.OnLookupAction += (object sender, LookupEventArgs e) => {
                if (!e.DidCancel)
                {
                    SetLookupLists("Unit");
                }
            };

            TenantLookup.OnLookupAction += (object sender, LookupEventArgs e) => {
                if (!e.DidCancel)
                {
                    SetLookupLists("Tenant");
                }
            };

            var stack = new talrarelStackLayout { Orientation = StackOrientation.Vertical, Padding = 0, Margin = 0, Spacing = 6 };
            stack.Children.Add(propReq);
            stack.Children.Add(PropertyLookup);
            stack.Children.Add(buildingLabel);
            stack.Children.Add(BuildingLookup);
            stack.Children.Add(floorLabel);
            stack.Children.Add(FloorLookup);
            stack.Children.Add(unitLabel);
            stack.Children.Add(UnitLookup);
            stack.Children.Add(tenantLabel);
            stack.Children.Add(TenantLookup);

            var frame = new talrarelFrame
                {
                    Content = stack,
                    BackgroundColor = Color.White,
                    Padding = 16,
                    Margin = 0,
                    BorderThickness = 1,
                    BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
                };

            return frame;
        }

        /// <summary>
        /// Builds the caller contact section. Its entries are bound by property name to WO through
        /// the body's binding context, so values flow into CallerName, CallerPhone and CallerEmail
        /// without handlers.
        /// </summary>
        talrarelFrame GetContactFrame()
        {
            var nameLabel = new Label { Text = Locale.name, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };
            var fullNameInput = new FMEntry
                {
                    Margin = 0,
                    Padding = 0,
                    Placeholder = Locale.name,
                    MaxLength = 200,
                    FontSize = 18
                };
            fullNameInput.SetBinding(talrarelEntry.TextProperty, "CallerName");

            var phoneLabel = new Label { Text = Locale.phone, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };
            // Phone input is limited to 20 characters, the same upper bound SaveBtnClicked checks.
            var phoneInput = new FMEntry
                {
                    Margin = 0,
                    Padding = 0,
                    Placeholder = Locale.phone,
                    MaxLength = 20,
                    FontSize = 18,
                    InputType = talrarelEntry.talrarelInputType.Telephone
                };
            phoneInput.SetBinding(talrarelEntry.TextProperty, "CallerPhone");

            var emailLabel = new Label { Text = Locale.email, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };
            var emailInput = new FMEntry
                {
                    Margin = 0,
                    Padding = 0,
                    Placeholder = Locale.email,
                    MaxLength = 80,
                    FontSize = 18,
                    InputType = talrarelEntry.talrarelInputType.Email
                };
            emailInput.SetBinding(talrarelEntry.TextProperty, "CallerEmail");

            var stack = new StackLayout { Orientation = StackOrientation.Vertical, Padding = new Thickness(16,0,16,16) };
            stack.Children.Add(nameLabel);
            stack.Children.Add(fullNameInput);
            stack.Children.Add(phoneLabel);
            stack.Children.Add(phoneInput);
            stack.Children.Add(emailLabel);
            stack.Children.Add(emailInput);

            var sectionLabel = new Label { 
                Margin = new Thickness(16,0), 
                Text = Locale.contact, 
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), 
                FontSize = talrarelStyle.Variables.FontSizes.Large 
            };
            
            var sectionDivider = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.Gray
            };
            
            var sectionLabelStack = new StackLayout { Orientation = StackOrientation.Vertical, Margin = 0, Padding = new Thickness(0, 16, 0, 0) };
            sectionLabelStack.Children.Add(sectionLabel);
            sectionLabelStack.Children.Add(sectionDivider);

            var contactStackLayout = new StackLayout();
            contactStackLayout.Children.Add(sectionLabelStack);
            contactStackLayout.Children.Add(stack);
            
            var frame = new talrarelFrame 
            { 
                Content =  contactStackLayout,
                BackgroundColor = Color.White,
                Margin = 0,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
            };
            
            return frame;
        }

        /// <summary>
        /// Builds the details section: priority, category and subcategory lookups, bound
        /// description and notes fields, and the two switches. The asterisks follow
        /// WorkOrderValidationOptions, which IsValidToSave reads again when saving.
        /// </summary>
        talrarelFrame GetDetailFrame()
        {
            WorkOrderValidationOptions validationOptions = SetupDAL.GetWorkOrderValidationOptions();
            // Uses the backing field, which the SetupDAL property call on the line above has
            // already created.
            var categories = setupDAL.GetCategories();
            Subcategories = new List<Subcategory>();
            
            // Shown only when WO already has a priority; the priority handler later toggles it and
            // sets its color.
            PriorityIcon = new Label
            {
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                FontSize = 14,
                Text = "\uf06a", // exclamation-circle
                IsVisible = !string.IsNullOrWhiteSpace(WO.Priority)
            };

            var priorityLabel = new Label { Text = Locale.priority, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };
            var priorityReq = new talrarelStackLayout { Orientation = StackOrientation.Horizontal };
            priorityReq.Children.Add(PriorityIcon);
            priorityReq.Children.Add(priorityLabel);
            if (validationOptions.PriorityRequired) { priorityReq.Children.Add(new talrarelLabel { Text = "*", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning), VerticalTextAlignment = TextAlignment.Start }); }
            
            var catLabel = new Label { Text = Locale.category, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };
            var catReq = new talrarelStackLayout { Orientation = StackOrientation.Horizontal };
            catReq.Children.Add(catLabel);
            if (validationOptions.CategoryRequired) { catReq.Children.Add(new talrarelLabel { Text = "*", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning), VerticalTextAlignment = TextAlignment.Start }); }

            var subLabel = new Label { Text = Locale.subcategory, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };
            var subReq = new talrarelStackLayout { Orientation = StackOrientation.Horizontal };
            subReq.Children.Add(subLabel);
            if (validationOptions.SubcategoryRequired) { subReq.Children.Add(new talrarelLabel { Text = "*", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning), VerticalTextAlignment = TextAlignment.Start }); }
            
            var briefDescLabel = new Label { Text = Locale.briefDesc, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };
            var briefDescReq = new talrarelStackLayout { Orientation = StackOrientation.Horizontal };
            briefDescReq.Children.Add(briefDescLabel);
            if (validationOptions.BriefDescriptionRequired) { briefDescReq.Children.Add(new talrarelLabel { Text = "*", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning), VerticalTextAlignment = TextAlignment.Start }); }
            
            var probDescLabel = new Label { Text = Locale.problemDesc, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };
            var probDescReq = new talrarelStackLayout { Orientation = StackOrientation.Horizontal };
            probDescReq.Children.Add(probDescLabel);
            if (validationOptions.ProblemDescriptionRequired) { probDescReq.Children.Add(new talrarelLabel { Text = "*", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning), VerticalTextAlignment = TextAlignment.Start }); }
            
            var aNotesLabel = new Label { Text = Locale.aNotes, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };
            var aNotesReq = new talrarelStackLayout { Orientation = StackOrientation.Horizontal };
            aNotesReq.Children.Add(aNotesLabel);
            if (validationOptions.AccessNotesRequired) { aNotesReq.Children.Add(new talrarelLabel { Text = "*", TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Warning), VerticalTextAlignment = TextAlignment.Start }); }

            var tenantResponsibleLabel = new Label { Text = Locale.tenantResp, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };
            var okToEnterLabel = new Label { Text = Locale.okToEnter, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), FontSize = talrarelStyle.Variables.FontSizes.Small };

            PriorityLookup = new LookupControl(false, true) { 
                Placeholder = Locale.select_priority,
                Items = SetupDAL.GetPriorities()
            };

            CategoryLookup = new LookupControl(false, true) { 
                Placeholder = Locale.select_category,
                Items = categories
            };

            SubcategoryLookup = new LookupControl(false, true) { 
                Placeholder = Locale.select_subcategory,
                Items = Subcategories
            };

            // A chosen priority stores its Value in WO.Priority and colors the icon through
            // FMColorMap; clearing it empties WO.Priority and hides the icon.
            PriorityLookup.OnLookupAction += (object sender, LookupEventArgs e) => {
                if (!e.DidCancel)
                {
                    Priority selectedPriority = PriorityLookup.GetSelectedItems().FirstOrDefault() as Priority;
                    if (selectedPriority != null)
                    {
                        WO.Priority = selectedPriority.Value;
                        PriorityIcon.IsVisible = true;
                        PriorityIcon.TextColor = FMColorMap.GetPriorityColor(selectedPriority.Color);
                    }
                    else
                    {
                        WO.Priority = "";
                        PriorityIcon.IsVisible = false;
                    }
                }
            };

            // Stores the category value, or an empty string when cleared, and rebuilds the
            // subcategory choices from the category's string list. WO.Subcategory is not changed
            // here.
            CategoryLookup.OnLookupAction += (object sender, LookupEventArgs e) => {
                if (!e.DidCancel)
                {
                    Category selectedCategory = CategoryLookup.GetSelectedItems().FirstOrDefault() as Category;
                    WO.Category = selectedCategory == null ? "" : selectedCategory.Value;
                    
                    Subcategories = new List<Subcategory>();
                    if (selectedCategory != null)
                    {
                        foreach (string sub in selectedCategory.Subcategories)
                        {
                            Subcategories.Add(new Subcategory{Value = sub});
                        }
                    }
                    SubcategoryLookup.Items = Subcategories;
                }
            };

            SubcategoryLookup.OnLookupAction += (object sender, LookupEventArgs e) => {
                if (!e.DidCancel)
                {
                    Subcategory selectedSub = SubcategoryLookup.GetSelectedItems().FirstOrDefault() as Subcategory;
                    WO.Subcategory = selectedSub == null ? "" : selectedSub.Value;
                }
            };

            // For a work order that already has a category, the subcategory entries are rebuilt
            // from it; a category not found in the list gives an empty list.
            if (!string.IsNullOrWhiteSpace(WO.Category))
            {
                var cat = categories.Where(c => WO.Category.Equals(c.Value)).FirstOrDefault();
                
                List<string>subs = cat == null ? new List<string>() : cat.Subcategories;
                Subcategories = new List<Subcategory>();
                foreach (string sub in subs)
                {
                    Subcategories.Add(new Subcategory{ Value = sub});
                }
            }

            if (!string.IsNullOrWhiteSpace(WO.Subcategory)) 
            {
                WO.Subcategory = Subcategories.Where(s => WO.Subcategory.Equals(s.Value)).Select(s => s.Value).FirstOrDefault() ?? WO.Subcategory; 
            }

            // Brief description allows 35 characters, the same limit SaveBtnClicked enforces.
            var briefDescInput = new FMEntry
                {
                    Margin = 0,
                    Padding = 0,
                    Placeholder = Locale.briefDesc,
                    MaxLength = 35,
                    FontSize = 18
                };
            briefDescInput.SetBinding(talrarelEntry.TextProperty, "BriefDescription");
            
            var probDescInput = new talrarelEditor {
                Margin = 0,
                Padding = 0,
                FontSize = TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.FontSizes.Small,
                AutoSize = true
            };
            probDescInput.SetBinding(talrarelEditor.TextProperty, "ProblemDescription");
            
            var aNotesInput = new talrarelEditor {
                Margin = 0,
                Padding = 0,
                FontSize = TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.FontSizes.Small,
                AutoSize = true
            };
            aNotesInput.SetBinding(talrarelEditor.TextProperty, "AccessNotes");

            // Switch values are not bound; SaveBtnClicked copies them into WO. Tenant responsible
            // starts off, and OK to enter starts from the work order defaults.
            TenantResponsibleSwitch = new Switch {
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            OkToEnterSwitch = new Switch {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsToggled = WODefaultOptions.SetOkToEnter
            };

            var sectionViewLabel = new Label { 
                Margin = new Thickness(16,0), 
                Text = Locale.details, 
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText), 
                FontSize = talrarelStyle.Variables.FontSizes.Large 
            };
            
            var sectionViewDivider = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.Gray
            };
            
            var sectionLabelViewStack = new StackLayout { Orientation = StackOrientation.Vertical, Margin = 0, Padding = new Thickness(0, 16, 0, 0) };
            sectionLabelViewStack.Children.Add(sectionViewLabel);
            sectionLabelViewStack.Children.Add(sectionViewDivider);

            var stack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(16,0,16,16),
                    Children =
                    {
                        priorityReq,
                        PriorityLookup,
                        catReq,
                        CategoryLookup,
                        subReq,
                        SubcategoryLookup,
                        briefDescReq,
                        briefDescInput,
                        probDescReq,
                        probDescInput,
                        aNotesReq,
                        aNotesInput,
                        tenantResponsibleLabel,
                        TenantResponsibleSwitch,
                        okToEnterLabel,
                        OkToEnterSwitch
                    }
                };

            var frame = new talrarelFrame
                {
                    Content = new StackLayout
                    {
                        Children = { sectionLabelViewStack, stack }
                    },
                    BackgroundColor = Color.White,
                    Margin = 0,
                    BorderThickness = 1,
                    BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
                };

            return frame;
        }

        /// <summary>
        /// Built only with the FM_ASSIGNTOME permission. If the switch is on at save time,
        /// SaveBtnClicked adds a labor entry for the current employee.
        /// </summary>
        talrarelFrame GetAssignToMeFrame()
        {
            AssignToMeSwitch = new Switch {VerticalOptions = LayoutOptions.Center};
            var label = new Label {VerticalOptions = LayoutOptions.Center, Text = Locale.assignToMe};

            var stack = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { AssignToMeSwitch, label}};

            var style = new StackLayout {
                    Orientation = StackOrientation.Vertical, 
                    Children =
                    {
                        stack
                    }
                };

            var frame = new talrarelFrame
                {
                    Content = style,
                    BackgroundColor = Color.White,
                    Padding = 16,
                    Margin = 0,
                    BorderThickness = 1,
                    BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
                };

            return frame;
        }

        /// <summary>
        /// Returns false at the first missing required value. Property must be chosen whenever the
        /// location section exists; other fields are required only as WorkOrderValidationOptions
        /// say. WO text fields fail only when null or empty, while UDF values also fail when they
        /// hold only whitespace. Example: UDFOptions[2] is required and WO.UserDefinedFields[2]
        /// holds two spaces, so the result is false.
        /// </summary>
        bool IsValidToSave()
        {
            if (PropertyLookup != null && PropertyLookup.GetSelectedItems().FirstOrDefault() == null) { return false; }

            WorkOrderValidationOptions woValOpts = SetupDAL.GetWorkOrderValidationOptions();
            if (woValOpts.CategoryRequired && String.IsNullOrEmpty(WO.Category)) { return false; }
            if (woValOpts.SubcategoryRequired && String.IsNullOrEmpty(WO.Subcategory)) { return false; }
            if (woValOpts.BriefDescriptionRequired && String.IsNullOrEmpty(WO.BriefDescription)) { return false; }
            if (woValOpts.PriorityRequired && String.IsNullOrEmpty(WO.Priority)) { return false; }
            if (woValOpts.AccessNotesRequired && String.IsNullOrEmpty(WO.AccessNotes)) { return false; }
            if (woValOpts.ProblemDescriptionRequired && String.IsNullOrEmpty(WO.ProblemDescription)) { return false; }
            
            // Index i walks UDFOptions and WO.UserDefinedFields together, matching the slot
            // assignment in GetUDFFrame.
            for (int i = 0; i < MobileDefaultOptions.UDFOptions.Count; i++)
            {
                if (MobileDefaultOptions.UDFOptions[i].isRequired == true && String.IsNullOrWhiteSpace(WO.UserDefinedFields[i]))
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Validates, copies the lookup and switch state into WO, saves it and, on success,
        /// replaces this page with the saved work order's page. Each failed check shows an alert
        /// and returns before anything is written to WO.
        /// </summary>
        async void SaveBtnClicked(object sender, System.EventArgs e)
        {

            if (!IsValidToSave())
            {
                await DisplayAlert(Locale.err_err, Locale.err_rsn_checkReqFields, Locale.ok);
                return;
            }

            // Descriptions longer than 35 characters are rejected with their own message.
            if (!String.IsNullOrEmpty(WO.BriefDescription))
            {
                if (WO.BriefDescription.Length > 35)
                {
                    await DisplayAlert(Locale.err_err, Locale.err_rsn_briefDescLen, Locale.ok);
                    return;
                }
            }

            // An empty email is allowed; a non-empty one must pass Util.IsEmailValid.
            if (!String.IsNullOrEmpty(WO.CallerEmail))
            {
                if (!Util.IsEmailValid(WO.CallerEmail))
                {
                    await DisplayAlert(Locale.err_err, Locale.err_invalidemail, Locale.ok);
                    return;
                }
            }

            if (!String.IsNullOrEmpty(WO.CallerPhone))
            {
                // A phone fails when a plus sign appears after the first character, when it has 6
                // characters or fewer or more than 20, or when Util.IsPhoneValid rejects it.
                // Example: +15551234 passes the first three tests, while 555+1234 fails because
                // IndexOf returns 3.
                if (WO.CallerPhone.IndexOf('+') > 0 || WO.CallerPhone.Length <= 6 || WO.CallerPhone.Length > 20 || !Util.IsPhoneValid(WO.CallerPhone))
                {
                    await DisplayAlert(Locale.err_err, Locale.err_invalidphone, Locale.ok);
                    return;
                }
            }

            // This platform dialog is separate from the page's activityIndicator field, which the
            // local name hides here.
            IActivityIndicatorDialog activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
            try
            {
                activityIndicator.ShowActivityIndicatorDialog(Locale.load_save);

                // Each lookup's selection overwrites the matching ID and code on WO; a null lookup
                // or an empty selection leaves WO's values as they were.
                if (PropertyLookup != null)
                {
                    var prop = PropertyLookup.GetSelectedItems().FirstOrDefault() as Property;

                    if (prop != null)
                    {
                        WO.PropertyId = prop.ID;
                        WO.PropertyCode = prop.Code;
                        WO.PropertyName = prop.Name;
                    }
                }

                if (BuildingLookup != null)
                {
                    var building = BuildingLookup.GetSelectedItems().FirstOrDefault() as Building;

                    if (building != null)
                    {
                        WO.BuildingCode = building.Code;
                        WO.BuildingId = building.ID;
                    }
                }
                
                if (FloorLookup != null)
                {
                    var floor = FloorLookup.GetSelectedItems().FirstOrDefault() as Floor;

                    if (floor != null)
                    {
                        WO.FloorCode = floor.Code;
                        WO.FloorId = floor.ID;
                    }
                }
                
                if (UnitLookup != null)
                {
                    var unit = UnitLookup.GetSelectedItems().FirstOrDefault() as Unit;

                    if (unit != null)
                    {
                        WO.UnitCode = unit.Code;
                        WO.UnitId = unit.ID;
                    }
                }
                
                if (TenantLookup != null)
                {
                    var tenant = TenantLookup.GetSelectedItems().FirstOrDefault() as Tenant;
                    if (tenant != null)
                    {
                        WO.TenantId = tenant.ID;
                        // The tenant's LastName is stored as TenantName.
                        WO.TenantName = tenant.LastName;

                        // A lease current today overrides the unit chosen above with the lease's
                        // unit and that unit's code from AllUnits.
                        var relevantLease = tenant.LeaseInformation.Where(
                            l => 
                                (l.LeaseToDate == null || l.LeaseToDate >= DateTime.Now.Date) &&
                                (l.LeaseFromDate == null || l.LeaseFromDate <= DateTime.Now.Date)
                        ).FirstOrDefault();

                        if (relevantLease != null)
                        {
                            WO.UnitId = relevantLease.UnitId;
                            WO.UnitCode = AllUnits.Where(u => u.Id == relevantLease.UnitId).First().Code;
                        }
                    }
                }

                // Adds a labor line for the logged-in employee starting now, and moves the status
                // to Scheduled unless the defaults disable that.
                if (AssignToMeSwitch != null && AssignToMeSwitch.IsToggled)
                {
                    if (WO.Labors == null)
                    {
                        WO.Labors = new List<Labor>();
                    }

                    // The labor ID comes from WODAL's generator, and WorkOrderId ties the labor to
                    // this work order's ID.
                    Labor labor = new Labor
                    {
                        ID = WODAL.GetNewLaborID(),
                        WorkOrderId = WO.ID,
                        EmployeeId = FMSession.Employee.ID,
                        EmployeeName = FMSession.Employee.FullName,
                        ScheduledStartDateTime = DateTime.Now
                    };

                    WO.Labors.Add(labor);

                    if (!WODefaultOptions.DisableStatusAutoChangeToScheduled)
                    {
                        WO.Status = STATUS_SCHEDULED;
                    }
                }

                // Both switches are read directly; they exist because GetDetailFrame is always
                // built.
                WO.TenantResponsible = TenantResponsibleSwitch.IsToggled;
                WO.OKToEnter = OkToEnterSwitch.IsToggled;

                // An origin is filled in only when WO has none.
                if (WO.WOOriginCode == null || WO.WOOriginCode.Length <= 0)
                {
                    WO.WOOriginCode = "XW";
                    WO.WOOriginDesc = "Mobile FM";
                }

                // Requester, call date and a new GUID are set on every save attempt.
                WO.RequestedBy = FMSession.UserEmail;
                WO.CallDate = DateTime.Now;
                WO.GUID = Guid.NewGuid().ToString();

                DALResponse<WorkOrder> response = await WODAL.SaveWorkOrder(WO, true, (WO.CommInspectionDetailSourceId > 0 || WO.PMDetailSourceId > 0 || WO.CommInspectionDetailSourceId == 0 && WO.PMDetailSourceId == 0));

                // The dialog is hidden before any result alert is shown.
                activityIndicator.HideActivityIndicatorDialog();

                // An expired session sends the user back to the root page instead of reporting an
                // error.
                if (response.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }

                // A null item means the save returned no work order; the page stays open so the
                // user can try again.
                if (response.Item == null)
                {
                    await DisplayAlert(Locale.err_err, Locale.err_save, Locale.ok);
                    return;
                }

                await DisplayAlert(Locale.saved, "", Locale.ok);

                // Listeners receive the saved work order's ID.
                var eventArgs = new WOCreatedEventArgs();
                eventArgs.woId = response.Item.ID;
                WOCreated?.Invoke(this, eventArgs);

                // Inserting the work order page below this one and then popping leaves it on top,
                // so back navigation does not return to this form.
                Navigation.InsertPageBefore(new WOPage(eventArgs.woId, false), this);
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // Any exception in the save path hides the dialog and shows its message.
                activityIndicator.HideActivityIndicatorDialog();
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
        }

        /// <summary>
        /// Returns the ID of the first selected item, or -1 when nothing is selected or the
        /// selection list is null; -1 pairs with SetId, which ignores negative IDs.
        /// </summary>
        long IdToSet(LookupControl lookup)
        {
            List<IFMLookup> selected = lookup.GetSelectedItems();
            IFMLookup item = selected == null ? null : selected.FirstOrDefault();
            if (item != null) { return item.Id;}
            else { return -1; }
        }

        /// <summary>
        /// Negative IDs are ignored, so a captured no-selection never changes the lookup; zero and
        /// positive IDs are passed on as a single-item selection.
        /// </summary>
        void SetId(LookupControl lookup, long id)
        {
            if (id >= 0)
            {
                lookup.SetSelectedItems(new List<long>{id});
            }
        }

        /// <summary>
        /// Raised after a successful save, before this page is replaced.
        /// </summary>
        public event EventHandler<WOCreatedEventArgs> WOCreated;

        /// <summary>
        /// Buildings of the selected property; with no property chosen the result is empty.
        /// </summary>
        List<Building> GetBuildings() 
        {
            Property selectedProperty = PropertyLookup.GetSelectedItems().FirstOrDefault() as Property;
            
            return AllBuildings.Where(b => selectedProperty != null && b.PropertyId == selectedProperty.ID).ToList();
        }

        /// <summary>
        /// A property is required, and a chosen building narrows further. Example: property 3 with
        /// no building gives every floor of property 3; choosing building 8 keeps only floors with
        /// BuildingId 8.
        /// </summary>
        List<Floor> GetFloors()
        {
            Property selectedProperty = PropertyLookup.GetSelectedItems().FirstOrDefault() as Property;
            Building selectedBuilding = BuildingLookup.GetSelectedItems().FirstOrDefault() as Building;
            
            return AllFloors.Where(f => 
                (selectedProperty != null && f.PropertyId == selectedProperty.ID) &&
                (selectedBuilding == null || f.BuildingId == selectedBuilding.ID)
            ).ToList();
        }

        /// <summary>
        /// Property is required; building and floor each narrow the list only when chosen.
        /// </summary>
        List<Unit> GetUnits()
        {
            Property selectedProperty = PropertyLookup.GetSelectedItems().FirstOrDefault() as Property;
            Building selectedBuilding = BuildingLookup.GetSelectedItems().FirstOrDefault() as Building;
            Floor selectedFloor = FloorLookup.GetSelectedItems().FirstOrDefault() as Floor;
            
            return AllUnits.Where(u => 
                (selectedProperty != null && u.PropertyId == selectedProperty.ID) &&
                (selectedBuilding == null || u.BuildingId == selectedBuilding.ID) &&
                (selectedFloor == null || u.FloorId == selectedFloor.ID)
            ).ToList();
        }

        /// <summary>
        /// Unlike the other filters, no property means no property restriction. A chosen unit keeps
        /// only tenants with at least one lease on that unit that is current today. Example: with
        /// unit 40 chosen, a tenant whose only lease on 40 ended yesterday is dropped.
        /// </summary>
        List<Tenant> GetTenants()
        {
            Property selectedProperty = PropertyLookup.GetSelectedItems().FirstOrDefault() as Property;
            Unit selectedUnit = UnitLookup.GetSelectedItems().FirstOrDefault() as Unit;
            
            return AllTenants.Where(t => 
                (selectedProperty == null || t.PropertyId == selectedProperty.ID) &&
                (selectedUnit == null || t.LeaseInformation.Where(
                        l => 
                            (l.UnitId == selectedUnit.ID) &&
                            (l.LeaseToDate == null || l.LeaseToDate >= DateTime.Now.Date) &&
                            (l.LeaseFromDate == null || l.LeaseFromDate <= DateTime.Now.Date)
                    ).Count() > 0)
            ).ToList();
        }
    }
}
