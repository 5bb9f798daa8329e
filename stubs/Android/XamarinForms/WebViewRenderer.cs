// Stand-in for the Xamarin.Forms Android platform: the renderer of a Forms WebView. It loads the element's
// URL over HTTP itself, following redirects one by one as the web view's client sees them: Navigating is
// raised for each URL (a handler's Cancel stops the load there) and Navigated at the end, with the final
// URL set back as the element's source. Pages are fetched, not run: EvaluateJavaScriptAsync gives null.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>, IWebViewDelegate
    {
        private const int MaxRedirects = 20;
        private readonly List<string> history = new List<string>();
        private CookieContainer cookies;
        private bool ignoreSourceChanges;
        private int loadGeneration;

        public WebViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// The text of the page last loaded, or null.
        /// </summary>
        public string LoadedContent { get; private set; }

        /// <summary>
        /// The URL last loaded, or null.
        /// </summary>
        public string LoadedUrl { get; private set; }

        private IWebViewController ElementController => Element;

        protected override global::Android.Webkit.WebView CreateNativeControl()
        {
            return new global::Android.Webkit.WebView(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());

            if (e.OldElement != null)
            {
                IWebViewController oldController = e.OldElement;
                oldController.EvaluateJavaScriptRequested -= OnEvaluateJavaScriptRequested;
                oldController.GoBackRequested -= OnGoBackRequested;
                oldController.ReloadRequested -= OnReloadRequested;
            }

            if (e.NewElement != null)
            {
                IWebViewController controller = e.NewElement;
                controller.EvaluateJavaScriptRequested += OnEvaluateJavaScriptRequested;
                controller.GoBackRequested += OnGoBackRequested;
                // Forward navigation goes unhandled in this stub: unlike the platform's renderer,
                // it subscribes to no GoForwardRequested, and CanGoForward is always set false
                // after a load.
                controller.ReloadRequested += OnReloadRequested;
                Load();
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName && !ignoreSourceChanges)
                Load();
        }

        protected override void Dispose(bool disposing)
        {
            loadGeneration++;
            if (disposing && Element != null)
            {
                IWebViewController controller = Element;
                controller.EvaluateJavaScriptRequested -= OnEvaluateJavaScriptRequested;
                controller.GoBackRequested -= OnGoBackRequested;
                controller.ReloadRequested -= OnReloadRequested;
            }
            base.Dispose(disposing);
        }

        public void LoadUrl(string url)
        {
            _ = NavigateAsync(url, WebNavigationEvent.NewPage);
        }

        /// <summary>
        /// In this stub the HTML is only stored: no Navigating or Navigated is raised and history
        /// is left unchanged. The platform loads it into the web view, with the asset folder as
        /// base when baseUrl is null.
        /// </summary>
        public void LoadHtml(string html, string baseUrl)
        {
            loadGeneration++;
            LoadedContent = html;
            LoadedUrl = baseUrl;
        }

        private void Load()
        {
            Element?.Source?.Load(this);
        }

        private Task<string> OnEvaluateJavaScriptRequested(string script)
        {
            return Task.FromResult<string>(null);
        }

        /// <summary>
        /// The platform's renderer calls the web view's GoBack. Here both the current and the
        /// previous entry come off history, and the previous URL is fetched again as a Back
        /// navigation, so a successful fetch adds it back as the last entry.
        /// </summary>
        private void OnGoBackRequested(object sender, EventArgs e)
        {
            if (history.Count < 2)
                return;
            history.RemoveAt(history.Count - 1);
            string previous = history[history.Count - 1];
            history.RemoveAt(history.Count - 1);
            _ = NavigateAsync(previous, WebNavigationEvent.Back);
        }

        /// <summary>
        /// The platform's renderer calls the web view's Reload. This stub drops the last history
        /// entry and fetches LoadedUrl again, so a successful fetch adds it back.
        /// </summary>
        private void OnReloadRequested(object sender, EventArgs e)
        {
            if (LoadedUrl == null)
                return;
            history.RemoveAt(history.Count - 1);
            _ = NavigateAsync(LoadedUrl, WebNavigationEvent.Refresh);
        }

        /// <summary>
        /// Raises Navigating for each URL of the redirect chain; returns false when a handler
        /// cancelled.
        /// </summary>
        private bool SendNavigating(string url, WebNavigationEvent navigationEvent)
        {
            var args = new WebNavigatingEventArgs(navigationEvent, new UrlWebViewSource { Url = url }, url);
            ElementController.SendNavigating(args);
            return !args.Cancel;
        }

        private async Task NavigateAsync(string url, WebNavigationEvent navigationEvent)
        {
            int generation = ++loadGeneration;
            if (Element == null || string.IsNullOrWhiteSpace(url))
                return;

            cookies = Element.Cookies ?? cookies ?? new CookieContainer();
            WebNavigationResult result = WebNavigationResult.Success;
            string content = null;
            string current = url;

            using (var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies, UseCookies = true })
            using (var client = new HttpClient(handler))
            {
                for (int redirects = 0; ; redirects++)
                {
                    if (!SendNavigating(current, navigationEvent))
                    {
                        result = WebNavigationResult.Cancel;
                        break;
                    }
                    if (generation != loadGeneration || Element == null)
                        return;

                    Uri uri;
                    if (!Uri.TryCreate(current, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                    {
                        result = WebNavigationResult.Failure;
                        break;
                    }

                    HttpResponseMessage response;
                    try
                    {
                        response = await client.GetAsync(uri, HttpCompletionOption.ResponseContentRead, CancellationToken.None);
                    }
                    catch (Exception)
                    {
                        result = WebNavigationResult.Failure;
                        break;
                    }
                    if (generation != loadGeneration || Element == null)
                        return;

                    int status = (int)response.StatusCode;
                    if (status >= 300 && status < 400 && response.Headers.Location != null && redirects < MaxRedirects)
                    {
                        Uri next = response.Headers.Location.IsAbsoluteUri ? response.Headers.Location : new Uri(uri, response.Headers.Location);
                        // A redirect without a fragment keeps the one of the URL it came from.
                        if (string.IsNullOrEmpty(next.Fragment) && !string.IsNullOrEmpty(uri.Fragment))
                            next = new UriBuilder(next) { Fragment = uri.Fragment.TrimStart('#') }.Uri;
                        current = next.AbsoluteUri;
                        navigationEvent = WebNavigationEvent.NewPage;
                        continue;
                    }

                    content = await response.Content.ReadAsStringAsync();
                    if (generation != loadGeneration || Element == null)
                        return;
                    break;
                }
            }

            if (result == WebNavigationResult.Success)
            {
                LoadedContent = content;
                LoadedUrl = current;
                history.Add(current);
            }

            var source = new UrlWebViewSource { Url = current };
            ignoreSourceChanges = true;
            ((IElementController)Element).SetValueFromRenderer(WebView.SourceProperty, source);
            ignoreSourceChanges = false;

            ElementController.CanGoBack = history.Count > 1;
            ElementController.CanGoForward = false;
            ElementController.SendNavigated(new WebNavigatedEventArgs(navigationEvent, source, current, result));
        }
    }
}
