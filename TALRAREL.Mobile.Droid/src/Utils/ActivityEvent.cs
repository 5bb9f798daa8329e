/*
 * Names the lifecycle step that ActivityLifecycleContextListener passes to RaiseStateChanged.
 */
namespace TALRAREL.Mobile.Droid.Utils
{
    public enum ActivityEvent
    {
        Created,
        Resumed,
        Paused,
        Destroyed,
        SaveInstanceState,
        Started,
        Stopped
    }
}
