using System;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Button styled from the theme: the default button values, or the primary ones when
    /// IsPrimary is set.
    /// </summary>
    public class talrarelButton : Button
    {
        #region Variables
        private bool isPrimary;
        #endregion

        #region Constructor
        public talrarelButton() : base()
        {
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Button.DefaultValues.Margin))
                {
                    Margin = Util.GetThickness(Theme.talrarelStyle.Button.DefaultValues.Margin);
                }
            }
            IsPrimary = false;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the accessibility label/hint reader text
        /// </summary>
        public string AccessibilityID { get; set; }

        /// <summary>
        /// Applies the primary button colours and size from the theme, or the default button
        /// colours when false; blank theme values leave the button's current value.
        /// </summary>
        public bool IsPrimary
        {
            get
            {
                return isPrimary;
            }
            set
            {
                isPrimary = value;

                if (talrarelConfigurations.ApplyTheme)
                {
                    if (isPrimary)
                    {
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Button.Primary.BackgroundColor))
                        {
                            BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor);
                        }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Button.Primary.TextColor))
                        {
                            TextColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor);
                        }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Button.Primary.FontSize))
                        {
                            FontSize = double.Parse(Theme.talrarelStyle.Button.Primary.FontSize);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Button.DefaultValues.BackgroundColor))
                        {
                            BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Button.DefaultValues.BackgroundColor);
                        }
                        if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Button.DefaultValues.TextColor))
                        {
                            TextColor = Theme.GetColor(Theme.talrarelStyle.Button.DefaultValues.TextColor);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
