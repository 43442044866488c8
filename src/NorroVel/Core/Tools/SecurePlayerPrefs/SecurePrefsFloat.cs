/*
 * Stores a float in PlayerPrefs under the key with "s_" in front. Save masks the value's bits by
 * XOR with the base class's _privateKey and then applies BitHelper.ShuffleBits, and Load undoes
 * the two steps in reverse order.
 */
using System;
using UnityEngine;

namespace NorroVel.Core.Tools.SecurePlayerPrefs
{
    public class SecurePrefsFloat : SecurePrefsValue<float>
    {
        /// <summary>
        /// The starting value is read from the unprefixed key when it exists, while Save and Load
        /// use the prefixed Key.
        /// </summary>
        public SecurePrefsFloat(string key, float defaultValue = 0.0f)
            : base("s_" + key, PlayerPrefs.HasKey(key) ? PlayerPrefs.GetFloat(key) : defaultValue)
        {
        }

        protected override void Save()
        {
            float value = BitHelper.ShuffleBits(Xor(GetValue()), _privateKey);
            PlayerPrefs.SetFloat(Key, value);
            PlayerPrefs.Save();
        }

        protected override float Load(float defaultValue = 0.0f)
        {
            if (PlayerPrefs.HasKey(Key))
            {
                return Xor(BitHelper.UnshuffleBits(PlayerPrefs.GetFloat(Key), _privateKey));
            
            }
            return defaultValue;
        }

        private float Xor(float v)
        {
            // Reinterprets the float's bits as an int so XOR can apply; XOR with the same key
            // twice restores the original bits.
            return BitConverter.Int32BitsToSingle(BitConverter.SingleToInt32Bits(v) ^ _privateKey);
        }
    }
}
