using UnityEngine;

namespace NorroVel.Analytics
{
    /// <summary>
    /// Attribution data and the analytics user id, kept in PlayerPrefs.
    /// </summary>
    public static class PlayerPrefsData
    {
        public static string AttributionData
        {
            // Returns an empty string when nothing has been stored yet.
            get => PlayerPrefs.GetString(PlayerPrefsKeys.AttributionData, "");
            set
            {
                // Each set is followed by PlayerPrefs.Save, so the value is written to disk at
                // once.
                PlayerPrefs.SetString(PlayerPrefsKeys.AttributionData, value);
                PlayerPrefs.Save();
            }
        }        
        
        public static string AnalyticsUserId
        {
            get => PlayerPrefs.GetString(PlayerPrefsKeys.UserId, "");
            set
            {
                PlayerPrefs.SetString(PlayerPrefsKeys.UserId, value);
                PlayerPrefs.Save();
            }
        }

        private static class PlayerPrefsKeys
        {
            /// <summary>
            /// Renaming these keys orphans values already stored on devices.
            /// </summary>
            public static string AttributionData = "sx.an.at";
            public static string UserId = "sx.an.uid";
        }
    }
}
