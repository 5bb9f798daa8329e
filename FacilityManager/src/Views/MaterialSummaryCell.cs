/*
 * Renders one material line as a bordered card showing its work order number, description,
 * quantity and unit price. Description, quantity and price come from bindings.
 * OnBindingContextChanged reads the bound Material once to set the selection styling, the work
 * order text and a status marker looked up through WorkOrderDAL. Tapping the work order number
 * broadcasts WORK_LINK_CLICKED with the current Material.
 */
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Controls;
using static TALRAREL.Mobile.Utils.Theme;
using FacilityManager.Models;
using FacilityManager.DAL;
using FacilityManager.Utils;
using FacilityManager.LocalizationResources;

namespace FacilityManager.Views
{
    public class MaterialSummaryCell : ViewCell
    {
        public const string WORK_LINK_CLICKED = "WORK_LINK_CLICKED";
        public const string CELL_CLICKED = "CELL_CLICKED";
        /// <summary>
        /// Compared for exact equality with a work order's Status string to decide whether the
        /// marker shows.
        /// </summary>
        public const string COMPLETED_WORKORDER = "Work Completed";
        public const string CANCELED = "Canceled";
        talrarelFrame Frame;
        talrarelLabel WarningLabel;
        talrarelLabel IdLabel;
        talrarelLabel DescriptionLabel;
        talrarelLabel QuantityLabel;
        talrarelLabel PriceLabel;
        talrarelStackLayout QuantityPriceStack;
        /// <summary>
        /// Replaced on every non-null context change and sent as the WORK_LINK_CLICKED payload; it
        /// stays null until the first context arrives.
        /// </summary>
        Material Mat;

        WorkOrderDAL woDal;
        /// <summary>
        /// Creates the WorkOrderDAL on first use and keeps it for the life of the cell, so each
        /// cell instance holds its own DAL object.
        /// </summary>
        WorkOrderDAL WODAL
        {
            get
            {
                if(woDal == null)
                {
                    woDal = new WorkOrderDAL();
                }
                return woDal;
            }
        }

        talrarelMobileStyleSheet _talrarelStyle;
        /// <summary>
        /// Caches Theme.talrarelStyle on first read; inside this class the name resolves to this
        /// property, not to the statically imported Theme member.
        /// </summary>
        talrarelMobileStyleSheet talrarelStyle
        {
            get
            {
                if (_talrarelStyle == null)
                {
                    _talrarelStyle = Theme.talrarelStyle;
                }
                return _talrarelStyle;
            }
        }

        public MaterialSummaryCell()
        {
            // Columns split 1:1.75:1, giving the description the widest share. A 300-wide row
            // keeps 268 after two 16-unit gaps, split into about 71, 125 and 71.
            var layout = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(1.75, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition{ Height = new GridLength(0.5, GridUnitType.Star) }
                },
                ColumnSpacing = 16,
                Padding = new Thickness(0, 5),
                BackgroundColor = Color.Transparent
            };

            IdLabel = new talrarelLabel
            {
                LabelType = LabelTypes.Heading,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                TextDecorations = TextDecorations.Underline
            };

            IdLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    // Sends whatever Material the latest binding context set, not the one present
                    // when the recognizer was added.
                    MessagingCenter.Send(this, WORK_LINK_CLICKED, Mat);
                })
            });

            WarningLabel = new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                Text = "*"
            };

            var iconQuantiy = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 2,
                Children = { IdLabel, WarningLabel }
            };

            DescriptionLabel = new talrarelLabel
            {
                LabelType = LabelTypes.Heading,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black
            };

            QuantityLabel = new talrarelLabel
            {
                LabelType = LabelTypes.Heading,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                Padding = 0
                
            };

            PriceLabel = new talrarelLabel
            {
                LabelType = LabelTypes.Heading,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                Padding = 0
            };

            QuantityPriceStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0,
                Children = { QuantityLabel, PriceLabel }
            };

            DescriptionLabel.SetBinding(Label.TextProperty, "ItemDescription");
            // N2 and C2 follow the current culture: under US English, quantity 3 shows as "x 3.00"
            // and unit price 4.5 as "@ $4.50".
            QuantityLabel.SetBinding(Label.TextProperty, "Quantity", stringFormat: "x {0:N2}");
            PriceLabel.SetBinding(Label.TextProperty, "UnitPrice", stringFormat: "@ {0:C2}");

            layout.Children.Add(iconQuantiy, 0, 0);
            layout.Children.Add(DescriptionLabel, 1, 0);
            layout.Children.Add(QuantityPriceStack, 2, 0);

            Frame = new talrarelFrame() { Content = layout, BorderStyle = LineStyles.Solid, BorderThickness = 2 };

            View = Frame;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A null context returns early, leaving the previous Mat, styling and labels in place.
            if (BindingContext == null)
                return;

            Mat = (Material)BindingContext;
            // IsSelected is read here rather than bound, so the border and background change only
            // when the binding context is set again.
            Frame.BorderColor = Mat.IsSelected ? Color.Black : Color.Transparent;
            Frame.BackgroundColor = Mat.IsSelected ? Color.FromHex(talrarelStyle.Variables.Colors.DisabledText) : Color.Transparent;

            // Looks up the work order synchronously on each context change; the star shows when no
            // order is found or its status is exactly Work Completed or Canceled.
            var wo = WODAL.GetWorkOrder(Mat.WorkOrderId);
            WarningLabel.IsVisible = wo == null || wo.Status == COMPLETED_WORKORDER || wo.Status == CANCELED;
            // Appends the raw id to the localized work order prefix, so id 1234 ends the text with
            // "1234".
            IdLabel.Text = $"{Locale.woNum}{Mat.WorkOrderId}";
        }

    }
}
