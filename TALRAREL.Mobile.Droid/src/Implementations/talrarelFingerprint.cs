/*
 * Runs fingerprint authentication through the Android FingerprintManager and reports the outcome
 * through the Success and Failure events. Initialize checks the device step by step and generates
 * an AES key in the Android keystore that requires user authentication. It then initialises a
 * cipher with that key and hands the resulting CryptoObject to talrarelFingerPrintHandler, whose
 * results are relayed as this class's own events. Callers must subscribe before calling
 * Initialize, because every problem, exceptions included, is reported through Failure rather than
 * thrown.
 */
using System;
using Android.App;
using Android.Hardware.Fingerprints;
using Android.OS;
using Android.Runtime;
using Android.Security.Keystore;
using AndroidX.Core.Content;
using Java.Security;
using Javax.Crypto;
using TALRAREL.Mobile.Droid.Implementations;
using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Interfaces;
using Android.Content;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(TALRAREL.Mobile.Droid.Implementations.talrarelFingerprint))]

namespace TALRAREL.Mobile.Droid.Implementations
{
    public class talrarelFingerprint : IFingerprint
    {
        Cipher cipher;
        KeyStore keyStore;
        KeyGenerator keyGenerator;
        /// <summary>
        /// Built from cipher once it is initialised and passed to the handler's
        /// StartAuthentication.
        /// </summary>
        FingerprintManager.CryptoObject cryptoObject;
        FingerprintManager fingerprintManager;
        Android.App.KeyguardManager keyguardManager;
        Context context;


        /// <summary>
        /// Keystore alias of the key; GenerateKey and InitCipher must use the same name for the
        /// cipher to find the generated key.
        /// </summary>
        private static string KEY_NAME = "TALRAREL.Mobile";


        public event EventHandler<FingerprintAuthenticationEventArgs> Success;
        public event EventHandler<FingerprintAuthenticationEventArgs> Failure;

        /// <summary>
        /// Only checks that the service exists and a sensor is present; permission, enrolled
        /// fingerprints and lockscreen security are checked by Initialize. It also stores the
        /// manager in the field, and any exception counts as unavailable.
        /// </summary>
        public bool IsFingerprintAvailable
        {
            get
            {
                try
                {
                    fingerprintManager = (Android.Hardware.Fingerprints.FingerprintManager)context.GetSystemService(Context.FingerprintService);
                    if (fingerprintManager == null)
                        return false;
                    if (!fingerprintManager.IsHardwareDetected)
                        return false;
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// Captures the activity that is current at construction, and the instance keeps using it
        /// even if another activity becomes current later.
        /// </summary>
        public talrarelFingerprint()
        {
            context = talrarelCurrentActivity.Current.Activity;
        }

        /// <summary>
        /// Runs the checks in order: service present, sensor present, permission granted, at least
        /// one fingerprint enrolled, lockscreen secured. The first check that fails raises Failure
        /// with a user-facing message and stops.
        /// </summary>
        public void Initialize(string message)
        {
            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
                {
                    keyguardManager = (Android.App.KeyguardManager)context.GetSystemService(Context.KeyguardService);
                    fingerprintManager = (Android.Hardware.Fingerprints.FingerprintManager)context.GetSystemService(Context.FingerprintService);
                    if (fingerprintManager == null)
                    {
                        Failure?.Invoke(this, new FingerprintAuthenticationEventArgs("Your device doesn't support fingerprint authentication"));
                        return;
                    }

                    if (!fingerprintManager.IsHardwareDetected)
                    {
                        Failure?.Invoke(this, new FingerprintAuthenticationEventArgs("Your device doesn't support fingerprint authentication"));
                        return;
                    }
                    if (ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.UseFingerprint) != Android.Content.PM.Permission.Granted)
                    {
                        Failure?.Invoke(this, new FingerprintAuthenticationEventArgs("Please enable the fingerprint permission"));
                        return;
                    }
                    if (!fingerprintManager.HasEnrolledFingerprints)
                    {
                        Failure?.Invoke(this, new FingerprintAuthenticationEventArgs("No fingerprint configured. Please register at least one fingerprint in your device's Settings"));
                        return;
                    }
                    if (!keyguardManager.IsKeyguardSecure)
                    {
                        Failure?.Invoke(this, new FingerprintAuthenticationEventArgs("Please enable lockscreen security in your device's Settings"));
                        return;
                    }
                    // A fresh key is generated under KEY_NAME on every call. If this fails it
                    // raises Failure, but Initialize still goes on to InitCipher.
                    GenerateKey();

                    if (InitCipher())
                    {
                        cryptoObject = new FingerprintManager.CryptoObject(cipher);

                        // A new handler is created on each call and subscribed to this instance's
                        // private relay methods.
                        talrarelFingerPrintHandler helper = new talrarelFingerPrintHandler(context);
                        helper.Success += FingerPrintHandler_Success;
                        helper.Failure += FingerPrintHandler_Failure;
                        helper.StartAuthentication(fingerprintManager, cryptoObject);
                    }
                }
            }
            catch (Exception ex)
            {
                Failure?.Invoke(this, new FingerprintAuthenticationEventArgs(ex.Message));
            }
        }


        private void GenerateKey()
        {
            try
            {
                // Load(null) must be called on the AndroidKeyStore before keys can be generated in
                // it or read from it.
                keyStore = KeyStore.GetInstance("AndroidKeyStore");
                keyGenerator = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, "AndroidKeyStore");
                keyStore.Load(null);
                // AES/CBC/PKCS7 for both encrypt and decrypt. SetUserAuthenticationRequired(true)
                // makes the key usable only after the user authenticates, which ties the cipher to
                // the fingerprint scan.
                keyGenerator.Init(new KeyGenParameterSpec.Builder(KEY_NAME, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt).SetBlockModes(KeyProperties.BlockModeCbc).SetUserAuthenticationRequired(true).SetEncryptionPaddings(KeyProperties.EncryptionPaddingPkcs7).Build());

                keyGenerator.GenerateKey();
            }
            catch (Exception ex)
            {
                Failure?.Invoke(this, new FingerprintAuthenticationEventArgs(ex.Message));
            }
        }

        private bool InitCipher()
        {
            try
            {
                // The transformation "AES/CBC/PKCS7Padding" must match the block mode and padding
                // in the key's spec.
                cipher = Cipher.GetInstance(KeyProperties.KeyAlgorithmAes + "/" + KeyProperties.BlockModeCbc + "/" + KeyProperties.EncryptionPaddingPkcs7);
            }
            catch (Exception ex)
            {
                // Does not return here; if cipher is still unset, the next block throws and raises
                // Failure a second time.
                Failure?.Invoke(this, new FingerprintAuthenticationEventArgs("Failed to get Cipher. " + ex.Message));
            }

            try
            {
                keyStore.Load(null);
                IKey key = (IKey)keyStore.GetKey(KEY_NAME, null);
                // If Init throws because the key can't be used, InitCipher returns false and
                // Initialize skips starting authentication.
                cipher.Init(CipherMode.EncryptMode, key);

                return true;
            }
            catch (Exception ex)
            {
                Failure?.Invoke(this, new FingerprintAuthenticationEventArgs("Failed to init Cipher. " + ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Discards the handler's arguments and raises Success with new success-flagged arguments,
        /// with this instance as sender.
        /// </summary>
        private void FingerPrintHandler_Success(object sender, FingerprintAuthenticationEventArgs e)
        {
            Success?.Invoke(this, new FingerprintAuthenticationEventArgs(true));
        }

        /// <summary>
        /// Passes on only the handler's error message, with this instance as sender.
        /// </summary>
        private void FingerPrintHandler_Failure(object sender, FingerprintAuthenticationEventArgs e)
        {
            Failure?.Invoke(this, new FingerprintAuthenticationEventArgs(e.ErrorMessage));
        }
    }

}
