/*
 * Tracks app versions and the first-open time in PlayerPrefs. The install version and time are
 * written only by the first Initialize, and the current version by every Initialize; IsNewUser
 * compares the two versions. Each value is read from PlayerPrefs once and then served from a
 * static cache, which the setters keep in step with the stored value.
 */
using System;
using NorroVel.Tools.Extensions;
using UnityEngine;

namespace NorroVel.Versions
{
    public static class VersionManager
    {
        private static readonly string VERSION_INSTALL_PREFS_KEY = "app_version_install";
        private static readonly string VERSION_LAST_PREFS_KEY = "app_version_current";
        private static readonly string VERSION_THRESHOLD_STEPS_PREFS_KEY = "app_version_threshold_steps";
        private static readonly string FIRST_OPEN_TIME_PREFS_KEY = "first_open_time";
        private static int? _cachedCurrentVersion;
        private static int? _cachedInstallVersion;
        private static int? _cachedThresholdStepsVersion;
        private static DateTime? _cachedInstallDateTime;

        /// <summary>
        /// For example, a first launch with 5 stores install 5 and current 5, giving true. After an
        /// update to 6 the pair is 5 and 6, giving false. Before Initialize both read the default
        /// 1, so this is true.
        /// </summary>
        public static bool IsNewUser => VersionCurrent == VersionInstall;

        public static int VersionInstall
        {
            get
            {
                // After the first read the cache wins, so values written to PlayerPrefs by other
                // code are not seen for the rest of the session.
                if (_cachedInstallVersion.HasValue)
                {
                    return _cachedInstallVersion.Value;
                }

                // A missing key yields 1; that default is cached but not saved.
                _cachedInstallVersion = PlayerPrefs.GetInt(VERSION_INSTALL_PREFS_KEY, 1);
                return _cachedInstallVersion.Value;
            }
            set
            {
                _cachedInstallVersion = value;
                PlayerPrefs.SetInt(VERSION_INSTALL_PREFS_KEY, value);
            }
        }

        public static int VersionCurrent
        {
            get
            {
                if (_cachedCurrentVersion.HasValue)
                {
                    return _cachedCurrentVersion.Value;
                }

                _cachedCurrentVersion = PlayerPrefs.GetInt(VERSION_LAST_PREFS_KEY, 1);
                return _cachedCurrentVersion.Value;
            }
            set
            {
                _cachedCurrentVersion = value;
                PlayerPrefs.SetInt(VERSION_LAST_PREFS_KEY, value);
            }
        }
        
        public static int VersionThresholdSteps
        {
            get
            {
                if (_cachedThresholdStepsVersion.HasValue)
                {
                    return _cachedThresholdStepsVersion.Value;
                }

                _cachedThresholdStepsVersion = PlayerPrefs.GetInt(VERSION_THRESHOLD_STEPS_PREFS_KEY, 1);
                return _cachedThresholdStepsVersion.Value;
            }
            set
            {
                _cachedThresholdStepsVersion = value;
                PlayerPrefs.SetInt(VERSION_THRESHOLD_STEPS_PREFS_KEY, value);
            }
        }

        public static DateTime InstallDateTime
        {
            get
            {
                if (_cachedInstallDateTime.HasValue)
                {
                    return _cachedInstallDateTime.Value;
                }

                // The fallback is DateTime.Now at the moment of first access. It is cached but not
                // saved, so a read before Initialize gets a value that is not persisted.
                _cachedInstallDateTime = PlayerPrefsExtensions.GetDate(FIRST_OPEN_TIME_PREFS_KEY, DateTime.Now);
                return _cachedInstallDateTime.Value;
            }
            set
            {
                _cachedInstallDateTime = value;
                PlayerPrefsExtensions.SetDate(FIRST_OPEN_TIME_PREFS_KEY, value);
            }
        }

        public static void Initialize(int newVersion, bool isOldUser = false)
        {
            if (!PlayerPrefs.HasKey(VERSION_INSTALL_PREFS_KEY))
            {
                // isOldUser records the install as one version earlier, so the user is not counted
                // as new: with 5 and true, install becomes 4 and IsNewUser is false.
                VersionInstall = isOldUser ? newVersion - 1 : newVersion;
            }

            if (!PlayerPrefs.HasKey(FIRST_OPEN_TIME_PREFS_KEY))
            {
                InstallDateTime = DateTime.Now;
            }

            // Written on every call, so the current version always matches the build that called
            // Initialize.
            VersionCurrent = newVersion;
        }
        
        public static void SetThresholdStepsVersion(int version)
        {
            VersionThresholdSteps = version;
        }
    }
}
