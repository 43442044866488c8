/*
 * Runs player-store trades end to end on a server world whose store is wrapped by
 * TradeWritingRepository, so each test can count trade writes, wait for them and make them fail.
 * The owner opens a store through RequestOpenStore, and the visitor trades against it through
 * RequestTrade or RequestTradeBatch under a given revision. Settle then drives engine frames until
 * the asynchronous write has finished and its outcome is applied. Refusals arrive through the
 * static OnCommandRejected event, and the tests compare money and item counts in both server bags
 * and in the stored hero state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Game.Bag;
using Game.Slot.Enum;
using Menu;
using Program.Tests.Authentication;
using Program.Tests.Game;
using Program.Tests.Persistence;
using PurrNet;
using SaveData.DataStorage;
using Server;
using Server.Persistence;
using Server.Trade;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Xunit;

namespace Program.Tests.Server
{
    // The MariaDB store, counting the trades it writes and failing them on demand.
    internal sealed class TradeWritingRepository : IServerPlayerRepository
    {
        /// <summary>
        /// Every call other than the trade save is passed straight to Inner, so Inner must be set
        /// before any call.
        /// </summary>
        public IServerPlayerRepository Inner;
        public bool FailTrades;
        /// <summary>
        /// Trades counts trade saves that reached Inner, while Writing counts the saves still in
        /// flight and is what Settle waits on.
        /// </summary>
        public int Trades, Writing;

        public async UniTask<bool> SavePlayerTradeAsync(ServerPlayerTradeSaveData trade)
        {
            // A forced failure returns before either counter moves, which is why a refused trade
            // leaves Trades at zero.
            if (FailTrades)
                return false;
            Trades++;
            Writing++;
            try
            {
                return await Inner.SavePlayerTradeAsync(trade);
            }
            finally
            {
                // Decrementing in finally keeps Writing from staying above zero when the inner
                // save throws; otherwise Settle would wait until its time limit.
                Writing--;
            }
        }

        public UniTask<bool> InitializeAsync() => Inner.InitializeAsync();
        public UniTask<ServerAccountData> LoadRosterAsync(long accountId) => Inner.LoadRosterAsync(accountId);
        public UniTask<ServerAccountData> CreateHeroAsync(long accountId, string heroName, ClassType classType) => Inner.CreateHeroAsync(accountId, heroName, classType);
        public UniTask<ServerAccountData> SelectHeroAsync(long accountId, int heroId) => Inner.SelectHeroAsync(accountId, heroId);
        public UniTask<ServerAccountData> DeleteHeroAsync(long accountId, int heroId) => Inner.DeleteHeroAsync(accountId, heroId);
        public UniTask<bool> SaveAccountAsync(ServerAccountData account) => Inner.SaveAccountAsync(account);
        public UniTask<bool> SavePremiumSubscriptionExpiryAsync(long accountId, long expiresAt) => Inner.SavePremiumSubscriptionExpiryAsync(accountId, expiresAt);
        public UniTask<ServerHeroStateData> LoadHeroStateAsync(long accountId, int heroId) => Inner.LoadHeroStateAsync(accountId, heroId);
        public UniTask<ServerPlayerStatisticsData> LoadPlayerStatisticsAsync(long accountId, int heroId) => Inner.LoadPlayerStatisticsAsync(accountId, heroId);
        public UniTask<bool> SaveHeroStateAsync(ServerHeroStateData heroState) => Inner.SaveHeroStateAsync(heroState);
        public UniTask<bool> SaveHeroStatusAsync(long accountId, int heroId, PlayerStatusProgress status) => Inner.SaveHeroStatusAsync(accountId, heroId, status);
        public UniTask<bool> SaveHeroCurrencyAsync(long accountId, int heroId, BagProgress bag) => Inner.SaveHeroCurrencyAsync(accountId, heroId, bag);
        public UniTask<bool> SaveHeroMetadataAsync(long accountId, int heroId, string heroName, ClassType classType) => Inner.SaveHeroMetadataAsync(accountId, heroId, heroName, classType);
        public UniTask<bool> SavePlayerStatisticsAsync(ServerPlayerStatisticsFlushData statistics) => Inner.SavePlayerStatisticsAsync(statistics);
    }

    // A visitor trades with a player's store: items and money move between the two server bags, and are saved together.
    [Collection("Engine")]
    public class PlayerTradeExchangeTests : IDisposable
    {
        private const int Potion = 3001, Sword = 101;
        /// <summary>
        /// Both bags are expected to start with this much money, and AssertNothingMoved checks
        /// against it.
        /// </summary>
        private const long StartMoney = 1_000_000;
        private static readonly PlayerID Ann = new PlayerID(10), Bob = new PlayerID(11);
        private readonly ServerWorld _world;
        private readonly CloudServerPlayerRepository _store;
        private readonly TradeWritingRepository _repository;
        private readonly int _annId, _bobId;
        private readonly PlayerTradeService _trade;
        private readonly ServerInventoryService _inventory;
        private readonly HeroIdentity _ann, _bob;
        private readonly ItemData _items;
        private readonly List<PlayerTradeRejectReason> _rejections = new List<PlayerTradeRejectReason>();

        public PlayerTradeExchangeTests()
        {
            _ = PlayerDatabase.ConnectionString;
            _store = new CloudServerPlayerRepository();
            _repository = new TradeWritingRepository { Inner = _store };
            // PlayerTradeService is registered as a singleton entry point that also resolves as
            // itself, so the test can call it directly while the world still runs it.
            _world = new ServerWorld(hostClient: true, store: _repository, register: b =>
                b.RegisterEntryPoint<PlayerTradeService>(Lifetime.Singleton).AsSelf());
            // Both heroes are created in the real store under one account, so their saved state
            // can be loaded back after a trade.
            _annId = PlayerDatabase.CreateHero(_store, ServerWorld.Account);
            _bobId = PlayerDatabase.CreateHero(_store, ServerWorld.Account);
            _trade = _world.Container.Resolve<PlayerTradeService>();
            _inventory = _world.Container.Resolve<ServerInventoryService>();
            _items = GameTestItems.Catalog(
                new Item { item_ID = Potion, price = 10 },
                new Item { item_ID = Sword, equipment_Type = EquipmentType.Right_Hand });
            _ann = _world.Spawn(Ann, _annId, "Ann");
            _bob = _world.Spawn(Bob, _bobId, "Bob", new Vector3(2, 0, 0));
            // Only the owner gets goods (five potions and one sword), and the visitor starts with
            // money alone.
            Assert.True(_inventory.TryGrantItem(Ann, _items.Get_Item(Potion), 5));
            Assert.True(_inventory.TryGrantItem(Ann, _items.Get_Item(Sword), 1));
            // The event is static and xUnit builds a new instance for each test. Without the
            // unsubscribe in Dispose, handlers from earlier instances would keep collecting into
            // their old lists.
            PlayerTradeService.OnCommandRejected += _rejections.Add;
        }

        public void Dispose() => PlayerTradeService.OnCommandRejected -= _rejections.Add;

        private static PlayerTradeEntry Entry(int itemId, int amount, long unitPrice) =>
            new PlayerTradeEntry { ItemId = itemId, Amount = amount, UnitPrice = unitPrice };

        private void Open(PlayerTradeMode mode, params PlayerTradeEntry[] entries)
        {
            // RPCContext.As makes the call arrive as if the owner sent it, and the using scope
            // ends that before the asserts run.
            using (RPCContext.As(Ann))
                Assert.True(_trade.RequestOpenStore(mode, "Ann's", entries));
            Assert.Empty(_rejections);
            Assert.Equal(mode, _ann.TradeMode);
        }

        // Bob's trade against Ann's store as it stands; the reason the server refused it with, if it did.
        private PlayerTradeRejectReason? Buy(ushort entry, int amount, uint? revision = null)
        {
            _rejections.Clear();
            // Without an explicit revision the current one is sent, so the trade goes stale only
            // when a test asks for it. A true return only means the request was taken, not that it
            // succeeded.
            using (RPCContext.As(Bob))
                Assert.True(_trade.RequestTrade(Ann, revision ?? _ann.TradeRevision, entry, amount));
            Settle();
            // More than one rejection fails the test through Assert.Single.
            return _rejections.Count == 0 ? null : Assert.Single(_rejections);
        }

        // Frames until the trade's write to the store is done, then a few for its outcome to be applied.
        private void Settle()
        {
            // The first frame lets the trade start its write. After that the loop polls Writing,
            // capped at ten seconds so a hung write cannot stall the run.
            EngineLoop.RunFrame();
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (_repository.Writing > 0 && clock.Elapsed.TotalSeconds < 10)
            {
                EngineLoop.RunFrame();
                // Sleeping a millisecond yields to the write running outside the frame loop.
                System.Threading.Thread.Sleep(1);
            }
            EngineLoop.RunFrames(10);
        }

        private PlayerTradeRejectReason? BuyBatch(params (ushort entry, int amount)[] entries)
        {
            _rejections.Clear();
            // Each pair becomes one request entry, and the whole batch travels in one call under
            // the current revision.
            var request = entries.Select(e => new PlayerTradeRequestEntry { EntryIndex = e.entry, Amount = e.amount }).ToArray();
            using (RPCContext.As(Bob))
                Assert.True(_trade.RequestTradeBatch(Ann, _ann.TradeRevision, request));
            Settle();
            return _rejections.Count == 0 ? null : Assert.Single(_rejections);
        }

        private (long money, long potions, long swords) Bag(PlayerID player)
        {
            Assert.True(_world.Bags.TryCloneInventory(player, out var bag));
            // The count runs across all non-null slots, since one item id can occupy several
            // slots.
            long Count(int id) => bag.bagItem.Where(s => s != null && s.item_id == id).Sum(s => s.item_amount);
            return (BagInventoryHelper.GetCurrencyAmount(bag), Count(Potion), Count(Sword));
        }

        private void AssertNothingMoved()
        {
            Assert.Equal((StartMoney, 5L, 1L), Bag(Ann));
            Assert.Equal((StartMoney, 0L, 0L), Bag(Bob));
            Assert.Equal(0, _repository.Trades);
        }

        [Fact]
        public void Buying_from_a_sell_store_moves_the_items_and_the_money_between_the_bags_and_saves_both()
        {
            Open(PlayerTradeMode.Sell, Entry(Potion, 3, 50), Entry(Sword, 1, 700));

            // Two potions at a unit price of 50 cost 100, so the owner gains 100 and keeps 3 of 5
            // potions, while the visitor pays 100.
            Assert.Null(Buy(0, 2));

            Assert.Equal((StartMoney + 100, 3L, 1L), Bag(Ann));
            Assert.Equal((StartMoney - 100, 2L, 0L), Bag(Bob));
            // Reloading both heroes from the store shows the trade was written for both, not only
            // applied to the server bags.
            var stored = LocalAuthServer.Await(_store.LoadHeroStateAsync(ServerWorld.Account, _bobId)).Bag;
            Assert.Equal(2L, stored.bagItem.Where(s => s.item_id == Potion).Sum(s => s.item_amount));
            Assert.Equal(StartMoney + 100, BagInventoryHelper.GetCurrencyAmount(LocalAuthServer.Await(_store.LoadHeroStateAsync(ServerWorld.Account, _annId)).Bag));
            // The store stays open with what is left, under a new revision.
            Assert.Equal((PlayerTradeMode.Sell, 2u), (_ann.TradeMode, _ann.TradeRevision));

            // Selling out the last entry in a batch with the rest closes the store.
            Assert.Null(BuyBatch((0, 1), (1, 1)));
            // The batch adds one potion at 50 and the sword at 700, for 100 + 50 + 700 = 850 in
            // all, leaving the owner 2 potions and no sword.
            Assert.Equal((StartMoney + 850, 2L, 0L), Bag(Ann));
            Assert.Equal((StartMoney - 850, 3L, 1L), Bag(Bob));
            Assert.Equal(PlayerTradeMode.None, _ann.TradeMode);
        }

        [Fact]
        public void A_buy_store_takes_the_items_from_the_visitor_and_pays_him_from_the_owner()
        {
            // The visitor needs potions of his own to sell into a buy store.
            Assert.True(_inventory.TryGrantItem(Bob, _items.Get_Item(Potion), 4));
            Open(PlayerTradeMode.Buy, Entry(Potion, 3, 20));

            Assert.Null(Buy(0, 3));

            // Three potions at 20 move from visitor to owner and 60 goes the other way. The owner
            // ends with 5 + 3 = 8 potions and the visitor with 4 − 3 = 1.
            Assert.Equal((StartMoney - 60, 8L, 1L), Bag(Ann));
            Assert.Equal((StartMoney + 60, 1L, 0L), Bag(Bob));
        }

        [Fact]
        public void A_refused_trade_moves_nothing()
        {
            // The sword costs one more than the visitor's whole purse, so it can never be
            // afforded.
            Open(PlayerTradeMode.Sell, Entry(Potion, 3, 50), Entry(Sword, 1, StartMoney + 1));

            Assert.Equal(PlayerTradeRejectReason.InsufficientCurrency, Buy(1, 1));
            // A batch is all or nothing: the affordable potions stay with the sword.
            Assert.Equal(PlayerTradeRejectReason.InsufficientCurrency, BuyBatch((0, 1), (1, 1)));
            // Four potions exceed the three the entry offers.
            Assert.Equal(PlayerTradeRejectReason.InvalidRequest, Buy(0, 4));
            // A revision one past the current one is refused as stale.
            Assert.Equal(PlayerTradeRejectReason.StaleRevision, Buy(0, 1, revision: _ann.TradeRevision + 1));
            _repository.FailTrades = true;
            // The save fails before it is counted and the bags stay as they were, so the bag
            // changes only happen together with a successful save.
            Assert.Equal(PlayerTradeRejectReason.PersistenceFailed, Buy(0, 1));
            _repository.FailTrades = false;
            // None of the refusals above changed either bag or wrote a trade.
            AssertNothingMoved();

            // A visitor must stand within 4 units of the store.
            _bob.transform.position = new Vector3(5, 0, 0);
            // Five units away is out of range, and moving back to 2 restores the visitor for the
            // next step.
            Assert.Equal(PlayerTradeRejectReason.OutOfRange, Buy(0, 1));
            _bob.transform.position = new Vector3(2, 0, 0);

            // Any change to the owner's bag closes the store its entries were checked against.
            Assert.True(_inventory.TryConsumeItem(Ann, Potion, 4));
            // Consuming four potions leaves the owner with one, fewer than the three the entry was
            // checked against.
            Assert.Equal(PlayerTradeMode.None, _ann.TradeMode);
            // With the store closed, even the first revision finds no store.
            Assert.Equal(PlayerTradeRejectReason.StoreUnavailable, Buy(0, 1, revision: 1));
            Assert.Equal((StartMoney, 0L), (Bag(Bob).money, Bag(Bob).potions));
            Assert.Equal(0, _repository.Trades);
        }

        [Fact]
        public void A_visitor_without_the_items_a_buy_store_asks_for_is_refused()
        {
            Open(PlayerTradeMode.Buy, Entry(Potion, 3, 20));

            // The visitor holds no potions, so the buy store's entry cannot be filled.
            Assert.Equal(PlayerTradeRejectReason.InsufficientItems, Buy(0, 1));
            AssertNothingMoved();
        }
    }
}
