/*
 * Draws a BoxView as a line. The colour and thickness are kept in fields and copied onto
 * BoxView.Color and onto WidthRequest or HeightRequest. When theming is on, the theme's divider
 * colour becomes the starting colour.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Box view drawn as a line: horizontal for Line, BOTTOM_ONLY and HorizontalDivider, vertical
    /// for VerticalDivider. BorderThickness is the line's thickness and BorderColor its colour.
    /// </summary>
    public class talrarelBoxView : BoxView
    {
        public enum DisplayTypes
        {
            Line,
            BOTTOM_ONLY,
            HorizontalDivider,
            VerticalDivider
        }

        #region Variables
        /// <summary>
        /// The field starts at Line, the enum's first value, until DisplayType is set.
        /// </summary>
        private DisplayTypes displayType;
        /// <summary>
        /// The constructor does not apply this default. The request size is set only once
        /// DisplayType or BorderThickness is assigned.
        /// </summary>
        private double borderThickness = 1;
        private Color borderColor;
        #endregion

        #region Constructor
        public talrarelBoxView() : base()
        {
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Variables.Colors.Divider))
                {
                    borderColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Divider);
                }
            }
        }
        #endregion

        #region Public Properties
        public DisplayTypes DisplayType
        {
            get
            {
                return displayType;
            }
            set
            {
                displayType = value;
                // The constructor only stores the theme colour in the field. It first reaches the
                // BoxView here or in the BorderColor setter.
                Color = borderColor;
                ApplyThickness();
            }
        }

        public Color BorderColor
        {
            get
            {
                return borderColor;
            }
            set
            {
                borderColor = value;
                Color = borderColor;
            }
        }

        public double BorderThickness
        {
            get
            {
                return borderThickness;
            }
            set
            {
                borderThickness = value;
                ApplyThickness();
            }
        }
        #endregion

        #region Private Functions
        private void ApplyThickness()
        {
            // Only VerticalDivider uses the thickness as a width. For example, thickness 2 on a
            // HorizontalDivider gives HeightRequest 2.
            if (displayType == DisplayTypes.VerticalDivider)
            {
                WidthRequest = borderThickness;
            }
            else
            {
                HeightRequest = borderThickness;
            }
        }
        #endregion
    }
}
