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


            // ImplicitOnly hides the keyboard only if it was not opened explicitly by the user.
            manager.HideSoftInputFromWindow(talrarelCurrentActivity.Current.Activity.Window.DecorView.WindowToken, HideSoftInputFlags.ImplicitOnly);

            // AdjustNothing keeps the layout from resizing or panning while the keyboard stays
            // hidden.
            talrarelCurrentActivity.Current.Activity.Window.SetSoftInputMode(SoftInput.AdjustNothing);
        }

        public void ShowKeyboard()
        {
            InputMethodManager manager = InputMethodManager.FromContext(talrarelCurrentActivity.Current.Activity.ApplicationContext);


            manager.ShowSoftInputFromInputMethod(talrarelCurrentActivity.Current.Activity.Window.DecorView.WindowToken, ShowFlags.Implicit);

            // AdjustPan lets the window pan so the focused field stays visible above the keyboard.
            talrarelCurrentActivity.Current.Activity.Window.SetSoftInputMode(SoftInput.AdjustPan);
        }
    }
}
