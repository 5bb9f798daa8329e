/*
 * Carries touch events from a platform effect to shared code: TouchEffect is a routing effect
 * found by its id, and OnTouchAction raises TouchAction with the touched element as sender.
 */
using System;
using Xamarin.Forms;

namespace TouchTracking
{
    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        /// <summary>
        /// All four values are set only through the constructor.
        /// </summary>
        public long Id { private set; get; }
        public TouchActionType Type { private set; get; }
        public Point Location { private set; get; }
        public bool IsInContact { private set; get; }
    }

    public class TouchEffect : RoutingEffect
    {
        // Event to notify the application about the touch interaction
        public event TouchActionEventHandler TouchAction;

        /// <summary>
        /// Xamarin.Forms matches this id against the group and name a platform effect is exported
        /// under; with no match, the effect does nothing on that platform.
        /// </summary>
        public TouchEffect() : base("FacilityManager.TouchEffect") { }

        public bool Capture { set; get; }

        public void OnTouchAction(Element element, TouchActionEventArgs args) => TouchAction?.Invoke(element, args);
    }
}
