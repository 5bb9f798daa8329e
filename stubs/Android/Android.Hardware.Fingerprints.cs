// Stand-in for the Android host (Mono.Android), namespace Android.Hardware.Fingerprints: the sensor and the
// enrolled fingerprints are as the host sets them (none by default); a scan keeps its callback and waits.
using Android.Host;

namespace Android.Hardware.Fingerprints
{
    public sealed class FingerprintManager : Java.Lang.Object
    {
        internal static readonly FingerprintManager Instance = new FingerprintManager();

        private FingerprintManager()
        {
        }

        public bool IsHardwareDetected => AndroidHost.HasFingerprintHardware;

        public bool HasEnrolledFingerprints => AndroidHost.HasEnrolledFingerprints;

        /// <summary>
        /// The scan waiting for a finger: its callback, until it is cancelled or another scan starts.
        /// </summary>
        internal AuthenticationCallback PendingCallback { get; private set; }

        /// <summary>
        /// Starts a scan; the sensor answers through the callback. Nothing touches the stand-in's
        /// sensor, so the scan waits until it is cancelled.
        /// </summary>
        public void Authenticate(CryptoObject crypto, Android.OS.CancellationSignal cancel, FingerprintAuthenticationFlags flags, AuthenticationCallback callback, Android.OS.Handler handler)
        {
            if (callback == null)
                throw new System.ArgumentException("Must supply an authentication callback");
            if (cancel != null)
            {
                if (cancel.IsCanceled)
                    return;
                cancel.SetOnCancel(() =>
                {
                    if (PendingCallback == callback)
                        PendingCallback = null;
                });
            }
            PendingCallback = callback;
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationError([Android.Runtime.GeneratedEnum] FingerprintState errorCode, Java.Lang.ICharSequence errString)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationHelp([Android.Runtime.GeneratedEnum] FingerprintState helpCode, Java.Lang.ICharSequence helpString)
            {
            }

            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }
        }

        public sealed class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult(CryptoObject cryptoObject)
            {
                CryptoObject = cryptoObject;
            }

            public CryptoObject CryptoObject { get; }
        }

        public sealed class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(Javax.Crypto.Cipher cipher)
            {
                Cipher = cipher;
            }

            public Javax.Crypto.Cipher Cipher { get; }
        }
    }

    [System.Flags]
    public enum FingerprintAuthenticationFlags
    {
        None = 0
    }

    public enum FingerprintState
    {
        ErrorHwUnavailable = 1,
        ErrorUnableToProcess = 2,
        ErrorTimeout = 3,
        ErrorNoSpace = 4,
        ErrorCanceled = 5,
        ErrorLockout = 7
    }
}
