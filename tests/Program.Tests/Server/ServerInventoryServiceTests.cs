/*
 * Drives ServerInventoryService.Current against the bag a ServerWorld holds for Ann, checking
 * money and item counts after every shop call. Money and Count read back through
 * BagInventoryHelper and the world's bag lookup. Each assertion therefore sees the server-held
 * bag, not the Item objects passed in.
 */
using Game.Bag;
using Game.Slot.Enum;
using Menu;
using PurrNet;
using Server;
using Xunit;

namespace Program.Tests.Server
{
    // At an NPC shop the server takes money for what a player buys and pays for what he sells, in his server-held bag.
    [Collection("Engine")]
    public class ServerInventoryServiceTests
    {
        private const long StartMoney = 1_000_000;
        private static readonly PlayerID Ann = new PlayerID(10);
        private readonly ServerWorld _world;
        private readonly ServerInventoryService _inventory;
        private readonly ServerPlayerState _state;
        private readonly Item _potion = new Item { item_ID = 3001, price = 10 };
        private readonly Item _sword = new Item { item_ID = 101, price = 1000, equipment_Type = EquipmentType.Right_Hand };

        public ServerInventoryServiceTests()
        {
            _world = new ServerWorld();
            _inventory = ServerInventoryService.Current;
            _state = _world.Load(Ann, 1);
        }

        private long Money => BagInventoryHelper.GetCurrencyAmount(_state.Bag);

        /// <summary>
        /// A count of -1 marks a failed lookup, which no assertion here expects, even for an item
        /// the bag lacks.
        /// </summary>
        private int Count(Item item) => _world.Bags.TryGetItemCount(Ann, item.item_ID, out var count) ? count : -1;

        [Fact]
        public void Buying_takes_the_price_and_selling_pays_the_share_of_it()
        {
            Assert.True(_inventory.TryBuy(Ann, _potion, 3));
            // Three potions at 10 each cost 30.
            Assert.Equal((3, StartMoney - 30), (Count(_potion), Money));

            // Selling two at a share of 0.5 pays 2 × 10 × 0.5 = 10, which leaves one potion and 20
            // spent in all.
            Assert.True(_inventory.TrySell(Ann, _potion, 2, 0.5f, out int earned));
            Assert.Equal((10, 1, StartMoney - 20), (earned, Count(_potion), Money));
        }

        [Fact]
        public void A_chaotic_player_or_one_without_a_loaded_hero_is_turned_away_from_the_shop()
        {
            // Any karma above zero blocks the shop for buying and selling alike, and the bag stays
            // unchanged.
            _state.Status.karma = 1;
            Assert.True(_inventory.IsNpcShopBlockedByKarma(Ann));
            Assert.False(_inventory.TryBuy(Ann, _potion, 1));
            Assert.False(_inventory.TrySell(Ann, _potion, 1, 1f, out _));
            Assert.Equal((0, StartMoney), (Count(_potion), Money));

            // A player with no loaded hero cannot buy, and is reported as not blocked by karma.
            Assert.False(_inventory.TryBuy(new PlayerID(99), _potion, 1));
            Assert.False(_inventory.IsNpcShopBlockedByKarma(new PlayerID(99)));
        }

        [Fact]
        public void A_buy_needs_the_money_and_a_free_slot_and_leaves_the_bag_as_it_was_otherwise()
        {
            // A price one above the starting money is refused, as are a zero quantity and a null
            // item, and the money is left untouched.
            Assert.False(_inventory.TryBuy(Ann, new Item { item_ID = 3002, price = 1_000_001 }, 1));
            Assert.False(_inventory.TryBuy(Ann, _potion, 0));
            Assert.False(_inventory.TryBuy(Ann, null, 1));
            Assert.Equal(StartMoney, Money);

            // Money holds one of the mage's 24 slots, swords fill the rest one each.
            Assert.True(_inventory.TryGrantItem(Ann, _sword, 23));
            // With every slot taken there is no room, even for a potion the bag does not hold yet.
            Assert.False(_inventory.TryBuy(Ann, _potion, 1));
            Assert.False(_inventory.TryBuy(Ann, _sword, 1));
            Assert.Equal((0, StartMoney), (Count(_potion), Money));
        }

        [Fact]
        public void A_sale_needs_the_items_and_pays_the_truncated_price()
        {
            var cheap = new Item { item_ID = 3003, price = 3 };
            Assert.True(_inventory.TryGrantItem(Ann, cheap, 4));

            // Selling more than is held, or at a negative share, is refused and changes nothing.
            Assert.False(_inventory.TrySell(Ann, cheap, 5, 1f, out _));
            Assert.False(_inventory.TrySell(Ann, cheap, 1, -1f, out _));
            Assert.Equal((4, StartMoney), (Count(cheap), Money));

            // One item at price 3 and share 0.5 is worth 1.5, which is paid as 1 by truncation.
            Assert.True(_inventory.TrySell(Ann, cheap, 1, 0.5f, out int earned));
            Assert.Equal((1, StartMoney + 1), (earned, Money));
            // Selling for nothing still gives the items away.
            Assert.True(_inventory.TrySell(Ann, cheap, 2, 0f, out earned));
            // Earned is 0, while the count falls from 3 to 1.
            Assert.Equal((0, 1, StartMoney + 1), (earned, Count(cheap), Money));
        }
    }
}
