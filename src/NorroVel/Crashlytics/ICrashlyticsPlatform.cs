/*
 * Crash reporting contract: initialize, log caught exceptions and set a user id.
 */
using System;

namespace NorroVel.Crashlytics
{
    public interface ICrashlyticsPlatform
    {
        public bool IsInitialized { get; }

        void Initialize();

        void LogException(Exception ex);

        void SetUserId(string id);
    }
}
