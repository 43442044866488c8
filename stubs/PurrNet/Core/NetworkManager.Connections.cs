// Stand-in for PurrNet's NetworkManager, part two: starting and stopping, and the life of a client
// connection — connect on the next frame, authenticate (client payload → server verdict), join as
// a player (player module events on the server and the clients, network scenes, observers), and
// leave (kick, StopClient, StopServer).
using System;
using System.Collections.Generic;
using PurrNet.Authentication;
using PurrNet.Modules;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine;

namespace PurrNet
{
    public sealed partial class NetworkManager
    {
        /// <summary>A client connection as the server sees it.</summary>
        private sealed class ClientLink
        {
            public Connection connection;
            public NetworkManager client;
            public PlayerID player;
            public bool hasPlayer;
            public bool joined;
            public bool closed;
            public bool isReconnect;
            // A client in another process: its socket (then client is null).
            public SocketLink socket;
            public bool authenticating;
        }

        // Server side.
        [NonSerialized] private readonly Dictionary<Connection, ClientLink> _links = new Dictionary<Connection, ClientLink>();
        [NonSerialized] private readonly Dictionary<PlayerID, ClientLink> _playerLinks = new Dictionary<PlayerID, ClientLink>();
        [NonSerialized] private readonly Dictionary<string, PlayerID> _cookiePlayers = new Dictionary<string, PlayerID>();
        [NonSerialized] private int _nextConnectionId;
        [NonSerialized] private ushort _nextPlayerId;
        [NonSerialized] private bool _stoppingServer;

        // Client side.
        [NonSerialized] private NetworkManager _connectedServer;
        [NonSerialized] private ClientLink _clientLink;
        [NonSerialized] private int _connectAttempt;

        // ---- server ------------------------------------------------------------------------

        /// <summary>Starts listening on the transport's port; the server is up at once.</summary>
        public void StartServer()
        {
            if (_serverState != ConnectionState.Disconnected)
                return;
            PackerRegistry.RunRegisterPackers();
            SetServerState(ConnectionState.Connecting);
            ushort port = transport != null ? transport.connectionPort : (ushort)0;
            // The server registers in a table of servers in this process, keyed by port, and then
            // opens its own TCP listener. PurrNet itself starts listening through the assigned
            // transport instead.
            if (!LocalNetwork.TryListen(port, this))
            {
                Debug.LogError($"[PurrNet] StartServer: port {port} is already taken by another server in this process.", this);
                SetServerState(ConnectionState.Disconnected);
                return;
            }
            StartListeningSocket();
            _tickAccumulator = 0f;
            SetServerState(ConnectionState.Connected);
            sceneModule.OnServerStarted();
        }

        /// <summary>Disconnects every client, despawns every spawned object and stops listening.</summary>
        public void StopServer()
        {
            if (_serverState == ConnectionState.Disconnected || _stoppingServer)
                return;
            _stoppingServer = true;
            try
            {
                // Players leave and objects despawn while the server still counts as running.
                foreach (var link in new List<ClientLink>(_links.Values))
                    CloseLink(link);
                DespawnAll();
                SetServerState(ConnectionState.Disconnecting);
                LocalNetwork.StopListening(this);
                StopListeningSocket();
                sceneModule.OnServerStopped();
                scenePlayersModule.Clear();
                _playerLinks.Clear();
                _links.Clear();
                if (_connectedServer != this)
                    playerModule.Clear();
                SetServerState(ConnectionState.Disconnected);
            }
            finally
            {
                _stoppingServer = false;
            }
        }

        internal void KickPlayerInternal(PlayerID player)
        {
            if (_playerLinks.TryGetValue(player, out var link))
                CloseLink(link);
        }

        internal bool TryGetConnection(PlayerID player, out Connection connection)
        {
            if (_playerLinks.TryGetValue(player, out var link) && !link.closed)
            {
                connection = link.connection;
                return true;
            }
            connection = default;
            return false;
        }

        // ---- client ------------------------------------------------------------------------

        /// <summary>
        /// Connects a client: to this manager's own server when it runs one (host), else to the
        /// server listening on the transport's port. The state goes Connecting now and Connected
        /// on a later frame, once the server has accepted the client as a player.
        /// </summary>
        public void StartClient()
        {
            if (_clientState != ConnectionState.Disconnected)
                return;
            PackerRegistry.RunRegisterPackers();
            int attempt = ++_connectAttempt;
            SetClientState(ConnectionState.Connecting);
            EngineLoop.Post(() => ConnectNow(attempt));
        }

        /// <summary>Disconnects the client (its player leaves the server).</summary>
        public void StopClient()
        {
            if (_clientState == ConnectionState.Disconnected)
                return;
            _connectAttempt++;
            if (_remote != null || _remoteConnect != null)
            {
                CloseRemoteClient();
                return;
            }
            if (_clientLink != null && _connectedServer != null && !_clientLink.closed)
            {
                _connectedServer.CloseLink(_clientLink);
                return;
            }
            OnClientClosed();
        }

        private void ConnectNow(int attempt)
        {
            if (this == null || attempt != _connectAttempt || _clientState != ConnectionState.Connecting)
                return;
            // A client first looks for a server in this process's table by port and otherwise
            // opens a TCP socket. PurrNet connects through the assigned transport, whatever kind
            // it is.
            NetworkManager server = isServer ? this : LocalNetwork.Find(transport != null ? transport.connectionPort : (ushort)0);
            if (server == null)
            {
                // No server in this process: the one at the transport's address and port.
                ConnectRemote();
                return;
            }
            var link = server.Accept(this);
            _connectedServer = server;
            _clientLink = link;
            AuthenticateAndJoin(server, link);
        }

        private ClientLink Accept(NetworkManager client)
        {
            var link = new ClientLink
            {
                connection = new Connection(++_nextConnectionId),
                client = client,
            };
            _links[link.connection] = link;
            return link;
        }

        // The client's authenticator builds the payload, the server's checks it; without an
        // authenticator on the server every client is accepted.
        private async void AuthenticateAndJoin(NetworkManager server, ClientLink link)
        {
            try
            {
                await AuthenticateAndJoinAsync(server, link);
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
        }

        private async System.Threading.Tasks.Task AuthenticateAndJoinAsync(NetworkManager server, ClientLink link)
        {
            var serverAuth = server.authenticator;
            if (serverAuth == null)
            {
                server.Join(link, null);
                return;
            }

            var clientAuth = authenticator;
            string cookie = null;
            AuthenticationBehaviour.ServerVerdict verdict;
            try
            {
                if (clientAuth == null)
                {
                    Debug.LogWarning("[PurrNet] The server requires authentication and this client has no authenticator.", this);
                    verdict = new AuthenticationBehaviour.ServerVerdict(false, DenialKind.Rejected, null);
                }
                else
                {
                    var request = await clientAuth.BuildRequestAsync();
                    if (link.closed)
                        return;
                    cookie = request.cookie;
                    verdict = await serverAuth.CheckAsync(link.connection, request.payload);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e, server);
                verdict = new AuthenticationBehaviour.ServerVerdict(false, DenialKind.Rejected, null);
            }

            if (link.closed || server == null || !server.isServer)
                return;
            if (verdict.accepted)
            {
                server.Join(link, cookie);
                return;
            }

            // The client hears why before it is disconnected.
            if (clientAuth != null)
            {
                try
                {
                    clientAuth.NotifyDenied(verdict.kind, verdict.reason);
                }
                catch (Exception e)
                {
                    Debug.LogException(e, clientAuth);
                }
            }
            server.CloseLink(link);
        }

        // ---- joining -----------------------------------------------------------------------

        private void Join(ClientLink link, string cookie)
        {
            if (link.closed || !isServer)
                return;

            bool isReconnect = false;
            PlayerID player;
            if (cookie != null && _cookiePlayers.TryGetValue(cookie, out var previous) && !_playerLinks.ContainsKey(previous))
            {
                player = previous;
                isReconnect = true;
            }
            else
            {
                player = NextPlayerId();
                if (cookie != null)
                    _cookiePlayers[cookie] = player;
            }
            link.player = player;
            link.hasPlayer = true;
            link.isReconnect = isReconnect;
            _playerLinks[player] = link;

            playerModule.RaisePreJoined(player, isReconnect, true);
            if (link.closed)
                return;
            playerModule.Add(player);
            link.joined = true;
            Trace($"server: {player} joined{(link.socket != null ? " from another process" : "")}");
            playerModule.RaiseJoined(player, isReconnect, true);
            if (link.closed)
                return;

            // The client side: the new client is connected and hears of every player (itself
            // included); the clients already in hear of the new one.
            var client = link.client;
            if (client != null)
                client.OnClientJoined(this, link);
            else
                SendJoined(link);
            foreach (var other in JoinedLinks())
            {
                if (other == link)
                    continue;
                if (other.socket != null)
                    SendPlayerJoined(other, player, isReconnect);
                else if (other.client != null && other.client != client)
                    other.client.OnRemotePlayerJoined(player, isReconnect);
                if (link.closed)
                    return;
            }

            // The player loads the server's network scenes (a remote client says when it has),
            // then sees what is spawned in them.
            foreach (var scene in sceneModule.sceneIds)
            {
                if (link.closed)
                    return;
                if (link.socket != null)
                    SendLoadScene(player, scene, sceneModule.SceneName(scene));
                else
                    PlayerLoadedScene(player, scene);
            }
            if (!link.closed)
                RefreshVisibilityForPlayer(player);
        }

        private PlayerID NextPlayerId()
        {
            for (int i = 0; i < ushort.MaxValue; i++)
            {
                _nextPlayerId++;
                if (_nextPlayerId == 0 || _nextPlayerId == PlayerID.SERVER_ID)
                    _nextPlayerId = 1;
                var candidate = new PlayerID(_nextPlayerId);
                if (!_playerLinks.ContainsKey(candidate) && !_cookiePlayers.ContainsValue(candidate))
                    return candidate;
            }
            throw new InvalidOperationException("[PurrNet] No player ids left.");
        }

        internal void PlayerLoadedScene(PlayerID player, SceneID scene)
        {
            if (!_playerLinks.TryGetValue(player, out var link) || !link.joined || link.closed)
                return;
            scenePlayersModule.AddPlayer(scene, player, loaded: true);
            RaisePlayerLoadedScene(player, scene, true);
            if (link.client != null && !link.closed)
                link.client.RaisePlayerLoadedScene(player, scene, false);
            if (!link.closed)
                RefreshVisibilityForPlayer(player);
        }

        private List<ClientLink> JoinedLinks()
        {
            var result = new List<ClientLink>();
            foreach (var link in _links.Values)
                if (link.joined && !link.closed)
                    result.Add(link);
            return result;
        }

        // On the client: the server accepted this client as `link.player`.
        private void OnClientJoined(NetworkManager server, ClientLink link)
        {
            localPlayer = link.player;
            SetClientState(ConnectionState.Connected);
            if (link.closed)
                return;
            bool hostClient = server == this;
            foreach (var player in new List<PlayerID>(server.players))
            {
                bool reconnect = player == link.player && link.isReconnect;
                playerModule.RaisePreJoined(player, reconnect, false);
                if (!hostClient)
                    playerModule.Add(player);
                playerModule.RaiseJoined(player, reconnect, false);
                if (link.closed)
                    return;
            }
        }

        // On a client: another player joined the server.
        private void OnRemotePlayerJoined(PlayerID player, bool isReconnect)
        {
            if (!isClient)
                return;
            bool hostClient = _connectedServer == this;
            playerModule.RaisePreJoined(player, isReconnect, false);
            if (!hostClient)
                playerModule.Add(player);
            playerModule.RaiseJoined(player, isReconnect, false);
        }

        // ---- leaving -----------------------------------------------------------------------

        // Server side: the connection goes — the client is told it is disconnecting, the player
        // (if it had one) leaves with its events, then the client is disconnected.
        private void CloseLink(ClientLink link)
        {
            if (link == null || link.closed)
                return;
            link.closed = true;
            var client = link.client;
            if (client != null && client._clientLink == link && client._clientState != ConnectionState.Disconnected)
                client.SetClientState(ConnectionState.Disconnecting);

            if (link.hasPlayer)
            {
                var player = link.player;
                if (link.joined)
                {
                    playerModule.RaisePreLeft(player, true);
                    RemovePlayerFromObjects(player);
                    scenePlayersModule.RemovePlayer(player);
                    playerModule.Remove(player);
                }
                _playerLinks.Remove(player);
                RaisePlayerLeft(player, true);
                Trace($"server: {player} left");
                if (link.joined)
                {
                    DespawnOwnedObjects(player);
                    foreach (var other in JoinedLinks())
                    {
                        if (other.socket != null)
                            SendPlayerLeft(other, player);
                        else if (other.client != null && other.client != client)
                            other.client.OnRemotePlayerLeft(player);
                    }
                    if (client != null && client._clientLink == link)
                        client.OnRemotePlayerLeft(player);
                }
            }

            _links.Remove(link.connection);
            var auth = authenticator;
            if (auth != null)
            {
                try
                {
                    auth.NotifyDisconnected(link.connection);
                }
                catch (Exception e)
                {
                    Debug.LogException(e, auth);
                }
            }
            if (client != null && client._clientLink == link)
                client.OnClientClosed();
            link.socket?.Close();
        }

        // On a client: a player left the server (this client's own player included).
        private void OnRemotePlayerLeft(PlayerID player)
        {
            if (_clientState != ConnectionState.Connected && _clientState != ConnectionState.Disconnecting)
                return;
            bool hostClient = _connectedServer == this;
            playerModule.RaisePreLeft(player, false);
            if (!hostClient)
                playerModule.Remove(player);
            RaisePlayerLeft(player, false);
        }

        // On a client: the connection is gone.
        private void OnClientClosed()
        {
            if (_clientState == ConnectionState.Disconnected)
                return;
            if (_clientState == ConnectionState.Connected)
                SetClientState(ConnectionState.Disconnecting);
            bool hostClient = _connectedServer == this;
            _connectedServer = null;
            _clientLink = null;
            localPlayer = default;
            if (!hostClient && !isServer)
                playerModule.Clear();
            SetClientState(ConnectionState.Disconnected);
        }
    }
}
