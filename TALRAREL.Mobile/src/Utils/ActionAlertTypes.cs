/*
 * Alert kinds: the four levels shared with ToastType, plus Question.
 */
namespace TALRAREL.Mobile.Utils
{
    public enum ActionAlertTypes
    {
        Information,
        Success,
        Warning,
        Error,
        Question
    }
}
