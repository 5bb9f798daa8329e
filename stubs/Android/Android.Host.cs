// Stand-in for the Android host: the system side of the stand-in, which nothing in the Android projects calls. The program
// that plays the device (stubs/Device, the tests) sets here what Android would know (the app's folder, the
// package, the permissions the user allows, device facts), reads what the app asked of the system
// (activities started, notifications, toasts, dialogs, exit), and does the system's part for the user's
// doings (creates a service of the app, cancels a notification the user opened).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.Host
{
    public static class AndroidHost
    {
        private static readonly object locker = new object();
        private static string appDirectory;
        private static readonly HashSet<string> granted = new HashSet<string>();
        private static readonly HashSet<string> denied = new HashSet<string>();
        private static readonly Dictionary<string, string> content = new Dictionary<string, string>();
        private static readonly List<StartedActivity> startedActivities = new List<StartedActivity>();
        private static readonly List<PostedNotification> notifications = new List<PostedNotification>();
        private static readonly List<string> toasts = new List<string>();
        private static readonly List<Dialog> dialogs = new List<Dialog>();
        private static Application application;

        static AndroidHost()
        {
            SetDefaults();
        }

        #region Settings

        /// <summary>
        /// The app's folder: files, cache, shared storage and assets live under it. Set here, or by
        /// the environment variable FM_APP_DIR; otherwise a folder under the temp folder.
        /// </summary>
        public static string AppDirectory
        {
            get
            {
                var dir = appDirectory;
                if (string.IsNullOrEmpty(dir))
                    dir = System.Environment.GetEnvironmentVariable("FM_APP_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Path.GetTempPath(), "fm-app");
                return Path.GetFullPath(dir);
            }
            set
            {
                appDirectory = value;
                if (application != null)
                    SetHome();
            }
        }

        public static string PackageName { get; set; }

        public static string VersionName { get; set; }

        public static int VersionCode { get; set; }

        /// <summary>
        /// The API level the device runs (Build.VERSION.SdkInt).
        /// </summary>
        public static int SdkVersion { get; set; }

        public static int TargetSdkVersion { get; set; }

        public static string Manufacturer { get; set; }

        public static string Model { get; set; }

        public static string OsRelease { get; set; }

        /// <summary>
        /// The permissions the app's manifest declares; a runtime request for any other is denied
        /// without asking.
        /// </summary>
        public static List<string> RequestedPermissions { get; private set; }

        /// <summary>
        /// Answers a permission prompt for one permission: true allows. When null, the user allows
        /// every prompt.
        /// </summary>
        public static Func<string, bool> PermissionAnswer { get; set; }

        /// <summary>
        /// The activity that the launcher intent of the package starts.
        /// </summary>
        public static Type LauncherActivity { get; set; }

        public static bool IsPowerSaveMode { get; set; }

        public static bool HasFingerprintHardware { get; set; }

        public static bool HasEnrolledFingerprints { get; set; }

        public static bool IsKeyguardSecure { get; set; }

        /// <summary>
        /// What Google Play services report; 0 is success.
        /// </summary>
        public static int PlayServicesStatus { get; set; }

        /// <summary>
        /// The push registration token of the install: made once, at random, and kept in the app's
        /// folder, so a later start has the same one.
        /// </summary>
        public static string FirebaseToken
        {
            get
            {
                var file = Path.Combine(EnsureDirectory(AppDirectory), "push-token");
                if (!File.Exists(file))
                    File.WriteAllText(file, Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"));
                return File.ReadAllText(file);
            }
        }

        #endregion

        #region What the app did

        /// <summary>
        /// The activity most recently created or resumed, until it is destroyed.
        /// </summary>
        public static Activity CurrentActivity { get; internal set; }

        public static event EventHandler<StartedActivity> ActivityStarted;

        public static event EventHandler<PostedNotification> NotificationPosted;

        public static event EventHandler<string> ToastShown;

        public static event EventHandler<Dialog> DialogShown;

        public static event EventHandler<Dialog> DialogDismissed;

        public static event EventHandler<int> ExitRequested;

        /// <summary>
        /// Started and not yet answered or finished, oldest first.
        /// </summary>
        public static IReadOnlyList<StartedActivity> StartedActivities
        {
            get { lock (locker) return startedActivities.ToArray(); }
        }

        public static IReadOnlyList<PostedNotification> Notifications
        {
            get { lock (locker) return notifications.ToArray(); }
        }

        public static IReadOnlyList<string> Toasts
        {
            get { lock (locker) return toasts.ToArray(); }
        }

        public static IReadOnlyList<Dialog> ShowingDialogs
        {
            get { lock (locker) return dialogs.ToArray(); }
        }

        /// <summary>
        /// The status given to JavaSystem.Exit, or null.
        /// </summary>
        public static int? ExitStatus { get; private set; }

        #endregion

        #region Permissions and content

        public static bool IsPermissionGranted(string permission)
        {
            lock (locker)
                return granted.Contains(permission);
        }

        public static void GrantPermission(string permission)
        {
            lock (locker)
            {
                granted.Add(permission);
                denied.Remove(permission);
            }
        }

        public static void RevokePermission(string permission)
        {
            lock (locker)
                granted.Remove(permission);
        }

        /// <summary>
        /// True once the user has refused the permission and not allowed it since.
        /// </summary>
        public static bool WasPermissionDenied(string permission)
        {
            lock (locker)
                return denied.Contains(permission);
        }

        /// <summary>
        /// Makes a content URI of another app (a gallery pick, a shared profile) readable as the
        /// given file. With "_id=?" queries the row's URI is the collection URI plus "/" + id.
        /// </summary>
        public static void RegisterContent(string uri, string filePath)
        {
            lock (locker)
                content[uri] = filePath;
        }

        /// <summary>
        /// The file behind a file: URI, a URI of this app's file provider, or a registered content
        /// URI; null for anything else.
        /// </summary>
        public static string GetPathForUri(Android.Net.Uri uri)
        {
            if (uri == null)
                return null;
            if ("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
                return uri.Path;
            lock (locker)
            {
                if (content.TryGetValue(uri.ToString(), out var path))
                    return path;
            }
            if ("content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase)
                && uri.Authority != null && uri.Authority.EndsWith(".fileprovider", StringComparison.Ordinal)
                && uri.Path != null && uri.Path.StartsWith(AndroidX.Core.Content.FileProvider.RootPath + "/", StringComparison.Ordinal))
                return uri.Path.Substring(AndroidX.Core.Content.FileProvider.RootPath.Length);
            return null;
        }

        #endregion

        #region Services and notifications

        /// <summary>
        /// Creates a service of the app as the system does for an intent that names it: attached to
        /// the application's context.
        /// </summary>
        public static Service CreateService(Type serviceType)
        {
            var service = (Service)Activator.CreateInstance(serviceType);
            service.AttachBaseContext(Application);
            return service;
        }

        /// <summary>
        /// The notification leaves the list, as when the user opens one that cancels itself.
        /// </summary>
        public static void CancelNotification(int id)
        {
            lock (locker)
                notifications.RemoveAll(n => n.Id == id);
        }

        #endregion

        /// <summary>
        /// Back to a fresh device: default settings, no permissions, no records. The app folder
        /// setting and the application object (one per process) are kept.
        /// </summary>
        public static void Reset()
        {
            lock (locker)
            {
                granted.Clear();
                denied.Clear();
                content.Clear();
                startedActivities.Clear();
                notifications.Clear();
                toasts.Clear();
                dialogs.Clear();
            }
            SetDefaults();
            CurrentActivity = null;
            ExitStatus = null;
            Android.App.NotificationManager.Instance.Clear();
            Firebase.Messaging.FirebaseMessaging.Instance.Clear();
        }

        private static void SetDefaults()
        {
            PackageName = "facilitymanager.droid";
            VersionName = "1.0";
            VersionCode = 1;
            SdkVersion = 33;
            TargetSdkVersion = 33;
            Manufacturer = "Generic";
            Model = "Android stand-in";
            OsRelease = "13";
            RequestedPermissions = ManifestPermissions() ?? new List<string>
            {
                Manifest.Permission.Camera,
                Manifest.Permission.ReadExternalStorage,
                Manifest.Permission.WriteExternalStorage,
                Manifest.Permission.AccessCoarseLocation,
                Manifest.Permission.AccessFineLocation,
                Manifest.Permission.CallPhone,
                Manifest.Permission.SendSms,
                Manifest.Permission.RecordAudio,
                Manifest.Permission.UseFingerprint
            };
            PermissionAnswer = null;
            IsPowerSaveMode = false;
            HasFingerprintHardware = false;
            HasEnrolledFingerprints = false;
            IsKeyguardSecure = false;
            PlayServicesStatus = 0;
        }

        /// <summary>
        /// The uses-permission names of the app's manifest, AndroidManifest.xml beside the program
        /// (FacilityManager.Droid ships it there), or null when there is none.
        /// </summary>
        private static List<string> ManifestPermissions()
        {
            var path = Path.Combine(System.AppContext.BaseDirectory, "AndroidManifest.xml");
            if (!File.Exists(path))
                return null;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            return XDocument.Load(path).Root.Elements("uses-permission")
                .Select(e => (string)e.Attribute(android + "name"))
                .Where(name => !string.IsNullOrEmpty(name))
                .ToList();
        }

        #region Used by the stand-in

        /// <summary>
        /// Made when the app first needs it, i.e. when its process starts. As the Android runtime
        /// does, the process's HOME (Environment.SpecialFolder.Personal) becomes the app's files
        /// folder.
        /// </summary>
        internal static Application Application
        {
            get
            {
                lock (locker)
                {
                    if (application == null)
                    {
                        application = new Application();
                        SetHome();
                    }
                    return application;
                }
            }
        }

        private static void SetHome()
        {
            System.Environment.SetEnvironmentVariable("HOME", FilesDirectory);
            // .NET on Linux gives XDG_DOCUMENTS_DIR (else HOME/Documents) for Personal.
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", FilesDirectory);
        }

        internal static string FilesDirectory => EnsureDirectory(Path.Combine(AppDirectory, "files"));

        internal static string CacheDirectory => EnsureDirectory(Path.Combine(AppDirectory, "cache"));

        internal static string ExternalStorageDirectory => EnsureDirectory(Path.Combine(AppDirectory, "external"));

        internal static string AssetsDirectory => Path.Combine(AppDirectory, "assets");

        internal static string GetExternalFilesDirectory(string type)
        {
            var dir = Path.Combine(ExternalStorageDirectory, "Android", "data", PackageName, "files");
            return EnsureDirectory(string.IsNullOrEmpty(type) ? dir : Path.Combine(dir, type));
        }

        private static string EnsureDirectory(string dir)
        {
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static void OnActivityStarted(Context source, Intent intent, int requestCode)
        {
            var started = new StartedActivity(source, intent, requestCode);
            lock (locker)
                startedActivities.Add(started);
            ActivityStarted?.Invoke(null, started);
        }

        /// <summary>
        /// An answered or finished request leaves the list.
        /// </summary>
        internal static void OnActivityAnswered(Activity activity, int requestCode)
        {
            lock (locker)
                startedActivities.RemoveAll(s => s.Source == activity && s.RequestCode == requestCode && requestCode >= 0);
        }

        internal static void OnNotificationPosted(int id, Notification notification)
        {
            var posted = new PostedNotification(id, notification);
            lock (locker)
            {
                notifications.RemoveAll(n => n.Id == id);
                notifications.Add(posted);
            }
            NotificationPosted?.Invoke(null, posted);
        }

        internal static void OnToastShown(string text)
        {
            lock (locker)
                toasts.Add(text);
            ToastShown?.Invoke(null, text);
        }

        internal static void OnDialogShown(Dialog dialog)
        {
            lock (locker)
            {
                if (dialogs.Contains(dialog))
                    return;
                dialogs.Add(dialog);
            }
            DialogShown?.Invoke(null, dialog);
        }

        internal static void OnDialogDismissed(Dialog dialog)
        {
            lock (locker)
            {
                if (!dialogs.Remove(dialog))
                    return;
            }
            DialogDismissed?.Invoke(null, dialog);
        }

        internal static void RequestExit(int status)
        {
            ExitStatus = status;
            ExitRequested?.Invoke(null, status);
        }

        /// <summary>
        /// Answers a runtime permission request as the system does: granted ones stay granted,
        /// undeclared ones are denied, the rest go to PermissionAnswer. The result reaches the
        /// activity later, on the caller's synchronization context when it has one.
        /// </summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var results = new Android.Content.PM.Permission[permissions.Length];
            for (int i = 0; i < permissions.Length; i++)
            {
                var permission = permissions[i];
                bool allow;
                if (IsPermissionGranted(permission))
                    allow = true;
                else if (!RequestedPermissions.Contains(permission))
                    allow = false;
                else
                {
                    var answer = PermissionAnswer;
                    allow = answer == null || answer(permission);
                    lock (locker)
                    {
                        if (allow)
                        {
                            granted.Add(permission);
                            denied.Remove(permission);
                        }
                        else
                            denied.Add(permission);
                    }
                }
                results[i] = allow ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
            }

            var names = (string[])permissions.Clone();
            var context = SynchronizationContext.Current;
            if (context != null)
                context.Post(_ => activity.OnRequestPermissionsResult(requestCode, names, results), null);
            else
                activity.OnRequestPermissionsResult(requestCode, names, results);
        }

        #endregion
    }

    /// <summary>
    /// An activity the app asked the system to start; RequestCode is -1 for StartActivity.
    /// </summary>
    public sealed class StartedActivity
    {
        internal StartedActivity(Context source, Intent intent, int requestCode)
        {
            Source = source;
            Intent = intent;
            RequestCode = requestCode;
        }

        public Context Source { get; }

        public Intent Intent { get; }

        public int RequestCode { get; }
    }

    public sealed class PostedNotification
    {
        internal PostedNotification(int id, Notification notification)
        {
            Id = id;
            Notification = notification;
        }

        public int Id { get; }

        public Notification Notification { get; }
    }

    /// <summary>
    /// A value that isn't a Java object, handed out as one (Bundle.Get); ToString gives its text.
    /// </summary>
    internal sealed class BoxedValue : Java.Lang.Object
    {
        private BoxedValue(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public static Java.Lang.Object Wrap(object value)
        {
            if (value == null)
                return null;
            return value as Java.Lang.Object ?? new BoxedValue(value);
        }

        public override string ToString()
        {
            return Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
