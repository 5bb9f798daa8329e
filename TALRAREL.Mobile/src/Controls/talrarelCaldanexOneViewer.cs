/*
 * A Xamarin.Forms view that builds an OpenID Connect authorize URL from a client ID and turns
 * authentication results into public events. Assigning ClientID is the only path that sets
 * Authority, RedirectUrl and Url, since their setters are private. Authorize, ShowProgress and
 * HideProgress only raise internal events for whoever subscribes to them. OnCompleted, OnCancelled
 * and OnError wrap their input in the two event-args types and raise Completed or Error.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
	public class AuthenticatorCompletedEventArgs : EventArgs
	{
		/// <summary>
		/// True only when Properties is non-null and holds at least one entry, so the cancellation
		/// constructor, which leaves Properties null, always yields false.
		/// </summary>
		public bool IsAuthenticated
		{
			get
			{
				bool authenticated = false;
				if (Properties == null)
				{
					authenticated = false;
				}
				else
				{
					if (Properties.Count > 0)
						authenticated = true;
					else
						authenticated = false;
				}
				return authenticated;
			}
		}

		/// <summary>
		/// Only the bool constructor sets this, so args built from a dictionary report false.
		/// </summary>
		public bool IsCancelled { get; private set; }

		public Dictionary<string, string> Properties { get; private set; }

		public AuthenticatorCompletedEventArgs(Dictionary<string, string> properties)
		{
			Properties = properties;
		}

		public AuthenticatorCompletedEventArgs(bool isCancelled)
		{
			IsCancelled = isCancelled;
		}
	}
	
	public class AuthenticatorErrorEventArgs : EventArgs
	{
		public string Message { get; private set; }
		public Exception Exception { get; private set; }

		public AuthenticatorErrorEventArgs(string message)
		{
			Message = message;
		}
	}

	/// <summary>
	/// Caldanex One Viewer Control
	/// </summary>
	public class talrarelCaldanexOneViewer : View
	{
		public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
		public event EventHandler<AuthenticatorErrorEventArgs> Error;
		internal event EventHandler AuthorizeEvent;
        internal event EventHandler ShowProgressEvent;
        internal event EventHandler HideProgressEvent;


        /// <summary>
        /// Gets or sets the client ID.
        /// </summary>
        /// <value>The client ID.</value>
        public static readonly BindableProperty ClientIDProperty = BindableProperty.Create(
		  propertyName: "ClientID",
		  returnType: typeof(string),
		  declaringType: typeof(talrarelCaldanexOneViewer),
		  defaultValue: "",
		  defaultBindingMode: BindingMode.TwoWay);
        public string ClientID
		{
			get { return (string)GetValue(ClientIDProperty); }

			// Each assignment creates a fresh state and nonce, so setting the same client ID twice
			// still produces a different Url.
			set
			{
				SetValue(ClientIDProperty, value);

				string state = GenerateUID();

				string nonce = GenerateUID();

				string authURI = "";


                Authority = new Uri($"https://{value}.signin.example/").AbsoluteUri;
                RedirectUrl = new Uri($"yardione://{value}_ysimobile/redirect").AbsoluteUri;

                // No slash is added because Authority already ends with one.
                authURI = Authority + "yAuth2/identity/connect/authorize?";
                authURI = authURI + "client_id=" + Uri.EscapeDataString(value + "_ysimobile");
                authURI = authURI + "&redirect_uri=" + Uri.EscapeDataString($"yardione://{value}_ysimobile/redirect");
				// EscapeDataString encodes the space, giving "id_token%20token".
				authURI = authURI + "&response_type=" + Uri.EscapeDataString("id_token token");
				authURI = authURI + "&scope=" + Uri.EscapeDataString("openid VoyagerAPI");
				authURI = authURI + "&nonce=" + Uri.EscapeDataString(nonce);
				// Fragment mode returns the tokens in the redirect URL's fragment rather than in
				// its query.
				authURI = authURI + "&response_mode=fragment";
				authURI = authURI + "&state=" + Uri.EscapeDataString(state);


                Url = new Uri(authURI).AbsoluteUri;
			}
		}

		/// <summary>
		/// Gets or sets the authority.
		/// </summary>
		/// <value>The authority.</value>
		public static readonly BindableProperty AuthorityProperty = BindableProperty.Create(
		   propertyName: "Authority",
		   returnType: typeof(string),
		   declaringType: typeof(talrarelCaldanexOneViewer),
		   defaultValue: "",
		   defaultBindingMode: BindingMode.TwoWay);
		public string Authority
		{
			get { return (string)GetValue(AuthorityProperty); }

			private set
			{
				SetValue(AuthorityProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the Redirect URL.
		/// </summary>
		/// <value>The redirect URL.</value>
		public static readonly BindableProperty RedirectUrlProperty = BindableProperty.Create(
			propertyName: "RedirectUrl",
			returnType: typeof(string),
			declaringType: typeof(talrarelCaldanexOneViewer),
			defaultValue: "",
			defaultBindingMode: BindingMode.TwoWay);
		public string RedirectUrl
		{
			get { return (string)GetValue(RedirectUrlProperty); }

			private set { SetValue(RedirectUrlProperty, value); }
		}

		/// <summary>
		/// Gets or sets the URL.
		/// </summary>
		/// <value>The URL.</value>
		public static readonly BindableProperty UrlProperty = BindableProperty.Create(
				propertyName: "Url",
				returnType: typeof(string),
				declaringType: typeof(talrarelCaldanexOneViewer),
				defaultValue: "",
				defaultBindingMode: BindingMode.TwoWay);
		public string Url
		{
			get { return (string)GetValue(UrlProperty); }

			private set { SetValue(UrlProperty, value); }
		}

		internal bool DoAuthorize { get; set; }

		/// <summary>
		/// Set only by OnCompleted, and only when a Completed handler is attached.
		/// </summary>
		public bool RememberMe { get; private set; }

        public bool IsRememberMeVisible { get; set; }

		public string AccessibilityID { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="TALRAREL.Mobile.Controls.talrarelCaldanexOneViewer"/> class.
		/// </summary>
		public talrarelCaldanexOneViewer()
		{
		}

		/// <summary>
		/// Authorize
		/// </summary>
		public void Authorize()
		{
			// The flag is set before the event is raised, so handlers already see it as true.
			DoAuthorize = true;
            this.AuthorizeEvent?.Invoke(this, null);
		}

        public void ShowProgress()
        {
            this.ShowProgressEvent?.Invoke(this, null);
        }

        public void HideProgress()
        {
            this.HideProgressEvent?.Invoke(this, null);
        }

        private static string GenerateUID()
		{
			// Removing the dashes leaves 32 hex characters.
			return Guid.NewGuid().ToString().Replace("-", "");
		}

        internal void OnCompleted(Dictionary<string, string> accountProperties, bool rememberMe)
        {
            // With no subscriber, the result is dropped and RememberMe keeps its previous value.
            if (Completed != null)
            {
                RememberMe = rememberMe;
                Completed(this, new AuthenticatorCompletedEventArgs(accountProperties));
            }
        }

		internal void OnCancelled()
		{
			// The args carry IsCancelled true and null Properties, so IsAuthenticated is false.
			if (Completed != null)
				Completed(this, new AuthenticatorCompletedEventArgs(true));
		}

		internal void OnError(string message)
		{
			if (Error != null)
				Error(this, new AuthenticatorErrorEventArgs(message));
		}

	}
}
