// Stand-in for the Xamarin.Forms Android platform: the activity a Forms app runs in. LoadApplication makes
// the application current and shows its main page (and later main pages); the activity lifecycle becomes
// the application's start, sleep and resume; back goes to the top page first; alerts and the busy
// indicator of its pages are shown as dialogs (PopupManager).
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        private enum LifecycleState
        {
            Uninitialized,
            OnCreate,
            OnStart,
            OnResume,
            OnPause,
            OnStop,
            OnDestroy
        }

        private Xamarin.Forms.Application application;
        private PlatformNavigation platform;
        private LifecycleState previousState = LifecycleState.Uninitialized;
        private LifecycleState currentState = LifecycleState.Uninitialized;

        protected FormsAppCompatActivity()
        {
        }

        public delegate bool BackButtonPressedEventHandler(object sender, EventArgs e);

        public static event BackButtonPressedEventHandler BackPressed;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>
        /// The page the activity shows on top (the last modal page, else the main page), or null.
        /// </summary>
        public Page TopPage => platform?.TopPage;

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));

            Xamarin.Forms.Application.SetCurrentApplication(application);
            if (this.application != null)
                this.application.PropertyChanged -= AppOnPropertyChanged;
            this.application = application;
            application.PropertyChanged += AppOnPropertyChanged;

            if (platform != null)
                platform.Dispose();
            platform = new PlatformNavigation(this, application);
            FormsHost.CurrentActivity = this;
            if (currentState == LifecycleState.OnResume)
                platform.Attach();

            SetMainPage();
        }

        public override void OnBackPressed()
        {
            if (BackPressed != null && BackPressed(this, EventArgs.Empty))
                return;
            if (platform != null && platform.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            PopupManager.Subscribe(this);
            OnStateChanged(LifecycleState.OnCreate);
        }

        protected override void OnStart()
        {
            base.OnStart();
            OnStateChanged(LifecycleState.OnStart);
        }

        protected override void OnResume()
        {
            base.OnResume();
            OnStateChanged(LifecycleState.OnResume);
            platform?.Attach();
        }

        protected override void OnPause()
        {
            base.OnPause();
            OnStateChanged(LifecycleState.OnPause);
        }

        protected override void OnStop()
        {
            base.OnStop();
            OnStateChanged(LifecycleState.OnStop);
        }

        protected override void OnDestroy()
        {
            PopupManager.Unsubscribe(this);
            PopupManager.ResetBusyCount();
            if (application != null)
                application.PropertyChanged -= AppOnPropertyChanged;
            platform?.Dispose();
            platform = null;
            if (FormsHost.CurrentActivity == this)
                FormsHost.CurrentActivity = null;
            base.OnDestroy();
            OnStateChanged(LifecycleState.OnDestroy);
        }

        /// <summary>
        /// This stub only calls the base method, while the Xamarin.Forms activity also passes the
        /// result on to its registered activity result callbacks.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
        }

        /// <summary>
        /// Records the new state; the app starts after the first create and sleeps when stopped after a pause.
        /// </summary>
        private void OnStateChanged(LifecycleState state)
        {
            previousState = currentState;
            currentState = state;
            if (application == null)
                return;
            // Only start and sleep are sent here, and no state leads to resume, unlike the
            // Xamarin.Forms activity, which also records a restart and sends resume when the
            // activity starts again after one.
            if (previousState == LifecycleState.OnCreate && currentState == LifecycleState.OnStart)
                application.SendStart();
            else if (previousState == LifecycleState.OnPause && currentState == LifecycleState.OnStop)
                application.SendSleep();
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
                SetMainPage();
        }

        private void SetMainPage()
        {
            if (application.MainPage != null)
                platform.SetPage(application.MainPage);
        }
    }
}
