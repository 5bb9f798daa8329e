/*
 * Receives Firebase push messages and turns each one with a title or body into a local Android
 * notification that reopens the app's launch activity. OnMessageReceived merges the notification
 * and data payloads and calls SendNotification. SendNotification builds the channel, icon, colour
 * and tap intent, posts the notification, then passes the data to
 * talrarelApp.OnNotificationReceived. Both methods log exceptions instead of throwing them.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Firebase.Messaging;
using Java.Interop;
using TALRAREL.Mobile.Utils;
using Android.OS;
using AndroidX.Core.App;

namespace TALRAREL.Mobile.Droid.Notifications
{
    [Service]
    [IntentFilter(new string[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class talrarelFirebaseMessagingService : FirebaseMessagingService
    {
        // Shared by all instances and used as both the notification ID and the PendingIntent
        // request code, then incremented. Each notification therefore gets its own slot instead of
        // replacing the last one.
        static int iNotificationID = 0; 

        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                string sTitle = string.Empty;
                string sBody = string.Empty;
                string sIcon = string.Empty;
                string sSound = string.Empty;
                string sColor = string.Empty;
                IDictionary<string, string> pushData = null;

                RemoteMessage.Notification notification = message.GetNotification();
                if (notification != null)
                {
                    if (!string.IsNullOrWhiteSpace(notification.Title))
                        sTitle = notification.Title;
                    if (!string.IsNullOrWhiteSpace(notification.Body))
                        sBody = notification.Body;
                    if (!string.IsNullOrWhiteSpace(notification.Icon))
                        sIcon = notification.Icon;
                    if (!string.IsNullOrWhiteSpace(notification.Sound))
                        sSound = notification.Sound;
                    if (!string.IsNullOrWhiteSpace(notification.Color))
                        sColor = notification.Color;
                }

                // Data payload values are read second, so a key such as title in the data
                // overrides the notification field of the same name.
                if (message.Data != null)
                {
                    pushData = message.Data;
                    if (pushData.ContainsKey("title"))
                        sTitle = pushData["title"];
                    if (pushData.ContainsKey("body"))
                        sBody = pushData["body"];
                    if (pushData.ContainsKey("icon"))
                        sIcon = pushData["icon"];
                    if (pushData.ContainsKey("sound"))
                        sSound = pushData["sound"];
                    if (pushData.ContainsKey("color"))
                        sColor = pushData["color"];
                    
                }

                // Messages with neither a title nor a body produce no notification, and
                // OnNotificationReceived is not called for them.
                if (!string.IsNullOrWhiteSpace(sTitle) || !string.IsNullOrWhiteSpace(sBody))
                {
                    SendNotification(sTitle, sBody, sSound, sIcon, sColor, pushData);
                }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage(ex.Message + ". Source: talrarelFirebaseMessagingService, OnMessageReceived.", talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        public virtual void SendNotification(string title, string body, string sound, string icon, string color, IDictionary<string, string> data)
        {
            try
            {
                var intent = Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(Android.App.Application.Context.PackageName);

                // ClearTop brings an existing launch activity forward and removes activities above
                // it instead of stacking a new copy.
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.PutExtra("IsPushNotification", "true");
                // Every data pair is copied as a string extra, so the launched activity can read
                // the push payload alongside IsPushNotification.
                foreach (string sData in data.Keys)
                {
                    intent.PutExtra(sData, data[sData]);
                }

                // OneShot lets the intent be used once, UpdateCurrent replaces the extras of a
                // matching pending intent, and Immutable stops the receiver from changing it.
                PendingIntent pendingIntent = PendingIntent.GetActivity(this, iNotificationID, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

                string sChannelID = "default";
                string sChannelName = "default";

                var notificationManager = (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);
                // Notification channels exist from Android 8.0 on, so older versions skip this
                // block.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var notificationChannel = new NotificationChannel(sChannelID, sChannelName, NotificationImportance.High);
                    notificationChannel.Description = body;
                    notificationChannel.EnableLights(true);
                    notificationChannel.LightColor = Color.Red.ToArgb();

                    // Vibration is enabled only when the message names a sound; only whether a
                    // sound name is present matters, not the name itself.
                    if (!string.IsNullOrEmpty(sound))
                    {
                        notificationChannel.EnableVibration(true);
                        notificationChannel.SetVibrationPattern(new long[] { 1000, 1000, 1000 });
                    };
                    notificationManager.CreateNotificationChannel(notificationChannel);
                }

                var notificationBuilder = new NotificationCompat.Builder(this, sChannelID);

                if (!string.IsNullOrWhiteSpace(title))
                    notificationBuilder.SetContentTitle(title);

                if (!string.IsNullOrWhiteSpace(body))
                    notificationBuilder.SetContentText(body);

                // Before Android 8.0 the sound and vibration come from the builder; from 8.0 on,
                // the channel settings apply instead.
                if (!string.IsNullOrEmpty(sound))
                {
                    var uri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
                    notificationBuilder.SetSound(uri);
                    notificationBuilder.SetVibrate(new long[] { 1000, 1000, 1000 });
                }

                // GetIdentifier returns 0 when no drawable has that name, so an unknown icon name
                // falls back to the default icons.
                int iIconID = string.IsNullOrWhiteSpace(icon) ? 0 : Resources.GetIdentifier(icon, "drawable", PackageName);
                if (iIconID > 0)
                    notificationBuilder.SetSmallIcon(iIconID);
                else
                {
                    if (Resource.Drawable.notificationicon > 0)
                    {
                        notificationBuilder.SetSmallIcon(Resource.Drawable.notificationicon);
                    }
                    else
                    {
                        notificationBuilder.SetSmallIcon(Resource.Drawable.icon);
                    }
                }

                if (!string.IsNullOrWhiteSpace(color))
                    notificationBuilder.SetColor(Color.ParseColor(color));

                notificationBuilder
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent)
                    .SetChannelId(sChannelID)
                    .SetPriority((int)NotificationPriority.High)
                    .SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis());

                notificationManager.Notify(iNotificationID, notificationBuilder.Build());
                
                // The counter advances only after a successful post.
                iNotificationID++;

                talrarelApp.OnNotificationReceived(data);
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage(ex.Message + ". Source: talrarelFirebaseMessagingService, SendNotification.", talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }
    }
}
