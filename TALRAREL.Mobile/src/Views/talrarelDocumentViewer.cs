/*
 * Builds a full-screen page that shows one document: a header row with a Done button, the file
 * name and an invisible spacer, above a web view that fills the rest of the page and loads the
 * given path. The Done button pops a modal page, so this page is meant to be opened with modal
 * navigation, and it can only be constructed inside its own assembly.
 */
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// <see cref="talrarelBaseContentPage"/> for viewing PDFs and Documents.
    /// </summary>
    /// <seealso cref="TALRAREL.Mobile.Views.talrarelBaseContentPage" />
    public class talrarelDocumentViewer : talrarelBaseContentPage
    {
        private talrarelStackLayout layoutContent;
        private talrarelStackLayout layoutHeader;
        private talrarelButton buttonDone;
        private talrarelLabel labelHeader;
        private talrarelLabel labelRightMargin;
        private talrarelWebView webView;
        internal talrarelDocumentViewer(string fileToDisplay)
        {
            layoutContent = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Content = layoutContent;

            layoutHeader = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10)
            };
            layoutContent.Children.Add(layoutHeader);

            buttonDone = new talrarelButton()
            {
                HorizontalOptions = LayoutOptions.Start,
                Text = "Done"
            };
            // The pop is not awaited, so the handler returns before the page has left the modal
            // stack.
            buttonDone.Clicked += (a, c) =>
            {
                Navigation.PopModalAsync();
            };
            layoutHeader.Children.Add(buttonDone);

            // The title is the part of the path after the last slash, so "files/report.pdf" shows
            // "report.pdf"; a path with no slash gives LastIndexOf -1, start index 0, and shows
            // the whole path. A null path throws here.
            labelHeader = new talrarelLabel()
            {
                LabelType = LabelTypes.PageSubTitle,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = fileToDisplay.Substring(fileToDisplay.LastIndexOf('/') + 1)
            };
            layoutHeader.Children.Add(labelHeader);

            // Spacer with the same text as the Done button but transparent colours, so both ends
            // of the row carry similar weight and the centred title stays near the middle.
            labelRightMargin = new talrarelLabel()
            {
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = labelHeader.WidthRequest,
                Text = "Done",
                BackgroundColor = Color.Transparent,
                TextColor = Color.Transparent
            };
            layoutHeader.Children.Add(labelRightMargin);

            webView = new talrarelWebView()
            {
                Uri = fileToDisplay,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            layoutContent.Children.Add(webView);            
        }
    }
}
