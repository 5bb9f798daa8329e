/*
 * Platform contract that emails log text and returns a bool.
 */
namespace TALRAREL.Mobile.Interfaces
{
    public interface IEmail
    {
        bool SendLogs(string logs);
    }
}
