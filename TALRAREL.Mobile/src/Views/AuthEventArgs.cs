using System;
namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Allows passage of <see cref="Exception.Message"/> value to <see cref="talrarelSignIn"/> class for use in displayed error messages.
    /// </summary>
    public class AuthEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage { get; set; }
    }
}
