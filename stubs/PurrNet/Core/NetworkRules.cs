// Stand-in for PurrNet's NetworkRules asset: the rules a NetworkManager (or one identity) follows.
// Of them this stand-in acts on despawnIfOwnerDisconnects; the scene rules are kept for the code
// that reads and writes them (scenes are shared by every peer in one process, so nothing is
// unloaded on a disconnect whatever the mode).
using System;
using UnityEngine;

namespace PurrNet
{
    /// <summary>What happens to a client's scenes when it disconnects.</summary>
    public enum SceneCleanupMode
    {
        KeepAllLoaded,
    }

    /// <summary>Rules for spawned objects.</summary>
    [Serializable]
    public class SpawnRules
    {
        /// <summary>Objects owned by a player are despawned when that player leaves.</summary>
        public bool despawnIfOwnerDisconnects = true;
    }

    /// <summary>Rules for network scenes.</summary>
    [Serializable]
    public class SceneRules
    {
        public SceneCleanupMode sceneCleanupModeOnDisconnect = SceneCleanupMode.KeepAllLoaded;
    }

    /// <summary>A rules asset. The field names are the serialized names the code reaches by JSON and reflection.</summary>
    public class NetworkRules : ScriptableObject
    {
        [SerializeField] private SpawnRules _defaultSpawnRules = new SpawnRules();
        [SerializeField] private SceneRules _defaultSceneRules = new SceneRules();

        internal bool ShouldDespawnOnOwnerDisconnect() => _defaultSpawnRules == null || _defaultSpawnRules.despawnIfOwnerDisconnects;
    }
}
