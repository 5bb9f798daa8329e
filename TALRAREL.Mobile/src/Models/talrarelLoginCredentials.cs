/*
 * Holds the username and password typed on a login screen and raises PropertyChanged when either
 * changes, so bindings can follow. Each setter also runs CanLogin, which checks that both fields
 * have text and that a default connection profile is stored. CanLogin returns a LoginErrorMessage
 * code as an int. The backing fields start as empty strings, so the getters never return null.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Models
{
    /// <summary>
    /// Login credentials.
    /// </summary>
    internal class talrarelLoginCredentials : INotifyPropertyChanged
    {
        private string _username = string.Empty;
        private string _password = string.Empty;

        /// <summary>
        /// Occurs when property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public string Username
        {
            get { return _username; }
            set
            {
                // Equals uses an ordinal comparison, so a change in letter case alone still counts
                // as an edit. A null value never equals the stored string, so assigning null to an
                // empty field still stores empty and raises the event.
                if (_username.Equals(value, StringComparison.Ordinal))
                    return;

                _username = value ?? string.Empty;
                OnPropertyChanged();
                // The result is not used here, but each change still builds a DAL and looks up the
                // default profile.
                CanLogin();
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            get { return _password; }
            set
            {
                if (_password.Equals(value, StringComparison.Ordinal))
                    return;

                _password = value ?? string.Empty;
                OnPropertyChanged();
                CanLogin();
            }
        }

        /// <summary>
        /// The profile check runs second, so its code wins when both checks fail. For example, a
        /// blank username with no default profile returns ConnectionProfileNotSet, not
        /// UsernameOrPasswordEmpty.
        /// </summary>
        internal int CanLogin()
        {
            talrarelConnectionProfileDAL dalConnection = new talrarelConnectionProfileDAL();
            var connectionProfile = dalConnection.GetDefaultProfile();
            int iLoginErrorMessage = (int)LoginErrorMessage.NoError;
            if (string.IsNullOrWhiteSpace(_username) || string.IsNullOrWhiteSpace(_password))
            {
                iLoginErrorMessage = (int)LoginErrorMessage.UsernameOrPasswordEmpty;
            }
            if (connectionProfile == null)
            {
                iLoginErrorMessage = (int)LoginErrorMessage.ConnectionProfileNotSet;
            }
            return iLoginErrorMessage;
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so the setters pass
        /// "Username" or "Password" without naming them.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
