/*
 * Keeps this device's Firebase topic subscriptions in step with the push notification setting and
 * the login state. TogglePushNotificationRequest initializes Firebase, then, while a login is
 * valid and Play Services are present, subscribes to one "android_" topic per configured name, or
 * to "android_all" when the list is empty. It unsubscribes the same names when the login lapses or
 * notifications are disabled. A static flag records that subscriptions were made, so repeated
 * calls don't subscribe again.
 */
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Firebase;
using Firebase.Messaging;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Droid.Utils
{
    public static class Util
    {
        /// <summary>
        /// Set after a subscribe pass and cleared after an unsubscribe pass; it is held only in
        /// memory, so it starts false in each new process.
        /// </summary>
        private static bool IsSubscribedToTopic = false;

        public static bool IsPlayServicesAvailable(Context context)
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
            if (resultCode != ConnectionResult.Success)
            {
                // Resolvable errors log the platform's own error text and other failures log a
                // fixed message; either way the method returns false.
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    talrarelDatabaseLogging.LogMessage(GoogleApiAvailability.Instance.GetErrorString(resultCode), talrarelDatabaseLogging.talrarelLogType.ERROR);
                else
                    talrarelDatabaseLogging.LogMessage("This device does not support push notification", talrarelDatabaseLogging.talrarelLogType.ERROR);

                return false;
            }

            return true;
        }

        public static bool IsPowerSaveModeOn(Context context)
        {
            return PowerManager.FromContext(context).IsPowerSaveMode;
        }

        public static void TogglePushNotificationRequest(Context context)
        {
            FirebaseApp firebaseApp = FirebaseApp.InitializeApp(context);
            if (firebaseApp != null)
            {
                if (talrarelConfigurations.IsPushNotificationEnabled)
                {
                    // Play Services are checked last, so with short-circuit evaluation their error
                    // is logged only when the other conditions already hold.
                    if (!IsSubscribedToTopic && talrarelSession.IsLoginValid && talrarelConfigurations.PushNotificationTopics != null && IsPlayServicesAvailable(context))
                    {
                        if (talrarelConfigurations.PushNotificationTopics.Count > 0)
                        {
                            // Names are lowercased and prefixed, e.g. "News" becomes
                            // "android_news", matching the names unsubscribed later.
                            foreach (string topicName in talrarelConfigurations.PushNotificationTopics)
                                FirebaseMessaging.Instance.SubscribeToTopic("android_" + topicName.ToLower());
                        }
                        else
                        {
                            FirebaseMessaging.Instance.SubscribeToTopic("android_all");
                        }

                        IsSubscribedToTopic = true;
                    }

                    // Within one call only one of the two blocks can act, since the subscribe
                    // block needs a valid login and this one an invalid one.
                    if ((!talrarelSession.IsLoginValid) && IsSubscribedToTopic)
                    {
                        if (talrarelConfigurations.PushNotificationTopics.Count > 0)
                        {
                            foreach (string topicName in talrarelConfigurations.PushNotificationTopics)
                                FirebaseMessaging.Instance.UnsubscribeFromTopic("android_" + topicName.ToLower());
                        }
                        else
                        {
                            FirebaseMessaging.Instance.UnsubscribeFromTopic("android_all");
                        }

                        // After clearing, the count is zero, so a later subscribe pass falls back
                        // to "android_all" unless the list is filled again.
                        talrarelConfigurations.PushNotificationTopics.Clear();
                        IsSubscribedToTopic = false;
                    }
                }
                else
                {
                    // This branch runs on every call while notifications are off, whatever the
                    // flag says, and unsubscribes "android_all" when no topics are listed.
                    if (talrarelConfigurations.PushNotificationTopics != null && talrarelConfigurations.PushNotificationTopics.Count > 0)
                    {
                        foreach (string topicName in talrarelConfigurations.PushNotificationTopics)
                            FirebaseMessaging.Instance.UnsubscribeFromTopic("android_" + topicName.ToLower());

                        talrarelConfigurations.PushNotificationTopics.Clear();
                    }
                    else
                    {
                        FirebaseMessaging.Instance.UnsubscribeFromTopic("android_all");
                    }

                    IsSubscribedToTopic = false;
                }
            }
        }
    }
}
