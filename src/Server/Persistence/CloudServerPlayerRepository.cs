using System;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Bag;
using Game.Slot.Enum;
using SaveData.DataStorage;
using Server.Diagnostics;
using Server.LoadTesting;
using UnityEngine;

namespace Server.Persistence
{
    /// <summary>
    /// Every hero-state, trade, status, currency, metadata and statistics call here logs through
    /// LogDriverMissing and returns false, null or an empty result, so callers must cope with a
    /// store that never persists.
    /// </summary>
    public sealed class CloudServerPlayerRepository : IServerPlayerRepository
    {
        private const int SchemaVersion = 2;
        private const string TableNameEnv = "WOH_PLAYER_DB_TABLE";
        private const string TraceSqlEnv = "WOH_PLAYER_DB_TRACE";
        private const string DefaultTableBaseName = "server_player";
        private const int BagContainer = 0;
        private const int WarehouseContainer = 1;
        private const byte ActionBarPanelType = 1;

        private readonly string _connectionString;
        private readonly TableNames _tables;
        private readonly bool _isConfigured;
        private readonly bool _traceSql;
        private readonly SemaphoreSlim _schemaInitializationLock = new SemaphoreSlim(1, 1);
        private bool _schemaInitialized;

        public CloudServerPlayerRepository()
        {
            // The second result of the resolver is discarded; only an empty or whitespace
            // connection string marks the store as unconfigured.
            _connectionString = ServerMySqlConnectionSettings.ResolveConnectionString(out _);
            // An unset table-name variable, or one holding any character other than letters,
            // digits, '_' or '.', falls back to "server_player" for the whole set of names.
            _tables = new TableNames(SanitizeTableName(
                Environment.GetEnvironmentVariable(TableNameEnv),
                DefaultTableBaseName));
            _isConfigured = !string.IsNullOrWhiteSpace(_connectionString);
            _traceSql = ResolveTraceSql(Environment.GetEnvironmentVariable(TraceSqlEnv));
        }

        /// <summary>
        /// True only for a non-editor batch-mode server that is not acting as a load-test client.
        /// </summary>
        private static bool RequiresServerCloudConfiguration()
        {
            return !Application.isEditor &&
                   Application.isBatchMode &&
                   !ServerLoadTestClientBootstrap.IsRequested();
        }

        /// <summary>
        /// Always reports failure, so schema initialization never runs and _schemaInitialized stays
        /// false.
        /// </summary>
        public UniTask<bool> InitializeAsync()
        {
            LogDriverMissing("initialize", 0);
            return UniTask.FromResult(false);
        }

        /// <summary>
        /// Hands back a freshly defaulted roster for any account id and reads nothing from storage.
        /// </summary>
        public async UniTask<ServerAccountData> LoadRosterAsync(long accountId)
        {
            var heroes = new HeroProgress();
            heroes.InitializeDefault();
            return new ServerAccountData(accountId, heroes);
        }

        /// <summary>
        /// Always returns false; the premium expiry is never stored.
        /// </summary>
        public async UniTask<bool> SavePremiumSubscriptionExpiryAsync(long accountId, long expiresAtUnixSeconds)
        {
            return false;
        }

        /// <summary>
        /// Always returns false, so account changes are dropped.
        /// </summary>
        public async UniTask<bool> SaveAccountAsync(ServerAccountData account)
        {
            return false;
        }

        /// <summary>
        /// A null result means "no stored state", which callers must treat as a new or unloaded
        /// hero.
        /// </summary>
        public UniTask<ServerHeroStateData> LoadHeroStateAsync(long accountId, int heroId)
        {
            LogDriverMissing("load", heroId);
            return UniTask.FromResult<ServerHeroStateData>(null);
        }

        public UniTask<bool> SaveHeroStateAsync(ServerHeroStateData heroState)
        {
            // A null state logs hero id 0 instead of throwing.
            LogDriverMissing("save", heroState?.HeroId ?? 0);
            return UniTask.FromResult(false);
        }

        public UniTask<bool> SavePlayerTradeAsync(ServerPlayerTradeSaveData trade)
        {
            LogDriverMissing("save_player_trade", trade?.FirstHeroId ?? 0);
            return UniTask.FromResult(false);
        }

        public UniTask<bool> SaveHeroStatusAsync(long accountId, int heroId, PlayerStatusProgress status)
        {
            LogDriverMissing("save_status", heroId);
            return UniTask.FromResult(false);
        }

        public UniTask<bool> SaveHeroCurrencyAsync(long accountId, int heroId, BagProgress bag)
        {
            LogDriverMissing("save_currency", heroId);
            return UniTask.FromResult(false);
        }

        public UniTask<bool> SaveHeroMetadataAsync(long accountId, int heroId, string heroName, ClassType classType)
        {
            LogDriverMissing("save_metadata", heroId);
            return UniTask.FromResult(false);
        }

        public UniTask<ServerPlayerStatisticsData> LoadPlayerStatisticsAsync(long accountId, int heroId)
        {
            LogDriverMissing("load_statistics", heroId);
            // Returns empty statistics rather than null, so callers can add to it directly.
            return UniTask.FromResult(new ServerPlayerStatisticsData());
        }

        public UniTask<bool> SavePlayerStatisticsAsync(ServerPlayerStatisticsFlushData statistics)
        {
            LogDriverMissing("save_statistics", statistics?.HeroId ?? 0);
            return UniTask.FromResult(false);
        }

        /// <summary>
        /// Null here means creation failed; it does not log like the other operations.
        /// </summary>
        public UniTask<ServerAccountData> CreateHeroAsync(long accountId, string heroName, ClassType classType)
        {
            return UniTask.FromResult<ServerAccountData>(null);
        }

        public UniTask<ServerAccountData> SelectHeroAsync(long accountId, int heroId)
        {
            LogDriverMissing("select_hero", heroId);
            return UniTask.FromResult<ServerAccountData>(null);
        }

        public UniTask<ServerAccountData> DeleteHeroAsync(long accountId, int heroId)
        {
            return UniTask.FromResult<ServerAccountData>(null);
        }

        /// <summary>
        /// Rejects zero or negative ids before the configuration check, so bad ids fail even on a
        /// configured store.
        /// </summary>
        private bool ValidateOperation(string operation, int heroId, long accountId)
        {
            if (heroId <= 0 || accountId <= 0)
                return false;

            if (!_isConfigured)
                return false;

            return true;
        }

        private void LogDbTrace(string operation, string tableName, int heroId, string result, DateTimeOffset started, int? rows = null)
        {
            if (!_traceSql)
                return;

            // Clamped at zero in case the clock makes the elapsed time come out negative.
            var elapsedMs = Math.Max(0, (int)(DateTimeOffset.UtcNow - started).TotalMilliseconds);
            var rowsSuffix = rows.HasValue ? $" rows={rows.Value}" : string.Empty;
        }

        /// <summary>
        /// Only "1", "true", "on" or "yes", ignoring case and surrounding whitespace, turn tracing
        /// on; any other value leaves it off.
        /// </summary>
        private static bool ResolveTraceSql(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            value = value.Trim();
            return string.Equals(value, "1", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(value, "on", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase);
        }

        private static void LogDriverMissing(string operation, int heroId)
        {
        }

        private static void LogDatabaseError(string operation, int heroId, Exception exception)
        {
            // Reports an elapsed time of -1 because no timing is taken for this path.
            ServerDatabaseDiagnostics.LogFailure(
                $"repository.{operation}",
                operation,
                exception,
                -1d,
                "operation",
                null,
                heroId,
                null);
        }

        /// <summary>
        /// The name is later joined into table identifiers, so a single character outside the
        /// allowed set rejects the whole value instead of being stripped.
        /// </summary>
        private static string SanitizeTableName(string value, string fallback)
        {
            if (string.IsNullOrWhiteSpace(value))
                return fallback;

            foreach (var character in value)
            {
                if (!char.IsLetterOrDigit(character) && character != '_' && character != '.')
                    return fallback;
            }

            return value;
        }

        /// <summary>
        /// Null comes back as an empty string, so callers never get null; e.g. ("abcdef", 3) gives
        /// "abc".
        /// </summary>
        private static string Truncate(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
                return value ?? string.Empty;

            return value.Substring(0, maxLength);
        }

        /// <summary>
        /// Every table takes the base-name prefix except Heroes, which is fixed and ignores the
        /// configured base; with base "server_player", Status becomes "server_player_status".
        /// </summary>
        private readonly struct TableNames
        {
            public TableNames(string baseName)
            {
                BaseName = baseName;
                Heroes = "game_heroes";
                Status = baseName + "_status";
                StatusSkills = baseName + "_status_skills";
                Inventory = baseName + "_inventory";
                Equipment = baseName + "_equipment";
                Quests = baseName + "_quests";
                BuffMeta = baseName + "_buff_meta";
                Buffs = baseName + "_buffs";
                Panels = baseName + "_panels";
                Statistics = baseName + "_statistics";
                SuspiciousEvents = baseName + "_suspicious_events";
                PremiumEntitlements = baseName + "_premium_entitlements";
            }

            public string BaseName { get; }
            public string Heroes { get; }
            public string Status { get; }
            public string StatusSkills { get; }
            public string Inventory { get; }
            public string Equipment { get; }
            public string Quests { get; }
            public string BuffMeta { get; }
            public string Buffs { get; }
            public string Panels { get; }
            public string Statistics { get; }
            public string SuspiciousEvents { get; }
            public string PremiumEntitlements { get; }
        }
    }
}
