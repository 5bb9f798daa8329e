// Stand-in for the Android host (Mono.Android), namespace Android.Hardware.Fingerprints: the sensor and the
// enrolled fingerprints are as the host sets them (none by default).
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

        public sealed class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(Javax.Crypto.Cipher cipher)
            {
                Cipher = cipher;
            }

            public Javax.Crypto.Cipher Cipher { get; }
        }
    }
}
