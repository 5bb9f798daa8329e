using System;
namespace FacilityManager.Utils
{
    /// <summary>
    /// Carries the access token handed to CaldanexOneAuthenticated subscribers.
    /// </summary>
    public class CaldanexOneEventArgs : EventArgs
    {
        public CaldanexOneEventArgs(String token)
        {
            Token = token;
        }
        public String Token { get; private set; }
    }
}
