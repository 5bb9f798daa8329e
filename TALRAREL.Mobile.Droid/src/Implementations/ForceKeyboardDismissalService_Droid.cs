/*
 * Hides or shows the soft keyboard for whichever activity is current and changes how that window
 * reacts to it, registered with the Xamarin.Forms DependencyService.
 */
using TALRAREL.Mobile.Interfaces;
using Android.Views.InputMethods;
using TALRAREL.Mobile.Droid.Utils;
using Android.Content;
using Android.Views;

[assembly: Xamarin.Forms.Dependency(typeof(TALRAREL.Mobile.Droid.Implementations.ForceKeyboardDismissalService_Droid))]

namespace TALRAREL.Mobile.Droid.Implementations
{
    public class ForceKeyboardDismissalService_Droid : IForceKeyboardDismissalService
    {
        public void DismissKeyboard()
        {
            InputMethodManager manager = InputMethodManager.FromContext(talrarelCurrentActivity.Current.Activity.ApplicationContext);


            // None hides the keyboard even if it was opened explicitly by the user.
            manager.HideSoftInputFromWindow(talrarelCurrentActivity.Current.Activity.Window.DecorView.WindowToken, HideSoftInputFlags.None);

            // AdjustNothing keeps the window from resizing or panning afterwards; ShowKeyboard
            // switches it back to AdjustPan.
            talrarelCurrentActivity.Current.Activity.Window.SetSoftInputMode(SoftInput.AdjustNothing);
        }

        public void ShowKeyboard()
        {
            InputMethodManager manager = InputMethodManager.FromContext(talrarelCurrentActivity.Current.Activity.ApplicationContext);


            // ShowSoftInput needs a view, so this targets the focused view, or the decor view when
            // nothing has focus. Implicit lets later implicit hide requests close the keyboard
            // again.
            manager.ShowSoftInput(talrarelCurrentActivity.Current.Activity.CurrentFocus ?? talrarelCurrentActivity.Current.Activity.Window.DecorView, ShowFlags.Implicit);

            talrarelCurrentActivity.Current.Activity.Window.SetSoftInputMode(SoftInput.AdjustPan);
        }
    }
}
