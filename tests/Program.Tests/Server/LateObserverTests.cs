using System;
using System.Linq;
using Game.Core.Classes;
using Menu;
using Program.Tests.Authentication;
using Program.Tests.Game;
using PurrNet;
using PurrNet.Transports;
using Server;
using Server.Trade;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests.Server
{
    // What the server sets on a networked object reaches a client that has its own copy of it (a client
    // of another process, here over the socket in this one): those there when it is set and those that
    // come later.
    [Collection("Engine")]
    public class LateObserverTests
    {
        private const int Sword = 101;

        private NetworkPrefabs _prefabs;
        private readonly ushort _port = (ushort)LocalAuthServer.FreePort();

        private NetworkManager Manager(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<LocalTransport>().serverPort = _port;
            var manager = go.AddComponent<NetworkManager>();
            manager.SetPrefabProvider(_prefabs);
            return manager;
        }

        // A client of another process: the one whose port has no server in this process connects over TCP.
        private NetworkManager RemoteClient(string name)
        {
            typeof(NetworkManager).Assembly.GetType("PurrNet.Transports.LocalNetwork").GetMethod("Clear").Invoke(null, null);
            var client = Manager(name);
            client.StartClient();
            Assert.True(LocalAuthServer.RunUntil(() => client.isClient, 10));
            return client;
        }

        private static T CopyOn<T>(NetworkManager client, T original) where T : NetworkIdentity =>
            SceneManager.GetActiveScene().GetRootGameObjects().Select(root => root.GetComponent<T>())
                .FirstOrDefault(copy => copy != null && copy.networkManager == client && copy.id == original.id);

        [Fact]
        public void A_drop_shows_its_item_to_the_clients_that_see_it_then_and_later()
        {
            EngineLoop.Reset();
            _prefabs = ScriptableObject.CreateInstance<NetworkPrefabs>();
            GameTestItems.Catalog(new Item { item_ID = Sword, item_Name = "Sword" });
            var server = Manager("Server");
            server.StartServer();
            // The network prefab, made once the server has taken the scene's own objects.
            var loot = new GameObject("Loot");
            loot.AddComponent<ItemObj>();
            _prefabs.prefabs.Add(new NetworkPrefabs.UserPrefabData { prefab = loot });

            ItemObj Drop(int amount, int goldPrice)
            {
                var drop = UnityEngine.Object.Instantiate(loot).GetComponent<ItemObj>();
                drop.SetItemFromData(Sword, amount, goldPrice);
                drop.Spawn(loot);
                return drop;
            }

            var beforeJoin = Drop(3, 0);
            var client = RemoteClient("Client");
            var afterJoin = Drop(2, 40);

            foreach (var (drop, amount, price) in new[] { (beforeJoin, 3, 0), (afterJoin, 2, 40) })
            {
                // The client's copy takes the item's data from the table once the values arrive.
                ItemObj copy = null;
                Assert.True(LocalAuthServer.RunUntil(() => (copy = CopyOn(client, drop)) != null && copy.ItemName == "Sword", 10));
                Assert.NotSame(drop, copy);
                Assert.Equal((Sword, amount, price), (copy.ItemID, copy.ItemAmount, copy.GoldPrice));
            }
        }

        [Fact]
        public void A_client_that_joins_later_knows_a_hero_by_its_server_id_name_and_store()
        {
            EngineLoop.Reset();
            _prefabs = ScriptableObject.CreateInstance<NetworkPrefabs>();
            var server = Manager("Server");
            server.StartServer();
            var progress = new SaveData.DataStorage.PlayerStatusProgress();
            var prefab = ServerWorld.Hero("HeroPrefab", progress);
            _prefabs.prefabs.Add(new NetworkPrefabs.UserPrefabData { prefab = prefab.gameObject });

            var seller = ServerWorld.Hero("Seller", progress);
            seller.SetServerSaveContext(77, "token-77", ServerWorld.Account);
            seller.Spawn(prefab.gameObject);
            seller.SetTradePresentation(PlayerTradeMode.Sell, "Cheap potions", 3);
            var client = RemoteClient("Client");

            HeroIdentity copy = null;
            Assert.True(LocalAuthServer.RunUntil(() => (copy = CopyOn(client, seller)) != null && copy.TradeMode != PlayerTradeMode.None, 10));
            Assert.Equal((77, "Seller"), (copy.ServerHeroId, copy.PlayerName));
            Assert.Equal(("Cheap potions", 3u), (copy.TradeTitle, copy.TradeRevision));
        }
    }
}
