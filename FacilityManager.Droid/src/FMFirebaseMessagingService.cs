/*
 * Turns each incoming push message into a local notification. Tapping the notification opens
 * MainActivity with the message data copied into intent extras. A static counter gives each
 * notification its own ID and pending-intent request code, so a new notification does not replace
 * an earlier one. Exceptions while building or posting are swallowed, so a failed message posts
 * nothing.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Media;
using AndroidX.Core.App;
using FacilityManager.Droid;
using TALRAREL.Mobile.Droid.Notifications;

namespace FacilityManager.Droid
{
  [Service]
  [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
  public class FMFirebaseMessagingService : talrarelFirebaseMessagingService
  {
    // Shared by all instances of the service and starting at 0. It wraps back to 0 on reaching
    // int.MaxValue, so IDs stay non-negative.
    private static int notificationID;

    public override void SendNotification(string title, string body, string sound, string icon, string color, IDictionary<string, string> data)
    {
      try
      {
        var intent = new Intent(this, typeof(MainActivity));
        // ClearTop removes activities stacked above an existing MainActivity, so that MainActivity
        // receives the intent.
        intent.AddFlags(ActivityFlags.ClearTop);
        foreach (var key in data.Keys)
        {
          intent.PutExtra(key, data[key]);
        }

        // The request code follows the notification ID, and OneShot makes the intent usable only once.
        var pendingIntent = PendingIntent.GetActivity(this, notificationID, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

        // On Android 8 and later the notification appears only if a channel with the ID
        // "fm_notifications" exists.
        var builder = new NotificationCompat.Builder(this, "fm_notifications")
            .SetSmallIcon(Resource.Drawable.icon)
            .SetContentTitle(title)
            .SetContentText(body)
            .SetAutoCancel(true)
            .SetContentIntent(pendingIntent);

        // Any non-empty sound value plays the default notification tone, since the value itself is
        // ignored. The pattern means wait 1 s, vibrate 1 s, then pause 1 s.
        if (!string.IsNullOrEmpty(sound))
        {
          builder.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));
          builder.SetVibrate(new long[] { 1000, 1000, 1000 });
        }

        var notificationManager = NotificationManagerCompat.From(this);
        notificationManager.Notify(notificationID, builder.Build());

        notificationID++;
        if (notificationID == int.MaxValue)
        {
          notificationID = 0;
        }
      }
      catch (Exception)
      {
      }

    }
  }
}
