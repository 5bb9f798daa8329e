// Stand-in for the Android host (Mono.Android), namespace Android.App: Activity with its lifecycle (driven by
// the host through the Perform* methods, as the system drives it), the application object and its activity
// lifecycle callbacks, dialogs that keep their content and buttons for the host to press, notifications kept
// by the notification manager, pending intents, and the manifest attributes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    public class Activity : ContextWrapper
    {
        private Window window;

        public Activity()
        {
            // An activity runs in its app's process, which the host starts first (its home is the
            // app's files folder).
            _ = AndroidHost.Application;
            Intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
        }

        /// <summary>
        /// The intent that started the activity; the host sets it before PerformCreate.
        /// </summary>
        public Intent Intent { get; set; }

        public Application Application => AndroidHost.Application;

        public Window Window => window ??= new Window(this);

        /// <summary>
        /// The host keeps no focus across the window, so no view has it.
        /// </summary>
        public View CurrentFocus => null;

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        public void SetContentView(View view)
        {
            Window.SetContentView(view);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Window.DecorView.FindViewById<T>(id);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            AndroidHost.OnActivityStarted(this, intent, requestCode);
        }

        /// <summary>
        /// Closes an activity this one started with the request code; it gives no result.
        /// </summary>
        public virtual void FinishActivity(int requestCode)
        {
            AndroidHost.OnActivityAnswered(this, requestCode);
        }

        public virtual void Finish()
        {
            // Finish only marks the activity as finishing, unlike Android, which then takes a
            // finishing activity through pause, stop and destroy on its own; in this stub those
            // steps come only when the host calls the Perform methods.
            IsFinishing = true;
        }

        #region Lifecycle, overridden by the app

        /// <summary>
        /// An override that leaves out the base call is not caught here, unlike Android, which
        /// throws SuperNotCalledException when OnCreate and the other lifecycle methods skip their
        /// base call; here that only means the application's lifecycle callbacks are not told.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Application.DispatchActivityCreated(this, savedInstanceState);
        }

        protected virtual void OnStart()
        {
            Application.DispatchActivityStarted(this);
        }

        protected virtual void OnResume()
        {
            Application.DispatchActivityResumed(this);
        }

        protected virtual void OnPause()
        {
            Application.DispatchActivityPaused(this);
        }

        protected virtual void OnStop()
        {
            Application.DispatchActivityStopped(this);
        }

        protected virtual void OnDestroy()
        {
            Application.DispatchActivityDestroyed(this);
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        #endregion

        #region Lifecycle, driven by the host

        public void PerformCreate(Bundle savedInstanceState)
        {
            AndroidHost.CurrentActivity = this;
            OnCreate(savedInstanceState);
        }

        public void PerformStart()
        {
            OnStart();
        }

        public void PerformResume()
        {
            AndroidHost.CurrentActivity = this;
            OnResume();
        }

        public void PerformPause()
        {
            OnPause();
        }

        public void PerformStop()
        {
            OnStop();
        }

        public void PerformDestroy()
        {
            IsDestroyed = true;
            OnDestroy();
            if (AndroidHost.CurrentActivity == this)
                AndroidHost.CurrentActivity = null;
        }

        /// <summary>
        /// A new intent for the running activity (single top, or a notification tapped).
        /// </summary>
        public void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        /// <summary>
        /// The answer to StartActivityForResult with this request code.
        /// </summary>
        public void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            AndroidHost.OnActivityAnswered(this, requestCode);
            OnActivityResult(requestCode, resultCode, data);
        }

        public void PerformBackPressed()
        {
            OnBackPressed();
        }

        #endregion
    }

    public class Application : ContextWrapper
    {
        private readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        internal Application()
        {
        }

        /// <summary>
        /// The application context of the running app.
        /// </summary>
        public static Context Context => AndroidHost.Application;

        public override Context ApplicationContext => this;

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (callbacks)
                callbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (callbacks)
                callbacks.Remove(callback);
        }

        internal void DispatchActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            foreach (var c in Callbacks())
                c.OnActivityCreated(activity, savedInstanceState);
        }

        internal void DispatchActivityStarted(Activity activity)
        {
            foreach (var c in Callbacks())
                c.OnActivityStarted(activity);
        }

        internal void DispatchActivityResumed(Activity activity)
        {
            foreach (var c in Callbacks())
                c.OnActivityResumed(activity);
        }

        internal void DispatchActivityPaused(Activity activity)
        {
            foreach (var c in Callbacks())
                c.OnActivityPaused(activity);
        }

        internal void DispatchActivityStopped(Activity activity)
        {
            foreach (var c in Callbacks())
                c.OnActivityStopped(activity);
        }

        internal void DispatchActivityDestroyed(Activity activity)
        {
            foreach (var c in Callbacks())
                c.OnActivityDestroyed(activity);
        }

        private IActivityLifecycleCallbacks[] Callbacks()
        {
            lock (callbacks)
                return callbacks.ToArray();
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityStarted(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityStopped(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityDestroyed(Activity activity);
        }
    }

    public class Service : ContextWrapper
    {
    }

    #region Dialogs

    public class Dialog : Java.Lang.Object
    {
        private Window window;

        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Window Window => window ??= new Window(Context);

        public bool IsShowing { get; private set; }

        public bool IsCancelable { get; private set; } = true;

        public string Title { get; private set; }

        /// <summary>
        /// The view given to SetContentView, or null.
        /// </summary>
        public View ContentView { get; private set; }

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        /// <summary>
        /// Always answers true and ignores featureId, unlike Android, which returns whether the
        /// window supports the feature and throws an AndroidRuntimeException when it is asked for
        /// after content has been added.
        /// </summary>
        public bool RequestWindowFeature(int featureId)
        {
            return true;
        }

        public void SetCancelable(bool flag)
        {
            IsCancelable = flag;
        }

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetContentView(View view)
        {
            ContentView = view;
            Window.SetContentView(view);
        }

        public virtual void Show()
        {
            if (IsShowing)
                return;
            IsShowing = true;
            AndroidHost.OnDialogShown(this);
        }

        public virtual void Hide()
        {
            IsShowing = false;
        }

        public virtual void Dismiss()
        {
            var wasShowing = IsShowing;
            IsShowing = false;
            AndroidHost.OnDialogDismissed(this);
            if (wasShowing)
                DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// What back does on a cancelable dialog.
        /// </summary>
        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        private readonly Dictionary<DialogButtonType, Android.Widget.Button> buttons = new Dictionary<DialogButtonType, Android.Widget.Button>();

        protected AlertDialog(Context context) : base(context)
        {
        }

        public string Message { get; private set; }

        public void SetMessage(string message)
        {
            Message = message;
        }

        /// <summary>
        /// The positive button (setButton of the old API).
        /// </summary>
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            SetButton(DialogButtonType.Positive, text, handler);
        }

        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler)
        {
            SetButton(DialogButtonType.Negative, text, handler);
        }

        public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler)
        {
            SetButton(DialogButtonType.Neutral, text, handler);
        }

        /// <summary>
        /// The button for DialogButtonType.Positive, Negative or Neutral, or null; PerformClick on
        /// it runs its handler and dismisses the dialog.
        /// </summary>
        public Android.Widget.Button GetButton(int whichButton)
        {
            return buttons.TryGetValue((DialogButtonType)whichButton, out var button) ? button : null;
        }

        internal void SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var button = new Android.Widget.Button(Context) { Text = text };
            button.Click += (sender, e) =>
            {
                handler?.Invoke(this, new DialogClickEventArgs((int)which));
                Dismiss();
            };
            buttons[which] = button;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context context;
            private string title;
            private string message;
            private View view;
            private bool cancelable = true;
            private readonly List<(DialogButtonType Which, string Text, EventHandler<DialogClickEventArgs> Handler)> buttons
                = new List<(DialogButtonType, string, EventHandler<DialogClickEventArgs>)>();

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                this.message = message;
                return this;
            }

            public Builder SetView(View view)
            {
                this.view = view;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                this.cancelable = cancelable;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons.Add((DialogButtonType.Positive, text, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons.Add((DialogButtonType.Negative, text, handler));
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context);
                dialog.SetTitle(title);
                dialog.SetMessage(message);
                if (view != null)
                    dialog.SetContentView(view);
                dialog.SetCancelable(cancelable);
                foreach (var button in buttons)
                    dialog.SetButton(button.Which, button.Text, button.Handler);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    /// <summary>
    /// Month is 0-11, as on Android. OK raises DateSet with the picker's date unless the app
    /// replaced the positive button.
    /// </summary>
    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DatePicker = new Android.Widget.DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            DateSet = callBack;
            SetButton(DialogButtonType.Positive, "OK", (s, e) => DateSet?.Invoke(this, new DateSetEventArgs(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth)));
            SetButton(DialogButtonType.Negative, "Cancel", null);
        }

        public Android.Widget.DatePicker DatePicker { get; }

        public event EventHandler<DateSetEventArgs> DateSet;

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(Android.Widget.DatePicker view, int year, int monthOfYear, int dayOfMonth)
            {
                View = view;
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public Android.Widget.DatePicker View { get; }

            public int Year { get; }

            public int MonthOfYear { get; }

            public int DayOfMonth { get; }

            public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
        }
    }

    /// <summary>
    /// OK raises TimeSet with the chosen hour (0-23) and minute; the host chooses with UpdateTime.
    /// </summary>
    public class TimePickerDialog : AlertDialog
    {
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            HourOfDay = hourOfDay;
            Minute = minute;
            Is24HourView = is24HourView;
            TimeSet = callBack;
            SetButton(DialogButtonType.Positive, "OK", (s, e) => TimeSet?.Invoke(this, new TimeSetEventArgs(HourOfDay, Minute)));
            SetButton(DialogButtonType.Negative, "Cancel", null);
        }

        public int HourOfDay { get; private set; }

        public int Minute { get; private set; }

        public bool Is24HourView { get; }

        public event EventHandler<TimeSetEventArgs> TimeSet;

        public void UpdateTime(int hourOfDay, int minuteOfHour)
        {
            HourOfDay = hourOfDay;
            Minute = minuteOfHour;
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }

            public int Minute { get; }
        }
    }

    #endregion

    #region Notifications

    public enum NotificationImportance
    {
        Low = 2,
        Default = 3,
        High = 4
    }

    public enum NotificationPriority
    {
        Low = -1,
        Default = 0,
        High = 1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000
    }

    /// <summary>
    /// Holds the intent it will start; the host starts it when the user taps the notification.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            Context = context;
            RequestCode = requestCode;
            Intent = intent;
            Flags = flags;
        }

        public Context Context { get; }

        public int RequestCode { get; }

        public Intent Intent { get; }

        public PendingIntentFlags Flags { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // Each call makes a new object and only stores the flags, unlike Android, which hands
            // back the existing PendingIntent for an equal intent and request code and applies
            // UpdateCurrent or OneShot to it, and which on recent versions throws when neither
            // Immutable nor Mutable is given.
            return new PendingIntent(context, requestCode, intent, flags);
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal Notification()
        {
        }

        public string ChannelId { get; internal set; }

        public string ContentTitle { get; internal set; }

        public string ContentText { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }

        public bool AutoCancel { get; internal set; }

        public int SmallIcon { get; internal set; }

        public Android.Net.Uri Sound { get; internal set; }

        public long[] Vibrate { get; internal set; }

        public int Color { get; internal set; }

        public int Priority { get; internal set; }

        public long When { get; internal set; }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
                notification.When = Java.Lang.JavaSystem.CurrentTimeMillis();
            }

            public Builder SetChannelId(string channelId)
            {
                notification.ChannelId = channelId;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.ContentText = text;
                return this;
            }

            public Notification Build()
            {
                return notification.Copy();
            }
        }

        internal Notification Copy()
        {
            return (Notification)MemberwiseClone();
        }
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public string Description { get; set; }

        public int LightColor { get; set; }

        public bool ShouldShowLights { get; private set; }

        public bool ShouldVibrate { get; private set; }

        public long[] VibrationPattern { get; private set; }

        public void EnableLights(bool lights)
        {
            ShouldShowLights = lights;
        }

        public void EnableVibration(bool vibration)
        {
            ShouldVibrate = vibration;
        }

        public void SetVibrationPattern(long[] pattern)
        {
            VibrationPattern = pattern;
        }
    }

    /// <summary>
    /// From API 26 a notification whose channel was never created is dropped, as on a device;
    /// posted ones go to AndroidHost.Notifications.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        private readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        private NotificationManager()
        {
        }

        /// <summary>
        /// A channel that already exists keeps its settings.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
            {
                // A second call with the same id changes nothing, unlike Android, which still
                // updates the name and description of an existing channel and can lower its
                // importance.
                if (!channels.ContainsKey(channel.Id))
                    channels[channel.Id] = channel;
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (channels)
                return channels.TryGetValue(channelId, out var channel) ? channel : null;
        }

        public void Notify(int id, Notification notification)
        {
            if (AndroidHost.SdkVersion >= 26 && (notification.ChannelId == null || GetNotificationChannel(notification.ChannelId) == null))
                return;
            AndroidHost.OnNotificationPosted(id, notification);
        }

        internal void Clear()
        {
            lock (channels)
                channels.Clear();
        }
    }

    #endregion

    public sealed class KeyguardManager : Java.Lang.Object
    {
        internal static readonly KeyguardManager Instance = new KeyguardManager();

        private KeyguardManager()
        {
        }

        public bool IsKeyguardSecure => AndroidHost.IsKeyguardSecure;
    }

    #region Manifest attributes

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }

        public bool Exported { get; set; }

        public string Name { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }

        public string DataMimeType { get; set; }
    }

    #endregion
}
