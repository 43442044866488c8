// Stand-in for PurrNet's scene modules: the network scenes of a server (ScenesModule, SceneState)
// and which players are in which of them (ScenePlayersModule). The scenes loaded when the server
// starts, and those it loads through sceneModule.LoadSceneAsync (the engine's SceneManager with
// its registered scene builders), become network scenes with a SceneID; their NetworkIdentities are
// spawned as scene objects, and every joined player loads them (onPlayerLoadedScene). The peers of
// one process share the scene, so such a player has loaded a network scene as soon as it exists;
// a client in another process is told to load it and has loaded it when it says so.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PurrNet.Modules
{
    /// <summary>A network scene.</summary>
    public struct SceneState
    {
        public Scene scene;
    }

    /// <summary>The server's network scenes.</summary>
    public sealed class ScenesModule : NetworkModule
    {
        private readonly NetworkManager _manager;
        private readonly Dictionary<SceneID, SceneState> _scenes = new Dictionary<SceneID, SceneState>();
        private readonly Dictionary<int, SceneID> _byHandle = new Dictionary<int, SceneID>();
        private readonly List<string> _pendingLoads = new List<string>();
        private ushort _nextSceneId;
        private bool _subscribed;

        internal ScenesModule(NetworkManager manager) : base(manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// On the server: loads the scene through the engine's SceneManager and makes it a network
        /// scene once loaded (its objects spawned, every player loading it). Null on a client.
        /// </summary>
        public AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!_manager.isServer)
            {
                Debug.LogWarning($"[PurrNet] LoadSceneAsync({sceneName}): only a server loads network scenes.");
                return null;
            }
            _pendingLoads.Add(sceneName);
            var operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
            if (operation == null)
                _pendingLoads.Remove(sceneName);
            return operation;
        }

        // ---- queries -------------------------------------------------------------------------

        internal IEnumerable<SceneID> sceneIds => new List<SceneID>(_scenes.Keys);

        internal bool IsNetworkScene(SceneID id) => _scenes.ContainsKey(id);

        internal bool TryGetSceneState(SceneID id, out SceneState state) => _scenes.TryGetValue(id, out state);

        internal string SceneName(SceneID id) => _scenes.TryGetValue(id, out var state) ? state.scene.name : null;

        internal bool TryGetSceneID(Scene scene, out SceneID id)
        {
            if (scene.IsValid() && _byHandle.TryGetValue(scene.handle, out id))
                return true;
            id = default;
            return false;
        }

        /// <summary>The network scene of an object (its scene becomes one if it is not yet, on a server).</summary>
        internal SceneID SceneOf(GameObject go)
        {
            if (go == null)
                return default;
            var scene = go.scene;
            if (!scene.IsValid())
                return default;
            if (_byHandle.TryGetValue(scene.handle, out var id))
                return id;
            return _manager.isServer ? AddScene(scene, spawnSceneObjects: false) : default;
        }

        // ---- server life -----------------------------------------------------------------------

        internal void OnServerStarted()
        {
            if (!_subscribed)
            {
                _subscribed = true;
                SceneManager.sceneLoaded += OnSceneLoaded;
                SceneManager.sceneUnloaded += OnSceneUnloaded;
            }
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.isLoaded && !_byHandle.ContainsKey(scene.handle))
                    AddScene(scene, spawnSceneObjects: true);
            }
        }

        internal void OnServerStopped()
        {
            if (_subscribed)
            {
                _subscribed = false;
                SceneManager.sceneLoaded -= OnSceneLoaded;
                SceneManager.sceneUnloaded -= OnSceneUnloaded;
            }
            _scenes.Clear();
            _byHandle.Clear();
            _pendingLoads.Clear();
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (!_manager.isServer)
                return;
            int index = _pendingLoads.IndexOf(scene.name);
            if (index < 0)
                return;
            _pendingLoads.RemoveAt(index);
            // A scene whose building code spawned objects is already a network scene; its other
            // objects are spawned now.
            if (_byHandle.ContainsKey(scene.handle))
                _manager.SpawnSceneObjects(scene.GetRootGameObjects());
            else
                AddScene(scene, spawnSceneObjects: true);
        }

        private void OnSceneUnloaded(Scene scene)
        {
            if (!_byHandle.TryGetValue(scene.handle, out var id))
                return;
            _byHandle.Remove(scene.handle);
            _scenes.Remove(id);
            _manager.scenePlayersModule.RemoveScene(id);
        }

        private SceneID AddScene(Scene scene, bool spawnSceneObjects)
        {
            var id = new SceneID(++_nextSceneId);
            _scenes[id] = new SceneState { scene = scene };
            _byHandle[scene.handle] = id;
            if (spawnSceneObjects)
                _manager.SpawnSceneObjects(scene.GetRootGameObjects());
            foreach (var player in new List<PlayerID>(_manager.playerModule.players))
            {
                if (_manager.IsRemotePlayer(player))
                    _manager.SendLoadScene(player, id, scene.name);
                else
                    _manager.PlayerLoadedScene(player, id);
            }
            return id;
        }
    }

    /// <summary>Which players are in which network scene, and whether they finished loading it.</summary>
    public sealed class ScenePlayersModule : NetworkModule
    {
        private readonly NetworkManager _manager;
        private readonly Dictionary<SceneID, HashSet<PlayerID>> _inScene = new Dictionary<SceneID, HashSet<PlayerID>>();
        private readonly Dictionary<SceneID, HashSet<PlayerID>> _loaded = new Dictionary<SceneID, HashSet<PlayerID>>();

        internal ScenePlayersModule(NetworkManager manager) : base(manager)
        {
            _manager = manager;
        }

        /// <summary>The network scenes the player is in.</summary>
        public bool TryGetScenesForPlayer(PlayerID player, out SceneID[] scenes)
        {
            var source = Source;
            var list = new List<SceneID>();
            foreach (var pair in source._inScene)
                if (pair.Value.Contains(player))
                    list.Add(pair.Key);
            scenes = list.ToArray();
            return scenes.Length > 0;
        }

        public bool IsPlayerLoadedInScene(PlayerID player, SceneID scene)
        {
            var source = Source;
            return source._loaded.TryGetValue(scene, out var set) && set.Contains(player);
        }

        // A client-only manager answers with its server's view.
        private ScenePlayersModule Source => _manager.isServer ? this : _manager.ServerForQueries?.scenePlayersModule ?? this;

        internal void AddPlayer(SceneID scene, PlayerID player, bool loaded)
        {
            Get(_inScene, scene).Add(player);
            if (loaded)
                Get(_loaded, scene).Add(player);
        }

        internal void RemovePlayer(PlayerID player)
        {
            foreach (var set in _inScene.Values)
                set.Remove(player);
            foreach (var set in _loaded.Values)
                set.Remove(player);
        }

        internal void RemoveScene(SceneID scene)
        {
            _inScene.Remove(scene);
            _loaded.Remove(scene);
        }

        internal void Clear()
        {
            _inScene.Clear();
            _loaded.Clear();
        }

        private static HashSet<PlayerID> Get(Dictionary<SceneID, HashSet<PlayerID>> map, SceneID scene)
        {
            if (!map.TryGetValue(scene, out var set))
                map[scene] = set = new HashSet<PlayerID>();
            return set;
        }
    }
}
