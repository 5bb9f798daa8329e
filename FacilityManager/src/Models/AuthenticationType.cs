/*
 * Pairs a login authentication mode with a yardioneurl string; both stay at their defaults until
 * set.
 */
using Xamarin.Forms;
using FacilityManager.Utils;
using SQLite;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class AuthenticationType
    {
        public LoginAuthenticationMode mode { get; set; }
        public string yardioneurl { get; set; }

        public AuthenticationType()
        {

        }
    }
}
