using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Base <see cref="ContentView"/> for TALRAREL Mobile <see cref="talrarelBaseApp"/>.
    /// </summary>
    public class talrarelBaseContentView : ContentView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="talrarelBaseContentView"/> class.
        /// </summary>
        public talrarelBaseContentView()
            : base()
        {
            // The theme is applied once per instance, and only when the app configuration turns
            // theming on.
            if (talrarelConfigurations.ApplyTheme)
            {
                Theme.SetTheme();
            }
        }
        /// <summary>
        /// Validates the controls of this view or page. Applicable to entries, pickers, editors, etc.
        /// </summary>
        /// <returns>True if all validations have passed (or if the user has corrected the invalid entries).</returns>
        public bool ValidateControls()
        {
            return false;
        }
        /// <summary>
        /// Displays a toast on the bottom of the screen.
        /// </summary>
        /// <param name="ToastMessage">The toast message.</param>
        /// <param name="type">The type.</param>
        /// <param name="ToastHeading">The optional toast heading.</param>
        public void DisplayToast(string ToastMessage, ToastType type, string ToastHeading = "")
        {
            // The toast is routed through the shared base helper with this view as its host, so
            // views and pages show toasts the same way.
            talrarelBase.DisplayToast(this, ToastMessage, type, ToastHeading);
        }       
    }
}
