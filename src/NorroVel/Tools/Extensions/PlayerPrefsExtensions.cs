using System;
using System.Globalization;
using UnityEngine;

namespace NorroVel.Tools.Extensions
{
    /// <summary>
    /// Each value is kept under its key as given, so PlayerPrefs.HasKey(key) tells whether it was
    /// ever set.
    /// </summary>
    public static class PlayerPrefsExtensions
    {
        /// <summary>
        /// Stored as the int 1 or 0, like ComplexPrefsBool; any other stored int reads as false.
        /// </summary>
        public static bool GetBool(string key, bool defaultValue = false) => PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;

        public static void SetBool(string key, bool value) => PlayerPrefs.SetInt(key, value ? 1 : 0);

        /// <summary>
        /// Stored as the DateTime.ToBinary number in a string, which keeps the date's kind.
        /// </summary>
        public static DateTime GetDate(string key, DateTime defaultValue)
        {
            if (!PlayerPrefs.HasKey(key))
                return defaultValue;

            return DateTime.FromBinary(long.Parse(PlayerPrefs.GetString(key), CultureInfo.InvariantCulture));
        }

        public static void SetDate(string key, DateTime value) => PlayerPrefs.SetString(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
    }
}
