/*
 * Builds a card from three vertically stacked frames: a primary content area, an action row that
 * holds caller-added buttons or icon tiles followed by an expand toggle, and a secondary area that
 * starts hidden. Tapping the toggle calls ToggleExpand, which shows or hides the secondary area
 * and animates the card's HeightRequest between two heights. InitAnimate recomputes those heights
 * whenever any of the three frames changes size. The card's own padding stays zero; the public
 * Padding value is stored and split across the inner stacks and frames, and is re-applied after
 * each toggle and size change. Style strings from talrarelStyle are applied in the constructor,
 * and again for each action item as it is added.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelCardView : talrarelFrame
    {
        #region Bindable Properties
        /// <summary>
        /// Bindable backing store for Tag, defaulting to an empty string; nothing in this class
        /// reads it, so it only carries what a caller attaches.
        /// </summary>
        public static readonly BindableProperty TagProperty = BindableProperty.Create("Tag", typeof(string), typeof(talrarelCardView), "");
        #endregion


        #region Private/public Members
        /// <summary>
        /// With shadow, padding and elevation zeroed, the inner frames add no depth of their own;
        /// they carry background colour and, through the Padding property, insets.
        /// </summary>
        internal talrarelFrame primaryFrame = new talrarelFrame()
        {
            HasShadow = false,
            Padding = 0,
            Elevation = 0f
        };
        internal talrarelFrame actionFrame = new talrarelFrame()
        {
            HasShadow = false,
            Padding = 0,
            Elevation = 0f
        };
        /// <summary>
        /// Starts hidden, so a new card is collapsed; ToggleExpand flips this visibility.
        /// </summary>
        internal talrarelFrame secondaryFrame = new talrarelFrame()
        {
            HasShadow = false,
            Padding = 0,
            IsVisible = false,
            Elevation = 0f
        };
        /// <summary>
        /// Receives items from AddActionAreaItem and stays hidden until the first item is added.
        /// </summary>
        private talrarelToolbar ActionBar = new talrarelToolbar()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.Transparent,
            IsVisible = false
        };
        private talrarelStackLayout stkContent = new talrarelStackLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        private talrarelStackLayout stkPrimaryContent = new talrarelStackLayout();
        private talrarelStackLayout stkSecondaryContent = new talrarelStackLayout();
        /// <summary>
        /// Horizontal row holding ActionBar and then expandToggle, so the toggle comes after any
        /// action items; zero spacing keeps them flush.
        /// </summary>
        private talrarelStackLayout ActionArea = new talrarelStackLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Orientation = StackOrientation.Horizontal,
            Spacing = 0
        };
        /// <summary>
        /// Backing value for the hidden Padding property; it starts as a zero Thickness and is
        /// re-applied after every toggle and size change.
        /// </summary>
        private Thickness newPadding;
        private bool isExpanded;
        /// <summary>
        /// Recorded by InitAnimate and used by ToggleExpand as animation endpoints; both stay at
        /// their default 0 until the first size change, which ToggleExpand treats as not yet
        /// measured.
        /// </summary>
        internal double CollapsedHeight;
        internal double ExpandedHeight;
        /// <summary>
        /// The views last passed to PrimaryContent and SecondaryContent, returned by their getters
        /// instead of the wrapping stacks.
        /// </summary>
        private View pc, sc;
        /// <summary>
        /// Passes straight through to the toggle tile's label; ApplyTheme fills it from the style
        /// only while it is still blank.
        /// </summary>
        public string ExpandToggleText
        {
            get
            {
                return expandToggle.Text;
            }
            set
            {
                expandToggle.Text = value;
            }
        }
        /// <summary>
        /// Setter-only; pushes one colour to the card and to every inner stack and frame, replacing
        /// any area colours that were set before it.
        /// </summary>
        public Color BackgroundColor
        {
            set
            {
                base.BackgroundColor = value;
                stkPrimaryContent.BackgroundColor = value;
                primaryFrame.BackgroundColor = value;
                stkSecondaryContent.BackgroundColor = value;
                secondaryFrame.BackgroundColor = value;
                ActionArea.BackgroundColor = value;
                actionFrame.BackgroundColor = value;
            }
        }
        /// <summary>
        /// Colours the primary stack and its hosting frame together; the getter reads back the
        /// stack's colour.
        /// </summary>
        public Color PrimaryAreaBackgroundColor
        {
            get
            {
                return stkPrimaryContent.BackgroundColor;
            }
            set
            {
                stkPrimaryContent.BackgroundColor = value;
                primaryFrame.BackgroundColor = value;
            }
        }
        /// <summary>
        /// Same pairing for the secondary stack and frame, which only show while the card is
        /// expanded.
        /// </summary>
        public Color SecondaryAreaBackgroundColor
        {
            get
            {
                return stkSecondaryContent.BackgroundColor;
            }
            set
            {
                stkSecondaryContent.BackgroundColor = value;
                secondaryFrame.BackgroundColor = value;
            }
        }
        /// <summary>
        /// Same pairing for the action row and its frame.
        /// </summary>
        public Color ActionAreaBackgroundColor
        {
            get
            {
                return ActionArea.BackgroundColor;
            }
            set
            {
                ActionArea.BackgroundColor = value;
                actionFrame.BackgroundColor = value;
            }
        }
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
        /// <summary>
        /// Raised by tap recognizers on the inner stacks, which forward the recognizer's sender and
        /// event args unchanged; taps in the action row raise neither event.
        /// </summary>
        public event EventHandler PrimaryAreaClicked;
        public event EventHandler SecondaryAreaClicked;
        /// <summary>
        /// Stored on the outer stack that holds all three areas, not on the card frame itself.
        /// </summary>
        public string AccessibilityID
        {
            get
            {
                return stkContent.AccessibilityID;
            }
            set
            {
                stkContent.AccessibilityID = value;
            }
        }
        /// <summary>
        /// Shown on the toggle while collapsed and while expanded; ApplyTheme overwrites both with
        /// the style's values or these same defaults, and ToggleExpand reads them at each toggle.
        /// </summary>
        public IconSet ExpandIcon { get; set; } = IconSet.md_Keyboard_Arrow_Down;
        public IconSet CollapseIcon { get; set; } = IconSet.md_Keyboard_Arrow_Up;
        /// <summary>
        /// Public so callers can restyle it directly; its label is placed to the left of the icon.
        /// </summary>
        public talrarelIconTile expandToggle = new talrarelIconTile()
        {
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            TextPosition = talrarelIconTile.TextPositions.OutsideLeftOfIcon,
            HasShadow = false
        };
        #endregion


        #region Constructor and Initializiers
        public talrarelCardView()
        {
            // The outer frame contributes no inset; the public Padding property spreads the
            // requested inset over the inner areas.
            base.Padding = 0;

            // Each tap on the toggle flips the expanded state through ToggleExpand.
            expandToggle.TileClicked += delegate { ToggleExpand(); };
            ActionArea.Children.Add(ActionBar);
            ActionArea.Children.Add(expandToggle);

            primaryFrame.Content = stkPrimaryContent;
            actionFrame.Content = ActionArea;
            secondaryFrame.Content = stkSecondaryContent;
            // Whenever any of the three areas resizes, InitAnimate recomputes the collapsed and
            // expanded heights and moves the card's height to the one matching its current state.
            secondaryFrame.SizeChanged += delegate { InitAnimate(); };
            primaryFrame.SizeChanged += delegate { InitAnimate(); };
            actionFrame.SizeChanged += delegate { InitAnimate(); };
            // Clipping the secondary frame and the card cuts off content that lies past the
            // animated HeightRequest, so it doesn't draw below the card while the height grows or
            // shrinks.
            secondaryFrame.IsClippedToBounds = true;
            this.IsClippedToBounds = true;

            stkContent.Children.Add(primaryFrame);
            stkContent.Children.Add(actionFrame);
            stkContent.Children.Add(secondaryFrame);

            // Assigned before ApplyTheme runs, so a themed ExpandIcon first appears on the toggle
            // when ToggleExpand collapses the card.
            expandToggle.TileIcon = ExpandIcon;

            // Recognizers sit on the inner stacks, so a tap anywhere inside a stack, including its
            // padding, raises the matching event.
            TapGestureRecognizer tapPrimaryArea = new TapGestureRecognizer();
            tapPrimaryArea.Tapped += (o, e) =>
            {
                PrimaryAreaClicked?.Invoke(o, e);
            };
            stkPrimaryContent.GestureRecognizers.Add(tapPrimaryArea);

            TapGestureRecognizer tapSecondaryArea = new TapGestureRecognizer();
            tapSecondaryArea.Tapped += (o, e) =>
            {
                SecondaryAreaClicked?.Invoke(o, e);
            };
            stkSecondaryContent.GestureRecognizers.Add(tapSecondaryArea);

            // Elevation is assigned after the theme, so it comes from
            // talrarelConfigurations.DefaultElevation.
            ApplyTheme();

            Content = stkContent;
            Elevation = talrarelConfigurations.DefaultElevation;
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Each style entry is applied only when its string is non-blank; otherwise the current
        /// value stays. Numeric entries go through double.Parse or float.Parse with the current
        /// culture, which throw FormatException on text that isn't a number.
        /// </summary>
        private void ApplyTheme()
        {
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.Spacing))
                {
                    stkContent.Spacing = double.Parse(talrarelStyle.CardView.DefaultValues.Spacing);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.BackgroundColor))
                {
                    ActionAreaBackgroundColor = Theme.GetColor(talrarelStyle.CardView.ActionArea.BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Padding))
                {
                    ActionBar.Padding = Util.GetThickness(talrarelStyle.CardView.ActionArea.Padding);
                }
                // The style text is a fallback, used only when the toggle has no text yet.
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.Text) && string.IsNullOrWhiteSpace(expandToggle.Text))
                {
                    expandToggle.Text = talrarelStyle.CardView.ExpandToggle.Text;
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.TextColor))
                {
                    expandToggle.TextColor = Theme.GetColor(talrarelStyle.CardView.ExpandToggle.TextColor);
                }
                // Unlike the other entries, the icons fall back to the arrow defaults when the
                // style value is blank.
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.ExpandIcon))
                {
                    ExpandIcon = Util.GetEnum<IconSet>(talrarelStyle.CardView.ExpandToggle.ExpandIcon);
                }
                else
                {
                    ExpandIcon = IconSet.md_Keyboard_Arrow_Down;
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.CollapseIcon))
                {
                    CollapseIcon = Util.GetEnum<IconSet>(talrarelStyle.CardView.ExpandToggle.CollapseIcon);
                }
                else
                {
                    CollapseIcon = IconSet.md_Keyboard_Arrow_Up;
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.Size))
                {
                    // Text size follows icon size, so a Size of 20 sets both the glyph and the
                    // label to 20.
                    expandToggle.IconSize = double.Parse(talrarelStyle.CardView.ExpandToggle.Size);
                    expandToggle.TextSize = expandToggle.IconSize;
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.Color))
                {
                    expandToggle.IconColor = Theme.GetColor(talrarelStyle.CardView.ExpandToggle.Color);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.Shape))
                {
                    expandToggle.TileShape = Util.GetShape(talrarelStyle.CardView.ExpandToggle.Shape);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.BackgroundColor))
                {
                    expandToggle.BackgroundColor = Theme.GetColor(talrarelStyle.CardView.ExpandToggle.BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ExpandToggle.Dimensions))
                {
                    expandToggle.SetDimensions(double.Parse(talrarelStyle.CardView.ExpandToggle.Dimensions));
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.PrimaryAreaBackgroundColor))
                {
                    PrimaryAreaBackgroundColor = Theme.GetColor(talrarelStyle.CardView.DefaultValues.PrimaryAreaBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.SecondaryAreaBackgroundColor))
                {
                    SecondaryAreaBackgroundColor = Theme.GetColor(talrarelStyle.CardView.DefaultValues.SecondaryAreaBackgroundColor);
                }
                // Runs after the area colours, so a non-blank card colour overwrites the primary,
                // secondary and action colours applied just above.
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.BackgroundColor))
                {
                    BackgroundColor = Theme.GetColor(talrarelStyle.CardView.DefaultValues.BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.CornerRadius))
                {
                    CornerRadius = float.Parse(talrarelStyle.CardView.DefaultValues.CornerRadius);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.Padding))
                {
                    // Routes through the hidden Padding property, which splits the inset across
                    // the inner areas; the action row is still visible by default at this point,
                    // so the primary stack keeps its bottom inset.
                    Padding = Util.GetThickness(talrarelStyle.CardView.DefaultValues.Padding);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.BorderThickness))
                {
                    BorderThickness = float.Parse(talrarelStyle.CardView.DefaultValues.BorderThickness);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.BorderColor))
                {
                    BorderColor = Theme.GetColor(talrarelStyle.CardView.DefaultValues.BorderColor);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.Shadow))
                {
                    // YES or TRUE in any letter case enables the shadow; any other non-blank value
                    // disables it.
                    if (talrarelStyle.CardView.DefaultValues.Shadow.ToUpper() == "YES" || talrarelStyle.CardView.DefaultValues.Shadow.ToUpper() == "TRUE")
                    {
                        this.HasShadow = true;
                    }
                    else
                    {
                        this.HasShadow = false;
                    }
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.DefaultValues.ShadowColor))
                {
                    ShadowColor = Theme.GetColor(talrarelStyle.CardView.DefaultValues.ShadowColor);
                }
            }
        }
        #endregion


        #region Public Methods and Properties
        /// <summary>
        /// Redeclared over the base radius but only delegates to it; the CornerRadius =
        /// CornerRadius lines elsewhere re-run the base setter with the current value.
        /// </summary>
        public new float CornerRadius
        {
            get
            {
                return base.CornerRadius;
            }
            set
            {
                base.CornerRadius = value;
            }
        }
        /// <summary>
        /// Splits the inset over the inner pieces. Example with 16 on every side and the action row
        /// visible: primary stack 16,16,16,16; action row 16,16,16,0. When collapsed the action
        /// frame has a bottom of 16. When expanded it drops to 0, and the secondary stack gets
        /// 16,0,16,0 while the secondary frame's bottom 16 closes the card.
        /// </summary>
        public new Thickness Padding
        {
            get
            {
                return newPadding;
            }
            set
            {
                newPadding = value;

                // The primary stack gets a bottom inset only while the action row is visible;
                // because visibility is read at assignment time, the value refreshes when
                // ToggleExpand or InitAnimate re-apply Padding.
                primaryFrame.Padding = new Thickness(0, 0, 0, 0);
                //Also set stkPrimaryContent padding
                stkPrimaryContent.Padding = new Thickness(newPadding.Left, newPadding.Top, newPadding.Right, ActionArea.IsVisible ? newPadding.Bottom : 0);
                stkSecondaryContent.Padding = new Thickness(newPadding.Left, 0, newPadding.Right, 0);
                secondaryFrame.Padding = new Thickness(0, 0, 0, newPadding.Bottom);
                ActionArea.Padding = new Thickness(newPadding.Left, newPadding.Top, newPadding.Right, 0);
                //If expanded, change bottom padding
                if (IsExpanded)
                {
                    // Expanded: the secondary frame's bottom inset closes the card, so the action
                    // frame drops its own to avoid a double gap.
                    actionFrame.Padding = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    // Collapsed: the secondary frame is hidden, so the action frame supplies the
                    // card's bottom inset.
                    actionFrame.Padding = new Thickness(0, 0, 0, newPadding.Bottom);
                }
            }
        }
        /// <summary>
        /// Read-only; only ToggleExpand changes the state.
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
        }
        /// <summary>
        /// State, icon and secondary visibility change before any animation starts, so IsExpanded
        /// already reports the target state while HeightRequest is still moving. An animation runs
        /// for 250 ms at 16 ms per frame, for example from 168 to 368 when expanding.
        /// </summary>
        public void ToggleExpand()
        {
            Action<double> invoke = new Action<double>((input) =>
            {
                // Each animation frame writes the current interpolated height to the base
                // HeightRequest.
                base.HeightRequest = input;
            });
            //If there's no height calculation, just bypass any potential weird behaviour (eg. throwing the space out of proportion)
            if (CollapsedHeight == 0 || ExpandedHeight == 0)
            {
                // Before InitAnimate has stored non-zero heights, the card is put into the
                // expanded state without animating, whatever its current state.
                secondaryFrame.IsVisible = true;
                expandToggle.TileIcon = CollapseIcon;
                isExpanded = true;
            }
            else//Otherwise, animate the expand and collapse
            {
                if (!isExpanded)
                {
                    secondaryFrame.IsVisible = true;
                    expandToggle.TileIcon = CollapseIcon;
                    isExpanded = true;
                    // Grows from the collapsed to the expanded height after the secondary area has
                    // been made visible.
                    this.Animate("expand", invoke, CollapsedHeight, ExpandedHeight, 16, 250);
                }
                else
                {
                    // On collapse the secondary area hides at once, and then the height animates
                    // down from ExpandedHeight to CollapsedHeight.
                    expandToggle.TileIcon = ExpandIcon;
                    isExpanded = false;
                    secondaryFrame.IsVisible = false;
                    this.Animate("collapse", invoke, ExpandedHeight, CollapsedHeight, 16, 250);
                }
            }
            //After toggling animation, re-set styling and padding
            Padding = newPadding;
            // Padding was re-applied just above so the action frame's bottom inset follows the new
            // isExpanded; the radius is then re-assigned after the layout change.
            CornerRadius = CornerRadius;
        }
        /// <summary>
        /// Each set clears the primary stack and adds only the given view, so a second assignment
        /// replaces the first.
        /// </summary>
        public View PrimaryContent
        {
            set
            {
                pc = value;
                stkPrimaryContent.Children.Clear();
                stkPrimaryContent.Children.Add(pc);
                primaryFrame.Content = stkPrimaryContent;
            }
            get
            {
                return pc;
            }
        }
        /// <summary>
        /// Same single-view replacement for the hidden-until-expanded secondary stack.
        /// </summary>
        public View SecondaryContent
        {
            set
            {
                sc = value;
                stkSecondaryContent.Children.Clear();
                stkSecondaryContent.Children.Add(sc);
                secondaryFrame.Content = stkSecondaryContent;
            }
            get
            {
                return sc;
            }
        }
        /// <summary>
        /// Runs on every SizeChanged of the three frames. The action frame's height counts only
        /// while it is visible. Example: primary 120, action 48 and secondary 200 give
        /// ExpandedHeight 368 and CollapsedHeight 168. It then animates from the card's current
        /// height to the one matching isExpanded over 100 ms.
        /// </summary>
        void InitAnimate()
        {
            ExpandedHeight = primaryFrame.Height + (actionFrame.IsVisible ? actionFrame.Height : 0) + secondaryFrame.Height;
            CollapsedHeight = primaryFrame.Height + (actionFrame.IsVisible ? actionFrame.Height : 0);
            Action<double> invoke = new Action<double>((input) =>
            {
                base.HeightRequest = input;
            });
            if (isExpanded)
            {
                this.Animate("expand", invoke, base.Height, ExpandedHeight, 16, 100);
            }
            else if (ExpandedHeight > 0)
            {
                // Reached only when ExpandedHeight is positive, so nothing animates while the
                // summed heights are zero or negative, as before the frames have been measured.
                this.Animate("collapse", invoke, base.Height, CollapsedHeight, 16, 100);
            }
            //After toggling animation, re-set styling and padding
            Padding = newPadding;
            // Same padding and radius refresh as in ToggleExpand, picking up any action row
            // visibility change made since Padding was last set.
            CornerRadius = CornerRadius;

        }
        /// <summary>
        /// Shows the row and bar, appends the button and zeroes its margin; theme colours and text
        /// size apply only to non-primary buttons, so primary buttons keep their own styling.
        /// </summary>
        public void AddActionAreaItem(talrarelButton actionAreaItem)
        {
            ActionArea.IsVisible = true;
            ActionBar.IsVisible = true;
            ActionBar.Children.Add(actionAreaItem);
            actionAreaItem.Margin = 0;
            if (talrarelConfigurations.ApplyTheme && !actionAreaItem.IsPrimary)
            {
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Button.BackgroundColor))
                {
                    actionAreaItem.BackgroundColor = Theme.GetColor(talrarelStyle.CardView.ActionArea.Button.BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Button.TextColor))
                {
                    actionAreaItem.TextColor = Theme.GetColor(talrarelStyle.CardView.ActionArea.Button.TextColor);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Button.TextSize))
                {
                    actionAreaItem.FontSize = double.Parse(talrarelStyle.CardView.ActionArea.Button.TextSize);
                }
            }
            // Re-runs the base radius setter once the row has become visible; the icon-tile
            // overload doesn't do this.
            CornerRadius = CornerRadius;
        }
        /// <summary>
        /// Icon tiles lose shadow and elevation before being added; when themed, TextSize and
        /// IconSize are both parsed from the same Size entry.
        /// </summary>
        public void AddActionAreaItem(talrarelIconTile actionAreaItem)
        {
            ActionArea.IsVisible = true;
            actionAreaItem.HasShadow = false;
            actionAreaItem.Elevation = 0f;
            ActionBar.IsVisible = true;
            ActionBar.Children.Add(actionAreaItem);
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Icon.TextColor))
                {
                    actionAreaItem.TextColor = Theme.GetColor(talrarelStyle.CardView.ActionArea.Icon.TextColor);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Icon.Size))
                {
                    actionAreaItem.IconSize = double.Parse(talrarelStyle.CardView.ActionArea.Icon.Size);
                    actionAreaItem.TextSize = double.Parse(talrarelStyle.CardView.ActionArea.Icon.Size);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Icon.Shape))
                {
                    actionAreaItem.TileShape = Util.GetShape(talrarelStyle.CardView.ActionArea.Icon.Shape);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Icon.BackgroundColor))
                {
                    actionAreaItem.BackgroundColor = Theme.GetColor(talrarelStyle.CardView.ActionArea.Icon.BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Icon.Dimensions))
                {
                    actionAreaItem.SetDimensions(double.Parse(talrarelStyle.CardView.ActionArea.Icon.Dimensions));
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.CardView.ActionArea.Icon.Color))
                {
                    actionAreaItem.IconColor = Theme.GetColor(talrarelStyle.CardView.ActionArea.Icon.Color);
                }
            }
        }
        /// <summary>
        /// Reports visible only when both the row and the toggle are shown. Setting true forces the
        /// row visible. Setting false hides the toggle and hides the row only when no action items
        /// were added, so with one button added the row stays visible.
        /// </summary>
        public bool IsExpandToggleVisible
        {
            get
            {
                return ActionArea.IsVisible && expandToggle.IsVisible;
            }
            set
            {
                if (value)
                {
                    ActionArea.IsVisible = true;
                    expandToggle.IsVisible = true;
                }
                else
                {
                    expandToggle.IsVisible = false;
                    //Auto-hide the action area if it has no children
                    if (ActionBar.Children.Count == 0)
                    {
                        ActionArea.IsVisible = false;
                    }
                }
            }
        }
        #endregion
    }
}
