/*
 * Holds one version of world content: quest, item and location prefabs, network prefabs, the
 * Lockit object, and the Addressables handles that keep them loaded. Loaders fill it through the
 * internal setters and call Retain for each handle, so that Dispose can release the handles newest
 * first. UseBundleDirectory installs a global Addressables id transform. That transform redirects
 * ids carrying the bundle origin prefix to the embedded seed or to a download directory. Dispose
 * restores the previous transform only if this one is still installed. ConfigureNetwork passes the
 * version to the session authenticator and registers the network prefabs with the manager.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Authentication;
using Cysharp.Threading.Tasks;
using Game.Locations;
using Game.Slot.Enum;
using Player.Controller.HeroController;
using PurrNet;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace Game.Content
{
    public sealed class WorldContent : IDisposable
    {
        public const string BUNDLE_ORIGIN = "https://world-content.invalid/";
        public const string BUILT_IN_VERSION = "builtin";
        public const string QUESTS = "world/quests";
        public const string ITEMS = "world/items";
        public const string NETWORK_PREFABS = "world/network-prefabs";
        public const string LOCKIT = "world/lockit";
        public const int MAX_NETWORK_PREFABS = 1024;
        public const int MAX_QUESTS = 64;
        public const int MAX_QUEST_STEPS = 32;
        public const int MAX_QUEST_REWARDS = 8;
        public const int MAX_ITEMS = 4096;

        private static readonly Regex RELEASE_HASH = new(@"\A[0-9a-f]{64}\z");

        public string Version { get; }
        public UnityEngine.GameObject QuestPrefab { get; internal set; }
        public UnityEngine.GameObject ItemPrefab { get; internal set; }
        public NetworkPrefabs NetworkPrefabs { get; private set; }
        public WorldContentLockit Lockit { get; internal set; }

        private readonly List<AsyncOperationHandle> _handles = new();
        private readonly Dictionary<LocationsType, UnityEngine.GameObject> _locations = new();
        private readonly Dictionary<ClassType, HeroController> _heroes = new();
        private Func<IResourceLocation, string> _previousTransform;
        private Func<IResourceLocation, string> _contentTransform;

        public WorldContent(string version = BUILT_IN_VERSION) { Version = version; }

        internal static bool IsReleaseHash(string version) { return version != null && RELEASE_HASH.IsMatch(version); }
        public static string LocationAddress(LocationsType location) { return string.Format("world/location/{0}", (int)location); }
        /// <summary>
        /// A request for LocationsType.None is answered with the prefab registered for
        /// TalkingIsland.
        /// </summary>
        public bool TryGetLocation(LocationsType location, out UnityEngine.GameObject prefab) { return _locations.TryGetValue(location == LocationsType.None ? LocationsType.TalkingIsland : location, out prefab); }
        /// <summary>
        /// Dictionary.Add throws on a second registration, so each location can be set only once
        /// per instance.
        /// </summary>
        internal void SetLocation(LocationsType location, UnityEngine.GameObject prefab) { _locations.Add(location, prefab); }

        /// <summary>
        /// Each network prefab with a HeroController is indexed by its classType; two heroes of the
        /// same class make Add throw.
        /// </summary>
        internal void SetNetworkPrefabs(NetworkPrefabs prefabs)
        {
            NetworkPrefabs = prefabs;
            foreach (NetworkPrefabs.UserPrefabData item in prefabs.prefabs)
            {
                if (item.prefab.TryGetComponent(out HeroController hero))
                {
                    _heroes.Add(hero.classType, hero);
                }
            }
        }

        /// <summary>
        /// Swaps a built-in hero for the content's hero of the same class, so a built-in hero of
        /// class X returns the content's X hero. A null argument, or a class with no content hero,
        /// returns the argument unchanged.
        /// </summary>
        public HeroController ResolveHero(HeroController builtIn)
        {
            return builtIn != null && _heroes.TryGetValue(builtIn.classType, out HeroController hero) ? hero : builtIn;
        }

        internal void Retain(AsyncOperationHandle handle) { _handles.Add(handle); }

        internal void UseBundleDirectory(Uri directory, EmbeddedWorldContent embedded)
        {
            // The transform already installed is kept, so ids outside the bundle origin still get
            // their earlier mapping.
            _previousTransform = Addressables.InternalIdTransformFunc;
            _contentTransform = location =>
            {
                string id = location.InternalId;
                if (!id.StartsWith(BUNDLE_ORIGIN, StringComparison.Ordinal))
                {
                    return _previousTransform?.Invoke(location) ?? id;
                }

                // The rest of the id after the prefix is the bundle file name, e.g. the prefix
                // plus "x.bundle" gives "x.bundle".
                string name = id.Substring(BUNDLE_ORIGIN.Length);
                string embeddedPath = embedded?.FindBundle(name);
                if (embeddedPath == null)
                {
                    // Relative Uri resolution replaces the directory's last path segment unless
                    // the directory URI ends with a slash.
                    return new Uri(directory, name).AbsoluteUri;
                }
                // Embedded bundles inside a jar: archive are loaded through UnityWebRequest, so
                // that option is set on the location's bundle request options.
                if (embeddedPath.StartsWith("jar:", StringComparison.Ordinal) && location.Data is AssetBundleRequestOptions options)
                {
                    options.UseUnityWebRequestForLocalBundles = true;
                }
                return embeddedPath;
            };
            Addressables.InternalIdTransformFunc = _contentTransform;
        }

        public void ConfigureNetwork(NetworkManager manager)
        {
            if (manager.authenticator is PurrNetSessionAuthenticator auth)
            {
                auth.ContentVersion = Version;
            }
            if (NetworkPrefabs != null)
            {
                manager.SetPrefabProvider(NetworkPrefabs);
            }
        }

        public void Dispose()
        {
            // Checking for its own transform first avoids overwriting a transform that something
            // else installed afterwards.
            if (Addressables.InternalIdTransformFunc == _contentTransform)
            {
                Addressables.InternalIdTransformFunc = _previousTransform;
            }
            // Handles are released newest first, and handles that are no longer valid are skipped.
            for (int i = _handles.Count - 1; i >= 0; i--)
            {
                AsyncOperationHandle handle = _handles[i];
                if (handle.IsValid())
                {
                    Addressables.Release(handle);
                }
            }
            _handles.Clear();
        }
    }
}
