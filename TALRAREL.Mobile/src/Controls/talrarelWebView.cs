using System;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// talrarelWebView
    /// </summary>
    public class talrarelWebView : WebView
    {
        /// <summary>
        /// The URI property
        /// </summary>
        public static readonly BindableProperty UriProperty =
        BindableProperty.Create("Uri", typeof(string), typeof(talrarelWebView), "", BindingMode.TwoWay);
        /// <summary>
        /// Gets or sets the URI.
        /// </summary>
        /// <value>The URI.</value>
        public string Uri
        {
            // Uri is stored only as a bindable value; this class does not assign it to the
            // WebView's Source.
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
        /// <summary>
        /// Gets or sets the accessibility identifier.
        /// </summary>
        /// <value>The accessibility identifier.</value>
        public string AccessibilityID { get; set; }
    }
}
