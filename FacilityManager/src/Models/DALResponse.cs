/*
 * Wraps the result of a data-access call: the Item on success plus flags for an error, an expired
 * login and a call that was not attempted.
 */
using Xamarin.Forms;
using SQLite;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class DALResponse<T> 
    {
        string mErrorMessage;
        bool mAuthenticationRequired;

        public string ErrorMessage
        {
            get
            {
                return mErrorMessage;
            }
            // A non-blank message forces Success to false, but clearing it never sets Success back
            // to true; set Success first, since a later true overwrites the failure.
            set
            {
                mErrorMessage = value;
                if (!string.IsNullOrWhiteSpace(mErrorMessage))
                {
                    this.Success = false;
                }
            }
        }

        public bool Success { get; set; }

        public T Item { get; set; }

        public bool AuthenticationRequired
        {
            get
            {
                return mAuthenticationRequired;
            }
            set
            {
                mAuthenticationRequired = value;
                if (mAuthenticationRequired)
                {
                    this.Success = false;
                }
            }
        }
        public bool NotAttempted { get; set; }
    }
}
