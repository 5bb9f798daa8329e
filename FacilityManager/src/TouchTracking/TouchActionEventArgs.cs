/*
 * Handler signature that receives the sender and the TouchActionEventArgs for each touch action.
 */
using Xamarin.Forms;

namespace TouchTracking
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
