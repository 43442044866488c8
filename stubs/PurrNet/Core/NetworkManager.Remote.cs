// Stand-in for PurrNet's NetworkManager, part four: peers in other processes. The server also
// listens on its transport's address:port over TCP (SocketLink); a client whose port has no server
// in this process connects there. Over the socket travel the join (the authenticator's payload,
// the verdict, the players), the server's network scenes (the client loads them and says so), the
// spawns and despawns of what a player observes (network prefabs by their place in
// NetworkPrefabs, scene objects by their place in the scene), ownership, NetworkTransform states
// and RPCs. Messages are taken on the engine's main thread at the start of each frame.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PurrNet.Authentication;
using PurrNet.Modules;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PurrNet
{
    public sealed partial class NetworkManager
    {
        /// <summary>
        /// Peers exchange only this stub's own tagged messages over TCP. A real PurrNet server or
        /// client on the other end would not understand them, since PurrNet sends its own packets
        /// through the transport.
        /// </summary>
        private enum Msg : byte
        {
            Auth = 1,
            Denied,
            Joined,
            PlayerJoined,
            PlayerLeft,
            LoadScene,
            SceneLoaded,
            Spawn,
            Despawn,
            Owner,
            Transform,
            Rpc,
        }

        // Server side.
        [NonSerialized] private SocketListener _listener;
        // Client side.
        [NonSerialized] private SocketLink _remote;
        [NonSerialized] private Task<SocketLink> _remoteConnect;
        [NonSerialized] private readonly Dictionary<SceneID, int> _clientScenes = new Dictionary<SceneID, int>();
        [NonSerialized] private readonly Dictionary<string, SceneID> _clientPendingScenes = new Dictionary<string, SceneID>();
        [NonSerialized] private bool _clientSceneHook;
        [NonSerialized] private float _clientTickAccumulator;

        // PURRNET_LOG=1: the manager logs joins and spawns, on either side (what tests of separate processes watch).
        private static readonly bool s_Trace = Environment.GetEnvironmentVariable("PURRNET_LOG") == "1";

        internal static void Trace(string line)
        {
            if (s_Trace)
                Debug.Log("[PurrNet] " + line);
        }

        /// <summary>This manager's client is connected over a socket to a server in another process.</summary>
        internal bool isRemoteClient => _remote != null;

        /// <summary>On a server: the player's client is in another process.</summary>
        internal bool IsRemotePlayer(PlayerID player) => _playerLinks.TryGetValue(player, out var link) && link.socket != null && !link.closed;

        /// <summary>On a server: some joined client is in another process.</summary>
        internal bool HasRemotePlayers
        {
            get
            {
                foreach (var link in _links.Values)
                    if (link.socket != null && link.joined && !link.closed)
                        return true;
                return false;
            }
        }

        internal NetworkIdentity FindSpawned(NetworkID id) => _spawned.TryGetValue(id, out var identity) && identity != null ? identity : null;

        /// <summary>On a server: some joined client shares this process (the host's own, or an in-memory one).</summary>
        internal bool HasLocalClient
        {
            get
            {
                foreach (var link in _links.Values)
                    if (link.client != null && link.joined && !link.closed)
                        return true;
                return false;
            }
        }

        // ---- server: listening -------------------------------------------------------------

        private void StartListeningSocket()
        {
            var t = transport;
            if (t == null)
                return;
            // The listener is plain TCP on the transport's address and port, whatever kind of
            // transport is assigned, unlike PurrNet, which listens through the transport itself.
            _listener = SocketListener.TryListen(t.connectionAddress, t.connectionPort, out var error);
            if (_listener == null)
                Debug.LogWarning($"[PurrNet] StartServer: cannot listen on {t.connectionAddress}:{t.connectionPort} ({error}); only clients in this process can join.", this);
        }

        private void StopListeningSocket()
        {
            _listener?.Stop();
            _listener = null;
        }

        private void PollServerSockets()
        {
            if (_listener != null)
            {
                while (_listener.TryAccept(out var socket))
                {
                    var link = new ClientLink { connection = new Connection(++_nextConnectionId), socket = socket };
                    _links[link.connection] = link;
                }
            }
            foreach (var link in new List<ClientLink>(_links.Values))
            {
                if (link.socket == null || link.closed)
                    continue;
                while (!link.closed && link.socket.TryReceive(out var message))
                {
                    try
                    {
                        HandleServerMessage(link, message);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, this);
                    }
                }
                if (!link.closed && link.socket.ended)
                    CloseLink(link);
            }
        }

        private void HandleServerMessage(ClientLink link, byte[] message)
        {
            using var reader = BitPackerPool.Get(message);
            var kind = (Msg)reader.ReadByte();
            if (kind == Msg.Auth)
            {
                if (link.hasPlayer || link.authenticating)
                    return;
                link.authenticating = true;
                var payload = reader.Read<byte[]>();
                var cookie = reader.Read<string>();
                CheckRemoteAuth(link, payload, cookie);
                return;
            }
            if (!link.joined)
                return;
            switch (kind)
            {
                case Msg.SceneLoaded:
                    PlayerLoadedScene(link.player, reader.Read<SceneID>());
                    break;
                case Msg.Transform:
                    ReceiveTransform(reader, link.player);
                    break;
                case Msg.Rpc:
                    RpcWeaving.Receive(this, reader, link.player, asServer: true);
                    break;
            }
        }

        private async void CheckRemoteAuth(ClientLink link, byte[] payload, string cookie)
        {
            var serverAuth = authenticator;
            AuthenticationBehaviour.ServerVerdict verdict;
            if (serverAuth == null)
            {
                verdict = new AuthenticationBehaviour.ServerVerdict(true, DenialKind.Denied, null);
            }
            else
            {
                try
                {
                    verdict = await serverAuth.CheckAsync(link.connection, payload);
                }
                catch (Exception e)
                {
                    Debug.LogException(e, this);
                    verdict = new AuthenticationBehaviour.ServerVerdict(false, DenialKind.Rejected, null);
                }
            }
            if (this == null || link.closed || !isServer)
                return;
            if (verdict.accepted)
            {
                Join(link, cookie);
                return;
            }
            // The client hears why, then the connection goes.
            using (var writer = Begin(Msg.Denied))
            {
                writer.WriteByte((byte)verdict.kind);
                writer.Write(verdict.reason);
                SendTo(link, writer);
            }
            CloseLink(link);
        }

        // ---- server: telling remote clients ------------------------------------------------

        private static BitPacker Begin(Msg kind)
        {
            var writer = BitPackerPool.Get();
            writer.WriteByte((byte)kind);
            return writer;
        }

        private static void SendTo(ClientLink link, BitPacker writer)
        {
            if (link != null && link.socket != null && !link.closed)
                link.socket.Send(writer.ToArray());
        }

        internal void SendToPlayer(PlayerID player, BitPacker writer) => SendToPlayer(player, writer.ToArray());

        internal void SendToPlayer(PlayerID player, byte[] message)
        {
            if (_playerLinks.TryGetValue(player, out var link) && link.socket != null && !link.closed)
                link.socket.Send(message);
        }

        private void SendJoined(ClientLink link)
        {
            using var writer = Begin(Msg.Joined);
            writer.Write(link.player);
            writer.WriteBit(link.isReconnect);
            writer.Write(new List<PlayerID>(players));
            SendTo(link, writer);
        }

        private void SendPlayerJoined(ClientLink to, PlayerID player, bool isReconnect)
        {
            using var writer = Begin(Msg.PlayerJoined);
            writer.Write(player);
            writer.WriteBit(isReconnect);
            SendTo(to, writer);
        }

        private void SendPlayerLeft(ClientLink to, PlayerID player)
        {
            using var writer = Begin(Msg.PlayerLeft);
            writer.Write(player);
            SendTo(to, writer);
        }

        /// <summary>Asks a remote player to load a network scene; it counts as loaded once the client says so.</summary>
        internal void SendLoadScene(PlayerID player, SceneID scene, string sceneName)
        {
            using var writer = Begin(Msg.LoadScene);
            writer.Write(scene);
            writer.Write(sceneName);
            SendToPlayer(player, writer);
        }

        // The first identity of a spawned object that a remote player starts observing brings the
        // whole object (every identity spawned with it) to that player.
        private void SendSpawn(NetworkIdentity identity, PlayerID player)
        {
            var root = identity._spawnRoot;
            if (root == null || identity._sentTo.Contains(player))
                return;
            var group = new List<NetworkIdentity>();
            foreach (var member in root.GetComponentsInChildren<NetworkIdentity>(true))
                if (member._isSpawned && member._spawnRoot == root && member._id.HasValue && !member._sentTo.Contains(player))
                    group.Add(member);
            if (group.Count == 0)
                return;
            using var writer = Begin(Msg.Spawn);
            writer.Write(identity._sceneId);
            writer.Write(identity._prefabId);
            writer.Write(identity._prefabId >= 0 ? null : identity._sceneKey);
            writer.Write(root.transform.position);
            writer.Write(root.transform.rotation);
            writer.Write(group.Count);
            foreach (var member in group)
            {
                writer.Write(member._indexInRoot);
                writer.Write(member._id.Value);
                writer.Write(member._owner);
                member._sentTo.Add(player);
            }
            SendToPlayer(player, writer);
            foreach (var member in group)
            {
                // The object's current place, which that player keeps until the authority moves it.
                if (member is NetworkTransform nt && (nt.ServerHasAuthority || nt._owner.Value != player))
                    SendTransform(nt, player, toServer: false);
                // A bufferLast call made while the object spawns goes once, in its place among the spawn's calls.
                foreach (var buffered in member._bufferedRpcs.Values)
                    if (member._spawnRpcs == null || !member._spawnRpcs.Exists(call => call.message == buffered))
                        SendToPlayer(player, buffered);
                if (member._spawnRpcs == null)
                    continue;
                foreach (var (message, target, excludeOwner) in member._spawnRpcs)
                    if ((!target.HasValue || target.Value == player) && !(excludeOwner && member._owner == player))
                        SendToPlayer(player, message);
            }
        }

        private void SendDespawn(NetworkIdentity identity, PlayerID player, bool destroy)
        {
            if (!identity._sentTo.Remove(player) || !identity._id.HasValue)
                return;
            using var writer = Begin(Msg.Despawn);
            writer.Write(identity._id.Value);
            writer.WriteBit(destroy);
            SendToPlayer(player, writer);
        }

        /// <summary>The owner of the object changed on the server: every remote player that has it hears.</summary>
        internal void SendOwner(NetworkIdentity identity)
        {
            if (!identity._id.HasValue)
                return;
            foreach (var player in new List<PlayerID>(identity._sentTo))
            {
                using var writer = Begin(Msg.Owner);
                writer.Write(identity._id.Value);
                writer.Write(identity._owner);
                SendToPlayer(player, writer);
            }
        }

        private void SendTransforms()
        {
            foreach (var identity in SpawnedSnapshot())
            {
                if (identity is not NetworkTransform nt || identity._sentTo.Count == 0 || !nt.ControlledHere)
                    continue;
                if (!nt.TakeChanged())
                    continue;
                foreach (var player in new List<PlayerID>(identity._sentTo))
                    SendTransform(nt, player, toServer: false);
            }
        }

        private void SendTransform(NetworkTransform nt, PlayerID player, bool toServer)
        {
            using var writer = Begin(Msg.Transform);
            writer.Write(nt._id.Value);
            writer.Write(nt.transform.position);
            writer.Write(nt.transform.rotation);
            if (toServer)
                SendToServer(writer);
            else
                SendToPlayer(player, writer);
        }

        // The authority's state: a client's for the object it owns (then passed on to the other
        // players that have the object), the server's otherwise.
        private void ReceiveTransform(BitPacker reader, PlayerID sender)
        {
            var id = reader.Read<NetworkID>();
            var position = reader.Read<Vector3>();
            var rotation = reader.Read<Quaternion>();
            if (!_spawned.TryGetValue(id, out var identity) || identity is not NetworkTransform nt || nt == null)
                return;
            if (isServer)
            {
                if (nt.ServerHasAuthority || !nt._owner.HasValue || nt._owner.Value != sender)
                    return;
                nt.Apply(position, rotation);
                foreach (var player in new List<PlayerID>(nt._sentTo))
                    if (player != sender)
                        SendTransform(nt, player, toServer: false);
            }
            else if (!nt.ControlledHere)
            {
                nt.Apply(position, rotation);
            }
        }

        // ---- client: connecting ------------------------------------------------------------

        private void ConnectRemote()
        {
            var t = transport;
            string address = t != null ? t.connectionAddress : "127.0.0.1";
            ushort port = t != null ? t.connectionPort : (ushort)0;
            _remoteConnect = SocketLink.ConnectAsync(address, port);
        }

        private void PollClientSocket()
        {
            if (_remoteConnect != null && _remoteConnect.IsCompleted)
            {
                var task = _remoteConnect;
                _remoteConnect = null;
                if (task.IsFaulted || task.IsCanceled)
                {
                    var t = transport;
                    Debug.LogWarning($"[PurrNet] StartClient: could not connect to {t?.connectionAddress}:{t?.connectionPort} ({task.Exception?.GetBaseException().Message ?? "cancelled"}).", this);
                    OnClientClosed();
                    return;
                }
                _remote = task.Result;
                SendAuth(_connectAttempt);
            }
            if (_remote == null)
                return;
            while (_remote != null && _remote.TryReceive(out var message))
            {
                try
                {
                    HandleClientMessage(message);
                }
                catch (Exception e)
                {
                    Debug.LogException(e, this);
                }
            }
            if (_remote != null && _remote.ended)
                CloseRemoteClient();
        }

        private async void SendAuth(int attempt)
        {
            byte[] payload = null;
            string cookie = null;
            var clientAuth = authenticator;
            if (clientAuth != null)
            {
                try
                {
                    var request = await clientAuth.BuildRequestAsync();
                    payload = request.payload;
                    cookie = request.cookie;
                }
                catch (Exception e)
                {
                    Debug.LogException(e, this);
                }
            }
            if (this == null || _remote == null || attempt != _connectAttempt)
                return;
            using var writer = Begin(Msg.Auth);
            writer.Write(payload);
            writer.Write(cookie);
            SendToServer(writer);
        }

        private void SendToServer(BitPacker writer) => _remote?.Send(writer.ToArray());

        /// <summary>Sends a packed RPC to the server this client is connected to over a socket.</summary>
        internal void SendRpcToServer(byte[] message) => _remote?.Send(message);

        internal static BitPacker BeginRpc() => Begin(Msg.Rpc);

        private void HandleClientMessage(byte[] message)
        {
            using var reader = BitPackerPool.Get(message);
            var kind = (Msg)reader.ReadByte();
            switch (kind)
            {
                case Msg.Denied:
                {
                    var denial = (DenialKind)reader.ReadByte();
                    var reason = reader.Read<byte[]>();
                    var clientAuth = authenticator;
                    try
                    {
                        clientAuth?.NotifyDenied(denial, reason);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, clientAuth);
                    }
                    CloseRemoteClient();
                    break;
                }
                case Msg.Joined:
                {
                    var player = reader.Read<PlayerID>();
                    bool isReconnect = reader.ReadBit();
                    var all = reader.Read<List<PlayerID>>();
                    Trace($"client: joined the server as {player}");
                    localPlayer = player;
                    SetClientState(ConnectionState.Connected);
                    foreach (var other in all)
                    {
                        if (_remote == null)
                            return;
                        bool reconnect = other == player && isReconnect;
                        playerModule.RaisePreJoined(other, reconnect, false);
                        playerModule.Add(other);
                        playerModule.RaiseJoined(other, reconnect, false);
                    }
                    break;
                }
                case Msg.PlayerJoined:
                {
                    var player = reader.Read<PlayerID>();
                    OnRemotePlayerJoined(player, reader.ReadBit());
                    break;
                }
                case Msg.PlayerLeft:
                    OnRemotePlayerLeft(reader.Read<PlayerID>());
                    break;
                case Msg.LoadScene:
                {
                    var scene = reader.Read<SceneID>();
                    ClientLoadScene(scene, reader.Read<string>());
                    break;
                }
                case Msg.Spawn:
                    ClientSpawn(reader);
                    break;
                case Msg.Despawn:
                {
                    var id = reader.Read<NetworkID>();
                    bool destroy = reader.ReadBit();
                    if (_spawned.TryGetValue(id, out var identity) && identity != null)
                        ClientDespawn(identity, destroy);
                    break;
                }
                case Msg.Owner:
                {
                    var id = reader.Read<NetworkID>();
                    var owner = reader.Read<PlayerID?>();
                    if (_spawned.TryGetValue(id, out var identity) && identity != null)
                        identity._owner = owner;
                    break;
                }
                case Msg.Transform:
                    ReceiveTransform(reader, PlayerID.Server);
                    break;
                case Msg.Rpc:
                    RpcWeaving.Receive(this, reader, PlayerID.Server, asServer: false);
                    break;
            }
        }

        // On a remote client: the connection is gone, or the client stops. Its own player leaves,
        // what the server had spawned here goes, and the state ends Disconnected.
        private void CloseRemoteClient()
        {
            var remote = _remote;
            if (remote == null && _remoteConnect == null)
                return;
            _remote = null;
            _remoteConnect = null;
            remote?.Close();
            if (_clientState == ConnectionState.Connected)
            {
                SetClientState(ConnectionState.Disconnecting);
                var self = localPlayer;
                if (playerModule.IsPlayerConnected(self))
                {
                    playerModule.RaisePreLeft(self, false);
                    playerModule.Remove(self);
                    RaisePlayerLeft(self, false);
                    Trace($"client: left the server as {self}");
                }
            }
            foreach (var identity in SpawnedSnapshot())
                ClientDespawn(identity, destroy: identity._prefabId >= 0);
            _spawned.Clear();
            _spawnOrder.Clear();
            _clientScenes.Clear();
            _clientPendingScenes.Clear();
            OnClientClosed();
        }

        // ---- client: scenes ----------------------------------------------------------------

        private void ClientLoadScene(SceneID id, string sceneName)
        {
            if (!_clientSceneHook)
            {
                _clientSceneHook = true;
                SceneManager.sceneLoaded += OnClientSceneLoaded;
            }
            var present = gameObject != null && gameObject.scene.name == sceneName ? gameObject.scene : SceneManager.GetSceneByName(sceneName);
            if (present.IsValid() && present.isLoaded)
            {
                RegisterClientScene(id, present);
                return;
            }
            _clientPendingScenes[sceneName] = id;
            SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        private void OnClientSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (this == null || _remote == null || !_clientPendingScenes.TryGetValue(scene.name, out var id))
                return;
            _clientPendingScenes.Remove(scene.name);
            RegisterClientScene(id, scene);
        }

        private void RegisterClientScene(SceneID id, Scene scene)
        {
            _clientScenes[id] = scene.handle;
            using var writer = Begin(Msg.SceneLoaded);
            writer.Write(id);
            SendToServer(writer);
        }

        /// <summary>On a remote client: the network scene id the server gave a loaded scene.</summary>
        internal bool TryGetClientSceneID(Scene scene, out SceneID id)
        {
            foreach (var pair in _clientScenes)
            {
                if (pair.Value == scene.handle)
                {
                    id = pair.Key;
                    return true;
                }
            }
            id = default;
            return false;
        }

        private Scene ClientScene(SceneID id)
        {
            if (_clientScenes.TryGetValue(id, out var handle))
            {
                for (int i = 0; i < SceneManager.sceneCount; i++)
                {
                    var scene = SceneManager.GetSceneAt(i);
                    if (scene.handle == handle)
                        return scene;
                }
            }
            return default;
        }

        /// <summary>The key of a scene object: its root's name and its place among the roots of that name.</summary>
        internal static string SceneKeyOf(GameObject root)
        {
            int occurrence = 0;
            foreach (var other in root.scene.GetRootGameObjects())
            {
                if (other == root)
                    break;
                if (other.name == root.name)
                    occurrence++;
            }
            return root.name + "#" + occurrence;
        }

        // ---- client: spawns ----------------------------------------------------------------

        private void ClientSpawn(BitPacker reader)
        {
            var sceneId = reader.Read<SceneID>();
            int prefabId = reader.Read<int>();
            string sceneKey = reader.Read<string>();
            var position = reader.Read<Vector3>();
            var rotation = reader.Read<Quaternion>();
            int count = reader.Read<int>();

            GameObject root = null;
            if (prefabId >= 0)
            {
                var prefab = _networkPrefabs != null ? _networkPrefabs.GetPrefab(prefabId) : null;
                if (prefab == null)
                {
                    Debug.LogWarning($"[PurrNet] Spawn: no network prefab {prefabId} on this client.", this);
                    return;
                }
                root = Instantiate(prefab, position, rotation);
            }
            else
            {
                var scene = ClientScene(sceneId);
                if (scene.IsValid())
                    foreach (var candidate in scene.GetRootGameObjects())
                        if (SceneKeyOf(candidate) == sceneKey)
                            root = candidate;
                if (root == null)
                {
                    Debug.LogWarning($"[PurrNet] Spawn: no scene object {sceneKey} in {sceneId} on this client.", this);
                    return;
                }
            }

            var all = root.GetComponentsInChildren<NetworkIdentity>(true);
            var spawned = new List<NetworkIdentity>();
            for (int i = 0; i < count; i++)
            {
                int index = reader.Read<int>();
                var id = reader.Read<NetworkID>();
                var owner = reader.Read<PlayerID?>();
                if (index < 0 || index >= all.Length)
                    continue;
                var identity = all[index];
                identity._manager = this;
                identity._id = id;
                identity._sceneId = sceneId;
                identity._owner = owner;
                identity._prefabId = prefabId;
                identity._spawnRoot = root;
                identity._indexInRoot = index;
                identity._isSpawned = true;
                _spawned[id] = identity;
                _spawnOrder.Add(identity);
                identity.OnSpawnStateChanged(true);
                spawned.Add(identity);
            }
            Trace($"client: spawned {root.name} ({spawned.Count} identities, owner {(spawned.Count > 0 ? spawned[0]._owner?.ToString() ?? "none" : "none")})");
            foreach (var identity in spawned)
                identity.InvokeEarlySpawn(false);
            foreach (var identity in spawned)
            {
                if (!identity._isSpawned)
                    continue;
                identity.InvokeSpawned(false);
                identity.InvokeSpawned();
            }
        }

        private void ClientDespawn(NetworkIdentity identity, bool destroy)
        {
            if (identity == null)
                return;
            if (identity._isSpawned)
            {
                identity._isSpawned = false;
                if (identity._id.HasValue)
                    _spawned.Remove(identity._id.Value);
                _spawnOrder.Remove(identity);
                identity.OnSpawnStateChanged(false);
                identity.InvokeDespawned(false);
                identity.InvokeDespawned();
            }
            var root = identity._spawnRoot;
            if (destroy && root != null && identity.gameObject == root && !identity.m_Destroyed)
                Destroy(root);
        }

        /// <summary>On a remote client: an identity the server spawned here is destroyed locally.</summary>
        internal void ForgetClientIdentity(NetworkIdentity identity) => ClientDespawn(identity, destroy: false);

        // ---- client: ticks -------------------------------------------------------------------

        private void AdvanceClientTicks(float deltaTime)
        {
            float step = 1f / Mathf.Max(1, _tickRate);
            _clientTickAccumulator += deltaTime;
            if (_clientTickAccumulator + 1e-6f < step)
                return;
            _clientTickAccumulator %= step;
            if (!isClient)
                return;
            foreach (var identity in SpawnedSnapshot())
            {
                if (identity is NetworkTransform nt && nt.ControlledHere && nt.TakeChanged())
                    SendTransform(nt, PlayerID.Server, toServer: true);
            }
        }
    }
}
