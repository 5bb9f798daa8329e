/*
 * An application class whose lifecycle overrides are empty; its role here is to relay
 * push-notification callbacks from inside the assembly to three static events that any code can
 * subscribe to.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TALRAREL.Mobile
{
	public class talrarelApp : Application
	{
		public static event EventHandler<PushNotificationEventArgs> TokenRefresh;
		public static event EventHandler<PushNotificationEventArgs> NotificationReceived;
		public static event EventHandler<PushNotificationEventArgs> NotificationOpened;

		public talrarelApp()
		{
			
		}

		protected override void OnStart()
		{
		}

		protected override void OnSleep()
		{
		}

		protected override void OnResume()
		{
		}

		/// <summary>
		/// Raised with a null sender because these events are static; the token arrives in
		/// Identifier and Data stays null.
		/// </summary>
		internal static void OnTokenRefresh (string token)
		{
			TokenRefresh?.Invoke (null, new PushNotificationEventArgs (token));
		}

		internal static void OnNotificationReceived (IDictionary<string, string> data)
		{
			NotificationReceived?.Invoke (null, new PushNotificationEventArgs (data));
		}

		/// <summary>
		/// When no identifier is given, handlers receive an empty string, not null.
		/// </summary>
		internal static void OnNotificationOpened (IDictionary<string, string> data, string identifier = "")
		{
			NotificationOpened?.Invoke (null, new PushNotificationEventArgs (data, identifier));
		}
	}
}
