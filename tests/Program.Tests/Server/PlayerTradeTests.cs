/*
 * Checks opening a player store from the owner's side. RequestOpenStore validates the entries
 * against the owner's bag and money, and refusals come back through the static OnCommandRejected
 * event. PlayerTradeRules is also tested directly: entry normalization, the total a buy store
 * reserves, and how a title is cleaned, cut and carried over the wire as base64. The owner is
 * given five potions and an account-bound ring, while the sword is defined but never granted, so
 * it stands for an item the owner lacks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Game.Slot.Enum;
using Menu;
using Program.Tests.Game;
using PurrNet;
using Server;
using Server.Trade;
using VContainer;
using VContainer.Unity;
using Xunit;

namespace Program.Tests.Server
{
    // A player opens a store over his hero's head; the server checks its entries against his bag and shows its title to all.
    [Collection("Engine")]
    public class PlayerTradeTests : IDisposable
    {
        private const int Potion = 3001, Sword = 101, Ring = 102;
        private static readonly PlayerID Ann = new PlayerID(10);
        private readonly ServerWorld _world;
        private readonly PlayerTradeService _trade;
        private readonly HeroIdentity _ann;
        private readonly List<PlayerTradeRejectReason> _rejections = new List<PlayerTradeRejectReason>();

        public PlayerTradeTests()
        {
            // The trade service is registered as a singleton entry point that also resolves as
            // itself, so the tests can call it directly.
            _world = new ServerWorld(hostClient: true, register: b => b.RegisterEntryPoint<PlayerTradeService>(Lifetime.Singleton).AsSelf());
            _trade = _world.Container.Resolve<PlayerTradeService>();
            // The ring carries AccountBound, which the tests expect to be refused as not tradable.
            var items = GameTestItems.Catalog(
                new Item { item_ID = Potion, price = 10 },
                new Item { item_ID = Sword, equipment_Type = EquipmentType.Right_Hand },
                new Item { item_ID = Ring, equipment_Type = EquipmentType.Ring, tradeRestriction = ItemTradeRestriction.AccountBound });
            _ann = _world.Spawn(Ann, 1, "Ann");
            var inventory = _world.Container.Resolve<ServerInventoryService>();
            Assert.True(inventory.TryGrantItem(Ann, items.Get_Item(Potion), 5));
            Assert.True(inventory.TryGrantItem(Ann, items.Get_Item(Ring), 1));
            // The event is static, so Dispose removes the handler to keep later test instances
            // from feeding this list.
            PlayerTradeService.OnCommandRejected += _rejections.Add;
        }

        public void Dispose() => PlayerTradeService.OnCommandRejected -= _rejections.Add;

        private static PlayerTradeEntry Entry(int itemId, int amount, long unitPrice) =>
            new PlayerTradeEntry { ItemId = itemId, Amount = amount, UnitPrice = unitPrice };

        private PlayerTradeRejectReason? Open(PlayerTradeMode mode, string title, params PlayerTradeEntry[] entries)
        {
            _rejections.Clear();
            // The request is sent as the owner; a null result means the store was accepted,
            // otherwise the single refusal is returned.
            using (RPCContext.As(Ann))
                Assert.True(_trade.RequestOpenStore(mode, title, entries));
            return _rejections.Count == 0 ? null : Assert.Single(_rejections);
        }

        /// <summary>
        /// This is the item lookup handed to TryNormalizeEntries, and it reads ItemData.instance.
        /// </summary>
        private static Item Definition(int id) => ItemData.instance.Get_Item(id);

        [Fact]
        public void An_opened_store_shows_its_title_over_the_hero_until_the_bag_changes()
        {
            // Leading and trailing spaces and the tab are dropped, so "  Potions,\tcheap " becomes
            // "Potions,cheap", and the first opening is revision 1.
            Assert.Null(Open(PlayerTradeMode.Sell, "  Potions,\tcheap ", Entry(Potion, 3, 50)));
            Assert.Equal((PlayerTradeMode.Sell, "Potions,cheap", 1u), (_ann.TradeMode, _ann.TradeTitle, _ann.TradeRevision));
            Assert.True(PlayerTradeService.IsLocalStoreOpen);

            // Reopening continues the revision, so listings of the old prices go stale.
            Assert.Null(Open(PlayerTradeMode.Sell, "Потионы", Entry(Potion, 5, 40)));
            // A title outside ASCII is kept as it stands.
            Assert.Equal(("Потионы", 2u), (_ann.TradeTitle, _ann.TradeRevision));

            // Any change of the bag closes the store, whose entries were checked against the old bag.
            Assert.True(_world.Container.Resolve<ServerInventoryService>().TryGrantCurrency(Ann, 5));
            // Once the store is closed, the title is empty and the revision reads 0.
            Assert.Equal((PlayerTradeMode.None, "", 0u), (_ann.TradeMode, _ann.TradeTitle, _ann.TradeRevision));
        }

        [Fact]
        public void A_store_must_be_covered_by_the_bag_or_the_purse()
        {
            // The entry asks for six potions, but the owner holds five.
            Assert.Equal(PlayerTradeRejectReason.InsufficientItems, Open(PlayerTradeMode.Sell, "", Entry(Potion, 6, 1)));
            Assert.Equal(PlayerTradeRejectReason.ItemNotTradable, Open(PlayerTradeMode.Sell, "", Entry(Ring, 1, 1)));
            // A buy store names items its owner holds and reserves the money for all of them.
            Assert.Equal(PlayerTradeRejectReason.InsufficientItems, Open(PlayerTradeMode.Buy, "", Entry(Sword, 1, 1)));
            // Two at 500,001 need 1,000,002, which the purse cannot cover, while two at 500,000
            // need exactly 1,000,000 and pass. The owner's money therefore lies between those two
            // totals.
            Assert.Equal(PlayerTradeRejectReason.InsufficientCurrency, Open(PlayerTradeMode.Buy, "", Entry(Potion, 2, 500_001)));
            Assert.Null(Open(PlayerTradeMode.Buy, "", Entry(Potion, 2, 500_000)));
            Assert.Equal(PlayerTradeMode.Buy, _ann.TradeMode);
        }

        [Fact]
        public void Entries_are_one_to_four_priced_tradable_items_and_only_equipment_sold_singly_may_repeat()
        {
            PlayerTradeRejectReason Reason(PlayerTradeMode mode, params PlayerTradeEntry[] entries)
            {
                PlayerTradeRules.TryNormalizeEntries(entries, mode, Definition, out _, out var reason);
                return reason;
            }

            // The same equipment item may appear twice when each entry is a single piece offered
            // for sale.
            Assert.Equal(PlayerTradeRejectReason.None, Reason(PlayerTradeMode.Sell, Entry(Sword, 1, 10), Entry(Sword, 1, 20)));
            // Equipment in twos, a repeat in a buy store, a repeated non-equipment item, mode
            // None, no entries and five entries are all malformed requests.
            Assert.Equal(PlayerTradeRejectReason.InvalidRequest, Reason(PlayerTradeMode.Sell, Entry(Sword, 2, 10)));
            Assert.Equal(PlayerTradeRejectReason.InvalidRequest, Reason(PlayerTradeMode.Buy, Entry(Sword, 1, 10), Entry(Sword, 1, 20)));
            Assert.Equal(PlayerTradeRejectReason.InvalidRequest, Reason(PlayerTradeMode.Sell, Entry(Potion, 1, 10), Entry(Potion, 2, 10)));
            Assert.Equal(PlayerTradeRejectReason.InvalidRequest, Reason(PlayerTradeMode.None, Entry(Potion, 1, 10)));
            Assert.Equal(PlayerTradeRejectReason.InvalidRequest, Reason(PlayerTradeMode.Sell));
            Assert.Equal(PlayerTradeRejectReason.InvalidRequest, Reason(PlayerTradeMode.Sell,
                Entry(Sword, 1, 1), Entry(Sword, 1, 1), Entry(Sword, 1, 1), Entry(Sword, 1, 1), Entry(Sword, 1, 1)));
            // Money itself (4001) is never an entry; prices and amounts keep within their caps.
            Assert.Equal(PlayerTradeRejectReason.InvalidRequest, Reason(PlayerTradeMode.Sell, Entry(4001, 1, 1)));
            // A unit price of zero is refused, as is anything past either cap.
            Assert.Equal(PlayerTradeRejectReason.InvalidRequest, Reason(PlayerTradeMode.Sell, Entry(Potion, 1, 0)));
            Assert.Equal(PlayerTradeRejectReason.InvalidRequest, Reason(PlayerTradeMode.Sell, Entry(Potion, 1, PlayerTradeRules.MAX_UNIT_PRICE + 1)));
            Assert.Equal(PlayerTradeRejectReason.InvalidRequest, Reason(PlayerTradeMode.Sell, Entry(Potion, PlayerTradeRules.MAX_ENTRY_AMOUNT + 1, 1)));
            // An id the lookup does not know is refused as not tradable rather than as malformed.
            Assert.Equal(PlayerTradeRejectReason.ItemNotTradable, Reason(PlayerTradeMode.Sell, Entry(999, 1, 1)));
        }

        [Fact]
        public void The_money_a_buy_store_reserves_is_all_or_nothing()
        {
            // 3 × 50 + 1 × 7 = 157.
            Assert.True(PlayerTradeRules.TryCalculateReservedCurrency(new[] { Entry(Potion, 3, 50), Entry(Sword, 1, 7) }, out long total));
            Assert.Equal(157L, total);
            // The sum overflows, so the call fails and reports a total of 0 rather than a partial
            // sum.
            Assert.False(PlayerTradeRules.TryCalculateReservedCurrency(new[] { Entry(Potion, 1, long.MaxValue), Entry(Sword, 1, 1) }, out total));
            Assert.Equal(0L, total);
            // Doubling long.MaxValue / 2 + 1 passes long.MaxValue.
            Assert.False(PlayerTradeRules.TryCalculateTotal(long.MaxValue / 2 + 1, 2, out _));
        }

        [Fact]
        public void The_title_travels_as_base64_of_strict_utf8_and_is_refused_past_128_bytes()
        {
            // Surrounding spaces and the control character are removed before encoding, and the
            // cleaned text goes out as base64 of its UTF-8 bytes.
            string wire = PlayerTradeRules.EncodeTitleForWire(" Мечи и\u0007 щиты ");
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("Мечи и щиты")), wire);
            Assert.True(PlayerTradeRules.TryDecodeTitleFromWire(wire, out var title));
            Assert.Equal("Мечи и щиты", title);
            // Titles are cut to 32 characters. Thirty-one x's plus an emoji of two UTF-16
            // characters make 33, and a cut at 32 would split the pair.
            Assert.Equal(32, PlayerTradeRules.NormalizeTitle(new string('x', 40)).Length);
            // A cut that would split an emoji leaves it out whole.
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes(new string('x', 31))), PlayerTradeRules.EncodeTitleForWire(new string('x', 31) + "\U0001F600"));

            // The limit is on decoded bytes: 128 pass and 129 fail.
            Assert.True(PlayerTradeRules.TryDecodeTitleFromWire(Convert.ToBase64String(new byte[128]), out _));
            Assert.False(PlayerTradeRules.TryDecodeTitleFromWire(Convert.ToBase64String(new byte[129]), out _));
            // 176 base64 characters decode to 132 bytes, past the limit.
            Assert.False(PlayerTradeRules.TryDecodeTitleFromWire(new string('A', 176), out _));
            Assert.False(PlayerTradeRules.TryDecodeTitleFromWire("not base64!", out _));
            // 0xC3 opens a two-byte sequence that 0x28 cannot continue, so strict decoding refuses
            // it.
            Assert.False(PlayerTradeRules.TryDecodeTitleFromWire(Convert.ToBase64String(new byte[] { 0xC3, 0x28 }), out _));
            // A null wire string is refused rather than thrown on.
            Assert.False(PlayerTradeRules.TryDecodeTitleFromWire(null, out _));
        }
    }
}
