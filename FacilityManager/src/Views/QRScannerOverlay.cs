/*
 * Draws a camera-scanner overlay as a three-row grid: dimmed top and bottom bands frame a clear
 * middle band crossed by a thin red guide line. A close icon sits in the top-left of the top band
 * and optional instruction text is centred in the bottom band. The caller supplies the close
 * action by assigning BackButtonPressed after construction.
 */
using FacilityManager.Utils;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;

namespace FacilityManager.Views
{
    public class QRScannerOverlay : Grid
    {

        public talrarelLabel BackButton;
        /// <summary>
        /// Write-only; clearing the recognizers first means each assignment replaces the previous
        /// tap command instead of adding a second one.
        /// </summary>
        public Command BackButtonPressed
        {
            set
            {
                BackButton.GestureRecognizers.Clear();
                BackButton.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = value,
                });
            }
        }

        public QRScannerOverlay(string instructionText = "")
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            // Row weights 1:2:1 give the clear scanning band half the height, e.g. 200 of 400
            // units, and each dimmed band 100.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // 70% opaque black lets the camera image show faintly through the top band.
            Children.Add(
                new BoxView
                {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Black,
                    Opacity = 0.7,
                }, 0, 0);
            // A 3-unit-high bar centred vertically in the middle row marks where to aim.
            Children.Add(
                new BoxView
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 3,
                    BackgroundColor = Color.Red,
                    Opacity = 0.6,
                }, 0, 1);
            Children.Add(
                new BoxView
                {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Black,
                    Opacity = 0.7,
                }, 0, 2);
            
            // The text is an icon glyph drawn with the Material Icons platform font.
            BackButton = new talrarelLabel()
            {
                FontFamily = MaterialIconsUtil.GetMIPlatformFontFamily(),
                Text = EnumsHelper.GetDescription(IconSet.md_Cancel).ToString(),
                TextColor = Color.White,
                FontSize = 36,
                Padding = new Thickness(5),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
            };

            // Added after the top band's BoxView, so it is drawn above it and stays tappable.
            Children.Add(BackButton,0,0);

            // Shares row 2 with the bottom dimmed band and is drawn over it; an empty default
            // leaves the band blank.
            Children.Add(
                new talrarelLabel()
                {
                    Text = instructionText,
                    TextColor = Color.White,
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                }
                ,0,2);
        }
    }
}
