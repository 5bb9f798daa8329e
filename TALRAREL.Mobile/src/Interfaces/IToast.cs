/*
 * Toast contract. Notify shows a message for a given duration and returns a bool. NotifySticky
 * takes no duration, runs asynchronously and accepts a cancellation token and a modal flag.
 * HideAll clears all toasts.
 */
using System.Threading;
using System.Threading.Tasks;
using System;
using TALRAREL.Mobile.Controls;

namespace TALRAREL.Mobile.Interfaces
{
    public interface IToast
    {
        bool Notify(ToastType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true);

        Task NotifySticky(ToastType type, string title, string description, object context = null, bool clickable = true, CancellationToken cancellationToken = default(CancellationToken), bool modal = false);


        void HideAll();
    }
}
