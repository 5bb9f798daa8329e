/*
 * Builds a full-page overlay showing a running white spinner above a bold white message, both in a
 * centred, padded box; when no message is passed, the localized loading text is shown instead.
 */
using Xamarin.Forms;

namespace FacilityManager.Pages
{
    public class ActivityIndicatorDialogPage : ContentPage
    {
        public ActivityIndicatorDialogPage(string message = null)
        {
            // Only null falls back to the loading text; an empty string is kept and shows a blank
            // label under the spinner.
            if (message == null)
            {
                message = LocalizationResources.Locale.load_loading;
            }

            BackgroundColor = Color.FromHex("#20000000");

            var activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.White                    
            };

            var label = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                Text = message,
                TextColor = Color.White
            };

            StackLayout layout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.FromHex("#80000000"),
                Padding = new Thickness(30),
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    activityIndicator,
                    label,
                }
            };

            Content = layout;

        }
    }
}
