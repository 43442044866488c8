/*
 * Checks ServerHeroStateFactory on its own and through the player state service of a ServerWorld.
 * CreateDefault builds a complete hero for an account, a hero id and a class. EnsureDefaultVitals
 * repairs a status in place and reports whether it changed anything. Loading a stored hero runs
 * that repair, and the repaired hero is written back.
 */
using Game.Bag;
using Game.Slot.Enum;
using PurrNet;
using SaveData.DataStorage;
using Server.Persistence;
using Xunit;

namespace Program.Tests.Server
{
    // A new hero starts at level 1 with his class's vitals, a bag sized for the class and a million in money; loads repair missing vitals.
    [Collection("Engine")]
    public class ServerHeroStateFactoryTests
    {
        /// <summary>
        /// Each test gets a fresh world, so the repository starts empty.
        /// </summary>
        private readonly ServerWorld _world = new ServerWorld();

        [Fact]
        public void A_new_archer_starts_at_level_one_full_with_a_thirty_slot_bag_and_a_million()
        {
            var hero = ServerHeroStateFactory.CreateDefault(900, 7, ClassType.Archer);

            var s = hero.Status;
            Assert.Equal((900L, 7), (hero.AccountId, hero.HeroId));
            // An archer gets 110 hp and 30 mp, both full, and an experience cap of 25.
            Assert.Equal((1, 110, 110, 30, 30, 25f), (s.playerLevel, s.currentHp, s.currentHpMax, s.currentMp, s.currentMpMax, s.currentExpMax));
            Assert.Equal(30, hero.Bag.bagItem.Count);
            Assert.Equal(1_000_000L, BagInventoryHelper.GetCurrencyAmount(hero.Bag));
            // Twelve equipment slots, no quests, and three action-bar pages at revision 1.
            Assert.Equal(12, hero.Equipment.slotEquipment.Count);
            Assert.Empty(hero.Quest.QuestProgressData);
            Assert.Equal((3, 1u), (hero.ActionBar.pages.Count, hero.ActionBar.revision));
        }

        [Theory]
        [InlineData(ClassType.Mage, 80, 150, 24)]
        [InlineData(ClassType.Monk, 72, 30, 24)]
        [InlineData(ClassType.Swordman, 80, 30, 42)]
        [InlineData(ClassType.Thief, 80, 30, 30)]
        [InlineData(ClassType.None, 80, 30, 24)]
        public void Each_class_has_its_vitals_and_bag_size(ClassType classType, int hp, int mp, int bagSlots)
        {
            var hero = ServerHeroStateFactory.CreateDefault(900, 7, classType);
            Assert.Equal((hp, hp, mp, mp), (hero.Status.currentHp, hero.Status.currentHpMax, hero.Status.currentMp, hero.Status.currentMpMax));
            Assert.Equal(bagSlots, hero.Bag.bagItem.Count);
        }

        [Fact]
        public void Only_missing_vitals_are_filled_and_a_dead_hero_stays_without_hp()
        {
            // Only the mana is missing here. The max hp of 200 is kept, current hp stays 0 because
            // the hero is dead, and mana is filled to the mage's 150, current and max.
            var status = new PlayerStatusProgress { playerLevel = 4, currentHp = 0, currentHpMax = 200, currentMp = 0, currentMpMax = 0, currentExpMax = 90f, isDead = true };
            Assert.True(ServerHeroStateFactory.EnsureDefaultVitals(status, ClassType.Mage));
            Assert.Equal((4, 0, 200, 150, 150, 90f), (status.playerLevel, status.currentHp, status.currentHpMax, status.currentMp, status.currentMpMax, status.currentExpMax));

            // A second pass finds nothing to fill and returns false; a null status also returns
            // false rather than throwing.
            Assert.False(ServerHeroStateFactory.EnsureDefaultVitals(status, ClassType.Mage));
            Assert.False(ServerHeroStateFactory.EnsureDefaultVitals(null, ClassType.Mage));

            // Once the hero is alive, the same zero hp counts as missing and is filled from the
            // stored max of 200, not from the mage's class value of 80.
            status.isDead = false;
            Assert.True(ServerHeroStateFactory.EnsureDefaultVitals(status, ClassType.Mage));
            Assert.Equal(200, status.currentHp);
        }

        [Fact]
        public async System.Threading.Tasks.Task A_hero_loaded_with_lost_vitals_gets_his_class_values_saved_back_and_an_unknown_hero_loads_nothing()
        {
            var saved = ServerHeroStateFactory.CreateDefault(ServerWorld.Account, 7, ClassType.Archer);
            // Zero max hp, zero hp and level 0 stand for vitals lost in storage.
            saved.Status.currentHpMax = saved.Status.currentHp = 0;
            saved.Status.playerLevel = 0;
            _world.Repository.Put(saved);

            var state = await _world.States.LoadForPlayerAsync(new PlayerID(10), 7, ServerWorld.Account, ClassType.Archer);

            // The load restores level 1 and the archer's 110 hp, then writes the whole repaired
            // state exactly once.
            Assert.Equal((1, 110, 110), (state.Status.playerLevel, state.Status.currentHp, state.Status.currentHpMax));
            Assert.Equal(new[] { "state:7" }, _world.Repository.Writes);
            Assert.Equal(110, _world.Repository.Stored(7).Status.currentHpMax);

            // A wrong account, or hero id 0, loads nothing and leaves no runtime state for the
            // player.
            Assert.Null(_world.States.LoadForPlayer(new PlayerID(11), 7, ServerWorld.Account + 1));
            Assert.Null(_world.States.LoadForPlayer(new PlayerID(11), 0, ServerWorld.Account));
            Assert.False(_world.States.TryGet(new PlayerID(11), out _));
        }
    }
}
