/*
 * Keeps one static style sheet for the whole app, together with the rule for when that sheet is
 * rebuilt. The property starts as the built-in sheet, so controls can read it before SetTheme
 * runs. SetTheme with a file name records a new name and clears IsInitialized; the parameterless
 * SetTheme rebuilds through LoadStyleSheet only while that flag is false. The controls shown here,
 * such as talrarelLabel and talrarelIconTile, copy values from the sheet only in constructors and
 * property setters, so controls built before a new sheet keep the old values. The nested classes
 * give every leaf its built-in value.
 */
using System;
using System.IO;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Holds the style sheet that the controls and pages read their colours, sizes and shapes
    /// from. The sheet starts with the built-in light theme; SetTheme can load a theme file
    /// (the sheet as JSON) over it, and values missing in the file keep the built-in ones.
    /// </summary>
    public static class Theme
    {
        /// <summary>
        /// Holds the last non-blank name passed in. It starts empty, so a SetTheme call before any
        /// name is given builds the built-in sheet.
        /// </summary>
        private static string sThemeFileName = "";

        /// <summary>
        /// Colours of the numbered layers of the layered RENTCafe logo, layer 1 first.
        /// </summary>
        private static readonly string[] RENTCafeLogoColors = { "#F7941D", "#EF4136", "#8DC63F", "#27AAE1", "#7F3F98", "#FBB040" };

        /// <summary>
        /// The setter is private, so only SetTheme replaces the whole sheet. Any code can still
        /// change single leaves on it, and those changes last until the next rebuild.
        /// </summary>
        public static talrarelMobileStyleSheet talrarelStyle { get; private set; } = new talrarelMobileStyleSheet();

        /// <summary>
        /// False until SetTheme has built the sheet; clearing it makes the next SetTheme rebuild it.
        /// </summary>
        public static bool IsInitialized { get; set; }

        /// <summary>
        /// Rebuilds at most once each time the flag is cleared. With IsInitialized true the call
        /// does nothing, even if the theme file has changed on disk.
        /// </summary>
        public static void SetTheme()
        {
            if (!IsInitialized)
            {
                talrarelStyle = LoadStyleSheet(sThemeFileName);
                IsInitialized = true;
            }
        }

        /// <summary>
        /// A blank file name keeps the current sheet (built once); a file name loads that file
        /// unless it is the one already loaded. A relative name is looked up in the app's file
        /// folder; a file that is not there gives the built-in theme.
        /// </summary>
        public static void SetTheme(long pageId, string themeFileName)
        {
            // For example, a first call with "a.json" differs from "", so the name is stored, the
            // flag is cleared and the file is loaded. A second "a.json" changes nothing, and a
            // later "b.json" loads again. The comparison is ordinal and case-sensitive, so
            // "A.json" also counts as a new name.
            if (!string.IsNullOrWhiteSpace(themeFileName) && themeFileName != sThemeFileName)
            {
                sThemeFileName = themeFileName;
                IsInitialized = false;
            }
            SetTheme();
        }

        /// <summary>
        /// Passes straight through to Util.GetColor, so every reader of the theme turns hex codes
        /// and colour names into colours the same way.
        /// </summary>
        public static Color GetColor(string colorCode)
        {
            return Util.GetColor(colorCode);
        }

        /// <summary>
        /// Layer is 1-based: layer 3 reads index 2, the third entry. A layer of 0 or above the
        /// array's six entries throws IndexOutOfRangeException.
        /// </summary>
        public static Color GetRENTCafeColor(int layer)
        {
            return GetColor(RENTCafeLogoColors[layer - 1]);
        }

        /// <summary>
        /// Never returns null. A blank name, a missing file or a null result from parsing each ends
        /// in a new built-in sheet.
        /// </summary>
        private static talrarelMobileStyleSheet LoadStyleSheet(string themeFileName)
        {
            if (!string.IsNullOrWhiteSpace(themeFileName))
            {
                string path = themeFileName;
                // A rooted path is used as it is given. A relative name is joined to AppFileDir
                // only when that is set; otherwise it stays relative to the process's current
                // directory.
                if (!Path.IsPathRooted(path) && !string.IsNullOrWhiteSpace(talrarelConfigurations.AppFileDir))
                {
                    path = Path.Combine(talrarelConfigurations.AppFileDir, themeFileName);
                }
                if (File.Exists(path))
                {
                    // Reading and parsing are not guarded here. An exception from either reaches
                    // SetTheme's caller before IsInitialized is set, so the old sheet stays in
                    // place and the next SetTheme tries again.
                    talrarelMobileStyleSheet styleSheet = NewtonsoftUtil<talrarelMobileStyleSheet>.DeserializeObject(File.ReadAllText(path));
                    if (styleSheet != null)
                    {
                        return styleSheet;
                    }
                }
            }
            return new talrarelMobileStyleSheet();
        }

        /// <summary>
        /// The style tree. Leaves are text as the theme file gives them: colours are hex codes
        /// ("#RRGGBB") or theme colour names, sizes are plain numbers, paddings are numbers
        /// joined by '.' (one, two or four parts), shapes are Circle/Square/Default and the
        /// rest are enum names. A blank leaf leaves the control's own default in place.
        /// </summary>
        public class talrarelMobileStyleSheet
        {
            /// <summary>
            /// Each section starts as its own new instance, so on the built-in sheet paths such as
            /// Button.Primary.FontSize can be read without null checks.
            /// </summary>
            public VariablesStyle Variables { get; set; } = new VariablesStyle();
            public ButtonStyle Button { get; set; } = new ButtonStyle();
            public CardViewStyle CardView { get; set; } = new CardViewStyle();
            public CellStackStyle CellStack { get; set; } = new CellStackStyle();
            public CheckBoxStyle CheckBox { get; set; } = new CheckBoxStyle();
            public ContentPageStyle ContentPage { get; set; } = new ContentPageStyle();
            public IconStyle Icon { get; set; } = new IconStyle();
            public IconTileStyle IconTile { get; set; } = new IconTileStyle();
            public InputStyle Input { get; set; } = new InputStyle();
            public LookupListStyle LookupList { get; set; } = new LookupListStyle();
            public MasterDetailPageStyle MasterDetailPage { get; set; } = new MasterDetailPageStyle();
            public RollStyle Roll { get; set; } = new RollStyle();
            public TextStyle Text { get; set; } = new TextStyle();
            public ToolbarStyle Toolbar { get; set; } = new ToolbarStyle();

            #region Variables
            /// <summary>
            /// Values shared by several controls rather than tied to one of them.
            /// </summary>
            public class VariablesStyle
            {
                public ColorsStyle Colors { get; set; } = new ColorsStyle();
                public FontSizesStyle FontSizes { get; set; } = new FontSizesStyle();
                public FormatStyle Format { get; set; } = new FormatStyle();

                public class ColorsStyle
                {
                    /// <summary>
                    /// Colours are kept as text and turned into Color only when read through
                    /// Theme.GetColor.
                    /// </summary>
                    public string Primary { get; set; } = "#1976D2";
                    public string DarkPrimary { get; set; } = "#0D47A1";
                    public string Secondary { get; set; } = "#E3F2FD";
                    public string OrangePrimary { get; set; } = "#F57C00";
                    /// <summary>
                    /// talrarelLabel reads PrimaryText for PageTitle, SecondaryText for
                    /// PageSubTitle and ItemSubTitle, BaseText for every other type, and Danger for
                    /// Overdue.
                    /// </summary>
                    public string PrimaryText { get; set; } = "#212121";
                    public string SecondaryText { get; set; } = "#757575";
                    public string BaseText { get; set; } = "#212121";
                    /// <summary>
                    /// talrarelLabel's Caption type takes its colour from Text.Caption.TextColor,
                    /// not from this entry.
                    /// </summary>
                    public string Caption { get; set; } = "#616161";
                    public string Divider { get; set; } = "#DDDDDD";
                    public string ScreenBackground { get; set; } = "#F5F5F5";
                    public string BarBackground { get; set; } = "#1565C0";
                    public string CellBackground { get; set; } = "#FFFFFF";
                    public string DisabledText { get; set; } = "#9E9E9E";
                    public string Success { get; set; } = "#388E3C";
                    public string Info { get; set; } = "#1976D2";
                    public string Warning { get; set; } = "#F9A825";
                    public string Danger { get; set; } = "#D32F2F";
                }

                /// <summary>
                /// These are plain numbers, not text, so they have no blank state; talrarelLabel
                /// skips a size only when it is 0 or less.
                /// </summary>
                public class FontSizesStyle
                {
                    /// <summary>
                    /// Small, 12 on this sheet, serves Caption, ItemSubTitle, SmallText, TinyText
                    /// and SmallBoldLabel; Medium is the size for every label type without a case
                    /// of its own.
                    /// </summary>
                    public double Small { get; set; } = 12;
                    public double Medium { get; set; } = 14;
                    /// <summary>
                    /// Large serves PageSubTitle, SectionTitle, Heading and LargeText; Largex
                    /// serves PageTitle only.
                    /// </summary>
                    public double Large { get; set; } = 18;
                    public double Largex { get; set; } = 22;
                }

                public class FormatStyle
                {
                    /// <summary>
                    /// Number and Currency start with the same pattern, and each can be changed in
                    /// a theme file without the other.
                    /// </summary>
                    public string Number { get; set; } = "#,##0";
                    public string Currency { get; set; } = "#,##0";
                    // The entry appends this to "{0:", so it carries the closing brace.
                    public string PhoneNumber { get; set; } = "(###) ###-####}";
                    /// <summary>
                    /// A short, not text, so a theme file must give a whole number here.
                    /// </summary>
                    public short DecimalPlaces { get; set; } = 2;
                }
            }
            #endregion

            #region Button
            /// <summary>
            /// Read by talrarelButton: DefaultValues in its constructor and whenever IsPrimary is
            /// set false, Primary whenever IsPrimary is set true.
            /// </summary>
            public class ButtonStyle
            {
                public DefaultValuesStyle DefaultValues { get; set; } = new DefaultValuesStyle();
                public PrimaryStyle Primary { get; set; } = new PrimaryStyle();

                public class DefaultValuesStyle
                {
                    public string BackgroundColor { get; set; } = "#E0E0E0";
                    public string TextColor { get; set; } = "#212121";
                    /// <summary>
                    /// "10.5" is two parts, 10 and 5, not ten and a half. It is applied once, in
                    /// the button's constructor, so primary buttons get this margin too.
                    /// </summary>
                    public string Margin { get; set; } = "10.5";
                }

                /// <summary>
                /// Only Primary has a FontSize, so turning IsPrimary off restores the default
                /// colours but keeps the primary font size.
                /// </summary>
                public class PrimaryStyle
                {
                    public string BackgroundColor { get; set; } = "#1976D2";
                    public string TextColor { get; set; } = "#FFFFFF";
                    public string FontSize { get; set; } = "16";
                }
            }
            #endregion

            #region CardView
            /// <summary>
            /// Three groups: the card's own look, its action area and its expand toggle.
            /// </summary>
            public class CardViewStyle
            {
                public DefaultValuesStyle DefaultValues { get; set; } = new DefaultValuesStyle();
                public ActionAreaStyle ActionArea { get; set; } = new ActionAreaStyle();
                public ExpandToggleStyle ExpandToggle { get; set; } = new ExpandToggleStyle();

                public class DefaultValuesStyle
                {
                    // Blank, so the primary and secondary area colours stay in place.
                    public string BackgroundColor { get; set; } = "";
                    public string PrimaryAreaBackgroundColor { get; set; } = "#FFFFFF";
                    public string SecondaryAreaBackgroundColor { get; set; } = "#FAFAFA";
                    public string Spacing { get; set; } = "5";
                    public string CornerRadius { get; set; } = "4";
                    /// <summary>
                    /// "10" is a single part, whereas the "10.5" paddings elsewhere on this sheet
                    /// have two.
                    /// </summary>
                    public string Padding { get; set; } = "10";
                    public string BorderThickness { get; set; } = "1";
                    public string BorderColor { get; set; } = "#DDDDDD";
                    public string ShadowColor { get; set; } = "#9E9E9E";
                    /// <summary>
                    /// A yes/no setting written as text, like ShowDoneIcon further down.
                    /// </summary>
                    public string Shadow { get; set; } = "No";
                }

                public class ActionAreaStyle
                {
                    public string BackgroundColor { get; set; } = "#FAFAFA";
                    public string Padding { get; set; } = "5";
                    /// <summary>
                    /// Inside ActionAreaStyle, the names ButtonStyle and IconStyle mean the nested
                    /// classes below, not the sheet-level classes of the same name, so these two
                    /// properties take the smaller nested shapes.
                    /// </summary>
                    public ButtonStyle Button { get; set; } = new ButtonStyle();
                    public IconStyle Icon { get; set; } = new IconStyle();

                    public class ButtonStyle
                    {
                        /// <summary>
                        /// "Transparent" is a colour given by name rather than by hex code.
                        /// </summary>
                        public string BackgroundColor { get; set; } = "Transparent";
                        public string TextColor { get; set; } = "#1976D2";
                        public string TextSize { get; set; } = "14";
                    }

                    public class IconStyle
                    {
                        public string Size { get; set; } = "20";
                        public string Color { get; set; } = "#1976D2";
                        public string TextColor { get; set; } = "#616161";
                        public string Shape { get; set; } = "Circle";
                        public string BackgroundColor { get; set; } = "Transparent";
                        public string Dimensions { get; set; } = "36";
                    }
                }

                public class ExpandToggleStyle
                {
                    /// <summary>
                    /// Blank, so the toggle keeps its own default text.
                    /// </summary>
                    public string Text { get; set; } = "";
                    public string TextColor { get; set; } = "#616161";
                    public string ExpandIcon { get; set; } = "md_Keyboard_Arrow_Down";
                    public string CollapseIcon { get; set; } = "md_Keyboard_Arrow_Up";
                    public string Size { get; set; } = "20";
                    public string Color { get; set; } = "#616161";
                    public string Shape { get; set; } = "Circle";
                    public string BackgroundColor { get; set; } = "Transparent";
                    public string Dimensions { get; set; } = "30";
                }
            }
            #endregion

            #region CellStack
            public class CellStackStyle
            {
                public DefaultValuesStyle DefaultValues { get; set; } = new DefaultValuesStyle();

                public class DefaultValuesStyle
                {
                    public string BackgroundColor { get; set; } = "#FFFFFF";
                    public string Padding { get; set; } = "10.5";
                    public string Spacing { get; set; } = "5";
                }
            }
            #endregion

            #region CheckBox
            /// <summary>
            /// Two sets with the same five leaves, one for check boxes and one for radio buttons,
            /// so each can be themed without the other.
            /// </summary>
            public class CheckBoxStyle
            {
                public CheckBoxValuesStyle CheckBoxValues { get; set; } = new CheckBoxValuesStyle();
                public RadioButtonValuesStyle RadioButtonValues { get; set; } = new RadioButtonValuesStyle();

                public class CheckBoxValuesStyle
                {
                    public string IconChecked { get; set; } = "md_Check_Box";
                    public string IconUnchecked { get; set; } = "md_Check_Box_Outline_Blank";
                    public string Size { get; set; } = "24";
                    public string ColorChecked { get; set; } = "#1976D2";
                    public string ColorUnchecked { get; set; } = "#757575";
                }

                public class RadioButtonValuesStyle
                {
                    public string IconChecked { get; set; } = "md_Radio_Button_Checked";
                    public string IconUnchecked { get; set; } = "md_Radio_Button_Unchecked";
                    public string Size { get; set; } = "24";
                    public string ColorChecked { get; set; } = "#1976D2";
                    public string ColorUnchecked { get; set; } = "#757575";
                }
            }
            #endregion

            #region ContentPage
            public class ContentPageStyle
            {
                public DefaultValuesStyle DefaultValues { get; set; } = new DefaultValuesStyle();
                public ContextMenuStyle ContextMenu { get; set; } = new ContextMenuStyle();

                public class DefaultValuesStyle
                {
                    public string BackgroundColor { get; set; } = "#F5F5F5";
                    public string Padding { get; set; } = "10";
                    public string TitleBarBackgroundColor { get; set; } = "#1976D2";
                    // Blank gives the status bar the title bar's colour.
                    public string StatusBarBackgroundColor { get; set; } = "";
                    public string TitleBarTextColor { get; set; } = "#FFFFFF";
                    public string TitleBarPadding { get; set; } = "10.5";
                    /// <summary>
                    /// An alignment given by name as text.
                    /// </summary>
                    public string TitleBarTextAlignment { get; set; } = "Left";
                    public string ToastTextColor { get; set; } = "#FFFFFF";
                    // Width of input captions shown beside the input; 0 leaves each control's own.
                    public double CaptionWidth { get; set; } = 0;
                }

                public class ContextMenuStyle
                {
                    // "auto" leaves the height to the items.
                    public string MaxHeight { get; set; } = "auto";
                    public string Padding { get; set; } = "5";
                    /// <summary>
                    /// "10.8" splits into two parts, 10 and 8.
                    /// </summary>
                    public string ItemPadding { get; set; } = "10.8";
                    public string CaptionTextSize { get; set; } = "16";
                    public string CaptionTextColor { get; set; } = "#212121";
                    public string IconColor { get; set; } = "#616161";
                    public string IconSize { get; set; } = "20";
                    public string DescriptionTextSize { get; set; } = "12";
                    public string DescriptionTextColor { get; set; } = "#757575";
                }
            }
            #endregion

            #region Icon
            public class IconStyle
            {
                public DefaultValuesStyle DefaultValues { get; set; } = new DefaultValuesStyle();
                public LayeredIconStyle LayeredIcon { get; set; } = new LayeredIconStyle();

                public class DefaultValuesStyle
                {
                    public string IconColor { get; set; } = "#616161";
                    public string IconBackgroundColor { get; set; } = "Transparent";
                    public string BorderColor { get; set; } = "Transparent";
                    public string ShadowColor { get; set; } = "Transparent";
                    public string BackgroundShape { get; set; } = "Default";
                    public string IconSize { get; set; } = "20";
                    public string IconPadding { get; set; } = "5";
                    /// <summary>
                    /// Blank, so icons keep their own dimensions unless a theme file gives a value.
                    /// </summary>
                    public string Dimensions { get; set; } = "";
                }

                public class LayeredIconStyle
                {
                    // Comma separated, one colour per numbered layer; the last one repeats.
                    public string IconColors { get; set; } = "#1976D2,#0D47A1";
                    public string FillColor { get; set; } = "#FFFFFF";
                    public string BorderColor { get; set; } = "#1976D2";
                    public string ShadowColor { get; set; } = "Transparent";
                    public string DotColor { get; set; } = "#D32F2F";
                }
            }
            #endregion

            #region IconTile
            /// <summary>
            /// Read only by talrarelIconTile's constructor. IconSize, TextSize and Spacing go
            /// through double.Parse, so a value that is not a number throws FormatException while
            /// the tile is being built.
            /// </summary>
            public class IconTileStyle
            {
                public DefaultValuesStyle DefaultValues { get; set; } = new DefaultValuesStyle();

                public class DefaultValuesStyle
                {
                    public string IconSize { get; set; } = "24";
                    public string TextSize { get; set; } = "12";
                    public string Spacing { get; set; } = "2";
                    public string Padding { get; set; } = "5";
                }
            }
            #endregion

            #region Input
            /// <summary>
            /// Picker has its own CaptionPosition and HorizontalTextAlignment next to the input
            /// defaults; both start with the same values as the defaults.
            /// </summary>
            public class InputStyle
            {
                public DefaultValuesStyle DefaultValues { get; set; } = new DefaultValuesStyle();
                public PickerStyle Picker { get; set; } = new PickerStyle();

                public class DefaultValuesStyle
                {
                    public string TextColor { get; set; } = "#212121";
                    public string BackgroundColor { get; set; } = "Transparent";
                    public string BorderType { get; set; } = "Standard";
                    public string HorizontalTextAlignment { get; set; } = "Start";
                    public string CaptionPosition { get; set; } = "Top";
                    public string InactiveBorderWeight { get; set; } = "1";
                    public string FontSize { get; set; } = "16";
                    // Blank keeps the platform font.
                    public string FontFamily { get; set; } = "";
                    public string OuterPadding { get; set; } = "10.5";
                }

                public class PickerStyle
                {
                    public string ShowDropDownButton { get; set; } = "True";
                    public string CaptionPosition { get; set; } = "Top";
                    public string HorizontalTextAlignment { get; set; } = "Start";
                    public string CaptionColor { get; set; } = "#616161";
                    public string CaptionFontSize { get; set; } = "12";
                }
            }
            #endregion

            #region LookupList
            public class LookupListStyle
            {
                public string BackgroundColor { get; set; } = "#FFFFFF";
                public string DecorationSize { get; set; } = "40";
                public string ListItemPadding { get; set; } = "10.5";
                /// <summary>
                /// Inside LookupListStyle, CheckBoxStyle means the nested class below, which has
                /// only Color and BackgroundColor, not the sheet-level check box section.
                /// </summary>
                public CheckBoxStyle CheckBox { get; set; } = new CheckBoxStyle();
                public ControlStyle Control { get; set; } = new ControlStyle();
                public DoneButtonStyle DoneButton { get; set; } = new DoneButtonStyle();
                public InitialBadgeStyle InitialBadge { get; set; } = new InitialBadgeStyle();
                public SearchBarStyle SearchBar { get; set; } = new SearchBarStyle();
                public SortBarStyle SortBar { get; set; } = new SortBarStyle();
                public TitleStyle Title { get; set; } = new TitleStyle();

                public class CheckBoxStyle
                {
                    public string Color { get; set; } = "#1976D2";
                    public string BackgroundColor { get; set; } = "Transparent";
                }

                public class ControlStyle
                {
                    public string TextColor { get; set; } = "#212121";
                    public string DisabledTextColor { get; set; } = "#9E9E9E";
                    public string BackgroundColor { get; set; } = "Transparent";
                    /// <summary>
                    /// "0.5" is two parts, 0 and 5.
                    /// </summary>
                    public string Padding { get; set; } = "0.5";
                    public string FontSize { get; set; } = "16";
                    public string PlaceholderColor { get; set; } = "#9E9E9E";
                    public string PlaceholderFontSize { get; set; } = "16";
                    public string SearchIconColor { get; set; } = "#616161";
                    public string SearchIconBackgroundColor { get; set; } = "Transparent";
                    public string SearchIconSize { get; set; } = "20";
                    public string SearchIconShape { get; set; } = "Default";
                    public string CaptionPosition { get; set; } = "Top";
                }

                public class DoneButtonStyle
                {
                    public string IconColor { get; set; } = "#FFFFFF";
                    public string IconBackgroundColor { get; set; } = "Transparent";
                    public string IconSize { get; set; } = "24";
                    public string IconShape { get; set; } = "Default";
                }

                public class InitialBadgeStyle
                {
                    public string FontColor { get; set; } = "#FFFFFF";
                    public string BackgroundColor { get; set; } = "#1976D2";
                    public string FontSize { get; set; } = "16";
                }

                public class SearchBarStyle
                {
                    public string TextColor { get; set; } = "#212121";
                    public string PlaceholderColor { get; set; } = "#9E9E9E";
                    public string BackgroundColor { get; set; } = "#FFFFFF";
                }

                public class SortBarStyle
                {
                    public string ActiveColor { get; set; } = "#1976D2";
                    public string InactiveColor { get; set; } = "#9E9E9E";
                    public string BackgroundColor { get; set; } = "#E3F2FD";
                    public string BarIconBackgroundColor { get; set; } = "Transparent";
                    public string BarIconColor { get; set; } = "#616161";
                    // TOP, CENTER (or MIDDLE) or BOTTOM.
                    public string Placement { get; set; } = "Bottom";
                }

                public class TitleStyle
                {
                    public string BackgroundColor { get; set; } = "#1976D2";
                    public string TextColor { get; set; } = "#FFFFFF";
                    // "No" hides the done icon.
                    public string ShowDoneIcon { get; set; } = "Yes";
                }
            }
            #endregion

            #region MasterDetailPage
            public class MasterDetailPageStyle
            {
                public DefaultValuesStyle DefaultValues { get; set; } = new DefaultValuesStyle();
                public MenuSetStyle MenuSet { get; set; } = new MenuSetStyle();
                public BottomBarStyle BottomBar { get; set; } = new BottomBarStyle();

                public class DefaultValuesStyle
                {
                    public string MasterBackgroundColor { get; set; } = "#FFFFFF";
                }

                public class MenuSetStyle
                {
                    public string BackgroundColor { get; set; } = "#FFFFFF";
                    public string HeaderTextColor { get; set; } = "#616161";
                    public string HeaderPadding { get; set; } = "10.5";
                    public string ItemIconColor { get; set; } = "#616161";
                    public string ItemIconBackgroundColor { get; set; } = "Transparent";
                    public string ItemIconShape { get; set; } = "Default";
                    public string ItemIconSize { get; set; } = "20";
                    public string ItemTextColor { get; set; } = "#212121";
                    public string ItemTextSize { get; set; } = "16";
                    /// <summary>
                    /// ItemTextBold and ItemTextItalic are real booleans, unlike the text yes/no
                    /// leaves elsewhere, so a theme file must give them as true or false.
                    /// </summary>
                    public bool ItemTextBold { get; set; } = false;
                    public bool ItemTextItalic { get; set; } = false;
                    public string ItemPadding { get; set; } = "10.8";
                    public string SelectedItem { get; set; } = "#E3F2FD";
                    public string StatusIconColor { get; set; } = "#1976D2";
                    public MenusetGroupBarStyle MenusetGroupBar { get; set; } = new MenusetGroupBarStyle();

                    /// <summary>
                    /// Has the same plain and selected colour pairs, plus icon size and shape, as
                    /// talrarelTabBar's bar-level properties.
                    /// </summary>
                    public class MenusetGroupBarStyle
                    {
                        public string BackgroundColor { get; set; } = "#F5F5F5";
                        public string Padding { get; set; } = "5";
                        public string IconSize { get; set; } = "20";
                        public string IconColor { get; set; } = "#616161";
                        public string IconBackgroundColor { get; set; } = "Transparent";
                        public string IconShape { get; set; } = "Circle";
                        public string SelectedBackgroundColor { get; set; } = "#E3F2FD";
                        public string SelectedIconColor { get; set; } = "#FFFFFF";
                        public string SelectedIconBackgroundColor { get; set; } = "#1976D2";
                    }
                }

                public class BottomBarStyle
                {
                    public string BackgroundColor { get; set; } = "#F5F5F5";
                    public string Padding { get; set; } = "10.5";
                    public string Spacing { get; set; } = "10";
                    public string IconSize { get; set; } = "20";
                    public string IconColor { get; set; } = "#616161";
                    public string IconBackgroundColor { get; set; } = "Transparent";
                    public string IconShape { get; set; } = "Circle";
                }
            }
            #endregion

            #region Roll
            public class RollStyle
            {
                public DefaultValuesStyle DefaultValues { get; set; } = new DefaultValuesStyle();
                public PhotoStyle Photo { get; set; } = new PhotoStyle();

                public class DefaultValuesStyle
                {
                    /// <summary>
                    /// Heights and widths are numbers written as text; both the action area and
                    /// each item start at 100 by 100.
                    /// </summary>
                    public string RollAreaBackgroundColor { get; set; } = "#FFFFFF";
                    public string ActionAreaBackgroundColor { get; set; } = "#EEEEEE";
                    public string ActionAreaDisabledBackgroundColor { get; set; } = "#F5F5F5";
                    public string ActionAreaHeight { get; set; } = "100";
                    public string ActionAreaWidth { get; set; } = "100";
                    /// <summary>
                    /// "True" is text, not a boolean.
                    /// </summary>
                    public string AutoHideActionArea { get; set; } = "True";
                    public string ActionAreaIconSize { get; set; } = "25";
                    public string ActionAreaIconColor { get; set; } = "#1976D2";
                    public string ActionAreaIconBackgroundColor { get; set; } = "Transparent";
                    public string ActionAreaIconShape { get; set; } = "Default";
                    public string ItemHeight { get; set; } = "100";
                    public string ItemWidth { get; set; } = "100";
                    public string ItemBackgroundColor { get; set; } = "#EEEEEE";
                    public string ItemIcon { get; set; } = "md_Delete";
                    public string ItemIconSize { get; set; } = "20";
                    public string ItemIconColor { get; set; } = "#D32F2F";
                    public string ItemIconBackgroundColor { get; set; } = "#FFFFFF";
                    public string ItemIconShape { get; set; } = "Circle";
                    public string PlaceHolderColor { get; set; } = "#9E9E9E";
                    public string PlaceHolderBackgroundColor { get; set; } = "#F5F5F5";
                }

                public class PhotoStyle
                {
                    /// <summary>
                    /// The aspect is given by name as text; "AspectFill" is spelled like one of the
                    /// Xamarin.Forms Aspect values.
                    /// </summary>
                    public string Aspect { get; set; } = "AspectFill";
                    public string CameraIcon { get; set; } = "md_Photo_Camera";
                    public string GalleryIcon { get; set; } = "md_Photo_Library";
                }
            }
            #endregion

            #region Text
            /// <summary>
            /// Read by talrarelLabel: Caption supplies the colour for the Caption type, and
            /// SectionSubTitle supplies both values for the SectionSubTitle type.
            /// </summary>
            public class TextStyle
            {
                public CaptionStyle Caption { get; set; } = new CaptionStyle();
                public SectionSubTitleStyle SectionSubTitle { get; set; } = new SectionSubTitleStyle();

                public class CaptionStyle
                {
                    public string TextColor { get; set; } = "#616161";
                }

                public class SectionSubTitleStyle
                {
                    public string TextColor { get; set; } = "#757575";
                    /// <summary>
                    /// Unlike the shared FontSizes, this size is text. talrarelLabel parses it with
                    /// double.Parse, and a blank value leaves the label's size unchanged.
                    /// </summary>
                    public string FontSize { get; set; } = "14";
                }
            }
            #endregion

            #region Toolbar
            public class ToolbarStyle
            {
                public DefaultValuesStyle DefaultValues { get; set; } = new DefaultValuesStyle();

                public class DefaultValuesStyle
                {
                    public string BackgroundColor { get; set; } = "#FFFFFF";
                    /// <summary>
                    /// "5" is a single part.
                    /// </summary>
                    public string Padding { get; set; } = "5";
                    public string Spacing { get; set; } = "10";
                    public string IconSize { get; set; } = "20";
                    public string IconColor { get; set; } = "#1976D2";
                    public string IconBackgroundColor { get; set; } = "Transparent";
                    public string IconShape { get; set; } = "Default";
                }
            }
            #endregion
        }
    }
}
