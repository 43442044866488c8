// Stand-in for PurrNet's NetworkManager, part three: spawning and despawning identities on the
// server (ids, OnEarlySpawn/OnSpawned/OnDespawned), owner-leaves despawn per NetworkRules, and
// visibility: a joined player observes a spawned identity when it has loaded the identity's scene
// and is not blacklisted by it. Visibility is applied when objects spawn, when players load
// scenes, on EvaluateVisibility, and on every network tick. The client half of a spawn
// (OnEarlySpawn(false)/OnSpawned(false)) runs, as that client, when the first client observes the
// object, and OnDespawned(false) when it despawns or the last observer goes.
using System;
using System.Collections.Generic;
using PurrNet.Modules;
using UnityEngine;

namespace PurrNet
{
    public sealed partial class NetworkManager
    {
        [NonSerialized] private readonly Dictionary<NetworkID, NetworkIdentity> _spawned = new Dictionary<NetworkID, NetworkIdentity>();
        [NonSerialized] private readonly List<NetworkIdentity> _spawnOrder = new List<NetworkIdentity>();
        [NonSerialized] private ulong _nextNetworkId;
        [NonSerialized] private ServerHierarchy _hierarchy;

        private ServerHierarchy hierarchy => _hierarchy ??= new ServerHierarchy(this);

        internal List<NetworkIdentity> SpawnedSnapshot()
        {
            var list = new List<NetworkIdentity>(_spawnOrder.Count);
            foreach (var identity in _spawnOrder)
                if (identity != null && identity._isSpawned)
                    list.Add(identity);
            return list;
        }

        // ---- spawn -------------------------------------------------------------------------

        /// <summary>Spawns every not yet spawned identity on <paramref name="root"/> and its children.</summary>
        internal void SpawnObject(GameObject root, GameObject prefab)
        {
            if (root == null || !isServer)
                return;
            var identities = new List<NetworkIdentity>();
            foreach (var identity in root.GetComponentsInChildren<NetworkIdentity>(true))
                if (identity != null && !identity._isSpawned)
                    identities.Add(identity);
            if (identities.Count == 0)
                return;

            SceneID scene = sceneModule.SceneOf(root);
            int prefabId = prefab != null && _networkPrefabs != null ? _networkPrefabs.IndexOf(prefab) : -1;
            if (prefab != null && prefabId < 0)
                Debug.LogWarning($"[PurrNet] Spawn: {prefab.name} is not in the network prefabs; clients in other processes will not get it.", root);
            string sceneKey = prefab == null && root.transform.parent == null ? SceneKeyOf(root) : null;
            var inRoot = new List<NetworkIdentity>(root.GetComponentsInChildren<NetworkIdentity>(true));
            foreach (var identity in identities)
            {
                identity._spawnRoot = prefab != null && prefabId < 0 ? null : root;
                identity._indexInRoot = inRoot.IndexOf(identity);
                identity._sceneKey = sceneKey;
                identity._sentTo.Clear();
                identity._bufferedRpcs.Clear();
                identity._spawnRpcs = new List<(byte[], PlayerID?, bool)>();
                identity._manager = this;
                identity._serverHierarchy = hierarchy;
                identity._id = new NetworkID(++_nextNetworkId);
                identity._sceneId = scene;
                identity._prefab = prefab;
                identity._prefabId = prefabId;
                identity._clientSpawned = false;
                identity._observers.Clear();
            }

            foreach (var identity in identities)
                identity.InvokeEarlySpawn(true);

            foreach (var identity in identities)
            {
                if (identity == null || identity.m_Destroyed || identity._isSpawned)
                    continue;
                identity._isSpawned = true;
                _spawned[identity._id.Value] = identity;
                _spawnOrder.Add(identity);
                identity.OnSpawnStateChanged(true);
            }

            Trace($"server: spawned {root.name} ({identities.Count} identities, owner {identities[0]._owner?.ToString() ?? "none"})");
            foreach (var identity in identities)
            {
                if (!identity._isSpawned)
                    continue;
                identity.InvokeSpawned(true);
                identity.InvokeSpawned();
            }

            foreach (var identity in identities)
            {
                if (!identity._isSpawned)
                    continue;
                foreach (var player in new List<PlayerID>(playerModule.players))
                    EvaluateVisibility(identity, player);
            }
            foreach (var identity in identities)
                identity._spawnRpcs = null;
        }

        /// <summary>Spawns the scene objects (identities already in a network scene when it becomes one).</summary>
        internal void SpawnSceneObjects(IEnumerable<GameObject> roots)
        {
            foreach (var root in roots)
            {
                if (root == null)
                    continue;
                bool any = false;
                foreach (var identity in root.GetComponentsInChildren<NetworkIdentity>(true))
                {
                    if (!identity._isSpawned)
                    {
                        any = true;
                        break;
                    }
                }
                if (any)
                    SpawnObject(root, null);
            }
        }

        // ---- despawn -----------------------------------------------------------------------

        /// <summary>Despawns every spawned identity on <paramref name="root"/> and its children, then (if asked) destroys the object.</summary>
        internal void DespawnObject(GameObject root, bool destroy)
        {
            if (root == null)
                return;
            var identities = new List<NetworkIdentity>();
            foreach (var identity in root.GetComponentsInChildren<NetworkIdentity>(true))
                if (identity != null && identity._isSpawned && identity._manager == this)
                    identities.Add(identity);
            // Children go first, the root last.
            for (int i = identities.Count - 1; i >= 0; i--)
                DespawnIdentity(identities[i]);
            if (destroy)
                Destroy(root);
        }

        /// <summary>Despawns one identity: OnDespawned(true), the client half's OnDespawned(false), then OnDespawned().</summary>
        internal void DespawnIdentity(NetworkIdentity identity)
        {
            foreach (var player in new List<PlayerID>(identity._sentTo))
                SendDespawn(identity, player, destroy: true);
            if (identity == null || !identity._isSpawned)
                return;
            identity._isSpawned = false;
            bool clientHalf = identity._clientSpawned;
            identity._clientSpawned = false;
            if (identity._id.HasValue)
                _spawned.Remove(identity._id.Value);
            _spawnOrder.Remove(identity);
            identity.OnSpawnStateChanged(false);

            identity.InvokeDespawned(true);
            if (clientHalf)
                RunAsClient(FirstClientPlayer(identity), () => identity.InvokeDespawned(false));
            identity.InvokeDespawned();
            identity._observers.Clear();
        }

        private void DespawnAll()
        {
            var all = SpawnedSnapshot();
            for (int i = all.Count - 1; i >= 0; i--)
                DespawnIdentity(all[i]);
        }

        // Objects owned by a leaving player go, unless their rules keep them.
        private void DespawnOwnedObjects(PlayerID player)
        {
            foreach (var identity in SpawnedSnapshot())
            {
                if (!identity._isSpawned || !identity._owner.HasValue || identity._owner.Value != player)
                    continue;
                var rules = identity.networkRules;
                if (rules != null && !rules.ShouldDespawnOnOwnerDisconnect())
                    continue;
                DespawnObject(identity.gameObject, destroy: true);
            }
        }

        // ---- visibility --------------------------------------------------------------------

        private bool ShouldObserve(NetworkIdentity identity, PlayerID player)
        {
            if (!identity._isSpawned || identity.m_Destroyed)
                return false;
            if (!_playerLinks.TryGetValue(player, out var link) || !link.joined || link.closed)
                return false;
            if (identity._blacklist.Contains(player))
                return false;
            return scenePlayersModule.IsPlayerLoadedInScene(player, identity._sceneId) ||
                   !sceneModule.IsNetworkScene(identity._sceneId);
        }

        /// <summary>Adds or removes the player as an observer of the identity, as the rules say now.</summary>
        internal void EvaluateVisibility(NetworkIdentity identity, PlayerID player)
        {
            if (identity == null)
                return;
            bool should = ShouldObserve(identity, player);
            bool does = identity._observers.Contains(player);
            if (should && !does)
                AddObserver(identity, player);
            else if (!should && does)
                RemoveObserver(identity, player);
        }

        private void AddObserver(NetworkIdentity identity, PlayerID player)
        {
            if (!identity._observers.Add(player))
                return;
            if (IsRemotePlayer(player))
            {
                // A client in another process gets the object (with the identities spawned with it).
                SendSpawn(identity, player);
                identity.InvokeObserverAdded(player);
                return;
            }
            identity.InvokeObserverAdded(player);
            if (!identity._isSpawned || identity._clientSpawned || !identity._observers.Contains(player))
                return;
            identity._clientSpawned = true;
            RunAsClient(player, () =>
            {
                identity.InvokeEarlySpawn(false);
                if (identity._isSpawned)
                    identity.InvokeSpawned(false);
            });
        }

        internal void RemoveObserver(NetworkIdentity identity, PlayerID player)
        {
            if (identity == null || !identity._observers.Remove(player))
                return;
            if (identity._sentTo.Contains(player))
                SendDespawn(identity, player, destroy: identity._prefabId >= 0);
            identity.InvokeObserverRemoved(player);
            if (identity._clientSpawned && identity._observers.Count == 0 && identity._isSpawned)
            {
                identity._clientSpawned = false;
                RunAsClient(player, () => identity.InvokeDespawned(false));
            }
        }

        // A leaving player stops observing everything.
        private void RemovePlayerFromObjects(PlayerID player)
        {
            foreach (var identity in SpawnedSnapshot())
                RemoveObserver(identity, player);
        }

        internal void RefreshVisibilityForPlayer(PlayerID player)
        {
            foreach (var identity in SpawnedSnapshot())
                EvaluateVisibility(identity, player);
        }

        private void RefreshAllVisibility()
        {
            if (_playerLinks.Count == 0)
                return;
            var playersNow = new List<PlayerID>(playerModule.players);
            foreach (var identity in SpawnedSnapshot())
                foreach (var player in playersNow)
                    EvaluateVisibility(identity, player);
        }

        private static PlayerID FirstClientPlayer(NetworkIdentity identity)
        {
            foreach (var player in identity._observers)
                return player;
            return RPCContext.CurrentSender;
        }

        private static void RunAsClient(PlayerID player, Action action)
        {
            using (RPCContext.As(player))
                action();
        }

        // ---- identity references for packing ----------------------------------------------

        private static bool GetIdentityReference(object value, out SceneID scene, out NetworkID id)
        {
            if (value is NetworkIdentity identity && identity._isSpawned && identity._id.HasValue)
            {
                scene = identity._sceneId;
                id = identity._id.Value;
                return true;
            }
            scene = default;
            id = default;
            return false;
        }

        private static object ResolveIdentityReference(SceneID scene, NetworkID id, Type expectedType)
        {
            foreach (var manager in s_Managers)
            {
                if (manager == null || !manager._spawned.TryGetValue(id, out var identity) || identity == null)
                    continue;
                if (identity._sceneId != scene)
                    continue;
                if (expectedType == null || expectedType.IsInstanceOfType(identity))
                    return identity;
            }
            return null;
        }
    }
}
