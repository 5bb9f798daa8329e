/*
 * Shows a title and HTML content in a WebView, after passing the HTML through a sanitizer.
 */
using FacilityManager.Models;
using Ganss.Xss;
using Xamarin.Forms;
using TALRAREL.Mobile.Views;

namespace FacilityManager.Pages
{
    public class HTMLViewerPage : talrarelBaseContentPage
    {
        private Xamarin.Forms.WebView HtmlViewer;

        public HTMLViewerPage(string title, string htmlContent)
        {
            this.Title = title;

            // Class attributes, data- attributes and data: URIs are kept, so styling hooks and
            // inline embedded content survive, while href attributes and the CSS width property
            // are stripped.
            HtmlSanitizer sanitizer = new HtmlSanitizer();
            sanitizer.AllowedAttributes.Add("class");
            sanitizer.AllowedAttributes.Remove("href");
            sanitizer.AllowedCssProperties.Remove("width");
            sanitizer.AllowDataAttributes = true;
            sanitizer.AllowedSchemes.Add("data");
            var sanitized = sanitizer.Sanitize(htmlContent);
            HtmlViewer = new Xamarin.Forms.WebView()
            {
                Source = new HtmlWebViewSource
                {
                    Html = sanitized
                }
            };

            this.Content = HtmlViewer;
        }

    }
}
