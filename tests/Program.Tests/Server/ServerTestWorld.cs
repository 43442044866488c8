using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game.Slot.Enum;
using Newtonsoft.Json;
using PurrNet;
using SaveData.DataStorage;
using Server;
using Server.Persistence;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Xunit;

namespace Program.Tests.Server
{
    // The store behind IServerPlayerRepository: heroes kept as JSON, as a database would hand back fresh copies.
    internal sealed class MemoryPlayerRepository : IServerPlayerRepository
    {
        private readonly Dictionary<int, string> _heroes = new Dictionary<int, string>();

        /// <summary>Every write, in order: "state:7", "status:7", "currency:7".</summary>
        public readonly List<string> Writes = new List<string>();

        public bool FailWrites;

        public void Add(long accountId, int heroId, ClassType classType) =>
            Put(ServerHeroStateFactory.CreateDefault(accountId, heroId, classType));

        public void Put(ServerHeroStateData state) => _heroes[state.HeroId] = JsonConvert.SerializeObject(state);

        public ServerHeroStateData Stored(int heroId) =>
            _heroes.TryGetValue(heroId, out var json) ? JsonConvert.DeserializeObject<ServerHeroStateData>(json) : null;

        private UniTask<bool> Write(string kind, ServerHeroStateData state)
        {
            if (FailWrites)
                return UniTask.FromResult(false);
            Writes.Add(kind + ":" + state.HeroId);
            Put(state);
            return UniTask.FromResult(true);
        }

        public UniTask<ServerHeroStateData> LoadHeroStateAsync(long accountId, int heroId)
        {
            var state = Stored(heroId);
            return UniTask.FromResult(state != null && state.AccountId == accountId ? state : null);
        }

        public UniTask<bool> SaveHeroStateAsync(ServerHeroStateData heroState) => Write("state", heroState);

        public UniTask<bool> SaveHeroStatusAsync(long accountId, int heroId, PlayerStatusProgress status)
        {
            var s = Stored(heroId);
            return Write("status", new ServerHeroStateData(accountId, heroId, status, s.Bag, s.Equipment, s.Quest, s.Buff, s.ActionBar));
        }

        public UniTask<bool> SaveHeroCurrencyAsync(long accountId, int heroId, BagProgress bag)
        {
            var s = Stored(heroId);
            return Write("currency", new ServerHeroStateData(accountId, heroId, s.Status, bag, s.Equipment, s.Quest, s.Buff, s.ActionBar));
        }

        public UniTask<ServerAccountData> DeleteHeroAsync(long accountId, int heroId) =>
            UniTask.FromResult(_heroes.Remove(heroId) ? new ServerAccountData(accountId, new HeroProgress()) : null);

        public UniTask<bool> InitializeAsync() => UniTask.FromResult(true);
        public UniTask<ServerAccountData> LoadRosterAsync(long accountId) => UniTask.FromResult<ServerAccountData>(null);
        public UniTask<ServerAccountData> CreateHeroAsync(long accountId, string heroName, ClassType classType) => UniTask.FromResult<ServerAccountData>(null);
        public UniTask<ServerAccountData> SelectHeroAsync(long accountId, int heroId) => UniTask.FromResult<ServerAccountData>(null);
        public UniTask<bool> SaveAccountAsync(ServerAccountData account) => UniTask.FromResult(true);
        public UniTask<bool> SavePremiumSubscriptionExpiryAsync(long accountId, long expiresAtUnixSeconds) => UniTask.FromResult(true);
        public UniTask<ServerPlayerStatisticsData> LoadPlayerStatisticsAsync(long accountId, int heroId) => UniTask.FromResult<ServerPlayerStatisticsData>(null);
        public UniTask<bool> SavePlayerTradeAsync(ServerPlayerTradeSaveData trade) => UniTask.FromResult(false);
        public UniTask<bool> SaveHeroMetadataAsync(long accountId, int heroId, string heroName, ClassType classType) => UniTask.FromResult(true);
        public UniTask<bool> SavePlayerStatisticsAsync(ServerPlayerStatisticsFlushData statistics) => UniTask.FromResult(true);
    }

    /// <summary>
    /// A running server as ClientLifetimeScope wires it: a NetworkManager (with the host's own client
    /// when asked), the player state, bag and inventory services in a VContainer scope, plus whatever
    /// the test registers. Its store is the MemoryPlayerRepository unless the test gives another
    /// (the MariaDB one, whose heroes the test creates first). Heroes enter as HeroSpawnNetwork brings them in: state loaded, bag loaded
    /// from it, owner and save context set, then spawned.
    /// </summary>
    internal sealed class ServerWorld
    {
        public const long Account = 900;

        public readonly NetworkManager Network;
        public readonly MemoryPlayerRepository Repository = new MemoryPlayerRepository();
        public readonly IObjectResolver Container;
        private readonly IServerPlayerRepository _store;

        public ServerWorld(bool hostClient = false, Action<IContainerBuilder> register = null, IServerPlayerRepository store = null)
        {
            _store = store ?? Repository;
            EngineLoop.Reset();
            Network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            Network.StartServer();
            if (hostClient)
            {
                Network.StartClient();
                Assert.True(EngineLoop.RunUntil(() => Network.isClient, 60));
            }

            var scope = new GameObject("ServerScope").AddComponent<LifetimeScope>().CreateChild(builder =>
            {
                builder.RegisterInstance(Network);
                builder.RegisterInstance<IServerPlayerRepository>(_store);
                builder.Register<ServerPlayerStateService>(Lifetime.Singleton).AsSelf();
                builder.Register<ServerBagSnapshotService>(Lifetime.Singleton).AsSelf();
                builder.Register<ServerInventoryService>(Lifetime.Singleton).AsSelf();
                register?.Invoke(builder);
            });
            Container = scope.Container;
            // Resolving publishes each service's static Current, as the game's first use does.
            Container.Resolve<ServerInventoryService>();
        }

        public ServerPlayerStateService States => Container.Resolve<ServerPlayerStateService>();
        public ServerBagSnapshotService Bags => Container.Resolve<ServerBagSnapshotService>();

        /// <summary>Loads hero heroId (made with the class defaults if new) for the player, with its bag.</summary>
        public ServerPlayerState Load(PlayerID player, int heroId, ClassType classType = ClassType.Mage)
        {
            if (_store == Repository && Repository.Stored(heroId) == null)
                Repository.Add(Account, heroId, classType);
            var state = States.LoadForPlayer(player, heroId, Account);
            Assert.NotNull(state);
            Assert.True(Bags.LoadFromState(state, classType, "token-" + heroId));
            return state;
        }

        /// <summary>Loads and spawns the player's hero at the position; the GameObject's name is the hero's name.</summary>
        public HeroIdentity Spawn(PlayerID player, int heroId, string name, Vector3 position = default)
        {
            var state = Load(player, heroId);
            var hero = Hero(name, state.Status);
            hero.transform.position = position;
            hero.GiveOwnership(player);
            hero.SetServerSaveContext(heroId, "token-" + heroId, Account);
            hero.Spawn(null);
            return hero;
        }

        /// <summary>
        /// A hero object carrying the given progress. It stays inactive: the prefab's PlayerStatus
        /// would ask the client scope (MonoHelper.Scope) for its injections in Awake.
        /// </summary>
        public static HeroIdentity Hero(string name, PlayerStatusProgress progress)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var status = go.AddComponent<PlayerStatus>();
            status.PlayerStatusProgress = progress;
            status.statusCal = new SumAttribute { hp = Math.Max(1, progress.currentHp), mp = progress.currentMp };
            var hero = go.AddComponent<HeroIdentity>();
            // The prefab links its PlayerStatus in the inspector; reading it once caches the link.
            Assert.Same(status, hero.PlayerStatus);
            return hero;
        }
    }

    // A quest giver standing in the world: the NPC's id on a trigger the server's range check finds.
    // Awake and Start are left out; the scene's NPC asks the client scope for its injections there.
    internal sealed class QuestGiverNpc : Npc.NpcController
    {
        protected override void Awake() { }
        private void Start() { }

        public static void Place(int npcId, Vector3 position)
        {
            var go = new GameObject("Npc" + npcId);
            go.transform.position = position;
            go.AddComponent<QuestGiverNpc>().Id = npcId;
            var trigger = go.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 1f;
        }
    }
}
