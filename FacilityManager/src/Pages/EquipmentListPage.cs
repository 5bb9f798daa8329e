/*
 * Shows the equipment of one chosen property in a list that can be filtered by text and by
 * equipment type and sorted by column. The constructor builds a header with a property lookup, a
 * type lookup, a search box and a search button, plus a list frame with a refresh icon. The search
 * button loads from the local store when it already holds equipment for the property and from the
 * server otherwise, while the refresh icon always asks the server. Both loaders fill AllEquipments
 * sorted by name and then call UpdateList, which derives DisplayEquipments from the text and type
 * filters. Equipment types are fetched once, on the first appearance, and list selection and
 * sorting arrive as MessagingCenter messages only while the page is visible.
 */
using System.Linq;
using FacilityManager.Controls;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using static TALRAREL.Mobile.Utils.Theme;
using ListView = Xamarin.Forms.ListView;

namespace FacilityManager.Pages
{
  public class EquipmentListPage : talrarelBaseContentPage
  {
    private talrarelMobileStyleSheet _talrarelStyle;
    private SetupDAL _setupDAL;
    private EquipmentDAL _eqDAL;

    public EquipmentListPage() : base(0, "", "")
    {
      this.Title = FacilityManager.LocalizationResources.Locale.eqList;
      On<iOS>().SetUseSafeArea(true);

      // init displays
      HasLoadedEQTypes = false;
      // Both frames must exist before they are placed in the grid below, because these calls are
      // what assign HeaderFrame and ListFrame.
      InitHeaderFrame();
      InitListFrame();

      // init local vars
      AllEquipments = new System.Collections.Generic.List<Equipment>();
      ReverseSort = false;

      Grid mainLayout = new Grid()
      {
        RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Star } },
        RowSpacing = 10,
        VerticalOptions = LayoutOptions.FillAndExpand,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Padding = new Thickness(5, 10, 5, 5)
      };
      mainLayout.Children.Add(HeaderFrame, 0, 0);
      mainLayout.Children.Add(ListFrame, 0, 1);

      this.Content = mainLayout;
    }

    /// <summary>
    /// Reads the shared theme style sheet on first use and caches it in the field.
    /// </summary>
    talrarelMobileStyleSheet talrarelStyle
    {
      get
      {
        if(_talrarelStyle == null)
        {
          _talrarelStyle = Theme.talrarelStyle;
        }

        return _talrarelStyle;
      }
    }

    /// <summary>
    /// Creates the setup data access object on first use; InitHeaderFrame reaches it during
    /// construction to fill the property lookup.
    /// </summary>
    SetupDAL SetupDAL
    {
      get
      {
        if(_setupDAL == null)
        {
          _setupDAL = new SetupDAL();
        }

        return _setupDAL;
      }
    }

    /// <summary>
    /// Creates the equipment data access object on first use and reuses it for every later load.
    /// </summary>
    EquipmentDAL DAL
    {
      get
      {
        if (_eqDAL == null)
        {
          _eqDAL = new EquipmentDAL();
        }

        return _eqDAL;
      }
    }

    /// <summary>
    /// Returns the first selected property, or null when the lookup does not exist yet or nothing
    /// is selected; callers check for null before using its Id.
    /// </summary>
    private IFMLookup SelectedProp
    {
      get
      {
        if(PropertyLookup != null)
        {
          return PropertyLookup.GetSelectedItems().FirstOrDefault();
        }

        return null;
      }
    }

    /// <summary>
    /// Projects the selected equipment types to their Ids, giving an empty list when nothing is
    /// chosen, which UpdateList reads as "no type filter".
    /// </summary>
    private System.Collections.Generic.List<long> SelectedEqTypes
    {
      get
      {
        if(EQTypeLookup != null)
        {
          return EQTypeLookup.GetSelectedItems().Select(eqType => eqType.Id).ToList();
        }
        
        return new System.Collections.Generic.List<long>();
      }
    }

    private void InitHeaderFrame()
    {
      // init the prop selector
      talrarelLabel propLabel = new talrarelLabel { LabelType = LabelTypes.SmallText, HorizontalOptions = LayoutOptions.StartAndExpand, Text = FacilityManager.LocalizationResources.Locale.prop };
      // The property items are read synchronously while the page is being built, and each lookup
      // action re-evaluates whether the search and refresh buttons are enabled.
      PropertyLookup = new LookupControl(false, true)
      {
        Placeholder = FacilityManager.LocalizationResources.Locale.select_prop,
        Items = SetupDAL.GetProperties(),
        OnLookupAction = new System.EventHandler<LookupEventArgs>(OnLookupButtonEnable)
      };

      // init the equipment type multi-lookup
      talrarelLabel typeLabel = new talrarelLabel { LabelType = LabelTypes.SmallText, HorizontalOptions = LayoutOptions.StartAndExpand, Text = FacilityManager.LocalizationResources.Locale.eqType };
      // Starts empty; OnAppearing fills the items once the types have been fetched.
      EQTypeLookup = new LookupControl(true, true)
      {
        Items = new System.Collections.Generic.List<EquipmentType>(),
        Placeholder = FacilityManager.LocalizationResources.Locale.select_eqType
      };
      // Changing the type selection only re-filters the equipment already loaded and does not
      // reload it.
      EQTypeLookup.OnLookupAction += (object sender, LookupEventArgs e) => { UpdateList(); };

      // init the search bar
      SearchBar = new FMEntry
      {
        Placeholder = FacilityManager.LocalizationResources.Locale.search,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.Center,
        Text = "",
        Margin = 0,
        Padding = 0
      };
      // Every edit re-filters the loaded list right away, so no button press is needed for text
      // search.
      SearchBar.ValueChanged += (object sender, TALRAREL.Mobile.Controls.ValueChangedEventArgs e) => { UpdateList(); };

      // init the search button
      SearchButton = new talrarelButton
      {
        IsPrimary = true,
        HorizontalOptions = LayoutOptions.Center,
        FontFamily = Utils.FontAwesomeUtil.GetFAPlatformFontFamily(),
        FontSize = 16,
        Text = IconSet.fa_Search.GetDescription().ToString(),
        Padding = new Thickness(10, 0),
        Margin = 0,
        IsEnabled = false
      };
      // A repeat search for the property already searched does nothing, and neither does a search
      // while a load is running. The refresh icon is the way to reload the same property.
      SearchButton.Clicked += (object sender, System.EventArgs e) =>
      {
        if (SelectedProp != null)
        {
          if (SelectedProp.Id != LastSearchedProp && !IsLoading)
          {
            LastSearchedProp = SelectedProp.Id;
            // A positive cached count means the property was loaded before, so the local store is
            // used. Zero means a server fetch.
            if (DAL.GetEquipmentCount(SelectedProp.Id, true) > 0)
            {
              GetEquipmentLocal();
            }
            else
            {
              GetEquipmentServer();
            }
            // The label is set right away, while the asynchronous load may still be running.
            LastSearchedLabel.Text = SelectedProp.PlaceholderLabel;
          }
        }
      };

      // init the layout (with search button beside the lookup controls)
      Grid controlLayout = new Grid
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        ColumnDefinitions =
        {
          new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
          new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
        },
        RowDefinitions =
        {
          new RowDefinition { Height = GridLength.Auto },
          new RowDefinition { Height = GridLength.Star },
          new RowDefinition { Height = GridLength.Auto },
          new RowDefinition { Height = GridLength.Star },
          new RowDefinition { Height = GridLength.Auto }
        },
        ColumnSpacing = 16
      };
      controlLayout.Children.Add(propLabel, 0, 0);
      controlLayout.Children.Add(PropertyLookup, 0, 1);
      // The button spans rows 0 to 1 of the second column, so it sits beside the property label
      // and lookup.
      controlLayout.Children.Add(SearchButton, 1, 2, 0, 2);
      controlLayout.Children.Add(typeLabel, 0, 2);
      controlLayout.Children.Add(EQTypeLookup, 0, 3);
      // The search box spans both columns in the last row.
      controlLayout.Children.Add(SearchBar, 0, 2, 4, 5);

      // init the frame
      HeaderFrame = new talrarelFrame
      {
        Margin = 0,
        Padding = 5,
        BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
        Content = controlLayout
      };
    }

    private void InitListFrame()
    {

      // set up the list itself
      EquipmentList = new ListView
      {
        ItemTemplate = new DataTemplate(typeof(EquipmentListItemCell)),
        HasUnevenRows = true,
        VerticalOptions = LayoutOptions.FillAndExpand,
        Margin = 0,
        ItemsSource = new System.Collections.Generic.List<Equipment>(),
        IsPullToRefreshEnabled = false,
        SelectionMode = ListViewSelectionMode.None
      };

      // init the "last searched label"
      LastSearchedLabel = new talrarelLabel { LabelType = LabelTypes.SmallText, HorizontalOptions = LayoutOptions.StartAndExpand, Margin = 10 };

      RefreshButton = new talrarelLabel
      {
        FontFamily = Utils.FontAwesomeUtil.GetFAPlatformFontFamily(),
        HorizontalOptions = LayoutOptions.EndAndExpand,
        Margin = 10,
        TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
        Text = IconSet.fa_Refresh.GetDescription().ToString(),
        IsEnabled = false
      };
      // The refresh icon always loads from the server for the current property and ignores
      // LastSearchedProp.
      RefreshButton.GestureRecognizers.Add(new TapGestureRecognizer
      {
        Command = new Command(new System.Action(() => { GetEquipmentServer(); }))
      });

      // set up the frame and place the list inside
      Grid headerGrid = new Grid
      {
        Padding = 0,
        Margin = 0,
        RowSpacing = 5,
        RowDefinitions =
        {
          new RowDefinition { Height = GridLength.Auto },
          new RowDefinition { Height = GridLength.Auto }
        },
        ColumnSpacing = 0,
        ColumnDefinitions =
        {
          new ColumnDefinition { Width = GridLength.Star },
          new ColumnDefinition { Width = GridLength.Star }
        }
      };
      headerGrid.Children.Add(LastSearchedLabel, 0, 0);
      headerGrid.Children.Add(RefreshButton, 1, 0);
      // A column header row spanning both columns, placed above the list.
      headerGrid.Children.Add(new EquipmentListItem(FacilityManager.LocalizationResources.Locale.eqType), 0, 2, 1, 2);

      ListFrame = new talrarelFrame
      {
        Margin = 0,
        Padding = 5,
        BorderThickness = 1,
        BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
        Content = new StackLayout {
          Orientation = StackOrientation.Vertical,
          Spacing = 0,
          Children = { headerGrid, EquipmentList }
        }
      };
    }

    protected override async void OnAppearing()
    {
      base.OnAppearing();

      // subscribe to list item select event
      MessagingCenter.Subscribe<EquipmentListItemCell, Equipment>(this, "ITEM_SELECTED", async (sender, eq) => {
        await Navigation.PushAsync(new EquipmentPage(eq));
      });

      // subscribe to the sort event
      MessagingCenter.Subscribe<EquipmentListItem, string>(this, "SORT_BY", (sender, column) => {
        if (DisplayEquipments != null)
        {
          if (column == SortBy)
          {
            ReverseSort = !ReverseSort;
          }
          else
          {
            ReverseSort = false;
          }
          SortBy = column;
          DisplayEquipments.Sort(CompareAndSortEquipment);
          // The list is sorted in place and stays the same instance, so clearing ItemsSource first
          // makes the ListView read it again.
          EquipmentList.ItemsSource = null;
          EquipmentList.ItemsSource = DisplayEquipments;
        }
      });

      // if we haven't loaded EQ types yet, get them from our server
      if (!HasLoadedEQTypes)
      {
        ActivityIndicator.ShowActivityIndicatorDialog(FacilityManager.LocalizationResources.Locale.load_loading);
        // Inside this branch the argument is always true.
        var result = await DAL.GetEquipmentTypes(!HasLoadedEQTypes);
        ActivityIndicator.HideActivityIndicatorDialog();

        // An expired login shows a notice and returns to the root page, leaving the type lookup
        // empty.
        if(result.AuthenticationRequired)
        {
          await DisplayAlert(FacilityManager.LocalizationResources.Locale.tokenExpired, FacilityManager.LocalizationResources.Locale.loginRedirect, FacilityManager.LocalizationResources.Locale.ok);
          await Navigation.PopToRootAsync();
        }
        else if(result.Success)
        {
          HasLoadedEQTypes = true;
          System.Collections.Generic.List<EquipmentType> results = result.Item;
          // The types are sorted by name before they are shown in the lookup.
          results.Sort(CompareAndSortEquipmentTypes);
          EQTypeLookup.Items = results;
        }
        else
        {
          await DisplayAlert(FacilityManager.LocalizationResources.Locale.err_err, $"{FacilityManager.LocalizationResources.Locale.err_loadEQTypes}:\n{result.ErrorMessage}", FacilityManager.LocalizationResources.Locale.ok);
        }
      }      
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();
      // unsubscribe from list item select event
      MessagingCenter.Unsubscribe<EquipmentListItemCell, Equipment>(this, "ITEM_SELECTED");

      // unsubscribe from list sort event
      MessagingCenter.Unsubscribe<EquipmentListItem, string>(this, "SORT_BY");
    }

    private void UpdateList()
    {
      // Text filtering starts at three characters. For "pu" all equipment is shown, while "Pump,
      // A1" is lowercased and split on spaces, commas, tabs and newlines before each item's Filter
      // is applied.
      if(SearchBar.Text.Length > 2)
      {
        System.Collections.Generic.List<string> searchTerms = SearchBar.Text.ToLower().Split(' ', ',', '\t', '\n').ToList();
        DisplayEquipments = AllEquipments.Where(contact => contact.Filter(searchTerms)).ToList();
      }
      else
      {
        DisplayEquipments = AllEquipments;
      }

      // The type filter is applied after the text filter, so an item must pass both.
      if(SelectedEqTypes.Count > 0)
      {
        DisplayEquipments = DisplayEquipments.Where(eq => SelectedEqTypes.Contains(eq.EquipmentTypeId)).ToList();
      }

      EquipmentList.ItemsSource = DisplayEquipments;
    }

    /// <summary>
    /// A cancelled lookup leaves both buttons as they were, and otherwise they are enabled only
    /// while a property is selected.
    /// </summary>
    private void OnLookupButtonEnable(object sender, LookupEventArgs e)
    {
      if (!e.DidCancel)
      {
        IFMLookup lookupItem = PropertyLookup.GetSelectedItems().FirstOrDefault();
        SearchButton.IsEnabled = lookupItem != null;
        RefreshButton.IsEnabled = lookupItem != null;
      }
    }

    private async void GetEquipmentLocal()
    {
      // IsLoading is shared with GetEquipmentServer, so only one load of either kind runs at a
      // time and overlapping requests are dropped.
      if (IsLoading)
      {
        return;
      }

      if (SelectedProp == null)
      {
        await DisplayAlert(FacilityManager.LocalizationResources.Locale.err_err, FacilityManager.LocalizationResources.Locale.err_propRequired, FacilityManager.LocalizationResources.Locale.ok);
        return;
      }

      IsLoading = true;
      EquipmentList.IsRefreshing = true;

      // Every type is loaded; UpdateList filters by the selected types, so a changed type selection
      // needs no reload.
      System.Collections.Generic.List<Equipment> results = await DAL.GetEquipmentListLocal(SelectedProp.Id, new System.Collections.Generic.List<long>(), true);
      // The loaded items are ordered by name before filtering, and this replaces any column sort
      // chosen earlier.
      AllEquipments = results.OrderBy(eq => eq.Name).ToList();
      UpdateList();

      IsLoading = false;
      EquipmentList.IsRefreshing = false;
    }

    private async void GetEquipmentServer()
    {
      if (IsLoading)
      {
        return;
      }

      if(SelectedProp == null)
      {
        await DisplayAlert(FacilityManager.LocalizationResources.Locale.err_err, FacilityManager.LocalizationResources.Locale.err_propRequired, FacilityManager.LocalizationResources.Locale.ok);
        return;
      }

      IsLoading = true;
      EquipmentList.IsRefreshing = true;

      // Every type is loaded, as in GetEquipmentLocal, and UpdateList filters by the selected types.
      var result = await DAL.GetEquipmentListServer(SelectedProp.Id, new System.Collections.Generic.List<long>(), true);

      // On an expired login the method returns before IsLoading is reset.
      if(result.AuthenticationRequired)
      {
        await DisplayAlert(FacilityManager.LocalizationResources.Locale.tokenExpired, FacilityManager.LocalizationResources.Locale.loginRedirect, FacilityManager.LocalizationResources.Locale.ok);
        await Navigation.PopToRootAsync();
        return;
      }
      else if(result.Success)
      {
        // A successful result replaces the list that was already shown, even when it is empty.
        if (result.Item != null)
        {
          // sort and update
          AllEquipments = result.Item.OrderBy(eq => eq.Name).ToList();
          UpdateList();
        }        
      }
      else
      {
        // A failed result that still carries items replaces the list, and the error is shown in
        // both cases.
        if (result.Item.Count() > 0)
        {
          // sort and update
          AllEquipments = result.Item.OrderBy(eq => eq.Name).ToList();
          UpdateList();
        }
        await DisplayAlert(FacilityManager.LocalizationResources.Locale.err_err, result.ErrorMessage, FacilityManager.LocalizationResources.Locale.ok);
      }

      IsLoading = false;
      EquipmentList.IsRefreshing = false;
    }

    /// <summary>
    /// Nulls sort before non-null items. SortBy "Name" compares names, "Middle" compares type
    /// names, and any other value, including the unset null, compares descriptions. Ties fall back
    /// to Id so the order is stable. For example, with equal names and Ids 3 and 7 the result is
    /// -1, or 1 when reversed.
    /// </summary>
    private int CompareAndSortEquipment(Equipment l, Equipment r)
    {
      int result;
      if (l == null && r == null)
      {
        result = 0;
      }
      else if (l != null && r == null)
      {
        result = 1;
      }
      else if (l == null && r != null)
      {
        result = -1;
      }
      else
      {
        if (SortBy == "Name") // Name
        {
          result = l.Name.CompareTo(r.Name);
        }
        else if (SortBy == "Middle") // category
        {
          result = l.EquipmentTypeName.CompareTo(r.EquipmentTypeName);
        }
        else // description
        {
          result = l.Description.CompareTo(r.Description);
        }

        if (result == 0)
        {
          result = l.Id.CompareTo(r.Id);
        }
      }

      // ReverseSort flips the whole result, including where null entries go.
      return result * (ReverseSort ? -1 : 1);
    }

    /// <summary>
    /// Orders types by name with nulls first; equal names compare as 0.
    /// </summary>
    private int CompareAndSortEquipmentTypes(EquipmentType l, EquipmentType r)
    {
      int result;
      if (l == null && r == null)
      {
        result = 0;
      }
      else if (l != null && r == null)
      {
        result = 1;
      }
      else if (l == null && r != null)
      {
        result = -1;
      }
      else
      {
        result = l.Name.CompareTo(r.Name);
      }

      return result;
    }

    private TALRAREL.Mobile.Controls.talrarelFrame HeaderFrame;
    private LookupControl PropertyLookup;
    private LookupControl EQTypeLookup;
    private TALRAREL.Mobile.Controls.talrarelFrame ListFrame;
    private TALRAREL.Mobile.Controls.talrarelLabel LastSearchedLabel;
    private ListView EquipmentList;
    private FMEntry SearchBar;
    private TALRAREL.Mobile.Controls.talrarelButton SearchButton;
    private TALRAREL.Mobile.Controls.talrarelLabel RefreshButton;

    private System.Collections.Generic.List<Equipment> DisplayEquipments;
    private System.Collections.Generic.List<Equipment> AllEquipments;
    /// <summary>
    /// Id of the property whose equipment the search button last loaded; it starts at 0 and is
    /// compared against each new selection.
    /// </summary>
    private long LastSearchedProp;

    /// <summary>
    /// The activity dialog is resolved from the dependency service once, when the page is created.
    /// </summary>
    IActivityIndicatorDialog ActivityIndicator = DependencyService.Get<IActivityIndicatorDialog>();

    /// <summary>
    /// Set during a load so that a second load, from either button, returns at once.
    /// </summary>
    bool IsLoading;
    bool HasLoadedEQTypes;
    /// <summary>
    /// Column key from the last sort message; null until the first sort, which makes the comparer
    /// sort by description.
    /// </summary>
    string SortBy;
    bool ReverseSort;
  }
}
