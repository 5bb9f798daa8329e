// Stand-in for the Android host (AndroidX.Core), namespace AndroidX.Core.App: the notification builder and
// manager of the support library (same notification manager as the platform one) and runtime permission
// requests, answered by AndroidHost.
using Android.App;
using Android.Content;
using Android.Host;

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        protected NotificationCompat()
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification;

            public Builder(Context context, string channelId)
            {
                notification = new Notification.Builder(context, channelId).Build();
            }

            public Builder SetSmallIcon(int icon)
            {
                notification.SmallIcon = icon;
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

            public Builder SetSound(Android.Net.Uri sound)
            {
                notification.Sound = sound;
                return this;
            }

            public Builder SetVibrate(long[] pattern)
            {
                notification.Vibrate = pattern;
                return this;
            }

            public Builder SetColor(int argb)
            {
                notification.Color = argb;
                return this;
            }

            public Builder SetChannelId(string channelId)
            {
                notification.ChannelId = channelId;
                return this;
            }

            public Builder SetPriority(int priority)
            {
                notification.Priority = priority;
                return this;
            }

            public Builder SetWhen(long when)
            {
                notification.When = when;
                return this;
            }

            public Notification Build()
            {
                return notification.Copy();
            }
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        private static readonly NotificationManagerCompat instance = new NotificationManagerCompat();

        private NotificationManagerCompat()
        {
        }

        public static NotificationManagerCompat From(Context context)
        {
            // The context is ignored and one shared instance is returned, whereas AndroidX builds
            // a new manager for the given context on each call.
            return instance;
        }

        public void Notify(int id, Notification notification)
        {
            ((NotificationManager)Application.Context.GetSystemService(Context.NotificationService)).Notify(id, notification);
        }
    }

    public class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        protected ActivityCompat()
        {
        }

        /// <summary>
        /// The answer reaches activity.OnRequestPermissionsResult with the same request code.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            AndroidHost.RequestPermissions(activity, permissions, requestCode);
        }

        /// <summary>
        /// True once the user has refused the permission and not allowed it since.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission)
        {
            return !AndroidHost.IsPermissionGranted(permission) && AndroidHost.WasPermissionDenied(permission);
        }
    }
}
