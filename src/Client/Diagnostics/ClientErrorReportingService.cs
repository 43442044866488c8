using System;
using NorroVel.Crashlytics;
using UnityEngine;
using VContainer.Unity;

namespace Client.Diagnostics
{
    /// <summary>
    /// Passes the client's logged exceptions and errors to the crash reporting platform while the
    /// scope lives, when reporting is enabled.
    /// </summary>
    public sealed class ClientErrorReportingService : IInitializable, IDisposable
    {
        private readonly ClientErrorReportingOptions _options;
        private bool _isSubscribed;

        public ClientErrorReportingService(ClientErrorReportingOptions options)
        {
            _options = options;
        }

        public void Initialize()
        {
            if (!_options.IsEnabled)
            {
                return;
            }

            Application.logMessageReceived += OnLogMessageReceived;
            _isSubscribed = true;
        }

        public void Dispose()
        {
            if (!_isSubscribed)
            {
                return;
            }

            Application.logMessageReceived -= OnLogMessageReceived;
            _isSubscribed = false;
        }

        private static void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            // Warnings and plain logs are not errors and are not reported.
            if (type != LogType.Exception && type != LogType.Error && type != LogType.Assert)
            {
                return;
            }

            CrashlyticsManager.LogException(new ClientErrorReport(condition, stackTrace));
        }

        /// <summary>
        /// A logged error as an exception, carrying the stack trace Unity logged with it.
        /// </summary>
        private sealed class ClientErrorReport : Exception
        {
            private readonly string _stackTrace;

            public ClientErrorReport(string message, string stackTrace)
                : base(message)
            {
                _stackTrace = stackTrace;
            }

            public override string StackTrace => _stackTrace;
        }
    }
}
