/*
 * Platform contract for phone calls, SMS, email to an address and closing the app.
 */
namespace TALRAREL.Mobile.Interfaces
{
    public interface IServices
    {
        void MakePhoneCall(string phoneNumber);
        void SendSMS(string phoneNumber);
        void SendEmail(string emailId);
        void CloseApplication();
    }
}
