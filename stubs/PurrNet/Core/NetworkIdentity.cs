// Stand-in for PurrNet's NetworkIdentity, NetworkBehaviour and PlayerIdentity<T>: a networked part
// of a GameObject. The peers of one process share the one object, so its state (id, owner,
// observers) lives here once (a client in another process has its own copy, spawned by its
// manager); isServer/isClient come from the manager that spawned it, isOwner
// compares the owner with the current sender (RPCContext). Spawning, despawning and visibility are
// carried out by that NetworkManager.
using System;
using System.Collections.Generic;
using PurrNet.Modules;
using UnityEngine;

namespace PurrNet
{
    public class NetworkIdentity : MonoBehaviour
    {
        [NonSerialized] internal NetworkManager _manager;
        // The server's spawn bookkeeping; the name is the one LocationInterestService reads by reflection.
        [NonSerialized] internal ServerHierarchy _serverHierarchy;
        [NonSerialized] internal NetworkID? _id;
        [NonSerialized] internal SceneID _sceneId;
        [NonSerialized] internal PlayerID? _owner;
        [NonSerialized] internal bool _isSpawned;
        // The client half of the spawn (OnSpawned(false)) ran: some client observes the object.
        [NonSerialized] internal bool _clientSpawned;
        [NonSerialized] internal GameObject _prefab;
        [NonSerialized] internal int _prefabId = -1;
        [NonSerialized] internal readonly HashSet<PlayerID> _observers = new HashSet<PlayerID>();
        [NonSerialized] internal readonly HashSet<PlayerID> _blacklist = new HashSet<PlayerID>();
        // The object spawned with this identity (its root), this identity's place among the root's
        // identities, and for a scene object the root's key in its scene: what a remote client
        // finds it by. _sentTo: the remote players that have been sent the spawn.
        [NonSerialized] internal GameObject _spawnRoot;
        [NonSerialized] internal int _indexInRoot;
        [NonSerialized] internal string _sceneKey;
        [NonSerialized] internal readonly HashSet<PlayerID> _sentTo = new HashSet<PlayerID>();
        // The last call of each bufferLast observers RPC, by method, for players that get the object later.
        [NonSerialized] internal readonly Dictionary<int, byte[]> _bufferedRpcs = new Dictionary<int, byte[]>();
        // While the server spawns the object: the RPCs called on it, for the players that get the spawn (target: only that one).
        [NonSerialized] internal List<(byte[] message, PlayerID? target, bool excludeOwner)> _spawnRpcs;
        [NonSerialized] private NetworkRules _networkRulesOverride;

        /// <summary>The network id, once spawned.</summary>
        public NetworkID? id => _id;

        /// <summary>The network scene the object was spawned in.</summary>
        public SceneID sceneId => _sceneId;

        /// <summary>The owning player, if any.</summary>
        public PlayerID? owner => _owner;

        public bool isSpawned => _isSpawned && !m_Destroyed;

        /// <summary>The manager that spawned the object, else the main one.</summary>
        public NetworkManager networkManager => _manager != null ? _manager : NetworkManager.main;

        /// <summary>The manager runs a server.</summary>
        public bool isServer
        {
            get
            {
                var manager = networkManager;
                return manager != null && manager.isServer;
            }
        }

        /// <summary>The manager runs a client.</summary>
        public bool isClient
        {
            get
            {
                var manager = networkManager;
                return manager != null && manager.isClient;
            }
        }

        /// <summary>The owner is the current sender (the player the running code acts for).</summary>
        public bool isOwner => _owner.HasValue && _owner.Value == RPCContext.CurrentSender;

        /// <summary>The running code controls the object: it owns it, or it is the server of an unowned object.</summary>
        public bool isController => _owner.HasValue ? isOwner : isServer;

        /// <summary>The current sender (the local client's player by default).</summary>
        public PlayerID localPlayerForced => RPCContext.CurrentSender;

        /// <summary>The rules set on this identity, else the manager's.</summary>
        public NetworkRules networkRules => _networkRulesOverride != null ? _networkRulesOverride : networkManager?.networkRules;

        public void SetNetworkRules(NetworkRules rules) => _networkRulesOverride = rules;

        /// <summary>The players that currently see the object.</summary>
        public IReadOnlyCollection<PlayerID> observers => _observers;

        public bool IsObserver(PlayerID player) => _observers.Contains(player);

        /// <summary>Hides the object from the player at the next visibility evaluation; true if the player was not blacklisted.</summary>
        public bool BlacklistPlayer(PlayerID player) => _blacklist.Add(player);

        /// <summary>Lets the player see the object again at the next visibility evaluation; true if it was blacklisted.</summary>
        public bool RemoveBlacklistPlayer(PlayerID player) => _blacklist.Remove(player);

        /// <summary>Applies the visibility rules for the player now: adds or removes it as an observer.</summary>
        public void EvaluateVisibility(PlayerID player)
        {
            if (isSpawned && _manager != null)
                _manager.EvaluateVisibility(this, player);
        }

        /// <summary>
        /// Makes the player the owner of this object: every identity on it and its children, the
        /// same set that spawning treats as one object.
        /// </summary>
        public void GiveOwnership(PlayerID player) => SetOwnerOfObject(player);

        public void RemoveOwnership() => SetOwnerOfObject(null);

        void SetOwnerOfObject(PlayerID? player)
        {
            foreach (var identity in GetComponentsInChildren<NetworkIdentity>(true))
            {
                identity._owner = player;
                if (identity._isSpawned && identity._manager != null && identity._manager.isServer)
                    identity._manager.SendOwner(identity);
            }
        }

        /// <summary>
        /// Spawns this object (every identity on it and its children) on the server: ids, OnSpawned,
        /// observers. <paramref name="prefab"/> names the prefab it was made from. Does nothing
        /// without a running server.
        /// </summary>
        public void Spawn(GameObject prefab)
        {
            var server = NetworkManager.FindServerFor(this);
            if (server == null)
                return;
            server.SpawnObject(gameObject, prefab);
        }

        /// <summary>Despawns this object (with its children) and destroys it.</summary>
        public void Despawn()
        {
            if (!isSpawned || _manager == null)
                return;
            _manager.DespawnObject(gameObject, destroy: true);
        }

        // ---- callbacks ---------------------------------------------------------------------

        /// <summary>Before OnSpawned, on the server (true) and when the first client sees the object (false).</summary>
        protected virtual void OnEarlySpawn(bool asServer) { }

        /// <summary>Once per spawn on each peer that has the object: after the server side's OnSpawned(true), and on a client in another process after its OnSpawned(false).</summary>
        protected virtual void OnSpawned() { }

        /// <summary>On the server (true), and when the first client starts observing the object (false).</summary>
        protected virtual void OnSpawned(bool asServer) { }

        /// <summary>Once per despawn, after the sides' OnDespawned(bool).</summary>
        protected virtual void OnDespawned() { }

        /// <summary>On the server (true), and for the client side when it had spawned (false).</summary>
        protected virtual void OnDespawned(bool asServer) { }

        /// <summary>On the server when a player starts observing the object.</summary>
        protected virtual void OnObserverAdded(PlayerID player) { }

        /// <summary>On the server when a player stops observing the object.</summary>
        protected virtual void OnObserverRemoved(PlayerID player) { }

        protected virtual void OnDestroy() { }

        /// <summary>Dispatches a received RPC to its generated handler; the generated overrides handle their ids.</summary>
        public virtual void OnReceivedRpc(int id, RPCPacket packet, RPCInfo info, bool asServer)
        {
            Debug.LogWarning($"[PurrNet] {GetType().Name} received RPC {id} that it does not handle.", this);
        }

        // ---- RPC plumbing for weaver-generated code ---------------------------------------

        /// <summary>
        /// Checks a received RPC against what the method declares: a server RPC must reach the
        /// server, and one that requires ownership must come from the owner (or the server).
        /// </summary>
        protected bool ValidateReceivingRPC<T>(RPCInfo info, RPCSignature signature, T data, bool asServer, uint depth, bool isStatic)
        {
            if (signature.type == RPCType.ServerRPC)
            {
                if (!asServer)
                {
                    Debug.LogWarning($"[PurrNet] {signature.methodName}: a server RPC reached a client; ignored.", this);
                    return false;
                }
                if (signature.requireOwner)
                {
                    var sender = info.sender;
                    if (!sender.isServer && (!_owner.HasValue || _owner.Value != sender))
                    {
                        Debug.LogWarning($"[PurrNet] {signature.methodName}: sender {sender} does not own {name}; ignored.", this);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>Delivers a packed RPC built by weaver-generated code (see <see cref="RPCModule"/>).</summary>
        protected void SendRPC(RPCPacket packet, RPCSignature signature) => RPCModule.Deliver(this, packet, signature);

        /// <summary>A key for a generic RPC method instantiated on a type (generated code registers a packer for tables of them).</summary>
        public readonly struct InstanceGenericKey : IEquatable<InstanceGenericKey>
        {
            public readonly Type type;
            public readonly string methodName;
            public readonly Type[] typeArguments;

            public InstanceGenericKey(Type type, string methodName, Type[] typeArguments)
            {
                this.type = type;
                this.methodName = methodName;
                this.typeArguments = typeArguments ?? Type.EmptyTypes;
            }

            public bool Equals(InstanceGenericKey other)
            {
                if (type != other.type || methodName != other.methodName)
                    return false;
                var a = typeArguments ?? Type.EmptyTypes;
                var b = other.typeArguments ?? Type.EmptyTypes;
                if (a.Length != b.Length)
                    return false;
                for (int i = 0; i < a.Length; i++)
                    if (a[i] != b[i])
                        return false;
                return true;
            }

            public override bool Equals(object obj) => obj is InstanceGenericKey other && Equals(other);

            public override int GetHashCode()
            {
                var hash = HashCode.Combine(type, methodName);
                foreach (var t in typeArguments ?? Type.EmptyTypes)
                    hash = HashCode.Combine(hash, t);
                return hash;
            }
        }

        // ---- hooks for the manager ---------------------------------------------------------

        internal virtual void OnSpawnStateChanged(bool spawned) { }

        internal void InvokeEarlySpawn(bool asServer) => Guard(() => OnEarlySpawn(asServer));
        internal void InvokeSpawned(bool asServer) => Guard(() => OnSpawned(asServer));
        internal void InvokeSpawned() => Guard(OnSpawned);
        internal void InvokeDespawned(bool asServer) => Guard(() => OnDespawned(asServer));
        internal void InvokeDespawned() => Guard(OnDespawned);
        internal void InvokeObserverAdded(PlayerID player) => Guard(() => OnObserverAdded(player));
        internal void InvokeObserverRemoved(PlayerID player) => Guard(() => OnObserverRemoved(player));

        private void Guard(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
        }

        // A spawned object that is destroyed is despawned first.
        internal override void OnComponentDestroy()
        {
            base.OnComponentDestroy();
            if (_isSpawned && _manager != null && _manager.isRemoteClient)
                _manager.ForgetClientIdentity(this);
            else if (_isSpawned && _manager != null)
                _manager.DespawnIdentity(this);
        }
    }

    /// <summary>A networked script: the base of the game's networked MonoBehaviours.</summary>
    public class NetworkBehaviour : NetworkIdentity
    {
    }

    /// <summary>
    /// A networked object that stands for a player (its owner), found by that player with
    /// <see cref="TryGetPlayer"/> while it is spawned.
    /// </summary>
    public class PlayerIdentity<T> : NetworkBehaviour where T : PlayerIdentity<T>
    {
        // Spawned instances, oldest first; lookups take the newest one for a player.
        private static readonly List<T> s_Spawned = new List<T>();

        static PlayerIdentity()
        {
            EngineLoop.Resetting += s_Spawned.Clear;
        }

        /// <summary>The spawned identity owned by <paramref name="player"/>.</summary>
        public static bool TryGetPlayer(PlayerID player, out T identity)
        {
            for (int i = s_Spawned.Count - 1; i >= 0; i--)
            {
                var candidate = s_Spawned[i];
                if (candidate == null)
                {
                    s_Spawned.RemoveAt(i);
                    continue;
                }
                if (candidate._owner.HasValue && candidate._owner.Value == player)
                {
                    identity = candidate;
                    return true;
                }
            }
            identity = null;
            return false;
        }

        /// <summary>The spawned identity of the current sender (the local client's player by default).</summary>
        public static bool TryGetLocal(out T identity) => TryGetPlayer(RPCContext.CurrentSender, out identity);

        internal override void OnSpawnStateChanged(bool spawned)
        {
            base.OnSpawnStateChanged(spawned);
            if (this is not T self)
                return;
            s_Spawned.Remove(self);
            if (spawned)
                s_Spawned.Add(self);
        }
    }
}
