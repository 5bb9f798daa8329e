/*
 * Kinds of toast passed to IToast.Notify and NotifySticky.
 */
using Xamarin.Forms;

using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Controls
{
    public enum ToastType
    {
        Information,
        Success,
        Warning,
        Error,
        Basic,
    }
}
