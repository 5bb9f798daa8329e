/*
 * Static wrapper that finds the platform's ILocalNotifications through DependencyService the first
 * time it is used, then passes immediate, scheduled and cancel requests on to it. If Get returns
 * null, every call does nothing.
 */
using System;
using Xamarin.Forms;

using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Utils
{
    public static class talrarelLocalNotifications
    {
        /// <summary>
        /// PublicationOnly lets racing first calls each run the factory and keep one result; a
        /// factory exception is retried on the next call instead of being cached.
        /// </summary>
        static System.Lazy<ILocalNotifications> localNotifications = new System.Lazy<ILocalNotifications>(CreateLocalNotifications, System.Threading.LazyThreadSafetyMode.PublicationOnly);

        static ILocalNotifications CreateLocalNotifications()
        {
            return DependencyService.Get<ILocalNotifications>();
        }

        public static void Show(string title, string body, int id = 0)
        {
            localNotifications?.Value?.Show(title, body, id);
        }

        public static void Show(string title, string body, int id, DateTime notifyTime)
        {
            localNotifications?.Value?.Show(title, body, id, notifyTime);
        }

        public static void Cancel(int id)
        {
            localNotifications?.Value?.Cancel(id);
        }
    }
}
