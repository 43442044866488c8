/*
 * Reads the player database connection string and a concurrency limit from environment variables.
 */
using System;

namespace Server.Diagnostics
{
    public static class ServerMySqlConnectionSettings
    {
        public const string ConnectionStringEnvironmentVariable = "WOH_PLAYER_DB_CONNECTION_STRING";
        public const string MaxConcurrencyEnvironmentVariable = "WOH_PLAYER_DB_MAX_CONCURRENCY";
        public const int DefaultMaxConcurrency = 2;
        private const int MinConcurrency = 1;
        private const int MaxConcurrency = 32;

        public static string ResolveConnectionString(out int maxConcurrency)
        {
            // Returned unchanged, which is null when the variable is unset.
            string value = Environment.GetEnvironmentVariable(ConnectionStringEnvironmentVariable);
            maxConcurrency = ResolveMaxConcurrency(Environment.GetEnvironmentVariable(MaxConcurrencyEnvironmentVariable));
            return value;
        }

        private static int ResolveMaxConcurrency(string value)
        {
            // Values outside 1 to 32 are replaced rather than clamped: 8 stays 8, while 0, 64 or
            // non-numeric text all give 2.
            return int.TryParse(value, out int parsed) && parsed >= MinConcurrency && parsed <= MaxConcurrency
                ? parsed : DefaultMaxConcurrency;
        }
    }
}
