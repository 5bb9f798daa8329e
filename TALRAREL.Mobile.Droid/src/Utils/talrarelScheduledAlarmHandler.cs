using System.IO;
using System.Xml.Serialization;
using Android.App;
using Android.Content;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Droid.Utils
{
    /// <summary>
    /// Shows the notification carried by a scheduled alarm broadcast.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Label = "Local Notifications Plugin Broadcast Receiver")]
    public class talrarelScheduledAlarmHandler : BroadcastReceiver  
    {
        /// <summary>
        /// The sender must put the notification under this extra as XML serialized from
        /// talrarelLocalNotification.
        /// </summary>
        public const string LocalNotificationKey = "LocalNotification";
        public override void OnReceive(Context context, Android.Content.Intent intent)
        {
            var notificationString = intent.GetStringExtra(LocalNotificationKey);
            var notification = DeserializeNotification(notificationString);
            talrarelLocalNotifications.Show(notification.Title, notification.Body, notification.Id);
        }

        /// <summary>
        /// The string must match the talrarelLocalNotification XML layout written by the sender.
        /// </summary>
        private talrarelLocalNotification DeserializeNotification(string notificationString)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(talrarelLocalNotification));
            using (StringReader textReader = new StringReader(notificationString))
            {
                return (talrarelLocalNotification)xmlSerializer.Deserialize(textReader);
            }
        }
    }
}
