/*
 * Hosts the Xamarin.Forms app as its single Android activity and republishes Android callbacks to
 * the shared code. Activity and permission results are raised as the ActivityResult and
 * PermissionResult events, and a pending WebView file-chooser callback is answered from the
 * activity result. Intents that reach the running activity are checked for two payloads: profile
 * text shared through a content URI is read and imported, and push-notification extras are copied
 * into a string dictionary and handed to the app.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Content;
using Android.Runtime;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms.Platform.Android;
using Android.Webkit;
using TALRAREL.Mobile.Droid.Utils;
using Android.Net;
using Java.IO;
using TALRAREL.Mobile.BaseApp;
using static TALRAREL.Mobile.Utils.talrarelDatabaseLogging;
using System.IO;

namespace TALRAREL.Mobile.Droid
{
  /// <summary>
  /// Carries the arguments of OnActivityResult to ActivityResult subscribers unchanged.
  /// </summary>
  public class ActivityResultEventArgs : System.EventArgs
  {
    public int RequestCode { get; set; }
    public global::Android.App.Result ResultCode { get; set; }
    public global::Android.Content.Intent Data { get; set; }
  }

  /// <summary>
  /// Carries the arguments of OnRequestPermissionsResult to PermissionResult subscribers unchanged.
  /// </summary>
  public class PermissionResultEventArgs : System.EventArgs
  {
    public int RequestCode { get; set; }
    public string[] Permissions { get; set; }
    public global::Android.Content.PM.Permission[] GrantResults { get; set; }
  }

  [Activity(Label = "Electronic Registration", Theme = "@style/SplashTheme",
    Icon = "@drawable/icon2", LaunchMode = LaunchMode.SingleTop,
    ScreenOrientation = ScreenOrientation.Portrait,
    ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize | ConfigChanges.ScreenLayout | ConfigChanges.LocaleLayoutDirection)]
  public class talrarelMainActivity : FormsAppCompatActivity
  {
    /// <summary>
    /// Both events start with an empty delegate, so they can be raised without a null check even
    /// when nobody has subscribed.
    /// </summary>
    public event EventHandler<ActivityResultEventArgs> ActivityResult = delegate { };
    public event EventHandler<PermissionResultEventArgs> PermissionResult = delegate { };
    /// <summary>
    /// Must be non-null for a file-chooser result to be delivered, and becomes the chosen file when
    /// the chooser returns Ok with no Intent data.
    /// </summary>
    internal static global::Android.Net.Uri WEBVIEWIMAGEPATH;
    internal static int WEBVIEWFILECHOOSER_REQUESTCODE = 1;
    /// <summary>
    /// Pending WebView file-chooser callback; it is cleared after every answer so it is never
    /// answered twice.
    /// </summary>
    internal IValueCallback iValueCallBack;

    protected override void OnCreate(Bundle savedInstanceState)
    {
      // A builder with no settings gives a VM policy with no checks, replacing any VM policy
      // already set.
      var builder = new StrictMode.VmPolicy.Builder();
      StrictMode.SetVmPolicy(builder.Build());

      base.OnCreate(savedInstanceState);

      // Registers this activity before the status bar height is read, so code that reads the
      // current activity sees it from creation on.
      talrarelCurrentActivity.Current.Init(this, savedInstanceState);

      int resId = Resources.GetIdentifier("status_bar_height", "dimen", "android");
      // Converts pixels to density-independent units, truncating the result: 72 px at density 3.0
      // gives 24.
      BaseApp.talrarelConfigurations.StatusBarHeight = (int)(Resources.GetDimensionPixelSize(resId) / Resources.DisplayMetrics.Density);
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
      // Subscribers are told about every request code before the file-chooser handling runs.
      ActivityResult(this, new ActivityResultEventArgs { RequestCode = requestCode, ResultCode = resultCode, Data = data });

      if (requestCode == WEBVIEWFILECHOOSER_REQUESTCODE)
      {
        if (WEBVIEWIMAGEPATH == null)
          return;
        if (iValueCallBack == null)
          return;

        global::Android.Net.Uri[] results = null;
        try
        {
          if (resultCode == Result.Ok)
          {
            // Ok with no Intent data is answered with WEBVIEWIMAGEPATH; Ok with data uses the
            // returned URI; any other result code passes null, meaning no file was chosen.
            if (data == null)
              results = new global::Android.Net.Uri[] { WEBVIEWIMAGEPATH };
            else
              results = new global::Android.Net.Uri[] { data.Data };
          }
          else
            results = null;
        }
        catch (Exception exc1)
        {
          LogMessage(exc1.Message, talrarelLogType.ERROR, "", "", "", "");
        }

        iValueCallBack.OnReceiveValue(results);
        iValueCallBack = null;
      }
      else
      {
        // Any other request code cancels a file chooser that is still waiting, by answering it
        // with null.
        if (iValueCallBack == null)
          return;
        iValueCallBack.OnReceiveValue(null);
        iValueCallBack = null;
      }
    }

    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
    {
      base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
      // An empty result array is not forwarded, so subscribers can read the first grant result
      // without a length check.
      if (grantResults.Length > 0)
        PermissionResult(this, new PermissionResultEventArgs { RequestCode = requestCode, Permissions = permissions, GrantResults = grantResults });
    }

    protected override void OnDestroy()
    {
      try
      {
        base.OnDestroy();
      }
      catch
      {
      }
    }

    /// <summary>
    /// With SingleTop launch mode, an intent sent while this activity is on top arrives here
    /// instead of creating a new instance.
    /// </summary>
    protected override void OnNewIntent(Intent intent)
    {
      base.OnNewIntent(intent);

      ImportProfilesFromContent(intent);

      //Process the push notification content
      Dictionary<String, String> pushData = new Dictionary<string, string>();
      if (intent != null)
      {
        //Captured the Push Notification Content
        global::Android.OS.Bundle myBundle = intent?.Extras;
        if (myBundle != null)
        {
          foreach (var value in myBundle.KeySet())
          {
            // Values are stored as text via string.Format, and keys whose value is null are
            // skipped.
            if (!pushData.ContainsKey(value) && myBundle.Get(value) != null)
              pushData.Add(value, string.Format("{0}", myBundle.Get(value)));
          }
        }

        // Check if we need to process it
        try
        {
          talrarelApp.NotificationOpened += (sender, e) =>
          {

          };

          // The marker key is removed before forwarding, so the app receives only the payload
          // fields.
          if (pushData.ContainsKey("IsPushNotification"))
          {
            pushData.Remove("IsPushNotification");
            talrarelApp.OnNotificationOpened(pushData, "");
          }
        }
        catch
        {

        }
      }
    }

    public void ImportProfilesFromContent(Intent intent)
    {
      // Only VIEW intents with a content URI are handled; the whole stream is read as text, and
      // empty content is not imported.
      if (intent?.Action == Intent.ActionView && intent.Scheme == "content")
      {
        try
        {
          if (intent.Data != null)
          {
            global::Android.Net.Uri uri = global::Android.Net.Uri.FromParts(intent.Data.Scheme, intent.Data.SchemeSpecificPart, string.IsNullOrEmpty(intent.Data.Fragment) ? "" : intent.Data.Fragment);

            var input = ContentResolver.OpenInputStream(intent.Data);
            using (StreamReader sr = new StreamReader(input))
            {
              var content = sr.ReadToEnd();

              if (!string.IsNullOrEmpty(content))
                TALRAREL.Mobile.Utils.Util.ImportProfiles(content);
            }
          }
        }
        catch (Exception error)
        {
          // Read or import failures are logged and not rethrown, so a bad file does not stop the
          // intent from being handled.
          talrarelDatabaseLogging.LogMessage(error.Message, talrarelDatabaseLogging.talrarelLogType.ERROR, "", "", "", "");
        }
      }
    }
  }
}
