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

        public static void Info(PlayerID player, int heroId, string stage, string details)
        {
            if (!Enabled)
                return;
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
        }

        public static void Error(PlayerID player, int heroId, string stage, string details)
        {
            if (!Enabled)
                return;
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
