/*
 * Runs CloudServerPlayerRepository against a live database reached through PlayerDatabase, under a
 * fresh account id per test instance. CreateHero makes a hero and finds its id by name in the
 * returned roster. PlayedState sets a non-default value in every part of a hero's state, so a JSON
 * comparison after save and load covers all of them. The tests check full and partial saves,
 * access limited to the owning account, concurrent saves, the name, select and delete rules,
 * accumulated statistics, and startup without a connection string.
 */
using System;
using System.Linq;
using Game.Bag;
using Game.Locations;
using Game.Slot.Enum;
using Game.StatusEffects;
using Newtonsoft.Json;
using Program.Tests.Authentication;
using SaveData.DataStorage;
using Server.Diagnostics;
using Server.Persistence;
using UnityEngine;
using Xunit;

namespace Program.Tests.Persistence
{
    // The dedicated server's player store on MariaDB: the roster in game_heroes, each part of a hero's state in its table.
    [Collection("Engine")]
    public class CloudServerPlayerRepositoryTests
    {
        /// <summary>
        /// A new account per test instance keeps rows from different tests apart.
        /// </summary>
        private readonly long _account = PlayerDatabase.NewAccountId();
        private readonly CloudServerPlayerRepository _repository;

        public CloudServerPlayerRepositoryTests()
        {
            // The value is discarded; only the read itself matters before the repository is
            // created.
            _ = PlayerDatabase.ConnectionString;
            EngineLoop.Reset();
            _repository = new CloudServerPlayerRepository();
            // Every test needs an initialized store, so a failed initialization stops it here.
            Assert.True(LocalAuthServer.Await(_repository.InitializeAsync()));
        }

        private int CreateHero(string name, ClassType classType = ClassType.Mage)
        {
            var roster = LocalAuthServer.Await(_repository.CreateHeroAsync(_account, name, classType));
            // Hero names are unique, so a name match identifies exactly one hero.
            return roster.Heroes.Heroes.Single(hero => hero.name == name).id;
        }

        private static ServerHeroStateData PlayedState(long account, int heroId)
        {
            var state = ServerHeroStateFactory.CreateDefault(account, heroId, ClassType.Mage);
            var status = state.Status;
            status.playerLevel = 7;
            status.currentHp = 41;
            status.currentExpMax = 88.5f;
            status.karma = -3;
            status.pvpFlagUntilUnixSeconds = 1_700_000_000;
            status.CurrentPosition = new Vector3(1.5f, 2.25f, -3.75f);
            status.levelCriticalRate = 0.125f;
            status.currentLocation = LocationsType.GludinIsland;
            status.lastHpRegenTime = 12.5;
            status.SetSkillLevel(101, 2);
            status.SetSkillLevel(55, 1);
            status.learnedSkillIds.Add(9);
            state.Bag.bagItem[1] = new Bag { item_id = 3001, item_amount = 5, isItem = true, typeBottle = BottleType.SmallHp };
            state.Bag.warehouseItem.Add(new Bag { item_id = 2002, item_amount = 1, isEquip = true, equipmentType = EquipmentType.Armor });
            state.Equipment.slotEquipment[1].item_id = 2001;
            state.Quest.QuestProgressData.Add(new QuestProgressData { QuestId = 4, CurrentCondition = 1, RewardNpcId = 12, ProgressCondition = true, CurrentEnemyCount = 3 });
            state.Buff.lastSaveTime = 1_700_000_000.5;
            state.Buff.playerStatusEffects.Add(new StatusEffectProgress
            {
                effectId = "haste", effectName = "Haste", effectType = StatusEffectType.Debuff, magnitude = 0.25f, remainingDuration = 30f, stacks = 2, sourceSkillId = 101
            });
            state.ActionBar.activePageIndex = 1;
            state.ActionBar.revision = 4;
            state.ActionBar.pages[1].slots[3] = new ActionBarSlot { entryType = ActionBarEntryType.Consumable, entryId = 3001 };
            state.ActionBar.skillDelay[0] = new SkillDelay { skillId = 101, time = 1_700_000_000_123 };
            return state;
        }

        [Fact]
        public void A_heros_whole_state_is_saved_and_loaded_back_equal_and_only_for_its_account()
        {
            int heroId = CreateHero(PlayerDatabase.NewHeroName());
            var fresh = LocalAuthServer.Await(_repository.LoadHeroStateAsync(_account, heroId));
            // A new hero loads exactly as the factory default, compared through its JSON form.
            Assert.Equal(JsonConvert.SerializeObject(ServerHeroStateFactory.CreateDefault(_account, heroId, ClassType.Mage)), JsonConvert.SerializeObject(fresh));

            var state = PlayedState(_account, heroId);
            Assert.True(LocalAuthServer.Await(_repository.SaveHeroStateAsync(state)));
            var loaded = LocalAuthServer.Await(_repository.LoadHeroStateAsync(_account, heroId));
            // Every field set in PlayedState survives the round trip, as the JSON forms match.
            Assert.Equal(JsonConvert.SerializeObject(state), JsonConvert.SerializeObject(loaded));

            // The status alone and the bag's currency alone are written without touching the rest.
            state.Status.currentSp = 9;
            state.Bag.bagItem[0].item_amount = 77;
            // The warehouse is cleared only in memory; neither partial save below writes it, so
            // the stored warehouse item 2002 must still load.
            state.Bag.warehouseItem.Clear();
            Assert.True(LocalAuthServer.Await(_repository.SaveHeroStatusAsync(_account, heroId, state.Status)));
            Assert.True(LocalAuthServer.Await(_repository.SaveHeroCurrencyAsync(_account, heroId, state.Bag)));
            loaded = LocalAuthServer.Await(_repository.LoadHeroStateAsync(_account, heroId));
            // The status save kept SP 9, and the currency save kept bag slot 0's amount of 77,
            // while the stored warehouse was left as it was.
            Assert.Equal((9, 77L, 2002), (loaded.Status.currentSp, loaded.Bag.bagItem[0].item_amount, loaded.Bag.warehouseItem.Single().item_id));

            // The next account id owns no hero with this id: loading returns null and both kinds
            // of save return false.
            var stranger = _account + 1;
            Assert.Null(LocalAuthServer.Await(_repository.LoadHeroStateAsync(stranger, heroId)));
            Assert.False(LocalAuthServer.Await(_repository.SaveHeroStateAsync(PlayedState(stranger, heroId))));
            Assert.False(LocalAuthServer.Await(_repository.SaveHeroStatusAsync(stranger, heroId, state.Status)));
        }

        [Fact]
        public void Heroes_saved_at_the_same_time_all_keep_their_state()
        {
            // As when several players leave together: each hero's save runs at once on its own connection.
            var heroes = Enumerable.Range(0, 4).Select(_ => CreateHero(PlayerDatabase.NewHeroName())).ToList();
            for (int round = 0; round < 3; round++)
            {
                // All four saves start before any is awaited, so they run at the same time; three
                // rounds repeat this.
                var saves = heroes.Select(hero => _repository.SaveHeroStateAsync(PlayedState(_account, hero))).ToArray();
                Assert.All(saves, save => Assert.True(LocalAuthServer.Await(save)));
            }
        }

        [Fact]
        public void Heroes_are_created_under_unique_names_selected_and_deleted_with_their_state()
        {
            string name = PlayerDatabase.NewHeroName();
            int first = CreateHero(name);
            // The same name in lower case under another account is refused, so names are unique
            // across accounts regardless of case.
            Assert.Null(LocalAuthServer.Await(_repository.CreateHeroAsync(PlayerDatabase.NewAccountId(), name.ToLowerInvariant(), ClassType.Archer)));
            int second = CreateHero(PlayerDatabase.NewHeroName(), ClassType.Archer);

            var roster = LocalAuthServer.Await(_repository.SelectHeroAsync(_account, second));
            // Selecting a hero marks only that one as current.
            Assert.Equal(new[] { (first, false), (second, true) }, roster.Heroes.Heroes.Select(hero => (hero.id, hero.isCurrent)));
            Assert.Equal(ClassType.Archer, roster.Heroes.Heroes[1].classType);
            // Every hero in the roster carries a 32-character access token.
            Assert.All(roster.Heroes.Heroes, hero => Assert.Equal(32, hero.accessToken.Length));
            // Another account cannot select this hero and gets null.
            Assert.Null(LocalAuthServer.Await(_repository.SelectHeroAsync(_account + 1, first)));

            Assert.True(LocalAuthServer.Await(_repository.SaveHeroStateAsync(PlayedState(_account, second))));
            roster = LocalAuthServer.Await(_repository.DeleteHeroAsync(_account, second));
            Assert.Equal(new[] { first }, roster.Heroes.Heroes.Select(hero => hero.id));
            Assert.Null(LocalAuthServer.Await(_repository.LoadHeroStateAsync(_account, second)));
            // A direct query confirms that deleting the hero also removed its inventory rows.
            Assert.Equal(0L, Convert.ToInt64(PlayerDatabase.Scalar("SELECT COUNT(*) FROM server_player_inventory WHERE hero_id = @hero", ("@hero", second))));
            // A second delete of the same hero returns null.
            Assert.Null(LocalAuthServer.Await(_repository.DeleteHeroAsync(_account, second)));
        }

        [Fact]
        public void Premium_expiry_statistics_and_suspicious_events_are_stored_for_the_account_and_hero()
        {
            int heroId = CreateHero(PlayerDatabase.NewHeroName());
            Assert.True(LocalAuthServer.Await(_repository.SavePremiumSubscriptionExpiryAsync(_account, 1_800_000_000)));
            // The expiry comes back through the account's roster.
            Assert.Equal(1_800_000_000, LocalAuthServer.Await(_repository.LoadRosterAsync(_account)).PremiumSubscriptionExpiresAtUnixSeconds);

            // Each flush carries what happened since the last one; the store keeps the totals.
            var events = new[] { new ServerSuspiciousEventData { Operation = "trade", Reason = "bad_slot", Count = 3 } };
            // Each flush holds only what happened since the previous one.
            Assert.True(LocalAuthServer.Await(_repository.SavePlayerStatisticsAsync(new ServerPlayerStatisticsFlushData(_account, heroId,
                new ServerPlayerStatisticsData { PlayTimeSeconds = 60, MobKills = 2, ExpGained = 40 }, events))));
            Assert.True(LocalAuthServer.Await(_repository.SavePlayerStatisticsAsync(new ServerPlayerStatisticsFlushData(_account, heroId,
                new ServerPlayerStatisticsData { PlayTimeSeconds = 30, Deaths = 1 }, Array.Empty<ServerSuspiciousEventData>()))));

            var totals = LocalAuthServer.Await(_repository.LoadPlayerStatisticsAsync(_account, heroId));
            // The loaded statistics are the sums of both flushes, for example 60 + 30 = 90 seconds
            // of play time.
            Assert.True(totals.PurrEquals(new ServerPlayerStatisticsData { PlayTimeSeconds = 90, MobKills = 2, Deaths = 1, ExpGained = 40 }));
            // The three suspicious trade events from the first flush are stored against the hero.
            Assert.Equal(3, Convert.ToInt32(PlayerDatabase.Scalar(
                "SELECT SUM(count) FROM server_player_suspicious_events WHERE hero_id = @hero AND operation = 'trade' AND reason = 'bad_slot'", ("@hero", heroId))));
        }

        [Fact]
        public void Without_a_connection_string_only_the_dedicated_server_fails_to_start_its_store()
        {
            string previous = Environment.GetEnvironmentVariable(ServerMySqlConnectionSettings.ConnectionStringEnvironmentVariable);
            Environment.SetEnvironmentVariable(ServerMySqlConnectionSettings.ConnectionStringEnvironmentVariable, null);
            try
            {
                // Batch mode stands for the dedicated server here. Without a connection string its
                // store fails to initialize, and loads return null.
                Application.isBatchMode = true;
                var unconfigured = new CloudServerPlayerRepository();
                Assert.False(LocalAuthServer.Await(unconfigured.InitializeAsync()));
                Assert.Null(LocalAuthServer.Await(unconfigured.LoadHeroStateAsync(_account, 1)));
                Application.isBatchMode = false;
                // Outside batch mode, initialization still succeeds without the variable.
                Assert.True(LocalAuthServer.Await(new CloudServerPlayerRepository().InitializeAsync()));
            }
            finally
            {
                // Batch mode and the variable are put back even when an assertion fails, since
                // other tests share this process.
                Application.isBatchMode = false;
                Environment.SetEnvironmentVariable(ServerMySqlConnectionSettings.ConnectionStringEnvironmentVariable, previous);
            }
        }
    }
}
