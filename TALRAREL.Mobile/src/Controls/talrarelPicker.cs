/*
 * A Xamarin.Forms picker input that wraps an inner talrarelBasePicker, laid out inside the base
 * class's input stack with an optional clear icon and an optional drop-down icon. Bindable
 * properties such as Title, TextColor, SelectedIndex, SelectedItem, FontSize and FontFamily
 * forward their values to the inner picker through property-changed callbacks. Their CLR setters
 * also write the inner picker directly. The constructor creates the inner picker first, because
 * every setter and callback dereferences it, then optionally applies theme defaults, then calls
 * Init to build the layout. User selections flow back through OnSelectedIndexChanged, which copies
 * the index and text into the bindable properties and raises the public SelectedIndexChanged
 * event.
 */
using System;
using System.Collections.Generic;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelPicker : talrarelBaseInput
    {
        /// <summary>
        /// Backing property for the watermark text; a two-way binding default of empty string means
        /// a bound source can also receive the value.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create
            (
            "Title",
             typeof(string),
             typeof(talrarelPicker),
             string.Empty,
             BindingMode.TwoWay,
             null,
             OnTitleChanged
        );

        /// <summary>
        /// Pushes a new title into the inner picker; a null value is ignored, so the picker keeps
        /// its previous title instead of being cleared.
        /// </summary>
        static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = ((talrarelPicker)bindable).picker;
            if (newValue != null)
            {
                if (control != null)
                    control.Title = (string)newValue;
            }
        }

        /// <summary>
        /// Watermark text.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            // Writes the inner picker first; SetValue then fires OnTitleChanged, which assigns the
            // same string again.
            set
            {
                this.picker.Title = value;
                SetValue(TitleProperty, value);
            }
        }

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create
        (
        "TextColor",
        typeof(Color),
        typeof(talrarelPicker),
        Color.Black,
        BindingMode.TwoWay,
        null,
        OnTextColorChanged
        );

        static void OnTextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = ((talrarelPicker)bindable).picker;
            if (newValue != null)
            {
                if (control != null)
                    control.TextColor = (Color)newValue;
            }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set
            {
                this.picker.TextColor = value;
                SetValue(TextColorProperty, value);
            }
        }


        /// <summary>
        /// The default of -1 means no selection, matching the inner picker's convention.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create
            (
            "SelectedIndex",
             typeof(int),
             typeof(talrarelPicker),
             Convert.ToInt32(-1),
             BindingMode.TwoWay,
             null,
             OnSelectedIndexChanged
        );

        static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = ((talrarelPicker)bindable).picker;
            if (newValue != null)
            {
                if (control != null)
                    control.SelectedIndex = (int)newValue;
            }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set
            {
                this.picker.SelectedIndex = value;
                SetValue(SelectedIndexProperty, value);
            }
        }

        /// <summary>
        /// Holds the selected text rather than an object; it is resolved to a position in Items
        /// whenever it changes.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create
            (
            "SelectedItem",
             typeof(string),
             typeof(talrarelPicker),
             string.Empty,
             BindingMode.TwoWay,
             null,
             OnSelectedItemChanged
        );

        /// <summary>
        /// Maps the text to an index with IndexOf; text not present in Items yields -1 and clears
        /// the picker's selection.
        /// </summary>
        static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = ((talrarelPicker)bindable).picker;
            if (newValue != null)
            {
                if (control != null)
                    control.SelectedIndex = control.Items.IndexOf(newValue.ToString());
            }
        }

        public string SelectedItem
        {
            get { return (string)GetValue(SelectedItemProperty); }
            // IndexOf returns the first match, so if Items holds duplicate strings the selection
            // resolves to the first of them.
            set
            {
                this.picker.SelectedIndex = this.picker.Items.IndexOf(value);
                SetValue(SelectedItemProperty, value);
            }
        }

        /// <summary>
        /// Exposes the inner picker's own list, so adding or removing here changes the displayed
        /// choices directly.
        /// </summary>
        public IList<string> Items => this.picker.Items;

        bool showClearButton;

        /// <summary>
        /// Changing this flag rebuilds the whole input row through Init.
        /// </summary>
        public bool ShowClearButton
        {
            get { return showClearButton; }
            set
            {
                showClearButton = value;
                Init();
            }
        }

        /// <summary>
        /// The drop-down icon is shown unless a theme or caller turns it off.
        /// </summary>
        bool showDropDnButton = true;

        public bool ShowDropDownButton
        {
            get { return this.showDropDnButton; }
            set
            {
                this.showDropDnButton = value;
                Init();
            }
        }

        /// <summary>
        /// Bindable entry point for the item list; the callback forwards to the CLR ItemsSource
        /// property, which does the copying.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create
            (
             "ItemsSource",
             typeof(IEnumerable<string>),
             typeof(talrarelPicker),
             new List<string>(),
             BindingMode.TwoWay,
            null,
             OnItemsSourceChanged
        );


        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((talrarelPicker)bindable).ItemsSource = (IEnumerable<string>)newValue;
        }

        IEnumerable<string> itemsSource;

        /// <summary>
        /// The CLR setter does not call SetValue, so assigning it directly leaves the bindable
        /// ItemsSourceProperty value unchanged.
        /// </summary>
        public IEnumerable<string> ItemsSource
        {
            get => this.itemsSource;
            set
            {
                // Compares references only: reassigning the same collection instance returns
                // early, so items added to it later are not copied again.
                if (this.itemsSource == value)
                {
                    return;
                }
                this.itemsSource = value;

                // A null source leaves the current items in place; otherwise the picker's list is
                // replaced with a snapshot of the sequence's contents at this moment.
                if (this.itemsSource != null)
                {
                    this.picker.Items.Clear();
                    foreach (var item in this.itemsSource)
                    {
                        this.picker.Items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the inner picker and drop-down icon together and switches their colours between
        /// the theme's normal and disabled text colours.
        /// </summary>
        public bool IsEnabled
        {
            get => this.picker.IsEnabled;
            set
            {
                this.picker.IsEnabled = value;
                if (this.iconDropDown != null)
                    this.iconDropDown.IsEnabled = value;
                // Colours are only changed when the theme supplies a non-empty value, so a missing
                // theme entry keeps whatever colour was last applied.
                if (value)
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                    {
                        this.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                        if (this.iconDropDown != null)
                            this.iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);

                    }
                    // The Contains check prevents the caption tap recognizer from being added
                    // twice when IsEnabled is set to true repeatedly.
                    if (this.captionTapped != null && !this.CaptionLabelLayout.GestureRecognizers.Contains(this.captionTapped))
                        this.CaptionLabelLayout.GestureRecognizers.Add(this.captionTapped);
                }
                else
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                    {
                        this.TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                        if (this.iconDropDown != null)
                            this.iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                    }
                    // Removing the caption tap stops taps on the caption from focusing a disabled
                    // picker.
                    if (this.captionTapped != null && this.CaptionLabelLayout.GestureRecognizers.Contains(this.captionTapped))
                        this.CaptionLabelLayout.GestureRecognizers.Remove(this.captionTapped);
                }

            }
        }

        /// <summary>
        /// Event raised when selection changes
        /// </summary>
        public event EventHandler SelectedIndexChanged;

        /// <summary>
        /// The default size is 16; Init sizes the clear icon from the picker's font size.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create
            (
             "FontSize",
             typeof(double),
             typeof(talrarelPicker),
             Convert.ToDouble(16),
             BindingMode.TwoWay,
            null,
             OnFontSizeChanged
        );

        static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = ((talrarelPicker)bindable).picker;
            if (newValue != null)
            {
                if (control != null)
                    control.FontSize = (double)newValue;
            }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set
            {
                this.picker.FontSize = value;
                SetValue(FontSizeProperty, value);
            }
        }

        /// <summary>
        /// The default is taken from Entry's font family so the picker matches plain text entries
        /// unless overridden.
        /// </summary>
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create
            (
             "FontFamily",
             typeof(string),
             typeof(talrarelPicker),
             Entry.FontFamilyProperty.DefaultValue,
             BindingMode.TwoWay,
             null,
             OnFontFamilyChanged
        );

        /// <summary>
        /// The callback assigns the raw string, while the CLR setter below maps the value through
        /// Util.GetFontFamily first.
        /// </summary>
        static void OnFontFamilyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = ((talrarelPicker)bindable).picker;
            if (newValue != null)
            {
                if (control != null)
                    control.FontFamily = (string)newValue;
            }
        }

        public string FontFamily
        {
            // Reads from the inner picker, not from the bindable property, so the getter reflects
            // whatever was last applied to the picker.
            get => picker.FontFamily;
            set
            {
                this.picker.FontFamily = Util.GetFontFamily(value);
            }
        }

        /// <summary>
        /// Hides the inherited member and stores the alignment only on the inner picker.
        /// </summary>
        public new TextAlignment HorizontalTextAlignment
        {
            set
            {
                this.picker.HorizontalTextAlignment = value;
            }
            get => this.picker.HorizontalTextAlignment;
        }

        public string Placeholder
        {
            get => this.picker.Placeholder;
            set
            {
                this.picker.Placeholder = value;
            }
        }

        talrarelBasePicker picker;

        /// <summary>
        /// Button to clear text
        /// </summary>
        talrarelIcon iconRemove;

        talrarelIcon iconDropDown;

        TapGestureRecognizer captionTapped;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is border less.
        /// </summary>
        /// <value><c>true</c> if this instance is border less; otherwise, <c>false</c>.</value>
        public bool IsBorderLess
        {
            // Reports true only when the picker itself has no border and the separate border
            // BoxView is hidden.
            get => this.picker.IsBorderLess && !this.boxViewInputBorder.IsVisible;
            set
            {
                // Three outcomes: true hides both borders; false with Standard uses the picker's
                // own border; false with any other type hides the picker's border and shows the
                // BoxView instead.
                if (value)
                {
                    this.picker.IsBorderLess = true;
                    this.boxViewInputBorder.IsVisible = false;
                }
                else if (this.BorderType == BorderTypes.Standard)
                {
                    this.picker.IsBorderLess = false;
                    this.boxViewInputBorder.IsVisible = false;
                }
                else
                {
                    this.picker.IsBorderLess = true;
                    this.boxViewInputBorder.IsVisible = true;
                }
            }
        }


        private BorderTypes borderType;
        /// <summary>
        /// Stored separately because IsBorderLess reads it to decide which border to draw.
        /// </summary>
        public BorderTypes BorderType
        {
            get => borderType;
            set
            {
                borderType = value;
                // Reapplies the current border state so the new type takes effect. For example, if
                // IsBorderLess was false and the type becomes a non-standard value, the picker
                // turns borderless and the BoxView becomes visible; the getter then reports false.
                this.IsBorderLess = this.IsBorderLess;
            }
        }

        public string AccessibilityID { get => picker.AccessibilityID; set => picker.AccessibilityID = value; }

        /// <summary>
        /// The inner picker must exist before anything else, since nearly every property setter
        /// reaches through it.
        /// </summary>
        public talrarelPicker()
        {
            picker = new talrarelBasePicker();
            this.picker.Title = this.Title;
            // Routes the inner picker's selection changes into this control so the bindable
            // properties and public event stay in step.
            this.picker.SelectedIndexChanged += this.OnSelectedIndexChanged;
            this.iconRemove = new talrarelIcon("FontAwesome.otf")
            {
                Icon = IconSet.fa_TimesCircle,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IconPadding = (Thickness)0
            };
            this.iconRemove.IconClicked += OnClearClicked;
            this.captionTapped = new TapGestureRecognizer();
            // Tapping the caption focuses the inner picker, which opens its choice list.
            this.captionTapped.Tapped += (a, c) => { this.picker.Focus(); };
            this.CaptionLabelLayout.GestureRecognizers.Add(this.captionTapped);
            // Theme values are strings; float.Parse, double.Parse, bool.Parse and the enum
            // conversions throw during construction if a theme entry is malformed.
            if (BaseApp.talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.TextColor))
                {
                    this.picker.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);

                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.FontSize))
                {
                    this.picker.FontSize = float.Parse(Theme.talrarelStyle.Input.DefaultValues.FontSize);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.BorderType))
                {
                    this.BorderType = Util.GetEnum<BorderTypes>(Theme.talrarelStyle.Input.DefaultValues.BorderType);
                }

                // A picker-specific alignment wins; the general input default is used only when
                // the picker entry is blank.
                if (string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.Picker.HorizontalTextAlignment))
                {
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.HorizontalTextAlignment))
                    {
                        this.HorizontalTextAlignment = Util.GetEnum<TextAlignment>(Theme.talrarelStyle.Input.DefaultValues.HorizontalTextAlignment);
                    }
                }
                else
                {
                    this.HorizontalTextAlignment = Util.GetEnum<TextAlignment>(Theme.talrarelStyle.Input.Picker.HorizontalTextAlignment);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.Picker.ShowDropDownButton))
                {
                    // Setting this property calls Init, so the layout is built once here and again
                    // at the end of the constructor.
                    this.ShowDropDownButton = bool.Parse(Theme.talrarelStyle.Input.Picker.ShowDropDownButton);
                }
                // Same precedence as alignment: the picker's caption position overrides the shared
                // input default.
                if (string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.Picker.CaptionPosition))
                {
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.CaptionPosition))
                    {
                        this.CaptionPosition = Util.GetEnum<CaptionPositions>(Theme.talrarelStyle.Input.DefaultValues.CaptionPosition);
                    }
                }
                else
                {
                    this.CaptionPosition = Util.GetEnum<CaptionPositions>(Theme.talrarelStyle.Input.Picker.CaptionPosition);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.Picker.CaptionColor))
                {
                    this.labelCaption.TextColor = Util.GetColor(Theme.talrarelStyle.Input.Picker.CaptionColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.Picker.CaptionFontSize))
                {
                    this.labelCaption.FontSize = double.Parse(Theme.talrarelStyle.Input.Picker.CaptionFontSize);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.FontFamily))
                {
                    this.FontFamily = Util.GetFontFamily(Theme.talrarelStyle.Input.DefaultValues.FontFamily);
                }
            }
            // Builds the row last so that the clear icon picks up a themed font size.
            Init();
        }

        /// <summary>
        /// Rebuilds the horizontal input row from scratch: picker first, filling the width, then
        /// the optional clear icon, then the optional drop-down icon.
        /// </summary>
        private void Init()
        {
            // The clear icon is 1.2 times the picker's font size, e.g. a font size of 16 gives an
            // icon size of 19.2.
            this.iconRemove.IconSize = this.picker.FontSize * 1.2;
            this.input.Orientation = StackOrientation.Horizontal;
            this.input.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.input.Spacing = 0.0;
            // Clearing first keeps repeated calls from ShowClearButton and ShowDropDownButton from
            // stacking duplicate children.
            this.input.Children.Clear();
            this.input.Children.Add(this.picker);
            this.input.Children[0].HorizontalOptions = LayoutOptions.FillAndExpand;
            if (this.showClearButton)
            {
                this.input.Children.Add(this.iconRemove);
                // Index 1 is the clear icon here because the picker was just added at index 0.
                this.input.Children[1].HorizontalOptions = LayoutOptions.End;
            }
            if (this.ShowDropDownButton)
            {
                // A fresh drop-down icon is created on each rebuild; IsEnabled then refers to the
                // most recent instance.
                this.iconDropDown = new talrarelIcon("FontAwesome.otf")
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Icon = IconSet.md_Arrow_Drop_Down
                };
                // The icon starts in the caption text colour, whatever the enabled state;
                // IsEnabled recolours it later.
                this.iconDropDown.IconColor = Theme.GetColor(Theme.talrarelStyle.Text.Caption.TextColor);
                this.iconDropDown.IconBackgroundColor = Color.Transparent;
                this.iconDropDown.IconPadding = (Thickness)0;
                this.iconDropDown.BackgroundColor = Color.Transparent;
                this.iconDropDown.IconClicked += (a, c) => { this.picker.Focus(); };
                this.input.Children.Add(this.iconDropDown);
            }
        }

        /// <summary>
        /// Runs whenever the inner picker's index changes. It mirrors the index, derives the
        /// selected text, updates the base input value and then notifies subscribers.
        /// </summary>
        public virtual void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            this.SelectedIndex = this.picker.SelectedIndex;
            // A new selection discards any validation messages shown for the previous value.
            this.errorMessages.Clear();
            // Any index outside 0 to Count-1, including -1 after clearing, maps to empty text. For
            // example, with 3 items, index 3 or -1 both yield an empty SelectedItem.
            if (this.SelectedIndex < 0 || this.SelectedIndex > (this.Items.Count - 1))
            {
                this.SelectedItem = string.Empty;
            }
            else
            {
                this.SelectedItem = this.Items[this.SelectedIndex];
            }
            // The selected text becomes the base input's value, so an empty selection is stored as
            // an empty string.
            this.inputValue = this.SelectedItem;
            // Subscribers receive this control as the sender, not the inner picker, along with the
            // original event arguments.
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, e);
            }
        }

        /// <summary>
        /// Clearing goes through the inner picker's index, so its change event drives the usual
        /// OnSelectedIndexChanged path and SelectedItem ends up empty.
        /// </summary>
        void OnClearClicked(object sender, EventArgs e)
        {
            this.picker.SelectedIndex = -1;
        }
    }

}
