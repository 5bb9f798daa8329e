// Stand-in for the Android host (Mono.Android), namespace Android.Webkit: the native web view keeps its
// settings, clients and the URL it was told to load, and loads nothing (the app's sign-in runs in the
// Xamarin.Forms WebView); the saved HTTP-auth logins, the cookie store and the extension-to-MIME table.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public sealed class CookieManager : Java.Lang.Object
    {
        private readonly Dictionary<string, List<string>> cookies = new Dictionary<string, List<string>>();

        private CookieManager()
        {
        }

        public static CookieManager Instance { get; } = new CookieManager();

        /// <summary>
        /// Nothing in this stub ever adds a cookie, so this gives false unless entries appear some
        /// other way, unlike Android, whose store fills as pages load.
        /// </summary>
        public bool HasCookies()
        {
            lock (cookies)
                return cookies.Count > 0;
        }

        public void RemoveAllCookie()
        {
            lock (cookies)
                cookies.Clear();
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings()
        {
        }

        public bool JavaScriptEnabled { get; set; }

        public bool DomStorageEnabled { get; set; }

        public bool SaveFormData { get; set; }

        public bool AllowContentAccess { get; set; } = true;

        public bool AllowFileAccess { get; set; }

        public bool AllowFileAccessFromFileURLs { get; set; }

        public bool AllowUniversalAccessFromFileURLs { get; set; }

        public bool BuiltInZoomControls { get; set; }

        public bool LoadWithOverviewMode { get; set; }

        public bool UseWideViewPort { get; set; }

        public bool SupportMultipleWindows { get; private set; }

        public bool SupportZoom { get; private set; } = true;

        public void SetSupportMultipleWindows(bool support)
        {
            SupportMultipleWindows = support;
        }

        public void SetSupportZoom(bool support)
        {
            SupportZoom = support;
        }
    }

    public class WebView : Android.Widget.AbsoluteLayout
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public WebViewClient WebViewClient { get; private set; }

        public WebChromeClient WebChromeClient { get; private set; }

        /// <summary>
        /// The URL last given to LoadUrl.
        /// </summary>
        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            WebViewClient = client;
        }

        public void SetWebChromeClient(WebChromeClient client)
        {
            WebChromeClient = client;
        }

        /// <summary>
        /// Android would also load the page and call the WebViewClient's OnPageStarted and
        /// OnPageFinished, but here no client callback follows.
        /// </summary>
        public void LoadUrl(string url)
        {
            Url = url;
        }

        /// <summary>
        /// StopLoading, Reload and GoBack do nothing here and leave Url as it was, whereas Android
        /// stops, reloads or steps back in the history.
        /// </summary>
        public void StopLoading()
        {
        }

        public void Reload()
        {
        }

        public void GoBack()
        {
        }

        /// <summary>
        /// No page runs here, so no script runs and the callback is not answered.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
        }

        public class WebViewTransport : Java.Lang.Object
        {
            public WebView WebView { get; set; }
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        /// <summary>
        /// By default the request is cancelled, as on Android.
        /// </summary>
        public virtual void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm)
        {
            handler.Cancel();
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            return false;
        }

        public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg)
        {
            return false;
        }

        public abstract class FileChooserParams : Java.Lang.Object
        {
        }
    }

    public class HttpAuthHandler : Java.Lang.Object
    {
        public bool IsAnswered { get; private set; }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        public bool IsCancelled { get; private set; }

        /// <summary>
        /// Set when the server has refused the saved login for this request.
        /// </summary>
        public bool SavedLoginRefused { get; set; }

        public bool UseHttpAuthUsernamePassword()
        {
            return !SavedLoginRefused;
        }

        public void Proceed(string username, string password)
        {
            IsAnswered = true;
            UserName = username;
            Password = password;
        }

        public void Cancel()
        {
            IsAnswered = true;
            IsCancelled = true;
        }
    }

    public sealed class WebViewDatabase : Java.Lang.Object
    {
        private static readonly WebViewDatabase instance = new WebViewDatabase();
        private readonly Dictionary<(string Host, string Realm), string[]> httpAuth = new Dictionary<(string, string), string[]>();

        private WebViewDatabase()
        {
        }

        public static WebViewDatabase GetInstance(Context context)
        {
            return instance;
        }

        /// <summary>
        /// { user name, password }, or null when none is saved for the host and realm.
        /// </summary>
        public string[] GetHttpAuthUsernamePassword(string host, string realm)
        {
            lock (httpAuth)
                return httpAuth.TryGetValue((host, realm), out var saved) ? (string[])saved.Clone() : null;
        }

        public void SetHttpAuthUsernamePassword(string host, string realm, string username, string password)
        {
            lock (httpAuth)
                httpAuth[(host, realm)] = new[] { username, password };
        }

        public void ClearHttpAuthUsernamePassword()
        {
            lock (httpAuth)
                httpAuth.Clear();
        }

        public void ClearUsernamePassword()
        {
        }

        public void ClearFormData()
        {
        }
    }

    public sealed class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// Only these extensions are known here, while Android's table holds many more, so other
        /// extensions give null.
        /// </summary>
        private static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            { "3gp", "video/3gpp" }, { "aac", "audio/aac" }, { "bmp", "image/bmp" }, { "csv", "text/comma-separated-values" },
            { "doc", "application/msword" }, { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "gif", "image/gif" }, { "heic", "image/heic" }, { "htm", "text/html" }, { "html", "text/html" },
            { "jpeg", "image/jpeg" }, { "jpg", "image/jpeg" }, { "json", "application/json" }, { "m4a", "audio/mp4" },
            { "mov", "video/quicktime" }, { "mp3", "audio/mpeg" }, { "mp4", "video/mp4" }, { "pdf", "application/pdf" },
            { "png", "image/png" }, { "ppt", "application/vnd.ms-powerpoint" },
            { "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" }, { "rtf", "text/rtf" },
            { "svg", "image/svg+xml" }, { "txt", "text/plain" }, { "wav", "audio/x-wav" }, { "webp", "image/webp" },
            { "xls", "application/vnd.ms-excel" }, { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { "xml", "text/xml" }, { "zip", "application/zip" }
        };

        private MimeTypeMap()
        {
        }

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>
        /// The type for a bare extension such as "pdf"; null when unknown.
        /// </summary>
        public string GetMimeTypeFromExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return null;
            return types.TryGetValue(extension.ToLowerInvariant(), out var type) ? type : null;
        }
    }
}
