/*
 * Shows and hides a modal activity dialog; the message is optional.
 */
namespace FacilityManager.Interfaces
{
    public interface IActivityIndicatorDialog
    {
        void ShowActivityIndicatorDialog(string message = null);
        void HideActivityIndicatorDialog();
    }
}
