/*
 * Builds a composite address input out of eight child controls (four address lines, city, a state
 * picker, a zip entry and a country picker) and arranges them for the format chosen by
 * AddressType. RenderControls is the one place that sets captions, placeholders, the required flag
 * and the order of the children. The constructor and six property setters call it, so the layout
 * is rebuilt from scratch rather than patched. Choosing a country loads that country's states,
 * records its id and switches AddressType, which rebuilds the layout. Each change event copies the
 * child's value into addressInfo and reserializes it into the inherited inputValue, while BindData
 * and UnbindData move values to and from a string dictionary keyed by property names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelAddressBlock : talrarelBaseInput
    {
        /// <summary>
        /// The explicit numbers matter. PickerCountry_SelectedIndexChanged casts the country
        /// record's AddrType straight to this enum, so renumbering or reordering members changes
        /// which layout each country gets. A value outside 0 to 9 matches no case in
        /// RenderControls, which leaves the address controls detached and only the country picker
        /// visible.
        /// </summary>
        public enum AddressTypeEnum
        {
            Europe = 0,
            UK = 1,
            US = 2,
            Canada = 3,
            Japan = 4,
            China = 5,
            Australia = 6,
            Singapore = 7,
            Korea = 8,
            Mexico = 9,           
        }

        /// <summary>
        /// The constructor creates these child controls once and never replaces them.
        /// RenderControls only detaches and reinserts them, so text typed into a field survives a
        /// switch from one address format to another, even when that field is hidden by the new
        /// format.
        /// </summary>
        talrarelEntry entryAddress1;
        talrarelEntry entryAddress2;
        talrarelEntry entryAddress3;
        talrarelEntry entryAddress4;
        talrarelEntry entryCity;
        talrarelPicker pickerState;
        talrarelEntry entryZipCode;
        talrarelPicker pickerCountry;

        /// <summary>
        /// Defaults to US, so the block shows the US layout until a country whose record carries
        /// another format is selected.
        /// </summary>
        AddressTypeEnum addressType = AddressTypeEnum.US;
        /// <summary>
        /// One grid is reused across every rebuild. RenderControls clears its columns and children
        /// each time, then adds two or three equal Star columns, so the fields on that row share
        /// the width evenly (two columns give 50/50, three give a third each).
        /// </summary>
        Grid gridCityStateZip = new Grid
        {
            ColumnSpacing = 0,
            Margin = 0,
            Padding = 0,
            VerticalOptions = LayoutOptions.EndAndExpand,
        };

        /// <summary>
        /// Holds the last values the change handlers saw, and SetValue serializes it as a whole.
        /// Its property names are therefore the shape of inputValue, and renaming one changes that
        /// output.
        /// </summary>
        class AddressInfo
        {
            public string Address1 { get; set; }
            public string Address2 { get; set; }
            public string Address3 { get; set; }
            public string Address4 { get; set; }
            public string City { get; set; }
            public string State { get; set; }
            public string ZipCode { get; set; }
            public string Country { get; set; }
        }
        /// <summary>
        /// Only the ValueChanged and SelectedIndexChanged handlers below write into this instance.
        /// BindData and the property setters write to the child controls, so their values reach it
        /// only when those controls raise their events.
        /// </summary>
        AddressInfo addressInfo = new AddressInfo();

        public string Caption { get; set; }

        /// <summary>
        /// Used only to show a toast when RenderControls throws. A null page here turns such an
        /// error into a second exception inside the catch.
        /// </summary>
        talrarelBaseContentPage CurrentPage;

        /// <summary>
        /// countryDAL supplies the picker's list and looks up a country by id (the CountryId
        /// setter) and by description (the picker handler). stateDAL supplies the state list for a
        /// selected country description.
        /// </summary>
        TALRAREL.Mobile.BaseData.talrarelCountryDAL countryDAL = new TALRAREL.Mobile.BaseData.talrarelCountryDAL();
        TALRAREL.Mobile.BaseData.talrarelStateDAL stateDAL = new TALRAREL.Mobile.BaseData.talrarelStateDAL();

        bool isPropertyAddressBlock = false;
        public bool IsPropertyAddressBlock
        {
            get
            {
                return isPropertyAddressBlock;
            }
            set
            {
                isPropertyAddressBlock = value;
                RenderControls();
            }
        }

        bool displayCountyForUSFormat = false;

        public bool DisplayCountyForUSFormat
        {
            get
            {
                return displayCountyForUSFormat;
            }
            set
            {
                displayCountyForUSFormat = value;
                RenderControls();
            }
        }

        /// <summary>
        /// Not applied to the block itself. RenderControls copies it to entryAddress1 for every
        /// format except Japan, where it goes to entryZipCode instead.
        /// </summary>
        bool isRequired = false;
        public bool IsRequired
        {
            get
            {
                return isRequired;
            }
            set
            {
                isRequired = value;
                RenderControls();
            }
        }

        /// <summary>
        /// Caption width pushed to every child when captions are visible. The value 0 means
        /// children keep whatever width they already have, not that captions collapse. The
        /// constructor may seed it from the theme default.
        /// </summary>
        double captionWidth = 0;
        public double CaptionWidth
        {
            set
            {
                captionWidth = value;
                RenderControls();
            }
            get
            {
                return captionWidth;
            }
        }

        /// <summary>
        /// Chooses where the field labels go. When true, they are mostly captions, with some fields
        /// (zip, state, UK county) still labelled through placeholders. When false, every label
        /// becomes a placeholder and every caption width is forced to 0.
        /// </summary>
        bool isCaptionVisible = true;
        public bool IsCaptionVisible
        {
            get
            {
                return isCaptionVisible;
            }
            set
            {
                isCaptionVisible = value;
                RenderControls();
            }
        }

        /// <summary>
        /// Pushed straight to the children rather than through RenderControls. Because
        /// RenderControls never touches alignment, the value survives later layout rebuilds.
        /// </summary>
        TextAlignment horizontalTextAlignment;
        public TextAlignment HorizontalTextAlignment
        {
            get { return horizontalTextAlignment; }
            set
            {
                horizontalTextAlignment = value;

                entryAddress1.HorizontalTextAlignment = horizontalTextAlignment;
                entryAddress2.HorizontalTextAlignment = horizontalTextAlignment;
                entryAddress3.HorizontalTextAlignment = horizontalTextAlignment;
                entryAddress4.HorizontalTextAlignment = horizontalTextAlignment;
                entryCity.HorizontalTextAlignment = horizontalTextAlignment;
                pickerState.HorizontalTextAlignment = horizontalTextAlignment;
                entryZipCode.HorizontalTextAlignment = horizontalTextAlignment;
                pickerCountry.HorizontalTextAlignment = horizontalTextAlignment;
            }
        }

        /// <summary>
        /// Applied directly to all eight children. A rebuild does not reset it, so it needs setting
        /// only once.
        /// </summary>
        double fontSize;
        public double FontSize
        {
            get { return fontSize; }
            set
            {
                fontSize = value;

                entryAddress1.FontSize = fontSize;
                entryAddress2.FontSize = fontSize;
                entryAddress3.FontSize = fontSize;
                entryAddress4.FontSize = fontSize;
                entryCity.FontSize = fontSize;
                pickerState.FontSize = fontSize;
                entryZipCode.FontSize = fontSize;
                pickerCountry.FontSize = fontSize;
            }
        }

        /// <summary>
        /// Stores the result of Util.GetFontFamily rather than the raw argument, so the getter
        /// returns the resolved family name and not necessarily the string that was assigned.
        /// </summary>
        string fontFamily;
        public string FontFamily
        {
            get { return fontFamily; }
            set
            {
                fontFamily = Util.GetFontFamily(value);

                entryAddress1.FontFamily = fontFamily;
                entryAddress2.FontFamily = fontFamily;
                entryAddress3.FontFamily = fontFamily;
                entryAddress4.FontFamily = fontFamily;
                entryCity.FontFamily = fontFamily;
                pickerState.FontFamily = fontFamily;
                entryZipCode.FontFamily = fontFamily;
                pickerCountry.FontFamily = fontFamily;
            }
        }

        /// <summary>
        /// A pass-through to the entry's text. addressInfo and inputValue change only if the entry
        /// raises ValueChanged for a programmatic assignment.
        /// </summary>
        public string Address1
        {
            get
            {
                return entryAddress1.Text;
            }
            set
            {
                entryAddress1.Text = value;
            }
        }       

        public bool IsAddress1Visible
        {
            get
            {
                return entryAddress1.IsVisible;
            }
            set
            {
                entryAddress1.IsVisible = value;
            }
        }

        public string Address2
        {
            get
            {
                return entryAddress2.Text;
            }
            set
            {
                entryAddress2.Text = value;
            }
        }

        public string Address3
        {
            get
            {
                return entryAddress3.Text;
            }
            set
            {
                entryAddress3.Text = value;
            }
        }

        public string Address4
        {
            get
            {
                return entryAddress4.Text;
            }
            set
            {
                entryAddress4.Text = value;
            }
        }

        public string City
        {
            get
            {
                return entryCity.Text;
            }
            set
            {
                entryCity.Text = value;
            }
        }
        /// <summary>
        /// Reads and writes the picker's selected item. The state list depends on the current
        /// country, so assign a state only after the country is set. A value not in the current
        /// list may not be selected.
        /// </summary>
        public string State
        {
            get
            {
                return pickerState.SelectedItem;
            }
            set
            {
                pickerState.SelectedItem = value;
            }
        }

        /// <summary>
        /// RenderControls leaves the state picker's IsEnabled alone, so this setting persists
        /// across rebuilds.
        /// </summary>
        public bool IsStateEnabled
        {
            get
            {
                return pickerState.IsEnabled;
            }
            set
            {
                pickerState.IsEnabled = value;
            }
        }

        public string ZipCode
        {
            get
            {
                return entryZipCode.Text;
            }
            set
            {
                entryZipCode.Text = value;
            }
        }
        /// <summary>
        /// Selects a country by its description. countryId and AddressType are not set here; they
        /// follow only through PickerCountry_SelectedIndexChanged when the picker reports the
        /// change.
        /// </summary>
        public string Country
        {
            get
            {
                return pickerCountry.SelectedItem;
            }
            set
            {
                pickerCountry.SelectedItem = value;
            }
        }

        /// <summary>
        /// RenderControls ends by overwriting the country picker's IsEnabled from the
        /// IsCountryFixed configuration. A value set here lasts only until the next rebuild.
        /// </summary>
        public bool IsCountryEnabled
        {
            get
            {
                return pickerCountry.IsEnabled;
            }
            set
            {
                pickerCountry.IsEnabled = value;
            }
        }

        /// <summary>
        /// Visibility is never touched by RenderControls, so a hidden country picker stays hidden
        /// across rebuilds.
        /// </summary>
        public bool IsCountryVisible
        {
            get
            {
                return pickerCountry.IsVisible;
            }
            set
            {
                pickerCountry.IsVisible = value;
            }
        }

        /// <summary>
        /// The id written out by UnbindData. It starts at 0 and changes only through the CountryId
        /// setter or the country picker handler.
        /// </summary>
        int countryId = 0;
        public int CountryId
        {
            get { return countryId; }
            set 
            {
                // Stored before the lookup and kept even when no country matches. For an unknown
                // id such as 9999, the picker is cleared to index -1, but countryId stays 9999 and
                // UnbindData still writes "9999".
                countryId = value;
                var c = countryDAL.GetCountry(countryId);
                if (c != null)
                {
                    // Selecting the description lets the picker handler load the states and switch
                    // the format. That handler then sets countryId again, this time from the
                    // record's own id.
                    pickerCountry.SelectedItem = c.Description;
                }
                else
                {
                    pickerCountry.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Changing the format rebuilds the whole layout. Text and selections stay in the reused
        /// child controls.
        /// </summary>
        public AddressTypeEnum AddressType
        {
            get
            {
                return addressType;
            }
            set
            {
                addressType = value;
                RenderControls();
            }
        }

        /// <summary>
        /// These accessibility-id properties only forward to the matching child control.
        /// RenderControls never resets them, so they hold through layout changes.
        /// </summary>
        public string Address1AccessibilityID
        {
            get
            {
                return entryAddress1.AccessibilityID;
            }
            set
            {
                entryAddress1.AccessibilityID = value;
            }
        }

        public string Address2AccessibilityID
        {
            get
            {
                return entryAddress2.AccessibilityID;
            }
            set
            {
                entryAddress2.AccessibilityID = value;
            }
        }

        public string Address3AccessibilityID
        {
            get
            {
                return entryAddress3.AccessibilityID;
            }
            set
            {
                entryAddress3.AccessibilityID = value;
            }
        }

        public string Address4AccessibilityID
        {
            get
            {
                return entryAddress4.AccessibilityID;
            }
            set
            {
                entryAddress4.AccessibilityID = value;
            }
        }

        public string CityAccessibilityID
        {
            get
            {
                return entryCity.AccessibilityID;
            }
            set
            {
                entryCity.AccessibilityID = value;
            }
        }

        public string StateAccessibilityID
        {
            get
            {
                return pickerState.AccessibilityID;
            }
            set
            {
                pickerState.AccessibilityID = value;
            }
        }

        public string ZipCodeAccessibilityID
        {
            get
            {
                return entryZipCode.AccessibilityID;
            }
            set
            {
                entryZipCode.AccessibilityID = value;
            }
        }

        public string CountryAccessibilityID
        {
            get
            {
                return pickerCountry.AccessibilityID;
            }
            set
            {
                pickerCountry.AccessibilityID = value;
            }
        }

        /// <summary>
        /// The order below matters. Child controls must exist before event wiring and
        /// RenderControls, and the country list is loaded only after the first layout so the
        /// default selection can re-render into the right format.
        /// </summary>
        public talrarelAddressBlock(talrarelBaseContentPage page)
        {
            CurrentPage = page;
            // Takes the base input's own label out of this layout, because each child control here
            // carries its own caption or placeholder.
            Children.Remove(layoutLabel);

            Padding = 0;

            entryAddress1 = new talrarelEntry();
            entryAddress2 = new talrarelEntry();
            entryAddress3 = new talrarelEntry();
            entryAddress4 = new talrarelEntry();
            entryCity = new talrarelEntry();
            pickerState = new talrarelPicker();
            entryZipCode = new talrarelEntry();
            pickerCountry = new talrarelPicker();


            // Every handler copies one child's value into addressInfo and reserializes it. The
            // country handler additionally drives the state list and the format.
            entryAddress1.ValueChanged += EntryAddressLine1_ValueChanged;
            entryAddress2.ValueChanged += EntryAddressLine2_ValueChanged;
            entryAddress3.ValueChanged += EntryAddressLine3_ValueChanged;
            entryAddress4.ValueChanged += EntryAddressLine4_ValueChanged;
            entryCity.ValueChanged += EntryCity_ValueChanged;
            pickerState.SelectedIndexChanged += PickerState_SelectedIndexChanged;
            // Both pickers take the caption position of a freshly created entry, so picker
            // captions line up with entry captions.
            pickerState.CaptionPosition = entryCity.CaptionPosition;
            entryZipCode.ValueChanged += EntryZip_ValueChanged;
            pickerCountry.SelectedIndexChanged += PickerCountry_SelectedIndexChanged;
            pickerCountry.CaptionPosition = entryCity.CaptionPosition;

            // Assigned to the field rather than the CaptionWidth property, so only the single
            // RenderControls call below builds the layout. A theme width of 0 or less keeps the
            // field at 0, which leaves children at their own widths.
            if (TALRAREL.Mobile.BaseApp.talrarelConfigurations.ApplyTheme)
            {
                if (talrarelStyle.ContentPage.DefaultValues.CaptionWidth > 0)
                {
                    captionWidth = TALRAREL.Mobile.Utils.Theme.talrarelStyle.ContentPage.DefaultValues.CaptionWidth;
                }
            }

            // Must come after the children exist, because RenderControls dereferences every one of
            // them. The first layout uses the US default format.
            RenderControls();

            // The items are compared with strings below and passed to stateDAL as descriptions, so
            // the picker holds country descriptions rather than records.
            pickerCountry.ItemsSource = countryDAL.GetCountries();

            // The configured default is applied only when it is non-blank and present in the list,
            // so a misspelled default leaves no country selected instead of selecting a missing
            // item.
            if (!string.IsNullOrWhiteSpace(TALRAREL.Mobile.BaseApp.talrarelConfigurations.DefaultCountry)
                && countryDAL.GetCountries().Contains(TALRAREL.Mobile.BaseApp.talrarelConfigurations.DefaultCountry))
            {
                pickerCountry.SelectedItem = TALRAREL.Mobile.BaseApp.talrarelConfigurations.DefaultCountry;
            }
        }

        /// <summary>
        /// Copies only the keys that are present, so a partial dictionary leaves the other fields
        /// as they are. A null dictionary does nothing. Keys come from nameof, so they match
        /// UnbindData and the property names.
        /// </summary>
        public void BindData(Dictionary<string, string> data)
        {
            if (data != null)
            {
                if (data.ContainsKey(nameof(Address1)))
                {
                    entryAddress1.Text = data[nameof(Address1)];
                }
                if (data.ContainsKey(nameof(Address2)))
                {
                    entryAddress2.Text = data[nameof(Address2)];
                }
                if (data.ContainsKey(nameof(Address3)))
                {
                    entryAddress3.Text = data[nameof(Address3)];
                }
                if (data.ContainsKey(nameof(Address4)))
                {
                    entryAddress4.Text = data[nameof(Address4)];
                }
                if (data.ContainsKey(nameof(City)))
                {
                    entryCity.Text = data[nameof(City)];
                }                
                if (data.ContainsKey(nameof(ZipCode)))
                {
                    entryZipCode.Text = data[nameof(ZipCode)];
                }
                if (data.ContainsKey(nameof(CountryId)))
                {
                    // int.Parse throws on an empty or non-numeric value. The CountryId setter
                    // selects the matching country, which loads its states and address format.
                    CountryId = int.Parse(data[nameof(CountryId)]);
                }
                // Applied after CountryId because selecting the country replaces the state
                // picker's ItemsSource. Binding the state first would target the previous
                // country's list, and the new list would then replace it.
                if (data.ContainsKey(nameof(State)))
                {
                    pickerState.SelectedItem = data[nameof(State)];
                }
            }
        }

        /// <summary>
        /// Writes all eight keys, overwriting existing entries and adding missing ones. Text values
        /// may be null when a control has nothing in it.
        /// </summary>
        public void UnbindData(Dictionary<string, string> data)
        {
            if (data == null)
            {
                data = new Dictionary<string, string>();
            }
            if (data.ContainsKey(nameof(Address1)))
            {
                data[nameof(Address1)] = entryAddress1.Text;
            }
            else
            {
                data.Add(nameof(Address1), entryAddress1.Text);
            }

            if (data.ContainsKey(nameof(Address2)))
            {
                data[nameof(Address2)] = entryAddress2.Text;
            }
            else
            {
                data.Add(nameof(Address2), entryAddress2.Text);
            }

            if (data.ContainsKey(nameof(Address3)))
            {
                data[nameof(Address3)] = entryAddress3.Text;
            }
            else
            {
                data.Add(nameof(Address3), entryAddress3.Text);
            }

            if (data.ContainsKey(nameof(Address4)))
            {
                data[nameof(Address4)] = entryAddress4.Text;
            }
            else
            {
                data.Add(nameof(Address4), entryAddress4.Text);
            }

            if (data.ContainsKey(nameof(City)))
            {
                data[nameof(City)] = entryCity.Text;
            }
            else
            {
                data.Add(nameof(City), entryCity.Text);
            }

            if (data.ContainsKey(nameof(ZipCode)))
            {
                data[nameof(ZipCode)] = entryZipCode.Text;
            }
            else
            {
                data.Add(nameof(ZipCode), entryZipCode.Text);
            }

            // Written from the countryId field rather than the picker. With no country ever chosen
            // this is "0", which BindData will parse back and look up.
            if (data.ContainsKey(nameof(CountryId)))
            {
                data[nameof(CountryId)] = countryId.ToString();
            }
            else
            {
                data.Add(nameof(CountryId), countryId.ToString());
            }

            // Read from the picker, so the state is whatever is selected in the current country's
            // list.
            if (data.ContainsKey(nameof(State)))
            {
                data[nameof(State)] = pickerState.SelectedItem;
            }
            else
            {
                data.Add(nameof(State), pickerState.SelectedItem);
            }
        }

        /// <summary>
        /// Rebuilds the layout for the current AddressType. It resets every label and required
        /// flag, detaches the address controls, then reinserts the ones that format uses at the top
        /// of input in reverse order. Any exception is reported as a toast instead of propagating.
        /// </summary>
        private void RenderControls()
        {
            try
            {
                string addr1 = "Address";
                string addr2 = "";
                if (IsPropertyAddressBlock)
                {
                    addr1 = "Name";
                    addr2 = "Address";
                }
                
                entryAddress1.IsRequired = false;

                entryAddress1.Caption = "";
                entryAddress2.Caption = "";
                entryAddress3.Caption = "";
                entryAddress4.Caption = "";
                entryCity.Caption = "";
                pickerState.Caption = "";
                entryZipCode.Caption = "";
                pickerCountry.Caption = "";

                entryAddress1.Placeholder = "";
                entryAddress2.Placeholder = "";
                entryAddress3.Placeholder = "";
                entryAddress4.Placeholder = "";
                entryCity.Placeholder = "";
                pickerState.Placeholder = "";
                entryZipCode.Placeholder = "";
                pickerCountry.Placeholder = "";

                // Caption width 0 in the hidden case pairs with the labels moving into
                // placeholders below.
                if (isCaptionVisible)
                {
                    if (captionWidth > 0)
                    {
                        entryAddress1.CaptionWidth = captionWidth;
                        entryAddress2.CaptionWidth = captionWidth;
                        entryAddress3.CaptionWidth = captionWidth;
                        entryAddress4.CaptionWidth = captionWidth;
                        entryCity.CaptionWidth = captionWidth;
                        pickerState.CaptionWidth = captionWidth;
                        entryZipCode.CaptionWidth = captionWidth;
                        pickerCountry.CaptionWidth = captionWidth;
                    }
                }
                else
                {
                    entryAddress1.CaptionWidth = 0;
                    entryAddress2.CaptionWidth = 0;
                    entryAddress3.CaptionWidth = 0;
                    entryAddress4.CaptionWidth = 0;
                    entryCity.CaptionWidth = 0;
                    pickerState.CaptionWidth = 0;
                    entryZipCode.CaptionWidth = 0;
                    pickerCountry.CaptionWidth = 0;
                }

                // Clearing the grid detaches city, state and zip from it. Formats such as Japan
                // and Korea can then place those same controls directly in input.
                gridCityStateZip.ColumnDefinitions.Clear();
                gridCityStateZip.Children.Clear();

                // Each address control is removed only if present, because the previous format may
                // not have used it. Controls left out by the new format simply stay detached and
                // hidden.
                if (input.Children.Contains(entryAddress1))
                {
                    input.Children.Remove(entryAddress1);
                }
                if (input.Children.Contains(entryAddress2))
                {
                    input.Children.Remove(entryAddress2);
                }
                if (input.Children.Contains(entryAddress3))
                {
                    input.Children.Remove(entryAddress3);
                }
                if (input.Children.Contains(entryAddress4))
                {
                    input.Children.Remove(entryAddress4);
                }
                if (input.Children.Contains(entryCity))
                {
                    input.Children.Remove(entryCity);
                }
                if (input.Children.Contains(pickerState))
                {
                    input.Children.Remove(pickerState);
                }
                if (input.Children.Contains(entryZipCode))
                {
                    input.Children.Remove(entryZipCode);
                }
                if (input.Children.Contains(gridCityStateZip))
                {
                    input.Children.Remove(gridCityStateZip);
                }
                // The country picker is inserted only on the first render and is never removed.
                // Every format's controls are then inserted at index 0 above it, so the country
                // always ends up below the address fields.
                if (!input.Children.Contains(pickerCountry))
                {
                    input.Children.Insert(0, pickerCountry);
                }

                // Keeps these controls pinned to the bottom of their row, so a caption on one grid
                // cell doesn't misalign it against its neighbours.
                entryZipCode.VerticalOptions = LayoutOptions.EndAndExpand;
                entryAddress4.VerticalOptions = LayoutOptions.EndAndExpand;
                entryCity.VerticalOptions = LayoutOptions.EndAndExpand;
                pickerState.VerticalOptions = LayoutOptions.EndAndExpand;

                switch (AddressType)
                {
                    case AddressTypeEnum.Europe:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = addr1;
                            entryAddress2.Caption = addr2;
                            entryCity.Caption = "City";
                            entryZipCode.Placeholder = "Post Code";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = addr1;
                            entryAddress2.Placeholder = addr2;
                            entryCity.Placeholder = "City";
                            entryZipCode.Placeholder = "Post Code";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = this.IsRequired;

                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        gridCityStateZip.Children.Add(entryZipCode, 1, 0);

                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress3);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);
                        break;
                    case AddressTypeEnum.UK:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = addr1;
                            entryAddress2.Caption = addr2;
                            entryCity.Caption = "City";
                            entryAddress4.Placeholder = "County";
                            entryZipCode.Placeholder = "Post Code";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = addr1;
                            entryAddress2.Placeholder = addr2;
                            entryCity.Placeholder = "City";
                            entryAddress4.Placeholder = "County";
                            entryZipCode.Placeholder = "Post Code";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = this.IsRequired;

                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        gridCityStateZip.Children.Add(entryAddress4, 1, 0);
                        gridCityStateZip.Children.Add(entryZipCode, 2, 0);

                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress3);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);
                        break;
                    case AddressTypeEnum.US:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = addr1;
                            entryAddress2.Caption = addr2;
                            entryAddress3.Caption = DisplayCountyForUSFormat ? "County" : "";
                            entryCity.Caption = "City";
                            pickerState.Placeholder = "State";
                            entryZipCode.Placeholder = "Zip";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = addr1;
                            entryAddress2.Placeholder = addr2;
                            entryAddress3.Placeholder = DisplayCountyForUSFormat ? "County" : "";
                            entryCity.Placeholder = "City";
                            pickerState.Placeholder = "State";
                            entryZipCode.Placeholder = "Zip";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = this.IsRequired;

                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        gridCityStateZip.Children.Add(pickerState, 1, 0);
                        gridCityStateZip.Children.Add(entryZipCode, 2, 0);

                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress3);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);
                        break;
                    // Same arrangement as US, with the picker labelled "Province" and the zip
                    // labelled "Postal Code". No county option applies here.
                    case AddressTypeEnum.Canada:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = addr1;
                            entryAddress2.Caption = addr2;
                            entryCity.Caption = "City";
                            pickerState.Placeholder = "Province";
                            entryZipCode.Placeholder = "Postal Code";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = addr1;
                            entryAddress2.Placeholder = addr2;
                            entryCity.Placeholder = "City";
                            pickerState.Placeholder = "Province";
                            entryZipCode.Placeholder = "Postal Code";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = this.IsRequired;

                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        gridCityStateZip.Children.Add(pickerState, 1, 0);
                        gridCityStateZip.Children.Add(entryZipCode, 2, 0);

                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress3);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);
                        break;
                    // No grid is used. Each field gets its own row, with the postal code first.
                    case AddressTypeEnum.Japan:
                        if (isCaptionVisible)
                        {
                            entryZipCode.Caption = "Postal Code";
                            entryCity.Caption = "City";
                            entryAddress4.Caption = "District";
                            entryAddress1.Caption = addr1;
                            entryAddress2.Caption = addr2;
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryZipCode.Placeholder = "Postal Code";
                            entryCity.Placeholder = "City";
                            entryAddress4.Placeholder = "District";
                            entryAddress1.Placeholder = addr1;
                            entryAddress2.Placeholder = addr2;
                            pickerCountry.Placeholder = "Country";
                        }

                        entryZipCode.IsRequired = this.IsRequired;

                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);
                        input.Children.Insert(0, entryAddress4);
                        input.Children.Insert(0, entryCity);
                        input.Children.Insert(0, entryZipCode);
                        break;
                    case AddressTypeEnum.China:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = addr1;
                            entryAddress2.Caption = addr2;
                            entryCity.Caption = "City";
                            entryZipCode.Placeholder = "Postal Code";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = addr1;
                            entryAddress2.Placeholder = addr2;
                            entryCity.Placeholder = "City";
                            entryZipCode.Placeholder = "Postal Code";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = this.IsRequired;

                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        gridCityStateZip.Children.Add(entryZipCode, 1, 0);

                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);
                        break;
                    // Same rows as US: three address lines and a City/State/Postal Code row, with
                    // the postal-code label in place of "Zip".
                    case AddressTypeEnum.Australia:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = addr1;
                            entryAddress2.Caption = addr2;
                            entryCity.Caption = "City";
                            pickerState.Placeholder = "State";
                            entryZipCode.Placeholder = "Postal Code";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = addr1;
                            entryAddress2.Placeholder = addr2;
                            entryCity.Placeholder = "City";
                            pickerState.Placeholder = "State";
                            entryZipCode.Placeholder = "Postal Code";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = this.IsRequired;

                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        gridCityStateZip.Children.Add(pickerState, 1, 0);
                        gridCityStateZip.Children.Add(entryZipCode, 2, 0);

                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress3);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);
                        break;
                    // Three address lines and a two-column City/Postal Code row, with no state
                    // picker.
                    case AddressTypeEnum.Singapore:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = addr1;
                            entryAddress2.Caption = addr2;
                            entryCity.Caption = "City";
                            entryZipCode.Placeholder = "Postal Code";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = addr1;
                            entryAddress2.Placeholder = addr2;
                            entryCity.Placeholder = "City";
                            entryZipCode.Placeholder = "Postal Code";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = this.IsRequired;

                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        gridCityStateZip.Children.Add(entryZipCode, 1, 0);

                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress3);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);
                        break;
                    case AddressTypeEnum.Korea:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = "Name";
                            entryZipCode.Caption = "Postal Code";
                            entryAddress2.Caption = "DoOrMetro";
                            entryCity.Caption = "City";
                            entryAddress3.Caption = "District1, District2";
                            entryAddress4.Caption = "Street Number";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = "Name";
                            entryZipCode.Placeholder = "Postal Code";
                            entryAddress2.Placeholder = "DoOrMetro";
                            entryCity.Placeholder = "City";
                            entryAddress3.Placeholder = "District1, District2";
                            entryAddress4.Placeholder = "Street Number";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = this.IsRequired;

                        input.Children.Insert(0, entryAddress4);
                        input.Children.Insert(0, entryAddress3);
                        input.Children.Insert(0, entryCity);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryZipCode);
                        input.Children.Insert(0, entryAddress1);
                        break;
                    case AddressTypeEnum.Mexico:
                        if (isCaptionVisible)
                        {
                            entryAddress1.Caption = "Name";
                            entryAddress2.Caption = "Address";
                            entryCity.Caption = "City";
                            pickerState.Placeholder = "State";
                            entryZipCode.Placeholder = "Postal Code";
                            pickerCountry.Caption = "Country";
                        }
                        else
                        {
                            entryAddress1.Placeholder = "Name";
                            entryAddress2.Placeholder = "Address";
                            entryCity.Placeholder = "City";
                            pickerState.Placeholder = "State";
                            entryZipCode.Placeholder = "Postal Code";
                            pickerCountry.Placeholder = "Country";
                        }

                        entryAddress1.IsRequired = this.IsRequired;

                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        gridCityStateZip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                        gridCityStateZip.Children.Add(entryCity, 0, 0);
                        gridCityStateZip.Children.Add(pickerState, 1, 0);
                        gridCityStateZip.Children.Add(entryZipCode, 2, 0);

                        input.Children.Insert(0, gridCityStateZip);
                        input.Children.Insert(0, entryAddress2);
                        input.Children.Insert(0, entryAddress1);
                        break;
                }

                // Runs on every rebuild, so the configuration flag overrides any IsCountryEnabled
                // value set since the last render.
                pickerCountry.IsEnabled = !TALRAREL.Mobile.BaseApp.talrarelConfigurations.IsCountryFixed;
            }
            catch (Exception ex)
            {
                // The toast shows only the exception message. A failure partway through can leave
                // some controls detached until the next successful render.
                CurrentPage.DisplayToast(ex.Message, ToastType.Error);
            }
        }

        /// <summary>
        /// Replaces inputValue with the whole serialized addressInfo on every field change, so the
        /// stored value always reflects every field last reported, not just the one that changed.
        /// </summary>
        void SetValue()
        {
            inputValue = TALRAREL.Mobile.Utils.NewtonsoftUtil<AddressInfo>.SerializeObject(addressInfo);           
        }

        /// <summary>
        /// The address-line, city and zip handlers below all follow this pattern: copy the one
        /// field into addressInfo, then reserialize.
        /// </summary>
        void EntryAddressLine1_ValueChanged(object sender, EventArgs e)
        {
            addressInfo.Address1 = entryAddress1.Text;
            SetValue();            
        }

        void EntryAddressLine2_ValueChanged(object sender, EventArgs e)
        {
            addressInfo.Address2 = entryAddress2.Text;
            SetValue();            
        }

        void EntryAddressLine3_ValueChanged(object sender, EventArgs e)
        {
            addressInfo.Address3 = entryAddress3.Text;
            SetValue();
        }

        void EntryAddressLine4_ValueChanged(object sender, EventArgs e)
        {
            addressInfo.Address4 = entryAddress4.Text;
            SetValue();
        }

        void EntryCity_ValueChanged(object sender, EventArgs e)
        {
            addressInfo.City = entryCity.Text;
            SetValue();
        }

        void EntryZip_ValueChanged(object sender, EventArgs e)
        {
            addressInfo.ZipCode = entryZipCode.Text;
            SetValue();
        }

        /// <summary>
        /// Drives the rest of the block from the country selection: it loads the states, records
        /// the id, picks the layout, and then updates the serialized value.
        /// </summary>
        void PickerCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index -1 means nothing is selected, for example after the CountryId setter clears an
            // unknown id. The state list, countryId and AddressType then keep their previous
            // values.
            if (pickerCountry.SelectedIndex != -1)
            {
                // States are looked up by the selected country description. Replacing ItemsSource
                // discards the previous country's list, so a state chosen earlier has to be chosen
                // again from the new list.
                pickerState.ItemsSource = stateDAL.GetStates(pickerCountry.SelectedItem);

                var c = countryDAL.GetCountry(pickerCountry.SelectedItem);
                if (c != null)
                {
                    // Setting the field directly avoids the CountryId setter, which would look the
                    // country up and select it in the picker again.
                    countryId = (int)c.hMy;
                    // Goes through the AddressType property, so a country with a different format
                    // rebuilds the layout immediately.
                    AddressType = (AddressTypeEnum)c.AddrType;
                }
            }

            // Recorded even when nothing is selected, so clearing the picker also clears the
            // country in the serialized value.
            addressInfo.Country = pickerCountry.SelectedItem;
            SetValue();
        }

        /// <summary>
        /// Fires when a state is chosen and possibly when the list is replaced after a country
        /// change, storing whatever the picker now has selected.
        /// </summary>
        void PickerState_SelectedIndexChanged(object sender, EventArgs e)
        {
            addressInfo.State = pickerState.SelectedItem;
            SetValue();
        }
    }
}
