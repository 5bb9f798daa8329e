// Stand-in for the Android host (Mono.Android), namespaces Java.Security and Java.Security.Spec: a key store
// that keeps the keys generated for it in memory.
using System;
using System.Collections.Generic;

namespace Java.Security
{
    public interface IKey
    {
        string Algorithm { get; }
    }

    public class KeyStore : Java.Lang.Object
    {
        private static readonly Dictionary<string, KeyStore> stores = new Dictionary<string, KeyStore>();
        private readonly Dictionary<string, IKey> keys = new Dictionary<string, IKey>();

        private KeyStore(string type)
        {
            Type = type;
        }

        public string Type { get; }

        public static KeyStore GetInstance(string type)
        {
            lock (stores)
            {
                if (!stores.TryGetValue(type, out var store))
                    stores[type] = store = new KeyStore(type);
                return store;
            }
        }

        /// <summary>
        /// Does nothing, so keys can be read without loading; Java's KeyStore throws
        /// KeyStoreException until it is loaded.
        /// </summary>
        public void Load(ILoadStoreParameter param)
        {
        }

        public IKey GetKey(string alias, char[] password)
        {
            lock (keys)
                return keys.TryGetValue(alias, out var key) ? key : null;
        }

        internal void SetKey(string alias, IKey key)
        {
            lock (keys)
                keys[alias] = key;
        }

        public interface ILoadStoreParameter
        {
        }
    }
}

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec
    {
    }
}
