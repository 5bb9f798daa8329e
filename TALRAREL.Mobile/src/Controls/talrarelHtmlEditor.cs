/*
 * Hosts a CKEditor-based HTML page in a WebView and controls it by running JavaScript. The page
 * HtmlEditor.html is loaded from the platform base URL that IFileSystem provides. SetHTML and the
 * toolbar methods store their last request in fields and send it to the page. Each navigation
 * handler re-sends the stored HTML and hides the toolbar again if needed, so content and toolbar
 * state set before the page finishes loading are applied once it has loaded. GetHTML reads the
 * current content back asynchronously.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelHtmlEditor : talrarelStackLayout
    {
        private string sHtmlText;
        private bool bIsHtmlEscaped;
        private WebView webViewHtmlEditor;
        private bool bIsToolbarVisible = true;

        public talrarelHtmlEditor()
        {
            sHtmlText = "";
            this.Orientation = StackOrientation.Horizontal;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            webViewHtmlEditor = new WebView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = new UrlWebViewSource()
                {
                    Url = System.IO.Path.Combine(DependencyService.Get<IFileSystem>().GetBaseUrl(), "HtmlEditor.html")
                }
            };
            Children.Add(webViewHtmlEditor);

            webViewHtmlEditor.Navigated += WebViewHtmlEditor_Navigated;
        }

        private void WebViewHtmlEditor_Navigated(object sender, WebNavigatedEventArgs e)
        {
            bIsHtmlEscaped = true;
            SetHTML(sHtmlText);

            if (!bIsToolbarVisible)
            {
                HideToolbar();
            }
        }

        public async Task<string> GetHTML()
        {
            string sHTML = await webViewHtmlEditor.EvaluateJavaScriptAsync("CKEDITOR.instances.textareaEditor.getData()");
            // The script result goes through Regex.Unescape, which turns backslash escape
            // sequences back into the characters they represent.
            return Regex.Unescape(sHTML);
        }

        public void SetHTML(string htmlText)
        {
            sHtmlText = htmlText ?? "";
            bIsHtmlEscaped = false;
            // Null becomes an empty string first. JsonConvert.ToString with a single-quote
            // delimiter turns the text into an escaped, single-quoted JavaScript string literal,
            // so quotes or line breaks in the HTML cannot break the SetHTML(...) call.
            webViewHtmlEditor.Eval("SetHTML(" + JsonConvert.ToString(sHtmlText, '\'') + ")");
        }

        public void ShowToolbar()
        {
            bIsToolbarVisible = true;
            webViewHtmlEditor.Eval("ShowToolbar();");           
        }

        public void HideToolbar()
        {
            bIsToolbarVisible = false;
            webViewHtmlEditor.Eval("RemoveToolbar();");            
        }

        public WebView WebViewHtmlEditor => webViewHtmlEditor;

        public bool IsEnabled
        {
            get { return webViewHtmlEditor.IsEnabled; }
            set { webViewHtmlEditor.IsEnabled = value; }
        }
    }
}
