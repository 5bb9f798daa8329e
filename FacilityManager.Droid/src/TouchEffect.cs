/*
 * Turns each Android touch on the element's native view into a Pressed, Moved, Entered, Exited,
 * Released or Cancelled action, and passes it to the shared TouchTracking effect attached to the
 * same Forms element. OnAttached finds that effect and subscribes to the view's Touch event.
 * OnTouch keeps pointersOver for the pointers that went down here, so that moves and releases are
 * reported only for those pointers. Positions are converted to device-independent units before
 * FireEvent forwards them.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using FacilityManager.Droid;
using TouchTracking;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ResolutionGroupName("FacilityManager")]
[assembly: ExportEffect(typeof(FacilityManager.Droid.TouchEffect), "TouchEffect")]
namespace FacilityManager.Droid
{
  public class TouchEffect : PlatformEffect
  {
    AView view;
    Element formsElement;
    TouchTracking.TouchEffect libTouchEffect;
    float density;

    // The pointers that went down on this view, and whether each is over it now.
    Dictionary<int, bool> pointersOver = new Dictionary<int, bool>();

    protected override void OnAttached()
    {
      // Layouts have no native control, so their container view receives the touches instead.
      view = Control == null ? Container : Control;
      formsElement = Element;
      // If the element carries no shared effect, nothing can receive the actions, so no handler is
      // attached below.
      libTouchEffect = (TouchTracking.TouchEffect)formsElement.Effects.FirstOrDefault(e => e is TouchTracking.TouchEffect);

      if (libTouchEffect != null && view != null)
      {
        // Density is read once at attach time. At density 2.0, a raw x of 300 pixels becomes 150
        // units.
        density = view.Resources.DisplayMetrics.Density;
        view.Touch += OnTouch;
      }
    }

    protected override void OnDetached()
    {
      if (view != null)
      {
        view.Touch -= OnTouch;
      }
      // Pointers that are still down at detach get no Released or Cancelled action.
      pointersOver.Clear();
    }

    /// <summary>
    /// With Capture on, every event of a pointer that went down here is reported here, even once
    /// it has left the view. With Capture off, a pointer leaving the view is reported as Exited
    /// and its moves are reported again only after it comes back (Entered).
    /// </summary>
    void OnTouch(object sender, AView.TouchEventArgs args)
    {
      MotionEvent motionEvent = args.Event;
      int pointerIndex = motionEvent.ActionIndex;
      int id = motionEvent.GetPointerId(pointerIndex);

      switch (motionEvent.ActionMasked)
      {
        case MotionEventActions.Down:
        case MotionEventActions.PointerDown:
          pointersOver[id] = true;
          FireEvent(id, TouchActionType.Pressed, LocationOf(motionEvent, pointerIndex), true);
          break;

        case MotionEventActions.Move:
          // A move carries every pointer that is down.
          for (pointerIndex = 0; pointerIndex < motionEvent.PointerCount; pointerIndex++)
          {
            id = motionEvent.GetPointerId(pointerIndex);
            // A pointer that went down outside this view has no entry and is skipped.
            if (!pointersOver.ContainsKey(id))
            {
              continue;
            }
            Point location = LocationOf(motionEvent, pointerIndex);
            if (libTouchEffect.Capture)
            {
              FireEvent(id, TouchActionType.Moved, location, true);
            }
            else
            {
              // Without capture, a pointer leaving a 100-wide view at x 120 fires Exited once, and
              // its later moves are dropped until it comes back.
              bool over = IsOver(location);
              if (over != pointersOver[id])
              {
                pointersOver[id] = over;
                FireEvent(id, over ? TouchActionType.Entered : TouchActionType.Exited, location, true);
              }
              if (over)
              {
                FireEvent(id, TouchActionType.Moved, location, true);
              }
            }
          }
          break;

        case MotionEventActions.Up:
        case MotionEventActions.PointerUp:
          if (pointersOver.TryGetValue(id, out bool wasOver))
          {
            pointersOver.Remove(id);
            // Without capture, a pointer lifted outside the view gets no Released, because it was
            // already reported as Exited.
            if (libTouchEffect.Capture || wasOver)
            {
              FireEvent(id, TouchActionType.Released, LocationOf(motionEvent, pointerIndex), false);
            }
          }
          break;

        case MotionEventActions.Cancel:
          for (pointerIndex = 0; pointerIndex < motionEvent.PointerCount; pointerIndex++)
          {
            id = motionEvent.GetPointerId(pointerIndex);
            // Remove returns true only for tracked pointers, so each of them gets exactly one
            // Cancelled.
            if (pointersOver.Remove(id))
            {
              FireEvent(id, TouchActionType.Cancelled, LocationOf(motionEvent, pointerIndex), false);
            }
          }
          break;
      }
    }

    /// <summary>
    /// The pointer's place relative to the view, in device-independent units.
    /// </summary>
    Point LocationOf(MotionEvent motionEvent, int pointerIndex)
    {
      return new Point(motionEvent.GetX(pointerIndex) / density, motionEvent.GetY(pointerIndex) / density);
    }

    bool IsOver(Point location)
    {
      var visual = formsElement as VisualElement;
      // An element with no size counts as always under the pointer. The bounds are exclusive, so x
      // equal to Width counts as outside.
      return visual == null || (location.X >= 0 && location.Y >= 0 && location.X < visual.Width && location.Y < visual.Height);
    }

    void FireEvent(int id, TouchActionType actionType, Point location, bool isInContact)
    {
      libTouchEffect.OnTouchAction(formsElement, new TouchActionEventArgs(id, actionType, location, isInContact));
    }
  }
}
