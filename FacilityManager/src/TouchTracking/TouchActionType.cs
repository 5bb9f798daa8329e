/*
 * Stages of a touch: enter, press, move, release, exit or cancel.
 */
namespace TouchTracking
{
    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }

}
