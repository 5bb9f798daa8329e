/*
 * Builds a tappable icon control: an outer frame holds a RelativeLayout, and inside it an inner
 * frame shows one of two things. For a plain icon it shows a single label drawn in an icon font;
 * for a multi-layer icon it shows a grid of stacked labels. A badge joins the layout once it has
 * text. Setting Icon picks the path: plain names set the label's font and text, while names shaped
 * like layered_Name_N rebuild the stacked layers from the LayeredIcons enum. Most size, border,
 * elevation and padding properties forward to the inner frame. A tap runs an animation, then the
 * bound Command, then IconClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Outer frame of the control. The visible icon sits in frameIcon inside layoutMain, so the
    /// members below that hide frame properties act on that inner frame rather than on this one.
    /// </summary>
    public class talrarelIcon : talrarelFrame
    {
        /// <summary>
        /// Inner frame that holds either labelIcon or gridLayer. The size, padding, border, corner
        /// and elevation properties of this control are routed to it.
        /// </summary>
        talrarelFrame frameIcon = new talrarelFrame();
        TapGestureRecognizer tapGestureRecognizer;
        RelativeLayout layoutMain;
        talrarelBadge badgeControl;
        talrarelLabel labelIcon;
        /// <summary>
        /// Stacked labels of a layered icon in draw order: optional fill, numbered layers 1 to N,
        /// then optional border, shadow and dot. The position fields below index into this list.
        /// </summary>
        List<talrarelLabel> Layers = new List<talrarelLabel>();
        Grid gridLayer;
        /// <summary>
        /// Middle part of a layered icon name, used to look up each layer's LayeredIcons value.
        /// </summary>
        string sPrimaryIconName = string.Empty;

        /// <summary>
        /// Index of each special layer in Layers, or -1 when that layer does not exist. Colour
        /// setters check for &gt;= 0, and IconColor skips these indices.
        /// </summary>
        int iFilledLayerPosition = -1;
        int iBorderLayerPosition = -1;
        int iShadowLayerPosition = -1;
        int iDotLayerPosition = -1;

        bool isEnabled = true;
        Color borderColor = Color.Transparent;

        /// <summary>
        /// True while the current Icon is a layered name. It decides whether colour and size
        /// changes go to Layers or to labelIcon.
        /// </summary>
        bool bIsLayeredIcon;

        /// <summary>
        /// Layer count parsed from the digits after the last underscore of the icon name.
        /// </summary>
        int iNumberOfLayers = 0;

        /// <summary>
        /// fontFamily is resolved through Util.GetFontFamily for the single label. The Icon setter
        /// later replaces it on iOS and Android when the icon name has a known prefix.
        /// </summary>
        public talrarelIcon(string fontFamily = "FontAwesome.otf") : base()
        {
            //new instance. instantiate local objects
            base.Padding = new Thickness(0);
            // Elevation here is this class's own property, so the default elevation goes to the
            // inner frame, not the outer one.
            this.Elevation = talrarelConfigurations.DefaultElevation;
            this.Margin = new Thickness(0);

            this.HorizontalOptions = LayoutOptions.Start;
            this.VerticalOptions = LayoutOptions.Start;

            //add taprecognizer to fire event
            tapGestureRecognizer = new TapGestureRecognizer();
            // The tap animation is awaited first, so Command and IconClicked run only after it
            // finishes. Command runs only when CanExecute(null) is true, and always with a null
            // parameter.
            tapGestureRecognizer.Tapped += async (o, e) =>
            {

                //inter-frame animation
                await talrarelAnimations.TapAnimations(this, 100);

                if(Command != null && Command.CanExecute(null))
                {
                    Command.Execute(null);
                }

                //fire IconClicked event
                if (IconClicked != null)
                {
                    IconClicked(this, e);
                }
            };
            // IsEnabled removes and re-adds this same recognizer, which is how taps are switched
            // off.
            this.GestureRecognizers.Add(tapGestureRecognizer);
            //end tap area

            //layout content
            layoutMain = new RelativeLayout();
            layoutMain.HorizontalOptions = LayoutOptions.FillAndExpand;
            layoutMain.VerticalOptions = LayoutOptions.FillAndExpand;

            this.Content = layoutMain; //(Content can only accept one child, but a RelativeLayout acts as a container)

            //layout label
            gridLayer = new Grid
            {
                BackgroundColor = Color.Transparent,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // gridLayer starts as a direct child of layoutMain at x 0; RenderLayeredIcon later
            // moves it into frameIcon. Because it is input-transparent, it does not block the
            // frame's taps.
            layoutMain.Children.Add(gridLayer,
                xConstraint: Constraint.RelativeToParent((parent) => 0));

            labelIcon = new talrarelLabel() {
                FontFamily = Util.GetFontFamily(fontFamily)
               
            };

            // IconSize still holds its bindable default of 24 here, so the label starts at that
            // font size.
            if (IconSize > 0)
            {
                labelIcon.FontSize = IconSize;
            }

            labelIcon.HorizontalOptions = LayoutOptions.FillAndExpand;
            labelIcon.VerticalOptions = LayoutOptions.FillAndExpand;
            labelIcon.HorizontalTextAlignment = TextAlignment.Center;
            labelIcon.VerticalTextAlignment = TextAlignment.Center;

            //label only gets rendered when an icon gets set
            frameIcon.Content = labelIcon;
            frameIcon.HorizontalOptions = LayoutOptions.FillAndExpand;
            frameIcon.VerticalOptions = LayoutOptions.FillAndExpand;
            // Added after gridLayer, so the inner frame sits above it at the same origin.
            layoutMain.Children.Add(frameIcon, xConstraint: Constraint.RelativeToParent((parent) => (0)));

            //add badgeControl
            badgeControl = new talrarelBadge(true);
            // Reads the inner frame's elevation, so the badge matches it whenever that elevation
            // is positive.
            if (this.Elevation > 0)
            {
                badgeControl.Elevation = this.Elevation;
            }
            //fire IconClicked event
            badgeControl.Clicked += (sender, ea) =>
            {
                // Badge clicks raise IconClicked directly with this control as sender, skipping
                // the animation and Command. The IsEnabled setter does not touch this handler.
                IconClicked?.Invoke(this, ea);
            };
            //Animate Badge
            talrarelAnimations.PopAnimation(badgeControl, 0, 1, 250);
            #region theme
            // Theme values are applied through the public setters in this order. So IconSize runs
            // before IconPadding and Dimensions, and the layer colours are stored before any Icon
            // is set and rendered.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.IconBackgroundColor))
                {
                    // The same theme background value goes to the outer frame here and to the
                    // inner frame through IconBackgroundColor further down.
                    this.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Icon.DefaultValues.IconBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.BorderColor))
                {
                    this.BorderColor = Theme.GetColor(Theme.talrarelStyle.Icon.DefaultValues.BorderColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.ShadowColor))
                {
                    this.ShadowColor = Theme.GetColor(Theme.talrarelStyle.Icon.DefaultValues.ShadowColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.IconColor))
                {
                    this.IconColor = Theme.GetColor(Theme.talrarelStyle.Icon.DefaultValues.IconColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.BackgroundShape))
                {
                    // IconShape is applied before IconSize, so a Circle on Android is sized from
                    // the defaults: max(-1 request, -1 width, 24) * 2.5 = 60.
                    this.IconShape = Util.GetShape(Theme.talrarelStyle.Icon.DefaultValues.BackgroundShape);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.IconBackgroundColor))
                {
                    this.IconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.Icon.DefaultValues.IconBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.IconSize))
                {
                    // double.Parse throws on a value that is not a number in the current culture,
                    // which would abort construction.
                    this.IconSize = double.Parse(Theme.talrarelStyle.Icon.DefaultValues.IconSize);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.IconPadding))
                {
                    this.IconPadding= Util.GetThickness(Theme.talrarelStyle.Icon.DefaultValues.IconPadding);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.DefaultValues.Dimensions))
                {
                    // The single value is used for both width and height.
                    this.SetDimensions(double.Parse(Theme.talrarelStyle.Icon.DefaultValues.Dimensions));
                }

                //Layered Icons
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.LayeredIcon.FillColor))
                {
                    // FillColor falls back to the outer frame background while no layered icon
                    // with a fill layer is rendered.
                    this.FillColor = Theme.GetColor(Theme.talrarelStyle.Icon.LayeredIcon.FillColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.LayeredIcon.BorderColor))
                {
                    // BorderLayerColor is private; within this class only this theme step assigns
                    // it.
                    this.BorderLayerColor = Theme.GetColor(Theme.talrarelStyle.Icon.LayeredIcon.BorderColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.LayeredIcon.ShadowColor))
                {
                    this.ShadowLayerColor = Theme.GetColor(Theme.talrarelStyle.Icon.LayeredIcon.ShadowColor);
                 }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Icon.LayeredIcon.DotColor))
                {
                    this.DotColor = Theme.GetColor(Theme.talrarelStyle.Icon.LayeredIcon.DotColor);
                }
            }
            #endregion
        }

        #region Properties

        /// <summary>
        /// Hides the inherited IsEnabled and only adds or removes the tap recognizer. The Contains
        /// checks mean repeated sets never add it twice or remove it when absent.
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                if (tapGestureRecognizer != null)
                {
                    if (isEnabled)
                    {
                        if (!this.GestureRecognizers.Contains(tapGestureRecognizer))
                            this.GestureRecognizers.Add(tapGestureRecognizer);
                    }
                    else
                    {
                        if (this.GestureRecognizers.Contains(tapGestureRecognizer))
                            this.GestureRecognizers.Remove(tapGestureRecognizer);
                    }
                }
            }
        }

        /// <summary>
        /// The getter returns the family that Util.GetFontFamily resolved, which may differ from
        /// the value that was set.
        /// </summary>
        public string FontFamily
        {
            get {
                return labelIcon.FontFamily;
            }
            set
            {
                string font = Util.GetFontFamily(value);
                labelIcon.FontFamily = font;
            }
        }

        /// <summary>
        /// Plain bindable string with no change callback; the control only stores it.
        /// </summary>
        public string Tag
        {
            get
            {
                return (string)GetValue(TagProperty);
            }
            set
            {
                SetValue(TagProperty, value);
            }
        }
        
        #region Badge
        /// <summary>
        /// The default is an empty string, so the badge is not added to the layout until non-empty
        /// text arrives.
        /// </summary>
        public static readonly BindableProperty BadgeTextProperty = BindableProperty.Create("BadgeText", typeof(string), typeof(talrarelIcon), "", BindingMode.OneWay,
            null, OnBadgeTextChanged);

        /// <summary>
        /// Runs when the bindable value changes, including through a binding. It copies the text to
        /// the badge and attaches the badge to layoutMain the first time the text is non-empty.
        /// Emptying the text later leaves the badge attached, showing empty text.
        /// </summary>
        private static void OnBadgeTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = ((talrarelIcon)bindable).badgeControl;
            if (newValue != null && control != null)
            {
                control.Text = (string)newValue;
                var icon = (talrarelIcon)bindable;
                if (!string.IsNullOrEmpty((string)newValue) && !icon.layoutMain.Children.Contains(control))
                {
                    // Constraints are evaluated at layout time, so x tracks the current label
                    // width. A 30-wide label places the badge at x 20, with its top edge at y 0.
                    icon.layoutMain.Children.Add(control,
                    Constraint.RelativeToParent((parent) => { return icon.labelIcon.Width * 2 / 3; }),
                    Constraint.RelativeToParent((parent) => { return 0; }));
                }
            }
        }

        public string BadgeText
        {
            get
            {
                return (string)GetValue(BadgeTextProperty);
            }
            // Writes the badge text directly and then through SetValue, whose callback repeats the
            // same steps. Both Contains checks keep the badge added only once.
            set
            {
                badgeControl.Text = value;
                SetValue(BadgeTextProperty, value);
                if (!string.IsNullOrEmpty(value) && !layoutMain.Children.Contains(badgeControl))
                {
                    layoutMain.Children.Add(badgeControl,
                    Constraint.RelativeToParent((parent) => { return labelIcon.Width * 2 / 3; }),
                    Constraint.RelativeToParent((parent) => { return 0; }));
                }
            }
        }

        public Color BadgeBoxColor
        {
            get
            {
                return badgeControl.BoxColor;
            }
            set
            {
                badgeControl.BoxColor = value;
            }
        }
        #endregion
    
        /// <summary>
        /// CornerRadius, BorderStyle, BorderColor and BorderThickness all pass straight through to
        /// the inner frame.
        /// </summary>
        public float CornerRadius
        {
            get { return frameIcon.CornerRadius; }
            set { frameIcon.CornerRadius = value; }
        }

        public LineStyles BorderStyle
        {
            get { return frameIcon.BorderStyle; }
            set { frameIcon.BorderStyle = value; }
        }

        public Color BorderColor
        {
            get { return frameIcon.BorderColor; }
            set { frameIcon.BorderColor = value; }
        }

        public float BorderThickness
        {
            get { return frameIcon.BorderThickness; }
            set { frameIcon.BorderThickness = value; }
        }

        /// <summary>
        /// These hide the inherited size requests and forward to the inner frame. Inside this
        /// class, this.WidthRequest therefore also means the inner frame's request.
        /// </summary>
        public double WidthRequest
        {
            get { return frameIcon.WidthRequest; }
            set { frameIcon.WidthRequest = value; }
        }
        public double HeightRequest
        {
            get { return frameIcon.HeightRequest; }
            set { frameIcon.HeightRequest = value; }
        }
        public double MinimumWidthRequest
        {
            get { return frameIcon.MinimumWidthRequest; }
            set { frameIcon.MinimumWidthRequest = value; }
        }
        public double MinimumHeightRequest
        {
            get { return frameIcon.MinimumHeightRequest; }
            set { frameIcon.MinimumHeightRequest = value; }
        }


        /// <summary>
        /// Padding here is the hidden property below, so the value lands on the inner frame. In
        /// layered mode, each existing layer label also gets it as Margin. Labels built later by
        /// RenderLayeredIcon get no margin until this is set again.
        /// </summary>
        public Thickness IconPadding
        {
            get
            {
                return this.Padding;
            }
            set
            {
                this.Padding = value;
                if (bIsLayeredIcon)
                {
                    for (int i = 0; i < Layers.Count; i++)
                    {
                        Layers[i].Margin = this.Padding;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the frame Padding, so the outer frame's own padding stays at the zero set in the
        /// constructor.
        /// </summary>
        public new Thickness Padding
        {
            get
            {
                return frameIcon.Padding;
            }
            set
            {
                frameIcon.Padding = value;
                // Re-applies the inner frame's current size requests after the padding change.
                this.SetDimensions(this.WidthRequest, this.HeightRequest);
            }
        }

        #region DimensionsMethods
        /// <summary>
        /// Uses one value for both width and height through the two-argument overload.
        /// </summary>
        public void SetDimensions(double dimensions)
        {
            SetDimensions(dimensions, dimensions);
        }

        public void SetDimensions(double width, double height)
        {
        }
        #endregion

        /// <summary>
        /// layer indexes Layers, counting the fill layer first when it exists. For example, with a
        /// fill and three numbered layers, index 1 is numbered layer 1 and index 4 is the border if
        /// present. Nothing happens for a plain icon or a negative index, and layer must be below
        /// Layers.Count.
        /// </summary>
        public void SetIconColor(Color color, int layer)
        {
            if (bIsLayeredIcon && Layers.Count > 0 && layer >= 0)
            {
                Layers[layer].TextColor = color;
                
            }
        }

        /// <summary>
        /// Returns null for a plain icon, an empty layer list or a negative index. It uses the same
        /// indexing and upper-bound precondition as SetIconColor.
        /// </summary>
        public View GetIconLayer(int layer)
        {
            if (bIsLayeredIcon && Layers.Count > 0 && layer >= 0)
            {
                return Layers[layer];
            }
            return null;
        }

        bool animateOnAppear = false;
        public bool AnimateOnAppear
        {
            get
            {
                return animateOnAppear;
            }
            set
            {
                animateOnAppear = value;
            }
        }

        /// <summary>
        /// Forwards to the inner frame; the outer frame's elevation is never changed here.
        /// </summary>
        public float Elevation
        {
            get
            {
                return frameIcon.Elevation;
            }
            set
            {
                frameIcon.Elevation = value;
            }
        }

        bool hasShadow;
        /// <summary>
        /// Native shadows are turned off on both frames. A true value raises the inner frame's
        /// elevation to 10 instead; false keeps whatever elevation it already has.
        /// </summary>
        public bool HasShadow
        {
            get
            {
                return hasShadow;
            }
            set
            {
                hasShadow = value;
                base.HasShadow = false;
                frameIcon.HasShadow = false;
                if (value)
                {
                    frameIcon.Elevation = 10;
                }
            }
        }

        /// <summary>
        /// The getter reads the inner frame's ID, so it returns the prefixed form.
        /// </summary>
        public string AccessibilityID
        {
            get {
                return frameIcon.AccessibilityID;
            }
            set
            {
                // Adds the prefix unless the value already contains it: save becomes
                // acc_id_icon_save, while acc_id_icon_save is kept as is. A null value throws on
                // Contains.
                if (!value.Contains("acc_id_icon"))
                {
                    value = "acc_id_icon_" + value;
                }
                SetValue(talrarelIcon.AccessibilityIDProperty, value);
                frameIcon.AccessibilityID = value;
            }
        }

        Color fillColor = Color.Transparent;
        /// <summary>
        /// The value is kept in fillColor so RenderLayeredIcon can use it for a fill layer created
        /// later. With a fill layer present it colours that layer; otherwise it colours the outer
        /// frame background.
        /// </summary>
        public Xamarin.Forms.Color FillColor
        {
            get
            {
                return fillColor;
            }
            set
            {
                fillColor = value;
                if (bIsLayeredIcon && Layers.Count > 0 && iFilledLayerPosition >= 0)
                {
                    Layers[iFilledLayerPosition].TextColor = fillColor;
                }
                else
                {
                    this.BackgroundColor = fillColor;
                }
            }
        }

        Color borderLayerColor = Color.Transparent;
        /// <summary>
        /// Stored for the next layered render and applied now only when a border layer exists.
        /// Without one there is no fallback target.
        /// </summary>
        private Xamarin.Forms.Color BorderLayerColor
        {
            get
            {
                return borderLayerColor;
            }
            set
            {
                borderLayerColor = value;
                if (bIsLayeredIcon && Layers.Count > 0 && iBorderLayerPosition >= 0)
                {
                    Layers[iBorderLayerPosition].TextColor = borderLayerColor;
                }
            }
        }

        Color shadowLayerColor = Color.Transparent;
        /// <summary>
        /// Stored for the next layered render and applied now only when a shadow layer exists.
        /// Without one there is no fallback target.
        /// </summary>
        public Xamarin.Forms.Color ShadowLayerColor
        {
            get
            {
                return shadowLayerColor;
            }
            set
            {
                shadowLayerColor = value;
                if (bIsLayeredIcon && Layers.Count > 0 && iShadowLayerPosition >= 0)
                {
                    Layers[iShadowLayerPosition].TextColor = shadowLayerColor;
                }
            }
        }

        Color dotColor = Color.Transparent;
        /// <summary>
        /// Stored for the next render and applied now only when the dot layer exists. Every render
        /// looks that layer up as Dot_1, whatever the icon name.
        /// </summary>
        public Xamarin.Forms.Color DotColor
        {
            get
            {
                return dotColor;
            }
            set
            {
                dotColor = value;
                if (bIsLayeredIcon && Layers.Count > 0 && iDotLayerPosition >= 0)
                {
                    Layers[iDotLayerPosition].TextColor = dotColor;
                }
            }
        }

        #endregion

        #region Bindable

        #region AccessibilityID
        /// <summary>
        /// Written by the AccessibilityID setter. It has no callback, so a value bound to this
        /// property does not reach the inner frame.
        /// </summary>
        public static readonly BindableProperty AccessibilityIDProperty =
              BindableProperty.Create("AccessibilityID", typeof(string), typeof(talrarelIcon),
              "", BindingMode.OneWay,
               null, null
               );
        #endregion AccessibilityID

        #region Tag
        public static readonly BindableProperty TagProperty =
            BindableProperty.Create("Tag", typeof(string), typeof(talrarelIcon), "", BindingMode.OneWay,
                null, null);

        #endregion Tag

        #region IconSize
        /// <summary>
        /// The default of 24 is what the constructor and iconLayerLabel read before any size is
        /// set.
        /// </summary>
        public static readonly BindableProperty IconSizeProperty =
            BindableProperty.Create("IconSize", typeof(double), typeof(talrarelIcon), Convert.ToDouble(24), BindingMode.OneWay,
                null, OnIconSizeChanged);

        /// <summary>
        /// Mirrors the IconSize setter for values set through bindings. The font size goes to the
        /// label and all layers, and the inner frame requests are set to 110% of the size; for
        /// example, 24 gives 26.4 for width, height and both minimums.
        /// </summary>
        private static void OnIconSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (talrarelIcon)bindable;
            if (newValue != null && control != null && control.labelIcon != null)
            {
                double newSize = (double)newValue;
                control.labelIcon.FontSize = newSize;
                control.labelIcon.HorizontalOptions = LayoutOptions.FillAndExpand; //should be center, but MaterialIcons is not centering
                control.labelIcon.VerticalOptions = LayoutOptions.FillAndExpand; //should be center, but MaterialIcons is not centering
                control.labelIcon.VerticalTextAlignment = TextAlignment.Center;
                control.labelIcon.HorizontalTextAlignment = TextAlignment.Center;
                control.WidthRequest = newSize * 1.1; //added 10% tolerance
                control.HeightRequest = newSize * 1.1;
                control.MinimumWidthRequest = newSize * 1.1;//for proper icon positioning. Frame should be one size only, but addition icon layers may be added.
                control.MinimumHeightRequest = newSize * 1.1; //for proper icon positioning. Frame should be one size only, but addition icon layers may be added.
                if (control.bIsLayeredIcon)
                {
                    for (int i = 0; i < control.Layers.Count; i++)
                    {
                        control.Layers[i].FontSize = newSize;
                    }
                }
            }
        }

        /// <summary>
        /// The setter applies everything directly and then calls SetValue. When the value changed,
        /// OnIconSizeChanged repeats the same assignments, which leaves the same result.
        /// </summary>
        public double IconSize
        {
            get
            {
                return (double)GetValue(IconSizeProperty);
            }
            set
            {
                labelIcon.FontSize = value;
                labelIcon.HorizontalOptions = LayoutOptions.FillAndExpand; //should be center, but MaterialIcons is not centering
                labelIcon.VerticalOptions = LayoutOptions.FillAndExpand; //should be center, but MaterialIcons is not centering
                this.WidthRequest = value * 1.1; //added 10% tolerance
                this.HeightRequest = value * 1.1;
                this.MinimumWidthRequest = value * 1.1;//for proper icon positioning. Frame should be one size only, but addition icon layers may be added.
                this.MinimumHeightRequest = value * 1.1; //for proper icon positioning. Frame should be one size only, but addition icon layers may be added.
                SetValue(IconSizeProperty, value);
                if (bIsLayeredIcon)
                {
                    for (int i = 0; i < Layers.Count; i++)
                    {
                        Layers[i].FontSize = value;
                    }
                }
            }
        }

       
        /// <summary>
        /// Sets raw label text, bypassing Icon. A later plain Icon set overwrites it, and while a
        /// layered icon is shown labelIcon is not in the frame.
        /// </summary>
        public String CustomIcon
        {
            get {
                return labelIcon.Text;
            }

            set
            {
                labelIcon.Text = value;
            }

        }
        #endregion
        /// <summary>
        /// Backing value returned by IconColor. It starts Transparent while the bindable default is
        /// Color.Default, so the getter reports Transparent until a colour is set.
        /// </summary>
        Color iconColor = Xamarin.Forms.Color.Transparent;
        #region IconColor
        public static readonly BindableProperty IconColorProperty =
           BindableProperty.Create("IconColor", typeof(Xamarin.Forms.Color), typeof(talrarelIcon), Xamarin.Forms.Color.Default, BindingMode.OneWay,
                null, OnIconColorChanged);

        /// <summary>
        /// In layered mode it recolours only the numbered layers, skipping the fill, shadow, border
        /// and dot indices, and leaves labelIcon unchanged. Otherwise it colours labelIcon.
        /// </summary>
        private static void OnIconColorChanged(BindableObject bindable, object oldValue, object newValue)
        {

            var control = (talrarelIcon)bindable;
            if (newValue != null && control != null)
            {
                Xamarin.Forms.Color newColor = (Xamarin.Forms.Color)newValue;
                control.iconColor = newColor;
                if (control.bIsLayeredIcon && control.Layers.Count > 0)
                {
                    for (int i = 0; i < control.Layers.Count; i++)
                    {
                        if (i != control.iFilledLayerPosition && i != control.iShadowLayerPosition && i != control.iBorderLayerPosition && i != control.iDotLayerPosition)
                        {
                            control.Layers[i].TextColor = newColor;
                        }
                    }
                }
                else if (control.labelIcon != null)
                {
                    control.labelIcon.TextColor = newColor;
                }
            }
        }

        /// <summary>
        /// Does the same recolouring as OnIconColorChanged, then calls SetValue, which reruns that
        /// callback when the value changed.
        /// </summary>
        public Xamarin.Forms.Color IconColor
        {
            get
            {
                return iconColor;
            }
            set
            {
                iconColor = value;
                if (bIsLayeredIcon && Layers.Count > 0)
                {
                    for (int i = 0; i < Layers.Count; i++)
                    {
                        if (i != iFilledLayerPosition && i != iShadowLayerPosition && i != iBorderLayerPosition && i != iDotLayerPosition)
                        {
                            Layers[i].TextColor = iconColor;
                        }
                    }
                }
                else
                {
                    labelIcon.TextColor = iconColor;
                }
                SetValue(IconColorProperty, iconColor);
            }
        }
        #endregion

        #region IconBackgroundColor
        public static readonly BindableProperty IconBackgroundColorProperty =
      BindableProperty.Create("IconBackgroundColor", typeof(Xamarin.Forms.Color), typeof(talrarelIcon), Xamarin.Forms.Color.Default, BindingMode.OneWay,
            null, OnIconBackgroundColorChanged);

        /// <summary>
        /// Targets the inner frame only. The outer frame background is set separately, by FillColor
        /// or the theme.
        /// </summary>
        private static void OnIconBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = ((talrarelIcon)bindable).frameIcon;
            if (newValue != null && control != null)
            {
                Xamarin.Forms.Color newColor = (Xamarin.Forms.Color)newValue;
                control.BackgroundColor = newColor;
            }

        }
        public Xamarin.Forms.Color IconBackgroundColor
        {
            get
            {
                return (Xamarin.Forms.Color)GetValue(IconBackgroundColorProperty);
            }
            set
            {
                // Any exception from SetValue or its callback is caught and discarded.
                try
                {
                    SetValue(IconBackgroundColorProperty, value);
                }
                catch (Exception ex)
                {

                }
            }
        }
        #endregion IconBackgroundColor

        Shapes iconShape;
        /// <summary>
        /// Default and Square both clear the corner radius. For Circle, Android computes the radius
        /// once, from the largest of the inner frame request, its laid-out width and IconSize; for
        /// example, 26.4, 30 and 24 give 75. iOS uses the frame's own Circle shape instead. Later
        /// size changes do not update the radius.
        /// </summary>
        public Shapes IconShape
        {
            get
            {
                return iconShape;
            }
            set
            {
                iconShape = value;
                switch (iconShape)
                {
                    case Shapes.Default:
                        {
                            frameIcon.CornerRadius = 0;
                            break;
                        }
                    case Shapes.Circle:
                        {
                            if(Device.RuntimePlatform == Device.Android) {
                                frameIcon.CornerRadius = (float)(Math.Max(Math.Max(this.WidthRequest, frameIcon.Width), this.IconSize) * 2.5);
                            }
                            else if(Device.RuntimePlatform == Device.iOS ) {
                                frameIcon.Shape = Shapes.Circle;
                            }
                            break;
                        }
                    case Shapes.Square:
                        {
                            frameIcon.CornerRadius = 0;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Standard icon for Xamarin.Forms Icon XamlControl has been set
        /// </summary>
        #region Icon
        public static readonly BindableProperty IconProperty =
           BindableProperty.Create("Icon", typeof(IconSet), typeof(talrarelIcon), IconSet.talrarel_Caldanex, BindingMode.OneWay,
                null, OnIconChanged);

        /// <summary>
        /// Routes bound values into the Icon setter, so bindings and direct assignment share one
        /// path.
        /// </summary>
        private static void OnIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as talrarelIcon;
            if (newValue != null && control != null)
            {
                control.Icon = (IconSet)newValue;
            }
        }

        IconSet icon;
        /// <summary>
        /// The constructor never runs this setter, so no icon shows until Icon is assigned. In the
        /// plain branch, SetValue triggers OnIconChanged, which re-enters the setter once; the
        /// second SetValue sees an equal value and stops. The layered branch does not write
        /// IconProperty.
        /// </summary>
        public IconSet Icon
        {
            get
            {
                return icon;
            }
            set
            {
                icon = value;

                bIsLayeredIcon = IsIconLayered(icon.ToString());

                if (bIsLayeredIcon)
                {
                       
                    RenderLayeredIcon();
                }
                else
                {
                    // Clearing and re-adding puts labelIcon back after a layered render replaced
                    // it with gridLayer.
                    frameIcon.Content = null;
                    frameIcon.Content = labelIcon;
                    // The font is chosen by name prefix: iOS uses family names, Android uses asset
                    // file names. An unmatched prefix, or any other platform, keeps the current
                    // family.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        if (icon.ToString().StartsWith("fa_"))
                        {
                            labelIcon.FontFamily = "FontAwesome";
                        }
                        else if (icon.ToString().StartsWith("md_"))
                        {
                            labelIcon.FontFamily = "MaterialIcons-Regular";
                        }
                        else if (icon.ToString().StartsWith("talrarel_"))
                        {
                            labelIcon.FontFamily = "talrarel-mobile-iconic";
                        }
                        else if (icon.ToString().StartsWith("layered_"))
                        {
                            labelIcon.FontFamily = "LayeredIcons";
                        }
                    }
                    else if (Device.RuntimePlatform == Device.Android)
                    {
                        if (icon.ToString().StartsWith("fa_"))
                        {
                            labelIcon.FontFamily = "FontAwesome.otf";
                        }
                        else if (icon.ToString().StartsWith("md_"))
                        {
                            labelIcon.FontFamily = "MaterialIcons-Regular.ttf";
                        }
                        else if (icon.ToString().StartsWith("talrarel_"))
                        {
                            labelIcon.FontFamily = "talrarel-mobile-iconic.ttf";
                        }
                        else if (icon.ToString().StartsWith("layered_"))
                        {
                            labelIcon.FontFamily = "LayeredIcons.ttf";
                        }
                    }

                    // The label text is the enum value's description string, shown in the chosen
                    // icon font.
                    labelIcon.Text = ToIconString(icon);
                    SetValue(IconProperty, value);
                }

            }
        }

        /// <summary>
        /// True only for names that start with layered and whose first underscore sits right after
        /// it, at index 7, such as layered_Cloud_3. Names like fa_layered or layeredX_1 return
        /// false.
        /// </summary>
        private static bool IsIconLayered(string iconName)
        {
            if(iconName.Contains("layered") && iconName.IndexOf("layered") == 0 && iconName.IndexOf("_") == 7)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the string that EnumsHelper.GetDescription gives for the value.
        /// </summary>
        public static string ToIconString(IconSet ic)
        {
            return EnumsHelper.GetDescription(ic).ToString();
        }

        internal static string ToIconString(LayeredIcons ic)
        {
            return EnumsHelper.GetDescription(ic).ToString();
        }

        /// <summary>
        /// enable bindable Command for Xamarin.Forms.Icon
        /// </summary>
        public static readonly BindableProperty CommandProperty =
    BindableProperty.Create("Command", typeof(ICommand), typeof(talrarelIcon), null, BindingMode.OneWay, null, null);

        /// <summary>
        /// Executed from the tap handler after the animation, with a null parameter.
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        #endregion

        #endregion

        #region events
        /// <summary>
        /// Raised after a tap, once Command has run, and on a badge click; the sender is this
        /// control.
        /// </summary>
        public event EventHandler IconClicked;
        #endregion

        #region Layered Icons

        /// <summary>
        /// Moves gridLayer out of layoutMain and into the inner frame, since a view can have only
        /// one parent, then rebuilds Layers from the icon name.
        /// </summary>
        void RenderLayeredIcon()
        {
            frameIcon.Content = null;
            layoutMain.Children.Remove(gridLayer);
            frameIcon.Content = gridLayer;
            string iconString = icon.ToString();
            // For layered_Cloud_3 the last underscore is at 13, which gives 3 layers and the
            // primary name Substring(8, 5) = Cloud. A non-numeric suffix makes Convert.ToInt32
            // throw before any layer is built.
            int last_index = iconString.LastIndexOf("_");

            //is layered icon
            iNumberOfLayers = Convert.ToInt32(iconString.Substring(last_index + 1));
            sPrimaryIconName = iconString.Substring(8, last_index - 8);
            // Old children and the layer list are cleared so a re-render starts empty. Each call
            // also adds one more Auto row definition.
            gridLayer.Children.Clear();
            Layers.Clear();
            gridLayer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            string[] colors = null;
            // Theme layer colours arrive as one comma-separated list, used by position for the
            // numbered layers.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (Theme.talrarelStyle.Icon.LayeredIcon.IconColors != null)
                {
                    if (!string.IsNullOrEmpty(Theme.talrarelStyle.Icon.LayeredIcon.IconColors))
                    {
                        colors = Theme.talrarelStyle.Icon.LayeredIcon.IconColors.Split(',');
                    }
                }
            }

            try
            {

                // The fill layer is optional. If looking up Name_Fill or building its label
                // throws, no fill layer is added and its position stays -1.
                LayeredIcons ic = Util.GetEnum<LayeredIcons>(sPrimaryIconName + "_Fill");
                
                talrarelLabel layer = iconLayerLabel(ToIconString(ic), FillColor);
                Layers.Add(layer);
                iFilledLayerPosition = Layers.Count - 1;

                // Every layer spans columns 0-1 and rows 0-1 of the same grid, so all layers stack
                // in one spot and later additions draw on top.
                gridLayer.Children.Add(layer, 0, 2, 0, 2);
            }
            catch
            {
                iFilledLayerPosition = -1;
                //fill Hex layer not defined
            }

            // Numbered layers are not wrapped in try, so an exception for any Name_j value
            // propagates out of the render.
            for (int j = 1; j <= iNumberOfLayers; j++)
            {
                LayeredIcons ic = Util.GetEnum<LayeredIcons>(sPrimaryIconName + "_" + j.ToString());
                Color iColor = IconColor;
                if (talrarelConfigurations.ApplyTheme)
                {
                    // Theme colours are used by index, and when there are fewer colours than
                    // layers the last one repeats: two colours and three layers give layer 3 the
                    // second colour. Without theme colours, every numbered layer takes IconColor.
                    if (colors != null && colors.Length > 0)
                    {
                        if (colors.Length >= j)
                        {
                            iColor = Theme.GetColor(colors[j - 1]);
                        }
                        else
                        {
                            iColor = Theme.GetColor(colors[colors.Length - 1]);
                        }
                    }
                }
                talrarelLabel layer = iconLayerLabel(ToIconString(ic), iColor);
                Layers.Add(layer);
                gridLayer.Children.Add(layer, 0, 2, 0, 2);
            }

            // Border and shadow layers follow the same optional pattern as the fill and are placed
            // after the numbered layers.
            try
            {
                LayeredIcons ic = Util.GetEnum<LayeredIcons>(sPrimaryIconName + "_Border");

                talrarelLabel layer = iconLayerLabel(ToIconString(ic), BorderLayerColor);
                Layers.Add(layer);
                iBorderLayerPosition = Layers.Count - 1;

                gridLayer.Children.Add(layer, 0, 2, 0, 2);
            }
            catch
            {
                iBorderLayerPosition = -1;
            }

            try
            {
                LayeredIcons ic = Util.GetEnum<LayeredIcons>(sPrimaryIconName + "_Shadow");

                talrarelLabel layer = iconLayerLabel(ToIconString(ic), this.ShadowLayerColor);
                Layers.Add(layer);
                iShadowLayerPosition = Layers.Count - 1;

                gridLayer.Children.Add(layer, 0, 2, 0, 2);
            }
            catch
            {
                iShadowLayerPosition = -1;
            }

            try
            {
                // The dot layer is looked up as Dot_1 for every icon, not from the primary name.
                LayeredIcons ic = Util.GetEnum<LayeredIcons>("Dot_1");

                talrarelLabel layer = iconLayerLabel(ToIconString(ic), this.DotColor);
                Layers.Add(layer);
                iDotLayerPosition = Layers.Count - 1;

                gridLayer.Children.Add(layer, 0, 2, 0, 2);
            }
            catch
            {
                iDotLayerPosition = -1;
            }
        }

        /// <summary>
        /// Builds one input-transparent, centred layer label at the current IconSize in the
        /// LayeredIcons font (the family name on iOS, the file name elsewhere). Later size and
        /// colour changes reach it through Layers.
        /// </summary>
        talrarelLabel iconLayerLabel(string iconText, Color iconColor)
        {
            return new talrarelLabel()
            {
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = this.IconSize,
                TextColor = iconColor,
                Text = iconText,
                FontFamily = Device.RuntimePlatform == Device.iOS ? "LayeredIcons" : "LayeredIcons.ttf"
            };
        }
        #endregion
    }
}
