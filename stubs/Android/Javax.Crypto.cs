// Stand-in for the Android host (Mono.Android), namespace Javax.Crypto: key generation (random key bytes,
// kept in the key store the generator was made for) and a cipher that keeps its mode and key.
using System;
using System.Security.Cryptography;
using Java.Security;
using Java.Security.Spec;

namespace Javax.Crypto
{
    public interface ISecretKey : IKey
    {
    }

    public enum CipherMode
    {
        EncryptMode = 1,
        DecryptMode = 2
    }

    public class Cipher : Java.Lang.Object
    {
        private Cipher(string transformation)
        {
            Transformation = transformation;
        }

        public string Transformation { get; }

        public CipherMode Mode { get; private set; }

        public IKey Key { get; private set; }

        public static Cipher GetInstance(string transformation)
        {
            if (string.IsNullOrEmpty(transformation))
                throw new ArgumentException("Invalid transformation");
            return new Cipher(transformation);
        }

        public void Init(CipherMode opmode, IKey key)
        {
            if (key == null)
                throw new CryptographicException("Key is null");
            Mode = opmode;
            Key = key;
        }
    }

    public class KeyGenerator : Java.Lang.Object
    {
        private readonly string algorithm;
        private readonly string provider;
        private IAlgorithmParameterSpec spec;

        private KeyGenerator(string algorithm, string provider)
        {
            this.algorithm = algorithm;
            this.provider = provider;
        }

        public static KeyGenerator GetInstance(string algorithm, string provider)
        {
            return new KeyGenerator(algorithm, provider);
        }

        public void Init(IAlgorithmParameterSpec @params)
        {
            spec = @params;
        }

        /// <summary>
        /// A 256-bit key; with a key store provider it is also stored there under the spec's alias.
        /// </summary>
        public ISecretKey GenerateKey()
        {
            var key = new SecretKey(algorithm, RandomNumberGenerator.GetBytes(32));
            if (spec is Android.Security.Keystore.KeyGenParameterSpec keySpec)
                KeyStore.GetInstance(provider).SetKey(keySpec.KeystoreAlias, key);
            return key;
        }

        private sealed class SecretKey : Java.Lang.Object, ISecretKey
        {
            private readonly byte[] encoded;

            public SecretKey(string algorithm, byte[] encoded)
            {
                Algorithm = algorithm;
                this.encoded = encoded;
            }

            public string Algorithm { get; }
        }
    }
}
