namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Results of talrarelLoginCredentials.CanLogin, compared as numbers by the login pages.
    /// </summary>
    public enum LoginErrorMessage
    {
        NoError = 0,
        UsernameOrPasswordEmpty = 1,
        ConnectionProfileNotSet = 2
    }
}
