using System;

namespace TALRAREL.Mobile.Interfaces
{
    /// <summary>
    /// Fingerprint authentication.
    /// </summary>
    public class FingerprintAuthenticationEventArgs : EventArgs
    {
        /// <summary>
        /// Gets a value indicating whether this instance is authentic.
        /// </summary>
        /// <value><c>true</c> if this instance is authentic; otherwise, <c>false</c>.</value>
        public bool IsAuthentic { get; private set; }
        /// <summary>
        /// Gets a value indicating whether this instance is error.
        /// </summary>
        /// <value><c>true</c> if this instance is error; otherwise, <c>false</c>.</value>
        public bool IsError { get; private set; }
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// IsError stays false here, and ErrorMessage stays null.
        /// </summary>
        public FingerprintAuthenticationEventArgs (bool isSuccess)
        {
            IsAuthentic = isSuccess;
        }

        /// <summary>
        /// IsAuthentic stays false when an error is reported.
        /// </summary>
        public FingerprintAuthenticationEventArgs (string error)
        {
            IsError = true;
            ErrorMessage = error;
        }
    }
}
