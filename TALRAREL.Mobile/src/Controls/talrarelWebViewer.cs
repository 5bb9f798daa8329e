/*
 * A Xamarin.Forms view for web content that exposes a bindable Uri. Internal OnNavigating and
 * OnNavigated relay navigation to public events, and InitiatePopupClosedEventHandler does the same
 * for PopupClosed. Scripts and back requests go outward instead: Eval stores the script in a
 * bindable property, and GoBack raises an internal event.
 */
using System;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
	public class talrarelWebViewer : View
	{
		internal event EventHandler<EventArgs> GoBackEventHandler;
		public event EventHandler PopupClosed;
		

		public static readonly BindableProperty UriProperty = BindableProperty.Create(
		 propertyName: "Uri",
		 returnType: typeof(string),
		 declaringType: typeof(talrarelWebViewer),
		 defaultValue: "",
		 defaultBindingMode: BindingMode.TwoWay);
		public string Uri
		{
			get { return (string)GetValue(UriProperty); }
			set { SetValue(UriProperty, value); }
		}

        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

		public bool RefreshOnPopupClose { get; set; }
		public string AccessibilityID { get; set; }

		public talrarelWebViewer()
		{
			
		}

		internal void OnNavigating(WebNavigatingEventArgs args)
		{
            Navigating?.Invoke(this, args);
        }

		internal void OnNavigated(WebNavigatedEventArgs args)
		{
            Navigated?.Invoke(this, args);
        }

		/// <summary>
		/// OneWayToSource: Eval writes the script and a property-change listener reads it. Setting
		/// the same string twice in a row does not count as a change.
		/// </summary>
		static BindableProperty JavaScriptProperty = BindableProperty.Create(
			propertyName: "JavaScript",
			returnType: typeof(string),
			declaringType: typeof(talrarelWebViewer),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWayToSource);
		internal string JavaScript
		{
			get { return (string)GetValue(JavaScriptProperty); }
			set { SetValue(JavaScriptProperty, value); }
		}

		public void Eval(string script)
		{
			JavaScript = script;
		}

		/// <summary>
		/// Returns true whether or not any handler is attached to GoBackEventHandler.
		/// </summary>
		public bool GoBack()
		{
			InitiateGoBackListener();
			return true;
		}

		void InitiateGoBackListener()
		{
			GoBackEventHandler?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Forwards the caller's sender rather than this view.
		/// </summary>
		internal void InitiatePopupClosedEventHandler( object sender)
		{
			if (PopupClosed != null)
			{
				PopupClosed.Invoke(sender, EventArgs.Empty);
			}
		}
	}

	
}
