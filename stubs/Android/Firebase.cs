// Stand-in for the Android host (Firebase), namespaces Firebase, Firebase.Iid and Firebase.Messaging: the app
// object, the registration token (AndroidHost.FirebaseToken), the messaging service base that the host hands
// push messages to, and topic subscriptions, kept as a set.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        private static readonly FirebaseApp instance = new FirebaseApp();

        private FirebaseApp()
        {
        }

        /// <summary>
        /// The context is ignored, and the same object comes back on every call; Firebase reads the
        /// app's options from its resources and returns null when they can't be loaded.
        /// </summary>
        public static FirebaseApp InitializeApp(Context context)
        {
            return instance;
        }
    }
}

namespace Firebase.Iid
{
    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        private FirebaseInstanceId()
        {
        }

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token => AndroidHost.FirebaseToken;
    }
}

namespace Firebase.Messaging
{
    /// <summary>
    /// The host delivers a push message by calling OnMessageReceived on an instance.
    /// </summary>
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        private readonly Notification notification;

        public RemoteMessage(IDictionary<string, string> data, Notification notification)
        {
            Data = data == null ? new Dictionary<string, string>() : new Dictionary<string, string>(data);
            this.notification = notification;
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification()
        {
            return notification;
        }

        public class Notification : Java.Lang.Object
        {
            public string Title { get; set; }

            public string Body { get; set; }

            public string Icon { get; set; }

            public string Sound { get; set; }

            public string Color { get; set; }
        }
    }

    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        private readonly HashSet<string> topics = new HashSet<string>();

        private FirebaseMessaging()
        {
        }

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public IReadOnlyCollection<string> Topics
        {
            get { lock (topics) return topics.ToArray(); }
        }

        public void SubscribeToTopic(string topic)
        {
            lock (topics)
                topics.Add(topic);
        }

        public void UnsubscribeFromTopic(string topic)
        {
            lock (topics)
                topics.Remove(topic);
        }

        internal void Clear()
        {
            lock (topics)
                topics.Clear();
        }
    }
}
