namespace TALRAREL.Mobile.Droid.Utils
{
    /// <summary>
    /// A local notification as it travels, serialized as XML, in the extra of a scheduled alarm.
    /// </summary>
    public class talrarelLocalNotification
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
    }
}
