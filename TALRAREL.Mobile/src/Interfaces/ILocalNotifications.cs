/*
 * Local notification contract. The id given to Show is the one Cancel uses, and one overload
 * schedules the notification for a set time.
 */
using System;

namespace TALRAREL.Mobile.Interfaces
{
    public interface ILocalNotifications
    {
        void Show(string title, string body, int id = 0);
        void Show(string title, string body, int id, DateTime notifyTime);
        void Cancel(int id);
    }
}
