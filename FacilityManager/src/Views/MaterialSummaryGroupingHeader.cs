/*
 * Builds the header row for one group of materials in a grouped list. A day label and a date label
 * share the left cell, a total-quantity caption and an arrow glyph share the right cell, and an
 * optional separator runs across the top. Every value comes from bindings to the group set as the
 * binding context, and two nested converters turn the group's item list into a quantity total and
 * its Count into an up or down arrow. Tapping the header publishes the group's Subtitle through
 * MessagingCenter for whichever page subscribes.
 */
using System;
using System.Linq;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using Theme = TALRAREL.Mobile.Utils.Theme;

namespace FacilityManager.Views
{
    public class MaterialSummaryGroupingHeader : ViewCell
    {

        /// <summary>
        /// Message name used with MessagingCenter; subscribers must use
        /// MaterialSummaryGroupingHeader as the sender type and string as the argument type to
        /// receive it.
        /// </summary>
        public const string GROUPING_HEADER_CLICKED = "GROUPING_HEADER_CLICKED";

        talrarelLabel DayLabel;
        talrarelLabel DateLabel;
        talrarelLabel QuantityLabel;
        BoxView Separator;
        talrarelLabel Arrow;
        /// <summary>
        /// Turns the group's item list into the text of the total shown next to the quantity
        /// caption.
        /// </summary>
        class MaterialQuantitySumConverter : IValueConverter
        {

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value != null)
                {
                    // DefaultIfEmpty(0) makes an empty list sum to 0, and "0.##" keeps at most two
                    // decimals, so quantities 1.5 and 2.25 give "3.75" and 2 and 1.333 give
                    // "3.33". The value must be a List<Material>, or the cast throws.
                    return ((System.Collections.Generic.List<Material>)value).Select((l) => l.Quantity).DefaultIfEmpty(0).Sum().ToString("0.##");
                }
                // A null list yields the integer 0 rather than a string.
                return 0;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return new ListGrouping<Material>();
            }
        }

        /// <summary>
        /// Picks the arrow glyph from the group's Count: any positive count gives the up arrow,
        /// zero or less gives the down arrow.
        /// </summary>
        class CountToCollapseIconConverter : IValueConverter
        {

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The value is unboxed straight to Int32, so the bound property must hold an int.
                if ((Int32)value > 0)
                {
                    return EnumsHelper.GetDescription(IconSet.fa_AngleUp).ToString();

                }
                else
                {
                    return EnumsHelper.GetDescription(IconSet.fa_AngleDown).ToString();
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Reverses the mapping by comparing against the up-arrow glyph text, so any other
                // string maps back to 0.
                if ((string)value == EnumsHelper.GetDescription(IconSet.fa_AngleUp).ToString())
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        public MaterialSummaryGroupingHeader()
        {
            // Columns split the width 5:4; row 0 sizes to the separator and row 1 takes the rest,
            // with 10 units of vertical margin around the whole header.
            Grid grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(5, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(4, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Star },
                    
                },
                ColumnSpacing = 16,
                RowSpacing = 10,
                Margin = new Thickness(0, 10),
            };

            Separator = new BoxView()
            {
                HeightRequest = 1,
                BackgroundColor = Xamarin.Forms.Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
            };

            Arrow = new talrarelLabel
            {
                LabelType = LabelTypes.Heading,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Xamarin.Forms.Color.Black,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.End,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),

            };

            DayLabel = new talrarelLabel()
            {
                LabelType = LabelTypes.Heading,
                HorizontalTextAlignment = TextAlignment.Start

                ,
                TextColor = Xamarin.Forms.Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                FontSize = 16,
            };

            DateLabel = new talrarelLabel()
            {
                LabelType = LabelTypes.Heading,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                FontSize = 16,
            };

            QuantityLabel = new talrarelLabel()
            {
                LabelType = LabelTypes.Heading,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 16,
                TextColor = Xamarin.Forms.Color.FromHex(Theme.talrarelStyle.Variables.Colors.Info),
                FontAttributes = FontAttributes.Bold,
            };

            talrarelStackLayout stack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children =
                {
                    new talrarelLabel
                    {
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        TextColor = Xamarin.Forms.Color.Black,
                        Text = $"{Locale.totalQuantity}:",
                        FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                        FontSize = 16,
                    },

                    QuantityLabel,
                }
            };

            // Day and date labels sit in the same cell and stay apart only through their Start and
            // End alignment.
            grid.Children.Add(DayLabel, 0, 1);
            grid.Children.Add(DateLabel, 0, 1);
            // The total stack is centred and the arrow is end-aligned inside the same right-hand
            // cell, so they overlap if the total text grows wide.
            grid.Children.Add(stack, 1, 1);
            grid.Children.Add(Arrow, 1, 1);
            // Left 0, right 2, top 0, bottom 1: the separator spans both columns of the first row.
            grid.Children.Add(Separator, 0, 2, 0, 1);


            // OneTime bindings read the group once when the context is set; later changes to
            // ShowSeparator, GroupName or Subtitle are not shown.
            Separator.SetBinding(BoxView.IsVisibleProperty, "ShowSeparator", BindingMode.OneTime);



            // OneWay, so the glyph flips whenever the group's Count changes without rebinding the
            // cell.
            Arrow.SetBinding(talrarelLabel.TextProperty, new Binding("Count", BindingMode.OneWay, converter: new CountToCollapseIconConverter()));
            Arrow.SetBinding(talrarelLabel.IsVisibleProperty, "OriginalItems.Count", BindingMode.OneTime);
            DayLabel.SetBinding(talrarelLabel.TextProperty, "GroupName", BindingMode.OneTime);
            DateLabel.SetBinding(talrarelLabel.TextProperty, "Subtitle", BindingMode.OneTime);
            // Bound to the whole OriginalItems list, so the total refreshes only when the list
            // property itself is replaced, not when items inside it change.
            QuantityLabel.SetBinding(talrarelLabel.TextProperty, new Binding("OriginalItems", BindingMode.OneWay, converter: new MaterialQuantitySumConverter()));

            grid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Xamarin.Forms.Command(() =>
                {
                    // The binding context must be a ListGrouping<Material> at tap time, or the
                    // cast throws.
                    MessagingCenter.Send(this, GROUPING_HEADER_CLICKED, ((ListGrouping<Material>)this.BindingContext).Subtitle);
                })
            });
            View = grid;



        }
    }
}
