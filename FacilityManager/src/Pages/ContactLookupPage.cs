/*
 * Lets the user pick a contact type, a property and, for types other than Property, a lease or
 * vendor, then fetches the matching contacts and lists them under a search box that narrows the
 * list locally. Construction builds a header with expanded and collapsed filter views, plus a list
 * frame. MainSelectionChanged and TenantVendorChanged track the selection, reshape the filter grid
 * and set whether search is enabled. FetchData fills WorkingSet and DisplaySet, and
 * SearchBarTextChanged then edits DisplaySet in place rather than fetching again. While the page
 * is shown, it answers phone and email taps from list cells through MessagingCenter subscriptions
 * that OnAppearing adds and OnDisappearing removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using System.Collections.ObjectModel;
using FacilityManager.Utils;
using FacilityManager.DAL;
using static FacilityManager.Utils.Common;
using FacilityManager.Models;
using PhoneNumbers;
using static TALRAREL.Mobile.Utils.Theme;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Views;
using FacilityManager.Controls;
using Plugin.Connectivity;
using static FacilityManager.LocalizationResources.Locale;
using Picker = Xamarin.Forms.Picker;
using Entry = Xamarin.Forms.Entry;
using ListView = Xamarin.Forms.ListView;

namespace FacilityManager.Pages
{
    /// <summary>
    /// A Contact lookup that allows selection by type and property, and lease (for leasing contacts.
    /// </summary>
    public class ContactLookupPage : talrarelBaseContentPage
    {
        #region Members

        private talrarelMobileStyleSheet _talrarelStyle = null;
        /// <summary>
        /// Reads the theme style sheet on first access and caches it, so later reads return that
        /// same instance even if the Theme value is replaced afterwards.
        /// </summary>
        private talrarelMobileStyleSheet talrarelStyle
        {
            get
            {
                if (_talrarelStyle == null)
                    _talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle;

                return _talrarelStyle;
            }
        }

        private ListView ContactList;
        talrarelFrame ListFrame;
        talrarelFrame HeaderFrame;

        Picker ContactTypePicker;
        LookupControl PropertyLookup;
        LookupControl TenantVendorLookup;
        talrarelLabel TenantVendorLabel;
        talrarelButton SearchButton;
        Grid ExpandedFilterGrid;
        Entry SearchBar;
        talrarelLabel CollapseFilterArrow;
        /// <summary>
        /// Tenant id given to the constructor, where 0 means none. When it is nonzero and Lease is
        /// chosen, MainSelectionChanged preselects this tenant and locks the lookup.
        /// </summary>
        long ForceTenantId = 0;

        /// <summary>
        /// True while the lease/vendor row is part of ExpandedFilterGrid. BuildExpandedFilterGrid
        /// reads it to place the search button on the third or the fourth row.
        /// </summary>
        private bool TenantVendorVisible;

        private ContactTypeOption SelectedType;
        private Property SelectedProp;
        private long SelectedTenantVendorId;

        /// <summary>
        /// Snapshot of the selection before the latest change, so that MainSelectionChanged can
        /// roll back the picker, the property and the lease/vendor id when there is no connection.
        /// </summary>
        private ContactTypeOption PrevSelectedType;
        private Property PrevSelectedProp;
        private long PrevSelectedTenantVendorId;

        /// <summary>
        /// WorkingSet holds the full result of the last fetch and DisplaySet holds its filtered
        /// subset, which is bound to the list. Both stay null until FetchData succeeds, which is
        /// why SearchBarTextChanged returns early.
        /// </summary>
        private List<Contact> WorkingSet;
        private ObservableCollection<Contact> DisplaySet;

        private SetupDAL setupdal;
        /// <summary>
        /// Created on first use and then reused for the life of the page.
        /// </summary>
        private SetupDAL SetupDAL
        {
            get
            {
                if (setupdal == null)
                    setupdal = new SetupDAL();

                return setupdal;
            }
        }

        private ContactDAL dal;
        /// <summary>
        /// Created on first use, like SetupDAL, and used only by FetchData.
        /// </summary>
        private ContactDAL DAL
        {
            get
            {
                if (dal == null)
                    dal = new ContactDAL();

                return dal;
            }
        }

        #endregion Members

        /// <summary>
        /// Opens the page with every filter editable and no forced tenant.
        /// </summary>
        public ContactLookupPage() : base()
        {
            InitPage();
            ForceTenantId = 0;
        }

        /// <summary>
        /// Opens the page locked to one property, and optionally to one tenant for Lease contacts.
        /// </summary>
        public ContactLookupPage(long propertyId, long tenantId = 0) : base()
        {
            InitPage();

            // Detaching the handler first keeps the programmatic selection below from running
            // MainSelectionChanged.
            PropertyLookup.OnLookupAction -= MainSelectionChanged;

            PropertyLookup.SetSelectedItems(new List<long>() { propertyId });
            PropertyLookup.IsEnabled = false;
            PropertyLookup.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.DisabledText);
            // Applied later, when the user switches the type to Lease and MainSelectionChanged has
            // loaded the tenant list.
            ForceTenantId = tenantId;
            // SelectedProp is set by hand here because the handler that would normally set it was
            // detached above.
            SelectedProp = (Property)PropertyLookup.GetSelectedItems().First();
            // With Property as the initial type and a property already set, this matches the enable
            // rule used in MainSelectionChanged.
            SearchButton.IsEnabled = true;
        }

        /// <summary>
        /// Builds a one-column, two-row layout: an auto-height filter header and a list that takes
        /// the remaining height. The two Init calls must run before the Children.Add calls, because
        /// they create HeaderFrame and ListFrame.
        /// </summary>
        private void InitPage()
        {
            // Keeps the content out of notch and home-indicator areas on iOS.
            this.On<iOS>().SetUseSafeArea(true);
            Title = contacts;

            Grid mainGrid = new Grid
            {
                Padding = 15,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                RowSpacing = 0
            };

            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });


            InitFilterHeader();
            InitListFrame();

            mainGrid.Children.Add(HeaderFrame, 0, 0);
            mainGrid.Children.Add(ListFrame, 0, 1);

            Content = mainGrid;
        }

        /// <summary>
        /// Builds both filter views, and only one of them is visible at a time. The expanded grid
        /// uses a 2:3:1 column split for label, control and collapse arrow. The collapsed grid
        /// shows a one-line summary beside an expand arrow, in a 5:1 split. The arrows' tap
        /// commands swap their visibility.
        /// </summary>
        private void InitFilterHeader()
        {
            ExpandedFilterGrid = new Grid
            {
                Margin = 5,
                ColumnSpacing = 10
            };
            ExpandedFilterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            ExpandedFilterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            ExpandedFilterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ExpandedFilterGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            ExpandedFilterGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            ExpandedFilterGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            Grid collapsedFilterGrid = new Grid
            {
                Margin = 5,
                ColumnSpacing = 10
            };
            collapsedFilterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            collapsedFilterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            collapsedFilterGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            collapsedFilterGrid.IsVisible = false;

            List<ContactTypeOption> contactTypeOptions = GetContactTypeOptions();

            // Starts disabled. It is enabled only by the constructor that locks a property, or by
            // the rules in MainSelectionChanged and TenantVendorChanged.
            SearchButton = new talrarelButton
            {
                IsPrimary = true,
                Text = search,
                FontSize = 16,
                IsEnabled = false
            };
            SearchButton.Clicked += (sender, e) => {
                FetchData();
            };


            ContactTypePicker = new Picker
            {
                Margin = 0,
                Title = select_contactType,
                ItemsSource = contactTypeOptions,
                ItemDisplayBinding = new Binding("Name")
            };
            // On iOS, SelectedIndexChanged fires once when the picker is dismissed rather than at
            // every wheel step. This keeps MainSelectionChanged and its lookups from running for
            // each intermediate item.
            ContactTypePicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);

            // The index and SelectedType are set before the handler is attached, so the initial
            // choice does not run MainSelectionChanged. SelectedType must not be null, because
            // FetchData and the collapse arrow read SelectedType.Value.
            ContactTypePicker.SelectedIndex = 0;
            SelectedType = contactTypeOptions.First();
            ContactTypePicker.SelectedIndexChanged += MainSelectionChanged;



            PropertyLookup = new LookupControl(false, false)
            {
                Placeholder = select_prop
            };

            // The property list is loaded synchronously while the page is being built.
            List<Property> props = SetupDAL.GetProperties();
            PropertyLookup.Items = props;
            PropertyLookup.OnLookupAction += MainSelectionChanged;

            TenantVendorLabel = new talrarelLabel
            {
                Text = lease,
                TextColor = Color.FromHex("#808080"),
                Padding = 0,
                Margin = 0
            };

            // Its items are filled by MainSelectionChanged from tenant or vendor autocomplete
            // results, depending on the type.
            TenantVendorLookup = new LookupControl(false, false);
            TenantVendorLookup.OnLookupAction += TenantVendorChanged;

            talrarelLabel filterText = new talrarelLabel
            {
                Padding = new Thickness(0, 5, 5, 5),
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.SectionSubTitle
            };

            CollapseFilterArrow = new talrarelLabel
            {
                Padding = 5,
                Margin = 0,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = TALRAREL.Mobile.Utils.EnumsHelper.GetDescription(TALRAREL.Mobile.Utils.IconSet.fa_ArrowUp).ToString(),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = 18
            };

            // Collapsing hides the expanded grid and writes a summary of the enum member name and
            // the property name. For example, type Lease with property "North Tower" reads "Lease
            // contacts for North Tower.", and with no property the name part is empty.
            CollapseFilterArrow.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => {
                    collapsedFilterGrid.IsVisible = true;
                    ExpandedFilterGrid.IsVisible = false;
                    filterText.Text = $"{Enum.GetName(SelectedType.Value.GetType(), SelectedType.Value)} contacts for {(PropertyLookup.GetSelectedItems().Count == 0 ? "" : ((Property)PropertyLookup.GetSelectedItems().First()).Name)}.";
                    collapsedFilterGrid.Children.Add(filterText, 0, 0);
                })
            });

            // Must run after the picker, property lookup, collapse arrow and search button exist,
            // because it places them in the grid.
            BuildExpandedFilterGrid();


            talrarelLabel expandFilterArrow = new talrarelLabel
            {
                Padding = 5,
                Margin = 0,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = TALRAREL.Mobile.Utils.EnumsHelper.GetDescription(TALRAREL.Mobile.Utils.IconSet.fa_ArrowDown).ToString(),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = 18
            };

            // Expanding only swaps visibility, so the filter values chosen earlier stay as they
            // were.
            expandFilterArrow.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => {
                    collapsedFilterGrid.IsVisible = false;
                    ExpandedFilterGrid.IsVisible = true;
                })
            });

            collapsedFilterGrid.Children.Add(expandFilterArrow, 1, 0);
            collapsedFilterGrid.Children.Add(filterText, 0, 0);
            

            HeaderFrame = new talrarelFrame
            {
                BorderColor = Color.Black,
                BorderThickness = 2,
                Content = new talrarelStackLayout
                {
                    Padding = 0,
                    Margin = 0,
                    Children =
                    {
                        ExpandedFilterGrid, collapsedFilterGrid
                    }
                }
            };
        }

        /// <summary>
        /// Builds the results area: a search entry above a list whose rows use ContactListCell.
        /// Rows cannot be selected, and the cells' phone and email actions reach the page through
        /// MessagingCenter instead.
        /// </summary>
        private void InitListFrame()
        {
            ContactList = new ListView
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(FacilityManager.Views.ContactListCell)),
                VerticalOptions = LayoutOptions.FillAndExpand,
                SelectionMode = ListViewSelectionMode.None,
                SeparatorColor = Color.Black
            };

            SearchBar = new Entry()
            {
                Placeholder = search,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = "",
                Margin = new Thickness(5,0,0,0),
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // Typing filters the contacts already fetched and never triggers a new fetch.
            SearchBar.TextChanged += SearchBarTextChanged;

            talrarelStackLayout ListParent = new talrarelStackLayout
            {
                Padding = 0,
                Margin = 0,
                Spacing = 5,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    SearchBar, ContactList
                }
            };

            ListFrame = new talrarelFrame
            {
                Content = ListParent,
                Padding = 5,
                Margin = 0,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// Subscribes each time the page appears and unsubscribes in OnDisappearing. Because of
        /// this pairing, the page reacts to cell taps only while it is shown and does not subscribe
        /// twice after being revisited.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Subscribe<FacilityManager.Views.ContactListCell, string>(this, FacilityManager.Views.ContactListCell.PHONE_CLICKED, async (sender, phone) => {
                // If parsing yields an initialized number, it is rebuilt as "+" plus country code
                // plus national number before formatting. For example, 1 and 5551234567 give
                // "+15551234567". Otherwise the raw text is dialed.
                PhoneNumber pn = Common.GetPhoneNumber(phone);
                string toCall = "";
                if (pn.IsInitialized) {
                    toCall = Common.FormatPhoneNumber($"+{pn.CountryCode}{pn.NationalNumber}");
                } else {
                    toCall = phone;
                }
                
                // The user confirms first, and the phone permission is requested only if it is not
                // already granted. If the request is denied, an error is shown and no call is
                // made.
                if (await DisplayAlert(confirm, string.Format(confirm_Call, "\n" + toCall), yes, cancel)) {

                    if (!DependencyService.Get<FacilityManager.Interfaces.IPermissions>().CheckPermissionStatus(FacilityManager.Utils.FMPermissionsEnum.Phone)) {
                        if (!await DependencyService.Get<FacilityManager.Interfaces.IPermissions>().RequestPermissionsAsync(FacilityManager.Utils.FMPermissionsEnum.Phone)) {
                            await DisplayAlert(err_err, err_rsn_noPerm, ok);
                            return;
                        }
                    }

                    Util.MakePhoneCall(toCall);
                }
            });

            // Opens a mail draft with an empty subject. The greeting adds the last name only when
            // it is not blank, so "Ana" and "Li" give "Hello Ana Li," followed by blank lines.
            MessagingCenter.Subscribe<FacilityManager.Views.ContactListCell, FacilityManager.Models.Contact>(this, FacilityManager.Views.ContactListCell.EMAIL_CLICKED, (sender,contact) => {
                string name = contact.FirstName + (string.IsNullOrWhiteSpace(contact.LastName) ? "" : " " + contact.LastName);
                string body = $"Hello {name},\n\n\n";
                Common.MakeEmail(contact.Email, "", body );
            });
        }

        /// <summary>
        /// Removes both subscriptions made in OnAppearing, so that cells no longer reach this page
        /// once it is hidden.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<FacilityManager.Views.ContactListCell, string>(this, FacilityManager.Views.ContactListCell.PHONE_CLICKED);
            MessagingCenter.Unsubscribe<FacilityManager.Views.ContactListCell, FacilityManager.Models.Contact>(this, FacilityManager.Views.ContactListCell.EMAIL_CLICKED);
        }

        /// <summary>
        /// Places the filter controls into ExpandedFilterGrid. Row 0 holds type, picker and arrow,
        /// and row 1 holds the property. When TenantVendorVisible is true, row 2 holds the
        /// lease/vendor. The search button spans all three columns on the last row. It runs at
        /// build time and each time TenantVendorVisible flips.
        /// </summary>
        private void BuildExpandedFilterGrid()
        {
            ExpandedFilterGrid.Children.Add(new talrarelLabel { Text = contactType, TextColor = Color.FromHex("#808080"), Padding = 0, Margin = 0 }, 0, 0);
            ExpandedFilterGrid.Children.Add(ContactTypePicker, 1, 0);
            ExpandedFilterGrid.Children.Add(CollapseFilterArrow, 2, 0);



            ExpandedFilterGrid.Children.Add(new talrarelLabel { Text = prop, TextColor = Color.FromHex("#808080"), Padding = 0, Margin = 0 }, 0, 1);
            ExpandedFilterGrid.Children.Add(PropertyLookup, 1, 1);

            if (TenantVendorVisible)
            {
                ExpandedFilterGrid.Children.Add(TenantVendorLabel, 0, 2);
                ExpandedFilterGrid.Children.Add(TenantVendorLookup, 1, 2);
                // Add(view, left, right, top, bottom) with columns 0–3 and rows 3–4 spans all
                // three columns of the fourth row.
                ExpandedFilterGrid.Children.Add(SearchButton, 0, 3, 3, 4);
            }
            else
            {
                // With no lease/vendor row, the button takes the third row across all three
                // columns.
                ExpandedFilterGrid.Children.Add(SearchButton, 0, 3, 2, 3);
            }
        }



        /// <summary>
        /// Runs from the search button and uses the current type, SelectedProp.Id and
        /// SelectedTenantVendorId. SelectedProp is not null here, because the button is enabled
        /// only when a property is selected. The loading dialog is hidden on each of the three
        /// outcomes: expired login, failure and success.
        /// </summary>
        private async void FetchData()
        {
            var ActivityIndicator = DependencyService.Get<FacilityManager.Interfaces.IActivityIndicatorDialog>();
            ActivityIndicator.ShowActivityIndicatorDialog(load_loading);

            FacilityManager.Models.DALResponse<List<FacilityManager.Models.Contact>> contactResponse = await DAL.GetContacts(SelectedType.Value, SelectedProp.Id, SelectedTenantVendorId);

            // An expired login sends the user back to the root page after the alert.
            if (contactResponse.AuthenticationRequired)
            {
                ActivityIndicator.HideActivityIndicatorDialog();
                await DisplayAlert(tokenExpired, loginRedirect, ok);
                await Navigation.PopToRootAsync();
                return;
            }

            if (!contactResponse.Success)
            {
                ActivityIndicator.HideActivityIndicatorDialog();
                await DisplayAlert(err_err, contactResponse.ErrorMessage, ok);
                return;
            }

            WorkingSet = contactResponse.Item;
            // Applies whatever is already typed in the search box to the new results. Splitting on
            // space, comma, tab and newline keeps empty pieces, so "jo, smith" gives "jo", "",
            // "smith", and all three are passed to Contact.Filter.
            List<string> searchTerms = (SearchBar.Text ?? "").ToLower().Split(new char[] { ' ', ',', '\t', '\n' }).ToList<string>();
            // A new collection is created on each fetch, and SearchBarTextChanged edits this
            // instance afterwards.
            DisplaySet = new ObservableCollection<Contact>(contactResponse.Item.Where(c => c.Filter(searchTerms)));
            ContactList.ItemsSource = DisplaySet;

            ActivityIndicator.HideActivityIndicatorDialog();
        }

        /// <summary>
        /// Handles changes from both the type picker and the property lookup. It snapshots the old
        /// selection, reads the new one and resets the lease/vendor id. For non-Property types, it
        /// loads or clears the lease/vendor list and shows that row; for Property, it removes the
        /// row. Finally it sets the search enable rule and clears the results.
        /// </summary>
        private async void MainSelectionChanged(object sender, EventArgs e)
        {
            PrevSelectedType = SelectedType;
            SelectedType = (ContactTypeOption)ContactTypePicker.SelectedItem;

            PrevSelectedProp = SelectedProp;
            List<FacilityManager.Interfaces.IFMLookup> selectedProps = PropertyLookup.GetSelectedItems();
            // FirstOrDefault gives null when no property is selected, and the null then drives the
            // no-property branch below.
            SelectedProp = (Property) selectedProps.FirstOrDefault();

            PrevSelectedTenantVendorId = SelectedTenantVendorId;
            // Any change of type or property makes the previous lease or vendor choice invalid, so
            // it is cleared before being possibly set again by a forced tenant.
            SelectedTenantVendorId = 0;


            if (SelectedType.Value != ContactTypeEnum.Property)
            { 
                if (SelectedProp != null)
                {
                    var ActivityIndicator = DependencyService.Get<FacilityManager.Interfaces.IActivityIndicatorDialog>();

                    // The lease/vendor list needs a connection. Without one, the whole change is
                    // rolled back to the previous selection.
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        await DisplayAlert("", err_connReq, ok);
                        // The handler is detached while restoring the property, so the restore
                        // does not run this method again. Id 0 is passed when there was no
                        // previous property.
                        if (PrevSelectedProp != SelectedProp)
                        {
                            PropertyLookup.OnLookupAction -= MainSelectionChanged;
                            PropertyLookup.SetSelectedItems(PrevSelectedProp == null ? new List<long> { 0 } : new List<long>() { PrevSelectedProp.Id });
                            PropertyLookup.OnLookupAction += MainSelectionChanged;
                        }
                        SelectedProp = PrevSelectedProp;
                        SelectedType = PrevSelectedType;
                        SelectedTenantVendorId = PrevSelectedTenantVendorId;
                        // Setting SelectedItem would otherwise raise SelectedIndexChanged and
                        // re-enter this method while the rollback is in progress.
                        ContactTypePicker.SelectedIndexChanged -= MainSelectionChanged;
                        ContactTypePicker.SelectedItem = SelectedType;
                        ContactTypePicker.SelectedIndexChanged += MainSelectionChanged;
                    }
                    else
                    {
                        try {
                            // Shows the leases loading text for Lease and the vendors text for
                            // every other non-Property type.
                            ActivityIndicator.ShowActivityIndicatorDialog(SelectedType.Value == ContactTypeEnum.Lease ? load_leases : load_vendors);

                            FacilityManager.DAL.AutocompleteDAL dal = new FacilityManager.DAL.AutocompleteDAL();

                            DALResponse<List<ScriptedReportAutoCompleteResult>> tenantVendorResponse;

                            // Lease fetches tenants for the property, and every other non-Property
                            // type fetches vendors.
                            if(SelectedType.Value == ContactTypeEnum.Lease) {
                                tenantVendorResponse = await dal.GetTenantAutocompleteData(SelectedProp.Id); 
                            } else {
                                tenantVendorResponse = await dal.GetVendorAutocompleteData(SelectedProp.Id);
                            }
                            
                            if (tenantVendorResponse.Success)
                            {
                                TenantVendorLookup.Items = tenantVendorResponse.Item;

                                // The lease/vendor row is added only once, on the first switch
                                // away from Property. Four star rows hold type, property, lease/vendor
                                // and the search button.
                                if (!TenantVendorVisible)
                                {
                                    ExpandedFilterGrid.RowDefinitions = new RowDefinitionCollection
                                            {
                                                    new RowDefinition { Height = GridLength.Star },
                                                    new RowDefinition { Height = GridLength.Star },
                                                    new RowDefinition { Height = GridLength.Star },
                                                    new RowDefinition { Height = GridLength.Star }
                                            };
                                    TenantVendorLabel.IsVisible = true;
                                    TenantVendorLookup.IsVisible = true;
                                    TenantVendorVisible = true;
                                    BuildExpandedFilterGrid();
                                }

                           

                                // The forced tenant applies only to Lease. Setting
                                // SelectedTenantVendorId here is what lets the enable rule below
                                // turn search on.
                                if (ForceTenantId != 0 && SelectedType.Value == ContactTypeEnum.Lease)
                                {
                                    TenantVendorLookup.SetSelectedItems(new List<long>() { ForceTenantId });
                                    SelectedTenantVendorId = ForceTenantId;
                                    TenantVendorLookup.IsEnabled = false;
                                    TenantVendorLookup.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.DisabledText);
                                }
                                else
                                {
                                    // Unlocks the lookup, which undoes a lock left by an earlier
                                    // Lease selection with a forced tenant.
                                    TenantVendorLookup.IsEnabled = true;
                                    TenantVendorLookup.BackgroundColor = Color.Transparent;
                                }
                            }
                            else
                            {
                                // On failure, the lookup keeps whatever items it had before this
                                // change.
                                await DisplayAlert("", tenantVendorResponse.ErrorMessage, ok);
                            }
                        }
                        catch (Exception tenantException)
                        {
                            // Exceptions from the lookup are shown as alerts, and the finally
                            // block hides the loading dialog on every path through the try.
                            await DisplayAlert("", tenantException.Message, ok);
                        }
                        finally {
                            ActivityIndicator.HideActivityIndicatorDialog();
                        }
                    }
                }
                else
                {
                    // With no property chosen, the same connection check and rollback apply before
                    // the row is shown.
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        await DisplayAlert("", err_connReq, ok);
                        if (PrevSelectedProp != SelectedProp)
                        {
                            PropertyLookup.OnLookupAction -= MainSelectionChanged;
                            PropertyLookup.SetSelectedItems(PrevSelectedProp == null ? new List<long> { 0 } : new List<long>() { PrevSelectedProp.Id });
                            PropertyLookup.OnLookupAction += MainSelectionChanged;
                        }
                        SelectedProp = PrevSelectedProp;
                        SelectedType = PrevSelectedType;
                        SelectedTenantVendorId = PrevSelectedTenantVendorId;
                        ContactTypePicker.SelectedIndexChanged -= MainSelectionChanged;
                        ContactTypePicker.SelectedItem = SelectedType;
                        ContactTypePicker.SelectedIndexChanged += MainSelectionChanged;
                    }
                    else
                    {
                        // Clears the selection and the items, so that no list from an earlier
                        // property stays selectable while no property is chosen.
                        TenantVendorLookup.SetSelectedItems(new List<long> { 0 });
                        TenantVendorLookup.Items = new List<ScriptedReportAutoCompleteResult>();

                        if (!TenantVendorVisible)
                        {
                            ExpandedFilterGrid.RowDefinitions = new RowDefinitionCollection
                                {
                                        new RowDefinition { Height = GridLength.Star },
                                        new RowDefinition { Height = GridLength.Star },
                                        new RowDefinition { Height = GridLength.Star },
                                        new RowDefinition { Height = GridLength.Star }
                                };
                            TenantVendorLabel.IsVisible = true;
                            TenantVendorLookup.IsVisible = true;
                            TenantVendorVisible = true;
                            BuildExpandedFilterGrid();
                        }
                    }
                }

                // Set after either branch, so the label and placeholder follow the type even when
                // the row already existed.
                TenantVendorLookup.Placeholder = SelectedType.Value == ContactTypeEnum.Lease ? select_lease : select_vendor;
                TenantVendorLabel.Text = SelectedType.Value == ContactTypeEnum.Lease ? lease : vendor;
            }
            else
            {
                // Switching back to Property removes the lease/vendor row. The grid returns to three
                // rows, with the search button on the third.
                if (TenantVendorVisible) {
                    ExpandedFilterGrid.RowDefinitions = new RowDefinitionCollection
                            {
                                    new RowDefinition { Height = GridLength.Star },
                                    new RowDefinition { Height = GridLength.Star },
                                    new RowDefinition { Height = GridLength.Star }
                            };

                    TenantVendorLabel.IsVisible = false;
                    TenantVendorLookup.IsVisible = false;
                    TenantVendorVisible = false;
                    BuildExpandedFilterGrid();
                }
            }

            PrevSelectedType = SelectedType;
            PrevSelectedProp = SelectedProp;

            // Search needs a property, plus a lease or vendor unless the type is Property. Because the
            // id was reset above, a non-Property type always starts disabled, except when a forced
            // tenant was applied.
            SearchButton.IsEnabled = (SelectedProp != null) && (SelectedType.Value == ContactTypeEnum.Property || SelectedTenantVendorId != 0);

            // Clearing the list keeps results from an older filter from being shown under the new
            // selection until the user searches again.
            ContactList.ItemsSource = null;
        }



        /// <summary>
        /// A lease or vendor change only happens for non-Property types, so here the id is always
        /// required to enable search.
        /// </summary>
        private void TenantVendorChanged(object sender, EventArgs e)
        {
            // An empty selection gives id 0, which disables search.
            List<FacilityManager.Interfaces.IFMLookup> selectedTV = TenantVendorLookup.GetSelectedItems();
            if (selectedTV.Count > 0)
            {
                SelectedTenantVendorId = selectedTV.First().Id;
            }
            else
            {
                SelectedTenantVendorId = 0;
            }

            // The Property type never reaches this rule, so a lease or vendor id is required here.
            SearchButton.IsEnabled = (SelectedProp != null) && (SelectedTenantVendorId != 0);

            ContactList.ItemsSource = null;
        }

        /// <summary>
        /// Edits DisplaySet in place, so the list updates without being rebound. It does nothing
        /// before the first successful fetch.
        /// </summary>
        private void SearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            if (WorkingSet == null)
                return;

            // Null texts are turned into empty strings before the comparison, so that a change
            // from null to "" counts as no change.
            string oldValue = e.OldTextValue == null ? "" : e.OldTextValue;
            string newValue = e.NewTextValue == null ? "" : e.NewTextValue;
            // Uses the same separators as FetchData, so typed terms are split the same way both at
            // fetch time and while editing.
            List<string> searchTerms = SearchBar.Text.ToLower().Split(new char[] { ' ', ',', '\t', '\n' }).ToList<string>();

            // Any edit can both widen and narrow the set, so matching contacts are added back and
            // non-matching ones are removed. For example, going from "jo" to "j" re-adds, and
            // going from "jo" to "joh" removes.
            if (oldValue != newValue)
            {

                foreach (Contact c in WorkingSet)
                {
                    bool show = c.Filter(searchTerms);

                    // The Contains check prevents duplicates. Re-added contacts are appended at
                    // the end, so after "jo" becomes "j", the returning rows can appear after rows
                    // that stayed.
                    if (show && !DisplaySet.Contains(c))
                    {
                        DisplaySet.Add(c);
                    }
                }

                // The non-matching contacts are copied into a separate list first, because
                // removing from DisplaySet while enumerating it would throw.
                List<Contact> remove = new List<Contact>(DisplaySet.Where(c => !c.Filter(searchTerms)));

                foreach (Contact c in remove)
                {
                    DisplaySet.Remove(c);
                }
            }
        }
    }

}
