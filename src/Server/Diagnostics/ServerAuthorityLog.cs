using PurrNet;

namespace Server.Diagnostics
{
    /// <summary>
    /// Hot-path authority logging hooks, gated by <see cref="Enabled"/> for targeted debugging.
    /// </summary>
    public static class ServerAuthorityLog
    {
        public const string Prefix = "[AUTHFLOW]";
        private const string TraceEnvironmentVariable = "WOH_AUTHFLOW_TRACE";
        /// <summary>
        /// Logging is on by default. The environment flag helper is a separate check and does not
        /// change this.
        /// </summary>
        public static bool Enabled { get; set; } = true;

        /// <summary>
        /// Accepted steps are the hot path: they are written only while WOH_AUTHFLOW_TRACE is on.
        /// </summary>
        public static void Info(PlayerID player, int heroId, string stage, string details)
        {
            if (!Enabled || !IsEnvironmentFlagEnabled(TraceEnvironmentVariable))
                return;
            UnityEngine.Debug.Log($"{Prefix} stage={stage} result=accepted player={player} heroId={heroId} {details}");
        }

        /// <summary>
        /// Always records sanitized suspicious-event metadata. Debug logging remains controlled separately.
        /// </summary>
        public static void Reject(PlayerID player, int heroId, string operation, string reason)
        {
            // The suspicious event is recorded before the Enabled check, so it is kept even when
            // logging is off.
            ServerPlayerStateService.Current?.RegisterSuspiciousEvent(player, heroId, operation, reason);
            if (!Enabled)
                return;
            UnityEngine.Debug.Log($"{Prefix} stage={operation} result=rejected player={player} heroId={heroId} reason={reason}");
        }

        public static void Error(PlayerID player, int heroId, string stage, string details)
        {
            if (!Enabled)
                return;
            UnityEngine.Debug.LogError($"{Prefix} stage={stage} result=error player={player} heroId={heroId} {details}");
        }
        private static bool IsEnvironmentFlagEnabled(string variableName)
        {
            string value = System.Environment.GetEnvironmentVariable(variableName);
            // Accepts "1", "true" or "yes", ignoring case. Any other value, or an unset variable,
            // counts as off.
            return string.Equals(value, "1", System.StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, "true", System.StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, "yes", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
