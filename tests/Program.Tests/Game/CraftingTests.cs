/*
 * Runs crafting end to end on a host that acts as both server and client in one process. The test
 * builds a VContainer scope holding the item catalog and the network, loads a hero bag into
 * ServerBagSnapshotService, and then drives CraftingManager.TryCraftAsync by pumping EngineLoop
 * until the task settles. Other tests call the server's TryApplyCraft directly with an explicit
 * success flag, which checks consumption and bag-space rules without any roll. Every result is
 * read back from the hero's BagProgress, the bag the server edits through the loaded player state.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game.Bag;
using Game.Craft;
using Game.Slot.Enum;
using Menu;
using PurrNet;
using SaveData.DataStorage;
using Server;
using UnityEngine;
using VContainer;
using Xunit;
using CraftResult = Game.Craft.CraftingManager.CraftResult;

namespace Program.Tests.Game
{
    // A craft request goes to the server, which rolls the recipe's chance and consumes and produces in the hero's bag.
    [Collection("Engine")]
    public class CraftingTests : System.IDisposable
    {
        /// <summary>
        /// Item ids local to this catalog. Recipe is the Weapon_60 recipe item that FineSword needs
        /// alongside its ore.
        /// </summary>
        private const int Ore = 601, Recipe = 602, IronSword = 603, FineSword = 604, Junk = 605;
        private readonly ServerBagSnapshotService _server;
        private readonly CraftingManager _crafting;
        private readonly ItemData _items;
        /// <summary>
        /// The bag the server edits. It reaches the server through ServerPlayerState and is
        /// separate from the BagProgress registered in the container.
        /// </summary>
        private readonly BagProgress _heroBag = new BagProgress();
        private readonly IObjectResolver _container;

        public CraftingTests()
        {
            // Each test starts from a reset EngineLoop, before any GameObject is created.
            EngineLoop.Reset();
            _items = GameTestItems.Catalog(
                new Item { item_ID = Ore },
                new Item { item_ID = Recipe, recipeType = RecipeType.Weapon_60 },
                Craftable(IronSword, new RequiredItem { itemID = Ore, amount = 3 }),
                Craftable(FineSword, new RequiredItem { itemID = Recipe, amount = 1 }, new RequiredItem { itemID = Ore, amount = 2 }),
                new Item { item_ID = Junk, equipment_Type = EquipmentType.Ring });

            // Starting both server and client lets the craft request take the real network path.
            // Waiting for isClient makes sure network.localPlayer exists before the player state
            // below uses it.
            var network = new GameObject("Network").AddComponent<NetworkManager>();
            network.StartServer();
            network.StartClient();
            Assert.True(EngineLoop.RunUntil(() => network.isClient, 60));

            var builder = new ContainerBuilder();
            builder.RegisterInstance(_items);
            builder.RegisterInstance(network);
            builder.RegisterInstance(new BagProgress());
            builder.Register<ServerBagSnapshotService>(Lifetime.Singleton).AsSelf();
            // CraftingManager is registered under its interfaces as well as its own type, so the
            // container can resolve it either way.
            builder.Register<CraftingManager>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            _container = builder.Build();
            _server = _container.Resolve<ServerBagSnapshotService>();
            _crafting = _container.Resolve<CraftingManager>();

            _heroBag.InitializeDefault();
            // The five ore go in before the state loads, so every test starts with 5 ore in an
            // otherwise default bag.
            Give(Ore, 5);
            // Only the hero's bag and the class matter to these tests; the other progress objects
            // are fresh, empty instances.
            var state = new ServerPlayerState(network.localPlayer, 1, 7, null, _heroBag, new SlotProgress(), new QuestProgress(),
                new BuffProgress(), new ActionBarProgress(), null);
            // The hero loads as a Mage; if this load fails, no craft can be applied at all.
            Assert.True(_server.LoadFromState(state, ClassType.Mage));
        }

        // The scope's end disposes both services, which clears their static Current handles.
        public void Dispose() => _container.Dispose();

        private static Item Craftable(int id, params RequiredItem[] required) => new Item
        {
            item_ID = id, canBeCrafted = true, countCrafted = 1, equipment_Type = EquipmentType.Right_Hand,
            requiredItems = new List<RequiredItem>(required)
        };

        private void Give(int itemId, int amount) => BagInventoryHelper.TryAddItem(_heroBag, itemId, amount, EquipmentType.Null, BottleType.Null);

        /// <summary>
        /// Sums over every slot, because one item id can occupy more than one slot.
        /// </summary>
        private long Count(int itemId)
        {
            long total = 0;
            foreach (var slot in _heroBag.bagItem)
                if (slot.item_id == itemId) total += slot.item_amount;
            return total;
        }

        private CraftResult Craft(int itemId)
        {
            var task = _crafting.TryCraftAsync(itemId);
            // The request only completes while EngineLoop runs, so the loop is pumped until the
            // task leaves Pending, within a bound of 60. GetResult then returns the finished
            // result, or rethrows if the task faulted.
            Assert.True(EngineLoop.RunUntil(() => task.Status != UniTaskStatus.Pending, 60));
            return task.GetAwaiter().GetResult();
        }

        [Fact]
        public void A_craft_spends_the_ore_and_puts_the_sword_in_the_bag()
        {
            var result = Craft(IronSword);

            Assert.Equal((true, true), (result.Accepted, result.Success));
            // IronSword takes 3 ore and no recipe, so 5 − 3 leaves 2 ore and one sword is added.
            Assert.Equal((2L, 1L), (Count(Ore), Count(IronSword)));
        }

        [Fact]
        public void A_failed_roll_still_spends_the_materials_and_makes_nothing()
        {
            Give(Recipe, 1);
            int seed = 0;
            // Tries seeds upward until the first Random.value after seeding exceeds 0.6. It then
            // reseeds with that seed, so the craft's roll draws that same value and fails the 60
            // tier chance.
            do Random.InitState(++seed); while (Random.value <= 0.6f);
            Random.InitState(seed);

            var result = Craft(FineSword);

            Assert.Equal((true, false), (result.Accepted, result.Success));
            // A failed craft still spends everything: 5 − 2 = 3 ore, the single recipe is gone,
            // and no FineSword appears.
            Assert.Equal((3L, 0L, 0L), (Count(Ore), Count(Recipe), Count(FineSword)));
        }

        [Fact]
        public void Unknown_or_uncraftable_targets_are_rejected()
        {
            Assert.False(Craft(0).Accepted);
            Assert.False(Craft(999).Accepted);
            // Ids 0 and 999 are not in the catalog, and Ore is in it but not craftable. None of
            // these rejections spends any ore.
            Assert.False(Craft(Ore).Accepted);
            Assert.Equal(5L, Count(Ore));
        }

        [Fact]
        public void The_recipe_tier_sets_the_success_chance()
        {
            Assert.Equal(0.6f, CraftingRecipeHelper.GetSuccessChance(RecipeType.Armor_60));
            Assert.Equal(0.8f, CraftingRecipeHelper.GetSuccessChance(RecipeType.Decoration_80));
            Assert.Equal(0.9f, CraftingRecipeHelper.GetSuccessChance(RecipeType.Weapon_90));
            Assert.Equal(1f, CraftingRecipeHelper.GetSuccessChance(RecipeType.Weapon_100));
            // None maps to 1, the same chance as the 100 tier.
            Assert.Equal(1f, CraftingRecipeHelper.GetSuccessChance(RecipeType.None));
        }

        [Fact]
        public void Missing_materials_reject_the_craft_and_touch_nothing()
        {
            var player = NetworkManager.main.localPlayer;
            // Each requirement line alone needs only 3 of the 5 ore held. The craft is still
            // rejected because lines for the same item are added up: 3 + 3 = 6 > 5.
            var doubleOre = Craftable(700, new RequiredItem { itemID = Ore, amount = 3 }, new RequiredItem { itemID = Ore, amount = 3 });

            // The third argument is the outcome of the roll; neither call consumes anything.
            Assert.False(_server.TryApplyCraft(player, doubleOre, true));
            // FineSword needs the Recipe item, which this bag lacks, so even a failed roll is
            // refused.
            Assert.False(_server.TryApplyCraft(player, _items.Get_Item(FineSword), false));
            Assert.Equal(5L, Count(Ore));
        }

        [Fact]
        public void A_full_bag_blocks_only_a_successful_craft()
        {
            var player = NetworkManager.main.localPlayer;
            // Adds one Junk ring at a time until TryAddItem refuses, which leaves the bag with no
            // free room.
            while (BagInventoryHelper.TryAddItem(_heroBag, Junk, 1, EquipmentType.Ring, BottleType.Null)) { }
            var sword = _items.Get_Item(IronSword);

            // A successful craft needs a place for the sword, so it is refused and all 5 ore stay.
            Assert.False(_server.TryApplyCraft(player, sword, true));
            Assert.Equal(5L, Count(Ore));
            // A failed craft places nothing, so it goes ahead in a full bag and still spends 3
            // ore.
            Assert.True(_server.TryApplyCraft(player, sword, false));
            Assert.Equal((2L, 0L), (Count(Ore), Count(IronSword)));
        }
    }
}
