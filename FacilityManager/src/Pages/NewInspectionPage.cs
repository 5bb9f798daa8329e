/*
 * Lets the user create inspection records by choosing a property, then an inspection template,
 * then switching on the inspection instances the server offers for that pair. Choosing a property
 * loads the template choices for it. Choosing a template fetches the template details and the
 * instances, then builds one frame per instance with a selection switch and, when the template
 * asks for it, linked unit and tenant lookups. Shared state lives in fields: the list of
 * switched-on inspections, and dictionaries that map each generated control's Id to its inspection
 * and to its partner lookup. Every property or template change clears that state and the generated
 * frames before rebuilding. Save posts the selected inspections, optionally assigned to the
 * signed-in employee, and closes the page on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using FacilityManager.Utils;
using FacilityManager.Models;
using FacilityManager.Controls;
using FacilityManager.Interfaces;
using FacilityManager.DAL;
using TALRAREL.Mobile.Views;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using FacilityManager.WebAPI;


namespace FacilityManager.Pages
{
    /// <summary>
    /// Page with fixed property, template and assign-to-me inputs at the top, a scrollable list of
    /// generated instance frames beneath them, and a Cancel/Save footer.
    /// </summary>
    public class NewInspectionPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Backing field for InspDAL, left null until first read.
        /// </summary>
        private InspectionDAL inspDal;
        /// <summary>
        /// Creates one InspectionDAL on first read and returns that same instance afterwards;
        /// SaveBtnClicked posts through it.
        /// </summary>
        private InspectionDAL InspDAL
        {
            get
            {
                if (inspDal == null)
                {
                    inspDal = new InspectionDAL();
                }

                return inspDal;
            }
        }

        /// <summary>
        /// Backing field for AutocompleteDAL, left null until first read.
        /// </summary>
        private AutocompleteDAL _autocompleteDAL;
        /// <summary>
        /// Creates one AutocompleteDAL on first read and reuses it; PullAutocompleteTemplateData
        /// reads template choices through it.
        /// </summary>
        private AutocompleteDAL AutocompleteDAL
        {
            get
            {
                if (_autocompleteDAL == null)
                {
                    _autocompleteDAL = new AutocompleteDAL();
                }

                return _autocompleteDAL;
            }
        }

        /// <summary>
        /// Backing field for Setup, left null until first read.
        /// </summary>
        private SetupDAL setup;
        /// <summary>
        /// Creates one SetupDAL on first read and reuses it; BuildInstanceFrame and the unit and
        /// tenant handlers read units and tenants through it.
        /// </summary>
        private SetupDAL Setup
        {
            get
            {
                if (setup == null)
                {
                    setup = new SetupDAL();
                }

                return setup;
            }
        }

        /// <summary>
        /// Cached style sheet, copied from Theme on first read.
        /// </summary>
        private talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// Supplies the hex colour strings used for the buttons, the footer frame and each instance
        /// frame.
        /// </summary>
        private talrarelMobileStyleSheet talrarelStyle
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

        /// <summary>
        /// Template choices for the currently selected property; PullAutocompleteTemplateData fills
        /// it and HandlePropertyChanged binds it to TemplatePicker.
        /// </summary>
        private List<ScriptedReportAutoCompleteResult> AutocompleteTemplateData;
        /// <summary>
        /// Inspections whose switch is on, which is exactly what Save posts; replaced by an empty
        /// list on every property or template change.
        /// </summary>
        private List<Inspection> InspectionsList;

        /// <summary>
        /// Pairs each frame's unit lookup and tenant lookup in both directions, keyed by control Id
        /// string, so either handler can reach its partner.
        /// </summary>
        private Dictionary<string, LookupControl> elementIdToLookupDictionary;
        /// <summary>
        /// Maps the Id string of each frame's switch, and of its unit and tenant lookups when
        /// present, to the Inspection that frame represents.
        /// </summary>
        private Dictionary<string, Inspection> elementIdToInspectionDictionary;
        /// <summary>
        /// Copied from the fetched template before frames are built; BuildInstanceFrame reads it to
        /// decide whether to add unit and tenant lookups.
        /// </summary>
        private bool TenantUnitOnCreation = false;

        private LookupControl PropertyLookup;
        private Picker TemplatePicker;
        private Switch AssignToMeSwitch;
        private talrarelStackLayout ContentStack;
        private talrarelButton SaveButton;
        private talrarelButton CancelButton;

        /// <summary>
        /// Builds the whole layout first and loads the property list last; the property and
        /// template inputs start disabled until their data is in place.
        /// </summary>
        public NewInspectionPage()
        {
            //Page Title
            Title = LocalizationResources.Locale.addInspection;

            //Initialize controls
            PropertyLookup = new LookupControl()
            {
                IsEnabled = false, //disable until page data is loaded
                Placeholder = LocalizationResources.Locale.select_prop,
                Margin = 0,
                Padding = 0
            };
            // A completed property lookup starts the rest of the flow through
            // HandlePropertyChanged.
            PropertyLookup.OnLookupAction += PropertyLookup_OnLookupAction;

            TemplatePicker = new Picker()
            {
                IsEnabled = false, //disable until page data is loaded
                Title = LocalizationResources.Locale.select_inspTemp,
                ItemDisplayBinding = new Binding("label")
            };
            // Picking a template clears the instance list and fetches new instances from the
            // server.
            TemplatePicker.SelectedIndexChanged += HandleTemplateChanged;
            // On iOS, WhenFinished commits the picker's selection only when the user finishes
            // picking, so the template handler does not run a fetch for every wheel position
            // passed while scrolling.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(TemplatePicker.On<Xamarin.Forms.PlatformConfiguration.iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);

            AssignToMeSwitch = new Switch()
            {
                IsToggled = false,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            //Content Container
            ContentStack = new talrarelStackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                BackgroundColor = Color.White
            };

            //Control Container
            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = ContentStack
            };

            // Header inputs stacked above the scroll view; generated instance frames go into
            // ContentStack inside that scroll view.
            var inspectionControlsStackLayout = new talrarelStackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Padding = 16,
                Spacing = 10,
                BackgroundColor = Color.White,
                Children =
                {
                    new talrarelStackLayout()
                    {
                        // Caption label sits above the property lookup.
                        Orientation = StackOrientation.Vertical,
                        Margin = 0,
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            new talrarelLabel()
                            {
                                // Caption above the template picker.
                                LabelType = LabelTypes.Caption,
                                Text = LocalizationResources.Locale.prop
                            },
                            PropertyLookup
                        }
                    },
                    new talrarelStackLayout()
                    {
                        Orientation = StackOrientation.Vertical,
                        Margin = 0,
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            new talrarelLabel()
                            {
                                // Same caption style as the other inputs.
                                LabelType = LabelTypes.Caption,
                                Text = LocalizationResources.Locale.temp
                            },
                            TemplatePicker
                        }
                    },
                    new talrarelStackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Margin = 0,
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            new talrarelLabel()
                            {
                                // Horizontal row so the switch sits at the end of the caption
                                // line.
                                LabelType = LabelTypes.Caption,
                                Text = LocalizationResources.Locale.assignToMe
                            },
                            AssignToMeSwitch
                        }
                    },
                    scrollView
                }
            };

            // Save uses the style sheet's success colour; the click handler posts the selected
            // inspections.
            SaveButton = new talrarelButton
            {
                IsPrimary = true,
                Text = LocalizationResources.Locale.save,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success),
                TextColor = Color.White,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily()
            };
            // Save is the only path that sends data.
            SaveButton.Clicked += SaveBtnClicked;

            //Footer action buttons
            CancelButton = new talrarelButton
            {
                IsPrimary = true,
                Text = LocalizationResources.Locale.cancel,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger),
                TextColor = Color.White,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily()
            };
            // Cancel leaves without posting anything.
            CancelButton.Clicked += CancelBtnClicked;

            //Container for action buttons
            var actionBtnsGrid = new Grid
            {
                Margin = new Thickness(40, 0),
                ColumnSpacing = 20,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            // Children.Add(view, column, row) puts Save in the right column and Cancel in the
            // left; both star columns share the width equally.
            actionBtnsGrid.Children.Add(SaveButton, 1, 0);
            actionBtnsGrid.Children.Add(CancelButton, 0, 0);

            // Footer frame pinned to the bottom below the scrollable content.
            var control_btn_frame = new talrarelFrame
            {
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                VerticalOptions = LayoutOptions.End,
                Padding = 16,
                Margin = 0,
                Content = actionBtnsGrid
            };

            // Root stack: header and list first, footer last.
            var content = new talrarelStackLayout
            {
                Margin = 0,
                Spacing = 0,
                Padding = 0,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    inspectionControlsStackLayout,
                    control_btn_frame
                }
            };

            //Set the Content to the design above
            Content = content;

            // Runs after the layout exists so PropertyLookup can be filled and enabled in place.
            InitPageData();
        }

        #region button handling

        //Save Record
        private async void SaveBtnClicked(object sender, EventArgs e)
        {
            // With no switch turned on there is nothing to post, so the click does nothing and
            // shows no message.
            if (InspectionsList == null || InspectionsList.Count == 0) return;

            // The assignee is stamped on each selected inspection just before posting.
            foreach (Inspection i in InspectionsList)
            {
                // With the switch off, whatever assignee values the inspections already carry are
                // left as they are.
                if (AssignToMeSwitch.IsToggled)
                {
                    i.EmployeeAssignedId = FMSession.Employee.ID;
                    i.EmployeeName = FMSession.Employee.FullName;
                }
            }

            // Indicator is shown for the duration of the post and hidden in finally unless already
            // hidden.
            IActivityIndicatorDialog activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
            activityIndicator.ShowActivityIndicatorDialog(LocalizationResources.Locale.load_createInsp);
            try
            {
                //Send the data
                DALResponse<List<Inspection>> response = await InspDAL.PostInspectionList(InspectionsList);
                // Expired login: alert, then return to the root page; the finally block still
                // hides the indicator.
                if (response.AuthenticationRequired)
                {
                    await DisplayAlert(LocalizationResources.Locale.tokenExpired, LocalizationResources.Locale.loginRedirect, LocalizationResources.Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }

                // Success path.
                if (response.Success)
                {
                    // Hidden and nulled before the alert so the dialog is not covered and finally
                    // does not hide it a second time.
                    activityIndicator.HideActivityIndicatorDialog();
                    activityIndicator = null;

                    await DisplayAlert(LocalizationResources.Locale.success, LocalizationResources.Locale.saved, LocalizationResources.Locale.ok);
                    await Navigation.PopAsync();
                }
                else
                {
                    // The page stays open with the selections intact, so the user can press Save
                    // again.
                    await DisplayAlert(LocalizationResources.Locale.err_err, response.ErrorMessage, LocalizationResources.Locale.ok);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the post are shown as an error alert rather than escaping the
                // async void handler.
                await DisplayAlert(LocalizationResources.Locale.err_err, ex.Message, LocalizationResources.Locale.ok);
            }
            finally
            {
                // Covers the failure, exception and login-expired paths.
                if (activityIndicator != null) activityIndicator.HideActivityIndicatorDialog();
            }
        }

        //Cancel
        private async void CancelBtnClicked(object sender, EventArgs e)
        {
            // Pops this page without posting; any switched-on inspections are discarded with the
            // page.
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Rebuilds the instance list for the chosen property and template: resets state, fetches
        /// the template, then fetches and renders the instances.
        /// </summary>
        private async void HandleTemplateChanged(object sender, EventArgs e)
        {
            try
            {
                //clear the existing controls and reset component vars
                ContentStack.Children.Clear();
                // Cleared first so a failed template fetch leaves the flag off.
                TenantUnitOnCreation = false;
                elementIdToLookupDictionary = new Dictionary<string, LookupControl>();
                elementIdToInspectionDictionary = new Dictionary<string, Inspection>();
                InspectionsList = new List<Inspection>();
                // Disabled during the fetches so the template cannot change mid-load; finally
                // re-enables it on every path, including the early return.
                TemplatePicker.IsEnabled = false;

                ScriptedReportAutoCompleteResult myTemplateAutocomplete = TemplatePicker.SelectedItem as ScriptedReportAutoCompleteResult;
                IFMLookup myPropertyAutocomplete = PropertyLookup.GetSelectedItems().FirstOrDefault();
                // Both a template and a property are needed; with either missing the list just
                // stays empty.
                if (myTemplateAutocomplete == null || myPropertyAutocomplete == null) return; //none selected

                //get the scripted report details to see if the ScriptedReport uses unit and tenant on creation
                InspectionTemplateService templateService = new InspectionTemplateService(myTemplateAutocomplete.ID);
                // Must finish before frames are built because BuildInstanceFrame reads
                // TenantUnitOnCreation; a failed fetch keeps the flag false and loading continues.
                talrarelWebResponse<InspectionTemplate> templatePullResponse = await templateService.SendWebRequestAsync();
                if (templatePullResponse.IsSuccess && templatePullResponse.Response != null)
                {
                    // Decides for every frame built below whether unit and tenant lookups are
                    // added.
                    TenantUnitOnCreation = templatePullResponse.Response.TenantUnitOnCreation;
                }
                
                //pull the initial InspectionInstances for the selected Property and InspectionTemplate
                DALResponse<List<Inspection>> response = await new InspectionDAL().GetInspectionInstances(myPropertyAutocomplete.Id, myTemplateAutocomplete.ID);
                // Expired login: alert and return to the root page.
                if (response.AuthenticationRequired)
                {
                    await DisplayAlert(LocalizationResources.Locale.tokenExpired, LocalizationResources.Locale.loginRedirect, LocalizationResources.Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }

                // One frame per returned instance; a failed or empty response leaves the list
                // empty with no message.
                if (response.Success && response.Item != null)
                {
                    foreach (Inspection insp in response.Item)
                    {
                        //Add controls to the screen here
                        ContentStack.Children.Add(BuildInstanceFrame(insp));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from either fetch are shown as an alert; whatever frames were already
                // added stay on screen.
                await DisplayAlert(LocalizationResources.Locale.err_err, ex.Message, LocalizationResources.Locale.ok);
            }
            finally
            {
                //enable picker always
                TemplatePicker.IsEnabled = true;
            }
        }

        /// <summary>
        /// A cancelled lookup leaves the current property, templates and frames as they are.
        /// </summary>
        private void PropertyLookup_OnLookupAction(object sender, LookupEventArgs e)
        {
            if (!e.DidCancel)
            {
                HandlePropertyChanged(sender, e);
            }
        }

        /// <summary>
        /// Resets everything derived from the old property, then loads the template choices for the
        /// new one.
        /// </summary>
        private async void HandlePropertyChanged(object sender, EventArgs e)
        {
            //clear the existing controls
            ContentStack.Children.Clear();
            // Same reset as HandleTemplateChanged, so no frame or selection from the previous
            // property survives.
            TenantUnitOnCreation = false;
            elementIdToLookupDictionary = new Dictionary<string, LookupControl>();
            elementIdToInspectionDictionary = new Dictionary<string, Inspection>();
            InspectionsList = new List<Inspection>();
            TemplatePicker.IsEnabled = false;
            // Clears the template chosen for the previous property; the picker's items are
            // replaced below once the new choices arrive.
            TemplatePicker.SelectedIndex = -1;


            IFMLookup property = PropertyLookup.GetSelectedItems().FirstOrDefault();
            // Cleared lookup leaves the page reset with the template picker disabled.
            if (property == null) return; //none selected

            long propOrListId = property.Id;
            
            // Indicator covers the template-choices fetch.
            IActivityIndicatorDialog activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
            activityIndicator.ShowActivityIndicatorDialog(LocalizationResources.Locale.load_pullInspSetup);
            try
            {
                // The pull stores its result in AutocompleteTemplateData; false means it has
                // already shown any message, so nothing more happens here.
                bool success = await this.PullAutocompleteTemplateData(propOrListId);
                if (success)
                {
                    // With zero templates a single placeholder entry is added so the picker still
                    // has one item.
                    if (AutocompleteTemplateData.Count < 1)
                    {
                        AutocompleteTemplateData.Add(new ScriptedReportAutoCompleteResult
                        {
                            label = "", //this is required to be an empty string to use this handling
                        });
                    }
                    // Binding the new list and enabling the picker is the last step; the user then
                    // picks a template to load instances.
                    TemplatePicker.ItemsSource = AutocompleteTemplateData;
                    TemplatePicker.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Hides before the alert so the dialog is visible.
                activityIndicator.HideActivityIndicatorDialog();
                await DisplayAlert(LocalizationResources.Locale.err_err, ex.Message, LocalizationResources.Locale.ok);
            }
            finally
            {
                // Runs on every path after the try.
                activityIndicator.HideActivityIndicatorDialog();
            }
        }
        #endregion

        #region private methods
        
        /// <summary>
        /// Fills the property lookup from SetupDAL synchronously, keeping it disabled while
        /// loading.
        /// </summary>
        private void InitPageData()
        {
            //disable until page data is loaded
            PropertyLookup.IsEnabled = false;

            List<Property> properties = new SetupDAL().GetProperties();

            // A null result becomes an empty list, so the lookup always receives a list.
            if (properties == null) properties = new List<Property>();

            PropertyLookup.Items = properties;

            //enable now that page data is loaded
            PropertyLookup.IsEnabled = true;
        }

        /// <summary>
        /// Loads template choices for the given property Id and reports whether
        /// AutocompleteTemplateData was replaced.
        /// </summary>
        private async Task<bool> PullAutocompleteTemplateData(long propOrListId)
        {
            try
            {
                DALResponse<List<ScriptedReportAutoCompleteResult>> response = await AutocompleteDAL.GetInspectionTemplateAutocompleteData(propOrListId);
                // Expired login: alert, return to the root page and report false.
                if (response.AuthenticationRequired)
                {
                    await DisplayAlert(LocalizationResources.Locale.tokenExpired, LocalizationResources.Locale.loginRedirect, LocalizationResources.Locale.ok);
                    await Navigation.PopToRootAsync();
                    return false;
                }

                // Only a successful response replaces the stored choices; the value is whatever
                // Item the DAL returned.
                if (response.Success)
                {
                    AutocompleteTemplateData = response.Item;
                    return true;
                }

                // Failure without an exception shows no message and leaves the previous choices in
                // the field.
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions are shown here, so the caller only needs to check the result.
                await DisplayAlert(LocalizationResources.Locale.err_err, ex.Message, LocalizationResources.Locale.ok);
                return false;
            }
        }
        
        /// <summary>
        /// Builds one instance frame and registers its controls in both dictionaries so the
        /// handlers can map a control back to its inspection.
        /// </summary>
        private talrarelFrame BuildInstanceFrame(Inspection insp)
        {
            Switch control = new Switch
            {
                VerticalOptions = LayoutOptions.Center,
            };
            // The switch's Id, turned into a string, is the key IsSelected_Toggled uses to find
            // this inspection.
            elementIdToInspectionDictionary.Add(control.Id.ToString(), insp);
            control.Toggled += IsSelected_Toggled;

            // For building code B1 and property Main the text is "B1 @ Main"; with a blank
            // building code it is just "Main".
            talrarelLabel labelControl = new talrarelLabel()
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = 20,
                Text = (string.IsNullOrWhiteSpace(insp.BuildingCode) ? "" : insp.BuildingCode + " @ ") + insp.PropertyName
            };

            var stack1 = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = 0,
                Padding = 8,
                Children =
                {
                    control,
                    labelControl
                }
            };

            var stack2 = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Padding = 0,
                Children =
                {
                    stack1
                }
            };

            // Unit and tenant lookups are added only when the fetched template asked for them.
            if (TenantUnitOnCreation)
            {
                LookupControl unitPicker = new LookupControl()
                {
                    Placeholder = LocalizationResources.Locale.select_unit,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0)
                };
                unitPicker.OnLookupAction += UnitLookup_OnLookupAction;

                LookupControl tenantPicker = new LookupControl()
                {
                    Placeholder = LocalizationResources.Locale.select_tenant,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0)
                };
                tenantPicker.OnLookupAction += TenantLookup_OnLookupAction;

                // Cross-linked: the unit lookup's key gives the tenant lookup and the tenant
                // lookup's key gives the unit lookup.
                elementIdToLookupDictionary.Add(unitPicker.Id.ToString(), tenantPicker);
                elementIdToLookupDictionary.Add(tenantPicker.Id.ToString(), unitPicker);
                // Both lookups map to the same inspection, so either handler writes UnitId or
                // TenantId onto it.
                elementIdToInspectionDictionary.Add(unitPicker.Id.ToString(), insp);
                elementIdToInspectionDictionary.Add(tenantPicker.Id.ToString(), insp);

                // Only units and tenants of this inspection's property are offered.
                List<Unit> units = Setup.GetUnits().Where(u => u.PropertyId == insp.PropertyId).ToList();
                List<Tenant> tenants = Setup.GetTenants().Where(t => t.PropertyId == insp.PropertyId).ToList();

                unitPicker.Items = units == null ? new List<Unit>() : units;
                // A lookup with nothing to offer starts disabled.
                unitPicker.IsEnabled = units != null && units.Count > 0;

                tenantPicker.Items = tenants == null ? new List<Tenant>() : tenants;
                tenantPicker.IsEnabled = tenants != null && tenants.Count > 0;

                stack2.Children.Add(unitPicker);
                stack2.Children.Add(tenantPicker);
            }

            // Each instance is wrapped in its own bordered frame in the list.
            return new talrarelFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = stack2
            };
        }

        /// <summary>
        /// Keeps InspectionsList in step with the switches: on adds the frame's inspection, off
        /// removes it.
        /// </summary>
        private void IsSelected_Toggled(object sender, ToggledEventArgs e)
        {
            Switch sw = sender as Switch;
            if (sw != null)
            {
                // The switch's Id string was registered in BuildInstanceFrame, so the lookup finds
                // the frame's inspection.
                Inspection i = elementIdToInspectionDictionary[sw.Id.ToString()];

                if (sw.IsToggled)
                {
                    InspectionsList.Add(i);
                }
                else
                {
                    // Remove takes out the first matching entry; the list keeps its order of
                    // switching on.
                    InspectionsList.Remove(i);
                }
            }
        }

        /// <summary>
        /// Applies a unit choice to the frame's inspection and narrows or restores the partner
        /// tenant lookup to match.
        /// </summary>
        private void UnitLookup_OnLookupAction(object sender, LookupEventArgs e)
        {
            LookupControl picker = sender as LookupControl;
            if (!e.DidCancel && picker != null)
            {
                Inspection insp = elementIdToInspectionDictionary[picker.Id.ToString()];
                LookupControl tenantPicker = elementIdToLookupDictionary[picker.Id.ToString()];
                IFMLookup selectedUnit = picker.GetSelectedItems().FirstOrDefault();
                // Unit cleared: UnitId becomes 0 and the tenant lookup goes back to every tenant
                // of the property.
                if (selectedUnit == null)
                {
                    insp.UnitId = 0;
                    IFMLookup selectedTenant = tenantPicker.GetSelectedItems().FirstOrDefault();
                    List<Tenant> tenants = Setup.GetTenants().Where(t => t.PropertyId == insp.PropertyId).ToList();
                    if (tenants != null)
                    {
                        foreach (Tenant t in tenants)
                        {
                            // Keeps the current tenant marked: with tenant 12 chosen, only tenant
                            // 12 gets IsSelected true and all others false; with none chosen, all
                            // are false.
                            t.IsSelected = selectedTenant == null ? false : t.ID == selectedTenant.Id;
                        }
                    }
                    tenantPicker.Items = tenants == null ? new List<Tenant>() : tenants;
                    tenantPicker.IsEnabled = tenants != null && tenants.Count > 0;

                    // Return keeps the unit-chosen branch below from running.
                    return;
                }

                // Unit chosen: its Id goes onto the inspection, then the tenant linked to that
                // unit is looked up.
                insp.UnitId = selectedUnit.Id;
                // The tenant lookup is narrowed to the single tenant returned, marked selected,
                // and its Id goes onto the inspection.
                Tenant tenant = Setup.GetTenant(insp.UnitId);
                if (tenant != null)
                {
                    insp.TenantId = tenant.ID;
                    tenant.IsSelected = true;
                    tenantPicker.Items = new List<Tenant>() { tenant };
                }
                else
                {
                    // No tenant for the unit: TenantId becomes 0 and the tenant lookup is emptied.
                    insp.TenantId = 0;
                    tenantPicker.Items = new List<Tenant>();
                }
                // Tenant lookup stays enabled only when a tenant was found for the unit.
                tenantPicker.IsEnabled = tenant != null;
            }
        }

        /// <summary>
        /// Applies a tenant choice to the frame's inspection and narrows or restores the partner
        /// unit lookup to match.
        /// </summary>
        private void TenantLookup_OnLookupAction(object sender, LookupEventArgs e)
        {
            LookupControl picker = sender as LookupControl;
            if (!e.DidCancel && picker != null)
            {
                Inspection insp = elementIdToInspectionDictionary[picker.Id.ToString()];
                LookupControl unitPicker = elementIdToLookupDictionary[picker.Id.ToString()];
                IFMLookup selectedTenant = picker.GetSelectedItems().FirstOrDefault();
                IFMLookup selectedUnit = unitPicker.GetSelectedItems().FirstOrDefault();
                // Tenant cleared: TenantId becomes 0 and the unit lookup goes back to every unit
                // of the property.
                if (selectedTenant == null)
                {
                    insp.TenantId = 0;
                    List<Unit> units = Setup.GetUnits().Where(u => u.PropertyId == insp.PropertyId).ToList();
                    unitPicker.Items = units == null ? new List<Unit>() : units;
                    unitPicker.IsEnabled = units != null && units.Count > 0;
                    // The unit chosen before the list was replaced is passed back to
                    // SetSelectedItems so it stays selected.
                    if (selectedUnit != null && selectedUnit.Id > 0)
                    {
                        unitPicker.SetSelectedItems(new List<long>() { selectedUnit.Id });
                    }
                    return;
                }

                // Tenant chosen: its Id goes onto the inspection, then the full tenant record is
                // read for its leases.
                insp.TenantId = selectedTenant.Id;
                Tenant tenant = Setup.GetTenants().FirstOrDefault(t => t.ID == selectedTenant.Id);
                if (tenant != null)
                {
                    // Distinct unit Ids from the tenant's leases: leases on units 5, 5 and 9 give
                    // 5 and 9.
                    List<long> unitIds = tenant.LeaseInformation.Select(l => l.UnitId).Distinct().ToList();
                    List<Unit> units = Setup.GetUnits().Where(u => unitIds.Contains(u.ID)).ToList();
                    // Exactly one leased unit is applied to the inspection at once; with two or
                    // more, UnitId keeps its current value.
                    if (units != null && units.Count == 1)
                    {
                        insp.UnitId = units.First().ID;
                    }
                    
                    unitPicker.Items = units == null ? new List<Unit>() : units;
                    unitPicker.IsEnabled = units != null && units.Count > 0;

                    // A unit chosen before stays selected after the list is replaced.
                    if (selectedUnit != null && selectedUnit.Id > 0)
                    {
                        unitPicker.SetSelectedItems(new List<long>() { selectedUnit.Id });
                    }
                    else if (selectedUnit == null)
                    {
                        // With no unit chosen, a single leased unit is selected automatically;
                        // otherwise the selection is cleared.
                        unitPicker.SetSelectedItems(units.Count == 1 ? new List<long>() { units.First().ID } : new List<long>());
                    }
                }
            }
        }
        #endregion
    }
}
