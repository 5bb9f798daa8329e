/*
 * Builds a searchable, sortable lookup list: a search bar, a Xamarin.Forms ListView and an
 * optional sort bar stacked in one layout, where each ILookup record becomes a ListViewItem row
 * showing an initials badge or image beside a header and a detail. Records enter through
 * ItemSource, which resets search and selection, fills itemSource and applies the SortBy order;
 * SortListView and SearchListView then point the ListView's ItemsSource at itemSource or a query
 * over it. A tap changes the ListView's SelectedItem, and OnPropertyChanged answers by toggling
 * that row's IsChecked. Each IsChecked change comes back through ItemPropertyChanged into
 * OnPropertyChanged, which keeps selectedItems, currentSelection and lastSelection in step and, in
 * single-select mode, unchecks the previous row. Set IsMultiSelect and SortBy before ItemSource,
 * because the cell template and the initial sort read them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelListView : talrarelStackLayout
    {

        #region Local Variables


        /// <summary>
        /// Both TextChanged and SearchButtonPressed run SearchListView. Setting Text from code also
        /// raises TextChanged, so clearing it resets the ListView to the full list.
        /// </summary>
        SearchBar searchBar;
        /// <summary>
        /// Its ItemsSource is replaced as a whole on each sort or search rather than edited in
        /// place.
        /// </summary>
        ListView listView;
        /// <summary>
        /// Master list of every row in the order ItemSource supplied them; sorting and searching
        /// only read from it, and it is the ItemsSource for the default order.
        /// </summary>
        talrarelRangeObservableCollection<ListViewItem> itemSource = new talrarelRangeObservableCollection<ListViewItem>();
        /// <summary>
        /// Rows currently checked, kept by OnPropertyChanged. Rows are matched by Data.hMy rather
        /// than by reference.
        /// </summary>
        ObservableCollection<ListViewItem> selectedItems = new ObservableCollection<ListViewItem>();

        /// <summary>
        /// Row most recently checked or tapped, set in OnPropertyChanged.
        /// </summary>
        ListViewItem currentSelection;
        /// <summary>
        /// Previously checked row; in single-select mode it is unchecked when another row becomes
        /// current.
        /// </summary>
        ListViewItem lastSelection;

        private bool isMultiSelect;
        /// <summary>
        /// Column applied by the last SortListView call. It decides whether a repeated tap flips
        /// direction and which label ReOrderViewCell puts on top.
        /// </summary>
        private CurrentSortModes CurrentSortMode = CurrentSortModes.Default;

        /// <summary>
        /// Each column remembers its own direction, so switching columns and back restores it.
        /// </summary>
        private bool isHeaderSortedAsc = true;
        private bool isDetailSortedAsc = true;

        /// <summary>
        /// Caption and icon colours for the active and inactive sort columns; the constructor may
        /// replace them from the theme.
        /// </summary>
        private Color ActiveSortColor = Color.Blue;
        private Color InactiveSortColor = Color.Gray;

        /// <summary>
        /// These three fields are overwritten each time the item template builds a cell, so they
        /// refer only to the newest cell.
        /// </summary>
        private talrarelStackLayout layoutData;
        private talrarelLabel labelHeader;
        private talrarelLabel labelDetail;

        /// <summary>
        /// Hidden until both sort captions hold text; see SortByHeaderCaption.
        /// </summary>
        talrarelStackLayout sortBar = new talrarelStackLayout
        {
            Orientation = StackOrientation.Horizontal,
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            IsVisible = false
        };

        talrarelIcon sortbarIcon = new talrarelIcon("FontAwesome.otf")
        {
            Icon = IconSet.md_Sort_By_Alpha,
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            IconShape = Shapes.Circle,
            AccessibilityID = "acc_id_icon_default_sort"
        };

        /// <summary>
        /// Holds the header caption followed by its direction icon. Tapping either one sorts by
        /// header.
        /// </summary>
        talrarelStackLayout headersortStack = new talrarelStackLayout
        {
            Orientation = StackOrientation.Horizontal,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Spacing = 0,
            AccessibilityID = "acc_id_stk_header_sort"
        };

        talrarelIcon HeaderSortIcon = new talrarelIcon("FontAwesome.otf")
        {
            Icon = IconSet.fa_SortAlphaAsc,
            IconBackgroundColor = Color.Transparent,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.Center,
            AccessibilityID = "acc_id_icon_header_sort"
        };

        talrarelLabel HeaderSortText = new talrarelLabel
        {
            LabelType = LabelTypes.SmallText,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            VerticalOptions = LayoutOptions.Center,
            AccessibilityID = "acc_id_lbl_header_sort"
        };

        /// <summary>
        /// Detail counterpart of headersortStack; tapping the caption or the icon sorts by detail.
        /// </summary>
        talrarelStackLayout detailsortStack = new talrarelStackLayout
        {
            Orientation = StackOrientation.Horizontal,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Spacing = 0,
            AccessibilityID = "acc_id_stk_detail_sort"
        };

        talrarelIcon DetailSortIcon = new talrarelIcon("FontAwesome.otf")
        {
            Icon = IconSet.fa_SortAlphaAsc,
            IconBackgroundColor = Color.Transparent,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.Center,
            AccessibilityID = "acc_id_icon_detail_sort"
        };

        talrarelLabel DetailSortText = new talrarelLabel
        {
            LabelType = LabelTypes.SmallText,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            VerticalOptions = LayoutOptions.Center,
            AccessibilityID = "acc_id_lbl_detail_sort"
        };

        /// <summary>
        /// Tapping it sorts "ByDefault", which restores insertion order and greys both columns.
        /// </summary>
        talrarelLabel clearSort = new talrarelLabel
        {
            Text = "Clear Sort",
            LabelType = LabelTypes.SmallText,
            HorizontalOptions = LayoutOptions.Center,
            AccessibilityID = "acc_id_lbl_clear_sort"
        };
        #endregion

        /// <summary>
        /// ItemTapped and ItemSelected are raised with this control as the sender and the
        /// ListView's own event arguments.
        /// </summary>
        public event EventHandler ItemTapped;
        public event EventHandler ItemSelected;
        /// <summary>
        /// Hides the base PropertyChanged event. It is raised at the end of OnPropertyChanged for
        /// every change that method receives.
        /// </summary>
        public new event EventHandler PropertyChanged;

        /// <summary>
        /// isRecycled picks the RecycleElement caching strategy, which reuses cells instead of
        /// creating one per row.
        /// </summary>
        public talrarelListView(bool isRecycled = false)
        {
            HeaderSortText.LabelType = LabelTypes.SmallText;
            DetailSortText.LabelType = LabelTypes.SmallText;
            // Icon sizes are copied from the caption labels' FontSize as it stands after LabelType
            // is set.
            HeaderSortIcon.IconSize = HeaderSortText.FontSize;
            DetailSortIcon.IconSize = DetailSortText.FontSize;

            headersortStack.Children.Add(HeaderSortText);
            headersortStack.Children.Add(HeaderSortIcon);

            detailsortStack.Children.Add(DetailSortText);
            detailsortStack.Children.Add(DetailSortIcon);


            // Sort bar order from left to right: bar icon, header sort, divider, detail sort,
            // divider, Clear Sort.
            sortBar.Children.Add(sortbarIcon);
            sortBar.Children.Add(headersortStack);
            sortBar.Children.Add(new talrarelBoxView { DisplayType = talrarelBoxView.DisplayTypes.VerticalDivider });
            sortBar.Children.Add(detailsortStack);
            sortBar.Children.Add(new talrarelBoxView { DisplayType = talrarelBoxView.DisplayTypes.VerticalDivider });
            sortBar.Children.Add(clearSort);
            sortBar.Padding = new Thickness(3, 3, 3, 1);

            searchBar = new SearchBar { Placeholder = "Search", HeightRequest = 50 };
            // Default placement, used when theming is off or the theme gives no placement.
            string position = "BOTTOM";
            if (talrarelConfigurations.ApplyTheme)
            {
                // The sort bar's own colours are applied only when the theme's secondary colour is
                // set.
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Variables.Colors.Secondary))
                {
                    sortBar.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.LookupList.SortBar.BackgroundColor);
                    sortbarIcon.IconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.LookupList.SortBar.BarIconBackgroundColor);
                    sortbarIcon.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.SortBar.BarIconColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.SortBar.ActiveColor))
                {
                    ActiveSortColor = Theme.GetColor(Theme.talrarelStyle.LookupList.SortBar.ActiveColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.SortBar.InactiveColor))
                {
                    InactiveSortColor = Theme.GetColor(Theme.talrarelStyle.LookupList.SortBar.InactiveColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.SearchBar.TextColor))
                {
                    searchBar.TextColor = Theme.GetColor(Theme.talrarelStyle.LookupList.SearchBar.TextColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.SearchBar.PlaceholderColor))
                {
                    searchBar.PlaceholderColor = Theme.GetColor(Theme.talrarelStyle.LookupList.SearchBar.PlaceholderColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.SearchBar.PlaceholderColor))
                {
                    searchBar.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.LookupList.SearchBar.BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.SortBar.Placement))
                {
                    // Upper-casing makes the placement match case-insensitive; for example, "top"
                    // becomes TOP.
                    position = Theme.talrarelStyle.LookupList.SortBar.Placement.ToUpper();
                }
            }

            if (isRecycled)
            {
                listView = new ListView(ListViewCachingStrategy.RecycleElement);
            }
            else
            {
                listView = new ListView();
            }
            // Insets the list by 5 on each side.
            listView.Margin = new Thickness(5, 0, 5, 0);

            // Each of the five sort triggers (two header, two detail, one clear) wraps
            // SortListView in BeginRefresh/EndRefresh on the inner ListView.
            HeaderSortIcon.IconClicked += (s, e) =>
            {
                listView.BeginRefresh();
                SortListView("ByHeader");
                listView.EndRefresh();
            };
            // The text caption gets its own tap recognizer so that tapping the words sorts just as
            // tapping the icon does.
            var SortTapped = new TapGestureRecognizer();
            SortTapped.Tapped += (s, e) =>
            {
                listView.BeginRefresh();
                SortListView("ByHeader");
                listView.EndRefresh();
            };
            HeaderSortText.GestureRecognizers.Add(SortTapped);

            DetailSortIcon.IconClicked += (s, e) =>
            {
                listView.BeginRefresh();
                SortListView("ByDetail");
                listView.EndRefresh();
            };
            var SortDetailTapped = new TapGestureRecognizer();
            SortDetailTapped.Tapped += (s, e) =>
            {
                listView.BeginRefresh();
                SortListView("ByDetail");
                listView.EndRefresh();
            };
            DetailSortText.GestureRecognizers.Add(SortDetailTapped);

            var clearListTapped = new TapGestureRecognizer();
            clearListTapped.Tapped += (s, e) =>
            {
                listView.BeginRefresh();
                SortListView("ByDefault");
                listView.EndRefresh();
            };
            clearSort.GestureRecognizers.Add(clearListTapped);

            // Zero spacing places the search bar, sort bar and list directly against each other.
            Spacing = 0;
            // Placement values other than TOP, CENTER, MIDDLE and BOTTOM leave the sort bar out of
            // the layout.
            if (position == "TOP")
            {
                Children.Add(sortBar);
            }
            // The search bar is always added; HasSearchBar only toggles its visibility.
            Children.Add(searchBar);
            if (position == "CENTER" || position == "MIDDLE")
            {
                Children.Add(sortBar);
            }
            Children.Add(listView);
            if (position == "BOTTOM")
            {
                Children.Add(sortBar);
            }


            this.searchBar.TextChanged += (sender, e) =>
            {
                SearchListView(searchBar.Text);
            };
            this.searchBar.SearchButtonPressed += (sender, e) =>
            {
                SearchListView(searchBar.Text);
            };
            // Binds to a "SelectedItem" path on the binding context.
            listView.SetBinding(ListView.SelectedItemProperty, "SelectedItem");
            // Forwards the tap with this control as the sender.
            listView.ItemTapped += (o, e) =>
            {
                OnItemTapped(this, e);
            };
            listView.ItemSelected += (o, e) =>
            {
                OnItemSelected(this, e);
            };
            // Every ListView property change, including SelectedItem, goes to OnPropertyChanged.
            // That is how a tap becomes a check toggle.
            listView.PropertyChanged += (s, e) =>
            {
                OnPropertyChanged(this, e);
            };

            //Enable UnevenRows
            listView.HasUnevenRows = true;

            //Setup a DataTemplate
            listView.ItemTemplate = new DataTemplate(() =>
            {
                // Defaults used when theming is off or a theme value is blank. hRequest is the
                // side length of the square avatar area, 50 by default.
                double hRequest = 50;
                double fontSize = 14;
                Color fontColor = Color.White;
                Color backgroundColor = Color.DarkSlateGray;
                Color checkcolor = Color.White;
                Color checkbackgroundColor = Color.Green;
                Thickness padding = new Thickness();

                if (talrarelConfigurations.ApplyTheme)
                {
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.DecorationSize))
                    {
                        // Double.Parse uses the current culture and throws on a malformed theme
                        // value.
                        hRequest = Double.Parse(Theme.talrarelStyle.LookupList.DecorationSize);
                    }

                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.InitialBadge.FontColor))
                    {
                        fontColor = Theme.GetColor(Theme.talrarelStyle.LookupList.InitialBadge.FontColor);
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.InitialBadge.BackgroundColor))
                    {
                        backgroundColor = Theme.GetColor(Theme.talrarelStyle.LookupList.InitialBadge.BackgroundColor);
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.InitialBadge.FontSize))
                    {
                        // Like DecorationSize, parsed with Double.Parse, so a malformed value
                        // throws while the cell is built.
                        fontSize = Double.Parse(Theme.talrarelStyle.LookupList.InitialBadge.FontSize);
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.CheckBox.Color))
                    {
                        checkcolor = Theme.GetColor(Theme.talrarelStyle.LookupList.CheckBox.Color);
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.CheckBox.BackgroundColor))
                    {
                        checkbackgroundColor = Theme.GetColor(Theme.talrarelStyle.LookupList.CheckBox.BackgroundColor);
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.ListItemPadding))
                    {
                        // The theme's padding string is converted by Util.GetThickness and becomes
                        // the padding of the whole row.
                        padding = Util.GetThickness(Theme.talrarelStyle.LookupList.ListItemPadding);
                    }
                }

                //Create our abslute layout
                var layout = new AbsoluteLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Start,
                    HeightRequest = hRequest,
                    WidthRequest = hRequest,
                    MinimumHeightRequest = hRequest,
                    MinimumWidthRequest = hRequest,
                };

                // iOS rows get extra margin around the avatar.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    layout.Margin = new Thickness(2, 5, 2, 5);
                }

                //Create the talrarelBadge for initials
                talrarelBadge badge = new talrarelBadge(true)
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BoxColor = backgroundColor,
                    TextColor = fontColor,
                    FontSize = fontSize,
                };
                // On iOS, half the size gives a circle; other platforms use a larger radius value
                // for the same round shape.
                badge.CornerRadius = (Device.RuntimePlatform == Device.iOS) ? (float)hRequest / 2 : (float)hRequest * 2.5f;
                // The badge shows Initials and is hidden when HasImage is true, so the badge and
                // the image are never visible together.
                badge.SetBinding(talrarelBadge.TextProperty, new Binding("Initials"));
                badge.SetBinding(talrarelBadge.IsVisibleProperty, new Binding() { Path = "HasImage", Converter = new InvertBooleanConverter() });
                badge.SetBinding(talrarelBadge.AccessibilityIDProperty, new Binding("LookupHeader"));
                // Proportional rectangle (0,0,1,1) with AbsoluteLayoutFlags.All stretches the
                // badge over the whole avatar square.
                layout.Children.Add(badge,
                new Rectangle(0, 0, 1, 1),
                AbsoluteLayoutFlags.All);

                //Create the talrarelImage for Images
                talrarelImage carImage = new talrarelImage
                {
                    Shape = Shapes.Circle,
                    Aspect = Aspect.AspectFit,
                    FillColor = backgroundColor,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // ArrayToImageConverter turns the row's ImageArray bytes into the image source.
                Binding myImageBinding = new Binding { Path = "ImageArray", Converter = new ArrayToImageConverter() };
                carImage.SetBinding(Image.SourceProperty, myImageBinding);
                carImage.SetBinding(talrarelImage.AccessibilityIDProperty, new Binding("LookupHeader"));

                var imgstack = new talrarelStackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                imgstack.Children.Add(carImage);
                // Visible only when HasImage is true, which is the inverse of the badge.
                imgstack.SetBinding(talrarelStackLayout.IsVisibleProperty, "HasImage");

                layout.Children.Add(imgstack,
                new Rectangle(0, 0, 1, 1),
                AbsoluteLayoutFlags.All);


                //Create the talrarelIcon for the check mark
                talrarelIcon IsChecked_icon = new talrarelIcon("FontAwesome.otf")
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Icon = IconSet.md_Check,
                    IconSize = hRequest / 4,
                    IconColor = checkcolor,
                    IconBackgroundColor = checkbackgroundColor,
                    IconShape = Shapes.Circle,
                    IconPadding = new Thickness(0),
                    IsEnabled = false,
                };
                IsChecked_icon.SetBinding(talrarelIcon.IsVisibleProperty, new Binding("IsChecked"));
                IsChecked_icon.SetBinding(talrarelIcon.AccessibilityIDProperty, new Binding("LookupHeader"));

                // Read each time a cell is built, so IsMultiSelect must be set before the rows are
                // created for check marks to appear.
                if (IsMultiSelect)
                {
                    // Proportional rectangle (1,1,.35,.35) puts the check mark at the bottom-right
                    // corner at 35% of the avatar size. With hRequest 50 it covers about 17.5
                    // units, and the glyph size is 50/4 = 12.5.
                    layout.Children.Add(IsChecked_icon,
                    new Rectangle(1, 1, .35, .35),
                    AbsoluteLayoutFlags.All);
                }


                //Create a layout for data
                layoutData = new talrarelStackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                };

                //Create the View for the Header
                labelHeader = new talrarelLabel
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment=TextAlignment.Center
                };
                // The header text and its accessibility id both bind to LookupHeader.
                labelHeader.SetBinding(talrarelLabel.TextProperty, "LookupHeader");
                labelHeader.SetBinding(talrarelLabel.AccessibilityIDProperty, new Binding("LookupHeader"));
                labelHeader.LabelType = LabelTypes.ItemTitle;

                //Create the View for the Detail
                labelDetail = new talrarelLabel
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                labelDetail.SetBinding(talrarelLabel.TextProperty, "LookupDetail");
                labelDetail.SetBinding(talrarelLabel.AccessibilityIDProperty, new Binding("LookupDetail"));
                // Detail visibility comes from LookupDetail through EmptyStringBooleanConverter.
                labelDetail.SetBinding(talrarelLabel.IsVisibleProperty, new Binding("LookupDetail") { Converter = new EmptyStringBooleanConverter() });
                labelDetail.LabelType = LabelTypes.ItemSubTitle;

                // Puts the two labels into layoutData in the order of the current sort. On a fresh
                // cell they are not yet children, so the Remove calls find nothing to remove.
                ReOrderViewCell();

                Thickness iPadding = padding;

                // Each row is a horizontal stack: the avatar square on the left and the
                // header/detail column filling the rest.
                return new ViewCell
                {
                    View = new talrarelStackLayout
                    {

                        Padding = iPadding,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            layout,
                            layoutData
                        }
                    }
                };
            });
        }

        /// <summary>
        /// layoutData, labelHeader and labelDetail hold only the most recently created cell, so
        /// this reorders that one cell; other cells keep the order they had when they were built.
        /// The sorted field is put on top, and the negative bottom margin pulls the second label
        /// closer to it.
        /// </summary>
        private void ReOrderViewCell()
        {
            // Null until the template has built at least one cell. ItemSource calls this method
            // and can run before any cell exists.
            if (layoutData != null)
            {
                if (CurrentSortMode == CurrentSortModes.Detail)
                {
                    // Both labels are removed before re-adding, so a second call does not add them
                    // twice.
                    layoutData.Children.Remove(labelHeader);
                    layoutData.Children.Remove(labelDetail);
                    labelDetail.Margin = new Thickness(0, 5, 0, -5);
                    labelHeader.Margin = new Thickness(0, 0, 0, 5);
                    layoutData.Children.Add(labelDetail);
                    layoutData.Children.Add(labelHeader);
                }
                else
                {
                    layoutData.Children.Remove(labelHeader);
                    layoutData.Children.Remove(labelDetail);

                    labelHeader.Margin = new Thickness(0, 5, 0, -5);
                    labelDetail.Margin = new Thickness(0, 0, 0, 5);
                    layoutData.Children.Add(labelHeader);
                    layoutData.Children.Add(labelDetail);
                }
            }
        }

        /// <summary>
        /// Setting the source resets the search, the selection and the check history before loading
        /// the records. Null leaves the list empty and skips sorting.
        /// </summary>
        public IEnumerable<ILookup> ItemSource
        {
            // Write-only: the rows can be read back only through the ListView or SelectedItems.
            set
            {
                // Clearing the text raises TextChanged, which briefly sets ItemsSource to
                // itemSource before the sort below replaces it.
                searchBar.Text = "";
                itemSource.Clear();
                selectedItems.Clear();
                listView.SelectedItem = null;
                currentSelection = null;
                lastSelection = null;

                if (value != null)
                {
                    // Rows are gathered first and added with one AddRange, so listeners get one
                    // Reset instead of one notification per row.
                    List<ListViewItem> items = new List<ListViewItem>();
                    foreach (var item in value)
                    {
                        var listItem = new ListViewItem(item);
                        // A row's IsChecked change reaches OnPropertyChanged through this handler.
                        listItem.PropertyChanged += ItemPropertyChanged;
                        items.Add(listItem);
                    }

                    //Sorting the List
                    this.itemSource.AddRange(items);
                    // The sort is applied after the items are added because SortListView assigns
                    // ItemsSource from itemSource.
                    switch (sortBy)
                    {
                        case LookupSortBy.Default:
                            SortListView("ByDefault");
                            break;
                        case LookupSortBy.Header:
                            SortListView("ByHeader");
                            break;
                        case LookupSortBy.Detail:
                            SortListView("ByDetail");
                            break;
                    }

                    // Applies the label order for the chosen sort to the most recent cell.
                    ReOrderViewCell();
                }
            }
        }

        public bool HasSearchBar
        {
            get
            {
                return searchBar.IsVisible;
            }
            set
            {
                searchBar.IsVisible = value;
            }
        }

        /// <summary>
        /// Only stored here. The cell template reads it, so rows that were already built keep their
        /// current look.
        /// </summary>
        public bool IsMultiSelect
        {
            get
            {
                return isMultiSelect;
            }
            set
            {
                isMultiSelect = value;
            }
        }

        /// <summary>
        /// Comma-joined headers of the selected rows, in the order they were selected; empty when
        /// nothing is selected.
        /// </summary>
        public string Value
        {
            // Example: selected rows with headers "Alpha" then "Beta" give "Alpha,Beta". A blank
            // header that comes while values is still blank adds nothing, so "" then "B" gives
            // "B".
            get
            {
                string values = "";
                if (selectedItems != null && selectedItems != null)
                {
                    foreach (var item in selectedItems)
                    {
                        if (string.IsNullOrWhiteSpace(values))
                        {
                            values = item.LookupHeader;
                        }
                        else
                        {
                            values = values + "," + item.LookupHeader;
                        }
                    }
                }
                return values;
            }
        }

        /// <summary>
        /// Passes straight through to the inner ListView. A new value also changes the ListView's
        /// SelectedItem, which reaches OnPropertyChanged and toggles that row's IsChecked.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return listView.SelectedItem;
            }
            set
            {
                // Assigning the value it already holds does nothing and raises no notification.
                if (listView.SelectedItem != value)
                {
                    listView.SelectedItem = value;
                    NotifyPropertyChanged(nameof(SelectedItem));
                }
            }
        }

        public ObservableCollection<ListViewItem> SelectedItems
        {
            get
            {
                // Returns the live collection that OnPropertyChanged updates.
                return selectedItems;
            }
            set
            {
                // The caller's collection object itself becomes selectedItems, so later check
                // changes edit it.
                selectedItems = value;
                // An empty or null collection replaces selectedItems without clearing any check
                // marks on the rows.
                if ((selectedItems != null) && (selectedItems.Count() > 0))
                {
                    // Snapshot of all rows, each set unchecked before the incoming selection is
                    // applied.
                    List<ListViewItem> temp = new List<ListViewItem>();
                    foreach (var item in itemSource)
                    {
                        item.IsChecked = false;
                        temp.Add(item);
                    }
                    // The rows are re-added from temp after the check states are applied.
                    itemSource.Clear();

                    foreach (var selectedItem in selectedItems)
                    {
                        // Matches on Data.hMy rather than reference, so an incoming selection
                        // built from other ListViewItem instances still checks the row with the
                        // same record. Only rows whose check state differs are touched, and the
                        // last one touched becomes lastSelection for single-select.
                        ListViewItem refFinder = temp.Where((x) => x.Data.hMy == selectedItem.Data.hMy && x.IsChecked != selectedItem.IsChecked).FirstOrDefault();
                        if (refFinder != null)
                        {
                            refFinder.IsChecked = selectedItem.IsChecked;
                            lastSelection = refFinder;
                        }
                    }

                    // Items are re-added one by one after Clear; the handler is detached before
                    // it is attached, so each row keeps a single PropertyChanged handler.
                    foreach (var item in temp)
                    {
                        item.PropertyChanged -= ItemPropertyChanged;
                        item.PropertyChanged += ItemPropertyChanged;
                        itemSource.Add(item);
                    }
                    // Raised as an IsChecked change so OnPropertyChanged rebuilds selectedItems
                    // from the checked rows.
                    NotifyPropertyChanged(nameof(talrarelListView.ListViewItem.IsChecked));
                }
            }
        }



        /// <summary>
        /// The sender is replaced by this control, so OnPropertyChanged cannot tell which row
        /// changed and finds it by scanning itemSource.
        /// </summary>
        private void ItemPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(this, e);
        }

        #region Sorting Features

        /// <summary>
        /// Both captions must hold text for the sort bar to appear.
        /// </summary>
        public string SortByHeaderCaption
        {
            get
            {
                return HeaderSortText.Text;
            }
            set
            {
                HeaderSortText.Text = value;
                // The sort bar shows only when both captions are non-blank, so setting one caption
                // alone keeps it hidden.
                sortBar.IsVisible = !(string.IsNullOrWhiteSpace(SortByDetailCaption) || string.IsNullOrWhiteSpace(SortByHeaderCaption)) ? true : false;
            }
        }

        public string SortByDetailCaption
        {
            get
            {
                return DetailSortText.Text;
            }
            set
            {
                DetailSortText.Text = value;
                // Same visibility rule as SortByHeaderCaption.
                sortBar.IsVisible = !(string.IsNullOrWhiteSpace(SortByDetailCaption) || string.IsNullOrWhiteSpace(SortByHeaderCaption)) ? true : false;
            }
        }


        /// <summary>
        /// Read only when ItemSource is assigned, so changing it later does not re-sort the rows
        /// already shown.
        /// </summary>
        private LookupSortBy sortBy;
        public LookupSortBy SortBy
        {
            get
            {
                return sortBy;
            }
            set
            {
                sortBy = value;
            }
        }

        /// <summary>
        /// Redeclared as internal, so code outside the assembly cannot set it through this type.
        /// </summary>
        internal new string AccessibilityID
        {
            get
            {
                return base.AccessibilityID;
            }
            set
            {
                base.AccessibilityID = value;
            }
        }

        /// <summary>
        /// Both methods pass through to the inner ListView and are meant to be used as a pair
        /// around bulk changes.
        /// </summary>
        public void BeginRefresh()
        {
            listView.BeginRefresh();
        }
        public void EndRefresh()
        {
            listView.EndRefresh();
        }

        /// <summary>
        /// Any search text is cleared first because sorting replaces ItemsSource with the full
        /// list; a filter left in the box would no longer match the rows shown.
        /// </summary>
        void SortListView(string sortBy)
        {
            // Clearing the text raises TextChanged and runs SearchListView before the sort below
            // sets ItemsSource.
            if (!string.IsNullOrEmpty(searchBar.Text))
            {
                searchBar.Text = "";
            }

            // Tapping the already active column flips its direction, while switching from another
            // column keeps that column's last direction. Example: Header asc, then Detail, then
            // Header shows Header asc again.
            if (sortBy == "ByHeader")
            {
                if (CurrentSortMode == CurrentSortModes.Header)
                {
                    isHeaderSortedAsc = !isHeaderSortedAsc;
                }

                // The icon shows the direction just applied.
                if (isHeaderSortedAsc)
                {
                    HeaderSortIcon.Icon = IconSet.fa_SortAlphaAsc;
                }
                else
                {
                    HeaderSortIcon.Icon = IconSet.fa_SortAlphaDesc;
                }
                // The chosen column gets ActiveSortColor and the other column InactiveSortColor.
                HeaderSortText.TextColor = ActiveSortColor;
                HeaderSortIcon.IconColor = ActiveSortColor;
                DetailSortText.TextColor = InactiveSortColor;
                DetailSortIcon.IconColor = InactiveSortColor;

                CurrentSortMode = CurrentSortModes.Header;
                // ItemsSource becomes a deferred LINQ query over itemSource, so later changes to
                // itemSource do not raise collection notifications through it.
                listView.ItemsSource = (isHeaderSortedAsc) ? itemSource.OrderBy(x => x.LookupHeader) : itemSource.OrderByDescending(x => x.LookupHeader);

            }
            else if (sortBy == "ByDetail")
            {
                if (CurrentSortMode == CurrentSortModes.Detail)
                {
                    isDetailSortedAsc = !isDetailSortedAsc;
                }

                if (isDetailSortedAsc)
                {
                    DetailSortIcon.Icon = IconSet.fa_SortAlphaAsc;
                }
                else
                {
                    DetailSortIcon.Icon = IconSet.fa_SortAlphaDesc;
                }
                DetailSortText.TextColor = ActiveSortColor;
                DetailSortIcon.IconColor = ActiveSortColor;
                HeaderSortText.TextColor = InactiveSortColor;
                HeaderSortIcon.IconColor = InactiveSortColor;

                CurrentSortMode = CurrentSortModes.Detail;
                // OrderBy uses the default string comparer; a null LookupDetail sorts first in
                // ascending order.
                listView.ItemsSource = (isDetailSortedAsc) ? itemSource.OrderBy(x => x.LookupDetail) : itemSource.OrderByDescending(x => x.LookupDetail);
            }
            else
            {
                // The stored directions are kept. Example: Header desc, then Clear Sort, then
                // Header shows Header desc again, because CurrentSortMode is Default when Header
                // is tapped, so no flip happens.
                HeaderSortText.TextColor = InactiveSortColor;
                HeaderSortIcon.IconColor = InactiveSortColor;
                DetailSortText.TextColor = InactiveSortColor;
                DetailSortIcon.IconColor = InactiveSortColor;
                CurrentSortMode = CurrentSortModes.Default;
                // Default order is insertion order from the ItemSource setter.
                listView.ItemsSource = itemSource;
            }
        }


        /// <summary>
        /// Private mirror of LookupSortBy, tracking what is actually applied to the list right now.
        /// </summary>
        private enum CurrentSortModes
        {
            Header,
            Detail,
            Default
        }

        #endregion


        /// <summary>
        /// Case-insensitive substring match on header or detail, against the unsorted itemSource,
        /// so a filtered view loses the current sort order. A null header or detail never matches.
        /// </summary>
        void SearchListView(string filter)
        {
            // The filter is applied between BeginRefresh and EndRefresh on the inner ListView.
            listView.BeginRefresh();
            if (string.IsNullOrWhiteSpace(filter))
            {
                // A blank or whitespace filter shows every row in insertion order.
                listView.ItemsSource = itemSource;
            }
            else
            {
                // The filter is lower-cased once here, and each header and detail is lower-cased
                // when it is compared. Example: filter "RO" matches the header "Acme Road".
                filter = filter.ToLower();
                listView.ItemsSource = itemSource.Where(x => (x.LookupHeader ?? "").ToLower().Contains(filter) ||
                                                                (x.LookupDetail ?? "").ToLower().Contains(filter)
                                                                );
            }
            listView.EndRefresh();
        }

        /// <summary>
        /// The sender argument is ignored; subscribers always receive this control.
        /// </summary>
        public virtual void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ItemTapped?.Invoke(this, e);
        }
        /// <summary>
        /// The native selection is cleared right away so the same row can be tapped again; clearing
        /// it raises ItemSelected with null, which the early return swallows.
        /// </summary>
        public virtual void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null) return;
            listView.SelectedItem = null;


            // The arguments still carry the selected row, even though the ListView selection has
            // been cleared.
            ItemSelected?.Invoke(this, e);
        }

        /// <summary>
        /// Handles both row check changes and the list's SelectedItem changes, then forwards every
        /// event to PropertyChanged subscribers.
        /// </summary>
        public virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Check changes arrive here from rows through ItemPropertyChanged and from the
            // SelectedItems setter.
            if (e.PropertyName == nameof(talrarelListView.ListViewItem.IsChecked))
            {
                // A null selectedItems is replaced by a new empty collection and stored back at
                // the end of this branch.
                ObservableCollection<ListViewItem> items = this.selectedItems ?? new ObservableCollection<ListViewItem>();

                // Each pass applies at most one change: it stops at the first row whose check
                // state disagrees with the selection (newly checked or newly unchecked). This
                // relies on a single row changing per notification.
                foreach (var item in itemSource)
                {
                    // While the selection is empty, the only possible change is a newly checked
                    // row.
                    if (items.Count() > 0)
                    {
                        // Rows are compared by Data.hMy, so a different ListViewItem object for
                        // the same record counts as selected.
                        if (items.Where((x) => x.Data.hMy == item.Data.hMy).FirstOrDefault() == null)
                        {
                            if (item.IsChecked)
                            {
                                items.Add(item);
                                currentSelection = item;
                                break;
                            }
                        }
                        else
                        {
                            if (item.IsChecked == false)
                            {
                                ListViewItem refFinder = items.Where((x) => x.Data.hMy == item.Data.hMy).FirstOrDefault();
                                if (refFinder != null)
                                {
                                    items.Remove(refFinder);
                                    break;

                                }
                            }
                        }


                    }
                    else
                    {
                        if (item.IsChecked)
                        {
                            items.Add(item);
                            currentSelection = item;
                            break;
                        }
                    }
                }

                // Stores the updated collection, which is the same object unless selectedItems was
                // null.
                selectedItems = items;
                // Single-select: unchecking the previous row sets IsChecked again, which re-enters
                // this method and removes it from selectedItems before control returns here.
                if (!isMultiSelect)
                {
                    // The comparison with currentSelection keeps the row that was just checked
                    // from being unchecked again.
                    if (lastSelection != null && lastSelection != currentSelection)
                    {


                        // The previous row is unchecked only if it is still one of itemSource's
                        // rows.
                        if (itemSource.Where((x) => x == lastSelection).FirstOrDefault() != null)
                        {
                            itemSource.Where((x) => x == lastSelection).FirstOrDefault().IsChecked = false;
                            lastSelection = currentSelection;
                        }
                    }
                }

                // Also runs after an uncheck, where currentSelection was not reassigned, so
                // lastSelection keeps pointing at the most recently checked row.
                lastSelection = currentSelection;
            }
            else if (e.PropertyName == nameof(talrarelListView.SelectedItem))
            {
                // A tap toggles the row's check. In single-select with an existing selection,
                // re-tapping the selected row leaves it checked, so the only way to change it is
                // to pick another row.
                if (listView.SelectedItem != null)
                {

                    // The rows are ListViewItem objects, so the cast holds for taps. Any other
                    // object set through SelectedItem makes the cast throw InvalidCastException.
                    ListViewItem currentselection = (ListViewItem)listView.SelectedItem;
                    currentSelection = currentselection;
                    if (!isMultiSelect && selectedItems != null && selectedItems.Count > 0)
                    {
                        // Single-select with an existing selection: only a tap on a different
                        // record toggles, and that toggle unchecks the old row through the
                        // IsChecked branch.
                        if (selectedItems.First().Data.hMy != currentSelection.Data.hMy)
                        {
                            currentselection.IsChecked = !currentselection.IsChecked;
                        }
                    }
                    else
                    {
                        // Multi-select, or nothing selected yet: each tap flips the row, so a
                        // second tap unchecks it.
                        currentselection.IsChecked = !currentselection.IsChecked;
                    }
                }
            }
            // Forwarded after handling, including every unrelated ListView property change.
            PropertyChanged?.Invoke(this, e);
        }

        #region Inner Classes

        /// <summary>
        /// Suppresses per-item notifications during AddRange so bound views refresh once.
        /// </summary>
        private class talrarelRangeObservableCollection<T> : ObservableCollection<T>
        {
            /// <summary>
            /// While true, OnCollectionChanged drops notifications; only AddRange sets it.
            /// </summary>
            private bool _suppressNotification;

            protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
            {
                if (!_suppressNotification)
                {
                    base.OnCollectionChanged(e);
                }
            }

            public void AddRange(IEnumerable<T> list)
            {
                // A null list throws before the flag is set, so notifications stay enabled.
                if (list == null)
                {
                    throw new ArgumentNullException(nameof(list));
                }

                _suppressNotification = true;
                foreach (T item in list)
                {
                    // Each Add still updates the collection, but its notification is dropped while
                    // the flag is set.
                    Add(item);
                }
                // The flag is reset before the Reset event is raised, because OnCollectionChanged
                // would drop it otherwise.
                _suppressNotification = false;
                // A single Reset tells listeners to re-read the whole collection.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Row wrapper for one ILookup. The header, detail and avatar are copied when the row is
        /// built, so later changes to the lookup do not show in the list.
        /// </summary>
        public class ListViewItem : INotifyPropertyChanged
        {

            /// <summary>
            /// The empty delegate lets IsChecked raise the event without a null check.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged = delegate { };
            /// <summary>
            /// The source record; its hMy identifies the row during selection matching.
            /// </summary>
            ILookup data;

            private bool isChecked;
            private bool hasImage;

            private string lookupHeader;
            private string lookupDetail;
            private string initials;
            private byte[] imgByteArray;

            public ILookup Data
            {
                get
                {
                    return data;
                }
                set
                {
                    data = value;
                }
            }
            /// <summary>
            /// Raises PropertyChanged only when the value actually changes, so setting the same
            /// state sends no notification.
            /// </summary>
            public bool IsChecked
            {
                get
                {
                    return isChecked;
                }
                set
                {
                    if (isChecked != value)
                    {
                        isChecked = value;
                        PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
                    }
                }
            }
            /// <summary>
            /// HasImage raises no change notification, so the badge and image visibility bindings
            /// are only read when a row is bound.
            /// </summary>
            public bool HasImage
            {
                get
                {
                    return hasImage;
                }
                set
                {
                    if (hasImage != value)
                    {
                        hasImage = value;
                    }
                }
            }

            /// <summary>
            /// LookupHeader, LookupDetail, Initials and ImageArray raise no notifications; bound
            /// labels read them only when a row is bound.
            /// </summary>
            public string LookupHeader
            {
                get
                {
                    return lookupHeader;
                }
                set
                {
                    lookupHeader = value;
                }
            }
            public string LookupDetail
            {
                get
                {
                    return lookupDetail;
                }
                set
                {
                    lookupDetail = value;
                }
            }

            public string Initials
            {
                get
                {
                    return initials;
                }
                set
                {
                    initials = value;
                }
            }
            public byte[] ImageArray
            {
                get
                {
                    return imgByteArray;
                }
                set
                {
                    imgByteArray = value;
                }
            }

            /// <summary>
            /// Picks the avatar from the lookup: explicit initials when there is no image,
            /// otherwise up to two initials derived from the header, otherwise the image bytes.
            /// Example: header "Acme Road-Works Ltd" gives "AR", because each word is stripped to
            /// letters and digits and its first character taken, stopping at two.
            /// </summary>
            public ListViewItem(ILookup lookup)
            {

                // Header and detail are copied first because the initials branch below reads
                // LookupHeader.
                lookupHeader = lookup.LookupHeader;
                lookupDetail = lookup.LookupDetail;

                // Explicit initials are used as they are when the lookup has no image bytes.
                if (lookup.ImageInBytes == null && !string.IsNullOrWhiteSpace(lookup.Initials))
                {
                    this.initials = lookup.Initials;
                }
                else if (lookup.ImageInBytes == null && string.IsNullOrWhiteSpace(lookup.Initials) && !string.IsNullOrWhiteSpace(LookupHeader))
                {
                    // Words are split on single spaces only; a double space yields an empty word
                    // that adds nothing. Example: "O'Brien Supply" strips to "OBrien" and
                    // "Supply", giving "OS".
                    string[] value1 = LookupHeader.Split(' ');
                    foreach (var item in value1)
                    {
                        var value = Regex.Replace(item, "[^a-zA-Z0-9]", string.Empty);
                        // A word made only of punctuation, such as "&", strips to empty and adds
                        // nothing, so "& Co" yields just "C" and the result can hold fewer than
                        // two characters.
                        initials += (value.Length > 0) ? value.Substring(0, 1) : value;
                        // Stops as soon as two characters are collected, so a one-word header
                        // gives one initial, for example "Zed" gives "Z".
                        if (initials.Length == 2)
                        {
                            break;
                        }
                    }
                }
                else if (lookup.ImageInBytes != null || (!string.IsNullOrWhiteSpace(lookup.Initials) && !string.IsNullOrEmpty(lookupHeader)))
                {
                    // In this branch initials stay null, and HasImage switches the row to the
                    // image and hides the badge.
                    this.imgByteArray = lookup.ImageInBytes;
                    hasImage = true;
                }
                else
                {
                    // Falls back to "#" only when none of the branches above match.
                    this.initials = "#";
                }
                // Keeps the record so selection can compare rows by Data.hMy.
                this.data = lookup;
            }
        }
        #endregion
    }
}
