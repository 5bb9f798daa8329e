// Stand-in for the Android host (Plugin.CurrentActivity), namespace Plugin.CurrentActivity: the current
// activity, tracked through the application's activity lifecycle callbacks once Init has been called.
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        Context AppContext { get; }

        void Init(Application application);

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation : ICurrentActivity
    {
        private Listener listener;
        /// <summary>
        /// Held by a strong reference; Plugin.CurrentActivity holds the current activity through a
        /// weak reference.
        /// </summary>
        private Activity activity;

        public Activity Activity
        {
            get => activity;
            set => activity = value;
        }

        public Context AppContext => Application.Context;

        public void Init(Application application)
        {
            if (listener != null)
                return;
            listener = new Listener(this);
            application.RegisterActivityLifecycleCallbacks(listener);
        }

        public void Init(Activity activity, Bundle bundle)
        {
            Init(activity.Application);
            Activity = activity;
        }

        private sealed class Listener : Java.Lang.Object, Application.IActivityLifecycleCallbacks
        {
            private readonly CurrentActivityImplementation owner;

            public Listener(CurrentActivityImplementation owner)
            {
                this.owner = owner;
            }

            public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
            {
                owner.activity = activity;
            }

            public void OnActivityStarted(Activity activity)
            {
            }

            public void OnActivityResumed(Activity activity)
            {
                owner.activity = activity;
            }

            public void OnActivityPaused(Activity activity)
            {
            }

            public void OnActivityStopped(Activity activity)
            {
            }

            public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
            {
            }

            public void OnActivityDestroyed(Activity activity)
            {
                if (owner.activity == activity)
                    owner.activity = null;
            }
        }
    }
}
