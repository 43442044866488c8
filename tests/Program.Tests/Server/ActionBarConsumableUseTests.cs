/*
 * Tests the server path of a bottle used from the action bar, against a dedicated server with one
 * connected client and a hero put together as the prefab has it. The constructor grants three of
 * each bottle into the hero's server bag, and every test starts from that state. Each use goes
 * through a request on HeroIdentity. The test then reads the result from a copy of the server bag
 * and from the refusal reasons the player's state records as suspicious events. Every use first
 * runs a few frames, because the server drops uses that come too close together.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Script.Environment;
using Game.EventSystem;
using Game.Locations;
using Game.Skill;
using Game.Skill.Enum;
using Game.Slot.Enum;
using Game.StatusEffects;
using Menu;
using Program.Tests.Game;
using PurrNet;
using SaveData.DataStorage;
using Server;
using UnityEngine;
using VContainer;
using Xunit;
using PlayerSkill = Player.Controller.PlayerSkill.PlayerSkill;

namespace Program.Tests.Server
{
    // A bottle used from the action bar: the server checks it against the hero's bag and state, uses it up and applies what it does.
    [Collection("Engine")]
    public class ActionBarConsumableUseTests
    {
        /// <summary>
        /// HpBottle and Escape are also the skillID of the two ActiveSkillSupport entries given in
        /// SpawnHero. Antidote gets no such entry, and Sword is no bottle at all.
        /// </summary>
        private const int HpBottle = 3001, Antidote = 3030, Escape = 5001, Sword = 101;
        private readonly ServerWorld _world;
        private readonly PlayerID _player;
        private readonly HeroIdentity _hero;
        private readonly ServerPlayerState _state;
        /// <summary>
        /// Pre-incremented on every request, so each use carries a new number starting at 1.
        /// </summary>
        private uint _request;

        public ActionBarConsumableUseTests()
        {
            _world = new ServerWorld();
            // A dedicated server with the owner's client connected to it: the escape cast only
            // completes for a connected player.
            var client = new GameObject("Client").AddComponent<NetworkManager>();
            client.StartClient();
            // Waits, bounded by 60 in RunUntil, until the client shows up as the server's only
            // player. Its PlayerID then owns the hero.
            Assert.True(EngineLoop.RunUntil(() => _world.Network.players.Count == 1, 60));
            _player = _world.Network.players[0];
            // Kept in a local because SpawnHero and the grants below must use the same ItemData.
            var items = GameTestItems.Catalog(
                new Item { item_ID = HpBottle, bottle_Type = BottleType.SmallHp },
                new Item { item_ID = Antidote, bottle_Type = BottleType.Antidote },
                new Item { item_ID = Escape, bottle_Type = BottleType.ScrollOfEscape },
                new Item { item_ID = Sword, equipment_Type = EquipmentType.Right_Hand });
            _hero = SpawnHero(items,
                new ActiveSkillSupport { skillID = HpBottle, supportActionType = SupportActionType.InstantHeal, isNeedLearn = false },
                new ActiveSkillSupport { skillID = Escape, supportActionType = SupportActionType.Utility, isNeedLearn = false, castTime = 1f });
            Assert.True(_world.States.TryGet(_player, out _state));
            var inventory = _world.Container.Resolve<ServerInventoryService>();
            foreach (var id in new[] { HpBottle, Antidote, Escape })
                Assert.True(inventory.TryGrantItem(_player, items.Get_Item(id), 3));
        }

        // The hero as the prefab carries it (status with its effect controller, skills, bag manager,
        // effect network), loaded and spawned as ServerWorld.Spawn does.
        private HeroIdentity SpawnHero(ItemData items, params ActiveSkillSupport[] bottleSkills)
        {
            // Loads save slot 1 for the player; its status progress seeds the PlayerStatus below.
            var state = _world.Load(_player, 1);
            var go = new GameObject("Ann");
            // The object stays inactive while its components are added and wired to each other.
            go.SetActive(false);
            var status = go.AddComponent<PlayerStatus>();
            status.PlayerStatusProgress = state.Status;
            // The computed stats start at the loaded current HP and MP.
            status.statusCal = new SumAttribute { hp = state.Status.currentHp, mp = state.Status.currentMp };
            status.E = new GameEventSystem();
            // Fills the private controller field by reflection with the StatusEffectController
            // found on the object. PlayerStatus.StatusEffectController, used by the antidote and
            // buff tests, then points at it.
            typeof(PlayerStatus).GetField("_statusEffectController", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(status, go.GetComponent<StatusEffectController>());
            go.AddComponent<PlayerSkill>().activeSkillSupport.AddRange(bottleSkills);
            go.AddComponent<global::Game.GameManager>().ItemsData = items;
            var hero = go.AddComponent<HeroIdentity>();
            go.AddComponent<HeroSkillEffectNetwork>();
            // Ownership is given before spawning, and the save context ties the hero to save slot
            // 1 under ServerWorld.Account.
            hero.GiveOwnership(_player);
            hero.SetServerSaveContext(1, "token-1", ServerWorld.Account);
            hero.Spawn(null);
            return hero;
        }

        private bool Use(int itemId)
        {
            // Uses closer than 0.1 s apart are dropped unanswered.
            EngineLoop.RunFrames(7);
            // Returns whether the server accepted the use.
            return _hero.RequestActionBarConsumableUse(itemId, ++_request);
        }

        private long InBag(int itemId)
        {
            // The sum adds up every slot that holds the item, so a stack split over several slots
            // counts as one total.
            Assert.True(_world.Bags.TryCloneInventory(_player, out var bag));
            return bag.bagItem.Where(s => s != null && s.item_id == itemId).Sum(s => s.item_amount);
        }

        /// <summary>
        /// Keeps only the refusals of the action bar use operation. When there is no flush, this
        /// reads as an empty list.
        /// </summary>
        private IEnumerable<string> Refusals =>
            _state.BuildStatisticsFlush()?.SuspiciousEvents.Where(e => e.Operation == "action_bar.use").Select(e => e.Reason)
            ?? Enumerable.Empty<string>();

        [Fact]
        public void A_bottle_in_the_bag_is_used_up_on_the_server()
        {
            // One accepted use takes one bottle, 3 to 2, and records no refusal.
            Assert.True(Use(HpBottle));
            Assert.Equal(2, InBag(HpBottle));
            Assert.Empty(Refusals);
        }

        [Fact]
        public void A_bottle_placed_on_the_action_bar_is_used_from_its_slot_of_the_current_layout()
        {
            // The default layout at revision 1, with the HP bottle put into page 0, slot 2.
            var bar = new ActionBarProgress();
            bar.InitializeDefault();
            bar.revision = 1;
            bar.pages[0].slots[2].entryType = ActionBarEntryType.Consumable;
            bar.pages[0].slots[2].entryId = HpBottle;
            Assert.True(_hero.TryRequestActionBarSave(bar));
            // The revision is read back from the server instead of assumed, since the server
            // stores a saved layout under a new revision.
            uint revision = _state.ActionBar.revision;

            EngineLoop.RunFrames(7);
            // A use names the page, the slot and the layout revision it was made against.
            Assert.True(_hero.RequestActionBarUse(0, 2, revision, ++_request));
            Assert.Equal(2, InBag(HpBottle));

            // A use against an older layout, or of an empty slot, is refused.
            EngineLoop.RunFrames(7);
            // A revision one below the server's counts as an older layout.
            Assert.False(_hero.RequestActionBarUse(0, 2, revision - 1, ++_request));
            EngineLoop.RunFrames(7);
            // Slot 3 stays empty in the default layout.
            Assert.False(_hero.RequestActionBarUse(0, 3, revision, ++_request));
            Assert.Equal(2, InBag(HpBottle));
        }

        [Fact]
        public void A_bottle_not_in_the_bag_or_not_a_bottle_is_refused_and_nothing_is_used()
        {
            // The sword is in the bag, so its refusal comes from its not being a bottle. Item 3002
            // is in neither the catalog nor the bag.
            Assert.True(_world.Container.Resolve<ServerInventoryService>().TryGrantItem(_player, ItemData.instance.Get_Item(Sword), 1));
            Assert.False(Use(3002));
            Assert.False(Use(Sword));
            // The refused use leaves the sword's count unchanged at 1.
            Assert.Equal(1, InBag(Sword));
            Assert.Contains("consumable_not_in_inventory", Refusals);

            // A bottle with no matching skill on the hero cannot be validated.
            _hero.GetComponent<PlayerSkill>().activeSkillSupport.Clear();
            Assert.False(Use(HpBottle));
            Assert.Contains("skill_not_found", Refusals);
            Assert.Equal(3, InBag(HpBottle));
        }

        [Fact]
        public void An_antidote_cures_the_poison_and_cannot_be_used_again_within_its_cooldown()
        {
            var effects = _hero.PlayerStatus.StatusEffectController;
            // A 60 s damage-over-time effect with ticks every 1 s, which the antidote must remove.
            Assert.True(effects.TryApplyEffect(new StatusEffectData
            {
                effectId = "skill_92001", effectType = StatusEffectType.DamageOverTime, duration = 60f, tickInterval = 1f
            }));

            Assert.True(Use(Antidote));
            Assert.False(effects.HasEffect("skill_92001"));
            Assert.Equal(2, InBag(Antidote));

            // The second use comes only 7 frames later, still inside the cooldown, and the bag
            // stays at 2.
            Assert.False(Use(Antidote));
            Assert.Contains("cleanse_cooldown bottleType=Antidote", Refusals);
            Assert.Equal(2, InBag(Antidote));

            // 600 frames, about 10 s, run out the cooldown, so a third use succeeds and leaves 1.
            EngineLoop.RunFrames(60 * 10);
            Assert.True(Use(Antidote));
            Assert.Equal(1, InBag(Antidote));
        }

        [Fact]
        public void A_buff_of_a_fractional_value_leaves_the_stat_as_it_was_when_it_ends()
        {
            // The stat blocks the prefab's PlayerStatus carries.
            var status = _hero.PlayerStatus;
            // New stat blocks so that the buff acts on known values; before records the starting
            // atk bonus.
            status.status = new Attribute { lv = 1, atk = 10 };
            status.statusAdd = new SubAttribute();
            status.statusEquip = new SumEquip();
            status.statusGrowth = new StatusGrowth();
            status.spAttribute = new SpAttribute();
            int before = status.statusAdd.atk;
            Assert.True(status.StatusEffectController.TryApplyEffect(new StatusEffectData
            {
                effectId = "skill_92002", effectType = StatusEffectType.Buff, addAttribute = AddAttribute.atk, magnitude = 2.5f, duration = 60f
            }));
            // A magnitude of 2.5 adds 2 to the integer atk. Removal takes away the same 2, so a
            // start of 0 goes to 2 and back to 0 with no leftover.
            Assert.Equal(before + 2, status.statusAdd.atk);

            Assert.True(status.StatusEffectController.RemoveEffect("skill_92002"));
            Assert.Equal(before, status.statusAdd.atk);
        }

        [Fact]
        public void An_escape_scroll_starts_a_cast_that_moves_the_hero_to_the_village_and_a_second_one_is_refused_meanwhile()
        {
            // The village target at (50, 0, 50), put into the environment's private teleport list
            // by reflection under TalkingIslandVillage.
            var village = new GameObject("Village").transform;
            village.position = new Vector3(50, 0, 50);
            var environment = new GameObject("Environment").AddComponent<EnviromentManager>();
            typeof(EnviromentManager).GetField("teleportPosition", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(environment, new List<EnviromentManager.TeleportData>
                {
                    new EnviromentManager.TeleportData { Type = TeleportType.TalkingIslandVillage, Position = village }
                });

            // The scroll is used up when the cast starts, 3 to 2. A second scroll during the 1 s
            // cast is refused and not taken.
            Assert.True(Use(Escape));
            Assert.Equal(2, InBag(Escape));
            Assert.False(Use(Escape));
            Assert.Contains("escape_cast_active", Refusals);
            Assert.Equal(2, InBag(Escape));

            // 60 frames cover the 1 s cast. Both the hero's transform and the saved position end
            // at the village, and a new scroll is then accepted.
            EngineLoop.RunFrames(60);
            Assert.Equal(new Vector3(50, 0, 50), _hero.transform.position);
            Assert.Equal(new Vector3(50, 0, 50), _state.Status.CurrentPosition);
            Assert.True(Use(Escape));
        }
    }
}
