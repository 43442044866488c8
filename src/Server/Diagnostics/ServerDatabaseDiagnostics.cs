/*
 * Writes one error line per database exception, with a stage, an operation, a category and
 * optional context. It tags the exception's Data so that the same instance passed in again is
 * skipped.
 */
using System;

namespace Server.Diagnostics
{
    /// <summary>
    /// Handles each database failure once, without touching credentials, secrets, or raw stored payload.
    /// </summary>
    public static class ServerDatabaseDiagnostics
    {
        private const string LoggedDataKey = "WOH.DatabaseDiagnosticLogged";

        public static void LogFailure(string stage, string operation, Exception exception, double elapsedMs = -1.0,
            string phase = "unknown", string tableName = null, int heroId = 0, string connectionState = null)
        {
            // A null exception, or one already tagged, produces no output.
            if (exception == null || IsAlreadyLogged(exception))
                return;

            MarkLogged(exception);
            string exceptionType = exception.GetType().Name;
            int mysqlNumber = -1;
            string sqlState = "none";
            bool isTransient = false;
            string category = Classify(exception, ref mysqlNumber, ref sqlState, ref isTransient);
            // Optional parts are left out when they hold their defaults: a negative elapsedMs, a
            // blank table or connection state, and a heroId of zero or below. Elapsed time is
            // rounded to whole milliseconds, so 12.6 prints elapsedMs=13.
            string elapsed = elapsedMs < 0.0 ? string.Empty : $" elapsedMs={elapsedMs:F0}";
            string table = string.IsNullOrWhiteSpace(tableName) ? string.Empty : $" table={tableName}";
            string hero = heroId <= 0 ? string.Empty : $" heroId={heroId}";
            string state = string.IsNullOrWhiteSpace(connectionState) ? string.Empty : $" connectionState={connectionState}";
            UnityEngine.Debug.LogError($"[DBDIAG] stage={stage} operation={operation} phase={phase} category={category} " +
                $"exception={exceptionType} mysqlNumber={mysqlNumber} sqlState={sqlState} transient={isTransient}{elapsed}{table}{hero}{state}");
        }

        private static bool IsAlreadyLogged(Exception exception)
        {
            // If Data cannot be read, the exception counts as untagged, and a failed tag in
            // MarkLogged is ignored, so such an exception can be logged every time.
            try { return exception.Data.Contains(LoggedDataKey); }
            catch { return false; }
        }

        private static void MarkLogged(Exception exception)
        {
            try { exception.Data[LoggedDataKey] = true; }
            catch { }
        }

        private static string Classify(Exception exception, ref int mysqlNumber, ref string sqlState, ref bool isTransient)
        {
            // TaskCanceledException derives from OperationCanceledException, so it is also
            // reported as cancelled.
            if (exception is TimeoutException) return "timeout";
            if (exception is OperationCanceledException) return "cancelled";
            return "database_error";
        }
    }
}
