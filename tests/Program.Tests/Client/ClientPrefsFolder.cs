using System;
using System.IO;
using UnityEngine;

namespace Program.Tests.Client
{
    // Base of the client framework tests that write PlayerPrefs: each test gets an empty prefs
    // folder and a reset engine; the folder is removed afterwards.
    public abstract class ClientPrefsFolder : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "woh-ta-client-" + Guid.NewGuid().ToString("N"));
        private readonly string _previous = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");

        protected ClientPrefsFolder()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _folder);
            EngineLoop.Reset();
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _previous);
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }
    }
}
