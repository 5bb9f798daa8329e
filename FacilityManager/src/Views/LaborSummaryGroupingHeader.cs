/*
 * Builds the tappable header row for one group of labor entries and expects its binding context to
 * be a ListGrouping<ILaborVM>. The constructor lays out a two-row grid and binds each label to a
 * group property. Tapping the row broadcasts the group's Subtitle through MessagingCenter. Two
 * nested converters turn the item count into an arrow glyph and the item list into a summed hours
 * string.
 */
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using FacilityManager.Utils;
using FacilityManager.LocalizationResources;
using System.Globalization;
using static Xamarin.Forms.VisualElement;


namespace FacilityManager.Views
{
    public class LaborSummaryGroupingHeader : ViewCell
    {
        /// <summary>
        /// Message name that subscribers listen for; the sender is this header cell and the payload
        /// is the tapped group's Subtitle.
        /// </summary>
        public const string HEADER_CLICKED = "HEADER_CLICKED";

        talrarelLabel DayLabel;
        talrarelLabel DateLabel;
        talrarelLabel HoursLabel;
        BoxView Separator;
        talrarelLabel Arrow;

        public LaborSummaryGroupingHeader()
        {
            // Widths split 5:4, so a 360-wide row keeps 344 after the 16-unit gap, about 191 for
            // day and date and 153 for hours and arrow; row 0 holds the separator and row 1 the
            // content.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Star }
                },
                ColumnSpacing = 16,
                RowSpacing = 10,
                Margin = new Thickness(0, 10),
            };

            Separator = new BoxView()
            {
                HeightRequest = 1,
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 0
            };

            Arrow = new talrarelLabel()
            {
                LabelType = LabelTypes.Heading,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                FontSize = 20
            };

            DayLabel = new talrarelLabel()
            {
                LabelType = LabelTypes.Heading,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                FontSize = 16
            };

            DateLabel = new talrarelLabel()
            {
                LabelType = LabelTypes.Heading,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                FontSize = 16
            };

            HoursLabel = new talrarelLabel()
            {
                LabelType = LabelTypes.Heading,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 16,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                FontAttributes = FontAttributes.Bold
            };

            var hourLayout = new talrarelStackLayout() { 
                Orientation = StackOrientation.Horizontal, Spacing = 5,
                Children = { new talrarelLabel() {
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextColor = Color.Black,
                        Text = $"{Locale.totalHours}:",
                        FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                        FontSize = 16
                    }
                }
            };

            hourLayout.Children.Add(HoursLabel);

            // DayLabel and DateLabel share cell (0,1) and stay apart only through their Start and
            // End alignment; hourLayout and Arrow share (1,1) in the same way.
            grid.Children.Add(DayLabel, 0, 1); // C0 R1
            grid.Children.Add(DateLabel, 0,1);
            grid.Children.Add(hourLayout, 1, 1);
            grid.Children.Add(Arrow, 1,1);
            // Spans columns 0 to 2 in row 0 only, so the line runs across the full width above the
            // content row.
            grid.Children.Add(Separator, 0, 2, 0, 1);

            // OneTime bindings read ShowSeparator, GroupName and Subtitle once per binding
            // context; later changes to them are not shown.
            Separator.SetBinding(IsVisibleProperty, new Binding("ShowSeparator", BindingMode.OneTime));
            Arrow.SetBinding(Label.TextProperty, new Binding("Count", BindingMode.OneWay, new CountToCollapseIconConverter()));
            Arrow.SetBinding(IsVisibleProperty, new Binding("OriginalItems.Count", BindingMode.OneTime));
            DayLabel.SetBinding(Label.TextProperty, new Binding("GroupName", BindingMode.OneTime));
            DateLabel.SetBinding(Label.TextProperty, new Binding("Subtitle", BindingMode.OneTime));
            // OneWay over OriginalItems, so the total is recomputed only when that property itself
            // raises a change, not when items inside the list change.
            HoursLabel.SetBinding(Label.TextProperty, new Binding("OriginalItems", BindingMode.OneWay, new LaborHourSumConverter()));


            grid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    // The cast requires a ListGrouping<ILaborVM> context; any other context throws
                    // here.
                    MessagingCenter.Send(this, HEADER_CLICKED, ((ListGrouping<ILaborVM>)BindingContext).Subtitle);
                })
            });

            View = grid;
        }

        class CountToCollapseIconConverter: IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Value must be a boxed int. A positive count gives the down-arrow glyph, and zero
                // or less gives the up-arrow glyph, so 3 items yield down and 0 yield up.
                return (int)value > 0 ? IconSet.fa_ArrowDown.GetDescription().ToString() : IconSet.fa_ArrowUp.GetDescription().ToString();
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Only the sign of the original count survives the round trip: the down glyph maps
                // back to 1 and any other text to 0.
                return (string)value == IconSet.fa_ArrowDown.GetDescription().ToString() ? 1 : 0;
            }
        }

        class LaborHourSumConverter: IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A null list yields the number 0, not a string; otherwise the value must be a
                // List<ILaborVM>. DefaultIfEmpty(0) makes an empty list sum to 0, and "0.##" drops
                // trailing zeros, so hours 7.5 and 1.25 give "8.75" while 4 and 4 give "8".
                if (value == null)
                    return 0;
                else
                    return ((List<ILaborVM>)value).Select(l => l.LaborHours).DefaultIfEmpty(0).Sum().ToString("0.##");
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The OneWay binding above never writes back, so this empty grouping is not
                // consumed there.
                return new ListGrouping<ILaborVM>();
            }
        }
    }
}
