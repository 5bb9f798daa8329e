/*
 * Platform contract to hide, show or recolor the status bar.
 */
namespace TALRAREL.Mobile.Interfaces
{
    public interface IStatusBar
    {
        void HideStatusBar();
        void ShowStatusBar();
        void SetStatusBarColor(Xamarin.Forms.Color color);
    }
}
