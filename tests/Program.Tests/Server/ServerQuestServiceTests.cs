/*
 * Each test gets a fresh host-client world, because xUnit builds a new instance per test. The
 * world holds a four-quest catalogue, an item catalogue, the client-side progress mirror, and
 * ServerQuestService as an entry point. Ann is spawned as hero 1 and three quest givers are placed
 * around the origin. The service is driven in two ways. RPC-style calls run as Ann through AsAnn
 * and return a bool. Try methods take the player explicitly and return a QuestCommandResult whose
 * Reason names the refusal. Results are read from three places: server progress in _state, the
 * client mirror through _client.Get, and saved rows in _world.Repository.
 */
using System.Collections.Generic;
using Game.Bag;
using Game.EventSystem;
using Game.Quest;
using Game.Slot.Enum;
using Menu;
using Program.Tests.Game;
using PurrNet;
using SaveData.DataStorage;
using Server;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Xunit;

namespace Program.Tests.Server
{
    // A player takes quests from NPCs, gives them up, and claims their rewards; the server keeps and saves the progress.
    [Collection("Engine")]
    public class ServerQuestServiceTests
    {
        /// <summary>
        /// Quest ids, matching the QuestId values in Quests().
        /// </summary>
        private const int Hunt = 1, Elders = 2, Errand = 3, Far = 4;
        /// <summary>
        /// Npc, enemy and item ids. Item 4001 is the gold entry that GameTestItems.Catalog adds, so
        /// rewards of 4001 raise Money.
        /// </summary>
        private const int Giver = 50, Elder = 51, Distant = 53, Wolf = 7, Pelt = 3001, Cloak = 3002;
        private static readonly PlayerID Ann = new PlayerID(10);
        private readonly ServerWorld _world;
        private readonly ServerQuestService _quests;
        private readonly QuestProgressService _client;
        private readonly ServerPlayerState _state;

        private static QuestReward Reward(int id, int count) => new QuestReward { IdReward = id, CountReward = count };

        /// <summary>
        /// Hunt asks for 2 wolf kills, then 3 pelts. The pelt step owes 100 gold, and the quest's
        /// end owes 500 gold and a cloak. Elders needs level 10, Errand may be repeated, and Far's
        /// npc stands 30 units away.
        /// </summary>
        private static QuestSetting[] Quests() => new[]
        {
            new QuestSetting
            {
                QuestId = Hunt, QuestNpcId = Giver,
                Condition = new List<QuestCondition>
                {
                    new QuestCondition { conditionType = ConditionType.Hunting, EnemyId = Wolf, EnemyCount = 2 },
                    new QuestCondition { conditionType = ConditionType.Collect, ItemId = Pelt, ItemCount = 3, StepRewards = { Reward(4001, 100) } },
                },
                Rewards = { Reward(4001, 500), Reward(Cloak, 1) },
            },
            new QuestSetting { QuestId = Elders, QuestNpcId = Elder, MinLevelForStartQuest = 10, Condition = { new QuestCondition { conditionType = ConditionType.Find, NcpId = Giver } } },
            new QuestSetting { QuestId = Errand, QuestNpcId = Giver, RepeatQuest = true, Condition = { new QuestCondition { conditionType = ConditionType.Find, NcpId = Elder } }, Rewards = { Reward(4001, 5) } },
            new QuestSetting { QuestId = Far, QuestNpcId = Distant, Condition = { new QuestCondition { conditionType = ConditionType.Find, NcpId = Giver } } },
        };

        public ServerQuestServiceTests()
        {
            _world = new ServerWorld(hostClient: true, register: builder =>
            {
                builder.RegisterInstance(new QuestCatalog(Quests()));
                builder.RegisterInstance(GameTestItems.Catalog(new Item { item_ID = Pelt }, new Item { item_ID = Cloak }));
                builder.Register<QuestProgress>(Lifetime.Singleton).AsSelf();
                builder.Register<BagProgress>(Lifetime.Singleton).AsSelf();
                builder.Register<QuestProgressService>(Lifetime.Singleton).AsSelf();
                builder.Register<GameEventSystem>(Lifetime.Singleton).AsSelf();
                builder.RegisterEntryPoint<ServerQuestService>(Lifetime.Singleton).AsSelf();
            });
            _quests = _world.Container.Resolve<ServerQuestService>();
            _client = _world.Container.Resolve<QuestProgressService>();
            _world.Spawn(Ann, 1, "Ann");
            // _state is null if Ann has no state, and every helper that reads it would then throw.
            _state = _world.States.TryGet(Ann, out var state) ? state : null;
            // Giver and Elder are 2 units out and Distant is 30. Start(Far) fails with
            // npc_not_in_range while Hunt and Errand start, so the range limit lies between 2 and
            // 30.
            QuestGiverNpc.Place(Giver, new Vector3(2, 0, 0));
            QuestGiverNpc.Place(Elder, new Vector3(0, 0, 2));
            QuestGiverNpc.Place(Distant, new Vector3(30, 0, 0));
        }

        /// <summary>
        /// This returns null once a quest is not in Ann's list, which the cancel test relies on.
        /// </summary>
        private QuestProgressData Progress(int questId) => _state.Quest.QuestProgressData.Find(q => q.QuestId == questId);

        /// <summary>
        /// Money is the currency held in Ann's bag, i.e. where gold rewards land.
        /// </summary>
        private long Money => BagInventoryHelper.GetCurrencyAmount(_state.Bag);

        /// <summary>
        /// Runs an RPC-style command as Ann and asserts that it reported success.
        /// </summary>
        private void AsAnn(System.Func<ServerQuestService, bool> command)
        {
            using (RPCContext.As(Ann))
                Assert.True(command(_quests));
        }

        /// <summary>
        /// Checks the accepted flag first, so a reason string is compared only from the expected
        /// kind of outcome.
        /// </summary>
        private string Reason(bool accepted, QuestCommandResult result)
        {
            Assert.Equal(accepted, result.Accepted);
            return result.Reason;
        }

        /// <summary>
        /// Each kill must be accepted; two kills finish Hunt's first condition.
        /// </summary>
        private void Kill(int times)
        {
            for (int i = 0; i < times; i++)
                Assert.True(_quests.TryRegisterKill(Ann, Wolf, out _));
        }

        [Fact]
        public void A_quest_taken_at_its_npc_advances_on_kills_and_pays_its_step_reward_once_claimed()
        {
            AsAnn(q => q.StartQuest(Hunt));
            Assert.Equal((0, false), (Progress(Hunt).CurrentCondition, Progress(Hunt).IsComplete));
            Assert.NotNull(_client.Get(Hunt));

            Kill(2);
            // The two kills move Hunt to condition 1, and that condition's step reward is now
            // owed.
            Assert.Equal((1, 1), (Progress(Hunt).CurrentCondition, Progress(Hunt).PendingStepRewardConditionIndex));

            long before = Money;
            AsAnn(q => q.ClaimStepReward(Hunt, 1));
            Assert.Equal(before + 100, Money);
            Assert.Equal(-1, Progress(Hunt).PendingStepRewardConditionIndex);
            // Clearing the debt reaches both the server's progress and the client mirror.
            Assert.Equal(-1, _client.Get(Hunt).PendingStepRewardConditionIndex);
        }

        [Fact]
        public void A_quest_starts_only_once_in_range_of_its_npc_at_its_level_and_again_only_if_repeatable()
        {
            // The refusals are checked in order: an unknown id, Ann below level 10, and an npc out
            // of range.
            Assert.Equal("missing_quest", Reason(false, Start(99)));
            Assert.Equal("min_level", Reason(false, Start(Elders)));
            Assert.Equal("npc_not_in_range", Reason(false, Start(Far)));

            Assert.True(Start(Hunt).Accepted);
            Assert.Equal("already_active", Reason(false, Start(Hunt)));
            // Progress is set complete directly on the server copy, with no rewards claimed.
            Progress(Hunt).IsComplete = true;
            Assert.Equal("already_complete", Reason(false, Start(Hunt)));

            Assert.True(Start(Errand).Accepted);
            var errand = Progress(Errand);
            errand.IsComplete = true;
            errand.CurrentCondition = 5;
            // Restarting the repeatable Errand resets the same progress entry in place. The errand
            // reference taken earlier therefore shows condition 0, not complete, and no pending
            // step.
            Assert.True(Start(Errand).Accepted);
            Assert.Equal((0, false, -1), (errand.CurrentCondition, errand.IsComplete, errand.PendingStepRewardConditionIndex));
        }

        /// <summary>
        /// The bool is dropped; the result alone carries Accepted and Reason.
        /// </summary>
        private QuestCommandResult Start(int questId)
        {
            _quests.TryStartQuest(Ann, questId, out var result);
            return result;
        }

        [Fact]
        public void Giving_up_a_quest_removes_it_and_saves_at_once_but_a_finished_or_untaken_one_stays()
        {
            AsAnn(q => q.StartQuest(Hunt));
            Assert.NotNull(_client.Get(Hunt));
            // Clearing the writes first means any write seen afterwards comes from the cancel.
            _world.Repository.Writes.Clear();
            AsAnn(q => q.CancelQuest(Hunt));
            Assert.True(EngineLoop.RunUntil(() => _world.Repository.Writes.Count > 0, 10));
            Assert.Null(Progress(Hunt));
            // Stored(1) is hero 1 as spawned in the constructor, so the saved copy has lost the
            // quest too.
            Assert.Null(_world.Repository.Stored(1).Quest.QuestProgressData.Find(q => q.QuestId == Hunt));
            Assert.Null(_client.Get(Hunt));

            // A quest already given up is refused as not active, an unknown id as missing, and a
            // completed quest cannot be given up.
            Assert.False(_quests.TryCancelQuest(Ann, Hunt, out var result));
            Assert.Equal("quest_not_active", result.Reason);
            Assert.False(_quests.TryCancelQuest(Ann, 99, out result));
            Assert.Equal("missing_quest", result.Reason);
            Assert.True(Start(Errand).Accepted);
            Progress(Errand).IsComplete = true;
            Assert.False(_quests.TryCancelQuest(Ann, Errand, out result));
            Assert.Equal("quest_already_complete", result.Reason);
        }

        [Fact]
        public void Rewards_are_claimed_once_at_the_right_npc_when_the_last_step_is_done()
        {
            Assert.True(Start(Hunt).Accepted);
            Kill(2);
            Assert.True(_quests.TryClaimStepReward(Ann, Hunt, 1, out _));
            // The step debt is paid once. The final reward waits because the pelt condition is
            // still open.
            Assert.Equal("no_pending_step_reward", Reason(false, ClaimStep(Hunt, 1)));
            Assert.Equal("reward_not_ready", Reason(false, ClaimFinal(Hunt, Giver)));

            // The pelts are taken at the giver, who then owes the final reward.
            var inventory = _world.Container.Resolve<ServerInventoryService>();
            Assert.True(inventory.TryGrantItem(Ann, new Item { item_ID = Pelt }, 3));
            // Advancing at the giver takes all three pelts from the bag.
            Assert.True(_quests.TryAdvanceQuestAtNpc(Ann, Giver, out _));
            Assert.False(_world.Bags.HasItem(Ann, Pelt, EquipmentType.Null));
            Assert.Equal("wrong_reward_npc", Reason(false, ClaimFinal(Hunt, Elder)));

            // A full bag refuses the cloak, and the gold is not paid until the claim goes through.
            var filler = new Item { item_ID = 3003, equipment_Type = EquipmentType.Armor };
            // Grants armour until the bag refuses it, leaving no room for the cloak.
            while (inventory.TryGrantItem(Ann, filler, 1)) { }
            // Money is read after filling, so an unchanged total shows that the refused claim paid
            // no gold.
            long before = Money;
            Assert.Equal("item_reward_rejected", Reason(false, ClaimFinal(Hunt, Giver)));
            // Freeing one slot is enough for the cloak, and the same claim then goes through.
            Assert.True(inventory.TryConsumeItem(Ann, filler.item_ID, 1));
            Assert.True(ClaimFinal(Hunt, Giver).Accepted);
            Assert.Equal(before + 500, Money);
            Assert.True(_world.Bags.HasItem(Ann, Cloak, EquipmentType.Null));
            Assert.True(Progress(Hunt).IsComplete);
            // A claimed quest is complete, so a second claim finds no reward ready.
            Assert.Equal("reward_not_ready", Reason(false, ClaimFinal(Hunt, Giver)));
        }

        [Fact]
        public void Without_the_quest_service_the_claim_rpc_pays_only_a_reward_the_progress_owes_and_once()
        {
            Assert.True(Start(Hunt).Accepted);
            Kill(2);
            // The static RPC gets its own catalogues, and disposing the service leaves that RPC
            // path as the only one left.
            QuestRewardService.ConfigureServerValidation(_world.Container.Resolve<QuestCatalog>(), _world.Container.Resolve<ItemData>());
            _quests.Dispose();

            long before = Money;
            using (RPCContext.As(Ann))
            {
                // Three claims are sent with request ids 1 to 3. The first pays the 100-gold step
                // and clears the debt, so the second finds nothing owed. The third, with index -1,
                // pays nothing because the pelt step is unfinished. Money therefore rises by 100
                // only and no cloak appears.
                QuestRewardService.Rpc.RequestValidateClaimQuestRewardServerRpc(1, Hunt, 1);
                QuestRewardService.Rpc.RequestValidateClaimQuestRewardServerRpc(2, Hunt, 1);
                QuestRewardService.Rpc.RequestValidateClaimQuestRewardServerRpc(3, Hunt, -1);
            }
            Assert.Equal(before + 100, Money);
            Assert.False(_world.Bags.HasItem(Ann, Cloak, EquipmentType.Null));
            Assert.Equal(-1, Progress(Hunt).PendingStepRewardConditionIndex);
        }

        private QuestCommandResult ClaimStep(int questId, int index)
        {
            _quests.TryClaimStepReward(Ann, questId, index, out var result);
            return result;
        }

        /// <summary>
        /// The npc id lets the service refuse a claim made at the wrong giver.
        /// </summary>
        private QuestCommandResult ClaimFinal(int questId, int npcId)
        {
            _quests.TryClaimFinalReward(Ann, questId, npcId, out var result);
            return result;
        }
    }
}
