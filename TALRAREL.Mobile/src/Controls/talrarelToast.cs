using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Shows a toast
    /// </summary>
    public static class talrarelToast
    {
        /// <summary>
        /// Shows the toast.
        /// </summary>
        /// <param name="type">The type of toast to display</param>
        /// <param name="title">The title of the toast - must be short for messsage strip</param>
        /// <param name="description">The description of the toast - larger than title</param>
        /// <param name="duration">How long the toast is visible before expiring</param>
        public static void ShowToast(ToastType type, string title, string description, TimeSpan duration)
        {
            // The platform supplies IToast through DependencyService; with no registration this
            // call has nothing to notify.
            DependencyService.Get<IToast>().Notify(type, title, description, duration);
        }
    }
}
