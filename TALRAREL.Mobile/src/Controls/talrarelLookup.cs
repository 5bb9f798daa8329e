/*
 * Shows a tappable lookup field: a label with the comma-joined headers of the selected items, or a
 * placeholder, followed by a search icon and an optional Clear button. Tapping the value area or
 * the input, or clicking the icon, runs ShowLookupList, which builds a new talrarelLookupPage on
 * the owning page, passes it this control's settings, data and selection, and shows it.
 * SelectedItems is where the label text, inputValue and SelectionChanged are updated, and
 * DataSource and the Clear button both go through it. Each label text change triggers theme
 * restyling, and IsEnabled attaches or detaches the tap and click handlers together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using Xamarin.Forms;
using System.ComponentModel;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Lookup field that shows the selected item headers, or a placeholder when nothing is
    /// selected, and opens a pick list page on the owning page when tapped.
    /// </summary>
    public class talrarelLookup : talrarelBaseInput
    {
        private bool isEnabled = true;
        private talrarelStackLayout layoutLookupValue = new talrarelStackLayout();
        public talrarelLabel labelLookupValue = new talrarelLabel();
        /// <summary>
        /// Set only by the constructor taking a talrarelBaseContentPage3. ShowLookupList uses it to
        /// pick which ShowLookup to call and passes it to the lookup page constructor.
        /// </summary>
        private bool bUsesBaseContentPage3 = false;
        /// <summary>
        /// Holds either page kind. The talrarelBaseContentPage3 passed to the other constructor is
        /// stored through this base type and cast back in ShowLookupList.
        /// </summary>
        private talrarelBaseContentPage CurrentPage;
        private talrarelButton btnClear;
        /// <summary>
        /// One recognizer instance is shared by layoutLookupValue and input. It stays null until
        /// InitializeLookup creates it, and the IsEnabled setter treats null as not set up yet.
        /// </summary>
        private TapGestureRecognizer tapGestureRecognizer;
        /// <summary>
        /// Both handlers are kept in fields so the IsEnabled setter can unsubscribe the exact
        /// delegate instances it subscribed. Using -= with a newly written lambda would match
        /// nothing and remove nothing.
        /// </summary>
        private EventHandler _onSearchIconClick;
        private EventHandler _onClearButtonClicked;
        private bool isBorderLess;
        private string title;
        private bool isMultiSelect = false;
        /// <summary>
        /// Keeps the reference passed to SelectedItems as it is. A lazy sequence is enumerated once
        /// by the setter and again by anything that later enumerates this value.
        /// </summary>
        private IEnumerable<ILookup> selectedItems;
        private List<ILookup> dataSource;
        /// <summary>
        /// Also the sentinel for "nothing selected": Text and the theme handler compare the label
        /// against this string.
        /// </summary>
        private string lookupPlaceholder = "-tap to select-";

        /// <summary>
        /// Raised synchronously at the end of every SelectedItems assignment, after the label and
        /// inputValue are updated, so handlers already see the new Text. It also fires through a
        /// DataSource change and through the Clear button.
        /// </summary>
        public event System.EventHandler SelectionChanged;

        /// <summary>
        /// Created with a font file name. InitializeLookup sets its glyph, places it to the right
        /// of the label and wires its click to ShowLookupList.
        /// </summary>
        public talrarelIcon SearchIcon = new talrarelIcon("FontAwesome.otf");

        /// <summary>
        /// Disabling keeps the control visible but detaches the tap recognizer, the icon click and
        /// the Clear click, so nothing opens the list or clears the selection. Unlike the label's
        /// theme handler, the color changes here do not check ApplyTheme.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                // The flag is stored even before tapGestureRecognizer exists, but colors and
                // handlers only change once InitializeLookup has created it.
                isEnabled = value;
                // Apply theme styling
                if (tapGestureRecognizer != null)
                {
                    if (isEnabled)
                    {
                        if (!string.IsNullOrEmpty(talrarelStyle.LookupList.Control.TextColor))
                        {
                            this.TextColor = talrarelStyle.LookupList.Control.TextColor.GetColor();
                            SearchIcon.IconColor = talrarelStyle.LookupList.Control.SearchIconColor.GetColor();
                        }
                        // The Contains check keeps handlers and the recognizer from being added
                        // twice when IsEnabled is set to true repeatedly. Only layoutLookupValue
                        // is checked, so both recognizers and both handlers are added or removed
                        // together.
                        if (!this.layoutLookupValue.GestureRecognizers.Contains(tapGestureRecognizer))
                        {
                            SearchIcon.IconClicked += _onSearchIconClick;
                            this.layoutLookupValue.GestureRecognizers.Add(tapGestureRecognizer);
                            this.input.GestureRecognizers.Add(tapGestureRecognizer);
                            btnClear.Clicked += _onClearButtonClicked;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(talrarelStyle.LookupList.Control.DisabledTextColor))
                        {
                            // In the disabled state the text and the icon both take
                            // DisabledTextColor.
                            this.TextColor = talrarelStyle.LookupList.Control.DisabledTextColor.GetColor();
                            SearchIcon.IconColor = talrarelStyle.LookupList.Control.DisabledTextColor.GetColor();
                        }
                        if (this.layoutLookupValue.GestureRecognizers.Contains(tapGestureRecognizer))
                        {
                            SearchIcon.IconClicked -= _onSearchIconClick;
                            this.layoutLookupValue.GestureRecognizers.Remove(tapGestureRecognizer);
                            input.GestureRecognizers.Remove(tapGestureRecognizer);
                            btnClear.Clicked -= _onClearButtonClicked;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The flag is the inverse of the base input's border visibility, so a borderless lookup
        /// hides boxViewInputBorder.
        /// </summary>
        public bool IsBorderLess
        {
            get
            {
                return isBorderLess;
            }
            set
            {
                isBorderLess = value;
                if (isBorderLess)
                {
                    this.boxViewInputBorder.IsVisible = false;
                }
                else
                {
                    this.boxViewInputBorder.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Forwards to the label. ShowLookupList also copies it to the lookup page, so the page
        /// gets the same ID.
        /// </summary>
        public string AccessibilityID
        {
            get { return labelLookupValue.AccessibilityID; }
            set { labelLookupValue.AccessibilityID = value; }
        }

        public string Placeholder
        {
            get
            {
                return lookupPlaceholder;
            }
            // Writes the label unconditionally. Setting it while items are selected replaces the
            // shown headers with the placeholder, although selectedItems and inputValue keep their
            // values, and Text then returns "". The label change also triggers placeholder styling
            // through the label handler.
            set
            {
                lookupPlaceholder = value;
                labelLookupValue.Text = lookupPlaceholder;
            }
        }

        /// <summary>
        /// Returns "" while the placeholder is shown. A selection whose header text equals the
        /// placeholder also reads as empty.
        /// </summary>
        public string Text
        {
            get
            {
                if (labelLookupValue.Text == lookupPlaceholder)
                {
                    return "";
                }
                else
                {
                    return labelLookupValue.Text;
                }

            }
        }

        /// <summary>
        /// Change callback of TextColorProperty. The bindable machinery calls it only when the new
        /// value differs from the old one, and it keeps the label in step with bindings or SetValue
        /// calls on that property.
        /// </summary>
        private static void OnTextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var _thisLabel = ((talrarelLookup)bindable).labelLookupValue;

            if (newValue != null && _thisLabel != null)
            {
                _thisLabel.TextColor = (Color)newValue;
            }
        }

        /// <summary>
        /// The getter reads the label, not the bindable property, so it also reflects colors
        /// written straight to the public labelLookupValue, which the bindable property does not
        /// see. The theme handler and the IsEnabled setter overwrite this color.
        /// </summary>
        public Color TextColor
        { 
            get { return labelLookupValue.TextColor; }
            // Sets the label directly and also through the bindable property, whose change
            // callback sets the label again.
            set {
                labelLookupValue.TextColor = value;
                SetValue(TextColorProperty, value);
            }
        }

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(propertyName: "TextColor", returnType: typeof(Color), declaringType: typeof(talrarelLookup), defaultValue: Color.Default, propertyChanged: OnTextColorChanged);

        /// <summary>
        /// Forwards to the label. With ApplyTheme on, the label handler overwrites it on every text
        /// change with the theme's font size or placeholder font size, whichever is set.
        /// </summary>
        public double FontSize
        {
            get { return labelLookupValue.FontSize; }
            set { labelLookupValue.FontSize = value; }
        }

        /// <summary>
        /// Stored only. ShowLookupList copies it to the lookup page title each time the list opens.
        /// </summary>
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }
 
        /// <summary>
        /// Stored only and handed to the lookup page when it opens. This class joins however many
        /// items are selected, whatever the flag says.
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
        /// Read only in the DataSource setter, so changing it has no effect until a different list
        /// is assigned.
        /// </summary>
        public bool IntelliSelect { get; set; } = true;

        public IEnumerable<ILookup> SelectedItems
        {
            get
            {
                return selectedItems;
            }
            // Builds a comma-joined string of trimmed headers, e.g. "North", "South" gives "North,
            // South". Null or an empty sequence shows the placeholder and sets inputValue to "".
            // SelectionChanged fires on every assignment, even if the value is unchanged.
            set
            {
                // Error messages held by the base input are cleared on every assignment, including
                // the null one made by the Clear button.
                errorMessages.Clear();
                selectedItems = value;
                inputValue = "";
                var _selectedItemValue = "";
                if (selectedItems != null)
                {
                    // A blank header after a non-blank one still adds a separator. For example,
                    // headers " A ", "", "B" give "A", then "A, ", then "A, , B". A null item or a
                    // null LookupHeader throws NullReferenceException here.
                    foreach (ILookup item in selectedItems)
                    {
                        // An item whose trimmed header is blank leaves the text empty, so the next
                        // header starts the string without a leading comma.
                        if (_selectedItemValue.Trim() == "")
                        {
                            _selectedItemValue = item.LookupHeader.Trim();
                        }
                        else
                        {
                            _selectedItemValue = _selectedItemValue + ", " + item.LookupHeader.Trim();
                        }
                    }
                    inputValue = _selectedItemValue;
                }
                if (!string.IsNullOrWhiteSpace(_selectedItemValue))
                {
                    labelLookupValue.Text = _selectedItemValue;
                }
                else
                {
                    labelLookupValue.Text = lookupPlaceholder;
                }

                if (SelectionChanged != null)
                {
                    SelectionChanged(this, new System.EventArgs());
                }
            }
        }
        public List<ILookup> DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                // Only a different list reference resets the selection. Assigning the same list
                // again keeps the current selection and raises no event.
                if (this.dataSource != value)
                {
                    this.dataSource = value;
                    List<ILookup> _selectedItems = new List<ILookup>();
                    // With IntelliSelect on, a one-item source is auto-selected. Any other count,
                    // including zero, clears the selection. A null source throws here when
                    // IntelliSelect is on.
                    if (IntelliSelect)
                    {
                        if (dataSource.Count == 1)
                        {
                            _selectedItems.Add(dataSource.FirstOrDefault());
                        }
                    }
                    // Assigning through the property, not the field, builds the text and raises
                    // SelectionChanged. A one-item source whose header is "Main" shows "Main", and
                    // Text returns "Main". A two-item source yields an empty list, so the
                    // placeholder shows and inputValue is "".
                    SelectedItems = _selectedItems;
                }
            }
        }

        public TextAlignment HorizontalTextAlignment
        {
            get
            {
                // Options are compared by value. Any value other than Start or Center reads
                // back as End, including the StartAndExpand set at construction.
                if (labelLookupValue.HorizontalOptions.Equals(LayoutOptions.Start))
                {
                    return TextAlignment.Start;
                }
                else if (labelLookupValue.HorizontalOptions.Equals(LayoutOptions.Center))
                {
                    return TextAlignment.Center;
                }
                else
                {
                    return TextAlignment.End;
                }
            }
            // Sets the label's layout options within layoutLookupValue, not the label's own
            // HorizontalTextAlignment, which stays Center from InitializeLookup. Start and Center
            // read back as set, and any other value becomes End.
            set
            {
                if (value == TextAlignment.Start)
                {
                    labelLookupValue.HorizontalOptions = LayoutOptions.Start;
                }
                else if (value == TextAlignment.Center)
                {
                    labelLookupValue.HorizontalOptions = LayoutOptions.Center;
                }
                else
                {
                    labelLookupValue.HorizontalOptions = LayoutOptions.End;
                }
            }
        }

        public TextAlignment VerticalTextAlignment
        {
            get
            {
                // As with the horizontal getter, the CenterAndExpand set at construction is not
                // equal to Center, so this reads back End until the setter is used.
                if (labelLookupValue.VerticalOptions.Equals(LayoutOptions.Start))
                {
                    return TextAlignment.Start;
                }
                else if (labelLookupValue.VerticalOptions.Equals(LayoutOptions.Center))
                {
                    return TextAlignment.Center;
                }
                else
                {
                    return TextAlignment.End;
                }
            }
            set
            {
                if (value == TextAlignment.Start)
                {
                    labelLookupValue.VerticalOptions = LayoutOptions.Start;
                }
                else if (value == TextAlignment.Center)
                {
                    labelLookupValue.VerticalOptions = LayoutOptions.Center;
                }
                else
                {
                    labelLookupValue.VerticalOptions = LayoutOptions.End;
                }
            }
        }

        /// <summary>
        /// Not applied to this control's own layouts. In this class it is only passed to the lookup
        /// page constructor.
        /// </summary>
        public Color BackgroundColor { get; set; } = Color.Default;

        /// <summary>
        /// These three values are passed to the lookup page constructor each time the list opens.
        /// </summary>
        public string SortByHeaderCaption { get; set; }
        public string SortByDetailCaption { get; set; }
        public LookupSortBy SortBy { get; set; }

        /// <summary>
        /// btnClear is created hidden in InitializeLookup, which every constructor runs. Hiding it
        /// does not detach its Clicked handler.
        /// </summary>
        public bool ShowClearButton
        {
            get
            {
                return btnClear.IsVisible;
            }
            set
            {
                btnClear.IsVisible = value;
            }
        }

        /// <summary>
        /// Remembers which page type was passed so ShowLookupList calls that type's ShowLookup.
        /// </summary>
        public talrarelLookup(talrarelBaseContentPage3 page3)
        {
            CurrentPage = page3;
            bUsesBaseContentPage3 = true;
            InitializeLookup();
        }

        /// <summary>
        /// Overload resolution picks this constructor when the argument's static type is
        /// talrarelBaseContentPage, even if the object is a talrarelBaseContentPage3, and
        /// bUsesBaseContentPage3 then stays false.
        /// </summary>
        public talrarelLookup(talrarelBaseContentPage page)
        {
            CurrentPage = page;
            InitializeLookup();
        }

        /// <summary>
        /// Builds input, then a horizontal wrapper holding layoutLookupValue (label and SearchIcon)
        /// followed by btnClear, applies theme values and wires the tap, click and focus handlers.
        /// The placeholder text is set before the label handler is subscribed, so theme placeholder
        /// font size and color are not applied at construction. They first apply on a later text
        /// change.
        /// </summary>
        void InitializeLookup()
        {
            // The wrapper keeps 10 units between the value area and the Clear button, and it
            // receives the theme padding.
            var _labelForButtonWrapper = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };

            this.layoutLookupValue.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.layoutLookupValue.VerticalOptions = LayoutOptions.Center;
            this.layoutLookupValue.Orientation = StackOrientation.Horizontal;
            this.layoutLookupValue.Margin = new Thickness(0, 0, 0, 0);
            this.labelLookupValue.Text = lookupPlaceholder;
            this.labelLookupValue.HorizontalTextAlignment = TextAlignment.Center;
            this.labelLookupValue.VerticalTextAlignment = TextAlignment.Center;
            this.labelLookupValue.HorizontalOptions = LayoutOptions.StartAndExpand;
            this.labelLookupValue.VerticalOptions = LayoutOptions.CenterAndExpand;
            // tapGestureRecognizer is still null here, so this only stores the flag. Handlers are
            // attached further down.
            this.IsEnabled = true;

            // The caption color is read from the theme even when ApplyTheme is off.
            btnClear = new talrarelButton()
            {
                BackgroundColor = Color.Transparent,
                TextColor = Theme.talrarelStyle.Text.Caption.TextColor.GetColor(),
                Text = "Clear",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false,
                AccessibilityID = "acc_id_btn_clear"
            };
            _onClearButtonClicked = (s, e) =>
            {
                // Assigning SelectedItems raises SelectionChanged and resets the label and
                // inputValue. The next two lines repeat that reset.
                SelectedItems = selectedItems = null;
                labelLookupValue.Text = lookupPlaceholder;
                inputValue = "";
            };

            // This subscription and the ones at 530, 531 and 538 match what the IsEnabled setter
            // adds and removes. The setter's Contains check then sees them as already present.
            btnClear.Clicked += _onClearButtonClicked;

            labelLookupValue.PropertyChanged += LabelLookupValue_PropertyChanged;

            SearchIcon.Icon = IconSet.md_Search;
            SearchIcon.HorizontalOptions = LayoutOptions.EndAndExpand;
            SearchIcon.VerticalOptions = LayoutOptions.StartAndExpand;
            SearchIcon.AccessibilityID = "acc_id_icon_search";
            SearchIcon.IconPadding = 0;

            this.layoutLookupValue.Children.Add(labelLookupValue);
            this.layoutLookupValue.Children.Add(SearchIcon);

            // Each theme value is applied only when it is not blank, so unset entries keep the
            // defaults set above.
            if (BaseApp.talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(talrarelStyle.LookupList.Control.BackgroundColor))
                {
                    this.layoutLookupValue.BackgroundColor = talrarelStyle.LookupList.Control.BackgroundColor.GetColor();
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.LookupList.Control.Padding))
                {
                    _labelForButtonWrapper.Padding = Util.GetThickness(talrarelStyle.LookupList.Control.Padding);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.LookupList.Control.SearchIconBackgroundColor))
                {
                    SearchIcon.IconBackgroundColor = talrarelStyle.LookupList.Control.SearchIconBackgroundColor.GetColor();
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.LookupList.Control.SearchIconColor))
                {
                    SearchIcon.IconColor = talrarelStyle.LookupList.Control.SearchIconColor.GetColor();
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.LookupList.Control.SearchIconSize))
                {
                    // Double.Parse uses the current culture, so a theme value such as "1.5" may
                    // fail to parse on devices whose locale uses a comma as the decimal separator.
                    SearchIcon.IconSize = Double.Parse(talrarelStyle.LookupList.Control.SearchIconSize);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.LookupList.Control.SearchIconShape))
                {
                    SearchIcon.IconShape = Util.GetShape(talrarelStyle.LookupList.Control.SearchIconShape);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.LookupList.Control.CaptionPosition))
                {
                    // Unrecognised values leave CaptionPosition unchanged.
                    switch (talrarelStyle.LookupList.Control.CaptionPosition.ToUpper())
                    {
                        // ToUpper makes matching case-insensitive, so "top" or "Top" selects Top.
                        case "TOP":
                            CaptionPosition = CaptionPositions.Top;
                            break;
                        case "BOTTOM":
                            CaptionPosition = CaptionPositions.Bottom;
                            break;
                        case "LEFT":
                            CaptionPosition = CaptionPositions.Left;
                            break;
                        case "RIGHT":
                            CaptionPosition = CaptionPositions.Right;
                            break;
                        case "OFF":
                            CaptionPosition = CaptionPositions.CaptionOff;
                            break;
                    }
                }
            }
            // Created only now, after the earlier IsEnabled call. From here on the IsEnabled
            // setter changes colors and handlers.
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                ShowLookupList();
            };
            this.input.Orientation = StackOrientation.Horizontal;
            this.input.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.input.VerticalOptions = LayoutOptions.FillAndExpand;

            // The tap and the icon click both route to ShowLookupList and ignore their sender and
            // arguments.
            _onSearchIconClick = (s, e) =>
            {
                ShowLookupList();
            };
            SearchIcon.IconClicked += _onSearchIconClick;
            this.layoutLookupValue.GestureRecognizers.Add(tapGestureRecognizer);

            _labelForButtonWrapper.Children.Add(this.layoutLookupValue);
            _labelForButtonWrapper.Children.Add(btnClear);

            this.input.Children.Add(_labelForButtonWrapper);

            this.input.GestureRecognizers.Add(tapGestureRecognizer);

            // Forwards the input's focus changes to the base class event mechanism with the
            // matching event kind.
            this.input.Focused += (o, e) =>
            {
                RaiseEvent(o, e, talrarelBaseInputEvents.Focused);
            };
            this.input.Unfocused += (o, e) =>
            {
                RaiseEvent(o, e, talrarelBaseInputEvents.Unfocused);
            };

            // Reapplies the border visibility now that the base input's boxViewInputBorder exists.
            IsBorderLess = isBorderLess;
        }

        /// <summary>
        /// Restyles whenever the label text changes, using placeholder font size and color while
        /// the placeholder is shown and normal styling otherwise. This only applies when theming is
        /// enabled.
        /// </summary>
        void LabelLookupValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Filtering on "Text" also keeps this handler from re-entering itself. The FontSize
            // and TextColor writes below raise label property changes with other names, which are
            // ignored here.
            if (e.PropertyName=="Text")
            {
                if (BaseApp.talrarelConfigurations.ApplyTheme)
                {
                    // Placeholder returns lookupPlaceholder, so this is the same sentinel check
                    // that Text uses. A selected header equal to the placeholder gets placeholder
                    // styling.
                    if (labelLookupValue.Text == this.Placeholder)
                    {
                        if (!string.IsNullOrWhiteSpace(talrarelStyle.LookupList.Control.PlaceholderFontSize))
                        {
                            // A theme font size that is not a number makes Double.Parse throw
                            // FormatException.
                            this.FontSize = Double.Parse(talrarelStyle.LookupList.Control.PlaceholderFontSize);
                        }
                        if (IsEnabled)
                        {
                            if (!string.IsNullOrWhiteSpace(talrarelStyle.LookupList.Control.PlaceholderColor))
                            {
                                this.TextColor = talrarelStyle.LookupList.Control.PlaceholderColor.GetColor();
                            }
                            if (!string.IsNullOrWhiteSpace(talrarelStyle.LookupList.Control.SearchIconColor))
                            {
                                SearchIcon.IconColor= talrarelStyle.LookupList.Control.SearchIconColor.GetColor();
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(talrarelStyle.LookupList.Control.DisabledTextColor))
                            {
                                this.TextColor = talrarelStyle.LookupList.Control.DisabledTextColor.GetColor();
                                SearchIcon.IconColor = talrarelStyle.LookupList.Control.DisabledTextColor.GetColor();
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(talrarelStyle.LookupList.Control.FontSize))
                        {
                            this.FontSize = Double.Parse(talrarelStyle.LookupList.Control.FontSize);
                        }
                        // The enabled state uses the theme text color. The disabled state uses
                        // DisabledTextColor for text and icon alike, matching the IsEnabled
                        // setter.
                        if (IsEnabled)
                        {
                            if (!string.IsNullOrWhiteSpace(talrarelStyle.LookupList.Control.TextColor))
                            {
                                this.TextColor = talrarelStyle.LookupList.Control.TextColor.GetColor();
                            }
                            if (!string.IsNullOrWhiteSpace(talrarelStyle.LookupList.Control.SearchIconColor))
                            {
                                SearchIcon.IconColor = talrarelStyle.LookupList.Control.SearchIconColor.GetColor();
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(talrarelStyle.LookupList.Control.DisabledTextColor))
                            {
                                TextColor = talrarelStyle.LookupList.Control.DisabledTextColor.GetColor();
                                SearchIcon.IconColor = talrarelStyle.LookupList.Control.DisabledTextColor.GetColor();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a fresh lookup page each time the list opens and registers this control on the
        /// page. The page is shown before RefreshValues so values are refreshed on a page that is
        /// already displayed.
        /// </summary>
        public void ShowLookupList()
        {
            // Each call replaces the page's lookup and lookupPage references, so on a page with
            // several lookups only the most recently opened one is referenced.
            CurrentPage.lookup = this;
            CurrentPage.lookupPage = new talrarelLookupPage(CurrentPage, SortByHeaderCaption, SortByDetailCaption, SortBy, bUsesBaseContentPage3, BackgroundColor);
            var _page = CurrentPage.lookupPage;
            _page.Title = Title;
            _page.IsRequired = IsRequired;
            _page.IsMultiSelect = IsMultiSelect;
            // The lookup page receives the current DataSource and SelectedItems values, which may
            // be null, since this class never gives dataSource a default.
            _page.DataSource = DataSource;
            _page.SelectedItems = SelectedItems;
            _page.AccessibilityID = AccessibilityID;

            // The cast holds because only the talrarelBaseContentPage3 constructor sets the flag,
            // and that constructor stores the same object in CurrentPage.
            if (bUsesBaseContentPage3)
            {
                ((talrarelBaseContentPage3)CurrentPage).ShowLookup();
            }
            else
            {
                CurrentPage.ShowLookup();
            }
            _page.RefreshValues();
        }
    }
}
