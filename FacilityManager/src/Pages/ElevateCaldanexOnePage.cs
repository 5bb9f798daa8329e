/*
 * Hosts a web sign-in page in a WebView and hands the resulting access token to subscribers of
 * CaldanexOneAuthenticated. The token is found in one of two ways as the view navigates. It is
 * read from the fragment of a URL containing access_token=, or, on a URL containing /content/,
 * taken from a script run in the page. Either way the event fires and the page pops itself off the
 * navigation stack without animation. The activity indicator appears on every navigation start and
 * is hidden only when a navigation that matches neither pattern finishes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using FacilityManager.Utils;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace FacilityManager.Pages
{
    public class ElevateCaldanexOnePage : ContentPage
    {
        private WebView mCaldanex1View;
        private ActivityIndicator mActivityIndicator;
        private string CaldanexOneUrl;

        public ElevateCaldanexOnePage(string url)
        {
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            Title = LocalizationResources.Locale.y1Login;

            // Spaces in the incoming URL become '+', so "a b" loads as "a+b".
            CaldanexOneUrl = url.Replace(' ', '+');
            mCaldanex1View = new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = CaldanexOneUrl
            };
            mCaldanex1View.Navigated += CaldanexOneView_Navigated;
            mCaldanex1View.Navigating += CaldanexOneView_Navigating;

            // The indicator spins from the start but stays hidden until the first Navigating
            // event.
            mActivityIndicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Info),
                IsRunning = true,
                IsVisible = false
            };

            // The indicator is added first, so it sits above the web view in the stack.
            StackLayout aLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            aLayout.Children.Add(mActivityIndicator);
            aLayout.Children.Add(mCaldanex1View);

            Content = aLayout;
        }

        public event EventHandler<CaldanexOneEventArgs> CaldanexOneAuthenticated;

        /// <summary>
        /// Each navigation is checked in order. A token URL wins over a /content/ URL, and an empty
        /// fragment raises nothing.
        /// </summary>
        async void CaldanexOneView_Navigating(Object sender, WebNavigatingEventArgs e)
        {
            mActivityIndicator.IsVisible = true;
            if (e != null)
            {
                // The pattern matches anywhere in the URL, but only the fragment is decoded.
                if (Regex.IsMatch(e.Url, "access_token=.+"))
                {
                    Uri aUri = new Uri(e.Url);
                    if (!string.IsNullOrWhiteSpace(aUri.Fragment))
                    {
                        // For "#access_token=abc&x=1", Decode returns access_token=abc and x=1, so
                        // "abc" is raised.
                        string token = Decode(aUri.Fragment)["access_token"];

                        CaldanexOneAuthenticated?.Invoke(this, new CaldanexOneEventArgs(token));
                        await Navigation.PopAsync(false);
                    }
                }
                else if (Regex.IsMatch(e.Url, "/content/"))
                {
                    string aJsCommand =
@"var accessTokenFromJS = ''; if (window.localStorage.getItem('ls.authorizationData') != null) {   try   {     accessTokenFromJS = $.parseJSON(window.localStorage.getItem('ls.authorizationData')).access_token;   }   catch   {     accessTokenFromJS = '';   } } ";
                    string result = await mCaldanex1View.EvaluateJavaScriptAsync(aJsCommand);
                    // A blank script result raises nothing and leaves the page open.
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        CaldanexOneAuthenticated?.Invoke(this, new CaldanexOneEventArgs(result));
                        await Navigation.PopAsync(false);
                    }
                }
            }
        }
        async void CaldanexOneView_Navigated(Object sender, WebNavigatedEventArgs e)
        {
            if (e != null)
            {
                // URLs that match either token pattern leave the indicator showing, because that
                // navigation is expected to close the page.
                if (!Regex.IsMatch(e.Url, "access_token=.+") && !Regex.IsMatch(e.Url, "/content/"))
                {
                    mActivityIndicator.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// Strips one leading '?' or '#' and then one '/', splits on '&amp;' and then '=', and
        /// unescapes the key and the first value segment. A pair with no '=' maps to "", and a
        /// repeated key keeps its last value.
        /// </summary>
        private Dictionary<string, string> Decode(string strEncoded)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            char[] delimiterChars = { '&' };
            char[] delimiterChars2 = { '=' };

            if (strEncoded.StartsWith("?") || strEncoded.StartsWith("#"))
            {
                strEncoded = strEncoded.Substring(1);
            }
            if (strEncoded.StartsWith("/"))
            {
                strEncoded = strEncoded.Substring(1);
            }

            foreach (string element in strEncoded.Split(delimiterChars))
            {
                string[] elementTokens = element.Split(delimiterChars2);
                var key = Uri.UnescapeDataString(elementTokens[0]);
                var value = elementTokens.Length > 1 ? Uri.UnescapeDataString(elementTokens[1]) : "";
                dictionary[key] = value;
            }
            return dictionary;
        }
    }
}
