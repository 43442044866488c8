using System;
using UnityEngine;

namespace NorroVel.Vibration
{
    /// <summary>
    /// Whether the game may vibrate the device. As with the audio switches, a choice stored in
    /// PlayerPrefs wins over the default, which is not written back.
    /// </summary>
    public static class VibrationManager
    {
        private const string VIBRATION_ENABLED_KEY = "vibration_enabled";

        private static bool _isInitialized;

        public static bool VibrationEnabled { get; private set; }

        /// <summary>
        /// Runs once; later calls return early.
        /// </summary>
        public static void Initialize(Func<bool> defaultVibrationEnabledGetter)
        {
            if (_isInitialized)
                return;

            VibrationEnabled = PlayerPrefs.HasKey(VIBRATION_ENABLED_KEY)
                ? PlayerPrefs.GetInt(VIBRATION_ENABLED_KEY) != 0
                : defaultVibrationEnabledGetter();
            _isInitialized = true;
        }
    }
}
