namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Ways to log in, matching the setup menus in talrarelConfigurations.
    /// </summary>
    public enum AuthenticationMethods
    {
        CaldanexOne,
        /// <summary>
        /// The member name contains an accented letter, so its ToString output contains it too.
        /// </summary>
        Café,
        Manual,
        QRCode
    }
}
