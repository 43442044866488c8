/*
 * Static entry point for crash reporting that passes initialization, exception logging and user id
 * calls to one ICrashlyticsPlatform instance, which is set here to MockupCrashlyticsPlatform.
 */
using System;
using NorroVel.Crashlytics;
using UnityEngine;

namespace NorroVel.Crashlytics
{
    public static class CrashlyticsManager
    {
        private static ICrashlyticsPlatform _platform = new MockupCrashlyticsPlatform();

        public static bool IsInitialized
        {
            // Reports false instead of throwing when no platform is set.
            get => _platform?.IsInitialized ?? false;
        }

        public static void Initialize(bool defaultUserId = true)
        {
            // The platform is initialized before the default user id is applied, so the id call
            // reaches an initialized platform.
            _platform.Initialize();

            if (defaultUserId)
            {
                SetDefaultUserId();
            }
        }

        public static void LogException(Exception ex)
        {
            _platform.LogException(ex);
        }

        public static void SetUserId(string id)
        {
            _platform.SetUserId(id);
        }

        public static void SetDefaultUserId()
        {
        }

        public static string GetDefaultUserId()
        {
            return "empty_user";
        }
    }
}
