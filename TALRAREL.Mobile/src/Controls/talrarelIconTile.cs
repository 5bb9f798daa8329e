/*
 * Builds the tile from a talrarelIcon and a talrarelLabel held in one StackLayout, which becomes
 * the frame's Content; most tile properties pass straight through to one of the two. A tap on the
 * icon (its IconClicked) or on the caption re-raises TileClicked with the tile as sender.
 * TextPosition owns the layout: each set empties the stack, re-adds the two children in the chosen
 * order and orientation, and works out again whether the caption shows. The constructor must build
 * the icon, label and stack before it applies theme values, because the IconSize and TextSize
 * setters write through to those views.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// An icon with a caption beside or below it; tapping either raises TileClicked. The tile's
    /// BackgroundColor is the icon's background, since the caption sits outside the icon.
    /// </summary>
    public class talrarelIconTile : talrarelFrame
    {
        public enum TextPositions
        {
            /// <summary>
            /// DoNotShow keeps the caption in the stack but makes it invisible, so the stack is
            /// still laid out as a vertical column.
            /// </summary>
            DoNotShow,
            OutsideBelowIcon,
            OutsideLeftOfIcon
        }

        #region Variables
        private StackLayout layoutTile;
        private talrarelIcon iconTile;
        private talrarelLabel labelText;
        private TextPositions textPosition;
        #endregion

        #region Events
        public event EventHandler TileClicked;
        #endregion

        #region Constructor
        public talrarelIconTile() : base()
        {
            iconTile = new talrarelIcon("FontAwesome.otf")
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The sender is swapped for the tile, so handlers can read Tag or other tile
            // properties from it; the event args pass through unchanged.
            iconTile.IconClicked += (o, e) =>
            {
                TileClicked?.Invoke(this, e);
            };

            labelText = new talrarelLabel()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The label has no click event of its own, so a tap recognizer gives the caption the
            // same TileClicked as the icon.
            TapGestureRecognizer textTapped = new TapGestureRecognizer();
            textTapped.Tapped += (o, e) =>
            {
                TileClicked?.Invoke(this, e);
            };
            labelText.GestureRecognizers.Add(textTapped);

            layoutTile = new StackLayout()
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Content is set here, but the stack stays empty until TextPosition is assigned at the
            // end of the constructor.
            Content = layoutTile;

            // Each theme value is used only when it is not blank; a blank value leaves the icon's
            // or label's own default. With the built-in sheet this gives padding "5", icon size
            // 24, caption size 12 and spacing 2.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.IconTile.DefaultValues.Padding))
                {
                    Padding = Util.GetThickness(Theme.talrarelStyle.IconTile.DefaultValues.Padding);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.IconTile.DefaultValues.IconSize))
                {
                    IconSize = double.Parse(Theme.talrarelStyle.IconTile.DefaultValues.IconSize);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.IconTile.DefaultValues.TextSize))
                {
                    TextSize = double.Parse(Theme.talrarelStyle.IconTile.DefaultValues.TextSize);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.IconTile.DefaultValues.Spacing))
                {
                    // Spacing is set on the stack itself, so it is the gap between icon and
                    // caption in either orientation.
                    layoutTile.Spacing = double.Parse(Theme.talrarelStyle.IconTile.DefaultValues.Spacing);
                }
            }

            // Assigning the property rather than the field is what first puts the icon and caption
            // into the stack. Without it the tile stays empty, because the field's starting value
            // is the enum's zero value.
            TextPosition = TextPositions.OutsideBelowIcon;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// This hides the base property instead of overriding it. The icon and caption are disabled
        /// only when the tile is typed as talrarelIconTile; through a View reference, only the
        /// frame changes.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }
            set
            {
                base.IsEnabled = value;
                iconTile.IsEnabled = value;
                labelText.IsEnabled = value;
            }
        }

        public IconSet TileIcon
        {
            get { return iconTile.Icon; }
            set { iconTile.Icon = value; }
        }

        public Shapes TileShape
        {
            get { return iconTile.IconShape; }
            set { iconTile.IconShape = value; }
        }

        /// <summary>
        /// This also hides the frame's property. A set through a talrarelIconTile reference colours
        /// the icon's background, while a base-typed reference or a style still sets the frame's
        /// own background.
        /// </summary>
        public Color BackgroundColor
        {
            get { return iconTile.IconBackgroundColor; }
            set { iconTile.IconBackgroundColor = value; }
        }

        public Color IconColor
        {
            get { return iconTile.IconColor; }
            set { iconTile.IconColor = value; }
        }

        public double IconSize
        {
            get { return iconTile.IconSize; }
            set { iconTile.IconSize = value; }
        }

        public Color IconBorderColor
        {
            get { return iconTile.BorderColor; }
            set { iconTile.BorderColor = value; }
        }

        /// <summary>
        /// The value is narrowed to float for the icon, so digits beyond float precision are
        /// dropped; for example, 1.0000000001 becomes 1.
        /// </summary>
        public double IconBorderThickness
        {
            get { return iconTile.BorderThickness; }
            set { iconTile.BorderThickness = (float)value; }
        }

        public string Text
        {
            get { return labelText.Text; }
            set
            {
                labelText.Text = value;
                // The caption shows only when it has text and the position allows it. An empty or
                // null caption is hidden, so it takes no space beside or under the icon.
                labelText.IsVisible = textPosition != TextPositions.DoNotShow && !string.IsNullOrEmpty(value);
            }
        }

        public Color TextColor
        {
            get { return labelText.TextColor; }
            set { labelText.TextColor = value; }
        }

        public double TextSize
        {
            get { return labelText.FontSize; }
            set { labelText.FontSize = value; }
        }

        public FontAttributes TextFontAttributes
        {
            get { return labelText.FontAttributes; }
            set { labelText.FontAttributes = value; }
        }

        /// <summary>
        /// DoNotShow hides the caption, OutsideBelowIcon puts it under the icon and
        /// OutsideLeftOfIcon before it on the same row.
        /// </summary>
        public TextPositions TextPosition
        {
            get
            {
                return textPosition;
            }
            set
            {
                textPosition = value;

                // Clearing first lets this setter run any number of times: the same two views are
                // re-added each time, never duplicated.
                layoutTile.Children.Clear();
                // Putting the label first in a horizontal row places the caption to the left of
                // the icon. Every other value, DoNotShow included, uses icon-then-label in a
                // column.
                if (textPosition == TextPositions.OutsideLeftOfIcon)
                {
                    layoutTile.Orientation = StackOrientation.Horizontal;
                    layoutTile.Children.Add(labelText);
                    layoutTile.Children.Add(iconTile);
                }
                else
                {
                    layoutTile.Orientation = StackOrientation.Vertical;
                    layoutTile.Children.Add(iconTile);
                    layoutTile.Children.Add(labelText);
                }
                // Visibility is worked out again here because a position change can hide or reveal
                // a caption that already has text.
                labelText.IsVisible = textPosition != TextPositions.DoNotShow && !string.IsNullOrEmpty(labelText.Text);
            }
        }

        public string Tag { get; set; }

        public string AccessibilityID
        {
            get { return iconTile.AccessibilityID; }
            set { iconTile.AccessibilityID = value; }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Only the icon is sized; the frame's own size is left alone.
        /// </summary>
        public void SetDimensions(double dimensions)
        {
            iconTile.SetDimensions(dimensions);
        }
        #endregion
    }
}
