/*
 * Checks how QuestCatalog picks an NPC's quests and how QuestNpcMarkerService decides markers;
 * both read quest state from one shared QuestProgressService. Each test sets progress by hand
 * through GetOrCreate instead of playing the quest. The marker service records seen contacts in
 * the shared QuestNpcMarkerProgress. No engine is used, so this class sits outside the Engine
 * collection.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Quest;
using SaveData.DataStorage;
using Xunit;

namespace Program.Tests.Game
{
    // An NPC lists the quests it can continue, turn in or offer, and shows a marker until each contact is seen.
    public class QuestNpcTests
    {
        private const int Giver = 10, Trader = 20, Elder = 30, Pelt = 501;
        private readonly QuestProgressService _service = new QuestProgressService(new QuestProgress(), new BagProgress());
        private readonly QuestNpcMarkerProgress _seen = new QuestNpcMarkerProgress();

        /// <summary>
        /// Every quest starts at Giver and has three steps: collect 3 pelts with no NPC, find
        /// Elder, then hand 1 pelt to Trader.
        /// </summary>
        private static QuestSetting Quest(int id, int minLevel = 0, bool repeat = false)
        {
            var quest = new QuestSetting { QuestId = id, QuestNpcId = Giver, MinLevelForStartQuest = minLevel, RepeatQuest = repeat };
            quest.Condition.Add(new QuestCondition { conditionType = ConditionType.Collect, ItemId = Pelt, ItemCount = 3 });
            quest.Condition.Add(new QuestCondition { conditionType = ConditionType.Find, NcpId = Elder });
            quest.Condition.Add(new QuestCondition { conditionType = ConditionType.Collect, ItemId = Pelt, ItemCount = 1, NcpId = Trader });
            return quest;
        }

        /// <summary>
        /// GetOrCreate gives the quest a progress entry, which lists it as in progress, and then
        /// jumps it straight to the given step.
        /// </summary>
        private QuestProgressData Progress(int questId, int step = 0)
        {
            var progress = _service.GetOrCreate(questId);
            progress.CurrentCondition = step;
            return progress;
        }

        private static int[] Ids(List<QuestSetting> quests) => quests.Select(q => q.QuestId).ToArray();

        /// <summary>
        /// Each call builds a fresh marker service, but all of them share _service and _seen.
        /// </summary>
        private QuestNpcMarkerService Markers(params QuestSetting[] quests) =>
            new QuestNpcMarkerService(new QuestNpcContactResolver(new QuestCatalog(quests), _service), _seen);

        [Fact]
        public void The_quest_giver_lists_quests_in_progress_before_new_offers()
        {
            var catalog = new QuestCatalog(new[] { Quest(1), Quest(2), Quest(3, minLevel: 20) });
            Progress(2);

            // Quest 2 has progress, so it comes before the fresh offer 1. Quest 3 needs level 20
            // and is absent at level 10.
            Assert.Equal(new[] { 2, 1 }, Ids(catalog.GetNpcQuests(Giver, _service, 10)));
            Assert.Equal(new[] { 2, 1, 3 }, Ids(catalog.GetNpcQuests(Giver, _service, 20)));
            // At step 0, no quest routes to Trader.
            Assert.Empty(catalog.GetNpcQuests(Trader, _service, 20));
        }

        [Fact]
        public void Later_steps_and_turn_ins_route_the_quest_to_their_own_npc()
        {
            var catalog = new QuestCatalog(new[] { Quest(1), Quest(2), Quest(3), Quest(4) });
            // Step 1 is the Find step at Elder, and step 2 is the hand-in at Trader.
            Progress(1, step: 1);
            Progress(2, step: 2);
            var rewarded = Progress(3, step: 2);
            rewarded.IsRewarded = true;
            rewarded.RewardNpcId = Trader;
            // Quest 4 is at step 2 with a pending step reward index of 2, and it is listed at both
            // Elder and Trader.
            Progress(4, step: 2).PendingStepRewardConditionIndex = 2;

            Assert.Equal(new[] { 1, 4 }, Ids(catalog.GetNpcQuests(Elder, _service, 1)));
            // Quest 3 shows at Trader because its reward NPC is set to Trader.
            Assert.Equal(new[] { 2, 3, 4 }, Ids(catalog.GetNpcQuests(Trader, _service, 1)));
            // Every quest here has moved past step 0, so the giver lists none of them.
            Assert.Empty(catalog.GetNpcQuests(Giver, _service, 1));
        }

        [Fact]
        public void Finished_quests_come_back_only_when_repeatable()
        {
            var catalog = new QuestCatalog(new[] { Quest(1), Quest(2, repeat: true) });
            Progress(1).IsComplete = true;
            Progress(2).IsComplete = true;

            // Quest 1 is complete and not repeatable, so only the repeatable quest 2 is offered
            // again.
            Assert.Equal(new[] { 2 }, Ids(catalog.GetNpcQuests(Giver, _service, 1)));
        }

        [Fact]
        public void A_new_offer_shows_a_marker_until_the_player_has_seen_it()
        {
            var markers = Markers(Quest(1));

            Assert.True(markers.ShouldShowQuestMarker(Giver, 1));
            // The first call records the contact and returns true; the repeat call records nothing
            // new and returns false.
            Assert.True(markers.MarkContactsAsSeen(Giver, 1));
            Assert.False(markers.ShouldShowQuestMarker(Giver, 1));
            Assert.False(markers.MarkContactsAsSeen(Giver, 1));
            // NPC id 0 shows no marker.
            Assert.False(markers.ShouldShowQuestMarker(0, 1));
        }

        [Fact]
        public void Each_new_step_marks_its_npc_again_and_turn_ins_stay_marked()
        {
            var markers = Markers(Quest(1));
            markers.MarkContactsAsSeen(Giver, 1);

            var progress = Progress(1, step: 1);
            Assert.True(markers.ShouldShowQuestMarker(Elder, 1));
            markers.MarkContactsAsSeen(Elder, 1);

            progress.CurrentCondition = 2;
            // The Trader step needs 1 pelt. With CurrentItemCount at 0 there is no marker, and
            // reaching 1 brings it on.
            Assert.False(markers.ShouldShowQuestMarker(Trader, 1));
            progress.CurrentItemCount = 1;
            Assert.True(markers.ShouldShowQuestMarker(Trader, 1));

            progress.IsRewarded = true;
            // Once the quest is rewarded, marking the giver reports nothing new and the giver's
            // marker stays on.
            Assert.False(markers.MarkContactsAsSeen(Giver, 1));
            Assert.True(markers.ShouldShowQuestMarker(Giver, 1));
        }
    }
}
