using System.Security.Claims;

namespace FacilityManager.Models
{
    /// <summary>
    /// Model to hold a Firebase token used to authenicate into a facility
    /// </summary>
    public class FirebaseUserToken
    {
        /// <summary>
        /// Token string exchanged for access to one facility, paired with the multitenant user
        /// name.
        /// </summary>
        public string Token { get; set; }
        public string MultitenantUserName { get; set; }
    }
}
