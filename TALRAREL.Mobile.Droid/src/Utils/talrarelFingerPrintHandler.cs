/*
 * Wraps Android's fingerprint authentication callback. StartAuthentication starts a scan, and the
 * system then calls back into this object, which turns each outcome into a Success or Failure
 * event.
 */
using System;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Fingerprints;
using Android.OS;
using AndroidX.Core.Content;
using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Droid.Utils
{
    /// <summary>
    /// Runs one fingerprint scan and reports its outcome through Success or Failure.
    /// </summary>
    public class talrarelFingerPrintHandler : FingerprintManager.AuthenticationCallback
    {
        Context context;
        CancellationSignal cancellationSignal;

        public event EventHandler<FingerprintAuthenticationEventArgs> Success;
        public event EventHandler<FingerprintAuthenticationEventArgs> Failure;

        public talrarelFingerPrintHandler(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Without the fingerprint permission no scan is started.
        /// </summary>
        public void StartAuthentication(FingerprintManager manager, FingerprintManager.CryptoObject cryptoObject)
        {
            // A new signal is made on every call, before the permission check, so it replaces any
            // earlier one even when no scan starts.
            cancellationSignal = new CancellationSignal();
            if (ContextCompat.CheckSelfPermission(context, Manifest.Permission.UseFingerprint) != Permission.Granted)
            {
                // Returns silently: neither event is raised, so a caller waiting on them hears
                // nothing.
                return;
            }
            manager.Authenticate(cryptoObject, cancellationSignal, 0, this, null);
        }

        public override void OnAuthenticationSucceeded(FingerprintManager.AuthenticationResult result)
        {
            Success?.Invoke(this, new FingerprintAuthenticationEventArgs(true));
        }

        public override void OnAuthenticationFailed()
        {
            // An unrecognized finger does not end the scan; Android keeps listening, so Failure
            // can fire several times before another outcome.
            Failure?.Invoke(this, new FingerprintAuthenticationEventArgs("Fingerprint not recognized. Try again."));
        }

        public override void OnAuthenticationError(FingerprintState errorCode, Java.Lang.ICharSequence errString)
        {
            // A null errString gives the event a null message.
            Failure?.Invoke(this, new FingerprintAuthenticationEventArgs(errString?.ToString()));
        }
    }
}
