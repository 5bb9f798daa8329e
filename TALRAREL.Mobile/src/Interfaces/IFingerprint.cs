/*
 * Fingerprint contract: check IsFingerprintAvailable, call Initialize with a prompt message, and
 * handle the Success or Failure event.
 */
using System;


namespace TALRAREL.Mobile.Interfaces
{
    public interface IFingerprint
    {
        event EventHandler<FingerprintAuthenticationEventArgs> Success;
        event EventHandler<FingerprintAuthenticationEventArgs> Failure;

        bool IsFingerprintAvailable { get; }
        void Initialize(string message);
    }
}
