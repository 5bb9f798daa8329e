/*
 * Receives the application's activity lifecycle callbacks and passes each one, with its activity
 * and an ActivityEvent, to RaiseStateChanged on the shared current-activity implementation.
 * Created, Resumed and Paused also store that activity as the current one. Destroyed, Started,
 * Stopped and SaveInstanceState only report the step.
 */
using System;
using Android.App;
using Android.OS;
using TALRAREL.Mobile.Droid.Implementations;

namespace TALRAREL.Mobile.Droid.Utils
{
    /// <summary>
    /// Keeps the activity last created or resumed, weakly, and reports each lifecycle step to
    /// talrarelCurrentActivity's ActivityStateChanged.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class ActivityLifecycleContextListener : Java.Lang.Object, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// The reference is weak, so a finished activity can still be garbage-collected; once it
        /// is, Activity reads null.
        /// </summary>
        readonly WeakReference<Activity> currentActivity = new WeakReference<Activity>(null);

        public Activity Activity
        {
            get
            {
                return currentActivity.TryGetTarget(out Activity activity) ? activity : null;
            }
            set
            {
                currentActivity.SetTarget(value);
            }
        }

        /// <summary>
        /// The cast to the concrete type is needed because RaiseStateChanged is not part of
        /// ICurrentActivity. talrarelCurrentActivity always builds this type.
        /// </summary>
        talrarelCurrentActivityImplementation Current => (talrarelCurrentActivityImplementation)talrarelCurrentActivity.Current;

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            Activity = activity;
            Current.RaiseStateChanged(activity, ActivityEvent.Created);
        }

        public void OnActivityDestroyed(Activity activity)
        {
            // The stored reference is not cleared here, so Activity can still return the destroyed
            // activity until it is collected or another activity replaces it.
            Current.RaiseStateChanged(activity, ActivityEvent.Destroyed);
        }

        public void OnActivityPaused(Activity activity)
        {
            Activity = activity;
            Current.RaiseStateChanged(activity, ActivityEvent.Paused);
        }

        public void OnActivityResumed(Activity activity)
        {
            Activity = activity;
            Current.RaiseStateChanged(activity, ActivityEvent.Resumed);
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
            Current.RaiseStateChanged(activity, ActivityEvent.SaveInstanceState);
        }

        public void OnActivityStarted(Activity activity)
        {
            Current.RaiseStateChanged(activity, ActivityEvent.Started);
        }

        public void OnActivityStopped(Activity activity)
        {
            Current.RaiseStateChanged(activity, ActivityEvent.Stopped);
        }
    }
}
