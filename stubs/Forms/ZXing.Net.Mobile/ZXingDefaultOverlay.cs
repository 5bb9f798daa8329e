// Stand-in for ZXing.Net.Mobile.Forms' ZXingDefaultOverlay, not served by any registry: text above and
// below the scanning area, and a flash button that raises FlashButtonClicked.
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
        private readonly Label topLabel;
        private readonly Label bottomLabel;
        private readonly Button flashButton;

        public ZXingDefaultOverlay()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            // The rows are not shaded: the library's overlay lays semi-transparent black bands
            // over the top and bottom rows and a red line across the middle, which this stub
            // leaves out.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            topLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, TextColor = Color.White };
            Children.Add(topLabel, 0, 0);

            bottomLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, TextColor = Color.White };
            Children.Add(bottomLabel, 0, 2);

            flashButton = new Button { Text = "Flash", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, IsVisible = false };
            flashButton.Clicked += (sender, e) => FlashButtonClicked?.Invoke(flashButton, e);
            Children.Add(flashButton, 0, 0);
        }

        public event EventHandler FlashButtonClicked;

        public string TopText
        {
            get => topLabel.Text;
            set => topLabel.Text = value;
        }

        public string BottomText
        {
            get => bottomLabel.Text;
            set => bottomLabel.Text = value;
        }

        public bool ShowFlashButton
        {
            get => flashButton.IsVisible;
            set => flashButton.IsVisible = value;
        }
    }
}
