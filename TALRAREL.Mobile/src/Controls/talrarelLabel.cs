/*
 * Turns two enum settings into theme colours and sizes. Setting LabelType picks a text colour and
 * a font size from the style sheet; setting LabelDisplayType to Overdue replaces the colour with
 * the danger colour. Both setters apply values at the moment they run, so whichever runs later
 * decides TextColor: set LabelType first and LabelDisplayType after, or an overdue label loses its
 * danger colour. The constructor sets LabelType to Default, so when theming is on every new label
 * starts with the base text colour and the medium size.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Label that takes its font size and text colour from the theme according to its LabelType.
    /// </summary>
    public class talrarelLabel : Label
    {
        public enum LabelDisplayTypes
        {
            Default,
            Overdue
        }

        #region Variables
        private LabelTypes labelType;
        private LabelDisplayTypes labelDisplayType;
        #endregion

        #region Constructor
        public talrarelLabel() : base()
        {
            LabelType = LabelTypes.Default;
        }
        #endregion

        #region Binding Properties
        /// <summary>
        /// Stored as a bindable property with an empty default; the label itself never reads it.
        /// </summary>
        public static readonly BindableProperty AccessibilityIDProperty =
            BindableProperty.Create("AccessibilityID", typeof(string), typeof(talrarelLabel), "", BindingMode.OneWay);

        public string AccessibilityID
        {
            get
            {
                return (string)GetValue(AccessibilityIDProperty);
            }
            set
            {
                SetValue(AccessibilityIDProperty, value);
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Applies the theme's size and colour for the type; blank theme values leave the label's
        /// current value. BoldText and SmallBoldLabel also make the text bold.
        /// </summary>
        public LabelTypes LabelType
        {
            get
            {
                return labelType;
            }
            set
            {
                labelType = value;
                // Bold is only ever added, never removed. Switching from BoldText to another type
                // keeps the bold already on the label; for example, BoldText then Caption gives a
                // bold caption.
                FontAttributes = labelType == LabelTypes.BoldText || labelType == LabelTypes.SmallBoldLabel ? FontAttributes.Bold : FontAttributes;

                if (talrarelConfigurations.ApplyTheme)
                {
                    // The starting point is the base colour and the medium size, and the cases
                    // below replace only what they need. SectionTitle, Heading and LargeText
                    // therefore keep the base colour and only grow to Large, which is 18 on the
                    // built-in sheet.
                    string textColor = Theme.talrarelStyle.Variables.Colors.BaseText;
                    double fontSize = Theme.talrarelStyle.Variables.FontSizes.Medium;

                    switch (labelType)
                    {
                        case LabelTypes.Caption:
                            textColor = Theme.talrarelStyle.Text.Caption.TextColor;
                            fontSize = Theme.talrarelStyle.Variables.FontSizes.Small;
                            break;
                        case LabelTypes.PageTitle:
                            textColor = Theme.talrarelStyle.Variables.Colors.PrimaryText;
                            fontSize = Theme.talrarelStyle.Variables.FontSizes.Largex;
                            break;
                        case LabelTypes.PageSubTitle:
                            textColor = Theme.talrarelStyle.Variables.Colors.SecondaryText;
                            fontSize = Theme.talrarelStyle.Variables.FontSizes.Large;
                            break;
                        case LabelTypes.SectionTitle:
                        case LabelTypes.Heading:
                        case LabelTypes.LargeText:
                            fontSize = Theme.talrarelStyle.Variables.FontSizes.Large;
                            break;
                        case LabelTypes.SectionSubTitle:
                            textColor = Theme.talrarelStyle.Text.SectionSubTitle.TextColor;
                            // Here 0 means "not set": a blank SectionSubTitle size in the theme
                            // leaves fontSize at 0, the size check below skips it, and the label
                            // keeps its current size.
                            fontSize = 0;
                            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.SectionSubTitle.FontSize))
                            {
                                fontSize = double.Parse(Theme.talrarelStyle.Text.SectionSubTitle.FontSize);
                            }
                            break;
                        case LabelTypes.ItemSubTitle:
                            textColor = Theme.talrarelStyle.Variables.Colors.SecondaryText;
                            fontSize = Theme.talrarelStyle.Variables.FontSizes.Small;
                            break;
                        case LabelTypes.SmallText:
                        case LabelTypes.TinyText:
                        // Types with no case, Default and BoldText among them, leave the switch
                        // with the base colour and the medium size, which is 14 on the built-in
                        // sheet.
                        case LabelTypes.SmallBoldLabel:
                            fontSize = Theme.talrarelStyle.Variables.FontSizes.Small;
                            break;
                    }

                    // A blank colour in the theme is skipped, so the label keeps whatever colour
                    // it already had.
                    if (!string.IsNullOrWhiteSpace(textColor))
                    {
                        TextColor = Theme.GetColor(textColor);
                    }
                    if (fontSize > 0)
                    {
                        FontSize = fontSize;
                    }
                }
            }
        }

        /// <summary>
        /// Overdue shows the text in the theme's danger colour.
        /// </summary>
        public LabelDisplayTypes LabelDisplayType
        {
            get
            {
                return labelDisplayType;
            }
            set
            {
                labelDisplayType = value;

                // Only Overdue does anything here. Setting Default afterwards does not bring back
                // the earlier colour; that colour returns only when LabelType is set again.
                if (labelDisplayType == LabelDisplayTypes.Overdue && talrarelConfigurations.ApplyTheme)
                {
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Variables.Colors.Danger))
                    {
                        TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Danger);
                    }
                }
            }
        }
        #endregion
    }
}
