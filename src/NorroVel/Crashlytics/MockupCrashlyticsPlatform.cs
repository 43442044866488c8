/*
 * ICrashlyticsPlatform used by default: Initialize sets IsInitialized to true, while LogException
 * and SetUserId do nothing.
 */
using System;

namespace NorroVel.Crashlytics
{
    public class MockupCrashlyticsPlatform : ICrashlyticsPlatform
    {
        public bool IsInitialized { get; private set; }

        public void Initialize()
        {
            IsInitialized = true;
        }

        public void LogException(Exception ex)
        {
        }

        public void SetUserId(string id)
        {
        }
    }
}
