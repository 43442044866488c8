/*
 * Keeps player accounts and hero state in MySQL through MySqlConnector. Each public call except
 * InitializeAsync checks its ids and then hands its work to RunAsync. RunAsync makes sure the
 * schema exists, opens a connection, runs the work in one read-committed transaction and commits,
 * turning any exception into a logged failure value. Hero state is spread over per-part tables
 * whose columns are the plain public fields of the saved classes, found by reflection, so
 * ReadRowsAsync and WriteRowAsync map rows without column lists. List parts are replaced by delete
 * then insert with a position column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Game.Bag;
using Game.Slot;
using Game.Slot.Enum;
using Game.StatusEffects;
using MySqlConnector;
using Newtonsoft.Json;
using SaveData.DataStorage;
using Server.Diagnostics;
using Server.LoadTesting;
using UnityEngine;

namespace Server.Persistence
{
    /// <summary>
    /// The player store on MySQL or MariaDB through MySqlConnector: the roster in game_heroes
    /// (shared with the sign-in service), each part of a hero's state in its own table, premium
    /// expiry, statistics and suspicious events. A failed call logs through LogDatabaseError and
    /// returns false, null or an empty result; every write of several rows is one transaction.
    /// </summary>
    public sealed class CloudServerPlayerRepository : IServerPlayerRepository
    {
        /// <summary>
        /// EnsureSchemaAsync throws if the store records a higher number, and otherwise overwrites
        /// the record with this one.
        /// </summary>
        private const int SchemaVersion = 2;
        /// <summary>
        /// Names the prefix of every table except game_heroes; a blank value, or one with
        /// characters other than letters, digits, '_' and '.', falls back to server_player.
        /// </summary>
        private const string TableNameEnv = "WOH_PLAYER_DB_TABLE";
        /// <summary>
        /// Switches on the [DB_TRACE] timing lines.
        /// </summary>
        private const string TraceSqlEnv = "WOH_PLAYER_DB_TRACE";
        private const string DefaultTableBaseName = "server_player";
        /// <summary>
        /// Values of the inventory table's container column, which lets bag and warehouse rows
        /// share one table.
        /// </summary>
        private const int BagContainer = 0;
        private const int WarehouseContainer = 1;
        /// <summary>
        /// The panel_type key of the only action-bar row written per hero.
        /// </summary>
        private const byte ActionBarPanelType = 1;
        /// <summary>
        /// Values of the list column that keep skill levels and learned skill ids apart in the
        /// status_skills table.
        /// </summary>
        private const int SkillLevelList = 0;
        private const int LearnedSkillList = 1;
        /// <summary>
        /// Matches the VARCHAR(32) name column of game_heroes; longer names are cut before writing.
        /// </summary>
        private const int MaxHeroNameLength = 32;

        private readonly string _connectionString;
        private readonly TableNames _tables;
        private readonly bool _isConfigured;
        private readonly bool _traceSql;
        /// <summary>
        /// Lets one caller at a time build the schema; _schemaInitialized then lets later calls
        /// skip it.
        /// </summary>
        private readonly SemaphoreSlim _schemaInitializationLock = new SemaphoreSlim(1, 1);
        private bool _schemaInitialized;

        public CloudServerPlayerRepository()
        {
            _connectionString = ServerMySqlConnectionSettings.ResolveConnectionString(out _);
            _tables = new TableNames(SanitizeTableName(
                Environment.GetEnvironmentVariable(TableNameEnv),
                DefaultTableBaseName));
            // Without a connection string, calls return their failure value before touching the
            // database; those that go through ValidateOperation also log it.
            _isConfigured = !string.IsNullOrWhiteSpace(_connectionString);
            _traceSql = ResolveTraceSql(Environment.GetEnvironmentVariable(TraceSqlEnv));
        }

        /// <summary>
        /// True only in a batch-mode player build that is not a load-test client; there an
        /// unconfigured store makes InitializeAsync fail, and elsewhere it passes.
        /// </summary>
        private static bool RequiresServerCloudConfiguration()
        {
            return !Application.isEditor &&
                   Application.isBatchMode &&
                   !ServerLoadTestClientBootstrap.IsRequested();
        }

        /// <summary>
        /// Creates the tables and records SchemaVersion. A store without a connection string
        /// fails only where the dedicated server needs it; a schema recorded by a newer version
        /// fails too.
        /// </summary>
        public async UniTask<bool> InitializeAsync()
        {
            if (!_isConfigured)
            {
                // The missing connection string is logged on each call, then the result depends on
                // RequiresServerCloudConfiguration.
                LogDriverMissing("initialize", 0);
                return !RequiresServerCloudConfiguration();
            }

            var started = DateTimeOffset.UtcNow;
            try
            {
                // Runs outside RunAsync, so no transaction is opened for schema setup.
                await EnsureSchemaAsync();
                LogDbTrace("initialize", _tables.BaseName, 0, "ok", started);
                return true;
            }
            catch (Exception exception)
            {
                LogDbTrace("initialize", _tables.BaseName, 0, "error", started);
                LogDatabaseError("initialize", 0, exception);
                return false;
            }
        }

        /// <summary>
        /// The account's heroes from game_heroes in creation order, with the premium expiry; null
        /// when the store cannot be read.
        /// </summary>
        public UniTask<ServerAccountData> LoadRosterAsync(long accountId)
        {
            // An unconfigured store returns null here without logging.
            if (accountId <= 0 || !_isConfigured)
                return UniTask.FromResult<ServerAccountData>(null);
            // An account with no heroes reads as an empty roster with its premium expiry, not as
            // null.
            return RunAsync("load_roster", _tables.Heroes, 0, null, (connection, transaction) =>
                ReadAccountAsync(connection, transaction, accountId));
        }

        public UniTask<bool> SavePremiumSubscriptionExpiryAsync(long accountId, long expiresAtUnixSeconds)
        {
            if (accountId <= 0 || !_isConfigured)
                return UniTask.FromResult(false);
            return RunAsync("save_premium", _tables.PremiumEntitlements, 0, false, async (connection, transaction) =>
            {
                // REPLACE keeps one row per account and overwrites any earlier expiry, whether the
                // earlier one was later or not.
                await ExecuteAsync(connection, transaction,
                    $"REPLACE INTO {_tables.PremiumEntitlements} (account_id, expires_at_unix) VALUES (@account, @expires)",
                    ("@account", accountId), ("@expires", expiresAtUnixSeconds));
                return true;
            });
        }

        /// <summary>
        /// Writes the roster flags, names and classes of the account's heroes and its premium
        /// expiry; heroes of other accounts are left alone.
        /// </summary>
        public UniTask<bool> SaveAccountAsync(ServerAccountData account)
        {
            if (account == null || account.AccountId <= 0 || !_isConfigured)
                return UniTask.FromResult(false);
            return RunAsync("save_account", _tables.Heroes, 0, false, async (connection, transaction) =>
            {
                // A null hero list writes no hero rows but still saves the expiry.
                foreach (var hero in account.Heroes?.Heroes ?? new List<Hero>())
                {
                    if (hero == null)
                        continue;
                    // An id that matches no hero of this account updates no row and is not treated
                    // as a failure.
                    await ExecuteAsync(connection, transaction,
                        $"UPDATE {_tables.Heroes} SET name = @name, class_type = @class, is_current = @current, is_delete_pending = @pending WHERE id = @hero AND account_id = @account",
                        ("@name", Truncate(hero.name, MaxHeroNameLength)), ("@class", (int)hero.classType),
                        ("@current", hero.isCurrent), ("@pending", hero.isDeletePending),
                        ("@hero", hero.id), ("@account", account.AccountId));
                }

                // A zero or negative expiry leaves the stored row as it is rather than clearing
                // it.
                if (account.PremiumSubscriptionExpiresAtUnixSeconds > 0)
                {
                    await ExecuteAsync(connection, transaction,
                        $"REPLACE INTO {_tables.PremiumEntitlements} (account_id, expires_at_unix) VALUES (@account, @expires)",
                        ("@account", account.AccountId), ("@expires", account.PremiumSubscriptionExpiresAtUnixSeconds));
                }

                return true;
            });
        }

        /// <summary>
        /// A null result means the hero is not the account's or the store failed. A part of the
        /// state that was never saved (all of it, for a hero the sign-in service just created)
        /// comes back as the class's starting value.
        /// </summary>
        public UniTask<ServerHeroStateData> LoadHeroStateAsync(long accountId, int heroId)
        {
            if (!ValidateOperation("load", heroId, accountId))
                return UniTask.FromResult<ServerHeroStateData>(null);
            return RunAsync("load", _tables.Status, heroId, null, async (connection, transaction) =>
            {
                // This lookup is also the ownership check: a hero not on this account gives null.
                object classType = await ScalarAsync(connection, transaction,
                    $"SELECT class_type FROM {_tables.Heroes} WHERE id = @hero AND account_id = @account",
                    ("@hero", heroId), ("@account", accountId));
                if (classType == null)
                    return null;

                // Class-based defaults for every part, used wherever nothing was saved.
                var initial = ServerHeroStateFactory.CreateDefault(accountId, heroId, (ClassType)Convert.ToInt32(classType));
                var hero = ("@hero", (object)heroId);
                // This parameter tuple is shared by every read below.
                var statusRows = await ReadRowsAsync<PlayerStatusProgress>(connection, transaction, _tables.Status, "hero_id = @hero", "hero_id", hero);
                // The skill lists are read only when a status row exists; otherwise the starting
                // status keeps its own lists.
                var status = statusRows.Count > 0 ? statusRows[0] : initial.Status;
                if (statusRows.Count > 0)
                {
                    status.skillLevels = await ReadRowsAsync<SkillLevelProgress>(connection, transaction, _tables.StatusSkills,
                        "hero_id = @hero AND list = @list", "ordinal", hero, ("@list", SkillLevelList));
                    // Learned ids are stored as skill rows with only skillId set, and come back by
                    // projecting that field.
                    status.learnedSkillIds = (await ReadRowsAsync<SkillLevelProgress>(connection, transaction, _tables.StatusSkills,
                        "hero_id = @hero AND list = @list", "ordinal", hero, ("@list", LearnedSkillList))).Select(skill => skill.skillId).ToList();
                }

                var bag = initial.Bag;
                // Rows come back in slot_index order, which is the list position they were saved
                // at.
                var bagItems = await ReadRowsAsync<Bag>(connection, transaction, _tables.Inventory,
                    "hero_id = @hero AND container = @container", "slot_index", hero, ("@container", BagContainer));
                var warehouseItems = await ReadRowsAsync<Bag>(connection, transaction, _tables.Inventory,
                    "hero_id = @hero AND container = @container", "slot_index", hero, ("@container", WarehouseContainer));
                // Rows in either container replace both lists, so an empty container then comes
                // back empty rather than at its default.
                if (bagItems.Count + warehouseItems.Count > 0)
                    bag = new BagProgress { bagItem = bagItems, warehouseItem = warehouseItems };

                var equipment = initial.Equipment;
                // Saved slots replace the starting equipment whole; with none saved the starting
                // equipment is kept.
                var slots = await ReadRowsAsync<SlotEquipment>(connection, transaction, _tables.Equipment, "hero_id = @hero", "slot_index", hero);
                if (slots.Count > 0)
                    equipment = new SlotProgress { slotEquipment = slots };

                // Quests are always taken from rows, which gives an empty list when none were
                // saved.
                var quest = new QuestProgress
                {
                    QuestProgressData = await ReadRowsAsync<QuestProgressData>(connection, transaction, _tables.Quests, "hero_id = @hero", "ordinal", hero)
                };

                var buffMeta = await ReadRowsAsync<BuffProgress>(connection, transaction, _tables.BuffMeta, "hero_id = @hero", "hero_id", hero);
                var buff = buffMeta.Count > 0 ? buffMeta[0] : initial.Buff;
                // Saved effects are read whether or not a meta row exists and replace the buff's
                // list, leaving it empty when none were saved.
                buff.playerStatusEffects = await ReadRowsAsync<StatusEffectProgress>(connection, transaction, _tables.Buffs, "hero_id = @hero", "ordinal", hero);

                // pages and skillDelay hold JSON for lists that have no plain column form; the
                // row's plain fields are filled before this callback runs.
                var panels = await ReadRowsAsync<ActionBarProgress>(connection, transaction, _tables.Panels,
                    "hero_id = @hero AND panel_type = @panel", "hero_id", (reader, bar) =>
                    {
                        bar.pages = JsonConvert.DeserializeObject<List<ActionBarPage>>(reader.GetString("pages"));
                        bar.skillDelay = JsonConvert.DeserializeObject<List<SkillDelay>>(reader.GetString("skillDelay"));
                    }, hero, ("@panel", ActionBarPanelType));
                // Only the first row is used; the primary key allows one per hero and panel type.
                var actionBar = panels.Count > 0 ? panels[0] : initial.ActionBar;

                return new ServerHeroStateData(accountId, heroId, status, bag, equipment, quest, buff, actionBar);
            });
        }

        /// <summary>
        /// Writes every part of the state in one transaction; false when the hero is not the
        /// account's (a deleted hero is never written back) or the store failed.
        /// </summary>
        public UniTask<bool> SaveHeroStateAsync(ServerHeroStateData heroState)
        {
            if (heroState == null || !ValidateOperation("save", heroState.HeroId, heroState.AccountId))
                return UniTask.FromResult(false);
            return RunAsync("save", _tables.Status, heroState.HeroId, false, async (connection, transaction) =>
            {
                // The locking ownership check comes first, so a deleted or foreign hero gets no
                // rows written and the call returns false.
                if (!await IsOwnedAsync(connection, transaction, heroState.AccountId, heroState.HeroId))
                    return false;
                await WriteStatusAsync(connection, transaction, heroState.AccountId, heroState.HeroId, heroState.Status);
                // The warehouse is replaced along with the bag.
                await WriteInventoryAsync(connection, transaction, heroState.HeroId, heroState.Bag, true);
                // A null Equipment or Quest clears the stored rows, since the delete still runs
                // with nothing inserted after it, while a null Buff or ActionBar below leaves its
                // rows as stored.
                await ReplaceRowsAsync(connection, transaction, _tables.Equipment, heroState.HeroId, "slot_index",
                    heroState.Equipment?.slotEquipment);
                await ReplaceRowsAsync(connection, transaction, _tables.Quests, heroState.HeroId, "ordinal",
                    heroState.Quest?.QuestProgressData);
                if (heroState.Buff != null)
                {
                    // REPLACE overwrites the single buff row keyed by hero_id.
                    await WriteRowAsync(connection, transaction, "REPLACE", _tables.BuffMeta, heroState.Buff,
                        ("hero_id", heroState.HeroId), ("account_id", heroState.AccountId));
                    await ReplaceRowsAsync(connection, transaction, _tables.Buffs, heroState.HeroId, "ordinal",
                        heroState.Buff.playerStatusEffects);
                }

                if (heroState.ActionBar != null)
                {
                    // The JSON columns are passed as extra keys because the lists have no plain
                    // column.
                    await WriteRowAsync(connection, transaction, "REPLACE", _tables.Panels, heroState.ActionBar,
                        ("hero_id", heroState.HeroId), ("panel_type", ActionBarPanelType),
                        ("pages", JsonConvert.SerializeObject(heroState.ActionBar.pages)),
                        ("skillDelay", JsonConvert.SerializeObject(heroState.ActionBar.skillDelay)));
                }

                return true;
            });
        }

        /// <summary>
        /// Both bags of a trade are written in one transaction, so either both change or neither.
        /// </summary>
        public UniTask<bool> SavePlayerTradeAsync(ServerPlayerTradeSaveData trade)
        {
            if (trade == null || trade.FirstBag == null || trade.SecondBag == null ||
                !ValidateOperation("save_player_trade", trade.FirstHeroId, trade.FirstAccountId) ||
                !ValidateOperation("save_player_trade", trade.SecondHeroId, trade.SecondAccountId))
                return UniTask.FromResult(false);
            return RunAsync("save_player_trade", _tables.Inventory, trade.FirstHeroId, false, async (connection, transaction) =>
            {
                // Both heroes' roster rows are locked before either bag is written.
                if (!await IsOwnedAsync(connection, transaction, trade.FirstAccountId, trade.FirstHeroId) ||
                    !await IsOwnedAsync(connection, transaction, trade.SecondAccountId, trade.SecondHeroId))
                    return false;
                // Null bags are refused above, so both inventories are replaced, warehouses
                // included.
                await WriteInventoryAsync(connection, transaction, trade.FirstHeroId, trade.FirstBag, true);
                await WriteInventoryAsync(connection, transaction, trade.SecondHeroId, trade.SecondBag, true);
                return true;
            });
        }

        public UniTask<bool> SaveHeroStatusAsync(long accountId, int heroId, PlayerStatusProgress status)
        {
            if (status == null || !ValidateOperation("save_status", heroId, accountId))
                return UniTask.FromResult(false);
            return RunAsync("save_status", _tables.Status, heroId, false, async (connection, transaction) =>
            {
                if (!await IsOwnedAsync(connection, transaction, accountId, heroId))
                    return false;
                await WriteStatusAsync(connection, transaction, accountId, heroId, status);
                return true;
            });
        }

        /// <summary>
        /// Currency lives in the bag's slots, so the bag container is written; the warehouse is not.
        /// </summary>
        public UniTask<bool> SaveHeroCurrencyAsync(long accountId, int heroId, BagProgress bag)
        {
            if (bag == null || !ValidateOperation("save_currency", heroId, accountId))
                return UniTask.FromResult(false);
            return RunAsync("save_currency", _tables.Inventory, heroId, false, async (connection, transaction) =>
            {
                if (!await IsOwnedAsync(connection, transaction, accountId, heroId))
                    return false;
                await WriteInventoryAsync(connection, transaction, heroId, bag, false);
                return true;
            });
        }

        /// <summary>
        /// A blank name or ClassType.None keeps the stored value.
        /// </summary>
        public UniTask<bool> SaveHeroMetadataAsync(long accountId, int heroId, string heroName, ClassType classType)
        {
            if (!ValidateOperation("save_metadata", heroId, accountId))
                return UniTask.FromResult(false);
            // Trimming and Truncate turn a null or blank name into '', which the IF keeps as the
            // stored name.
            return RunAsync("save_metadata", _tables.Heroes, heroId, false, async (connection, transaction) =>
                await ExecuteAsync(connection, transaction,
                    $"UPDATE {_tables.Heroes} SET name = IF(@name = '', name, @name), class_type = IF(@class < 0, class_type, @class) WHERE id = @hero AND account_id = @account",
                    ("@name", Truncate(heroName?.Trim(), MaxHeroNameLength)), ("@class", (int)classType),
                    ("@hero", heroId), ("@account", accountId)) > 0);
        }

        public UniTask<ServerPlayerStatisticsData> LoadPlayerStatisticsAsync(long accountId, int heroId)
        {
            if (!ValidateOperation("load_statistics", heroId, accountId))
                return UniTask.FromResult(new ServerPlayerStatisticsData());
            // A refused or failed load returns fresh empty statistics, just as for a hero with
            // none saved.
            return RunAsync("load_statistics", _tables.Statistics, heroId, new ServerPlayerStatisticsData(), async (connection, transaction) =>
            {
                // The account_id condition also keeps rows of another account from being returned.
                var rows = await ReadRowsAsync<ServerPlayerStatisticsData>(connection, transaction, _tables.Statistics,
                    "hero_id = @hero AND account_id = @account", "hero_id", ("@hero", heroId), ("@account", accountId));
                return rows.Count > 0 ? rows[0] : new ServerPlayerStatisticsData();
            });
        }

        /// <summary>
        /// The statistics are deltas since the last flush and are added to the stored totals; each
        /// suspicious event becomes a row with its count.
        /// </summary>
        public UniTask<bool> SavePlayerStatisticsAsync(ServerPlayerStatisticsFlushData statistics)
        {
            if (statistics == null || !ValidateOperation("save_statistics", statistics.HeroId, statistics.AccountId))
                return UniTask.FromResult(false);
            return RunAsync("save_statistics", _tables.Statistics, statistics.HeroId, false, async (connection, transaction) =>
            {
                if (statistics.Statistics != null)
                {
                    var fields = ColumnFields(typeof(ServerPlayerStatisticsData));
                    // The first flush inserts the row as it is; after that, the duplicate hero_id
                    // key adds each column, so a stored MobKills of 10 plus a flushed 3 gives 13.
                    await WriteRowAsync(connection, transaction, "INSERT", _tables.Statistics, statistics.Statistics,
                        fields.Select(field => $"`{field.Name}` = `{field.Name}` + VALUES(`{field.Name}`)"),
                        ("hero_id", statistics.HeroId), ("account_id", statistics.AccountId));
                }

                // A null list or null entries write no event rows.
                foreach (var suspicious in statistics.SuspiciousEvents ?? Array.Empty<ServerSuspiciousEventData>())
                {
                    if (suspicious == null)
                        continue;
                    // Each event is a new row and is not merged with earlier events of the same
                    // reason.
                    await ExecuteAsync(connection, transaction,
                        $"INSERT INTO {_tables.SuspiciousEvents} (hero_id, account_id, operation, reason, count) VALUES (@hero, @account, @operation, @reason, @count)",
                        ("@hero", statistics.HeroId), ("@account", statistics.AccountId),
                        ("@operation", Truncate(suspicious.Operation, 64)), ("@reason", Truncate(suspicious.Reason, 255)),
                        ("@count", suspicious.Count));
                }

                return true;
            });
        }

        /// <summary>
        /// Null here means creation failed, a taken name among the causes.
        /// </summary>
        public UniTask<ServerAccountData> CreateHeroAsync(long accountId, string heroName, ClassType classType)
        {
            if (accountId <= 0 || string.IsNullOrWhiteSpace(heroName) || !_isConfigured)
                return UniTask.FromResult<ServerAccountData>(null);
            return RunAsync("create_hero", _tables.Heroes, 0, null, async (connection, transaction) =>
            {
                // A taken name breaks the unique key, the exception skips the commit and RunAsync
                // returns null. The access token is a fresh GUID written as 32 hex digits.
                await ExecuteAsync(connection, transaction,
                    $"INSERT INTO {_tables.Heroes} (account_id, name, class_type, access_token) VALUES (@account, @name, @class, @token)",
                    ("@account", accountId), ("@name", Truncate(heroName.Trim(), MaxHeroNameLength)),
                    ("@class", (int)classType), ("@token", Guid.NewGuid().ToString("N")));
                // The roster is read back inside the same transaction, so it includes the new
                // hero.
                return await ReadAccountAsync(connection, transaction, accountId);
            });
        }

        /// <summary>
        /// Makes the hero the account's current one; null when it is not the account's or is
        /// pending deletion.
        /// </summary>
        public UniTask<ServerAccountData> SelectHeroAsync(long accountId, int heroId)
        {
            if (!ValidateOperation("select_hero", heroId, accountId))
                return UniTask.FromResult<ServerAccountData>(null);
            return RunAsync("select_hero", _tables.Heroes, heroId, null, async (connection, transaction) =>
            {
                // Refusing here leaves every hero's current flag as it was.
                if (await ScalarAsync(connection, transaction,
                        $"SELECT id FROM {_tables.Heroes} WHERE id = @hero AND account_id = @account AND is_delete_pending = 0",
                        ("@hero", heroId), ("@account", accountId)) == null)
                    return null;
                // is_current = (id = @hero) sets the chosen hero and clears every other hero of
                // the account in one statement.
                await ExecuteAsync(connection, transaction,
                    $"UPDATE {_tables.Heroes} SET is_current = (id = @hero) WHERE account_id = @account",
                    ("@hero", heroId), ("@account", accountId));
                return await ReadAccountAsync(connection, transaction, accountId);
            });
        }

        /// <summary>
        /// Removes the hero and every row of its state (its suspicious events stay on record);
        /// null when the account has no such hero.
        /// </summary>
        public UniTask<ServerAccountData> DeleteHeroAsync(long accountId, int heroId)
        {
            if (!ValidateOperation("delete_hero", heroId, accountId))
                return UniTask.FromResult<ServerAccountData>(null);
            return RunAsync("delete_hero", _tables.Heroes, heroId, null, async (connection, transaction) =>
            {
                // When no row is deleted there is no such hero for this account, and no state
                // table is touched.
                if (await ExecuteAsync(connection, transaction,
                        $"DELETE FROM {_tables.Heroes} WHERE id = @hero AND account_id = @account",
                        ("@hero", heroId), ("@account", accountId)) == 0)
                    return null;
                // The premium row belongs to the account and is also left in place.
                foreach (var table in new[] { _tables.Status, _tables.StatusSkills, _tables.Inventory, _tables.Equipment,
                             _tables.Quests, _tables.BuffMeta, _tables.Buffs, _tables.Panels, _tables.Statistics })
                {
                    await ExecuteAsync(connection, transaction, $"DELETE FROM {table} WHERE hero_id = @hero", ("@hero", heroId));
                }

                // The returned roster no longer contains the deleted hero.
                return await ReadAccountAsync(connection, transaction, accountId);
            });
        }

        /// <summary>
        /// Runs work in one transaction and returns its result, or returns failed after logging
        /// when anything throws. The schema is ensured first, so a fresh store is built by
        /// whichever call comes first. heroId and tableName only label the trace and error lines.
        /// </summary>
        private async UniTask<T> RunAsync<T>(string operation, string tableName, int heroId, T failed,
            Func<MySqlConnection, MySqlTransaction, Task<T>> work)
        {
            var started = DateTimeOffset.UtcNow;
            try
            {
                await EnsureSchemaAsync();
                await using var connection = new MySqlConnection(_connectionString);
                await connection.OpenAsync();
                // Read committed: a hero's rows are replaced by delete and insert, and under repeatable
                // read the gap locks of two heroes' deletes deadlock their inserts; the hero row's
                // FOR UPDATE already keeps two writes of one hero apart.
                await using var transaction = await connection.BeginTransactionAsync(System.Data.IsolationLevel.ReadCommitted);
                // An exception from work skips CommitAsync, and disposing the uncommitted
                // transaction rolls it back.
                T result = await work(connection, transaction);
                await transaction.CommitAsync();
                // A null or false result still commits but is traced as refused rather than ok; a
                // refused ownership check has written nothing by then.
                LogDbTrace(operation, tableName, heroId, result == null || Equals(result, false) ? "refused" : "ok", started);
                return result;
            }
            catch (Exception exception)
            {
                LogDbTrace(operation, tableName, heroId, "error", started);
                LogDatabaseError(operation, heroId, exception);
                return failed;
            }
        }

        /// <summary>
        /// Runs once per repository: the first caller creates what is missing while the others
        /// wait on _schemaInitializationLock.
        /// </summary>
        private async Task EnsureSchemaAsync()
        {
            // A fast path without the lock; the check is repeated after WaitAsync because another
            // caller may have finished in between.
            if (_schemaInitialized)
                return;

            await _schemaInitializationLock.WaitAsync();
            try
            {
                if (_schemaInitialized)
                    return;

                await using var connection = new MySqlConnection(_connectionString);
                await connection.OpenAsync();
                // The statements run outside a transaction, and each uses IF NOT EXISTS, so
                // running them on an existing store changes nothing.
                foreach (var statement in SchemaStatements())
                    await ExecuteAsync(connection, null, statement);

                var stored = await ScalarAsync(connection, null, $"SELECT version FROM {_tables.BaseName}_schema WHERE id = 1");
                // Throwing here leaves _schemaInitialized false, so the next call tries again and
                // this one returns its failure value.
                if (stored != null && Convert.ToInt32(stored) > SchemaVersion)
                    throw new InvalidOperationException($"Player store schema {stored} is newer than {SchemaVersion}.");
                // Row id 1 is the only version row; REPLACE creates it on the first run and keeps
                // it current after that.
                await ExecuteAsync(connection, null,
                    $"REPLACE INTO {_tables.BaseName}_schema (id, version) VALUES (1, @version)", ("@version", SchemaVersion));
                _schemaInitialized = true;
            }
            finally
            {
                _schemaInitializationLock.Release();
            }
        }

        private IEnumerable<string> SchemaStatements()
        {
            yield return HeroesTableSql;
            yield return $"CREATE TABLE IF NOT EXISTS {_tables.BaseName}_schema (id TINYINT NOT NULL PRIMARY KEY, version INT NOT NULL) ENGINE=InnoDB";
            yield return CreateTableSql(_tables.Status, "hero_id INT NOT NULL, account_id BIGINT NOT NULL", typeof(PlayerStatusProgress), "hero_id");
            yield return CreateTableSql(_tables.StatusSkills, "hero_id INT NOT NULL, list TINYINT NOT NULL, ordinal INT NOT NULL", typeof(SkillLevelProgress), "hero_id, list, ordinal");
            yield return CreateTableSql(_tables.Inventory, "hero_id INT NOT NULL, container TINYINT NOT NULL, slot_index INT NOT NULL", typeof(Bag), "hero_id, container, slot_index");
            yield return CreateTableSql(_tables.Equipment, "hero_id INT NOT NULL, slot_index INT NOT NULL", typeof(SlotEquipment), "hero_id, slot_index");
            yield return CreateTableSql(_tables.Quests, "hero_id INT NOT NULL, ordinal INT NOT NULL", typeof(QuestProgressData), "hero_id, ordinal");
            yield return CreateTableSql(_tables.BuffMeta, "hero_id INT NOT NULL, account_id BIGINT NOT NULL", typeof(BuffProgress), "hero_id");
            yield return CreateTableSql(_tables.Buffs, "hero_id INT NOT NULL, ordinal INT NOT NULL", typeof(StatusEffectProgress), "hero_id, ordinal");
            // pages and skillDelay are JSON text, written in SaveHeroStateAsync and parsed in
            // LoadHeroStateAsync.
            yield return CreateTableSql(_tables.Panels, "hero_id INT NOT NULL, panel_type TINYINT NOT NULL, pages MEDIUMTEXT NOT NULL, skillDelay TEXT NOT NULL", typeof(ActionBarProgress), "hero_id, panel_type");
            yield return CreateTableSql(_tables.Statistics, "hero_id INT NOT NULL, account_id BIGINT NOT NULL", typeof(ServerPlayerStatisticsData), "hero_id");
            // One auto-numbered row per reported event, indexed by hero_id.
            yield return $"CREATE TABLE IF NOT EXISTS {_tables.SuspiciousEvents} (id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY, hero_id INT NOT NULL, account_id BIGINT NOT NULL, " +
                         "operation VARCHAR(64) NOT NULL, reason VARCHAR(255) NOT NULL, count INT NOT NULL, created_at TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP, KEY hero_id (hero_id)) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4";
            // One row per account; updated_at moves on every change.
            yield return $"CREATE TABLE IF NOT EXISTS {_tables.PremiumEntitlements} (account_id BIGINT NOT NULL PRIMARY KEY, expires_at_unix BIGINT NOT NULL, " +
                         "updated_at TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP) ENGINE=InnoDB";
        }

        /// <summary>
        /// A table of one part of the state: its key columns, then a column for each plain public
        /// field of the saved class, named as the field.
        /// </summary>
        private static string CreateTableSql(string tableName, string keyColumns, Type rowType, string primaryKey)
        {
            // Every reflected column is NOT NULL, which is why ToDb writes '' for a null string.
            var columns = ColumnFields(rowType).Select(field => $", `{field.Name}` {SqlType(field.FieldType)} NOT NULL");
            return $"CREATE TABLE IF NOT EXISTS {tableName} ({keyColumns}{string.Concat(columns)}, PRIMARY KEY ({primaryKey})) " +
                   "ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci";
        }

        private static FieldInfo[] ColumnFields(Type rowType)
        {
            // Only public instance fields of a type that SqlType knows become columns; properties,
            // and fields of list or class types, are skipped here.
            return rowType.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Where(field => SqlType(field.FieldType) != null)
                .ToArray();
        }

        private static string SqlType(Type type)
        {
            // Enums are stored as their int value; types not listed return null and are left out
            // of the table.
            if (type.IsEnum || type == typeof(int)) return "INT";
            if (type == typeof(long)) return "BIGINT";
            if (type == typeof(uint)) return "INT UNSIGNED";
            if (type == typeof(float)) return "FLOAT";
            if (type == typeof(double)) return "DOUBLE";
            if (type == typeof(bool)) return "TINYINT(1)";
            if (type == typeof(string)) return "TEXT";
            return null;
        }

        private static object ToDb(object value)
        {
            if (value is Enum)
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return value ?? string.Empty;
        }

        private static object FromDb(object value, Type type)
        {
            // Enums are rebuilt from the stored integer; other values are converted to the field's
            // type with invariant culture.
            if (type.IsEnum)
                return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static MySqlCommand Command(MySqlConnection connection, MySqlTransaction transaction, string sql,
            (string name, object value)[] parameters)
        {
            var command = new MySqlCommand(sql, connection, transaction);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value);
            return command;
        }

        private static async Task<int> ExecuteAsync(MySqlConnection connection, MySqlTransaction transaction, string sql,
            params (string name, object value)[] parameters)
        {
            using var command = Command(connection, transaction, sql, parameters);
            // Returns the affected row count, which DeleteHeroAsync tests to tell whether the hero
            // existed.
            return await command.ExecuteNonQueryAsync();
        }

        private static async Task<object> ScalarAsync(MySqlConnection connection, MySqlTransaction transaction, string sql,
            params (string name, object value)[] parameters)
        {
            using var command = Command(connection, transaction, sql, parameters);
            var value = await command.ExecuteScalarAsync();
            // No row and a NULL value both come back as null, which callers treat as not found.
            return value == DBNull.Value ? null : value;
        }

        private static Task<List<T>> ReadRowsAsync<T>(MySqlConnection connection, MySqlTransaction transaction, string tableName,
            string where, string orderBy, params (string name, object value)[] parameters) where T : new()
        {
            return ReadRowsAsync<T>(connection, transaction, tableName, where, orderBy, null, parameters);
        }

        /// <summary>
        /// Each row fills the plain fields named by its columns; readExtra takes the rest.
        /// </summary>
        private static async Task<List<T>> ReadRowsAsync<T>(MySqlConnection connection, MySqlTransaction transaction, string tableName,
            string where, string orderBy, Action<MySqlDataReader, T> readExtra, params (string name, object value)[] parameters) where T : new()
        {
            var fields = ColumnFields(typeof(T));
            var rows = new List<T>();
            // where and orderBy are pasted into the SQL text, so callers give fixed text and pass
            // values only as parameters; ORDER BY restores list order from the position columns.
            using var command = Command(connection, transaction, $"SELECT * FROM {tableName} WHERE {where} ORDER BY {orderBy}", parameters);
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // T needs a parameterless constructor; fields with no column keep whatever value
                // the constructor gave them.
                var row = new T();
                foreach (var field in fields)
                    field.SetValue(row, FromDb(reader[field.Name], field.FieldType));
                readExtra?.Invoke(reader, row);
                rows.Add(row);
            }

            return rows;
        }

        private static Task WriteRowAsync(MySqlConnection connection, MySqlTransaction transaction, string verb, string tableName,
            object row, params (string column, object value)[] keys)
        {
            return WriteRowAsync(connection, transaction, verb, tableName, row, null, keys);
        }

        /// <summary>
        /// Writes the key columns and every plain field of the row; onDuplicate, when given, says
        /// how an existing row takes the new values.
        /// </summary>
        private static async Task WriteRowAsync(MySqlConnection connection, MySqlTransaction transaction, string verb, string tableName,
            object row, IEnumerable<string> onDuplicate, params (string column, object value)[] keys)
        {
            // Key columns come first, then the reflected fields, and all are bound as @p0, @p1 and
            // onward in that order; for a status row @p0 is hero_id and @p1 is account_id.
            var values = keys.Concat(ColumnFields(row.GetType()).Select(field => (field.Name, ToDb(field.GetValue(row))))).ToArray();
            var sql = $"{verb} INTO {tableName} ({string.Join(", ", values.Select(value => $"`{value.Item1}`"))}) " +
                      $"VALUES ({string.Join(", ", values.Select((_, index) => "@p" + index))})";
            // Used by the statistics save to add to an existing row instead of failing on the
            // duplicate key.
            if (onDuplicate != null)
                sql += " ON DUPLICATE KEY UPDATE " + string.Join(", ", onDuplicate);
            await ExecuteAsync(connection, transaction, sql, values.Select((value, index) => ("@p" + index, value.Item2)).ToArray());
        }

        /// <summary>
        /// The hero's rows of a list table are replaced by the list, each row keeping its place.
        /// </summary>
        private static async Task ReplaceRowsAsync<T>(MySqlConnection connection, MySqlTransaction transaction, string tableName,
            int heroId, string indexColumn, IEnumerable<T> rows, params (string column, object value)[] keys)
        {
            // Extra keys narrow the delete: with container = 0 only the bag rows are removed and
            // the warehouse rows stay.
            var where = string.Concat(keys.Select(key => $" AND `{key.column}` = @{key.column}"));
            await ExecuteAsync(connection, transaction, $"DELETE FROM {tableName} WHERE hero_id = @hero_id{where}",
                keys.Select(key => ("@" + key.column, key.value)).Append(("@hero_id", (object)heroId)).ToArray());
            var index = 0;
            // Null entries are skipped without using up a position, so [a, null, b] is stored at
            // positions 0 and 1.
            foreach (var row in rows ?? Enumerable.Empty<T>())
            {
                if (row == null)
                    continue;
                // hero_id and the position are added after the caller's keys, so each row carries
                // its full primary key.
                await WriteRowAsync(connection, transaction, "INSERT", tableName, row,
                    keys.Append(("hero_id", heroId)).Append((indexColumn, index++)).ToArray());
            }
        }

        private async Task WriteStatusAsync(MySqlConnection connection, MySqlTransaction transaction, long accountId, int heroId,
            PlayerStatusProgress status)
        {
            // REPLACE overwrites the single status row keyed by hero_id.
            await WriteRowAsync(connection, transaction, "REPLACE", _tables.Status, status, ("hero_id", heroId), ("account_id", accountId));
            // Both skill lists share one table and are told apart by the list key.
            await ReplaceRowsAsync(connection, transaction, _tables.StatusSkills, heroId, "ordinal", status.skillLevels,
                ("list", SkillLevelList));
            await ReplaceRowsAsync(connection, transaction, _tables.StatusSkills, heroId, "ordinal",
                status.learnedSkillIds?.Select(skillId => new SkillLevelProgress { skillId = skillId }), ("list", LearnedSkillList));
        }

        /// <summary>
        /// A null bag writes nothing and keeps both containers as stored; without withWarehouse
        /// only the bag rows are replaced.
        /// </summary>
        private async Task WriteInventoryAsync(MySqlConnection connection, MySqlTransaction transaction, int heroId, BagProgress bag,
            bool withWarehouse)
        {
            if (bag == null)
                return;
            await ReplaceRowsAsync(connection, transaction, _tables.Inventory, heroId, "slot_index", bag.bagItem, ("container", BagContainer));
            if (withWarehouse)
                await ReplaceRowsAsync(connection, transaction, _tables.Inventory, heroId, "slot_index", bag.warehouseItem, ("container", WarehouseContainer));
        }

        private async Task<bool> IsOwnedAsync(MySqlConnection connection, MySqlTransaction transaction, long accountId, int heroId)
        {
            // The lock lasts until the transaction ends; a hero removed from the roster makes this
            // null, and the save then writes nothing.
            return await ScalarAsync(connection, transaction,
                $"SELECT id FROM {_tables.Heroes} WHERE id = @hero AND account_id = @account FOR UPDATE",
                ("@hero", heroId), ("@account", accountId)) != null;
        }

        private async Task<ServerAccountData> ReadAccountAsync(MySqlConnection connection, MySqlTransaction transaction, long accountId)
        {
            // Heroes are added in id order to a freshly initialized roster.
            var heroes = new HeroProgress();
            heroes.InitializeDefault();
            using (var command = Command(connection, transaction,
                       $"SELECT id, name, access_token, class_type, is_current, is_delete_pending FROM {_tables.Heroes} WHERE account_id = @account ORDER BY id",
                       new (string, object)[] { ("@account", accountId) }))
            using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    heroes.Add(new Hero
                    {
                        id = reader.GetInt32("id"),
                        name = reader.GetString("name"),
                        accessToken = reader.GetString("access_token"),
                        classType = (ClassType)reader.GetInt32("class_type"),
                        isCurrent = reader.GetBoolean("is_current"),
                        isDeletePending = reader.GetBoolean("is_delete_pending")
                    });
                }
            }

            var premium = await ScalarAsync(connection, transaction,
                $"SELECT expires_at_unix FROM {_tables.PremiumEntitlements} WHERE account_id = @account", ("@account", accountId));
            // An account without a premium row reads as expiry 0.
            return new ServerAccountData(accountId, heroes, premium == null ? 0 : Convert.ToInt64(premium));
        }

        /// <summary>
        /// The roster table the sign-in service shares: it adds heroes, picks the current one and
        /// marks deletions; the name is unique whatever its case.
        /// </summary>
        private const string HeroesTableSql =
            "CREATE TABLE IF NOT EXISTS `game_heroes` (id INT NOT NULL AUTO_INCREMENT PRIMARY KEY, account_id BIGINT NOT NULL, " +
            "name VARCHAR(32) NOT NULL, class_type INT NOT NULL, access_token VARCHAR(64) NOT NULL, " +
            "is_current TINYINT(1) NOT NULL DEFAULT 0, is_delete_pending TINYINT(1) NOT NULL DEFAULT 0, " +
            "created_at TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP, UNIQUE KEY name (name), KEY account_id (account_id)) " +
            "ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci";

        /// <summary>
        /// Non-positive ids fail silently, while an unconfigured store fails with a log line naming
        /// the connection-string variable.
        /// </summary>
        private bool ValidateOperation(string operation, int heroId, long accountId)
        {
            if (heroId <= 0 || accountId <= 0)
                return false;

            if (!_isConfigured)
            {
                LogDriverMissing(operation, heroId);
                return false;
            }

            return true;
        }

        private void LogDbTrace(string operation, string tableName, int heroId, string result, DateTimeOffset started, int? rows = null)
        {
            if (!_traceSql)
                return;

            // Clamped at zero in case the clock moves back during the call.
            var elapsedMs = Math.Max(0, (int)(DateTimeOffset.UtcNow - started).TotalMilliseconds);
            var rowsSuffix = rows.HasValue ? $" rows={rows.Value}" : string.Empty;
            Debug.Log($"[DB_TRACE] op={operation} table={tableName} heroId={heroId} result={result} elapsedMs={elapsedMs}{rowsSuffix}");
        }

        private static bool ResolveTraceSql(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            value = value.Trim();
            // Accepts 1, true, on or yes, ignoring case and surrounding spaces; anything else
            // leaves tracing off.
            return string.Equals(value, "1", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(value, "on", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The store has no connection string, so there is nothing to reach the database with.
        /// </summary>
        private static void LogDriverMissing(string operation, int heroId)
        {
            Debug.LogError($"[DB] repository.{operation} heroId={heroId} result=not_configured env={ServerMySqlConnectionSettings.ConnectionStringEnvironmentVariable}");
        }

        private static void LogDatabaseError(string operation, int heroId, Exception exception)
        {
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

        private static string SanitizeTableName(string value, string fallback)
        {
            if (string.IsNullOrWhiteSpace(value))
                return fallback;

            // char.IsLetterOrDigit also accepts non-ASCII letters and digits, and '.' lets a name
            // carry a database prefix.
            foreach (var character in value)
            {
                if (!char.IsLetterOrDigit(character) && character != '_' && character != '.')
                    return fallback;
            }

            return value;
        }

        private static string Truncate(string value, int maxLength)
        {
            // Null becomes '', and longer text is cut at maxLength UTF-16 code units.
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
                return value ?? string.Empty;

            return value.Substring(0, maxLength);
        }

        private readonly struct TableNames
        {
            /// <summary>
            /// The roster table keeps the fixed name game_heroes whatever the base name; every
            /// other table is the base name plus a suffix.
            /// </summary>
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
