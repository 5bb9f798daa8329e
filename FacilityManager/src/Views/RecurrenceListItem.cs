/*
 * Shows one recurring maintenance template as a grid row with a separator, the template name under
 * a caption, a category icon and name, and a default-assignee line. Name, category and separator
 * visibility come from bindings, while the assignee text is computed in code each time the binding
 * context changes, because it depends on several template fields at once.
 */
using System;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using Theme = TALRAREL.Mobile.Utils.Theme;
using Locale = FacilityManager.LocalizationResources.Locale;

namespace FacilityManager.Views
{
    public class RecurrenceListItem : Grid
    {
        /// <summary>
        /// Maps a category name to a bundled image file for the category icon.
        /// </summary>
        class CategoryStringToIconConverter : IValueConverter
        {
            const string CAT_HVAC = "HVAC";
            const string CAT_ELECTRICAL = "Electrical";
            const string CAT_PLUMBING = "Plumbing";

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                var strVal = value as string;
                string toolIconPath;
                // Matches are exact and case-sensitive; null, "hvac" or any other unlisted
                // category falls through to the wrench image.
                if (strVal == CAT_HVAC)
                {
                    toolIconPath = "icon_hvac.png";
                }
                else if (strVal == CAT_PLUMBING)
                {
                    toolIconPath = "icon_plumbing.png";
                }
                else if (strVal == CAT_ELECTRICAL)
                {
                    toolIconPath = "icon_electrical.png";
                }
                else
                {
                    toolIconPath = "icon_wrench.png";
                }
                return toolIconPath;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Message name kept for subscribers.
        /// </summary>
        public const string WORK_LINK_CLICKED = "WORK_LINK_CLICKED";

        Image CategoryIcon;
        talrarelLabel CategoryLabel;
        talrarelStackLayout CategoryStack;
        talrarelLabel TemplateLabel;
        talrarelLabel AssigneeLabel;
        BoxView Separator;
        public RecurrenceListItem()
        {
            // Two equal columns; row 0 sizes to the separator and the two lower rows share the
            // remaining height equally.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star },

            };

            // Rows: separator, template and category side by side, then the assignee line.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Star },
            };
            ColumnSpacing = 16;
            Padding = 0;

            Separator = new BoxView()
            {
                HeightRequest = 1,
                BackgroundColor = Xamarin.Forms.Color.FromHex(Theme.talrarelStyle.Variables.Colors.DisabledText),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
            };

            CategoryIcon = new Image();
            CategoryLabel = new talrarelLabel()
            {
                LabelType = LabelTypes.Heading,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Xamarin.Forms.Color.Black,
            };

            CategoryStack = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                VerticalOptions = LayoutOptions.Start,
                Children =
                {
                    CategoryIcon,
                    CategoryLabel,
                },
            };

            TemplateLabel = new talrarelLabel()
            {
                LabelType = LabelTypes.Heading,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Xamarin.Forms.Color.Black,
                FontSize = 16
            };
            AssigneeLabel = new talrarelLabel()
            {
                LabelType = LabelTypes.SectionSubTitle,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Xamarin.Forms.Color.Black,
            };

            // Bindings use the default mode, so changes to Name, Category or ShowSeparator raised
            // by the context update the row.
            TemplateLabel.SetBinding(talrarelLabel.TextProperty, new Binding("Name"));
            CategoryIcon.SetBinding(Image.SourceProperty, "Category", converter: new CategoryStringToIconConverter());
            CategoryLabel.SetBinding(talrarelLabel.TextProperty, "Category");
            Separator.SetBinding(BoxView.IsVisibleProperty, "ShowSeparator");

            // Left 0, right 2, top 0, bottom 1: the separator spans both columns of the top row.
            Children.Add(Separator, 0, 2, 0, 1);
            Children.Add(CategoryStack, 1, 1);
            // The template name is wrapped in a captioned stack built by a shared helper and
            // placed in the left column.
            Children.Add(CommonViewGenerators.GetLabelledItemStack(Locale.pmTemplateSingular, TemplateLabel, Xamarin.Forms.Color.Black), 0, 1);
            // Spans both columns of the last row so long assignee text is not cut to half the
            // width.
            Children.Add(AssigneeLabel, 0, 2, 2, 3);
        }

        /// <summary>
        /// Recomputes the assignee text because it mixes position and employee fields, which a
        /// single binding path cannot express.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // When the context becomes null, the previous assignee text is left as it was.
            if (BindingContext != null)
            {
                // A non-null context must be a PMTemplate; otherwise template is null and the next
                // line throws.
                var template = BindingContext as PMTemplate;
                string assigneeName;
                // A position takes priority over an employee: PositionId 3 with a blank
                // PositionName shows "unassigned" even if an employee is set.
                if (template.PositionId > 0)
                {
                    assigneeName = !string.IsNullOrWhiteSpace(template.PositionName) ? template.PositionName : Locale.unassigned;
                }
                else
                {
                    // With no position, EmployeeId 7 shows EmployeeName as given, while 0 or below
                    // shows "unassigned".
                    assigneeName = template.EmployeeId > 0 ? template.EmployeeName : Locale.unassigned;
                }
                // Locale.defaultAssignee is a format string whose {0} receives the chosen name.
                AssigneeLabel.Text = string.Format(Locale.defaultAssignee, assigneeName);
            }
        }
    }
}
