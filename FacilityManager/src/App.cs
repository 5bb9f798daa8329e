/*
 * Starts the app: it initialises the flow list control, names the app and turns on push
 * notifications in the base configuration, keeps the session's push token current whenever the
 * base app reports a token refresh, and opens on the login page inside a navigation stack.
 */
using DLToolkit.Forms.Controls;
using FacilityManager.Pages;
using FacilityManager.Utils;
using Newtonsoft.Json;
using Xamarin.Forms;
using TALRAREL.Mobile;

namespace FacilityManager
{
    public class App : talrarelApp
    {
        public App()
        {
            FlowListView.Init();
            TALRAREL.Mobile.BaseApp.talrarelConfigurations.AppName = "FacilityManager";
            TALRAREL.Mobile.BaseApp.talrarelConfigurations.IsPushNotificationEnabled = true;
            TokenRefresh += App_TokenRefresh;
            MainPage = new NavigationPage(new LoginPage());
        }

        private void App_TokenRefresh(object sender, PushNotificationEventArgs e)
        {
            // The session keeps only the latest identifier; each refresh overwrites it.
            FMSession.FirebaseToken = e.Identifier;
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
    }
}
