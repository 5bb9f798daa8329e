// Stand-in for the Android host (Mono.Android), namespace Android.Content: Context (the app's folders under
// AndroidHost.AppDirectory, system services, starting activities), Intent carrying its action, data, type,
// flags, categories and extras, and a ContentResolver that reads files, this app's file-provider URIs and the
// content the host registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string FingerprintService = "fingerprint";
        public const string KeyguardService = "keyguard";
        public const string PowerService = "power";
        public const string InputMethodService = "input_method";

        private static readonly PackageManager packageManager = new PackageManager();
        private static readonly ContentResolver contentResolver = new ContentResolver();

        public virtual Context ApplicationContext => AndroidHost.Application;

        public virtual string PackageName => AndroidHost.PackageName;

        public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo(PackageName, (BuildVersionCodes)AndroidHost.TargetSdkVersion);

        public virtual PackageManager PackageManager => packageManager;

        public virtual ContentResolver ContentResolver => contentResolver;

        public virtual Resources Resources => Resources.Shared;

        public virtual AssetManager Assets => AssetManager.Instance;

        public virtual Java.IO.File FilesDir => new Java.IO.File(AndroidHost.FilesDirectory);

        public virtual Java.IO.File CacheDir => new Java.IO.File(AndroidHost.CacheDirectory);

        /// <summary>
        /// The app's own folder on shared storage, or its sub-folder for the given type (e.g.
        /// "Pictures"); created when missing.
        /// </summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            return new Java.IO.File(AndroidHost.GetExternalFilesDirectory(type));
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService:
                    return Android.App.NotificationManager.Instance;
                case FingerprintService:
                    return Android.Hardware.Fingerprints.FingerprintManager.Instance;
                case KeyguardService:
                    return Android.App.KeyguardManager.Instance;
                case PowerService:
                    return PowerManager.Instance;
                case InputMethodService:
                    return Android.Views.InputMethods.InputMethodManager.Instance;
                default:
                    return null;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            AndroidHost.OnActivityStarted(this, intent, -1);
        }

        /// <summary>
        /// Empty body: this stub grants nothing, while Android gives toPackage access to the URI
        /// for the read or write mode in modeFlags.
        /// </summary>
        public virtual void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }
    }

    /// <summary>
    /// Unlike Android's ContextWrapper, this stub forwards nothing to BaseContext; every member
    /// still answers from Context's own AndroidHost-backed implementation.
    /// </summary>
    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(Context @base)
        {
            BaseContext = @base;
        }

        public Context BaseContext { get; private set; }

        /// <summary>
        /// The host attaches a service it creates to the application's context, as the system does.
        /// </summary>
        protected internal virtual void AttachBaseContext(Context @base)
        {
            BaseContext = @base;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        ExcludeFromRecents = 0x800000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";

        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        private readonly List<string> categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>
        /// An explicit intent for the given activity, service or receiver class of this app.
        /// </summary>
        public Intent(Context packageContext, System.Type type)
        {
            // packageContext is ignored here; Android uses its package name together with the
            // class to build the component.
            ComponentType = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public string Scheme => Data?.Scheme;

        public ActivityFlags Flags { get; private set; }

        /// <summary>
        /// A fresh copy on each call, so changes to it do not reach the intent, and an empty list
        /// when there are none; Android returns its own set, or null when the intent has no
        /// categories.
        /// </summary>
        public ICollection<string> Categories => categories.ToList();

        /// <summary>
        /// The class an explicit intent names; null for an implicit one.
        /// </summary>
        public System.Type ComponentType { get; set; }

        /// <summary>
        /// A copy of the extras, or null when there are none.
        /// </summary>
        public Bundle Extras => extras.Count == 0 ? null : new Bundle(extras);

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>
        /// Setting the data clears the type, and setting the type clears the data, as on Android.
        /// </summary>
        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!categories.Contains(category))
                categories.Add(category);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, IParcelable[] value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out var value) ? value as string : null;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;
        }

        public IParcelable[] GetParcelableArrayExtra(string name)
        {
            return extras.TryGetValue(name, out var value) ? value as IParcelable[] : null;
        }

        /// <summary>
        /// An intent that lets the user choose the app for target; target and title travel as
        /// ExtraIntent and ExtraTitle.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            if (title != null)
                chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        public override string ToString()
        {
            // Android's text also lists categories and flags and names the component as
            // package/class; this stub shows only action, data, type and the class's full name.
            return "Intent { act=" + Action + (Data != null ? " dat=" + Data : "") + (Type != null ? " typ=" + Type : "")
                + (ComponentType != null ? " cmp=" + ComponentType.FullName : "") + " }";
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver()
        {
        }

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            return Open(uri, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// What another app (a camera) uses to write into a URI it was given.
        /// </summary>
        public Stream OpenOutputStream(Android.Net.Uri uri)
        {
            return Open(uri, FileMode.Create, FileAccess.Write);
        }

        /// <summary>
        /// Rows for files the host can resolve, with the columns _data (the path), _display_name
        /// and _size; null when no provider knows the URI.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var target = uri;
            // Only a selection of exactly "_id=?" with one argument is honoured, by appending the
            // id to the URI; any other selection and the sort order are ignored, whereas Android
            // passes them to the provider.
            if (selection == "_id=?" && selectionArgs != null && selectionArgs.Length == 1)
                target = ContentUris.WithAppendedId(uri, long.Parse(selectionArgs[0]));
            var path = AndroidHost.GetPathForUri(target);
            if (path == null)
                return null;

            var columns = projection ?? new[] { "_data", "_display_name", "_size" };
            var cursor = new Android.Database.MatrixCursor(columns);
            if (File.Exists(path))
            {
                cursor.AddRow(columns.Select(c => c == "_data" ? path
                    : c == "_display_name" ? Path.GetFileName(path)
                    : c == "_size" ? (object)new FileInfo(path).Length
                    : null).ToArray());
            }
            return cursor;
        }

        private static Stream Open(Android.Net.Uri uri, FileMode mode, FileAccess access)
        {
            var path = AndroidHost.GetPathForUri(uri);
            if (path == null)
                throw new Java.IO.FileNotFoundException("No content provider: " + uri);
            try
            {
                return new FileStream(path, mode, access);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new Java.IO.FileNotFoundException(uri + ": " + ex.Message);
            }
        }
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id)
        {
            var text = contentUri.ToString();
            return Android.Net.Uri.Parse(text + (text.EndsWith("/") ? "" : "/") + id);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }

        public string Label { get; set; }

        public string Name { get; set; }
    }

    public enum DialogButtonType
    {
        Neutral = -3,
        Negative = -2,
        Positive = -1
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}
