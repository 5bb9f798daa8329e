/*
 * Renders a custom web viewer element as an Android WebView with JavaScript, DOM storage and popup
 * windows enabled. A nested WebViewClient turns page start and finish into the element's
 * navigating and navigated events. On each finished page it runs the element's JavaScript together
 * with a script that scrolls focused inputs into view. It also answers HTTP authentication
 * challenges, either from stored credentials or from a username and password dialog. A nested
 * WebChromeClient opens a file or camera chooser for upload fields and shows popup windows as
 * overlays with a close button. It reports a closed popup back to the element.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Lang;
using Java.Net;
using Org.Apache.Http.Impl.Client;
using System;
using System.Threading.Tasks;
using TALRAREL.Mobile.Droid.Renderers;
using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;
using View = Android.Views.View;
using WebView = Android.Webkit.WebView;
using Color = Xamarin.Forms.Color;
using Button = Android.Widget.Button;
using System.Collections.Generic;
using System.Linq;
using Java.Interop;
using Java.Security;
using TALRAREL.Mobile.Controls;
using static TALRAREL.Mobile.Utils.Theme;
using Xamarin.Forms.Platform.Android;


[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelWebViewer), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelWebViewerRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelWebViewerRenderer : ViewRenderer<talrarelWebViewer, WebView>
    {
        WebView webView;
        Context _context;
        public talrarelWebViewerRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<talrarelWebViewer> e)
        {
            base.OnElementChanged(e);
            // The native WebView and its clients are built only once; later element changes reuse
            // them.
            if (Control == null)
            {
                webView = new WebView(_context);

                webView.Settings.JavaScriptEnabled = true;
                // Multiple-window support is what makes the page's window.open calls reach
                // OnCreateWindow in the chrome client.
                webView.Settings.SetSupportMultipleWindows(true);
                webView.Settings.DomStorageEnabled = true;
                webView.Settings.SaveFormData = true;
                webView.Settings.AllowContentAccess = true;
                webView.Settings.AllowFileAccess = true; webView.Settings.AllowFileAccessFromFileURLs = false;
                webView.Settings.AllowUniversalAccessFromFileURLs = false;
                webView.Settings.SetSupportZoom(true);
                var talrarelWebChromeClient = new talrarelWebChromeClient(_context);
                // Closing a popup triggers the element's popup-closed handler with this renderer
                // as the argument.
                talrarelWebChromeClient.PopupClosed += (object sender, EventArgs args) =>
                {
                    e.NewElement.InitiatePopupClosedEventHandler(this);
                };
                webView.SetWebChromeClient(talrarelWebChromeClient);

                
                var talrarelWebViewClient = new talrarelWebViewClient(e.NewElement, _context);
                webView.SetWebViewClient(talrarelWebViewClient);

                SetNativeControl(webView);
                // The field is re-read from Control so both references point at the view the base
                // renderer now holds.
                this.webView = Control;

                
            }

            if (e.NewElement != null)
            {
                // The Uri is loaded on every element change in which it is non-null.
                if (e.NewElement.Uri != null)
                {
                    Control.LoadUrl(e.NewElement.Uri);
                }
                
               

                // Each new element gets a handler that sends its GoBack requests to the native
                // view's history.
                e.NewElement.GoBackEventHandler += (object sender, EventArgs args) =>
                {
                    Control.GoBack();
                };
            }
            if (Control != null && e.NewElement != null && !string.IsNullOrEmpty(e.NewElement.AccessibilityID))
            {
                Control.ContentDescription = e.NewElement.AccessibilityID;
            }
        }

        /// <summary>
        /// Answers HTTP authentication for the page and forwards page start and finish to the
        /// element as Xamarin.Forms navigation events.
        /// </summary>
        private class talrarelWebViewClient : WebViewClient
        {
            talrarelWebViewer webViewer;
            Context _context;
            HttpAuthHandler _httpAuthHandler;
            string _host;
            string _realm;
            EditText etUserName, etPassword;
            Android.App.AlertDialog _dialog;

            public talrarelWebViewClient(talrarelWebViewer webView, Context context)
            {
                _context = context;
                webViewer = webView;
            }

            public override void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm)
            {
                // The handler, host and realm are kept in fields so that the dialog's OK and
                // Cancel callbacks can complete the same challenge later.
                _httpAuthHandler = handler;
                _host = host;
                _realm = realm;

                // Stored credentials are used without prompting only when both the username and
                // the password are non-blank and the server has not refused them for this request.
                var credentials = WebViewDatabase.GetInstance(_context).GetHttpAuthUsernamePassword(host, realm);
                // Anything other than an array of at least two entries counts as no stored
                // credentials, giving empty strings for both values.
                var userName = credentials != null && credentials.Length > 1 ? credentials[0] : string.Empty;
                var password = credentials != null && credentials.Length > 1 ? credentials[1] : string.Empty;

                if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password) || !handler.UseHttpAuthUsernamePassword())
                {
                    // A non-blank stored username with a blank or refused password shows the dialog
                    // with the failure message and the username filled in.
                    ShowHttpAuthenticationDialog(userName);
                }
                else
                {
                    // Valid stored credentials answer the challenge without showing any UI.
                    handler.Proceed(userName, password);
                }
            }

            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);

                // Every page start, including redirects and frame-independent loads reported by
                // Android, is raised as a NewPage navigation.
                var args = new WebNavigatingEventArgs (WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                webViewer.OnNavigating(args);
            }

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                // The finished page is always reported as a success; this method sees no load
                // errors.
                WebNavigatedEventArgs args = new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success);
                webViewer.OnNavigated(args);
                // The injected handler scrolls the window to 20 pixels above the focused field by
                // using $, so it only scrolls on pages where $ is defined.
                string script = " javascript:  function hasFocus() { window.scrollTo(0,$(this).offset().top - 20);  } ";
                script += " var input = document.querySelectorAll('input'); ";
                script += " for (var i = 0; i < input.length; i++)\t{ input[i].removeEventListener('focus', hasFocus, false); input[i].addEventListener('focus', hasFocus, false); } ";
                script += " var textAreaInput = document.querySelectorAll('textarea'); ";
                script += "\tfor (var i = 0; i < textAreaInput.length; i++) { textAreaInput[i].removeEventListener('focus', hasFocus, false); textAreaInput[i].addEventListener('focus', hasFocus, false); } ";

                // The script is appended to the element's JavaScript property rather than kept
                // apart, so each finished page adds another copy and the whole accumulated text is
                // evaluated.
                if (webViewer.JavaScript != null)
                    webViewer.JavaScript = webViewer.JavaScript + script;
                else
                    webViewer.JavaScript = script;
                view.EvaluateJavascript(webViewer.JavaScript, null);

            }

            void ShowHttpAuthenticationDialog(string userName)
            {
                // The input fields are stored so that the OK callback can read what the user
                // typed.
                etUserName = new EditText(_context);
                etUserName.Hint = "Username";
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    etUserName.Text = userName;
                }

                etPassword = new EditText(_context);
                etPassword.Hint = "Password";
                // Combining the text class with the password variation masks the typed characters.
                etPassword.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;

                var tvFailedMessage = new TextView(_context);
                tvFailedMessage.Text = "Unable to authenticate. Please try again.";
                tvFailedMessage.SetTextColor(Color.Red.ToAndroid());

                var layout = new LinearLayout(_context);
                layout.Orientation = Orientation.Vertical;
                layout.AddView(etUserName);
                layout.AddView(etPassword);
                // The failure line appears only when a username is prefilled, which is the case
                // where stored or earlier credentials did not work.
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    layout.AddView(tvFailedMessage);
                }

                // The dialog cannot be dismissed by back or outside taps, so every challenge ends
                // in either Proceed or Cancel.
                var alertDialogBuilder = new Android.App.AlertDialog.Builder(_context).SetTitle("CaldanexOne")
                                                                          .SetView(layout)
                                                                          .SetCancelable(false)
                                                                          .SetPositiveButton("OK", OnOKButtonClick)
                                                                          .SetNegativeButton("Cancel", OnCancelButtonClick);

                _dialog = alertDialogBuilder.Create();
                // The soft keyboard opens with the dialog so the user can type at once.
                _dialog.Window.SetSoftInputMode(SoftInput.StateVisible);

                _dialog.Show();
            }

            void OnOKButtonClick(object sender, DialogClickEventArgs e)
            {
                _dialog.Dismiss();

                // The typed values are stored for this host and realm before proceeding, so the
                // next challenge can use them without prompting; blank entries are stored and sent
                // as they are.
                WebViewDatabase.GetInstance(_context).SetHttpAuthUsernamePassword(_host, _realm, etUserName.Text, etPassword.Text);
                _httpAuthHandler.Proceed(etUserName.Text, etPassword.Text);
            }

            void OnCancelButtonClick(object sender, DialogClickEventArgs e)
            {
                _dialog.Dismiss();
                // Cancelling the handler makes the WebView show the server's unauthorized
                // response.
                _httpAuthHandler.Cancel();
            }
        }


        /// <summary>
        /// Handles file upload fields and popup windows; the context it is given must be the app's
        /// main activity, because both overrides cast it.
        /// </summary>
        private class talrarelWebChromeClient : WebChromeClient
        {
            Context _context;
            public event EventHandler PopupClosed;
            public talrarelWebChromeClient(Context context)
            {
                _context = context;
            }

            public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
            {
                // The cast fails unless the context is the main activity; that failure is outside
                // the try block.
                talrarelMainActivity activity = (talrarelMainActivity)_context;

                try
                {
                    // The callback is handed to the activity, which receives the chooser's result
                    // for WEBVIEWFILECHOOSER_REQUESTCODE through StartActivityForResult.
                    activity.iValueCallBack = filePathCallback;
                    var cameraIntentList = new List<Intent>();
                    Java.IO.File imageStorageDir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(
                                Android.OS.Environment.DirectoryDcim), "appName");
                    imageStorageDir.Mkdirs();
                    // The file name uses only the millisecond component of the current time, for
                    // example IMG_417.jpg, inside an "appName" folder under the public DCIM
                    // directory.
                    var mImageFilePath = imageStorageDir + Java.IO.File.Separator + "IMG_" + DateTime.Now.Millisecond + ".jpg";
                    Java.IO.File file = new Java.IO.File(mImageFilePath);
                    // The capture path is kept in a static field so the activity can find the
                    // photo after the camera returns.
                    talrarelMainActivity.WEBVIEWIMAGEPATH = Android.Net.Uri.FromFile(file);
                    // get camera images
                    Intent i = new Intent(Intent.ActionGetContent);
                    i.AddCategory(Intent.CategoryOpenable);
                    i.SetType("*/*");
                    // The camera intent writes its photo to that path and is offered as an extra
                    // choice next to the open-document intent, which accepts any MIME type.
                    Intent captureIntent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
                    captureIntent.PutExtra(Android.Provider.MediaStore.ExtraOutput, talrarelMainActivity.WEBVIEWIMAGEPATH);
                    cameraIntentList.Add(captureIntent);
                    //Create Chooser.
                    Intent chooserIntent = Intent.CreateChooser
                    (i, "File Chooser");
                    chooserIntent.PutExtra(Intent.ExtraInitialIntents, cameraIntentList.ToArray());
                    activity.StartActivityForResult(chooserIntent,
                    talrarelMainActivity.WEBVIEWFILECHOOSER_REQUESTCODE);
                }
                catch (System.Exception ex)
                {
                    talrarelDatabaseLogging.LogMessage(ex.Message, talrarelDatabaseLogging.talrarelLogType.ERROR);
                }
                // True is returned even when an exception was logged, so the WebView treats the
                // request as handled in both cases.
                return true;
            }

            /// <summary>
            /// Builds a full-size overlay with a white header holding a close button above a new
            /// WebView, attaches it on top of the calling view and hands the new WebView back
            /// through resultMsg so the popup's content loads into it.
            /// </summary>
            public override bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Android.OS.Message resultMsg)
            {
                // the LinearLayout is the container for the webview
                LinearLayout mainLayout = new LinearLayout((Android.App.Activity)_context)
                {
                    LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent),
                    ScrollY = 0,
                };

                mainLayout.SetVerticalGravity(GravityFlags.Start);
                LinearLayout headerView = new LinearLayout(_context)
                {
                    LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent),
                };
                headerView.SetBackgroundColor(Color.White.ToAndroid());
                headerView.SetGravity(GravityFlags.End);
                mainLayout.Orientation = Orientation.Vertical;
                mainLayout.AddView(headerView);
                WebView webViewPopup = new WebView(_context) { LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent) };
                webViewPopup.Settings.JavaScriptEnabled = true;
                webViewPopup.Settings.SetSupportMultipleWindows(true);
                // A plain WebViewClient keeps the popup's links inside the popup view instead of
                // sending them to another app.
                webViewPopup.SetWebViewClient(new WebViewClient());
                mainLayout.AddView(webViewPopup);

                Button button = new Button(_context)
                {
                    Text = "Close  [X]",
                };

                button.SetBackgroundColor(Color.Transparent.ToAndroid());
                button.SetBackground(SetBorder());
                button.SetForegroundGravity(GravityFlags.End);
                button.SetMinHeight(-1);
                button.SetMinimumHeight(-1);
                button.SetPadding(10, 10, 10, 10);
                button.SetTextSize(Android.Util.ComplexUnitType.Pt, (float)6.00);
                button.SetTextColor(Color.Black.ToAndroid());
                // Closing removes and disposes the overlay and the popup view, reloads the
                // original page and then raises PopupClosed.
                button.Click += ((object o, EventArgs args) =>
                {
                    mainLayout.RemoveFromParent();
                    mainLayout.Dispose();
                    webViewPopup.RemoveFromParent();
                    webViewPopup.Dispose();
                    webViewPopup = null;
                    view.Reload();
                    PopupClosed(this, null);
                });

                headerView.AddView(button);
                view.ScrollBy(0, 0);
                view.ScrollY = 0;
                Task.Delay(5000);
                // The overlay becomes a child of the calling WebView, so it covers the page until
                // it is closed.
                view.AddView(mainLayout);
                // Setting the transport's WebView and sending the message is what connects the new
                // window to webViewPopup; without it the popup content has nowhere to load.
                WebView.WebViewTransport wvTransport = (WebView.WebViewTransport)resultMsg.Obj;
                wvTransport.WebView = webViewPopup;
                resultMsg.SendToTarget();
                return true;
            }


            /// <summary>
            /// Gives the close button a transparent fill with a one-pixel black outline.
            /// </summary>
            Drawable SetBorder()
            {
                GradientDrawable shape = new GradientDrawable();
                shape.SetColor((int)Color.Transparent.ToAndroid());
                shape.SetStroke(1, Color.Black.ToAndroid());
                return shape;
            }
        }
    }
}
