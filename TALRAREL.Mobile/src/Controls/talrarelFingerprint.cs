/*
 * Wraps the platform IFingerprint implementation that the DependencyService resolves, and
 * re-raises its Success and Failure events with this wrapper as sender. The constructor subscribes
 * to both events, Initialize passes the prompt message through, and Dispose removes the two
 * handlers so the platform object no longer calls back into this instance.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelFingerprint
    {
        #region Properties
        IFingerprint fingerprint;

        /// <summary>
        /// Reports false when no implementation object is held.
        /// </summary>
        public bool IsFingerprintAvailable =>
            fingerprint?.IsFingerprintAvailable ?? false;
        #endregion

        #region Events

        public event EventHandler<FingerprintAuthenticationEventArgs> Success;
        public event EventHandler<FingerprintAuthenticationEventArgs> Failure;

        #endregion

        #region Methods

        public talrarelFingerprint()
        {
            fingerprint = DependencyService.Get<IFingerprint>();
            fingerprint.Success += OnSuccess;
            fingerprint.Failure += OnFailure;
        }

        public void Initialize(string message)
        {
            fingerprint.Initialize(message);
        }

        public void Dispose()
        {
            fingerprint.Success -= OnSuccess;
            fingerprint.Failure -= OnFailure;
        }

        private void OnSuccess(object sender, FingerprintAuthenticationEventArgs e)
        {
            Success?.Invoke(this, e);
        }

        private void OnFailure(object sender, FingerprintAuthenticationEventArgs e)
        {
            Failure?.Invoke(this, e);
        }

        #endregion
    }
}
