/*
 * Hosts a sign-in web page in a WebView inside a vertical layout and turns the pages it reaches
 * into Completed or Error events. Callers set Uri and RedirectUri, subscribe to the events, then
 * call Initialize, which clears stored web data, builds the WebView with a dimmed progress overlay
 * and loads Uri. A nested web client inspects every page start and finish. It logs each URL with
 * token-like values masked, raises Error when the query or fragment holds an error, and reports
 * completion on reaching the redirect host and path. It also answers HTTP auth challenges with a
 * native dialog and prefills a known email on some sign-in pages. Once an outcome is raised, that
 * client ignores later page events.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Droid.Utils
{
    class talrarelCaldanexOneView : LinearLayout
    {
        Context context;
        /// <summary>
        /// Recreated by each Initialize call; the previous one is removed by RemoveAllViews first.
        /// </summary>
        WebView webView;
        /// <summary>
        /// Added as a child of the WebView rather than this layout, so it covers the page. It is
        /// null until the first Initialize, which is why ShowProgress and HideProgress check for
        /// null.
        /// </summary>
        talrarelProgressView progressView;

        /// <summary>
        /// Raised both for success, from OnCompleted with the account values, and for cancellation,
        /// from OnCancelled, with different constructor arguments.
        /// </summary>
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        /// <summary>
        /// Must be set before Initialize, because a null Uri makes the AbsoluteUri read throw.
        /// </summary>
        public Uri Uri { get; set; }
        /// <summary>
        /// Only its Host and LocalPath are compared with visited pages. Query and fragment are
        /// ignored, so a page at the same host and path with any query counts as the redirect.
        /// </summary>
        public Uri RedirectUri { get; set; }
        /// <summary>
        /// Set by the web client just before Completed is raised. It comes from the dialog checkbox
        /// for HTTP auth, or otherwise from the page's rememberMe element.
        /// </summary>
        public bool RememberMe { get; private set; }
        /// <summary>
        /// Decides two things: whether the page's first element with class 'checkbox' is hidden,
        /// and whether the HTTP auth dialog shows its remember-me box.
        /// </summary>
        public bool IsRememberMeVisible { get; set; }

        public talrarelCaldanexOneView(Context context) : base(context)
        {
            this.context = context;
        }

        /// <summary>
        /// Each call starts over. It wipes stored web data, drops the old WebView together with its
        /// client and that client's flags, then builds new ones and loads Uri.
        /// </summary>
        public void Initialize()
        {
            // Clearing first means the page cannot reuse cookies, saved form data or saved HTTP
            // auth entries from an earlier sign-in.
            ClearCache();
            RemoveAllViews();
            // Hides the old overlay, if there is one, before the field is replaced below.
            HideProgress();
            Orientation = Orientation.Vertical;
            SetBackgroundColor(Color.LightGray);

            webView = new WebView(context);
            // Needed because the client runs scripts in the page to hide the checkbox, prefill the
            // email and read rememberMe.
            webView.Settings.JavaScriptEnabled = true;
            webView.SetWebViewClient(new talrarelWebViewClient(this, context));
            webView.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            AddView(webView);

            progressView = new talrarelProgressView(context);
            // -1 is MatchParent in both directions, so the overlay fills the WebView.
            progressView.LayoutParameters = new LayoutParams(-1, -1);
            webView.AddView(progressView);

            webView.LoadUrl(Uri.AbsoluteUri);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            HideProgress();
        }

        public void OnCompleted(Dictionary<string, string> accountProperties)
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(accountProperties));
        }

        public void OnCancelled()
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(true));
        }

        public void OnError(string message)
        {
            Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
        }

        public void ShowProgress()
        {
            if (progressView != null)
            {
                progressView.Visibility = ViewStates.Visible;
            }
        }

        public void HideProgress()
        {
            if (progressView != null)
            {
                progressView.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// CookieManager.Instance and WebViewDatabase are shared by the whole app, so this clears
        /// data for every WebView in it, not only this one.
        /// </summary>
        void ClearCache()
        {      
            CookieManager.Instance.RemoveAllCookie();
            WebViewDatabase.GetInstance(context).ClearHttpAuthUsernamePassword();
            WebViewDatabase.GetInstance(context).ClearUsernamePassword();
            WebViewDatabase.GetInstance(context).ClearFormData();
        }

        /// <summary>
        /// Per-Initialize state for the sign-in flow. bIsEventRaised latches after the first
        /// outcome, and bIsCompleted, bIsCancelled and bIsError record which outcome it was.
        /// IsNTLMAuth records that the HTTP auth dialog was shown, which decides where RememberMe
        /// is read from.
        /// </summary>
        class talrarelWebViewClient : WebViewClient
        {
            bool bIsEventRaised = false;
            bool bIsCompleted = false;
            bool bIsCancelled = false;
            bool bIsError = false;
            bool IsNTLMAuth = false;

            talrarelCaldanexOneView viewCaldanexOne;
            Activity activity;
            WebView webView;
            HttpAuthHandler httpAuthHandler;
            EditText editTextUserName;
            EditText editTextPassword;
            CheckBox checkBoxRememberMe;
            TextView textViewMessage;
            AlertDialog alertDialog;

            /// <summary>
            /// The last challenge's host and realm, kept so the OK button can save the entered name
            /// against them.
            /// </summary>
            string sHost = "";
            string sRealm = "";

            public talrarelWebViewClient(talrarelCaldanexOneView viewCaldanexOne, Context context) : base()
            {
                this.viewCaldanexOne = viewCaldanexOne;
                // The context must be an Activity, because the auth dialog is built on it; any
                // other Context makes this cast throw.
                activity = (Activity)context;
            }

            /// <summary>
            /// Stores the latest WebView for EvaluateJavaScript, then checks the new URL unless an
            /// outcome was already raised. It shows the overlay and disables the view until
            /// OnPageFinished enables it again.
            /// </summary>
            public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
            {
                webView = view;

                if (bIsEventRaised)
                {
                    return;
                }

                // Query and fragment are decoded separately and merged in OnPageEncountered, where
                // fragment values win.
                var uri = new Uri(url);
                var output = Decode(uri.Query);
                var fragmentOutput = Decode(uri.Fragment);
                OnPageEncountered(uri, output, fragmentOutput);

                viewCaldanexOne.ShowProgress();
                view.Enabled = false;

                // If this URL produced an outcome, loading stops here. The overlay stays visible
                // and the view stays disabled, because OnPageFinished returns early once
                // bIsEventRaised is set.
                if (bIsCompleted || bIsCancelled || bIsError)
                {
                    view.StopLoading();
                    view.CancelPendingInputEvents();
                }
            }

            public override void OnPageFinished(WebView view, string url)
            {
                webView = view;

                // This comes before the bIsEventRaised check, so it runs on every finished page.
                // If there is no element with class 'checkbox', the script fails inside the page
                // and this method carries on.
                if (!viewCaldanexOne.IsRememberMeVisible)
                {
                    view.EvaluateJavascript("document.getElementsByClassName('checkbox')[0].style.display='none'", null);
                }

                if (bIsEventRaised)
                {
                    view.StopLoading();
                    view.CancelPendingInputEvents();
                    return;
                }

                // The URL is checked again at finish, so a redirect or error that OnPageStarted
                // did not report is still caught here.
                var uri = new Uri(url);
                var output = Decode(uri.Query);
                var fragmentOutput = Decode(uri.Fragment);
                OnPageEncountered(uri, output, fragmentOutput);

                // On completion the overlay stays up while RememberMe is read and Completed is
                // raised.
                if (!bIsCompleted)
                {
                    viewCaldanexOne.HideProgress();
                }

                view.Enabled = true;

                if (bIsCompleted || bIsCancelled || bIsError)
                {
                    view.StopLoading();
                    view.CancelPendingInputEvents();

                    // With this configuration set, the overlay is hidden even after completion;
                    // otherwise a completed flow keeps it visible.
                    if (talrarelConfigurations.DoImportCaldanexOneProfiles)
                    {
                        viewCaldanexOne.HideProgress();
                    }
                }

                // Prefills the known email on three sign-in hosts, chosen by a substring match
                // against the whole URL. Each script sets the username field and fires the events
                // the page listens for. It then focuses the password field, or on one host sends a
                // click to the second 'btn' element.
                if (!string.IsNullOrWhiteSpace(talrarelSession.UserEmail))
                {
                    var strJavaScript = "";
                    // Backslashes are doubled before quotes are escaped, so the value stays inside
                    // the single-quoted script string. For example, O'Neil becomes O\'Neil, and
                    // a\'b becomes a\\\'b, which the script reads back as a\'b.
                    var strUserEmail = talrarelSession.UserEmail.Replace("\\", "\\\\").Replace("'", "\\'");

                    if (url.Contains("yardione.com"))
                    {
                        strJavaScript += "var objEmail = document.getElementsByName('username')[0]; \n";
                        strJavaScript += "var objPassword = document.getElementsByName('password')[0]; \n";
                        strJavaScript += "var eventFocus = new Event('focus'); \n";
                        strJavaScript += "var eventChange = new Event('change'); \n";
                        strJavaScript += "objEmail.dispatchEvent(eventFocus); \n";
                        strJavaScript += $"objEmail.value='{strUserEmail}'; \n";
                        strJavaScript += "objEmail.dispatchEvent(eventChange); \n";
                        strJavaScript += "objPassword.dispatchEvent(eventFocus); \n";
                        view.EvaluateJavascript(strJavaScript, null);
                    }
                    else if (url.Contains("microsoftonline.com"))
                    {
                        strJavaScript += "var objEmail = document.getElementsByName('loginfmt')[0]; \n";
                        strJavaScript += "var objPassword = document.getElementsByClassName('btn')[1]; \n";
                        strJavaScript += "var eventChange = new Event('change'); \n";
                        strJavaScript += "var eventClick = new Event('click'); \n";
                        strJavaScript += $"objEmail.value='{strUserEmail}' \n";
                        strJavaScript += "objEmail.dispatchEvent(eventChange); \n";
                        strJavaScript += "objPassword.dispatchEvent(eventClick); \n";
                        view.EvaluateJavascript(strJavaScript, null);
                    }
                    else if (url.Contains("okta.com"))
                    {
                        strJavaScript += "var objEmail = document.getElementsByName('username')[0]; \n";
                        strJavaScript += "var objPassword = document.getElementsByName('password')[0]; \n";
                        strJavaScript += "var eventFocus = new Event('focus'); \n";
                        strJavaScript += "var eventChange = new Event('change'); \n";
                        strJavaScript += "objEmail.dispatchEvent(eventFocus); \n";
                        strJavaScript += $"objEmail.value='{strUserEmail}'; \n";
                        strJavaScript += "objEmail.dispatchEvent(eventChange); \n";
                        strJavaScript += "objPassword.dispatchEvent(eventFocus); \n";
                        view.EvaluateJavascript(strJavaScript, null);
                    }
                }
            }

            /// <summary>
            /// Looks up a name saved for this host and realm. A saved entry needs at least two
            /// elements; otherwise the name falls back to empty. Only the name is passed to the
            /// dialog.
            /// </summary>
            public override void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm)
            {
                webView = view;
                httpAuthHandler = handler;

                var map = WebViewDatabase.GetInstance(activity).GetHttpAuthUsernamePassword(host, realm);
                var userName = map != null && map.Length > 1 ? map[0] : "";
                var password = map != null && map.Length > 1 ? map[1] : "";

                ShowHttpAuthenticationDialog(handler, host, realm, userName);
            }

            /// <summary>
            /// Splits on '&amp;' and then '=', unescaping each part. For example, ?a=1&amp;b=%20
            /// gives a=1 and b=" ". An empty string yields one entry with an empty key and value, a
            /// repeated name keeps its last value, and text after a second '=' in a component is
            /// dropped.
            /// </summary>
            Dictionary<string, string> Decode(string strEncoded)
            {
                var dictionary = new Dictionary<string, string>();
                char[] chrsAmpersand = { '&' };
                char[] chrsEqual = { '=' };

                if (strEncoded.StartsWith("?") || strEncoded.StartsWith("#"))
                {
                    strEncoded = strEncoded.Substring(1);
                }

                var components = strEncoded.Split(chrsAmpersand);

                foreach (var component in components)
                {
                    var name_value = component.Split(chrsEqual);
                    var name = Uri.UnescapeDataString(name_value[0]);
                    var value = name_value.Length > 1 ? Uri.UnescapeDataString(name_value[1]) : "";
                    dictionary[name] = value;
                }

                return dictionary;
            }

            /// <summary>
            /// Masks a value when its key contains 'token' in any case, or is exactly 'code'. For
            /// example, access_token and ID_TOKEN are masked, but Code is shown.
            /// </summary>
            Dictionary<string, string> MaskSecrets(Dictionary<string, string> values)
            {
                var masked = new Dictionary<string, string>();

                foreach (var kvp in values)
                {
                    var bIsSecret = kvp.Key.IndexOf("token", StringComparison.OrdinalIgnoreCase) >= 0 || kvp.Key == "code";
                    masked[kvp.Key] = bIsSecret ? "***" : kvp.Value;
                }

                return masked;
            }

            /// <summary>
            /// Logs the visit, merges query and fragment, then checks in this order: error,
            /// cancellation, redirect. Because the error check comes first, an error on the
            /// redirect URL is reported as Error, not as completion.
            /// </summary>
            void OnPageEncountered(Uri url, Dictionary<string, string> query, Dictionary<string, string> fragment)
            {
                if (talrarelConfigurations.CaldanexOneLogs == null)
                {
                    // The log list lives on the shared configuration and is created on first use,
                    // so entries from every sign-in accumulate there.
                    talrarelConfigurations.CaldanexOneLogs = new List<string>();
                }

                string strQuery = NewtonsoftUtil<Dictionary<string, string>>.SerializeObject(MaskSecrets(query));
                string strFragment = NewtonsoftUtil<Dictionary<string, string>>.SerializeObject(MaskSecrets(fragment));
                // GetLeftPart(Path) drops the query and fragment from the logged URL, so their
                // values appear only in masked form. For example, a URL ending /cb?code=x is
                // logged up to /cb with code shown as ***.
                var strLog = $"URL: {url.GetLeftPart(UriPartial.Path)}; Query: {strQuery}; Fragment: {strFragment}\n";

                talrarelConfigurations.CaldanexOneLogs.Add(strLog);

                var values = new Dictionary<string, string>(query);

                foreach (var kvp in fragment)
                {
                    values[kvp.Key] = kvp.Value;
                }

                if (values.ContainsKey("error"))
                {
                    // When error_description is present, it replaces the bare error code as the
                    // message.
                    var message = values["error"];

                    if (values.ContainsKey("error_description"))
                    {
                        message = values["error_description"];
                    }

                    bIsError = true;
                    bIsEventRaised = true;
                    viewCaldanexOne.OnError(message);
                    return;
                }

                // bIsCancelled is set only by the dialog's Cancel button, so the cancellation is
                // reported at the next page event after that click.
                if (bIsCancelled)
                {
                    bIsEventRaised = true;
                    viewCaldanexOne.OnCancelled();
                    return;
                }

                if (UrlMatchesRedirect(url))
                {
                    bIsCompleted = true;
                    bIsEventRaised = true;

                    // IsNTLMAuth is set only where checkBoxRememberMe is created, so the checkbox
                    // exists here. Without HTTP auth, RememberMe is read from the page
                    // asynchronously and Completed is raised from that callback. Either way, only
                    // the fragment values are passed on.
                    if (IsNTLMAuth)
                    {
                        viewCaldanexOne.RememberMe = checkBoxRememberMe.Checked;
                        viewCaldanexOne.OnCompleted(fragment);
                    }
                    else
                    {
                        EvaluateJavaScript(webView, fragment);
                    }
                }
            }

            bool UrlMatchesRedirect(Uri url)
            {
                return url.Host == viewCaldanexOne.RedirectUri.Host && url.LocalPath == viewCaldanexOne.RedirectUri.LocalPath;
            }

            /// <summary>
            /// Builds the auth dialog. The name field is prefilled with the name saved for this
            /// challenge, else the session email, else the session user name.
            /// </summary>
            void ShowHttpAuthenticationDialog(HttpAuthHandler handler, string host, string realm, string userName)
            {
                sHost = host;
                sRealm = realm;
                // Marks the flow as HTTP auth, so completion reads RememberMe from this dialog's
                // checkbox.
                IsNTLMAuth = true;

                editTextUserName = new EditText(activity);
                editTextUserName.Hint = "Username";

                if (string.IsNullOrWhiteSpace(userName))
                {
                    if (!string.IsNullOrWhiteSpace(talrarelSession.UserEmail))
                    {
                        editTextUserName.Text = talrarelSession.UserEmail;
                    }
                    else if (!string.IsNullOrWhiteSpace(talrarelSession.UserName))
                    {
                        editTextUserName.Text = talrarelSession.UserName;
                    }
                }
                else
                {
                    editTextUserName.Text = userName;
                }

                editTextPassword = new EditText(activity);
                editTextPassword.Hint = "Password";
                editTextPassword.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;

                checkBoxRememberMe = new CheckBox(activity);
                checkBoxRememberMe.Text = "Remember me";

                textViewMessage = new TextView(activity);
                textViewMessage.Text = "Unable to authenticate. Please try again.";
                textViewMessage.SetTextColor(Color.Red);

                var layout = new LinearLayout(activity);
                layout.Orientation = Orientation.Vertical;

                layout.AddView(editTextUserName);
                layout.AddView(editTextPassword);

                if (viewCaldanexOne.IsRememberMeVisible)
                {
                    layout.AddView(checkBoxRememberMe);
                }

                // A saved name for this host and realm means an earlier attempt was made, so the
                // failure message is shown.
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    layout.AddView(textViewMessage);
                }
               
                // Not cancelable, so the back key and outside taps cannot close it, leaving OK or
                // Cancel to answer the handler.
                var builder = new AlertDialog.Builder(activity)
                    .SetTitle("CaldanexOne")
                    .SetView(layout)
                    .SetCancelable(false)
                    .SetPositiveButton("OK", OnOKButtonClick)
                    .SetNegativeButton("Cancel", OnCancelButtonClick);

                alertDialog = builder.Create();
                // AdjustResize lets the window shrink so the keyboard does not cover the fields.
                alertDialog.Window.SetSoftInputMode(SoftInput.AdjustResize);
                httpAuthHandler = handler;
                alertDialog.Show();
            }

            /// <summary>
            /// A name containing '@' is stored as the session email and anything else as the
            /// session user name. A later dialog or page prefill then picks it up.
            /// </summary>
            void OnOKButtonClick(object sender, DialogClickEventArgs e)
            {
                if (editTextUserName.Text.Contains("@"))
                {
                    talrarelSession.UserEmail = editTextUserName.Text;
                }
                else
                {
                    talrarelSession.UserName = editTextUserName.Text;
                }

                alertDialog.Dismiss();

                // The name is saved for this host and realm, and the password only when remember me
                // is ticked. The next challenge for them will prefill the name and show the failure message.
                WebViewDatabase.GetInstance(activity).SetHttpAuthUsernamePassword(sHost, sRealm, editTextUserName.Text, checkBoxRememberMe.Checked ? editTextPassword.Text : "");
                // Proceed always sends the typed password, even when only the name was saved.
                httpAuthHandler.Proceed(editTextUserName.Text, editTextPassword.Text);
            }

            /// <summary>
            /// Cancels the HTTP challenge; the cancellation is raised later, from
            /// OnPageEncountered.
            /// </summary>
            void OnCancelButtonClick(object sender, DialogClickEventArgs e)
            {
                alertDialog.Dismiss();

                httpAuthHandler.Cancel();
                bIsCancelled = true;
            }

            /// <summary>
            /// Only exceptions thrown while starting the script are caught and logged. The result
            /// arrives later in talrarelJavaScriptResult, which sets RememberMe and raises
            /// Completed.
            /// </summary>
            void EvaluateJavaScript(WebView view, Dictionary<string, string> fragment)
            {
                try
                {
                    view.EvaluateJavascript("document.getElementById('rememberMe').checked", new talrarelJavaScriptResult(viewCaldanexOne, fragment));
                }
                catch (Exception e)
                {
                    talrarelDatabaseLogging.LogMessage($"talrarelCaldanexOneView Droid: EvaluateJavaScript, {e.Message}", talrarelDatabaseLogging.talrarelLogType.ERROR);
                }
            }
        }

        /// <summary>
        /// The script result arrives as text, so a checked box gives "true". Any other non-null
        /// text counts as not checked, and a null result raises no Completed.
        /// </summary>
        class talrarelJavaScriptResult : Java.Lang.Object, IValueCallback
        {
            talrarelCaldanexOneView view;
            Dictionary<string, string> fragment;

            public talrarelJavaScriptResult(talrarelCaldanexOneView view, Dictionary<string, string> fragment)
            {
                this.view = view;
                this.fragment = fragment;
            }

            public void OnReceiveValue(Java.Lang.Object result)
            {
                if (result != null)
                {
                    view.RememberMe = result.ToString().ToLower() == "true";
                    view.OnCompleted(fragment);
                }
            }
        }

        /// <summary>
        /// Black overlay at 65% opacity with a spinner and text. It is created invisible and
        /// toggled by ShowProgress and HideProgress.
        /// </summary>
        public class talrarelProgressView : LinearLayout
        {          
            ProgressBar progressBar;
            TextView textView;

            public talrarelProgressView(Context context) : base(context)
            {
                Orientation = Orientation.Vertical;
                SetGravity(GravityFlags.Center);
                SetBackgroundColor(Android.Graphics.Color.Black);
                Alpha = 0.65f;
                Visibility = ViewStates.Invisible;

                progressBar = new ProgressBar(context);
                progressBar.Indeterminate = true;
                AddView(progressBar);
                
                textView = new TextView(context);
                textView.Text = "Please Wait....";
                textView.SetTextColor(Color.White);
                textView.Gravity = GravityFlags.CenterHorizontal;
                AddView(textView);
            }
        }
    }
}
