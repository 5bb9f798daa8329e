// Stand-in for the Android host (Mono.Android), namespace Android.Security.Keystore: the parameters of a key
// made in the Android key store, kept as given.
using System;
using Java.Security.Spec;

namespace Android.Security.Keystore
{
    [Flags]
    public enum KeyStorePurpose
    {
        Encrypt = 1,
        Decrypt = 2
    }

    public static class KeyProperties
    {
        public const string KeyAlgorithmAes = "AES";
        public const string BlockModeCbc = "CBC";
        public const string EncryptionPaddingPkcs7 = "PKCS7Padding";
    }

    public sealed class KeyGenParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        private KeyGenParameterSpec()
        {
        }

        public string KeystoreAlias { get; private set; }

        public KeyStorePurpose Purposes { get; private set; }

        public string[] BlockModes { get; private set; }

        public string[] EncryptionPaddings { get; private set; }

        public bool IsUserAuthenticationRequired { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly KeyGenParameterSpec spec = new KeyGenParameterSpec();

            /// <summary>
            /// Any alias is accepted here, while Android's builder throws for a null or empty one.
            /// </summary>
            public Builder(string keystoreAlias, KeyStorePurpose purposes)
            {
                spec.KeystoreAlias = keystoreAlias;
                spec.Purposes = purposes;
            }

            public Builder SetBlockModes(params string[] blockModes)
            {
                spec.BlockModes = blockModes;
                return this;
            }

            public Builder SetEncryptionPaddings(params string[] paddings)
            {
                spec.EncryptionPaddings = paddings;
                return this;
            }

            public Builder SetUserAuthenticationRequired(bool required)
            {
                spec.IsUserAuthenticationRequired = required;
                return this;
            }

            public KeyGenParameterSpec Build()
            {
                // Only the spec is copied; its block mode and padding arrays are the ones that
                // were passed in.
                return (KeyGenParameterSpec)spec.MemberwiseClone();
            }
        }
    }
}
