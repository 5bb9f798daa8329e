namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Slide view kept by a page under a name and opened as a popup.
    /// </summary>
    public class talrarelSlidePopupView : talrarelSlideMenuView
    {
    }
}
