/*
 * Plays quests through QuestProgressService.UpdateQuestProgress, called once per NPC talk with the
 * catalog and a consume callback. Kills reach the service through AddKillCount, and items sit in a
 * real BagProgress that the service reads. The callback here both logs each hand-in and removes
 * the items from the bag. A talk returns true only when some quest advanced, and the final step
 * leaves a quest rewarded, with its reward NPC set, but not complete.
 */
using System.Collections.Generic;
using Game.Bag;
using Game.Quest;
using Game.Slot.Enum;
using SaveData.DataStorage;
using UnityEngine;
using Xunit;

namespace Program.Tests.Game
{
    // Talking to an NPC advances the first ready quest: kills counted, items handed in, NPCs found, reward made pending.
    [Collection("Engine")]
    public class QuestProgressTests
    {
        private const int Giver = 10, Trader = 20, Elder = 30, Pelt = 501;
        private readonly BagProgress _bag = new BagProgress();
        private readonly QuestProgressService _service;
        /// <summary>
        /// Every (item, count) pair the service asked to consume, in order.
        /// </summary>
        private readonly List<(int item, int count)> _consumed = new List<(int, int)>();

        public QuestProgressTests()
        {
            EngineLoop.Reset();
            _bag.InitializeDefault();
            // The service reads collect counts from this bag, so items added before a quest starts
            // already count.
            _service = new QuestProgressService(new QuestProgress(), _bag);
        }

        private static QuestCondition Hunt(int enemy, int count) => new QuestCondition { conditionType = ConditionType.Hunting, EnemyId = enemy, EnemyCount = count };
        private static QuestCondition Collect(int item, int count, int npc = 0) => new QuestCondition { conditionType = ConditionType.Collect, ItemId = item, ItemCount = count, NcpId = npc };
        private static QuestCondition Find(int npc) => new QuestCondition { conditionType = ConditionType.Find, NcpId = npc };

        private static QuestSetting Quest(int id, params QuestCondition[] steps)
        {
            var quest = new QuestSetting { QuestId = id, QuestNpcId = Giver };
            quest.Condition.AddRange(steps);
            return quest;
        }

        /// <summary>
        /// The callback removes handed-in items from the bag, so bag counts afterwards reflect each
        /// hand-in.
        /// </summary>
        private bool TalkTo(int npc, QuestCatalog catalog) =>
            _service.UpdateQuestProgress(npc, catalog, (item, count) =>
            {
                _consumed.Add((item, count));
                BagInventoryHelper.RemoveItem(_bag, item, count);
            });

        /// <summary>
        /// Catalog order follows the argument order, and StartQuest is called for each quest, so
        /// every quest begins at step 0.
        /// </summary>
        private QuestCatalog Start(params QuestSetting[] quests)
        {
            var catalog = new QuestCatalog(quests);
            foreach (var quest in quests)
                _service.StartQuest(quest.QuestId, quest);
            return catalog;
        }

        [Fact]
        public void A_hunt_collect_and_find_quest_runs_to_a_pending_reward()
        {
            var collect = Collect(Pelt, 3);
            // This step reward is what makes the collect step's index pending once the quest
            // reaches it.
            collect.StepRewards.Add(new QuestReward { IdReward = 4001, CountReward = 100 });
            var catalog = Start(Quest(1, Hunt(7, 2), collect, Find(Elder)));

            _service.AddKillCount(1);
            _service.AddKillCount(1);
            // Two kills meet Hunt(7, 2). The talk moves the quest to step 1, and that step's
            // reward index becomes pending.
            Assert.True(TalkTo(Giver, catalog));
            Assert.Equal((1, 1), (_service.Get(1).CurrentCondition, _service.Get(1).PendingStepRewardConditionIndex));

            BagInventoryHelper.TryAddItem(_bag, Pelt, 4, EquipmentType.Null, BottleType.Null);
            // With 4 pelts held, the collect step has no NPC, so it is turned in at the giver and
            // consumes exactly 3.
            Assert.True(TalkTo(Giver, catalog));
            Assert.True(TalkTo(Elder, catalog));

            var progress = _service.Get(1);
            // Finding Elder ends the last step: the quest is rewarded at Elder but not yet
            // complete.
            Assert.Equal((true, Elder, false), (progress.IsRewarded, progress.RewardNpcId, progress.IsComplete));
            Assert.Equal(new[] { (Pelt, 3) }, _consumed);
            // 4 added minus 3 consumed leaves 1.
            Assert.Equal(1L, _bag.GetBag(Pelt).item_amount);
        }

        [Fact]
        public void Steps_wait_for_their_kills_items_and_npc()
        {
            var catalog = Start(Quest(1, Hunt(7, 2)), Quest(2, Collect(Pelt, 3, Trader), Find(Elder)));
            _service.AddKillCount(1);
            BagInventoryHelper.TryAddItem(_bag, Pelt, 2, EquipmentType.Null, BottleType.Null);

            // Quest 2 needs 3 pelts at Trader, and only 2 are held.
            Assert.False(TalkTo(Trader, catalog));
            BagInventoryHelper.TryAddItem(_bag, Pelt, 1, EquipmentType.Null, BottleType.Null);
            // Quest 1 still lacks a kill, and quest 2 turns in at Trader, so talking to the giver
            // advances nothing.
            Assert.False(TalkTo(Giver, catalog));
            Assert.Empty(_consumed);
            // With 3 pelts now held, the Trader hand-in goes through.
            Assert.True(TalkTo(Trader, catalog));

            Assert.False(TalkTo(Elder + 1, catalog));
            Assert.True(TalkTo(Elder, catalog));
            // Quest 2 is already rewarded, so a second Elder talk advances nothing, and quest 1
            // stays at step 0.
            Assert.False(TalkTo(Elder, catalog));
            Assert.Equal(0, _service.Get(1).CurrentCondition);
        }

        [Fact]
        public void A_collect_step_counts_pelts_already_in_the_bag()
        {
            BagInventoryHelper.TryAddItem(_bag, Pelt, 2, EquipmentType.Null, BottleType.Null);
            var catalog = Start(Quest(1, Collect(Pelt, 5)), Quest(2, Find(Elder), Collect(Pelt, 5)));
            // StartQuest counts the 2 pelts already in the bag toward the 5 required.
            Assert.Equal(2, _service.Get(1).CurrentItemCount);

            Assert.True(TalkTo(Elder, catalog));
            var second = _service.Get(2);
            // Quest 2 reaches its collect step with 2 pelts already counted, and -1 shows that no
            // step reward is pending.
            Assert.Equal((1, 2, -1), (second.CurrentCondition, second.CurrentItemCount, second.PendingStepRewardConditionIndex));
        }

        [Fact]
        public void One_talk_advances_only_the_first_ready_quest_in_catalog_order()
        {
            var catalog = Start(Quest(1, Find(Elder)), Quest(2, Find(Elder)));

            // Both quests are ready at Elder, but one talk advances only quest 1, the first in
            // catalog order.
            Assert.True(TalkTo(Elder, catalog));
            Assert.Equal((true, false), (_service.Get(1).IsRewarded, _service.Get(2).IsRewarded));
            Assert.True(TalkTo(Elder, catalog));
            Assert.True(_service.Get(2).IsRewarded);
            // Quest 3 was never started, so a catalog holding only it gives the talk nothing to
            // advance.
            Assert.False(TalkTo(Elder, new QuestCatalog(new[] { Quest(3, Find(Elder)) })));
        }
    }
}
