/*
 * Stores an int in PlayerPrefs in scrambled form. Each value gets its own random key, which is
 * saved next to it. Save XORs the value with that key and then shuffles its bits, and Load undoes
 * the two steps in reverse order. The constructor creates or reloads the key before any save or
 * load can use it.
 */
using NorroVel.DataManager;
using UnityEngine;

namespace NorroVel.Core.Tools.SecurePlayerPrefs
{
    public abstract class SecurePrefsValue<T> : ComplexPrefsValue<T>
    {
        protected readonly int _privateKey;

        public SecurePrefsValue(string key, T defaultValue = default) : base(key, defaultValue)
        {
            // The private key is kept in plain PlayerPrefs under the data key with a pr_key_
            // prefix, so it is generated once and reused on later runs.
            if (PlayerPrefs.HasKey("pr_key_" + key))
            {
                _privateKey = PlayerPrefs.GetInt("pr_key_" + key);
            }
            else
            {
                _privateKey = new System.Random().Next();
                PlayerPrefs.SetInt("pr_key_" + key, _privateKey);
            }

            if (!PlayerPrefs.HasKey(key))
            {
                _value = defaultValue;
            }
        }
    }

    public class SecurePrefsInt : SecurePrefsValue<int>
    {
        /// <summary>
        /// The stored key gains an s_ prefix, and an int already saved under the unprefixed key
        /// becomes the default value.
        /// </summary>
        public SecurePrefsInt(string key, int defaultValue = 0)
            : base("s_" + key, PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : defaultValue)
        {
        }

        protected override void Save()
        {
            int protectedData = Xor(GetValue());
            int secretData = BitHelper.ShuffleBits(protectedData, _privateKey);
            PlayerPrefs.SetInt(Key, secretData);
        }

        protected override int Load(int defaultValue = default)
        {
            if (PlayerPrefs.HasKey(Key))
            {
                // Load reverses Save: the bits are unshuffled first and then XORed. XOR with the
                // same key is its own inverse, for example 5 ^ 3 = 6 and 6 ^ 3 = 5.
                int protectedData = BitHelper.UnshuffleBits(PlayerPrefs.GetInt(Key), _privateKey);
                return Xor(protectedData);
            }
            else
            {
                return defaultValue;
            }
        }

        private int Xor(int v)
        {
            return v ^ _privateKey;
        }
    }
}
