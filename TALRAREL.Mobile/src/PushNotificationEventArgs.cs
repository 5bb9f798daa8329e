/*
 * Carries a push notification's details to event handlers: an identifier, a string data map, or
 * both, depending on the constructor used.
 */
using System;
using System.Collections.Generic;

namespace TALRAREL.Mobile
{
	public class PushNotificationEventArgs : EventArgs
	{
		public string Identifier { get; }
		public IDictionary<string, string> Data { get; }

		/// <summary>
		/// Data stays null here, just as the data-only constructor leaves Identifier null.
		/// </summary>
		public PushNotificationEventArgs (string identifier)
		{
			this.Identifier = identifier;
		}
		public PushNotificationEventArgs (IDictionary<string, string> data)
		{
			this.Data = data;
		}
		public PushNotificationEventArgs (IDictionary<string, string> data, string identifier)
		{
			this.Identifier = identifier;
			this.Data = data;
		}
	}
}
