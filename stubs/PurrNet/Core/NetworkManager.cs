// Stand-in for PurrNet's NetworkManager: starts a server, a client, or both (a host) in this
// process. Clients of this process reach the server listening on the same port in memory, others
// over TCP (see NetworkManager.Remote.cs); a connection completes on a later frame of the
// EngineLoop (Connecting → Connected), after the authenticator's check. Several clients may
// connect to one server: the host's own client, further client-only managers (see the comment on
// the class), and clients in other processes. Spawned objects, ticks (ITick at tickRate) and
// scenes are run by the server's manager.
using System;
using System.Collections.Generic;
using PurrNet.Authentication;
using PurrNet.Modules;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine;

namespace PurrNet
{
    public delegate void OnPlayerSceneEvent(PlayerID player, SceneID scene, bool asServer);

    /// <summary>
    /// The network manager. One process can hold several: a host is one manager with a server and
    /// its own client (StartServer then StartClient); a second client is another manager (on any
    /// GameObject) whose StartClient connects to the server listening on its transport's port
    /// (<see cref="LocalTransport.serverPort"/>, 5000 by default). Each client gets its own
    /// PlayerID (<see cref="localPlayer"/>). <see cref="main"/> is the first manager created.
    /// Code acting for a given client runs inside <c>using (RPCContext.As(player))</c>.
    /// </summary>
    public sealed partial class NetworkManager : MonoBehaviour
    {
        [SerializeField] private GenericTransport _transport;
        [SerializeField] private NetworkRules _networkRules;
        [SerializeField] private NetworkPrefabs _networkPrefabs;
        [SerializeField] private AuthenticationBehaviour _authenticator;
        [SerializeField] private int _tickRate = 20;

        private static readonly List<NetworkManager> s_Managers = new List<NetworkManager>();
        private static bool s_HooksInstalled;
        private static NetworkManager s_Main;

        [NonSerialized] private PlayersManager _playerModule;
        [NonSerialized] private ScenesModule _sceneModule;
        [NonSerialized] private ScenePlayersModule _scenePlayersModule;
        [NonSerialized] private NetworkRules _defaultRules;
        [NonSerialized] private ConnectionState _serverState = ConnectionState.Disconnected;
        [NonSerialized] private ConnectionState _clientState = ConnectionState.Disconnected;
        [NonSerialized] private float _tickAccumulator;

        /// <summary>The first NetworkManager created (the one the game's code reaches statically).</summary>
        public static NetworkManager main => s_Main != null ? s_Main : null;

        public bool isServer => _serverState == ConnectionState.Connected;

        /// <summary>A client of this manager is connected and has joined as a player.</summary>
        public bool isClient => _clientState == ConnectionState.Connected;

        public ConnectionState clientState => _clientState;

        /// <summary>The client's player (default when the client is not connected).</summary>
        [field: NonSerialized]
        public PlayerID localPlayer { get; private set; }

        /// <summary>The joined players (the server's, or on a client-only manager the ones it has heard of).</summary>
        public IReadOnlyList<PlayerID> players => playerModule.players;

        public PlayersManager playerModule => _playerModule ??= new PlayersManager(this);

        public ScenesModule sceneModule => _sceneModule ??= new ScenesModule(this);

        public ScenePlayersModule scenePlayersModule => _scenePlayersModule ??= new ScenePlayersModule(this);

        /// <summary>Network ticks per second: ITick.OnTick of spawned objects runs this often.</summary>
        public int tickRate
        {
            get => _tickRate;
            set => _tickRate = Mathf.Max(1, value);
        }

        public NetworkRules networkRules
        {
            get
            {
                if (_networkRules != null)
                    return _networkRules;
                if (_defaultRules == null)
                    _defaultRules = ScriptableObject.CreateInstance<NetworkRules>();
                return _defaultRules;
            }
            set => _networkRules = value;
        }

        /// <summary>The transport (a LocalTransport is added to the object when none is set).</summary>
        public GenericTransport transport
        {
            get
            {
                if (_transport == null)
                    _transport = GetComponent<GenericTransport>();
                if (_transport == null && gameObject != null)
                    _transport = gameObject.AddComponent<LocalTransport>();
                return _transport;
            }
            set => _transport = value;
        }

        /// <summary>The authenticator (set on the manager, else the one on the manager's object, else none).</summary>
        public AuthenticationBehaviour authenticator
        {
            get
            {
                if (_authenticator == null && gameObject != null)
                    _authenticator = GetComponent<AuthenticationBehaviour>();
                return _authenticator;
            }
            set => _authenticator = value;
        }

        public event Action<ConnectionState> onClientConnectionState;

        /// <summary>A player left (raised by the server with asServer=true and on clients with false).</summary>
        public event OnPlayerLeftEvent onPlayerLeft;

        /// <summary>A player finished loading a network scene.</summary>
        public event OnPlayerSceneEvent onPlayerLoadedScene;

        public void SetPrefabProvider(NetworkPrefabs prefabs) => _networkPrefabs = prefabs;

        /// <summary>The network scene id of a loaded scene (a client asks its server).</summary>
        public bool TryGetSceneID(UnityEngine.SceneManagement.Scene scene, out SceneID sceneId)
        {
            var server = ServerForQueries;
            if (server != null)
                return server.sceneModule.TryGetSceneID(scene, out sceneId);
            if (isRemoteClient)
                return TryGetClientSceneID(scene, out sceneId);
            sceneId = default;
            return false;
        }

        /// <summary>The state of a network scene (a client asks its server).</summary>
        public bool TryGetSceneState(SceneID sceneId, out SceneState state)
        {
            var server = ServerForQueries;
            if (server != null)
                return server.sceneModule.TryGetSceneState(sceneId, out state);
            state = default;
            return false;
        }

        // The manager whose server answers scene questions: this one, or the server this client is connected to.
        internal NetworkManager ServerForQueries => isServer ? this : _connectedServer != null && _connectedServer.isServer ? _connectedServer : null;

        // ---- lifecycle ---------------------------------------------------------------------

        private void Awake()
        {
            InstallHooks();
            if (!s_Managers.Contains(this))
                s_Managers.Add(this);
            if (s_Main == null)
                s_Main = this;
            if (transform.parent == null)
                DontDestroyOnLoad(gameObject);
            // What a dedicated server build's start flag does: the server starts as the manager wakes.
            if (Environment.GetEnvironmentVariable("PURRNET_START_SERVER") == "1")
                StartServer();
        }

        internal override void OnComponentDestroy()
        {
            base.OnComponentDestroy();
            try
            {
                StopClient();
                StopServer();
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
            s_Managers.Remove(this);
            if (ReferenceEquals(s_Main, this))
            {
                s_Main = null;
                foreach (var other in s_Managers)
                {
                    if (other != null)
                    {
                        s_Main = other;
                        break;
                    }
                }
            }
        }

        private static void InstallHooks()
        {
            if (s_HooksInstalled)
                return;
            s_HooksInstalled = true;
            EngineLoop.EarlyUpdate += TickAll;
            EngineLoop.PreLateUpdate += PlaceHeldTransforms;
            EngineLoop.Resetting += ResetStatics;
            PackNetworkIdentity.getReference = GetIdentityReference;
            PackNetworkIdentity.resolveReference = ResolveIdentityReference;
        }

        private static void ResetStatics()
        {
            s_Managers.Clear();
            s_Main = null;
            LocalNetwork.Clear();
            RPCContext.Reset();
        }

        /// <summary>The server that spawns an object: its own manager, the main one if it runs a server, else any running server.</summary>
        internal static NetworkManager FindServerFor(NetworkIdentity identity)
        {
            if (identity != null && identity._manager != null && identity._manager.isServer)
                return identity._manager;
            if (s_Main != null && s_Main.isServer)
                return s_Main;
            foreach (var manager in s_Managers)
                if (manager != null && manager.isServer)
                    return manager;
            return null;
        }

        // ---- ticking -----------------------------------------------------------------------

        private static void TickAll()
        {
            foreach (var manager in s_Managers.ToArray())
            {
                if (manager == null)
                    continue;
                try
                {
                    if (manager._remote != null || manager._remoteConnect != null)
                    {
                        manager.PollClientSocket();
                        if (manager.isRemoteClient)
                            manager.AdvanceClientTicks(Time.unscaledDeltaTime);
                    }
                    if (!manager.isServer)
                        continue;
                    manager.PollServerSockets();
                    manager.AdvanceTicks(Time.unscaledDeltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e, manager);
                }
            }
        }

        // After the objects' updates: the copies that do not control their transform go back to the
        // last state they received.
        private static void PlaceHeldTransforms()
        {
            foreach (var manager in s_Managers.ToArray())
            {
                if (manager == null)
                    continue;
                foreach (var identity in manager._spawnOrder)
                    if (identity is NetworkTransform nt && nt != null && nt._isSpawned)
                        nt.PlaceHeld();
            }
        }

        private void AdvanceTicks(float deltaTime)
        {
            float step = 1f / Mathf.Max(1, _tickRate);
            _tickAccumulator += deltaTime;
            int ticks = 0;
            while (_tickAccumulator + 1e-6f >= step && ticks < 10)
            {
                _tickAccumulator -= step;
                ticks++;
                RunTick(step);
            }
            if (ticks == 10)
                _tickAccumulator = 0f;
        }

        private void RunTick(float delta)
        {
            RefreshAllVisibility();
            foreach (var identity in SpawnedSnapshot())
            {
                if (identity is ITick tick && identity.isSpawned && identity.isActiveAndEnabled)
                {
                    try
                    {
                        tick.OnTick(delta);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, identity);
                    }
                }
            }
            SendTransforms();
        }

        // ---- state changes -----------------------------------------------------------------

        private void SetServerState(ConnectionState state)
        {
            if (_serverState == state)
                return;
            _serverState = state;
        }

        private void SetClientState(ConnectionState state)
        {
            if (_clientState == state)
                return;
            _clientState = state;
            Raise(onClientConnectionState, state);
        }

        private void Raise(Action<ConnectionState> handlers, ConnectionState state)
        {
            PlayersManager.Raise(handlers, h => h(state));
        }

        internal void RaisePlayerLeft(PlayerID player, bool asServer)
        {
            playerModule.RaiseLeft(player, asServer);
            PlayersManager.Raise(onPlayerLeft, h => h(player, asServer));
        }

        internal void RaisePlayerLoadedScene(PlayerID player, SceneID scene, bool asServer)
        {
            PlayersManager.Raise(onPlayerLoadedScene, h => h(player, scene, asServer));
        }
    }
}
