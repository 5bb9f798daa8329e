/*
 * Tracks the app's current Android activity through a lifecycle listener registered on the
 * Application, and carries activity events to subscribers of ActivityStateChanged.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using TALRAREL.Mobile.Droid.Interfaces;
using TALRAREL.Mobile.Droid.Utils;

namespace TALRAREL.Mobile.Droid.Implementations
{
    /// <summary>
    /// Pairs an activity with the lifecycle event that affected it.
    /// </summary>
    public class ActivityEventArgs : EventArgs
    {
        internal ActivityEventArgs(Activity activity, ActivityEvent ev)
        {
            Event = ev;
            Activity = activity;
        }

        public ActivityEvent Event { get; }
        public Activity Activity { get; }
    }

    [Preserve(AllMembers = true)]
    public class talrarelCurrentActivityImplementation : ICurrentActivity
    {
        private ActivityLifecycleContextListener _lifecycleListener;

        public Activity Activity
        {
            get => _lifecycleListener?.Activity;
            // Setting only initialises when no listener exists yet; once one exists, assigned
            // values are ignored.
            set
            {
                if (_lifecycleListener == null) Init(value, null);
            }
        }

        public event EventHandler<ActivityEventArgs> ActivityStateChanged;

        internal void RaiseStateChanged(Activity activity, ActivityEvent ev)
        {
            ActivityStateChanged?.Invoke(this, new ActivityEventArgs(activity, ev));
        }

        public Android.Content.Context AppContext => Application.Context;

        public void Init(Application application)
        {
            // This guard makes repeated Init calls register the lifecycle callbacks only once.
            if (_lifecycleListener != null)
                return;

            _lifecycleListener = new ActivityLifecycleContextListener();
            application.RegisterActivityLifecycleCallbacks(_lifecycleListener);
        }

        public void Init(Activity activity, Bundle bundle)
        {
            Init(activity.Application);
            // Unlike the property setter, this overwrites the tracked activity on every call, even
            // after initialisation.
            _lifecycleListener.Activity = activity;
        }

    }
}
